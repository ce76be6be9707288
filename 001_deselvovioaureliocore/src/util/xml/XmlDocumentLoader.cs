/*
 * Loads an XmlDocument from a string or a stream, optionally validating it against an XSD schema
 * stream. Both public overloads feed one private loader. It builds the reader settings, picks the
 * text or stream reader and closes the given input and schema streams whether loading succeeds or
 * fails, so callers must not reuse them.
 */
using System;
using System.Text;
using System.IO; // for xsd-streams
using System.Xml;
using System.Xml.Schema;

namespace de.selvovio.aurelio.core.util.xml
{
    /**
     * This class provides a static method to load xml documents.
     */
    public class XmlDocumentLoader
    {
        public static XmlDocument loadDocument(String xml, Stream schema)
        {
            // The string is read as text, so its characters are taken as they are and a declared
            // encoding is ignored.
            return loadDocument(null, new StringReader(xml), schema);
        }

        public static XmlDocument loadDocument(Stream input, Stream schema)
        {
            return loadDocument(input, null, schema);
        }

        private static XmlDocument loadDocument(Stream input, TextReader text, Stream schema)
        {
            try
            {
                XmlDocument doc = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                // Without a schema the settings keep ValidationType.None, so only well-formedness
                // is checked.
                if (schema != null)
                {
                    settings.Schemas.Add(XmlSchema.Read(schema, null));
                    settings.ValidationType = ValidationType.Schema;
                }

                XmlReader xr = text != null ? XmlReader.Create(text, settings) : XmlReader.Create(input, settings);
                doc = new XmlDocument();
                doc.Load(xr);
                return doc;
            }
            catch (Exception e)
            {
                // Any failure, including a schema or validation error, is rethrown with the
                // original as inner exception.
                throw new Exception("failed to load xml document:" + e.Message, e);
            }
            finally
            {
                if (input != null)
                {
                    input.Close();
                }
                if (schema != null)
                {
                    schema.Close();
                }
            }
        }
    }
}
