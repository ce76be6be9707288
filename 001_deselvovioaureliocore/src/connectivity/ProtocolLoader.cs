/*
 * Loads a named protocol for a device type into a BaseConnection, and returns a BaseConnection by
 * protocol name.
 */
namespace de.selvovio.aurelio.core.connectivity{
    public interface ProtocolLoader{
        
        void load(BaseConnection intoConnection, string protocolName, string deviceType);
        BaseConnection getConnection(string protocolName);
    }
}
