/*
 * Runs one HTTP request against the API on a background task and reports the outcome through three
 * replaceable callbacks. Perform starts doRequest, which attaches the stored session cookie and
 * sends the parameters as a form POST or as a GET query string. It then stores any session cookie
 * from the response through CookiePersistence, parses the body as JSON and passes the result to
 * success. A 401 response goes to forbidden and every other exception goes to fail, and the
 * defaults for both send the exception to the shared ErrorHandler. Callers set requestType,
 * parameters and the callbacks before calling Perform.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAdaptee.Properties;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

namespace JalvoRio.PowerPointAdaptee
{
    internal class ApiTask
    {
        public enum RequestType { GET, POST };
        private string url;
        
        public RequestType requestType;
        /// <summary>
        /// Must be non-null even when a request has no parameters, because the trace in doRequest
        /// reads AllKeys, so null reaches fail as a NullReferenceException.
        /// </summary>
        public NameValueCollection parameters;

        public Action<Object> success = noop;
        public Action<WebException> forbidden = defaultForbidden;
        /// <summary>
        /// doRequest always passes reportError as the second argument, so a custom handler can fall
        /// back to the default reporting.
        /// </summary>
        public Action<Exception, Action<Exception>> fail = defaultFail;
        private readonly Settings settings = Settings.Default;

        public ApiTask(string url)
        {
            this.url = url;
        }

        public ApiTask(string url, bool secure) {
            this.url = url;
            // Only "http:" is replaced, so a url that already uses "https:" is left unchanged.
            if (secure) {
                this.url = url.Replace( "http:", "https:" );
            }
        }

        public void Perform()
        {

            // The request runs on a thread-pool task, so Perform returns before the response
            // arrives and every callback runs off the caller's thread.
            Task task = new Task(doRequest);
            task.Start();

        }
        private void doRequest()
        {
            Cookie cookieContainer = CookiePersistence.RetrieveSessionCookie();

            using (var web = new CookiesWebClient())
            {

                web.Headers.Add("user-agent", String.Format("BririRiaPresenter/{0} (ActivationRequest)", Assembly.GetExecutingAssembly().GetName().Version.ToString()));

                Settings settings = Settings.Default;

                // Get cookies
                if (cookieContainer.Value != "")
                {
                    // This is skipped while the stored value is empty, meaning no session cookie
                    // has been saved yet.
                    web.Cookies.Add(new Uri(settings.api_url), cookieContainer);
                }

                // Exceptions thrown by the success callback are caught below as well and handed to
                // fail.
                try
                {
                    Trace.TraceInformation("Request URL: {0}", url);
                    Trace.TraceInformation("Request Type: {0}", this.requestType.ToString());
                    
                    //build the collection of parameter names and values and perform a replace on the password with empty string
                    //this results in a list of parameters such as:  {email address: x, password: , site code: y}
                    Trace.TraceInformation("Parameters: {0}", string.Join(", ", parameters.AllKeys.Select(key => string.Equals("password", key, StringComparison.CurrentCultureIgnoreCase) ? "" : key + ": " + parameters[key])));            
                    
                    string responseText = "";

                    if (requestType == RequestType.POST)
                    {
                        // Make request
                        byte[] raw_response = web.UploadValues(url, "POST", parameters);

                        // Extract response
                        responseText = Encoding.UTF8.GetString(raw_response);
                    }
                    else
                    {
                        web.Headers.Add("content-type", "application/json");
                        web.QueryString = parameters;
                        responseText = web.DownloadString(url);
                    }

                    // This is reached only after a response was received without an exception, so
                    // a failed request leaves the stored cookie untouched.
                    saveCookie(web);

                    // Parse response
                    dynamic responseValue = null;
                    // A body that is not valid JSON is only logged, and success then receives
                    // null.
                    try
                    {
                        responseValue = JsonConvert.DeserializeObject(responseText);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("JSON decode error: {0} -> {1}", e.ToString(), responseText);
                    }

                    // Perform action with response
                    success(responseValue);
                }
                catch (WebException e)
                {
                    // HTTP (500, 400 type checking)
                    if (e.Response is HttpWebResponse) {
                        var httpResponse = (HttpWebResponse)e.Response;
                        Trace.TraceInformation("Request Status Code: {0} for url: {1}", httpResponse.StatusCode, httpResponse.ResponseUri);
                        // Only 401 Unauthorized goes to forbidden, while other HTTP errors and
                        // failures without a response fall through to fail.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized) {
                            this.forbidden(e);
                            return;
                        }
                    }
                    this.fail(e, reportError);
                }
                catch (Exception e)
                {
                    this.fail(e, reportError);
                }
            }
        }

        private void saveCookie(CookiesWebClient web)
        {
            Settings settings = Settings.Default;

            // Extract cookie value
            string cookies = web.ResponseHeaders.Get("Set-Cookie");
            if (cookies != null && cookies.IndexOf(settings.cookie_name) != -1) {
                // Takes the first occurrence of cookie_name and skips the name plus one character
                // for the '='. For example, the header "sid=abc; Path=/" with the name "sid" gives
                // start 4, end 7 and the value "abc". A value with no following ';' runs to the
                // end of the header.
                int start = cookies.IndexOf(settings.cookie_name) + settings.cookie_name.Length + 1;
                int end = cookies.IndexOf(";", start);
                if (end == -1) {
                    end = cookies.Length;
                }
                string myValue = cookies.Substring(start, end-start);
                CookiePersistence.SaveSessionCookie(myValue);
            }
        }

        private static void noop(object o) { }
        private static void noop() { }
        private static void defaultFail(Exception e, Action<Exception> defaultAction)
        {
            reportError(e);
        }

        private static void defaultForbidden(Exception e)
        {
            reportError(e);
        }

        private static void reportError(Exception e)
        {
            ErrorHandler.Instance.HandleException(e);
        }
    }
}
