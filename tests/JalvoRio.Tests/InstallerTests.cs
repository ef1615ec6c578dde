using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualBasic.Logging;
using System.Configuration.Install;
using JalvoRio.PowerPointAdaptee;
using Microsoft.Win32;
using Xunit;

namespace JalvoRio.Tests
{
    public class InstallerTests : IDisposable
    {
        // Each install run adds its log listener, which one installer process keeps to its end.
        public void Dispose()
        {
            foreach (var log in Trace.Listeners.OfType<FileLogTraceListener>().ToList())
            {
                Trace.Listeners.Remove(log);
                log.Dispose();
            }
        }

        private const string AddinKey = @"Software\Microsoft\Office\PowerPoint\Addins\BririRia Presenter";

        private static CustomActions Actions(params string[] parameters)
        {
            var context = new InstallContext();
            // Parameters come in name/value pairs. An odd count throws on the last name.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                context.Parameters[parameters[i]] = parameters[i + 1];
            }
            return new CustomActions { Context = context };
        }

        private static RegistryKey Addin(RegistryHive hive)
        {
            // Reads the 64-bit view whatever the bitness of the test process. Returns null when
            // the key is absent.
            return RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(AddinKey);
        }

        [Fact]
        public void PerUserInstallRegistersTheAddInAndUninstallRemovesIt()
        {
            // The manifest path in the add-in key is built from this InstallDir.
            using (var dir = Registry.CurrentUser.CreateSubKey(@"Software\JalvoRio"))
            {
                dir.SetValue("InstallDir", @"C:\Program Files\JalvoRio");
            }
            Actions("msiinstallperuser", "1").Install(new Hashtable());

            using (var key = Addin(RegistryHive.CurrentUser))
            {
                // LoadBehavior 3 makes Office load the add-in at startup.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal("JalvoRio", key.GetValue("FriendlyName"));
                Assert.Equal(@"file://C:\Program Files\JalvoRio\PEPPTAddin.vsto|vstolocal", key.GetValue("Manifest"));
            }

            Actions("msiinstallperuser", "1").Uninstall(new Hashtable());
            Assert.Null(Addin(RegistryHive.CurrentUser));
            using (var dir = Registry.CurrentUser.CreateSubKey(@"Software\JalvoRio"))
            {
                dir.DeleteValue("InstallDir", false);
            }
        }

        [Fact]
        public void APerUserInstallTrustsTheManifestItRegisters()
        {
            // The inclusion list is cleared so that the entry asserted below can only come from
            // this install.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VSTO\Security\Inclusion", false);
            // The install folder is only in HKLM.
            using (var dir = Registry.LocalMachine.CreateSubKey(@"Software\JalvoRio"))
            {
                dir.SetValue("InstallDir", @"C:\Program Files (x86)\JalvoRio");
            }
            try
            {
                Actions("msiinstallperuser", "1").Install(new Hashtable());
                const string manifest = @"file://C:\Program Files (x86)\JalvoRio\PEPPTAddin.vsto";
                using (var key = Addin(RegistryHive.CurrentUser))
                {
                    Assert.Equal(manifest + "|vstolocal", key.GetValue("Manifest"));
                }
                using (var inclusions = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VSTO\Security\Inclusion"))
                {
                    Assert.Contains(manifest, inclusions.GetSubKeyNames().Select(name => inclusions.OpenSubKey(name).GetValue("Url")));
                }
                Actions("msiinstallperuser", "1").Uninstall(new Hashtable());
            }
            finally
            {
                using (var dir = Registry.LocalMachine.CreateSubKey(@"Software\JalvoRio"))
                {
                    dir.DeleteValue("InstallDir", false);
                }
            }
        }

        [Fact]
        public void AllUsersWinsOverPerUserInBothInstallAndUninstall()
        {
            // With both parameters set, the add-in key is written to HKLM and not HKCU.
            Actions("msiinstallperuser", "1", "allusers", "1").Install(new Hashtable());
            Assert.NotNull(Addin(RegistryHive.LocalMachine));

            Actions("msiinstallperuser", "1", "allusers", "1").Uninstall(new Hashtable());
            Assert.Null(Addin(RegistryHive.LocalMachine));
        }

        [Fact]
        public void RepairReenablesTheDisabledAddIn()
        {
            const string disabled = @"Software\Microsoft\Office\15.0\PowerPoint\Resiliency\DisabledItems";
            using (var key = Registry.CurrentUser.CreateSubKey(disabled))
            {
                // A dummy disabled entry: repair has to remove every value under this key.
                key.SetValue("A1B2", new byte[] { 1, 2 });
            }

            Actions("repair", "ALL").Install(new Hashtable());

            using (var key = Registry.CurrentUser.OpenSubKey(disabled))
            {
                Assert.Empty(key.GetValueNames());
            }
            // Uninstall with no parameters undoes the repair install.
            Actions().Uninstall(new Hashtable());
        }
    }
}
