/*
 * Started for a sender id and stopped again, reports whether it is connected, and holds its Device
 * and its LowLevelHandler.
 */
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity{
    public interface LowLevelProtocol{

        void startLowLevelProtocol(string senderID);
        void stopLowLevelProtocol();
        bool isConnected();

        void setDevice(Device device);
        Device getDevice();

        LowLevelHandler getLowLevelHandler();
        void setLowLevelHandler(LowLevelHandler connection);
    }
}
