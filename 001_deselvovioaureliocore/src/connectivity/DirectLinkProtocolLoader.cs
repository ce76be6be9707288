/*
 * Builds the direct-link protocol stack for a connection. getConnection hands out a Connection
 * bound to this loader, but only for the protocol name "directlink" in any letter case. load later
 * wires that connection to a new high-level and a new low-level direct-link protocol and to a
 * device created from its name. The high-level side gets mapping data read from "directlink.xml"
 * inside MappingDirectory, so the directory has to be set before load runs.
 */
using de.selvovio.aurelio.core.connectivity.device;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.util;
using log4net;
using System;
using System.IO;

namespace de.selvovio.aurelio.core.connectivity
{
    public class DirectLinkProtocolLoader : ProtocolLoader
    {
        public string MappingDirectory
        {
            get  { return getMappingDirectory(); }
            set  { setMappingDirectory(value); }
        }
        private static ILog logger = LogManager.GetLogger(typeof(DirectLinkProtocolLoader));
        /// <summary>
        /// Static, so every loader instance shares this one factory; createDevice receives the
        /// forDevice name unchanged.
        /// </summary>
        private static DeviceFactory deviceFactory = new DefaultDeviceFactory();

        private string mappingDirectory;
        
        public void  load(BaseConnection baseConnection, String protocolName, String forDevice)
        {
            // The cast throws InvalidCastException when the object passed in is not a Connection.
            Connection connection = (Connection) baseConnection;
            de.selvovio.aurelio.core.connectivity.highlevel.directlink.HighLevelProtocolDirectLink highLevelProtocol = new de.selvovio.aurelio.core.connectivity.highlevel.directlink.HighLevelProtocolDirectLink();
            // If the mapping file cannot be read, getMappingInformation logs the error and null is
            // passed on here.
            highLevelProtocol.setMappingInformation(getMappingInformation());
            de.selvovio.aurelio.core.connectivity.LowLevelProtocol lowLevelProtocol = new de.selvovio.aurelio.core.connectivity.lowlevel.LowLevelProtocolDirectLink();
            Device device = deviceFactory.createDevice(forDevice);
            highLevelProtocol.setScope(connection.getScope());
            connection.setHighLevelProtocol(highLevelProtocol);
            connection.setLowLevelProtocol(lowLevelProtocol);
            // Together with setLowLevelProtocol above, this links the connection and the low-level
            // protocol in both directions.
            lowLevelProtocol.setLowLevelHandler(connection);
            lowLevelProtocol.setDevice(device);
        }
        
        private MappingInformation getMappingInformation()
        {
            // Plain string concatenation with no separator added, so the directory must end with
            // one: "maps/" gives "maps/directlink.xml", but "maps" gives "mapsdirectlink.xml".
            var path = mappingDirectory + "directlink.xml";
            var mappingInformation = new MappingInformation();
            try
            {
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                mappingInformation.load(fileStream);

            }
            catch (Exception ex)
            {
            	// Any failure, whether opening or parsing the file, is logged with the path and
            	// yields null instead of an exception.
            	logger.Error( new LocalizedErrorMessage( "AU-XS-E004", "Could not load mapping information from file {0}: {1}", path, ex));
            	return null;
			}
			return mappingInformation;
        }
        
        public BaseConnection getConnection(String protocolName)
        {
            // A null protocolName throws here, because Equals is called on it.
            if (protocolName.Equals("directlink", StringComparison.OrdinalIgnoreCase))
            {
                Connection connection = new Connection();
                connection.setProtocolLoader(this);
                return connection;
            }
            else
            {
                // Any other protocol name yields null rather than an exception.
                return null;
            }
        }
        
        public String getMappingDirectory()
        {
            return mappingDirectory;
        }
        
        public void  setMappingDirectory(String mappingDirectory)
        {
            this.mappingDirectory = mappingDirectory;
        }
    }
}
