/*
 * Reads update settings from the Windows registry and turns them into status and preference
 * values. Both UpdateStatus and AutoUpdateUserPreference check UpdatesDisabled first, so a
 * machine-wide DisableUpdate value of 1 overrides everything else. UpdateStatus then compares a
 * caller-supplied version with the running assembly's version. AutoUpdateUserPreference instead
 * falls back to the per-user AutoUpdate value. AttemptToOpenSubkey turns open failures into a
 * logged null, while BaseKeysForHivesAndViews and SubkeyUnderKeys open base keys across hives and
 * views and return the first match.
 */
using Microsoft.Win32;
using JalvoRio.ErrorHandling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace JalvoRio.SharedUtilities
{
    /// <summary>
    /// This class is used to find and enumerate over our registry settings. 
    /// Note, some of these use statics call some of the registry API with differing hives and views. 
    /// Thus we can read settings that would otherwise be unavailable if someone had set keys in HKML and we read HKCU by default.
    /// See: https://stackoverflow.com/a/4197999
    /// </summary>
    internal class RegistryUtilities
    {
        public enum UpdateStatuses
        {
            None,
            Disabled,
            Avaliable
        }
        /// <summary>
        /// Will not prompt the user and will assume the original setting, so we don't overwrite configuration changes if the user updates manually
        /// </summary>
        public enum AutoUpdatePreference
        {
            /// <summary>
            /// Request is -1, the same number used as the GetValue default in
            /// AutoUpdateUserPreference; Manual and Auto equal the 0 and 1 that the AutoUpdate
            /// value holds.
            /// </summary>
            Request = -1,
            Manual = 0,
            Auto = 1,
            /// <summary>
            /// InstalledForEveryone and Disabled never come from the stored value; only the two
            /// checks that run before the registry read return them.
            /// </summary>
            InstalledForEveryone = 2,
            Disabled = 3
        }

        public const string JalvoRioAutoUpdaterRegistrySubkey = @"Software\JalvoRio\JalvoRio\AutoUpdater";
        public const string JalvoRioRegistrySubkey = @"Software\JalvoRio";
        public const string JalvoRio64BitRegistrySubkey = @"Software\\Wow6432Node\\JalvoRio";
        /// <summary>
        /// DisableUpdate and AutoUpdate are passed to GetValue as value names and are not opened as
        /// subkeys.
        /// </summary>
        public const string JalvoRioDisableUpdateSubkey = "DisableUpdate";
        public const string JalvoRioAutoUpdateSubkey = "AutoUpdate";

        /// <summary>
        /// Builds a new list on each access; its order, CurrentUser before LocalMachine, becomes
        /// the priority that SubkeyUnderKeys applies to keys built from it.
        /// </summary>
        public static List<RegistryHive> AllHives { get {
                return new List<RegistryHive>() { RegistryHive.CurrentUser, RegistryHive.LocalMachine };
            } }
        public static List<RegistryView> AllViews { get {
                return new List<RegistryView>() { RegistryView.Registry32, RegistryView.Registry64 };
            } }

        /// <summary>
        /// Opens four base keys on each access, in the order HKCU 32-bit, HKCU 64-bit, HKLM 32-bit,
        /// HKLM 64-bit; each is a fresh handle that the caller has to dispose.
        /// </summary>
        public static List<RegistryKey> AllBaseKeys { get { 
                return BaseKeysForHivesAndViews(AllHives, AllViews);
            } }

        /// <summary>
        /// The hive loop is the outer one, so every view of the first hive comes before the next
        /// hive; two hives and two views give four keys.
        /// </summary>
        public static List<RegistryKey> BaseKeysForHivesAndViews(List<RegistryHive> hives, List<RegistryView> views) {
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
        /// cascades through provided keys, finding the *first* result under the subkeyPath. 
        /// </summary>
        public static RegistryKey SubkeyUnderKeys(List<RegistryKey> keys, string subkeyPath, bool writeAccess = false)
        {
            // Keys are tried in list order and the first non-null subkey wins; an empty list, or a
            // path found under none of the keys, gives null. Exceptions from OpenSubKey are not
            // caught here.
            foreach (RegistryKey key in keys)
            {
                RegistryKey results = key.OpenSubKey(subkeyPath, writeAccess);
                if (results != null)
                {
                    return results;
                }
            }
            return null;
        }

        public static UpdateStatuses UpdateStatus(Version currentVersion)
        {
            Version installedVersion = retrieveInstalledVersion();
            if (UpdatesDisabled())
            {
                return UpdateStatuses.Disabled;
            }
            if (currentVersion == null || currentVersion <= installedVersion)
            {
                return UpdateStatuses.None;
            }
            return UpdateStatuses.Avaliable;

        }

        public static bool UpdatesDisabled()
        {

            bool disabled = false;
            try
            {
                // Only HKLM is read, in the process's default view, so a per-user DisableUpdate
                // value has no effect here.
                using (RegistryKey localMachine32BririRiaKey = Registry.LocalMachine.OpenSubKey(JalvoRioRegistrySubkey)) // HKLM\Software
                using (RegistryKey localMachine64BririRiaKey = Registry.LocalMachine.OpenSubKey(JalvoRio64BitRegistrySubkey)) // HKLM\Software\Wow6432Node
                {
                    // When both keys open, the Software\JalvoRio key is used and the other one is
                    // ignored.
                    if ((localMachine32BririRiaKey ?? localMachine64BririRiaKey) != null)
                    {
                        using (RegistryKey localMachineBririRiaKey = localMachine32BririRiaKey ?? localMachine64BririRiaKey)
                        {
                            // A missing value reads as 0, and only a value of exactly 1 disables
                            // updates. A value that is not an int throws on the cast and lands in
                            // the catch below, which leaves disabled false.
                            disabled = (int)localMachineBririRiaKey.GetValue(JalvoRioDisableUpdateSubkey, 0) == 1;
                            Trace.TraceInformation("Updates {0}disabled via HKLM key", (disabled == true) ? "" : "not ");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is logged and the method returns false, so an unreadable registry
                // leaves updates enabled.
                Trace.TraceError("Unexpected exception caught when checking whether updates are disabled. \r\n{0}", e.Message);
            }

            return disabled;
        }

        public static RegistryKey AttemptToOpenSubkey(RegistryKey regKey, string subkeyName, bool writeable)
        {
            try
            {
                // Building this log text reads regKey.Name, so a null regKey throws here and ends
                // in the general catch, which returns null.
                Trace.TraceInformation("Attempting to open subkey: {0}, as writeable: {1}", regKey.Name + @"\" + subkeyName, writeable);
                return regKey.OpenSubKey(subkeyName, writeable);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceError(@"{0} key is closed.", JalvoRioRegistrySubkey);
            }
            catch (System.Security.SecurityException se)
            {
                Trace.TraceError(@"The current user {0} does not have read permissions to HKCU\{1} subkey. Please contact IT about this registry key's permissions.", Environment.UserName, subkeyName);
                Trace.TraceError(se.Message);
            }
            catch (Exception e)
            {
                Trace.TraceError(@"Unexpected exception upon opening HKCU\{0}", subkeyName);
                Trace.TraceError(e.Message);
            }
            // Every failure returns null just as a missing subkey does, so callers can't tell the
            // two cases apart.
            return null;
        }

        public static AutoUpdatePreference AutoUpdateUserPreference(bool isInstalledForEveryone)
        {
            if (UpdatesDisabled())
            {
                return AutoUpdatePreference.Disabled;
            }
            if (isInstalledForEveryone)
            {
                return AutoUpdatePreference.InstalledForEveryone;
            }

            // Opened read-only on HKCU only; a missing key means no choice has been stored, which
            // gives Request.
            RegistryKey bririRiaRegistryKey = AttemptToOpenSubkey(Registry.CurrentUser, JalvoRioRegistrySubkey, false);

            if (bririRiaRegistryKey == null)
            {
                return AutoUpdatePreference.Request;
            }

            // Any value other than 0 or 1, including the -1 default for a missing value and a
            // value that is not a number, maps to Request.
            object autoUpdate = bririRiaRegistryKey.GetValue(JalvoRioAutoUpdateSubkey, -1);
            bririRiaRegistryKey.Dispose();
            // For example, a string value "1" is not an int, so as int? gives null and the result
            // is Request, not Auto.
            switch (autoUpdate as int? ?? -1)
            {
                case 0:
                    return AutoUpdatePreference.Manual;
                case 1:
                    return AutoUpdatePreference.Auto;
                default:
                    return AutoUpdatePreference.Request;
            }
        }

        private static Version retrieveInstalledVersion()
        {
            string versionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // LastIndexOf('.') finds the dot before the revision, and Remove cuts from that dot to
            // the end.
            return new Version(versionString.Remove(versionString.LastIndexOf('.'))); // remove revision number
        }

        /// <summary>
        /// Reads the version value from HKCU only, under the same path as
        /// JalvoRioAutoUpdaterRegistrySubkey.
        /// </summary>
        private static Version retrieveCurrentVersion()
        {
            // HKCU\Software\JalvoRio\JalvoRio\AutoUpdater
            RegistryKey bririRiaRegistryKey = AttemptToOpenSubkey(
                Registry.CurrentUser, @"Software\JalvoRio\JalvoRio\AutoUpdater", false);
            object regValResult = null;

            if (bririRiaRegistryKey != null)
            {
                // Key should == HKCU\Software\JalvoRio\JalvoRio\AutoUpdater, Value = version
                regValResult = bririRiaRegistryKey.GetValue("version");
            }

            if (regValResult == null)
            {
                return null;
            }

            // The value is turned into text and parsed; text that isn't a version throws here,
            // since nothing in this method catches it.
            return new Version(regValResult.ToString());
        }
    }
}
