using System.Configuration;
using System.Globalization;

namespace Ixlevex.Properties
{
    /// <summary>
    /// User settings of the interface language, kept per user by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The culture last applied by CulturesHelper.ChangeCulture; en-US until one is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public CultureInfo DefaultCulture
        {
            get { return (CultureInfo)this["DefaultCulture"]; }
            set { this["DefaultCulture"] = value; }
        }
    }
}
