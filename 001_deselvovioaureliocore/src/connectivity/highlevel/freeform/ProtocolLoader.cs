/*
 * Loads a named protocol for a device type into a Connection.
 */
namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform{
    public interface ProtocolLoader{
        
        void load(Connection intoConnection, string protocolName, string deviceType);
    }
}
