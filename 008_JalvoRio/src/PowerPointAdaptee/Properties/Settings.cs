using System.Configuration;

namespace JalvoRio.PowerPointAdaptee.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The web app's presenter URL; every screen lies beneath it.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://presenter.jalvorio.com/")]
        public string web_presenter_url => (string)this["web_presenter_url"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://viz.jalvorio.com")]
        public string viz_host => (string)this["viz_host"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://api.jalvorio.com")]
        public string api_url => (string)this["api_url"];
    }
}
