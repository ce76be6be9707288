namespace de.selvovio.aurelio.core.connectivity
{
using System;
using System.Xml;
using System.Collections.Generic;
using de.selvovio.aurelio.core.util.xml;
/// <summary>
/// Loader Subsystem for Loading from Memory
/// </summary>
public class XmlMemoryProtocolLoader : BaseXmlProtocolLoader
{
    /// <summary>
    /// Both fields are held as given; the same root element and map are returned on every call.
    /// </summary>
    private XmlElement rootElement;
    private IDictionary<String, XmlElement> translationMap;

    ///<summary>
    /// Contructor fo the memory Loader
    /// </summary>
    public XmlMemoryProtocolLoader(XmlElement rootElement, IDictionary<String, XmlElement> translationMap)
    {
        this.rootElement = rootElement;
        this.translationMap = translationMap;
    }

    protected override XmlElement getRootElement(BaseConnection connection, String protocolName, String forDevice)
    {
        // The version check runs on every call, so an in-memory protocol is held to the same
        // required-version rule as a file one.
        String requiredVersion = getRequiredVersion(rootElement);
        checkRequiredVersion(protocolName,requiredVersion);
        return rootElement;
    }

    /// <summary>
    /// Returns the translation map held in memory
    /// </summary>
    protected override IDictionary<String, XmlElement> getTranslations(BaseConnection connection, String protocolName, String forDevice)
    {
        // Returns the map passed to the constructor, which may be null.
        return translationMap;
    }
}
}
