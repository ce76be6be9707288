/*
 * Reads a protocol definition XML file into a Protocol object, in order: general info and the
 * models it applies to, then the parameter list, then the supported devices. Each section is read
 * only if it is present. Device child elements go one by one to DeviceImporter.load, and each
 * result is stored under its Kind, the key that Connection.Device later uses to find default
 * values. Missing sections fall back to defaults: the file name for name and description, a single
 * standalone model, and one empty device of each of the three kinds.
 */
using System.IO;
using System.Xml;
using System;

using de.selvovio.aurelio.labM.client.util;
using de.selvovio.aurelio.labM.client.config.model;

namespace de.selvovio.aurelio.labM.client.config.util
{
    /// <summary>
    /// Import Protocol Configuration file (Format: XML).
    /// </summary>
    public class XMLProtocolImporter
    {
        /// <summary>
        /// Imports the specified file into a protocol.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The imported protocol.</returns>
        public static Protocol import(string fileName)
        {
            Protocol p = new Protocol();

            // For example, "C:\conf\astm.xml" gives Name and Description "astm". A protocolinfo
            // description element overwrites only Description.
            p.Name = Path.GetFileNameWithoutExtension(fileName);
            p.Description = p.Name;

            //Load XML Document
            XmlDocument doc = XmlTools.loadDocumentFromFile(fileName, null);

            //Get pointer on root node
            XmlNode rootNode = doc.DocumentElement;
            // The root element name must be exactly "protocol", compared case-sensitively.
            if (!rootNode.Name.Equals("protocol")) //Verify Document Type
            {
                throw new System.Exception(fileName + " is not a protocol xml file");
            }

            // general protocol info

            XmlNode info = doc.SelectSingleNode("protocol/protocolinfo");

            if (info != null)
            {
                XmlNode description = info.SelectSingleNode("description");
                if (description != null)
                {
                    p.Description = description.InnerText;
                }

                XmlNode vendor = info.SelectSingleNode("vendor");
                if (vendor != null)
                {
                    p.Vendor = vendor.InnerText;
                }

                XmlNodeList features = info.SelectNodes("feature");
                if (features != null)
                    foreach (XmlElement element in features)
                    {
                        String name = XmlTools.getElementAttribute(element, "name", true);
                        String value = XmlTools.getElementAttribute(element, "value", false);
                        // Each feature element's name and value attributes are added straight into
                        // p.Features.
                        p.Features.Add(name, value);
                    }


                XmlNodeList appliesTo = info.SelectNodes("applies-to");
                if (appliesTo != null)
                    foreach (XmlElement element in appliesTo)
                    {
                        String name = XmlTools.getElementAttribute(element, "name", false);
                        String mode = XmlTools.getElementAttribute(element, "mode", false);
                        String kind = XmlTools.getElementAttribute(element, "kind", false);

                        // Each model keeps a back-reference to the protocol p, which
                        // Connection.Protocol reads through Model.Protocol.
                        p.Models.Add(new Model() { Name = name, Mode = mode, Kind = kind, Protocol = p });
                    }



                // if nothin specified, the protocol is standalone
                if (p.Models.Count == 0)
                    p.Models.Add(new Model() { Name = p.Description, Protocol = p });
            }


            // protocol parameters

            XmlNodeList parameters = rootNode.SelectNodes("parameters/parameter");
            if (parameters != null)
                foreach (XmlElement element in parameters)
                {
                    String name = XmlTools.getElementAttribute(element, "name", true);
                    String defaultValue = XmlTools.getElementAttribute(element, "default", false);
                    String documentation = XmlTools.getElementAttribute(element, "documentation", false);
                    String visibility = XmlTools.getElementAttribute(element, "visibility", true);
                    ProtocolParameterVisibility visib;
                    // The comparison is case-sensitive: "Private", "PUBLIC" or a missing attribute
                    // (null) all give UNDEFINED.
                    if (visibility == "private")
                        visib = ProtocolParameterVisibility.PRIVATE;
                    else if (visibility == "public")
                        visib = ProtocolParameterVisibility.PUBLIC;
                    else
                        visib = ProtocolParameterVisibility.UNDEFINED;

                    p.Parameters.Add(new ProtocolParameter(name, defaultValue, documentation, visib));
                }



            // Supported Devices 

            XmlNode device = rootNode.SelectSingleNode("device");

            if (device != null)
            {
                XmlNodeList childs = device.SelectNodes("./*");
                if (childs != null)
                {
                    foreach (XmlElement element in childs)
                    {
                        ConnectionDevice connectionDevice = DeviceImporter.load(element);
                        // The device is keyed by its own Kind, not by the element name.
                        // Connection.Device uses that key to copy these devices in as
                        // DefaultValues.
                        p.SupportedDevices.Add(connectionDevice.Kind, connectionDevice);
                    }
                }
            }

            // if nothing has been specified - add all (null values will be filled with
            // default values when connection is created

            if (p.SupportedDevices.Count == 0)
            {
                p.SupportedDevices.Add("file", new ConnectionDeviceFile());
                p.SupportedDevices.Add("socket", new ConnectionDeviceSocket());
                p.SupportedDevices.Add("serial", new ConnectionDeviceSerial());
            }

            return p;
        }

    }
}
