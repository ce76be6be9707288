/*
 * Carries a connection status change as a Message with a fixed priority of 5000, pairing the
 * ConnectionStatus with the BaseConnection it concerns. Both values are set once in the
 * constructor and are only read afterwards, through getters or read-only properties.
 */
namespace de.selvovio.aurelio.core.connectivity
{
	using Message = de.selvovio.aurelio.core.util.Message;
	
	/// <summary> MessageConnectionStatus
	/// </summary>
	public class MessageConnectionStatus:Message
	{
		private const int MESSAGE_PRIORITY = 5000;
		private ConnectionStatus connectionStatus;
		private BaseConnection connection;
		
		/// <summary>
		/// The fixed priority goes to the Message base, so Message.PriorityComparator weighs these
		/// messages against others by that value and then by creation order.
		/// </summary>
		public MessageConnectionStatus(ConnectionStatus connectionStatus, BaseConnection connection):base(MESSAGE_PRIORITY)
		{
			this.connectionStatus = connectionStatus;
			this.connection = connection;
		}
		
		public ConnectionStatus getConnectionStatus()
		{
			return connectionStatus;
		}
		
		public BaseConnection getConnection()
		{
			return connection;
		}

        public BaseConnection Connection { get { return getConnection(); } }
        public ConnectionStatus ConnectionStatus { get { return getConnectionStatus(); } }
	}
}
