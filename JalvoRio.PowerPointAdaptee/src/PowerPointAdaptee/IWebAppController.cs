/*
 * Contract for opening a web app by route or by absolute Uri in a given window rectangle,
 * optionally incognito, and for clearing browser cookies.
 */
using System;
using System.Drawing;
using static JalvoRio.SharedUtilities.UrlUtilities;

namespace JalvoRio.PowerPointAdaptee
{
    public interface IWebAppController
    {
        void OpenWebApp(AppRoute route, string title, Rectangle windowRect, bool incognito);
        /// <summary>
        /// Same as the route overload above, but also takes a query string.
        /// </summary>
        void OpenWebApp(AppRoute route, string query, string title, Rectangle windowRect, bool incognito);
        void OpenWebApp(Uri url, Rectangle windowRect, bool incognito);
        void ClearBrowserCookies();
    }
}
