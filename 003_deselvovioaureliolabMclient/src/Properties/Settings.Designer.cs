namespace de.selvovio.aurelio.labM.client.Properties
{
    /// <summary>
    /// The client's application settings. The values come from the applicationSettings section
    /// of labM.client.exe.config (App.config); the defaults below are the same values and apply
    /// where that file lacks a setting.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Short type names of the event notifications the client shows.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>EventNotificationConnectionStatus</string>\r\n  <string>EventNotificationErrorMessage</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection EventNotificationsToDisplay
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["EventNotificationsToDisplay"])); }
        }

        /// <summary>
        /// Most connections the group "host" may hold.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int MaxConnectionsHost
        {
            get { return ((int)(this["MaxConnectionsHost"])); }
        }

        /// <summary>
        /// Most connections any other group may hold.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxConnectionsDefault
        {
            get { return ((int)(this["MaxConnectionsDefault"])); }
        }

        /// <summary>
        /// Fewest connections a group should hold; below it the group shows a hint, and at it no
        /// connection can be deleted.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int MinConnections
        {
            get { return ((int)(this["MinConnections"])); }
        }

        /// <summary>
        /// The startup file the client shows and saves (the backend's etc/startup.xml format).
        /// Relative paths of this and the other files are taken from the client's folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("etc/startup.xml")]
        public string StartupFile
        {
            get { return ((string)(this["StartupFile"])); }
        }

        /// <summary>
        /// Folder of the protocol definitions: protocol files (*.xml) and protocol assemblies (*.dll).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("etc/protocols")]
        public string ProtocolDirectory
        {
            get { return ((string)(this["ProtocolDirectory"])); }
        }

        /// <summary>
        /// The translations, key=value lines.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("etc/i18n.txt")]
        public string I18NFile
        {
            get { return ((string)(this["I18NFile"])); }
        }

        /// <summary>
        /// The style sheet of the controls.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("etc/style.xml")]
        public string StyleSheetFile
        {
            get { return ((string)(this["StyleSheetFile"])); }
        }
    }
}
