using System.Configuration;

namespace Intel.DigitalFenceUI.Properties
{
    /// <summary>
    /// The UI's settings: locale is the UI culture, empty for "en".
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string locale
        {
            get { return (string)this["locale"]; }
        }
    }
}
