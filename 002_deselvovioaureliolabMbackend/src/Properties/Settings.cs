namespace de.selvovio.aurelio.labM.backend.Properties
{
    /// <summary>
    /// The backend's application settings, read from the applicationSettings section of
    /// labM.backend.exe.config (App.config).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The port of the TCP remoting channel on which the ManagementService is published.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8765")]
        public int TcpRemotingPort
        {
            get { return ((int)(this["TcpRemotingPort"])); }
        }
    }
}
