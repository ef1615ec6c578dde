using System.Configuration;

namespace JalvoRio.PowerPointAddIn.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string proxy_host
        {
            get { return (string)this["proxy_host"]; }
            set { this["proxy_host"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int proxy_port
        {
            get { return (int)this["proxy_port"]; }
            set { this["proxy_port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string proxy_username
        {
            get { return (string)this["proxy_username"]; }
            set { this["proxy_username"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string proxy_password
        {
            get { return (string)this["proxy_password"]; }
            set { this["proxy_password"] = value; }
        }

        /// <summary>The appcast that names the newest release; a relative path is taken from the install folder.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("appcast.xml")]
        public string appcast_url => (string)this["appcast_url"];

        /// <summary>Seconds between two looks at a pending update.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("60")]
        public int update_interval => (int)this["update_interval"];

        /// <summary>The most ticks that a pending update waits while a slideshow runs.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("8")]
        public int max_update_interval => (int)this["max_update_interval"];
    }
}
