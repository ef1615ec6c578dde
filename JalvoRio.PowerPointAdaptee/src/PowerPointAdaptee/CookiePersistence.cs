/*
 * Keeps the API session cookie value in the application settings and rebuilds a Cookie from the
 * saved name, value, path and domain for ApiTask.
 */
using System.Net;
using JalvoRio.PowerPointAdaptee.Properties;

namespace JalvoRio.PowerPointAdaptee
{
    class CookiePersistence
    {
        internal static int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        private static Settings settings = Settings.Default;

        public static Cookie RetrieveSessionCookie()
        {
            return new Cookie(settings.cookie_name, settings.cookie_value, settings.cookie_path, settings.cookie_domain);
        }

        public static void SaveSessionCookie(string value)
        {
            settings.cookie_value = value;
            settings.Save();
        }

        public static void SaveSessionCookie(CookieCollection cc)
        {
            foreach (Cookie cookie in cc)
            {

                if (cookie.Name == settings.cookie_name)
                {
                    // Each match overwrites and saves the setting, so when several cookies match,
                    // the last one wins.
                    SaveSessionCookie(cookie.Value);
                }
            }
        }
    }
}
