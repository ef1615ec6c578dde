/*
 * Provides a WebClient that decodes text as UTF-8, routes requests through a proxy when one is
 * configured, and gives every request made by the same client one shared CookieContainer.
 */
using System;
using System.Net;
using System.Text;
using System.Diagnostics;
using JalvoRio.PowerPointAdaptee.Properties;

namespace JalvoRio.PowerPointAdaptee
{
    internal class CookiesWebClient : WebClient
    {
        public CookieContainer Cookies { get { return cookies; } }
        private readonly CookieContainer cookies = new CookieContainer();

        public CookiesWebClient()
        {
            var settings = Settings.Default;
            base.Encoding = Encoding.UTF8;

            if (!string.IsNullOrWhiteSpace(settings.proxy_host))
            {
                // A positive port is appended to the host, so host h with port 8080 gives
                // "h:8080", while a zero or negative port keeps the host as written.
                var proxyUrl = settings.proxy_port > 0
                    ? string.Format("{0}:{1}", settings.proxy_host, settings.proxy_port)
                    : settings.proxy_host;

                var proxy = new WebProxy(proxyUrl);

                this.Proxy = proxy;

                if (!string.IsNullOrWhiteSpace(settings.proxy_username))
                {
                    proxy.Credentials = new NetworkCredential(
                        settings.proxy_username,
                        settings.proxy_password
                    );
                }
                else
                {
                    // Without a configured user name, the proxy uses the current user's default
                    // credentials.
                    proxy.UseDefaultCredentials = true;
                }

                Trace.TraceInformation("Making request with proxy: {0}", proxyUrl);
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);

            var http = request as HttpWebRequest;

            if (http != null)
            {
                // Sharing the container lets cookies added through Cookies go out with each
                // request, and lets response cookies carry over to later requests from this
                // client.
                http.CookieContainer = cookies;
            }

            return request;
        }
    }
}
