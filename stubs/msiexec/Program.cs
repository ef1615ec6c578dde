// Stand-in: the Windows Installer (msiexec) running the package's custom actions.
// Usage: msiexec /i|/x [MSIINSTALLPERUSER=1] [ALLUSERS=1] [REINSTALL=ALL]
// The install folder is the folder of this program, where the package lays out the files.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using JalvoRio.PowerPointAdaptee;

namespace Msiexec
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var context = new InstallContext();
            context.Parameters["assemblypath"] = typeof(CustomActions).Assembly.Location;
            // [INSTALLDIR] ends with a separator.
            string installDir = Path.GetDirectoryName(context.Parameters["assemblypath"]) + Path.DirectorySeparatorChar;
            bool install = true;
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq < 0)
                {
                    // Each switch without '=' sets this again, so /x followed by /qn installs
                    // here. msiexec keeps /x whatever switches follow it.
                    install = !arg.Equals("/x", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                string name = arg.Substring(0, eq).ToUpperInvariant();
                string value = arg.Substring(eq + 1);
                context.Parameters[name == "REINSTALL" ? "repair" : name.ToLowerInvariant()] = value;
            }

            bool peruser = context.Parameters["msiinstallperuser"] == "1" && context.Parameters["allusers"] != "1";
            var actions = new CustomActions { Context = context };
            var hive = RegistryKey.OpenBaseKey(peruser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine, RegistryView.Registry32);
            using (var key = hive.CreateSubKey(@"Software\JalvoRio"))
            {
                if (install)
                {
                    key.SetValue("InstallDir", installDir);
                    actions.Install(new Hashtable());
                }
                else
                {
                    actions.Uninstall(new Hashtable());
                    key.DeleteValue("InstallDir", false);
                }
            }
            Console.WriteLine((install ? "Installed " : "Uninstalled ") + (peruser ? "per user" : "for all users") + " in " + installDir);
            return 0;
        }
    }
}
