namespace de.selvovio.aurelio.core.connectivity
{
	/// <summary> Handles all calls by a connected ConnectionDevice.
	/// 
	/// </summary>
	public interface DeviceHandler
	{
		/// <summary>
		/// Called when the device connects.
		/// </summary>
		void onConnect();
		/// <summary>
		/// Called when the device disconnects.
		/// </summary>
		void onDisconnect();
		/// <summary>
		/// Call from the device, when a continguous block of data
		/// is sent to the device. This facilitates acknowlegement
		/// independend of the actual data.
		/// </summary>
		void onEndBuffer();
		/// <summary>
		/// Incoming data is delivered one byte at a time.
		/// </summary>
		void onReceiveData(byte data);
	}
}
