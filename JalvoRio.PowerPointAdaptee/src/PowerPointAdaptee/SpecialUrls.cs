using System;
using System.Text.RegularExpressions;
using JalvoRio.SharedUtilities;
using static JalvoRio.SharedUtilities.UrlUtilities;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The web app's addresses: each screen (AppRoute) lies under the presenter URL, which comes
    /// from the settings until the web app's config names another.
    /// </summary>
    public class SpecialUrls
    {
        private const string PEDomain = "jalvorio.com";
        private static readonly Regex urlRx = new Regex(@"https?://[^\s""<>]+", RegexOptions.IgnoreCase);
        private static SpecialUrls instance;

        private Uri presenterUrl;

        public static SpecialUrls Instance => instance ?? (instance = new SpecialUrls(Properties.Settings.Default.web_presenter_url));

        public SpecialUrls(string presenterUrl)
        {
            this.presenterUrl = new Uri(presenterUrl.TrimEnd('/') + "/");
        }

        /// <summary>
        /// A screen's address: Website is the presenter URL itself, and every other route is the
        /// route's name in snake case beneath it, ending with a slash (Help gives .../help/).
        /// </summary>
        public Uri Url(AppRoute route)
        {
            if (route == AppRoute.Website)
            {
                return presenterUrl;
            }
            string path = Regex.Replace(route.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant();
            return new Uri(presenterUrl, path + "/");
        }

        public void UpdateUrls(ConfigAppJsonResponse config)
        {
            if (!string.IsNullOrEmpty(config?.presenter_url) && IsPEDomain(config.presenter_url))
            {
                presenterUrl = new Uri(config.presenter_url.TrimEnd('/') + "/");
            }
        }

        /// <summary>True for an absolute address on the JalvoRio domain or one of its subdomains.</summary>
        public static bool IsPEDomain(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            string host = uri.Host.ToLowerInvariant();
            return host == PEDomain || host.EndsWith("." + PEDomain, StringComparison.Ordinal);
        }

        /// <summary>
        /// The first activity address in the text: one on the JalvoRio domain, or with anyDomain
        /// any web address. Null when there is none.
        /// </summary>
        public static Uri UriToPresentInText(string text, bool anyDomain)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            foreach (Match match in urlRx.Matches(text))
            {
                string url = match.Value.TrimEnd('.', ',', ';', ')');
                if (anyDomain || IsPEDomain(url))
                {
                    return new Uri(url);
                }
            }
            return null;
        }

        public static bool TextContainsActivityUrl(string text) => UriToPresentInText(text, false) != null;
    }
}
