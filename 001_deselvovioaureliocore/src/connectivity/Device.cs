using System;
using System.Text;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity
{

    /// <summary> Interface for a device driver. This interface allows the scheme
    /// componet to control and configure the device, the device uses
    /// the handler to notifiy the scheme code about incomming data.
    /// 
    /// Important: special care needs to be taken by deviceHandler and
    /// device to ensure the destination is not switched away between
    /// device sent the data until it ended output
    /// 
    /// </summary>
    public interface Device
    {

        /// <summary>
        /// Device type name.
        /// </summary>
        string getType();

        /// <summary> Sets the handler for all calls from the device</summary>
        /// <param name="deviceHandler">the handler for all calls from the device
        /// 
        /// </param>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onReceiveData">
        /// </seealso>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onConnect">
        /// </seealso>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onDisconnect">
        /// </seealso>
        void setDeviceHandler(DeviceHandler deviceHandler);

        /// <summary> Returns the handler for all calls from the device</summary>
        /// <returns> the handler for all calls from the device
        /// 
        /// </returns>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onReceiveData">
        /// </seealso>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onConnect">
        /// </seealso>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onDisconnect">
        /// </seealso>
        DeviceHandler getDeviceHandler();

        /// <summary> Writes a single byte. Hint for a buffered device: flush the buffer after
        /// every call
        /// 
        /// </summary>
        /// <param name="b">the byte to send
        /// </param>
        void sendData(byte b);

        /// <summary> Starts the device and reads properties etc.
        /// 
        /// The device is waiting for incomming data after it is started. The result of
        /// receiving data is communicated to the Schemehandler through onReceiveData.
        /// 
        /// </summary>
        /// <param name="senderID">The id of the SchemeHandler using the device.
        /// 
        /// </param>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.DeviceHandler.onReceiveData">
        /// </seealso>
        /// <seealso cref="de.selvovio.aurelio.core.connectivity.Device.sendData">
        /// </seealso>
        void startDevice(string senderID);

        /// <summary> Stops the device and closes connection and all handles to the Schemehandler.
        /// 
        /// All content in buffers etc. will be lost.
        /// 
        /// </summary>
        void stopDevice();

        /// <summary> Writes a byte buffer. Hint for a buffered device: flush the buffer after
        /// every call
        /// 
        /// </summary>
        /// <param name="bytes">an array with bytes to send
        /// 
        /// </param>
        void sendData(byte[] bytes);

        /// <summary> Set the destination for all operations. This is always the identifier of a physical device, not the handler.</summary>
        /// <param name="val">the destination.
        /// 
        /// </param>
        void setDestination(System.String val);

        /// <summary> Called to indicate that all data from the device are processed for the actual request. </summary>
        void onEndBuffer();

        /// <summary>
        /// Scope that holds mapping variables for this device.
        /// </summary>
        void setScope(Scope scope);
        /// <summary>
        /// Gets the scope variable of a device
        /// </summary>
        /// <returns>
        /// mapping scope
        /// </returns>
        Scope getScope();

        /// <summary>
        /// Set read and write based on the charset value
        /// </summary>
        /// <param name="charset">
        /// Character set
        /// </param>
        void setCharset(Encoding charset);

        /// <summary>
        /// Read and write encodings may differ; setCharset sets both.
        /// </summary>
        Encoding getReadCharset();
        Encoding getWriteCharset();
    }
}
