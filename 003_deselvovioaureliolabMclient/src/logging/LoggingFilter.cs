/*
 * Decides process-wide which event notifications are processed, by matching each notification's
 * runtime class name against the EventNotificationsToDisplay setting.
 */
using System.Collections.Specialized;
using de.selvovio.aurelio.core.management.events;
using de.selvovio.aurelio.labM.client.settings;

namespace de.selvovio.aurelio.labM.client.logging
{
	public class LoggingFilter
	{
		private static LoggingFilter _instance;
		private readonly StringCollection _eventNotificationsToDisplay;

		public static LoggingFilter GetInstance(ISettingsProvider settingsProvider = null)
		{
			// The settings provider only matters on the first call; later calls return the cached
			// instance and ignore the argument.
			return _instance ?? (_instance = new LoggingFilter(settingsProvider));
		}

		private LoggingFilter(ISettingsProvider settingsProvider)
		{
			if (settingsProvider == null)
			{
				settingsProvider = AppConfigSettingsProvider.GetInstance();
			}

			_eventNotificationsToDisplay = settingsProvider.GetSetting<StringCollection>("EventNotificationsToDisplay");
		}

		public bool ShouldProcessEventNotification(EventNotification eventNotification)
		{
			var shouldProcess = false;

			if (_eventNotificationsToDisplay != null && eventNotification != null)
			{
				foreach (var type in _eventNotificationsToDisplay)
				{
					// The simple type name must match exactly, without namespace; a missing
					// setting or a null notification yields false.
					if (eventNotification.GetType().Name != type) continue;
					shouldProcess = true;
					break;
				}
			}

			return shouldProcess;
		}
	}
}
