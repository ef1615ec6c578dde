/*
 * Reads command-line switches, either the process's own arguments or an injected array, and
 * exposes them as booleans, strings and Uris. Flags are tested by prefix match in isArgSet, while
 * values come from "flag=value" entries found by getValueForArg, which getUriForArg and
 * GetVizParams build on. Both scans skip element 0, so an injected array must put a placeholder
 * there, as the real argument list does.
 */
using System;
using System.Diagnostics;

namespace JalvoRio.PowerPointAdaptee
{
    public class ArgumentParser
    {
        /// <summary>
        /// Fixed once in the constructor; element 0 is treated as the program name and is never
        /// matched.
        /// </summary>
        private string[] storedArgs;

        /// <summary>
        /// We allow injection of an env variable here to faciliate unit tests. 
        /// If nothing specified use the actual env variables stored on the machine
        /// </summary>
        public ArgumentParser(string[] env = null)
        {
            if (env == null)
            {
                storedArgs = Environment.GetCommandLineArgs();
            }
            else
            {
                storedArgs = env;
            }
        }
        
        private bool isArgSet(string arg)
        {
            if (storedArgs == null) return false;
            // Starts at 1 because Environment.GetCommandLineArgs puts the executable path first.
            for (int i = 1; i < storedArgs.Length; i++)
            {
                // Prefix match, so "/bririria_viz_param=x" also counts as "/bririria_viz" being
                // set, and a value after the flag is ignored.
                if (storedArgs[i].StartsWith(arg, StringComparison.CurrentCulture)) return true;
            }
            return false;
        }

        private string getValueForArg(string arg)
        {
            if (storedArgs == null) return "";
            for (int i = 1; i < storedArgs.Length; i++)
            {
                // Appending "=" keeps "/bririria_viz" from matching "/bririria_viz_param=..."; the
                // first matching argument wins, and a missing one yields "".
                if (storedArgs[i].StartsWith(arg + "=", StringComparison.CurrentCulture))
                {
                    string all = storedArgs[i];
                    // IndexOf finds the first '=', which is the one right after the flag, so a
                    // value containing '=' stays whole: "/bririria_viz=a=b" yields "a=b".
                    int index = all.IndexOf('=');
                    return all.Substring(index + 1);
                }
            }
            return "";
        }

        private Uri getUriForArg(string arg)
        {
            string uriString = getValueForArg(arg);
            // A missing or empty value gives null without logging anything.
            if (string.IsNullOrEmpty(uriString)) return null;
            Uri uri = null;
            try
            {
                uri = new Uri(uriString);
            }
            catch (Exception)
            {
                // A string the Uri constructor rejects, such as a relative "foo", is logged and
                // null is returned, so callers see the same result for an invalid argument as for
                // an absent one.
                Trace.TraceError("Invalid Uri string: " + uriString);
            }
           return uri;
        }

        public bool IsVerboseLogging()
        {
            return isArgSet("/bririria_log_verbose");
        }
        
        public bool IsWebView2InspectDebuggerAvailable()
        {
            return isArgSet("/bririria_wv2_inspect_debugger");
        }
        
        public bool IsDebuggingInVsCode()
        {
            return isArgSet("/bririria_vscode");
        }
        
        public bool IsShowHiddenWindows()
        { 
            return isArgSet("/bririria_show_hidden_windows");
        }

        public Uri GetRailsAppUri()
        {
            return getUriForArg("/bririria_url");
        }

        public string GetVizHost()
        {
            return getValueForArg("/bririria_viz");
        }
        
        public Uri GetPresenterUri()
        {
            return getUriForArg("/bririria_app");            
        }

        public string GetVizParams()
        {
            string value = getValueForArg("/bririria_viz_param");
            
            // Ensures a non-empty result starts with '&': "x=1" becomes "&x=1", "&x=1" is
            // unchanged, and "" stays "".
            if (!string.IsNullOrEmpty(value) && !value.StartsWith("&", StringComparison.CurrentCulture)) {
                value = "&" + value;
            }
            
            return value;
        }
    }
}
