// Stand-in: AutoUpdater.NET, with the members that the add-in's AutoUpdateManager calls. Start
// reads the appcast (an XML file or URL whose <version> names the newest release); installing
// an update is not rebuilt: AutoStartUpdate only traces that it would start the installer.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public class AutoUpdater
    {
        private static readonly AutoUpdater instance = new AutoUpdater();

        public static AutoUpdater Instance() => instance;

        public string Proxy { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public bool AutoUpdate { get; set; }
        public bool ShowDialogOnNewVersion { get; set; }

        /// <summary>The newest version that the appcast names, once it is read.</summary>
        public Version CurrentVersion { get; private set; }

        public Version InstalledVersion { get; private set; }

        public event EventHandler NewVersionDetected;
        public event EventHandler ReloadBinaries;
        public event EventHandler CanUpdateNow;

        /// <summary>
        /// Reads the appcast on a background thread. A relative appcast path is taken from the
        /// assembly's folder.
        /// </summary>
        public void Start(string appcastUrl, Assembly assembly)
        {
            InstalledVersion = assembly.GetName().Version;
            string folder = Path.GetDirectoryName(assembly.Location);
            new Thread(() => check(appcastUrl, folder)) { IsBackground = true }.Start();
        }

        private void check(string appcastUrl, string folder)
        {
            try
            {
                string xml;
                if (Uri.TryCreate(appcastUrl, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                {
                    using (var client = new WebClient())
                    {
                        if (!string.IsNullOrEmpty(Proxy))
                        {
                            client.Proxy = new WebProxy(Proxy) { Credentials = new NetworkCredential(ProxyUsername, ProxyPassword) };
                        }
                        xml = client.DownloadString(uri);
                    }
                }
                else
                {
                    xml = File.ReadAllText(uri?.LocalPath ?? Path.Combine(folder, appcastUrl));
                }
                CurrentVersion = new Version(XDocument.Parse(xml).Root.Element("version").Value);
                Trace.TraceInformation("Appcast names version {0}", CurrentVersion);
                if (CurrentVersion > InstalledVersion)
                {
                    NewVersionDetected?.Invoke(this, EventArgs.Empty);
                    if (AutoUpdate)
                    {
                        CanUpdateNow?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not read the appcast {0}: {1}", appcastUrl, e.Message);
            }
        }

        /// <summary>Asks the user whether to install the new version now.</summary>
        public bool ShowAutoUpdateDialog()
        {
            return MessageBox.Show("Version " + CurrentVersion + " is available. Install it now?", "Update available", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public void AutoStartUpdate()
        {
            Trace.TraceInformation("Starting the installer of version {0}", CurrentVersion);
        }
    }
}
