/*
 * Notification holding an ID, a composite format string and its parameters, rendered by ToString.
 */
using System;

namespace de.selvovio.aurelio.core.management.events {
	/// <summary>
	/// Benachrichtigungsevent bez端glich von Mitteilungen.
	/// </summary>
	[Serializable]
	public class EventNotificationMessage : EventNotification {
		private const long serialVersionUID = 1L;
		private string id;
		private string message;
		private object[] parameters;

		public EventNotificationMessage(String ID, String message, params object[] parameters) {
			this.id = ID;
			this.message = message;
			// The clone keeps later changes to the caller's array out of this event, although
			// getParameters hands out this stored copy itself.
			this.parameters = (object[])parameters.Clone();
		}

		public string getID() {
			return id;
		}

		public string getMessage() {
			return message;
		}

		public object[] getParameters() {
			return parameters;
		}

		public override string ToString() {
			// For the message "{0} of {1}" with parameters 3 and 5, the result is "3 of 5".
			String ret = String.Format(message, parameters);
			return ret;
		}

		public string ID {
			get { return getID(); }
		}
		public string Message {
			get { return getMessage(); }
		}
		public object[] Parameters {
			get { return getParameters(); }
		}
	}
}
