/*
 * Loads the PowerPoint adaptee into its own AppDomain and keeps one shared handle to the
 * AdapterShim created there. The install directory comes from the registry, with the machine value
 * preferred over the user value, unless a command-line flag overrides both. That directory serves
 * as the new domain's application base, its shadow-copy directory and the place of its config
 * file. The first read of Instance runs Load, so the domain and Remote are set up, or the failure
 * is logged, before the caller gets the instance. Shutdown stops the remote shim, and UnLoad tears
 * down the static domain that loading created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading.Tasks;

using Microsoft.Win32;

using JalvoRio.ErrorHandling;
using JalvoRio.Interfaces;

namespace JalvoRio.PowerPointAddIn {
    /// <summary>
    /// The Adapter singleton helps to maintain a reference to the Remote (AdapterShim) class.
    /// </summary>
    public class Adapter : IAdapter {
        /// <summary>
        /// Gets AdapteeAdaptor Singleton instance
        /// </summary>
        public static Adapter Instance {
            // On first access the private constructor runs Load, so this caller pays for the
            // registry lookup and the AppDomain creation.
            get {
                if (instance == null) {
                    instance = new Adapter();
                }

                return instance;
            }
        }

        private static Adapter instance;

        /// <summary>
        /// This object holds a remote (AppDomain crossing) reference to the AdapterShim class
        /// </summary>
        public AdapterShim Remote { get; set; }

        /// <summary>
        /// This function ends the remote adapter process
        /// </summary>        
        public void Shutdown() {
            // Remote stays null when loading failed before the shim was created, and then there is
            // nothing to stop.
            if (this.Remote != null) {
                try {
                    // The remote shutdown runs on a task that is waited for, so the plugin has
                    // stopped when this returns, and its exceptions reach this catch.
                    Task t = new Task(() => {
                        this.Remote.Shutdown();
                    });
                    t.Start();
                    t.Wait();
                } catch (AggregateException ae) {
                    // Task.Wait wraps failures in an AggregateException, and returning true marks
                    // each inner exception as handled after it is logged, so Shutdown does not
                    // throw for them.
                    ae.Handle((e) => {
                        ErrorHandler.Instance.LogError(e);
                        return true;
                    });
                }
            }
        }

        private static AppDomain domain;

        /// <summary>
        /// A command-line argument such as "/bririria_path=C:\Dev" yields "C:\Dev", the text
        /// between the first and second '='.
        /// </summary>
        private const string debugPathFlag = "/bririria_path=";
        private const string installDirKey = "InstallDir";
        private const string appDomainName = "Adaptee_AppDomain";

        private Adapter() {
            this.Load();
        }

        private static string findAdaptee() {
            // The 32-bit registry view is read, which on 64-bit Windows is the redirected
            // WOW6432Node view.
            RegistryKey userkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            RegistryKey regkey = userkey.OpenSubKey("Software\\JalvoRio", false);
            String defaultPath = "";

            if (regkey != null) {
                // If the value is absent the cast gives null, which the empty check at the end
                // catches.
                defaultPath = (string)regkey.GetValue(installDirKey);
                regkey.Dispose();
            }
            userkey.Dispose();

            RegistryKey machinekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            regkey = machinekey.OpenSubKey("Software\\JalvoRio", false);
            if (regkey != null) {
                string machineinstall = (string)regkey.GetValue(installDirKey);

                // Example: user value "C:\U" and an empty machine value keep "C:\U", while any
                // non-empty machine value replaces it.
                defaultPath = string.IsNullOrEmpty(machineinstall) ? defaultPath : machineinstall; //fall through to user path if not found
                regkey.Dispose();
            }

            machinekey.Dispose();


            // The flag beats both registry values, and because of the break only the first
            // matching argument counts.
            string[] cmds = Environment.GetCommandLineArgs();

            for (int i = 0; i < cmds.Length; ++i) {

                if (cmds[i].StartsWith(debugPathFlag, StringComparison.CurrentCulture)) {
                    defaultPath = cmds[i].Split(new []{'='})[1];
                    break;
                }
            }

            // The empty string is still passed on to loadAdaptee by Load.
            if(string.IsNullOrEmpty(defaultPath)) {
                ErrorHandler.Instance.LogError("win_install_path_missing", "Could not find installation path");
                return "";
            }

            Trace.TraceInformation("Install Path:" + defaultPath);
            return defaultPath;
        }

        private void loadAdaptee(string path, string configName) {
            try {
                AppDomainSetup setup = new AppDomainSetup();
                // With shadow copying, assemblies run from copies, so the files under path are not
                // locked while the domain is loaded.
                setup.ShadowCopyFiles = "true";
                setup.ShadowCopyDirectories = path;
                // Example: path "C:\App" gives "C:\App\JalvoRio.PowerPointAdaptee.dll.config".
                setup.ConfigurationFile = path + "\\" + configName;
                setup.ApplicationBase = path;

                Evidence e = new Evidence();
                e.AddHost(new Zone(System.Security.SecurityZone.MyComputer));

                Trace.TraceInformation("Creating AppDomain");
                // Code from the MyComputer zone gets full trust, as the zone's standard sandbox
                // grants.
                domain = AppDomain.CreateDomain(appDomainName, e, setup);

                Trace.TraceInformation("Starting AppDomain {0}\nBase: {1}\n {2}\n", domain.FriendlyName, domain.BaseDirectory, domain.ToString());
                // The shim is created inside the new domain from its own assembly, and the
                // unwrapped object is what this domain calls through.
                this.Remote = (AdapterShim)domain.CreateInstanceAndUnwrap(typeof(AdapterShim).Assembly.FullName, typeof(AdapterShim).FullName);

                this.Remote.LoadAssembly(path);
            }
            catch (Exception ex) {
                ErrorHandler.Instance.LogError("win_adaptee_load_failed", "Failed to find any adapters in the installation directory $" + ex.Message);
            }
        }

        /// <summary>
        /// This function loads the Powerpoint Adaptee in a new Appdomain
        /// </summary>
        public void Load() {
            string path = findAdaptee();
            loadAdaptee(path, "JalvoRio.PowerPointAdaptee.dll.config");
            Trace.Close();
        }

        public void UnLoad() {
            // Three seconds, in milliseconds.
            int METHOD_TIMEOUT = 3 * 1000;
             
            Trace.TraceInformation("Beginning Adaptee_AppDomain unload step");
            // Unloading runs on a worker task so that the wait below can give up after the
            // timeout.
            var task = Task.Run(() => {
                try {
                    AppDomain.Unload(domain);
                }
                catch (CannotUnloadAppDomainException e) {
                    Trace.TraceError("Failed to unload AppDomain: " + e.Message);
                    // The rethrown exception faults the task, so task.Wait throws it wrapped in an
                    // AggregateException to UnLoad's caller.
                    throw;
                }
            });

            // If unloading has not finished in time, the whole hosting process is killed instead.
            if (!task.Wait(METHOD_TIMEOUT)) {
                Trace.TraceWarning("AppDomain unload timed out. Forcing process termination.");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
    }

}
