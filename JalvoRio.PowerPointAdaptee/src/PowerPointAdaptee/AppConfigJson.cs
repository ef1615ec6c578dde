using JalvoRio.ErrorHandling;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace JalvoRio.PowerPointAdaptee
{
    public class ConfigAppJsonResponse : ICloneable
    {
        public string name { get; set; }
        public string presenter_url { get; set; }

        public virtual object Clone()
        {
            // Shallow copy; both properties are immutable strings, so the clone shares no mutable
            // state.
            return this.MemberwiseClone();
        }
    }

    public static class AppConfigJson
    {
        public static string JsonSkeletonString {
            get
            {
                // Doubled braces are literal braces for string.Format; {0} and {1} are the name
                // and presenter_url arguments, and single quotes are accepted by Json.NET.
                return @"{{
                    'name': '{0}',
                    'presenter_url': '{1}'
                }}";
            }
        }

        // Creates a ConfigAppJsonResponse object from the Json string that is passed
        // in. That object can then be further changed with user inputs before converting back
        // into a string. We can add more key-value string pairs to the Json string format as
        // the requirements might call for it.
        public static ConfigAppJsonResponse DeserializeJson(string jsonStr)
        {
            if (string.IsNullOrEmpty(jsonStr)) return null;

            try {
                return JsonConvert.DeserializeObject<ConfigAppJsonResponse>(jsonStr);
            }
            catch (Exception e)
            {
                // Any parse failure, including malformed JSON, is logged and mapped to null, so
                // callers get null for both empty and unreadable input.
                ErrorHandler.Instance.LogError("win_config_json_failed", "AppConfigJson.DeserializeJson failed: " + e);
                return null;
            }
        }
    }
}
