/*
 * Creates a Device for a given type string.
 */
namespace de.selvovio.aurelio.core.connectivity.device{
    public interface DeviceFactory{
        
        Device createDevice(string type);
    }
}
