/*
 * Reads the product's registry settings to decide whether updates are off, available or wanted
 * automatically. UpdatesDisabled checks the machine-wide DisableUpdate value and takes precedence
 * in both UpdateStatus and AutoUpdateUserPreference; AutoUpdateUserPreference then reads the
 * per-user AutoUpdate value. The hive and view helpers list base keys and search them in order for
 * a subkey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using Microsoft.Win32;

namespace JalvoRio.SharedUtilities
{
    internal class RegistryUtilities
    {
		public const string JalvoRioAutoUpdaterRegistrySubkey = @"Software\JalvoRio\JalvoRio\AutoUpdater";
        public const string JalvoRioRegistrySubkey = @"Software\JalvoRio";
        /// <summary>
        /// The redirected 32-bit location, read only when the plain HKLM key is absent.
        /// </summary>
        public const string JalvoRio64BitRegistrySubkey = @"Software\\Wow6432Node\\JalvoRio";
        public const string JalvoRioDisableUpdateSubkey = "DisableUpdate";
        public const string JalvoRioAutoUpdateSubkey = "AutoUpdate";

        public enum UpdateStatuses
        {
            None,
            Disabled,
            Avaliable
        }

        public enum AutoUpdatePreference
        {
            /// <summary>
            /// -1 matches the default that AutoUpdateUserPreference uses when the per-user value is
            /// absent.
            /// </summary>
            Request = -1,
            Manual = 0,
            Auto = 1,
            InstalledForEveryone = 2,
            Disabled = 3
        }

        public static List<RegistryHive> AllHives
        {
            get
            {
				return new List<RegistryHive>()
				{
					RegistryHive.CurrentUser,
					RegistryHive.LocalMachine
				};
            }
        }

        public static List<RegistryView> AllViews
        {
            get
            {
                return new List<RegistryView>()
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
        /// Builds one base key per hive and view, hive first; with the All lists the order is
        /// CurrentUser 32, CurrentUser 64, LocalMachine 32, LocalMachine 64.
        /// </summary>
        public static List<RegistryKey> BaseKeysForHivesAndViews(List<RegistryHive> hives, List<RegistryView> views)
        {
            var baseKeys = new List<RegistryKey>();
            foreach(var hive in hives)
            {
                foreach(var view in views)
                {
                    baseKeys.Add(RegistryKey.OpenBaseKey(hive, view));
                }
            }
            return baseKeys;
        }

        /// <summary>
        /// Returns the first key in list order that contains the subkey, so earlier keys win;
        /// returns null when none has it.
        /// </summary>
        public static RegistryKey SubkeyUnderKeys(List<RegistryKey> keys, string subkeyPath, bool writeAccess = false)
        {
            foreach(var key in keys)
            {
                var subkey = key.OpenSubKey(subkeyPath, writeAccess);
                if (subkey != null) return subkey;
            }
            return null;
        }

        /// <summary>
        /// Disabled wins regardless of version. Otherwise, with installed 1.2.3, a current 1.3
        /// gives Avaliable, while null or 1.2.3 gives None.
        /// </summary>
        public static UpdateStatuses UpdateStatus(Version currentVersion)
        {
            Version installedVersion = retrieveInstalledVersion();
            if (UpdatesDisabled())
                return UpdateStatuses.Disabled;
            
            if (currentVersion == null || currentVersion <= installedVersion)
                return UpdateStatuses.None;

            return UpdateStatuses.Avaliable;
        }

        /// <summary>
        /// Prefers the plain HKLM key over the Wow6432Node copy. A DisableUpdate of 1 disables
        /// updates, and an absent value counts as 0. A non-integer value makes the cast throw,
        /// which is caught and leaves false.
        /// </summary>
        public static bool UpdatesDisabled()
        {
            bool disabled = false;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(JalvoRioRegistrySubkey))
                using (RegistryKey key64 = Registry.LocalMachine.OpenSubKey(JalvoRio64BitRegistrySubkey))
                {
                    if (key != null || key64 != null)

                    using (RegistryKey keyToUse = key ?? key64)
                    {
                            disabled = (int)keyToUse.GetValue(JalvoRioDisableUpdateSubkey, 0) == 1;
                            Trace.TraceInformation(@"Updates {0}disabled via HKLM key", disabled ? "" : "not ");
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Unexpected exception caught when checking whether updates are disabled. \r\n{0}", e.Message);
            }
            return disabled;
        }

        /// <summary>
        /// Returns null for a missing subkey or any exception, logging the cause; the caller must
        /// dispose a returned key.
        /// </summary>
        public static RegistryKey AttemptToOpenSubkey(RegistryKey regKey, string subkeyName, bool writeable)
        {
            try
            {
                Trace.TraceInformation("Attempting to open subkey: {0}, as writeable: {1}", regKey.Name + "\\" + subkeyName, writeable);
                return regKey.OpenSubKey(subkeyName, writeable);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceError("{0} key is closed.", JalvoRioRegistrySubkey);
            }
            catch (SecurityException e)
            {
                Trace.TraceError("The current user {0} does not have read permissions to HKCU\\{1} subkey. Please contact IT about this registry key's permissions.", Environment.UserName, subkeyName);
                Trace.TraceError(e.Message);
            }
            catch (Exception myException)
            {
                Trace.TraceError("Unexpected exception upon opening HKCU\\{0}", subkeyName);
                Trace.TraceError(myException.Message);
            }
            return null;
        }

        /// <summary>
        /// Checks in order: the machine-wide disable, then a per-machine install, then the per-user
        /// AutoUpdate value. A missing user key means Request.
        /// </summary>
        public static AutoUpdatePreference AutoUpdateUserPreference(bool isInstalledForEveryone)
        {
            if (UpdatesDisabled())
                return AutoUpdatePreference.Disabled;
            if (isInstalledForEveryone)
                return AutoUpdatePreference.InstalledForEveryone;
            RegistryKey key = AttemptToOpenSubkey(Registry.CurrentUser, JalvoRioRegistrySubkey, false);
            if (key == null) return AutoUpdatePreference.Request;
            var keyVal = key.GetValue(JalvoRioAutoUpdateSubkey, -1);
            key.Dispose();
            // A string or other non-int value becomes -1 through "as int?", so it maps to Request,
            // as do values other than 0 and 1.
            switch (keyVal as int? ?? -1)
            {
                case 0: return AutoUpdatePreference.Manual;
                case 1: return AutoUpdatePreference.Auto;
                default: return AutoUpdatePreference.Request;
            }
        }

        static Version retrieveInstalledVersion()
        {
			string fullName = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return new Version(fullName.Remove(fullName.LastIndexOf('.')));
		}

        /// <summary>
        /// Reads "version" under the HKCU AutoUpdater key and gives null when the key or value is
        /// missing; a malformed string throws from the Version constructor.
        /// </summary>
        static Version retrieveCurrentVersion()
        {
			RegistryKey key = AttemptToOpenSubkey(Registry.CurrentUser, RegistryUtilities.JalvoRioAutoUpdaterRegistrySubkey, false);
            object value = key != null ? key.GetValue("version") : null;
			if (value == null)
				return null;
			return new Version(value.ToString());
		}
	}
}
