using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Xml.Schema;

namespace de.selvovio.aurelio.labM.client.util
{
	/**
	 * Stellt XML-Support Funktionen zur Verfügung.
	 */
	class XmlTools 
	{

		/**
		 * Läd ein XML-Dokument aus einer Datei.
		 * @param fileName Dateiname
		 * @param schemaName wird nicht ausgewertet
		 */
		public static XmlDocument loadDocumentFromFile(String fileName, String schemaName) 
		{
			// Closed in finally, also when parsing throws. Load reads the whole input, so the
			// document keeps no link to the file.
			StreamReader fileInput = new StreamReader(fileName);
			try 
			{
				return loadDocumentFromStream(fileInput, schemaName);
			} finally {
				fileInput.Close();
			}
		}
		
		/**
		 * Läd ein XML-Dokument aus einer Datei, ohne Schema.
		 * @param fileName Dateiname
		 */
		public static XmlDocument loadDocumentFromFile(String fileName) 
		{
			return loadDocumentFromFile(fileName, null);
		}

		/**
		 * Läd ein XML-Dokument aus einem String.
		 * @param xml String
		 * @param schemaName wird nicht ausgewertet
		 */
		public static XmlDocument loadDocumentFromString(String xml, String schemaName) 
		{
			// A StringReader holds no external resource, so it is not closed.
			StringReader fileInput = new StringReader(xml);
			return loadDocumentFromStream(fileInput, schemaName);
		}
		
		/**
		 * Läd ein XML-Dokument aus einem Stream.
		 * @param inputStream Der Eingabestream
		 * @param schemaName wird nicht ausgewertet
		 */
		public static XmlDocument loadDocumentFromStream(TextReader input, String schemaName) 
		{
			XmlDocument document = null;
			// Default settings, so no schema is checked and schemaName is never read. A document
			// containing a DTD is rejected.
			XmlReaderSettings settings = new XmlReaderSettings();

			XmlReader xmlReader = XmlReader.Create(input, settings);
		
			document = new XmlDocument();
			document.Load(xmlReader);
		
			return document;
		}

		/**
		 * Liefert den Inhalt des XML-Dokuments als String für Debug-Zwecke.
		 * @param document Dokument
		 * @return XML als String
		 */
		public static String getDocumentAsString(XmlDocument document) 
		{
			XmlWriterSettings settings = new XmlWriterSettings();

			settings.OmitXmlDeclaration = true;
			settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            // Line breaks are always "\n", whatever the platform.
            settings.NewLineChars = "\n";
			// With a StringWriter, the declaration names the writer's UTF-16 encoding and not the
			// Encoding set above.
			StringWriter sw = new StringWriter();
			XmlWriter xtw = XmlWriter.Create(sw, settings);
            
            document.WriteTo(xtw);
            
            // Closing flushes buffered output into sw. Without it the returned text can be cut
            // short.
            xtw.Close();

	        return sw.ToString();
		}

		/**
		 * Liefert den Inhalt eines Attribut eines Elements als String.
		 * @param element Element
		 * @param attribute Attribut
		 * @param convertToLowerCase Soll Inhalt in Kleinbuchstaben umgewandelt werden.
		 * @return Attributwert oder null, wenn das Attribut fehlt
		 */
		public static String getElementAttribute(XmlElement element, String attribute, bool convertToLowerCase) 
		{
			// A missing attribute gives null, while a present empty one gives "".
			if (! element.HasAttribute(attribute))
			{
				return null;
			}
	        
			String attributeValue = element.GetAttribute(attribute);
	        if (attributeValue == null) 
			{
	            attributeValue = "";
	        } 
			else if (convertToLowerCase) 
			{
	            // Uses the current culture, so results can differ between locales.
	            attributeValue = attributeValue.ToLower();
	        }
			
			return attributeValue;
		}
		
		/**
		 * Liefert den Inhalt eines Attribut eines Elements unverändert als String.
		 * @param element Element
		 * @param attribute Attribut
		 * @return Attributwert oder null, wenn das Attribut fehlt
		 */
		public static String getElementAttribute(XmlElement element, String attribute) 
		{
			return getElementAttribute(element, attribute, false);
		}

		/**
		 * Erzeugt ein neues Element und hängt es beim aktuellen als letztes Kind ein.
		 * @param name Name des neuen Elements
		 * @return Instanz des neuen Elements
		 */
		public static XmlElement addElement(XmlDocument document, String tagName) 
		{
			XmlElement result = document.CreateElement(tagName);
			// A document takes only one element child. A second call on the same document throws.
			document.AppendChild(result);
			return result;
		}
		
		/**
		 * Erzeugt ein neues Element und hängt es beim aktuellen als letztes Kind ein.
		 * @param name Name des neuen Elements
		 * @return Instanz des neuen Elements
		 */
		public static XmlElement addElement(XmlElement parent, String tagName) 
		{
			// Created through the parent's owner document, because nodes from another document
			// cannot be appended.
			XmlElement result = parent.OwnerDocument.CreateElement(tagName);
			parent.AppendChild(result);
			return result;
		}
			
		/**
		 * Erzeugt ein neues Attribut am Element.
		 * @param name Name des neuen Attributs
		 * @param value Wert des Attributs
		 */
		public static void addAttribute(XmlElement element, String name, String val) 
		{
			XmlAttribute attribute = element.OwnerDocument.CreateAttribute(name);
			
			attribute.Value = val;
			// An existing attribute with the same name is replaced, not duplicated.
			element.Attributes.Append(attribute);
		}
	
		/**
		 * Setzt den Innertext eines Elements (ersetzt sämtlichen vorhandenen InnerText)
		 * @param element Element
		 * @param text Innertext
		 */
		public static void addText(XmlElement element, String text) 
		{
            // Replaces all children, including child elements. Markup characters in text are
            // escaped on output.
            element.InnerText = text;
        }
	
		/**
		 * Erzeugt ein leeres Dokument
		 * @return Instanz
		 */
		public static XmlDocument createDocument() 
		{
			XmlDocument document = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
			// A new document has no DocumentElement yet, so the declaration becomes its first
			// child and later elements follow it.
			document.InsertBefore(xmldecl, document.DocumentElement);

			return document;
		}
	}
}
