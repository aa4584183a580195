/*
 * Holds the per-user settings through one shared instance: the remembered login fields and the
 * server and version base addresses. Each property reads or writes its value by name in the base
 * class's store and casts it on read. A value that was never saved falls back to the default given
 * in its attribute.
 */
namespace TelemetryViewer.Properties
{
    /// <summary>
    /// The user-scoped settings, as the settings designer generates them. Their defaults are the
    /// ones in App.config.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, on first use of the class; Synchronized makes threads take turns when they
        /// reach its values.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userName
        {
            get
            {
                // The key must match the property name exactly, or the base class throws at run
                // time.
                return ((string)(this["userName"]));
            }
            set
            {
                // The setter only changes the value in memory; it is kept across runs once Save is
                // called on Default.
                this["userName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string passUser
        {
            get
            {
                return ((string)(this["passUser"]));
            }
            set
            {
                this["passUser"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool rememberMe
        {
            get
            {
                // The stored default text "False" is converted to the property's bool type, so
                // this cast holds.
                return ((bool)(this["rememberMe"]));
            }
            set
            {
                this["rememberMe"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://203.0.113.10/viewer/")]
        public string serverUrl
        {
            // Receiver uses this as the HttpClient BaseAddress with relative paths such as
            // "telemetry/7". A trailing slash keeps the last segment: ".../viewer/" gives
            // ".../viewer/telemetry/7", while ".../viewer" would give ".../telemetry/7".
            get
            {
                return ((string)(this["serverUrl"]));
            }
            set
            {
                this["serverUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://203.0.113.10/viewer/")]
        public string versionUrl
        {
            get
            {
                return ((string)(this["versionUrl"]));
            }
            set
            {
                this["versionUrl"] = value;
            }
        }
    }
}
