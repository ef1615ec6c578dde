/*
 * Drives the add-in's update button and its background automatic update through the AutoUpdater
 * singleton. The constructor labels the button and wires its click handler. Unless the registry
 * disables updates, it then sets the proxy, subscribes to updater events, starts the updater and
 * starts a periodic timer. Updater events relabel the button from the registry status and set a
 * ready flag. The timer callback polls that flag, and the Presenting handler feeds the flag that
 * holds updates back during a presentation. Starting an update, from a click or from the timer,
 * disables the button, shuts down the remote adaptee and then hands over to the updater.
 */
using System;
using System.Diagnostics;

using System.Reflection;

using System.Threading;
using System.Windows.Forms;
using AutoUpdaterDotNET;

using Microsoft.Win32;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAddIn.Properties;

using JalvoRio.SharedUtilities;
using System.Windows.Threading;
using Timer = System.Threading.Timer;

namespace JalvoRio.PowerPointAddIn {
    public sealed class AutoUpdateManager : IDisposable {
        private Dispatcher mainThreadDispatcher { get; set; }

        private Timer autoUpdateTimer;

        /// <summary>
        /// The preference is read again on each use, so a change takes effect at the next check.
        /// </summary>
        private static bool isAutoUpdatesAllowed {
            get {
                return RegistryUtilities.AutoUpdateUserPreference(Util.InstalledAsEveryone()) ==
                       RegistryUtilities.AutoUpdatePreference.Auto;
            }
        }

        private bool updateReady = false;
        /// <summary>
        /// Tick counter that cycles from 1 to max_update_interval; a check happens only when it
        /// equals currentUpdateInterval.
        /// </summary>
        private int nextCheck = 1;
        /// <summary>
        /// The tick position at which updating is attempted; it doubles each time an attempt meets
        /// a running presentation.
        /// </summary>
        private int currentUpdateInterval = 1;
        private bool presenting = false;

        public AutoUpdateManager() {
            initAutoUpdater();
        }

