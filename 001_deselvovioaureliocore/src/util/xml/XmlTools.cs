using System;
using System.Text;
using System.Xml;

namespace de.selvovio.aurelio.core.util.xml
{
    /**
     * Static utility methods for xml operations.
     */
    public class XmlTools
    {
        public static String safeGetAttrib(XmlElement element,
                string attribute, bool convertToLowerCase)
        {
            String val = element.GetAttribute(attribute);
            // GetAttribute returns an empty string for a missing attribute, so a missing and an
            // empty attribute both give "".
            if (val == null)
            {
                return "";
            }

            if (convertToLowerCase)
            {
                val = val.ToLower();
            }
            return val;
        }

        /// <summary> Returns the attribute value, or null if the attribute is not set.
        /// </summary>
        /// <param name="element">XML element
        /// </param>
        /// <param name="attribute">to handle
        /// </param>
        /// <returns> the attribute value or null
        /// </returns>
        public static String safeGetAttribOrNull(XmlElement element, String attribute, bool convertToLowerCase)
        {
            // HasAttribute tells a missing attribute apart from an empty one: a missing attribute
            // gives null, an empty one gives "".
            if (!element.HasAttribute(attribute))
                return null;

            String val = element.GetAttribute(attribute);
            if (val == null)
                return null;

            if (convertToLowerCase)
                val = val.ToLower();

            return val;
        }


        /// <summary> Omit to convert attribute string to a boolean value, omit exebtions if attribut is not set
        /// </summary>
        /// <param name="element">XML element
        /// </param>
        /// <param name="attribute">to handle
        /// </param>
        /// <param name="defaultValue">to set
        /// </param>
        /// <returns> the boolean value
        /// </returns>
        public static bool safeGetBooleanAttrib(XmlElement element,
                String attribute, bool defaultValue)
        {
            String val = safeGetAttrib(element, attribute, true);
            if (val.Equals(""))
            {
                return defaultValue;
            }
            // After lowercasing, only "true" counts as true; "1", "yes" or any other text gives
            // false, not the default.
            return val.Equals("true");
        }

        /// <summary> Omit to convert attribute string to an integer value, omit exeptions if attribute is not set
        /// </summary>
        /// <param name="element">XML element
        /// </param>
        /// <param name="attribute">to handle
        /// </param>
        /// <param name="defaultValue">to set
        /// </param>
        /// <returns> the integer value
        /// </returns>
        public static int safeGetIntegerAttrib(XmlElement element,
                String attribute, int defaultValue)
        {
            String val = element.GetAttribute(attribute);
            if (val == null || val.Equals(""))
            {
                return defaultValue;
            }
            // A non-numeric or out-of-range value throws FormatException or OverflowException,
            // with no fallback to the default.
            return System.Convert.ToInt32(val);
        }

        /// <summary> returns a String that represents a given xml document.
        /// </summary>
        /// <param name="document">
        /// </param>
        /// <returns> String
        /// </returns>
        public static String getDocumentAsString(XmlDocument document)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // This is overridden three lines down, so the declaration is written.
            settings.OmitXmlDeclaration = true;
            // StringWriter has UTF-16 encoding, so the written declaration reports utf-16 whatever
            // is set here.
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            settings.NewLineChars = "\n";

            System.IO.StringWriter writer = new System.IO.StringWriter();
            XmlWriter w = XmlWriter.Create(writer, settings);
            document.WriteTo(w);
            w.Close();
            return writer.ToString();
        }

        /// <summary> Adds a new element to an already existing xml document. This new
        /// element will be the new root element.
        ///
        /// </summary>
        /// <param name="document">
        /// </param>
        /// <param name="tagName">
        /// </param>
        /// <returns> XmlElement
        /// </returns>
        public static XmlElement addElement(XmlDocument document, String tagName)
        {
            XmlElement elem = document.CreateElement(tagName);
            // An XmlDocument allows one root element; calling this on a document that already has
            // one throws.
            document.AppendChild(elem);
            return elem;
        }

        /// <summary> Adds a new child element to an already existing xml elemet;
        /// </summary>
        /// <param name="parent">ist the element where we will add a new child.
        /// </param>
        /// <param name="tagName">ist the tag name of that new child.
        /// </param>
        /// <returns> XmlElement
        /// </returns>
        public static XmlElement addElement(XmlElement parent, String tagName)
        {
            XmlElement elem = parent.OwnerDocument.CreateElement(tagName);
            parent.AppendChild(elem);
            return elem;
        }

        /// <summary> Adds a new attribute to an existing xml element.
        /// </summary>
        /// <param name="element">into which the new attribute will be inserted. element
        /// </param>
        /// <param name="name">of the attribute. name
        /// </param>
        /// <param name="val">of the attribute. val
        /// </param>
        public static void addAttribute(XmlElement element, String name, String val)
        {
            XmlAttribute attr = element.OwnerDocument.CreateAttribute(name);
            attr.Value = val;
            element.Attributes.Append(attr);
        }

        /// <summary> Inserts a text into an already existing xml element.
        /// </summary>
        /// <param name="element">
        /// </param>
        /// <param name="text">
        /// </param>
        public static void addText(XmlElement element, String text)
        {
            // InnerText replaces all existing child nodes of the element and escapes markup in the
            // text.
            element.InnerText = text;
        }

        /// <summary> Creates a new empty xml document.
        /// </summary>
        /// <returns> XmlDocument
        /// </returns>
        public static XmlDocument createDocument()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // On a new document DocumentElement is null, so InsertBefore appends the declaration
            // as the first node.
            doc.InsertBefore(xmldecl, doc.DocumentElement);
            return doc;
        }

        /// <summary> removes the given xml element from the given xml element.
        /// </summary>
        /// <param name="parent">
        /// </param>
        /// <param name="child">
        /// </param>
        public static void removeElement(XmlElement parent, XmlElement child)
        {
            parent.RemoveChild(child);
        }
    }
}
