/*
 * Looks up named application settings in the default Settings store and returns them cast to the
 * caller's type, through one lazily created shared instance.
 */
using de.selvovio.aurelio.labM.client.Properties;

namespace de.selvovio.aurelio.labM.client.settings
{
	public class AppConfigSettingsProvider : ISettingsProvider
	{
		static private AppConfigSettingsProvider instance = null;

		static public AppConfigSettingsProvider GetInstance()
		{
			if (instance == null)
			{
				instance = new AppConfigSettingsProvider();
			}
			return instance;
		}

		private AppConfigSettingsProvider()
		{
		}

		#region ISettingsProvider Member

		public T GetSetting<T>(string featureName)
		{
			// The stored value must already be of type T, or the cast throws an
			// InvalidCastException.
			return (T)Settings.Default[featureName];
		}

		#endregion
	}
}
