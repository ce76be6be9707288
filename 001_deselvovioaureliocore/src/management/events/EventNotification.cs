/*
 * Base for notification events; it stamps each instance with the local time at construction, which
 * the DateTime property exposes.
 */
using System;

namespace de.selvovio.aurelio.core.management.events {
	/// <summary>
	/// Basisklasse f端r alle Benachrichtigungsevents.
	/// </summary>
	[Serializable]
	public class EventNotification {
		private const long serialVersionUID = 1L;
		private DateTime dateTime;

		public EventNotification() {
			this.dateTime = DateTime.Now;
		}

		public DateTime getDateTime() {
			return dateTime;
		}

		public DateTime DateTime {
			get { return getDateTime(); }
		}
	}
}
