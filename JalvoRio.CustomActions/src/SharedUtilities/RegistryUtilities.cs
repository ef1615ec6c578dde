using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace JalvoRio.SharedUtilities
{
    /// <summary>
    /// Registry helpers for the add-in's update and web-content preferences; all reads fall back to
    /// a default value instead of throwing.
    /// </summary>
    class RegistryUtilities
    {
        // If updated, registry keys must also be updated in both the Installer.cs and Installation.cs files
        public const string JalvoRioAutoUpdaterRegistrySubkey = @"Software\JalvoRio\JalvoRio\AutoUpdater";
        public const string JalvoRioRegistrySubkey = @"Software\JalvoRio";
        public const string JalvoRioDisableUpdateSubkey = "DisableUpdate";
        public const string JalvoRioAutoUpdateSubkey = "AutoUpdate";
        public const string WebContentKey = "WebContent";

        // Enum returned from registry queries that return the state of the disable update or autoupdate keys
        public enum AutoUpdatePreference
        {
            /// <summary>
            /// Values are returned by AutoUpdateUserPreference; Request (-1) is what a missing key,
            /// an unreadable key, or any stored value other than 0 or 1 maps to.
            /// </summary>
            Request = -1,
            Manual = 0,
            Auto = 1,
            InstalledForEveryone = 2,
            Disabled = 3
        }

        public enum UpdateStatuses
        {
            None,
            Disabled,
            Avaliable
        }



        /// <summary>
        /// Returns a list of all possible Hives
        /// </summary>
        public static List<RegistryHive> AllHives
        {
            get
            {
                return new List<RegistryHive>
                {
                    RegistryHive.CurrentUser,
                    RegistryHive.LocalMachine
                };
            }
        }

        /// <summary>
        /// Returns a list of all possible RegistryViews
        /// </summary>
        public static List<RegistryView> AllViews
        {
            get
            {
                return new List<RegistryView>
                {
                    RegistryView.Registry32,
                    RegistryView.Registry64
                };
            }
        }

        public static List<RegistryKey> AllBaseKeys
        {
            get
            {
                return BaseKeysForHivesAndViews(AllHives, AllViews);
            }
        }

        /// <summary>
        /// Opens one base key per hive and view pair, hive-major; for the two hives and two views
        /// in AllHives and AllViews that gives four keys: HKCU 32, HKCU 64, HKLM 32, HKLM 64. The
        /// caller owns the returned keys.
        /// </summary>
        public static List<RegistryKey> BaseKeysForHivesAndViews(List<RegistryHive> hives, List<RegistryView> views)
        {
            List<RegistryKey> keys = new List<RegistryKey>();

            foreach (RegistryHive hive in hives)
            {
                foreach (RegistryView view in views)
                {
                    keys.Add(RegistryKey.OpenBaseKey(hive, view));
                }
            }

            return keys;
        }

        /// <summary>
        /// Will return the first key within keys that contains the subkeyPath.  If nothing is found, null will be returned.
        /// </summary>
        /// <param name="keys">List of registry keys to search.</param>
        /// <param name="subkeyPath">The subkey path to search for within the registry keys.</param>
        /// <param name="writeAccess">Indicates whether or not the desired subkey is to be opened with normal or write access</param>
        /// <returns></returns>
        public static RegistryKey SubkeyUnderKeys(List<RegistryKey> keys, string subkeyPath, bool writeAccess = false)
        {
            // Order of keys sets precedence: the first key holding the subkey wins, so with
            // AllBaseKeys a per-user entry shadows a machine-wide one.
            foreach (RegistryKey key in keys)
            {
                RegistryKey returnKey = key.OpenSubKey(subkeyPath, writeAccess);

                if (returnKey != null)
                {
                    return returnKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks whether or not non-PE websites are allowed in the visualizer.
        /// </summary>
        /// <returns></returns>
        public static bool WebsitesEnabled()
        {
            try
            {
                using (RegistryKey peKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(JalvoRioRegistrySubkey, false))
                {
                    if (peKey != null)
                    {
                        // A missing value defaults to 1, so websites stay enabled unless
                        // WebContent is explicitly 0. A value stored as something other than a
                        // DWORD makes the cast throw, and the catch below then also yields true.
                        bool res = (int)peKey.GetValue(WebContentKey, 1) != 0;
                        Trace.TraceInformation("External websites are {0}", res ? "enabled" : "disabled");

                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception encountered while detecting if non-pe websites are disabled. This may be due to users not being allowed access to HKLM!  See exception message below.");
                Trace.TraceError(ex.ToString());
            }

            // if nothing is found, then assume that websites are enabled
            return true;
        }

        public static void SetWebContent(int regValue)
        {
            try
            {
                // CreateSubKey opens the key if it exists; writing under HKLM needs elevation, and
                // a failure is only traced.
                using (RegistryKey peKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(JalvoRioRegistrySubkey))
                {
                    if (peKey != null)
                    {
                        peKey.SetValue(WebContentKey, regValue);
                        Trace.TraceInformation(String.Format("Set WebsiteContent to {0}", regValue));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        public static void RemoveWebContent()
        {
            try
            {
                // Deletes the whole Software\JalvoRio key under HKLM, not just the WebContent
                // value, and throws (caught and traced) if the key still has subkeys.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(JalvoRioRegistrySubkey);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Old test for the presenter to check if there is an update.
        /// </summary>
        /// <param name="currentVersion">The version provided bye the Singularity backend</param>
        /// <returns>None/Disabled/Available</returns>
        public static UpdateStatuses UpdateStatus(Version currentVersion)
        {
            // Read before the disabled check so the executing assembly's version is parsed on
            // every call, even when updates are disabled.
            Version installedVersion = retrieveInstalledVersion();

            if (UpdatesDisabled())
            {
                return UpdateStatuses.Disabled;
            }
            else if ((currentVersion != null) && (currentVersion > installedVersion))
            {
                return UpdateStatuses.Avaliable;
            }

            return UpdateStatuses.None;
        }

        public static bool UpdatesDisabled()
        {
            bool updateDisabled = false;

            try
            {
                using (RegistryKey peKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(JalvoRioRegistrySubkey, false))
                {
                    if (peKey != null)
                    {
                        // Only an exact 1 disables updates; a missing value counts as 0.
                        updateDisabled = (int)peKey.GetValue(JalvoRioDisableUpdateSubkey, 0) == 1;
                        Trace.TraceInformation("Updates {0}disabled via HKLM key", updateDisabled ? "" : "not ");
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Unexpected exception caught when checking whether updates are disabled. \r\n{0}", e.Message);
            }

            return updateDisabled;
        }

        public static RegistryKey AttemptToOpenSubkey(RegistryKey regKey, string subkeyName, bool writeable)
        {
            try
            {
                // regKey.Name is read outside the catch filters below only in the sense of
                // ordering; if regKey is null this throws NullReferenceException, which the
                // generic catch handles.
                Trace.TraceInformation("Attempting to open subkey: {0}, as writeable: {1}", regKey.Name + "\\" + subkeyName, writeable);
                return regKey.OpenSubKey(subkeyName, writeable);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceError("{0} key is closed.", JalvoRioRegistrySubkey);
            }
            catch (System.Security.SecurityException e)
            {
                Trace.TraceError("The current user {0} does not have read permissions to HKCU\\{1} subkey. Please contact IT about this registry key's permissions.", Environment.UserName, subkeyName);
                Trace.TraceError(e.Message);
            }
            catch (Exception e)
            {
                Trace.TraceError("Unexpected exception upon opening HKCU\\{0}", subkeyName);
                Trace.TraceError(e.Message);
            }

            return null;

        }

        public static AutoUpdatePreference AutoUpdateUserPreference(bool isInstalledForEveryone)
        {
            // Disable updates has precedent
            if (UpdatesDisabled())
            {
                return AutoUpdatePreference.Disabled;
            }

            // if the plugin has been installed on a All User environment, auto updates are forced
            if (isInstalledForEveryone)
            {
                return AutoUpdatePreference.InstalledForEveryone;
            }

            // check if the key can be opened. If returned null, the default of prompting for every update is used
            RegistryKey peKey = AttemptToOpenSubkey(Microsoft.Win32.Registry.CurrentUser, JalvoRioRegistrySubkey, false);

            if (peKey == null)
            {
                return AutoUpdatePreference.Request;
            }

            // otherwise, the user will expect the preferences specified in the key
            int val = peKey.GetValue(JalvoRioAutoUpdateSubkey, -1) as int? ?? -1; // we need the extra variable to avoid a strange boxed type weirdness
            peKey.Dispose();

            switch (val)
            {
                case 0:
                    return AutoUpdatePreference.Manual;

                case 1:
                    return AutoUpdatePreference.Auto;

                default:
                    break;
            }

            // if none of these options are selected or the registry key is empty default to request option
            return AutoUpdatePreference.Request; // value is undetected

        }

        static Version retrieveInstalledVersion()
        {
            string installVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return new Version(installVersion.Remove(installVersion.LastIndexOf('.')));
        }

        static Version retrieveCurrentVersion()
        {
            RegistryKey AutoUpdaterSubkey = AttemptToOpenSubkey(Microsoft.Win32.Registry.CurrentUser, JalvoRioAutoUpdaterRegistrySubkey, false);
            object bririRiaVersion = (AutoUpdaterSubkey != null) ? AutoUpdaterSubkey.GetValue("version") : null;
            AutoUpdaterSubkey?.Dispose();

            if (bririRiaVersion != null)
            {
                // Throws FormatException if the stored version value is not a parsable version
                // string.
                return new Version(bririRiaVersion.ToString());
            }

            return null;
        }
    }
}
