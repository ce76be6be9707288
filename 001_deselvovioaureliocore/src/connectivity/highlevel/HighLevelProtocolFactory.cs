/*
 * Creates a HighLevelProtocol for a given type string.
 */
namespace de.selvovio.aurelio.core.connectivity.highlevel{
    public interface HighLevelProtocolFactory{
        HighLevelProtocol create(string type);
    }
}
