using System.Configuration;

namespace JalvoRio.ErrorHandling.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the shared instance for locked access; both keys are
        /// application-scoped, so they are read-only at run time.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("rollbar-access-token")]
        public string api_key
        {
            get { return (string)this["api_key"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("rollbar-access-token")]
        public string electron_api_key
        {
            get { return (string)this["electron_api_key"]; }
        }
    }
}
