namespace VelocimetrADV.Properties
{
    /// <summary>
    /// Application settings of the program; the values are the defaults given here.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int XdimMM
        {
            get { return ((int)(this["XdimMM"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public int YdimMM
        {
            get { return ((int)(this["YdimMM"])); }
        }

        // Homing speed in steps per second for HOME(0): 1000, a slow and safe run of the carriage.
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int HomeSpeed
        {
            get { return ((int)(this["HomeSpeed"])); }
        }
    }
}