        public void Dispose() {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool isDisposed = false;

        private void dispose(bool disposing) {
            if (isDisposed) {
                return;
            }

            if (disposing) {
                this.autoUpdateTimer?.Dispose();
            }
            isDisposed = true;
        }

        private void initAutoUpdater() {
            updateRibbon("Check for updates", true);

            try {
                BririRiaRibbon.Instance.SetAttribute("#update.onclick", (Action) updateClicked);
            }
            catch (Exception e) {
                ErrorHandler.Instance.LogError("win_ribbon_unhandled",
                    "Failed to config update button: " + e.Message);
            }

            // When updates are disabled, no events are wired and autoUpdateTimer stays null, which
            // dispose allows for.
            if (!RegistryUtilities.UpdatesDisabled()) {
                Settings settings = Settings.Default;
                AutoUpdater.Instance().Proxy = settings.proxy_host;
                // The port is appended only when positive; for example, host H with port 8080
                // gives "H:8080".
                if (settings.proxy_port > 0) {
                    AutoUpdater.Instance().Proxy += ":" + settings.proxy_port.ToString(Properties.Resources.Culture);
                }
                AutoUpdater.Instance().ProxyUsername = settings.proxy_username;
                AutoUpdater.Instance().ProxyPassword = settings.proxy_password;

                AutoUpdater.Instance().AutoUpdate = isAutoUpdatesAllowed;
                AutoUpdater.Instance().ShowDialogOnNewVersion = false;
                AutoUpdater.Instance().NewVersionDetected += onUpdateStatusChanged;
                AutoUpdater.Instance().ReloadBinaries += onUpdateStatusChanged;
                // CanUpdateNow has two handlers: one relabels the button and the other marks the
                // update ready for the timer.
                AutoUpdater.Instance().CanUpdateNow += onUpdateStatusChanged;
                AutoUpdater.Instance().CanUpdateNow += onUpdateReady;
                AutoUpdater.Instance().Start(settings.appcast_url, Assembly.GetExecutingAssembly());


                mainThreadDispatcher = Dispatcher.CurrentDispatcher;

                // The setting counts seconds; for example, 60 gives a first tick and a period of
                // 60000 ms.
                int timeadjust = settings.update_interval * 1000;
                autoUpdateTimer = new Timer(checkUpdateStatus, null, timeadjust, timeadjust);

            }
        }

        private void checkUpdateStatus(object o) {

            int max_update_interval = Settings.Default.max_update_interval;

            if (updateReady) {
                // Trace with max 8 while presenting: at tick 1 the interval becomes 2, at tick 2
                // it becomes 4, at tick 4 it becomes 8, and afterwards it is checked only when the
                // counter reaches 8.
                if (currentUpdateInterval == nextCheck) {
                    if (isAutoUpdatesAllowed) {
                        if (presenting) {
                            if (currentUpdateInterval < max_update_interval) {
                                currentUpdateInterval += currentUpdateInterval;
                            }
                            Trace.TraceInformation("Trying to update in " + currentUpdateInterval + "mins");
                        } else {
                            Trace.TraceInformation("Starting autoupdate from checkUpdateStatus");
                            startUpdate();
                            // The flag is cleared only after an update starts, so while the
                            // preference is not Auto it stays set and later checks keep skipping.
                            updateReady = false;
                        }
                    }
                }

            }
            // The counter runs from 1 to max_update_interval, so every doubled interval comes round.
            nextCheck = nextCheck % max_update_interval + 1;
        }

        private void onUpdateReady(object o, EventArgs e) {
            Trace.TraceInformation("Ready to update");
            updateReady = true;
        }

        private void onUpdateStatusChanged(object o, EventArgs a) {
            // Any status other than the one spelled Avaliable, including None and Disabled, shows
            // "Check for updates".
            switch (RegistryUtilities.UpdateStatus(AutoUpdater.Instance().CurrentVersion)) {
                case RegistryUtilities.UpdateStatuses.Avaliable:
                    updateRibbon("Update available", true);
                    break;
                default:
                    updateRibbon("Check for updates", true);
                    break;
            }
        }

        /// <summary>
        /// None and Disabled end with a message box. Under the Request preference, the user must
        /// accept the dialog or the button returns to "Update available". Otherwise the update
        /// starts at once.
        /// </summary>
        private static void updateClicked() {
            AutoUpdater updater = AutoUpdater.Instance();

            switch (RegistryUtilities.UpdateStatus(updater.CurrentVersion)) {
                case RegistryUtilities.UpdateStatuses.None:
                    // If InstalledVersion is null, the message starts with " is the latest".
                    MessageBox.Show(updater.InstalledVersion?.ToString() + " is the latest version available",
                        "You're up-to-date!");
                    return;
                case RegistryUtilities.UpdateStatuses.Disabled:
                    MessageBox.Show("Updates have been disabled for this computer. Please contact your IT department.",
                        "Updates disabled");
                    return;
            }

            if (RegistryUtilities.AutoUpdateUserPreference(Util.InstalledAsEveryone()) ==
                RegistryUtilities.AutoUpdatePreference.Request) {
                if (!updater.ShowAutoUpdateDialog()) {
                    updateRibbon("Update available", true);
                    return;
                }
            }

            startUpdate();
        }

        private static void startUpdate() {
            updateRibbon("Updating", false);
            // The adaptee is stopped first, and Adapter.Shutdown waits for it, before the updater
            // starts replacing files.
            Adapter.Instance.Shutdown();
            AutoUpdater.Instance().AutoStartUpdate();
        }

        private static void updateRibbon(string label, bool enable) {
            try {
                // Ribbon failures are logged rather than thrown, so the update flow continues
                // without the label change.
                BririRiaRibbon.Instance.SetAttribute("#update.enabled", enable);
                BririRiaRibbon.Instance.SetAttribute("#update.label", label);
            }
            catch (Exception e) {
                ErrorHandler.Instance.LogError(e);
            }
        }

        /// <summary>
        /// Null arguments are ignored, so the last known presenting state stays in place.
        /// </summary>
        public void Presenting(object sender, PresentingEventArgs presentingEventArgs) {
            if (presentingEventArgs == null) {
                return;
            }
            presenting = presentingEventArgs.Presenting;
        }

    }

}
