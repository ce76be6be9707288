namespace de.selvovio.aurelio.labM.client.settings
{
    /// <summary>
    /// <para>Provides access to client settings.</para>
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary> Get a Feature's settings</summary>
        /// <param name="featureName">Name of the Feature.
        /// Of type: "clientFeature", "aggregatingFeatures", etc.</param>
        T GetSetting<T>(string featureName);
    }
}
