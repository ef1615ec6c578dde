using System.Configuration;

namespace JalvoRio.PowerPointAdaptee.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the shared instance so threads lock on access. Application-scoped
        /// settings are read-only at run time; user-scoped ones can be set and saved per user.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The web app's presenter URL; every screen lies beneath it.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://presenter.jalvorio.com/")]
        public string web_presenter_url => (string)this["web_presenter_url"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://viz.jalvorio.com")]
        public string viz_host => (string)this["viz_host"];

        /// <summary>
        /// This has no trailing slash while the paths begin with "/", so joined they give one slash
        /// between.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://api.jalvorio.com")]
        public string api_url => (string)this["api_url"];

        /// <summary>The API's list of the user's groups, beneath api_url.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("/groups")]
        public string groups_path => (string)this["groups_path"];

        /// <summary>The API's list of a group's polls, beneath api_url.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("/polls")]
        public string polls_path => (string)this["polls_path"];

        /// <summary>Where a poll's page lies: {htmlpolls_url}/{type}s/{permalink}.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://presenter.jalvorio.com")]
        public string htmlpolls_url => (string)this["htmlpolls_url"];

        /// <summary>The API's session cookie.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("_jalvorio_session")]
        public string cookie_name => (string)this["cookie_name"];

        /// <summary>
        /// "/" sends the cookie for every path of the domain.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("/")]
        public string cookie_path => (string)this["cookie_path"];

        /// <summary>
        /// The leading dot lets the cookie apply to the domain's subdomains as well.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(".jalvorio.com")]
        public string cookie_domain => (string)this["cookie_domain"];

        /// <summary>The session cookie's value, kept from the API's last answer.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string cookie_value
        {
            // Empty until the API has answered once.
            get { return (string)this["cookie_value"]; }
            set { this["cookie_value"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_id
        {
            get { return (string)this["user_id"]; }
            set { this["user_id"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_name
        {
            get { return (string)this["user_name"]; }
            set { this["user_name"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_email
        {
            get { return (string)this["user_email"]; }
            set { this["user_email"] = value; }
        }

        /// <summary>The proxy of the API's requests.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string proxy_host
        {
            get { return (string)this["proxy_host"]; }
            set { this["proxy_host"] = value; }
        }

        /// <summary>
        /// 0 by default, alongside an empty host, as when no proxy is set.
        /// </summary>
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
    }
}
