/*
 * Reports whether any program listed under the machine-wide Uninstall registry key has a display
 * name containing "Panopto", logging the answer and caching it in a static field on the first
 * call.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
namespace JalvoRio.PowerPointAdaptee
{
    class ConflictChecker
    {
        /// <summary>
        /// Null until the first check; afterwards it holds the answer, so later calls skip the
        /// registry scan.
        /// </summary>
        static bool? panoptoInstalled = null;

        public static bool IsPanoptoInstalled()
        {
            if (panoptoInstalled == null)
            {
                panoptoInstalled = IsProgramInstalled("Panopto");
                Trace.TraceInformation("Panopto is{0} installed", panoptoInstalled == true ? "" : " not");
            }
            return (bool)panoptoInstalled;
        }

        private static bool IsProgramInstalled(String programName)
        {
            String displayName;
            String registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                foreach (String subKeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subKeyName))
                    {
                        displayName = (String)subkey.GetValue("DisplayName");
                        if (displayName == null)
                            continue;
                        // This is a case-sensitive substring test, so a display name like "Panopto
                        // Recorder" matches, and the first match ends the scan.
                        if (displayName.Contains(programName))
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
