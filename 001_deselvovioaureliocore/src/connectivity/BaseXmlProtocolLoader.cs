/*
 * Builds a connection's runtime stack from an XML protocol description: a device, a low-level
 * protocol and a high-level protocol, each created by a factory from a type name and then
 * configured from an XML element. Subclasses supply the protocol root element and the translation
 * elements. The protected finders pick the `device`, `lowlevel`, `highlevel` and `parameters`
 * children out of that root. load runs these steps in a fixed order, and only at the end wires the
 * parts to the connection and to each other. Static helpers open the embedded XSD schemas and
 * check a protocol's required engine version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using de.selvovio.aurelio.core.connectivity.device;
using de.selvovio.aurelio.core.connectivity.highlevel;
using de.selvovio.aurelio.core.connectivity.highlevel.translation;
using de.selvovio.aurelio.core.connectivity.lowlevel;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;

using log4net;

namespace de.selvovio.aurelio.core.connectivity
{
    public abstract class BaseXmlProtocolLoader : ProtocolLoader
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BaseXmlProtocolLoader));

        /// <summary>
        /// The device factory and its configurator can be swapped through the setters or through
        /// the DeviceFactory and XmlConfigurator properties. The protocol and translation factories
        /// below are fixed when the loader is constructed.
        /// </summary>
        private DeviceFactory deviceFactory = new DefaultDeviceFactory();
        private XmlDeviceConfigurator xmlConfigurator = new XmlDeviceConfigurator();

        private readonly LowLevelProtocolFactory lowLevelProtocolFactory = new DefaultLowLevelProtocolFactory();
        private readonly XmlLowLevelProtocolConfigurator xmlLowLevelProtocolConfigurator = new XmlLowLevelProtocolConfigurator();

        private readonly HighLevelProtocolFactory highLevelProtocolFactory = new DefaultHighLevelProtocolFactory();
        private readonly XmlHighLevelProtocolConfigurator xmlHighLevelProtocolConfigurator = new XmlHighLevelProtocolConfigurator();

        private readonly TranslationFactory translationFactory = new DefaultTranslationFactory();
        private readonly XmlTranslationConfigurer xmlTranslationConfigurer = new XmlTranslationConfigurer();

        protected BaseXmlProtocolLoader() { }

        /// <summary>
        /// Each entry maps a key to an element, and each child element of that element describes
        /// one translation; processTranslations adds them to the high-level protocol under that
        /// key. Returning null means no translations.
        /// </summary>
        protected abstract IDictionary<String, XmlElement> getTranslations(BaseConnection connection, String protocolName, String forDevice);

        /// <summary>
        /// Every finder below calls this again instead of keeping the root, so one load call
        /// requests the root several times with the same arguments.
        /// </summary>
        protected abstract XmlElement getRootElement(BaseConnection connection, String protocolName, String forDevice);

        /// <summary>
        /// GetManifestResourceStream returns null when no resource of that name is embedded in the
        /// assembly. A non-null stream belongs to the caller, who disposes it.
        /// </summary>
        public static Stream getProtocolSchemaStream()
        {
            return typeof(BaseXmlProtocolLoader).Assembly.GetManifestResourceStream("de.selvovio.aurelio.resources.xsd.ProtocolSchema.xsd");
        }

        public static Stream getTranslationSchemaStream()
        {
            return typeof(BaseXmlProtocolLoader).Assembly.GetManifestResourceStream("de.selvovio.aurelio.resources.xsd.TranslationSchema.xsd");
        }

        /// <summary>
        /// Requires a non-null forDevice and a baseConnection that is really a Connection. For any
        /// other BaseConnection subtype, the cast below throws InvalidCastException.
        /// </summary>
        public void load(BaseConnection baseConnection, String protocolName, String forDevice)
        {
            if (forDevice == null)
                throw new Exception("Cannot configure connection " + baseConnection.getSenderID() + ". No device given");

            Connection connection = (Connection)baseConnection;
            // The device type is the device name itself, so the tag name used under `<device>`
            // must also be a type the device factory can create.
            string deviceType = getDeviceType(connection, protocolName, forDevice);
            Device device = deviceFactory.createDevice(deviceType);

            XmlElement deviceElement = getDeviceElement(connection, protocolName, forDevice);
            xmlConfigurator.configure(device, deviceElement);

            // The matching `<lowlevel>` block is searched twice: once here for its type and again
            // below for its configuration element. Both searches read the root with the same
            // arguments and pick the same block.
            string lowLevelProtocolType = getLowLevelProtocolType(connection, protocolName, forDevice);
            LowLevelProtocol lowLevelProtocol = lowLevelProtocolFactory.createLowLevelProtocol(lowLevelProtocolType);

            XmlElement lowLevelProtocolElement = getLowLevelProtocolElement(connection, protocolName, forDevice);
            xmlLowLevelProtocolConfigurator.configure(lowLevelProtocol, lowLevelProtocolElement);

            string highlevelProtocolType = getHighLevelProtocolType(connection, protocolName, forDevice);
            HighLevelProtocol highLevelProtocol = highLevelProtocolFactory.create(highlevelProtocolType);

            // Translations are added to the high-level protocol before its own `<highlevel>`
            // element configures it.
            IDictionary<String, XmlElement> translationMap = getTranslations(connection, protocolName, forDevice);
            processTranslations(highLevelProtocol, translationMap);

            XmlElement highlevelProtocolElement = getHighLevelProtocolElement(connection, protocolName, forDevice);
            xmlHighLevelProtocolConfigurator.configure(highLevelProtocol, highlevelProtocolElement);

            // Parameter defaults go into the connection's scope before the protocols are attached
            // to the connection.
            XmlElement parametersElement = getParametersElement(connection, protocolName, forDevice);
            processParameters(connection, parametersElement);

            // Wiring happens only after every lookup and configuration step has succeeded, so an
            // exception earlier in load leaves the connection's protocols as they were. The
            // high-level protocol shares the connection's scope. The low-level protocol reports to
            // the connection as its handler and drives the newly configured device.
            connection.setHighLevelProtocol(highLevelProtocol);
            highLevelProtocol.setScope(connection.getScope());

            connection.setLowLevelProtocol(lowLevelProtocol);
            lowLevelProtocol.setLowLevelHandler(connection);
            lowLevelProtocol.setDevice(device);
        }

        /// <summary>
        /// protocolName is not used; each call returns a new Connection that points back to this
        /// loader.
        /// </summary>
        public BaseConnection getConnection(String protocolName)
        {
            Connection connection = new Connection();
            connection.setProtocolLoader(this);
            return connection;
        }

        private void processParameters(Connection connection, XmlElement parametersElement)
        {
            if (parametersElement != null)
            {
                XmlNodeList elemList = parametersElement.SelectNodes("parameter");

                foreach (XmlElement parameterElement in elemList)
                {
                    String name = XmlTools.safeGetAttrib(parameterElement, "name", true);
                    Value defaultValue = getAttribAsValue(parameterElement, "default");

                    if (defaultValue != null && !name.Equals(""))
                    {
                        connection.getScope().setValue(name, defaultValue, (Context)null);
                    }
                }
            }
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, so an absent
        /// attribute and empty text both give null. Any other text goes through the script value
        /// parser. Text that fails to parse is logged and still returned as a non-null
        /// ValueInvalid, so processParameters stores it like any other value.
        /// </summary>
        protected static Value getAttribAsValue(XmlElement element, String name)
        {
            String text = element.GetAttribute(name);

            if (text == null || text.Equals(""))
            {
                return null;
            }

            Scanner scanner = new Scanner(new StringReader(text));
            ValueParser parser = new ValueParser();
            Value value = parser.parse(scanner, "tistringstream");

            if (value is ValueInvalid)
            {
                logger.Error(new LocalizedErrorMessage("AU-BX-E001", "Attribute {0} of Element {1} could not be parsed: {2}", name, element.Name, value));
            }

            return value;
        }

        public DeviceFactory getDeviceFactory()
        {
            return deviceFactory;
        }

        public void setDeviceFactory(DeviceFactory deviceFactory)
        {
            this.deviceFactory = deviceFactory;
        }

        public XmlDeviceConfigurator getXmlConfigurator()
        {
            return xmlConfigurator;
        }

        public void setXmlConfigurator(XmlDeviceConfigurator xmlConfigurator)
        {
            this.xmlConfigurator = xmlConfigurator;
        }

        /// <summary>
        /// For each map entry, every child element of its value becomes one Translation. The
        /// required type attribute picks the implementation from the factory, the element
        /// configures it, and the translation is added under the entry's key, so one key can
        /// collect several translations. A null map adds nothing.
        /// </summary>
        private void processTranslations(HighLevelProtocol highLevelProtocol, IDictionary<String, XmlElement> translationMap)
        {
            if (translationMap == null)
            {
                return;
            }

            foreach (KeyValuePair<String, XmlElement> entry in translationMap)
            {
                XmlNodeList elemList = entry.Value.SelectNodes("./*");
                foreach (XmlElement translationsElement in elemList)
                {
                    String type = XmlTools.safeGetAttrib(translationsElement, "type", true);
                    Translation translation = translationFactory.createTranslation(type);
                    xmlTranslationConfigurer.configure(translation, translationsElement);
                    highLevelProtocol.addTranslation(entry.Key, translation);
                }
            }
        }


        /// <summary>
        /// Looks only inside the root's first `&lt;device&gt;` child and returns the first child
        /// element whose tag name equals forDevice exactly (case-sensitive). Returns null when
        /// there is no `&lt;device&gt;` element or no matching child.
        /// </summary>
        protected XmlElement getDeviceElement(BaseConnection connection, String protocolName, String forDevice)
        {
            XmlElement deviceElement = null;
            XmlElement rootElement = getRootElement(connection, protocolName, forDevice);
            XmlElement devicesElement = (XmlElement)rootElement.SelectSingleNode("device");

            if (devicesElement != null)
            {
                XmlNodeList elemList = devicesElement.SelectNodes("./*");
                foreach (XmlElement element in elemList)
                {
                    if (forDevice != null && element.Name.Equals(forDevice))
                    {
                        deviceElement = element;
                        break;
                    }
                }
            }
            return deviceElement;
        }

        /// <summary>
        /// Ignores connection and protocolName and returns the device name unchanged.
        /// </summary>
        protected String getDeviceType(BaseConnection connection, String protocolName, String forDevice)
        {
            return forDevice;
        }

        protected XmlElement getHighLevelProtocolElement(BaseConnection connection, string protocolName, string forDevice)
        {
            XmlElement rootElement = getRootElement(connection, protocolName, forDevice);
            return (XmlElement)rootElement.SelectSingleNode("highlevel");
        }

        /// <summary>
        /// Every protocol loaded through this class gets the "freeform" high-level protocol,
        /// whatever the XML contains.
        /// </summary>
        protected string getHighLevelProtocolType(BaseConnection connection, string protocolName, string forDevice)
        {
            return "freeform";
        }

        /// <summary>
        /// Picks the first `&lt;lowlevel&gt;` block in document order whose device attribute is
        /// empty or contains forDevice as a substring, then returns its only child element. For
        /// example, device="modemA,modemB" matches forDevice "modemB", and also matches "modem",
        /// because Contains compares text rather than list items. Throws when no block matches.
        /// </summary>
        protected XmlElement getLowLevelProtocolElement(BaseConnection connection, string protocolName, string forDevice)
        {
            XmlElement rootElement = getRootElement(connection, protocolName, forDevice);
            XmlElement lowLevelProtocolElement = null;
            XmlNodeList protocolNodes = rootElement.SelectNodes("lowlevel");
            foreach (XmlElement node in protocolNodes)
            {
                string deviceTypesValue = XmlTools.safeGetAttrib(node, "device", true);
                // When no block matches, no block is selected.
                if (deviceTypesValue.Equals("") || forDevice == null || deviceTypesValue.Contains(forDevice))
                {
                    lowLevelProtocolElement = node;
                    break;
                }
            }

            if (lowLevelProtocolElement == null)
            {
                logger.Error(new LocalizedErrorMessage("AU-BX-E002", "No valid lowlevel found"));
                throw new Exception("No valid lowLevel found");
            }

            // The sole child's tag name becomes the low-level protocol type, so a block with zero
            // or several child elements is rejected with an exception.
            if (lowLevelProtocolElement.SelectNodes("./*").Count != 1)
            {
                throw new Exception("<lowlevel> element must contain exactly one sub-element");
            }

            XmlElement lowLevelSubElement = (XmlElement)lowLevelProtocolElement.SelectNodes("./*")[0];

            return lowLevelSubElement;
        }

        /// <summary>
        /// The type is the tag name of that child, so
        /// `&lt;lowlevel&gt;&lt;serial/&gt;&lt;/lowlevel&gt;` gives "serial" to the low-level
        /// factory.
        /// </summary>
        protected string getLowLevelProtocolType(BaseConnection connection, string protocolName, string forDevice)
        {
            XmlElement lowLevelProtocolElement = getLowLevelProtocolElement(connection, protocolName, forDevice);
            return lowLevelProtocolElement.Name;
        }

        /// <summary>
        /// This is the only virtual finder, so a subclass can supply parameters from somewhere
        /// other than the root's first `&lt;parameters&gt;` child. Returning null skips parameter
        /// processing.
        /// </summary>
        protected virtual XmlElement getParametersElement(BaseConnection connection, string protocolName, string forDevice)
        {
            XmlElement rootElement = getRootElement(connection, protocolName, forDevice);
            return (XmlElement)rootElement.SelectSingleNode("parameters");
        }

        /// <summary>
        /// Throws a LocalizedRuntimeException when VersionUtil reports that the running engine
        /// version does not meet requiredVersion.
        /// </summary>
        protected static void checkRequiredVersion(String protocolName, String requiredVersion)
        {
            if (!VersionUtil.hasRequiredVersion(requiredVersion, VersionUtil.getVersion()))
            {
                throw new LocalizedRuntimeException(
                    "AU-XP-E003",
                    "Protocol {0} requires aurelio-core version >= {1}. This engine only is version {2}",
                    protocolName, requiredVersion, VersionUtil.getVersion());
            }
        }

        /// <summary>
        /// Rejects any root whose tag is not `&lt;protocol&gt;`. A missing required-version
        /// attribute comes back from GetAttribute as an empty string, not null.
        /// </summary>
        protected static String getRequiredVersion(XmlElement root)
        {
            if (!("protocol".Equals(root.Name)))
            {
                throw new LocalizedRuntimeException(
                    "AU-XP-E002",
                    "Invalid protocol file. Root tag must be '<protocol>' but is {0}",
                    root.Name);
            }
            return root.GetAttribute("required-version");
        }

        /// <summary>
        /// Property form of getDeviceFactory/setDeviceFactory; a factory set here is used by later
        /// load calls.
        /// </summary>
        public DeviceFactory DeviceFactory
        {
            get => getDeviceFactory();
            set => setDeviceFactory(value);
        }
        public XmlDeviceConfigurator XmlConfigurator
        {
            get => getXmlConfigurator();
            set => setXmlConfigurator(value);
        }

    }
}
