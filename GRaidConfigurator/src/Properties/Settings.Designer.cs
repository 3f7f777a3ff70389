namespace GRaidConfigurator.Properties
{
    /// <summary>
    /// The user settings of the updaters: the skipped app and firmware versions, the time of the
    /// last check and whether a newer firmware was found.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string update_skipVersion
        {
            get { return (string)this["update_skipVersion"]; }
            set { this["update_skipVersion"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string update_skipFWVersion
        {
            get { return (string)this["update_skipFWVersion"]; }
            set { this["update_skipFWVersion"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public long update_lastCheck
        {
            get { return (long)this["update_lastCheck"]; }
            set { this["update_lastCheck"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool update_newFirmware
        {
            get { return (bool)this["update_newFirmware"]; }
            set { this["update_newFirmware"] = value; }
        }
    }
}
