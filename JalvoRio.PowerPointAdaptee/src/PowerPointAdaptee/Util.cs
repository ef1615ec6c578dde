using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalvoRio.ErrorHandling;
using JalvoRio.Performance;
using JalvoRio.SharedUtilities;
using Newtonsoft.Json;

namespace JalvoRio.PowerPointAdaptee
{
    public static class Util
    {
        public enum VersionFormat
        {
            /// <summary>Major.minor.build, as the web app shows it.</summary>
            Clean,
            Full
        }

        private const string perfLog = "Adaptee";

        public static string OsIdentifier => Environment.OSVersion.VersionString;

        public static string Version(VersionFormat format)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return format == VersionFormat.Clean ? version.ToString(3) : version.ToString();
        }

        /// <summary>Starts or stops the perf marker of that name (only in a build that defines EDGE).</summary>
        public static void PerfMarkToggle(bool start, string marker)
        {
            if (start)
            {
                PerfTimer.PerfMarkerStart(perfLog, marker);
            }
            else
            {
                PerfTimer.PerfMarkerStop(perfLog, marker);
            }
        }

        /// <summary>The error codes detected so far by both reporters, comma-separated.</summary>
        public static string DetectedErrorCodes =>
            string.Join(",", ErrorHandler.Instance.DetectedErrors.Concat(ErrorHandler.Electron.DetectedErrors).Distinct());

        /// <summary>Opens the troubleshoot page with the error codes detected so far.</summary>
        public static void OpenTroubleshootWithDetectedErrors()
        {
            LogUtilities.OpenTroubleshootHelpInBrowser(SpecialUrls.Instance.Url(UrlUtilities.AppRoute.Help), DetectedErrorCodes);
        }

        public static string CreateJsonObjectForKey(string key, object value)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { key, value } });
        }

        public static string[] ToStringArray(object[] values) => values.Select(v => v?.ToString()).ToArray();

        public static Uri[] ToUriArray(object[] values) => values.Select(v => v == null ? null : new Uri(v.ToString())).ToArray();

        public static double PointsToPixels(float points, int dpi) => points * dpi / 72.0;

        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
        }

        public static bool TextContainsActivityUrl(this string text) => SpecialUrls.TextContainsActivityUrl(text);
    }
}
