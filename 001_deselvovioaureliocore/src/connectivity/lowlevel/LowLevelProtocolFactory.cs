/*
 * Creates a LowLevelProtocol for a given protocol type string.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel{
    public interface LowLevelProtocolFactory{
        LowLevelProtocol createLowLevelProtocol(string protocolType);
    }
}
