/*
 * Installer custom actions that register a PowerPoint VSTO add-in in the registry on install and
 * remove that registration on uninstall. Install attaches a minute-stamped file trace listener,
 * wraps its Context in InstallContextWrapper and passes it to Installation. Installation then
 * deletes stale settings folders, protects the settings section of the adaptee's config file and
 * rewrites the add-in keys. The msiinstallperuser and allusers parameters choose the scope:
 * machine-wide writes to the HKLM 32- and 64-bit views, and per-user writes to the HKCU views plus
 * a VSTO trust inclusion entry. RegisterPlugin and CleanUp trace registry exceptions instead of
 * rethrowing them, so those errors do not abort setup.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualBasic.Logging;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Collections;
using System.ComponentModel;
using System.Configuration;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// RunInstaller(true) marks this Installer subclass so installer tooling that scans the
    /// assembly creates it and calls its overrides.
    /// </summary>
    [RunInstaller(true)]
    public class CustomActions: Installer
    {
        /// <summary>
        /// A fixed culture keeps the timestamp in log file names from depending on the machine's
        /// culture settings, such as its calendar.
        /// </summary>
        private static CultureInfo culture = new CultureInfo("en-US");
        private string installFileName = "BririRiaInstall";
        private string uninstallFileName = "BririRiaUninstall";
        private string dateTimeFormat = "yyyy-MM-dd-HH-mm";
        /// <summary>
        /// Reassigned on each Install or Uninstall call.
        /// </summary>
        private TraceListener tracer;
        /// <summary>
        /// Rebuilt in Install and Uninstall from the Context of that call.
        /// </summary>
        private Installation helper;

        /// <summary>
        /// The steps run in a fixed order: logging setup, config folder cleanup, settings
        /// protection, registry registration, and base.Install last.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {

            using (tracer = new FileLogTraceListener( installFileName))
            {
                var logger = tracer as FileLogTraceListener;
                // When the listener's disk-space limits are reached, messages are dropped rather
                // than raising an error inside setup.
                logger.DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages;
                logger.Append = true;
                // The log goes to the common application data folder, which is shared by all
                // users, not to a per-user folder.
                logger.Location = LogFileLocation.CommonApplicationDirectory;
                // Timestamp goes to the minute, e.g. BririRiaInstall2024-05-01-13-07, so runs
                // within the same minute append to one file.
                logger.BaseFileName = installFileName + DateTime.Now.ToString(dateTimeFormat, culture);
                logger.AutoFlush = true;
                logger.TraceOutputOptions = TraceOptions.DateTime;

                // The listener is added to the process-wide Trace.Listeners, so every Trace call
                // made by Installation in this process is written to this file.
                Trace.Listeners.Add(tracer);
            }

            // The StringDictionary indexer gives null for a parameter that was not passed, and the
            // format call prints that null as empty.
            Trace.TraceInformation("Install remove:{0} repair:{1}", Context.Parameters["remove"], Context.Parameters["repair"]);

            // Installation reads its parameters through IInstallContext, so it is handed the
            // wrapper rather than the raw InstallContext.
            var ctx = new InstallContextWrapper(this.Context);
            helper = new Installation(ctx);

            // Remove old config files that caused Adaptee to fail
            Installation.CleanConfigFiles();

            // Encrypt the any sensitive data
            helper.EncryptAppSettings();

            // Configure registry settings
            helper.RegisterPlugin();
            // This runs after the registry work, so if the base installer fails, the keys have
            // already been written.
            base.Install(stateSaver);
        }

        /// <summary>
        /// This override only traces and defers to the base class. It does not touch the keys that
        /// RegisterPlugin wrote.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            Trace.TraceInformation("Rollback");
            base.Rollback(savedState);
        }

        /// <summary>
        /// Uninstall logs to a separate base file name with the same minute timestamp scheme, then
        /// removes the registration for the scope given in this call's parameters.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {

            using (tracer = new FileLogTraceListener(uninstallFileName))
            {
                var logger = tracer as FileLogTraceListener;
                logger.DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages;
                logger.Append = true;
                logger.Location = LogFileLocation.CommonApplicationDirectory;
                logger.BaseFileName = uninstallFileName + DateTime.Now.ToString(dateTimeFormat, culture);
                logger.AutoFlush = true;
                logger.TraceOutputOptions = TraceOptions.DateTime;

                Trace.Listeners.Add(tracer);
            }

            Trace.TraceInformation("Uninstall");

            // CleanUp reads msiinstallperuser and allusers from this uninstall context to decide
            // whether to delete from HKLM or HKCU.
            var ctx = new InstallContextWrapper(this.Context);           
            helper = new Installation(ctx);
            // Clean up on uninstall. Remove the keys
            helper.CleanUp();
            // Only the add-in registration keys are removed; trust inclusion entries and the HKLM
            // JalvoRio key are left in place.
            base.Uninstall(savedState);
        }
    }

    /// <summary>
    /// Holds the registry and file work for the add-in. The constructor copies the static defaults
    /// into public properties, which callers may overwrite before calling RegisterPlugin.
    /// </summary>
    public class Installation
    {
        /// <summary>
        /// Used for String.Format when the install directory is substituted into the manifest
        /// template.
        /// </summary>
        private static CultureInfo culture = new CultureInfo("en-US");

        /// <summary>
        /// A relative path, opened under whichever hive and registry view base key is being
        /// processed.
        /// </summary>
        private static string addins = @"Software\Microsoft\Office\PowerPoint\Addins\BririRia Presenter";
        /// <summary>
        /// The legacy registration name is only ever deleted here, never created.
        /// </summary>
        private static string addinsLegacy = @"Software\Microsoft\Office\PowerPoint\Addins\JalvoRio.PowerPointAddIn";
        private static string description = "Lets you insert your JalvoRio polls into your PowerPoint presentation.";
        private static string friendlyName = "JalvoRio";
        private static string manifest = "file://{0}PEPPTAddin.vsto";
        /// <summary>
        /// The trailing backslash lets a GUID be appended directly to form one inclusion subkey per
        /// entry.
        /// </summary>
        private static string trustReg = @"Software\Microsoft\VSTO\Security\Inclusion\";
        /// <summary>
        /// Written as the PublicKey value of each trust inclusion entry, next to the manifest Url.
        /// </summary>
        private static string publicKey =
            @"<RSAKeyValue><Modulus>tN4zNF2jGu62k3TJyRVm+gDHXRMAOpNnj36ykNBEjDgKmHShncTtJBaLA4XuC3dpWSmgR6oF/kCLyKWhPGv1sBItS+Y+tNaFh2WynOeEDyxnH3fSwg0m1MAD9io06dMDRxftdWgHWZGlRQ8wzdeXjFqKTGfzYRLYCc0ogTJQncl/e1tQGfl/xWBG6K+M4vNO9GZSZRyVZhw//20P17MEx3qw9UHTL1IOiNcOyx0ulSOC3LIyhZ8WfvIMLpd2ASwIrbeim9jAEwpa7fmx5AITgccawHmwOtNirtMPRX/qA00KycAOh01hZvn7STKBGWVVbl+HJD2S5JWefrTaBZ2wXw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        
        // Resiliency keys checked on repair to re-enable the addin. Useful if item is disabled by Office addin resiliency
        private static string[] officeDisabledItems = { "Software\\Microsoft\\Office\\12.0\\PowerPoint\\Resiliency\\DisabledItems",
                                            "Software\\Microsoft\\Office\\14.0\\PowerPoint\\Resiliency\\DisabledItems",
                                            "Software\\Microsoft\\Office\\15.0\\PowerPoint\\Resiliency\\DisabledItems" 
        };

        /// <summary>
        /// The source of the assemblypath, msiinstallperuser, allusers and repair parameters. Only
        /// the parameterized constructor sets it.
        /// </summary>
        private IInstallContext context;

        // properties from JalvoRio 
        //registry key based on install location hive; See http://msdn.microsoft.com/en-us/library/ms630742_VS.85.aspx & http://msdn.microsoft.com/en-us/library/system.environment.specialfolder.aspx
        public string Addins { get; set; }
        // An attribute that is used to describe the purpose of this LoadBehavior specification.
        public string Description { get; set; }
        // Specifies a friendly name that identifies the add-in.
        public string FriendlyName { get; set; }
        // Specifies the .vsto manifest that deploys the Visual Studio Tools for Office solution assembly that the add-in component represents
        public string Manifest { get; set; }
        // where to find the executables. Has to be fully qualified path.
        public string InstallDir { get; set; }

        public Installation() { }
        /// <summary>
        /// InstallDir is left null, so installDirFromRegistry falls through to the registry lookup
        /// unless a caller sets it.
        /// </summary>
        public Installation(IInstallContext context)
        {
            this.context = context;
            this.Addins = addins;
            this.Description = description;
            this.FriendlyName = friendlyName;
            this.Manifest = manifest;
        }

        /// <summary>
        /// peruser chooses which hive's install directory goes into the Manifest value; it does not
        /// choose the hives being written. formatManifest runs once per hive, so the registry
        /// lookup repeats for each one.
        /// </summary>
        private void createKeys(List<RegistryKey> hives, bool peruser)
        {
            // create keys in the Registry
            foreach (var hive in hives)
            {
                Trace.TraceInformation("Creating powerpoint addin {0} keys", hive.View.ToString("G"));
                // CreateSubKey opens the key if it exists or creates it, and the values below
                // overwrite any earlier ones.
                var key = hive.CreateSubKey(Addins);

                // description key
                key.SetValue("Description", this.Description, RegistryValueKind.String);

                // friendly name key
                key.SetValue("FriendlyName", this.FriendlyName, RegistryValueKind.String);

                // Load with office based on office options. See http://msdn.microsoft.com/en-us/library/ms630742_VS.85.aspx
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);

                // get manifest
                key.SetValue("Manifest", formatManifest(peruser), RegistryValueKind.String);
                key.Dispose();

            }
        }

        /// <summary>
        /// throwOnMissingSubKey false makes absent keys a no-op. A key that has child subkeys makes
        /// DeleteSubKey throw, which the calling method catches and traces.
        /// </summary>
        private void deleteKeys(List<RegistryKey> hives)
        {
            // remove keys in the Registry
            foreach (var hive in hives)
            {
                Trace.TraceInformation("Deleting powerpoint addin {0} keys", hive.View.ToString("G"));
                hive.DeleteSubKey(Addins, false);
                hive.DeleteSubKey(addinsLegacy, false);
            }
        }

        /// <summary>
        /// The new subkey is named by a hyphenated GUID. It is written only to HKCU and only from
        /// the per-user branch of RegisterPlugin.
        /// </summary>
        private void trustAddin()
        {
            string inclusion = trustReg + System.Guid.NewGuid().ToString("D");
            Trace.TraceInformation("Add the addin to trusted VSTO " + inclusion);
            // Each run adds another inclusion entry instead of replacing an earlier one.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(inclusion);
            // Unlike the Manifest value, this Url carries no |vstolocal suffix.
            key.SetValue("Url", formatInclusion());
            key.SetValue("PublicKey", publicKey);
        }

        /// <summary>
        /// For each listed Office version whose DisabledItems key exists, every value under it is
        /// deleted, not just the entries that concern this add-in. A null view returns immediately.
        /// </summary>
        private static void enableDisabledAddin(RegistryKey view)
        {
            if (view == null)
                return;

            Trace.TraceInformation("Remove disabled Addins");
            foreach (var item in officeDisabledItems)
            {
                // The key is opened writable so values can be deleted; a version that is not
                // installed gives null and is skipped.
                RegistryKey peItems = view.OpenSubKey(item, true);
                if (peItems == null)
                {
                    continue;
                }

                foreach (String value in peItems.GetValueNames())
                {
                    peItems.DeleteValue(value);
                }
            }
        }
        private string formatManifest(bool peruser)
        {
            var dir = installDirFromRegistry(peruser);

            string manfstPath = String.Format(culture, this.Manifest + "|vstolocal", dir); //added vstolocal str to manifest to ensure local install target.

            if (peruser)
            {
                if (string.IsNullOrEmpty(dir))
                {
                    // the CustomAction has not found the JalvoRio key under HKCU\Software - check under HKLM & use old manifest
                    manfstPath = String.Format(culture, this.Manifest + "|vstolocal", installDirFromRegistry(false));
                }
            }

            return manfstPath;
        }

        /// <summary>
        /// The manifest that formatManifest registers for a per-user install.
        /// </summary>
        private string formatInclusion()
        {
            return String.Format(culture, this.Manifest, userOrMachineInstallDir());
        }

        /// <summary>
        /// The HKCU install directory, or the HKLM one where HKCU has none, the fallback that
        /// formatManifest makes for a per-user install.
        /// </summary>
        private string userOrMachineInstallDir()
        {
            var dir = installDirFromRegistry(true);
            return string.IsNullOrEmpty(dir) ? installDirFromRegistry(false) : dir;
        }

        /// <summary>
        /// Reads the InstallDir value under Software\JalvoRio in the chosen hive and appends a
        /// trailing backslash. A non-empty InstallDir property is returned as-is, without that
        /// normalization. Any exception is traced and the value gathered so far is returned.
        /// </summary>
        private string installDirFromRegistry(bool peruser)
        {
            string toReturn = "";

            try
            {
                if (!string.IsNullOrEmpty(InstallDir))
                {
                    return InstallDir;
                }

                RegistryHive hive = (peruser) ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
                // The 32-bit registry view is requested explicitly, so a 64-bit process reads the
                // same key a 32-bit one would.
                var regkey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
                if (regkey != null)
                {
                    var jalvoRioKey = regkey.OpenSubKey("Software\\JalvoRio", false);
                    if (jalvoRioKey != null)
                    {
                        // If the value is missing, GetValue gives null and the method returns null
                        // rather than an empty string. Callers test with IsNullOrEmpty, and
                        // String.Format renders null as empty. A non-string value makes the cast
                        // throw, which the catch below handles.
                        toReturn = (string)jalvoRioKey.GetValue("InstallDir");
                        jalvoRioKey.Dispose();
                    }

                    regkey.Dispose();
                }
                Trace.TraceInformation("Install dir found in registry " + toReturn);

                // Example: C:\Apps\JalvoRio becomes C:\Apps\JalvoRio\, while a value that already
                // ends in a backslash is left unchanged.
                if (!string.IsNullOrEmpty(toReturn) && toReturn.Length > 0 && toReturn[toReturn.Length - 1] != '\\')
                {
                    toReturn = toReturn + "\\";
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not get install dir key " + ex.Message);
            }

            return toReturn;
        }

        /// <summary>
        /// Works only in the local application data folder of the account running setup, and
        /// removes matching folders recursively with their contents. Exceptions from
        /// Directory.Delete are not caught here, so they reach Install.
        /// </summary>
        public static void CleanConfigFiles()
        {
            Trace.TraceInformation("Cleaning up user.config files");
            var userSettingsFolderNames = new[]
                                             {
                                                 "Adaptee_AppDomain*",
                                                 "Adapter_AppDomain*",
                                                 "PEPPTAddin*"
                                             };

            // If the folder does not exist, there is nothing to clean and the method returns
            // early.
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft_Corporation";

            if (!Directory.Exists(localAppData))
            {
                return;
            }

            foreach (var folderName in userSettingsFolderNames)
            {
                // The wildcard patterns match only direct child folders of the folder above.
                foreach (var directory in Directory.GetDirectories(localAppData, folderName))
                {
                    Directory.Delete(directory, true);
                }
            }
        }

        /// <summary>
        /// OpenExeConfiguration(path) opens path plus .config, here
        /// JalvoRio.PowerPointAdaptee.dll.config next to the installing assembly. The settings
        /// section is protected with the DPAPI-based provider. Any exception, such as a missing
        /// assemblypath or config file, is swallowed without a trace entry.
        /// </summary>
        public void EncryptAppSettings()
        {
            try
            {
                // Get the configuration file
                var config = ConfigurationManager.OpenExeConfiguration(Path.GetDirectoryName(context.Parameters["assemblypath"]) + @"\" + "JalvoRio.PowerPointAdaptee.dll");

                // Grab the settings to encrypt
                Trace.TraceInformation("Securing files");
                var settingsSection = config.GetSection("applicationSettings/JalvoRio.PowerPointAdaptee.Properties.Settings") as ConfigurationSection;
                // A missing section, or one that is already protected, leads to no save, so
                // running the method again does not re-encrypt.
                if (settingsSection != null && settingsSection.SectionInformation != null && !settingsSection.SectionInformation.IsProtected)
                {
                    settingsSection.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    config.Save();
                    Trace.TraceInformation("Complete");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the same scope test as RegisterPlugin and deletes in both registry views of the
        /// chosen hive. The administrator check is only traced and does not affect which branch
        /// runs.
        /// </summary>
        public void CleanUp()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            var isInAdminContext = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            Trace.TraceInformation("CleanUp Installation", isInAdminContext.ToString());
            Trace.TraceInformation("In admin context {0}", isInAdminContext.ToString());
            try
            { 
                Trace.TraceInformation("InstallationMode: peruser-" + context.Parameters["msiinstallperuser"] + " alluser-" + context.Parameters["allusers"]);
                
                // Machine-wide unless the per-user flag is exactly 1; ALLUSERS=1 forces
                // machine-wide even then.
                if (context.Parameters["msiinstallperuser"] != "1" || context.Parameters["allusers"] == "1")
                {
                    Trace.TraceInformation("All Users");
                    // Both the 32- and 64-bit views are opened, so a registration written by
                    // RegisterPlugin in either view is removed.
                    RegistryKey view32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                    var keys = new List<RegistryKey> { view32, view64 };

                    deleteKeys(keys);
                }
                else
                {
                    Trace.TraceInformation("Per User");
                    RegistryKey view32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                    var keys = new List<RegistryKey> { view32, view64 };

                    deleteKeys(keys);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error " + ex.Message);
            }
        }

        // Add the addin keys to the registry so that VSTO loads the addin on install. Also, handles the .vsto manifest location
        public void RegisterPlugin()
        {
            // As in CleanUp, administrator status is only traced; the branch taken depends solely
            // on the installer parameters.
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            var isInAdminContext = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            Trace.TraceInformation("In admin context {0}", isInAdminContext.ToString());

            try
            { 
                Trace.TraceInformation("InstallationMode: " + context.Parameters["msiinstallperuser"]);

                // This is the same test CleanUp uses, so an uninstall run with matching parameters
                // removes keys from the same hive this call writes.
                if (context.Parameters["msiinstallperuser"] != "1" || context.Parameters["allusers"] == "1")
                {
                    Trace.TraceInformation("All Users");
                    RegistryKey view32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                    // Deleting before creating removes any legacy-named registration and any older
                    // current one, then writes fresh values.
                    var keys = new List<RegistryKey> { view32, view64 };

                    // remove all existing keys
                    deleteKeys(keys);

                    // create new keys
                    createKeys(keys, false);

                    // On a machine-wide repair, DisabledItems are cleared in HKCU of the account
                    // running the repair, using views opened just for this step and disposed
                    // afterwards.
                    if (isRepairMode())
                    {
                        view32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                        view64 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                        enableDisabledAddin(view32);
                        enableDisabledAddin(view64);

                        view32.Dispose();
                        view64.Dispose();
                    }

                }
                else
                {
                    Trace.TraceInformation("Per User");
                    RegistryKey view32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                    var keys = new List<RegistryKey> { view32, view64 };

                    // remove all existing keys
                    deleteKeys(keys);

                    // create new keys
                    createKeys(keys, true);
                    // The trust entry is written only for a per-user install; the machine-wide
                    // branch writes none.
                    trustAddin();

                    // A per-user repair reuses the HKCU views already opened for key creation.
                    if (isRepairMode())
                    {
                        enableDisabledAddin(view32);
                        enableDisabledAddin(view64);
                    }
                }

                Trace.TraceInformation("Finished Registering");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error " + ex.Message);
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive. A missing repair parameter is null and gives
        /// false.
        /// </summary>
        private bool isRepairMode()
        {
            return (context.Parameters["repair"] == "DefaultFeature" || context.Parameters["repair"] == "ALL");
        }

        /// <summary>
        /// Builds a desktop .lnk through Windows Script Host COM interop, pointing at an executable
        /// under the install directory. Any failure is traced and not rethrown.
        /// </summary>
        public void CreateShortcut()
        {
            try
            {
                // Declared as object because SpecialFolders.Item takes its argument by ref as a
                // COM variant.
                object shortCutLinkFilePath = "Desktop";
                IWshRuntimeLibrary.WshShell shortcutshell = new IWshRuntimeLibrary.WshShell();
                // The result has the form <Desktop folder>\JalvoRio.lnk.
                string shortCutLinkPath = (string)shortcutshell.SpecialFolders.Item(ref shortCutLinkFilePath) + @"\JalvoRio.lnk";

                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shortcutshell.CreateShortcut(shortCutLinkPath);
                
                //Lnk shortcut Discription
                shortcut.Description = "Shortcut to JalvoRio";

                //Sort cut key for the lnk
                shortcut.Hotkey = "Ctrl+Shift+P";

                //Shortcut File full path
                // A machine-wide install keeps its install directory in HKLM only.
                shortcut.TargetPath = userOrMachineInstallDir() + @"\bririria_browsers-win32-x64\bririria_browsers.exe";

                //Shortcut application arguments
                shortcut.Arguments = "--standalone --presenterUrl \"https://staging.presenter.example?mode=integration\"";

                // Nothing is written to disk until Save is called; the properties set above only
                // change the in-memory shortcut object.
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error " + ex.Message);
            }
        }
    }
}
