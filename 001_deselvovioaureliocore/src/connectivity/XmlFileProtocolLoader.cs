/*
 * Locates a protocol definition on disk: the protocol document is read from the protocol directory
 * as <name>.xml and validated against the protocol schema. Every .xml file in the protocol's own
 * subfolder of the translation directory becomes one entry in a translation map. Both directories
 * are plain fields, filled by the two-argument constructor or the setters, and must be set before
 * getRootElement or getTranslations run. The required version declared in the root element is
 * checked after a successful load, and also on an unvalidated reparse when loading fails.
 */
namespace de.selvovio.aurelio.core.connectivity
{
using System;
using System.Xml;
using log4net;
using System.IO;
using System.Collections.Generic;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;
/// <summary>
/// Loads the protocol configuration (xml root element) and the translations
/// from xml files in the protocol and translation directories.
/// </summary>
public class XmlFileProtocolLoader : BaseXmlProtocolLoader
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(XmlFileProtocolLoader));

    private string protocolDirectory;
    /// <summary>
    /// Starts as an empty string, unlike protocolDirectory, which stays null until the two-argument
    /// constructor or setProtocolDirectory assigns it.
    /// </summary>
    private string translationDirectory = "";

    public XmlFileProtocolLoader ()
    {
    }

    public XmlFileProtocolLoader(string protocolDirectory, string translationDirectory)
    {
        this.protocolDirectory = protocolDirectory;
        this.translationDirectory = translationDirectory;
    }

    /// <summary>
    /// Loads the prototcol file
    /// </summary>
    /// <param name="protocolName">filename without extension</param>
    /// <returns>the root element of the xml</returns>
    protected override XmlElement getRootElement(BaseConnection connection, String protocolName, String forDevice)
    {

        String FQprotocolName = FileUtil.makeFullName(protocolDirectory, protocolName + ".xml");

        try
        {
            // This is the schema-validated parse: a missing file or a document that breaks the
            // protocol schema throws here and moves control to the catch block.
            XmlDocument doc = XmlDocumentLoader.loadDocument(new FileStream(FQprotocolName, FileMode.Open, FileAccess.Read, FileShare.Read),  getProtocolSchemaStream());
            checkRequiredVersion(protocolName, getRequiredVersion(doc.DocumentElement));
            return doc.DocumentElement;
        }
        catch (Exception e)
        {
            // Reparses the same file without the protocol schema so that the required-version
            // check still runs on a document that failed validation. If the reparse itself throws,
            // for example because the file is missing, that exception propagates instead of the
            // original one.
            checkRequiredVersion(protocolName, getRequiredVersion(protocolName));
            throw e;
        }
    }

    protected String getRequiredVersion(String protocolName)
    {
        String FQprotocolName = FileUtil.makeFullName(protocolDirectory, protocolName + ".xml");
        try
        {
            // Reads the document with a null schema stream instead of the protocol schema, so a
            // version can still be taken from a file that failed validation in getRootElement.
            XmlDocument doc = XmlDocumentLoader.loadDocument(new FileStream(FQprotocolName, FileMode.Open, FileAccess.Read, FileShare.Read), (Stream)null);
            return getRequiredVersion(doc.DocumentElement);
        }
        catch (Exception e)
        {
            throw e;
        }
    }


    /// <summary>
    /// Loads all translation files and converts them to a map
    /// </summary>
    protected override IDictionary<String, XmlElement> getTranslations(BaseConnection connection, String protocolName, String forDevice)
    {
        IDictionary<String, XmlElement>  translationMap = new Dictionary<String, XmlElement>();
        //get all translations e.g.  protocol/*.xml
        FileInfo[] files = FileUtil.listFiles(FileUtil.makeFullName(translationDirectory, protocolName + "/*.xml"));
        if (files != null)
        {
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo currFile = files[i];
                logger.Debug("Processing translation file " + currFile.FullName);

                try
                {
                    XmlDocument doc = XmlDocumentLoader.loadDocument(new FileStream(currFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read), getTranslationSchemaStream());
                    // The key is the lower-cased file name without its .xml suffix, so DE.XML
                    // becomes de. Two files that lower-case to the same key share one entry, and
                    // the one processed later wins.
                    String translationName = currFile.Name.ToLower();

                    if (translationName.EndsWith(".xml"))
                    {
                        translationName = translationName.Substring(0, translationName.Length - 4);
                    }
                    translationMap[translationName] = doc.DocumentElement;
                }
                catch (Exception e)
                {
                    // A file that cannot be opened or fails translation-schema validation is
                    // logged and skipped, so one bad translation does not stop the rest from
                    // loading.
                    logger.Error(new LocalizedErrorMessage("AU-XP-E001", "Error processing translation file {0}: {1}", currFile.FullName, e));
                }
            }
        }
        return translationMap;
    }

    public string getProtocolDirectory()
    {
        return protocolDirectory;
    }

    public void setProtocolDirectory(string protocolDirectory)
    {
        this.protocolDirectory = protocolDirectory;
    }

    public void setTranslationDirectory(string translationDirectory)
    {
        this.translationDirectory = translationDirectory;
    }

    public String getTranlationDirectory()
    {
        return translationDirectory;
    }

    public string ProtocolDirectory
    {
        get
        {
            return getProtocolDirectory();
        }
        set
        {
            setProtocolDirectory(value);
        }
    }


    /// <summary>
    /// Read-only counterpart of the write-only TranslationDirectory property below; between them
    /// they expose the translation directory field.
    /// </summary>
    public string TranlationDirectory
    {
        get
        {
            return getTranlationDirectory();
        }
    }

    public string TranslationDirectory
    {
        set
        {
            setTranslationDirectory(value);
        }
    }
}
}
