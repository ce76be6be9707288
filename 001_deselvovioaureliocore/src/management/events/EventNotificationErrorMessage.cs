/*
 * Error variant of the message notification; it adds no state and passes ID, text and format
 * parameters unchanged to its base.
 */
using System;

namespace de.selvovio.aurelio.core.management.events {
	/// <summary>
	/// Benachrichtigungsevent bez端glich von Fehlermitteilungen.
	/// </summary>
	[Serializable]
	public class EventNotificationErrorMessage : EventNotificationMessage {
		private const long serialVersionUID = 1L;

		public EventNotificationErrorMessage(String ID, String message, params object[] parameters) : base(ID, message, parameters) {
		}
	}
}
