/*
 * Notification carrying a connection's name and status as plain strings. The constructor sets
 * both, and they can be changed afterwards through the setters or through the ConnectionName and
 * ConnectionStatus properties. Neither value is checked, so either may be null, and the creation
 * time still comes from the base class.
 */
using System;

namespace de.selvovio.aurelio.core.management.events {
	/// <summary>
	/// Benachrichtigungsevent bez端glich des Verbindungstatus.
	/// </summary>
	[Serializable]
	public class EventNotificationConnectionStatus : EventNotification {
		private const long serialVersionUID = 1L;
		private string connectionName;
		private string connectionStatus;

		public EventNotificationConnectionStatus(String connectionName, String connectionStatus) {
			this.connectionName = connectionName;
			this.connectionStatus = connectionStatus;
		}

		public string getConnectionName() {
			return connectionName;
		}

		public void setConnectionName(string connectionName) {
			this.connectionName = connectionName;
		}

		public string getConnectionStatus() {
			return connectionStatus;
		}

		public void setConnectionStatus(string connectionStatus) {
			this.connectionStatus = connectionStatus;
		}

		public string ConnectionName {
			get { return getConnectionName(); }
			set { setConnectionName(value); }
		}
		public string ConnectionStatus {
			get { return getConnectionStatus(); }
			set { setConnectionStatus(value); }
		}
	}
}
