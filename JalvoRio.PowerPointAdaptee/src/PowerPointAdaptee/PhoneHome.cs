/*
 * Checks whether the saved session cookie still opens the API's polls page. If it does not, the
 * code posts a form login, then writes any changed cookie value back to the user settings. The
 * whole flow uses one cookie-carrying web client, so a cookie set by the login response is the one
 * read back at the end.
 */
using System;
using System.Net;

namespace JalvoRio.PowerPointAdaptee
{
    class PhoneHome
    {
        public PhoneHome()
        {
        }

        public void DoSomethingLoginRelated()
        {
            CookiesWebClient wc = new CookiesWebClient();


            // Reloading first picks up values saved elsewhere before the cookie is built from
            // them.
            Properties.Settings.Default.Reload();
            Properties.Settings preferences = Properties.Settings.Default;
            wc.Cookies.Add(
                new Uri(preferences.api_url), 
                new Cookie(
                    preferences.cookie_name, 
                    preferences.cookie_value,
                    preferences.cookie_path, 
                    preferences.cookie_domain));

            string response = wc.DownloadString(preferences.api_url + "/my/polls");

            // The page counts as signed in only when the marker text appears after the first
            // character. IndexOf returns -1 when the text is absent.
            bool ok = (response.IndexOf("new EditorRouter()") > 0);

            if (!ok)
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string r2 = wc.UploadString(preferences.api_url + "/sessions", "login=YOUR_LOGIN&password=YOUR_PASSWORD");

                if (r2.IndexOf("new EditorRouter()") < 0)
                    Console.WriteLine("oops, nologin4u");

            }
            Console.WriteLine("yay logged in");

            // update cookie if it has changed
            foreach (Cookie c in wc.Cookies.GetCookies(new Uri(preferences.api_url)))
            {
                // Only the first cookie with the configured name is stored. Save persists it, so a
                // later call reuses the session.
                if (c.Name == preferences.cookie_name)
                {
                    preferences.cookie_value = c.Value;
                    preferences.Save();
                    break;
                }
            }
        }
    }
}
