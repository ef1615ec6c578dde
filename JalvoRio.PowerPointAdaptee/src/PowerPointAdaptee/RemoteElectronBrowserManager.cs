/*
 * Manages an external browser process and the named-pipe client used to talk to it, and answers
 * the browser's calls back into the presentation. Construction reads the logging option, creates
 * the pipe client, starts the browser through a ProcessManager given the pipe's name and password,
 * and then starts and connects the pipe. Most outgoing requests first run CheckConnection, which,
 * under a shared static lock, kills and restarts everything when the pipe has dropped, and then
 * send an IpcMessage. A pong from the pipe marks the browser ready, switches the process manager
 * from its kill timer to monitoring, and refreshes containers if a slideshow was running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAdaptee.Properties;
using JalvoRio.SharedUtilities;
using JalvoRio.WCFContracts;
using Timer = System.Threading.Timer;
using static JalvoRio.SharedUtilities.UrlUtilities;
using Microsoft.Win32;

namespace JalvoRio.PowerPointAdaptee {
    public sealed class RemoteElectronBrowserManager : IRemoteBrowserManager, IPluginServer, IWebAppController, IBrowserContainerProxy, IDisposable {

        /// <summary>
        /// Static, so every instance shares one lock. CheckConnection and the force-restart
        /// callback both run start under it, so the restarts they trigger do not overlap.
        /// </summary>
        private static object protection = new Object();

        /// <summary>
        /// Only disconnectPipe clears this through the setter. createPipe writes _spc directly, so
        /// the trace appears on teardown only.
        /// </summary>
        private SlidewarePipeClient spc {
            get => _spc;
            set {
                if (value == null) {
                    Trace.TraceInformation("Setting spc to null, ensure delegates are cleared.");
                }
                _spc = value;
            }
        }
        
        private ProcessManager processManager { get; set; }
        private Adaptee adaptee { get; set; }
        /// <summary>
        /// Created by ForceRestart and disposed by its own callback after firing once, or by
        /// dispose.
        /// </summary>
        private Timer forceRestartTimer;

        /// <summary>
        /// These flags are handed to the ProcessManager constructor. setupElectronEnvironment sets
        /// the debug ones to false and takes verbose logging from ArgumentParser.
        /// </summary>
        private bool isDebuggingMain;
        private bool isDebuggingRenderers;
        private bool isDebuggingInVsCode;
        private bool showHiddenWindows;
        private bool isVerboseLogging;

        private bool isDisposed = false;

        /// <summary>
        /// Returned by MasterSlideWidth and MasterSlideHeight when there is no presentation.
        /// </summary>
        private const int UNKNOWN_SLIDE_DIMENSION = -1;
        /// <summary>
        /// Latest slide list from UpdateAllSlides or BeginSlideShow, null until one of them runs.
        /// slidesMessage and ShowPoll index into it, and the pong handler uses it to tell whether a
        /// slideshow needs its containers refreshed.
        /// </summary>
        private List<PESlide> slides = null;

        public event BrowserReadyEventHandler BrowserReady;
        public event BrowserFaultEventHandler BrowserFaulted;

        /// <summary>
        /// -1 means no slideshow window is known, and forceForegroundWindow then does nothing.
        /// </summary>
        private int slideshowHWND = -1;
        private int slideshowIndex = -1;

        private SlidewarePipeClient _spc;

        /// <summary>
        /// All setup runs synchronously here. adaptee needs a Presentation at this point, because
        /// building the user agent reads its OfficeVersion.
        /// </summary>
        public RemoteElectronBrowserManager(Adaptee adaptee) {
            this.adaptee = adaptee;
            setupElectronEnvironment();
            start();
        }

        public void Dispose() {
            this.dispose(true);
            System.GC.SuppressFinalize(this);
        }

        // Remember to dispose any unmanaged resources, running electron instances, etc.
        private void dispose(bool disposing) {
            // The guard makes repeated Dispose calls no-ops.
            if (this.isDisposed) {
                return;
            }
            if (disposing) {                
                // The timer is only created by ForceRestart.
                this.forceRestartTimer?.Dispose();
                this.processManager.Dispose();
            }
            this.isDisposed = true;
        }

        /// <summary>
        /// For example, an OfficeVersion of "16.0" gives "Office/16.0 PowerPoint/16.0".
        /// </summary>
        private string generateSlidewareUserAgentString() {
            string officeVersion = adaptee.Presentation.OfficeVersion;
            return $"Office/{officeVersion} PowerPoint/{officeVersion}";
        }

        /// <summary>
        /// Unhooks and disposes any previous ProcessManager before building a new one, so the old
        /// one no longer raises events into this object. pipeName and pipePassword are null when
        /// pipe creation failed.
        /// </summary>
        private void setupProcessManager(string pipeName, string pipePassword) {
            Trace.TraceInformation("Starting process manager");
            if (processManager != null) {
                Trace.TraceInformation("Process manager is not null, cleaning up and restarting broswer.");
                processManager.BrowserError -= new ProcessManager.BrowserErrorEventHandler(NotifyBrowserFaulted);
                processManager.BrowserIntegrityError -= new ProcessManager.BrowserErrorEventHandler(OnBrowserIntegrityError);
                processManager.Dispose();
            }
            
            this.processManager = new ProcessManager(generateSlidewareUserAgentString(), Util.OsIdentifier, pipePassword, pipeName, null, this.isDebuggingMain, showHiddenWindows, this.isDebuggingRenderers, isVerboseLogging, false, isDebuggingInVsCode);
            this.processManager.BrowserError += new ProcessManager.BrowserErrorEventHandler(NotifyBrowserFaulted);
            this.processManager.BrowserIntegrityError += new ProcessManager.BrowserErrorEventHandler(OnBrowserIntegrityError);
        }
        
        /// <summary>
        /// An integrity error turns off browser restarts in the adaptee. This class never sets the
        /// flag back to true.
        /// </summary>
        private void OnBrowserIntegrityError(object sender, MessageEventArgs args) => adaptee.AllowBrowserRestart = false;

        /// <summary>
        /// Both ProcessManager.BrowserError and the pipe's Faulted event land here. They are
        /// forwarded with a null sender, so handlers cannot tell the two sources apart by sender.
        /// </summary>
        private void NotifyBrowserFaulted(object sender, MessageEventArgs args) {
            BrowserFaulted?.Invoke(null, args);
        }

        private void setupElectronEnvironment() {
            Trace.TraceInformation(MethodBase.GetCurrentMethod().Name);            
            ArgumentParser options = new ArgumentParser(null);
            this.isVerboseLogging = options.IsVerboseLogging();

            isDebuggingMain = false;
            isDebuggingRenderers = false;
            showHiddenWindows = false;
            isDebuggingInVsCode = false;
        }

        public void StartBrowserProcess() {
            processManager.StartBrowser();
        }

        public void RestartBrowserProcess() {
            processManager.RestartBrowser();
        }

        /// <summary>
        /// Order matters. The pipe client is created first so its name and password can be handed
        /// to the ProcessManager. The pipe is started and connected only after the browser launch
        /// has been requested.
        /// </summary>
        private void start() {
            createPipe();

            // A failed createPipe leaves spc null: the browser still starts, with no pipe to join.
            setupProcessManager(spc?.PipeName, spc?.PipePassword);
            // If the new ProcessManager reports no running browser, RestartBrowser is used to
            // bring one up.
            if (!processManager.BrowserRunning()) {
                Trace.TraceInformation("Restarting browser");
                processManager.RestartBrowser();
            }

            if (spc != null) {
                Trace.TraceInformation("Starting named pipe");
                startPipe();
                connectPipe();
            }
        }

        /// <summary>
        /// Exceptions are reported and not rethrown. start relies on the later null check of spc to
        /// skip the pipe steps.
        /// </summary>
        private void createPipe() {
            try {
                Trace.TraceInformation("[IPC] Creating named pipe client.");

                _spc = new SlidewarePipeClient(adaptee, this);
                _spc.Pong += onSlidewarePipeClientPong;
                _spc.Faulted += NotifyBrowserFaulted;

                Trace.TraceInformation("[IPC] Named pipe client created.");
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_spc_create");
            }
        }

        /// <summary>
        /// Pong from the pipe client is treated as the browser being ready. Any exception here is
        /// logged, so it never reaches the pipe client's caller.
        /// </summary>
        private void onSlidewarePipeClientPong(object sender, EventArgs args) {
            Trace.TraceInformation("Browser is ready.");
            try {
                if (BrowserReady == null) {
                    ErrorHandler.Instance.LogError("win_browser_manager_ready_not_configured", "BrowserReady event not configured.");
                    return;
                }
                Trace.TraceInformation("Connected to Browser Manager process!");
                this.BrowserReady(this, EventArgs.Empty);
                // The kill timer is switched off only after the ready handlers have run. From then
                // on the process manager monitors the browser instead.
                this.processManager.DisableKillTimer();
                this.processManager.StartMonitoring();

                // If we were presenting at the time that the browser was restarted, we refresh the containers
                if (adaptee.InSlideShow && slides != null) {
                    adaptee.RefreshContainers(true);
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.LogError("win_pong_error", "Exception triggering ElectronManager onSlidewarePipeClientPong Event!\n\r"+ex.ToString());
            }            
        }

        /// <summary>
        /// Errors are reported, not thrown.
        /// </summary>
        private void connectPipe() {
            try {
                spc.Connect();
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_spc_connect");
            }
        }

        /// <summary>
        /// Errors are reported, not thrown, so start still tries Connect after a failed Start.
        /// </summary>
        private void startPipe() {
            try {
                spc.Start();
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_spc_start");
            }
        }


        /// <summary>
        /// Runs once on a pool thread, under the lock that the connection check restarts under.
        /// </summary>
        private void onForceRestartTimerTimeout() {
            lock (protection) {
                this.start();
            }
            // Disposed from its own callback once start returns. Each ForceRestart call creates a
            // fresh timer.
            this.forceRestartTimer.Dispose();
        }

        /// <summary>
        /// Returns false only when shouldStart is false and no client exists, or when reconnecting
        /// throws. With shouldStart true and no client, it returns true without creating one, so
        /// the caller's send just logs. An existing but disconnected client triggers a full kill
        /// and start before returning true.
        /// </summary>
        private bool CheckConnection(bool shouldStart = true) {
            lock(protection) {
                try {
                    if (!shouldStart && spc == null) {
                        return false;
                    }
                    if (spc != null && !spc.Connected) {
                        Trace.TraceInformation("Not connected to the browser process; force shutdown and reconnect");
                        forceShutDown();
                        start();
                    }
                } catch (Exception ex) {
                    ErrorHandler.Electron.LogError("win_spc_check_connection", ex.ToString());
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A proxy change is applied by restarting the browser process.
        /// </summary>
        public void UpdateProxy() => RestartBrowserProcess();

        /// <summary>
        /// The kill happens on the calling thread. The new start runs on a pool thread under the
        /// shared lock.
        /// </summary>
        public void ForceRestart() {
            Trace.TraceInformation("Forcing electron browser restart");
            forceShutDown();

            // The timer is set before it fires once, at once, on a pool thread.
            forceRestartTimer = new System.Threading.Timer((x) => {
                this.onForceRestartTimerTimeout();
            }, null, Timeout.Infinite, Timeout.Infinite);
            forceRestartTimer.Change(0, Timeout.Infinite);
        }

        public void Shutdown() => shutdownIPCAndCloseProcess();

        /// <summary>
        /// With a client present, the browser is sent "shutdown", the pipe is destroyed, and the
        /// kill timer is armed to end the process after a delay. With no client, or on any
        /// exception, the process is killed at once. CheckConnection(false) still restarts a client
        /// that exists but is disconnected before the message is sent.
        /// </summary>
        private void shutdownIPCAndCloseProcess() {
            Trace.TraceInformation("Shutting down Browser and IPC");
            try {
                if (CheckConnection(false)) {
                    SendToSpc(new IpcMessage("shutdown"));
                    this.disconnectPipe();
                    this.teardownBrowserProcess();
                } else {
                    this.processManager.KillBrowser();
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_browser_manager_shutdown");
                this.processManager.KillBrowser();
            } 
        }

        /// <summary>
        /// The pipe is dropped first, then the process. The null check covers a call made before
        /// any ProcessManager exists.
        /// </summary>
        private void forceShutDown() {
            this.disconnectPipe();
            if (this.processManager != null) {
                this.processManager.KillBrowser();
            }
        }

        private void teardownBrowserProcess() {
            this.processManager.EnableKillTimer(); // This will kill the browser process after a few seconds.
        }

        /// <summary>
        /// DestroyClient runs before the reference is cleared. Later sends then log instead of
        /// sending.
        /// </summary>
        private void disconnectPipe() {
            if (this.spc != null) {
                this.spc.DestroyClient();
                this.spc = null;
            }
        }

        #region IRemoteBrowserManager

        /******************************
         * Electron Request Functions *
         *****************************/

        public void UpdateAllSlides(List<PESlide> slides) {
            // Stored even when the send is skipped, so ShowPoll and the pong-triggered refresh see
            // the new list.
            this.slides = slides;
            if (CheckConnection(true)) {
                SendToSpc(
                    new IpcMessage(
                        "updateAllSlides",
                        new PresentationStartMessage { slides = slidesMessage() }
                    )
                );
            }
        }

        /// <summary>
        /// Builds one entry per slide, in list order, with slideIndex set to the list position.
        /// Only a slide's first poll is sent, and a slide without polls gets null title, url, notes
        /// and bounds. Bounds are cast to int, so an X of 10.7 becomes 10. slides must not be null.
        /// </summary>
        private List<ShowPollMessage> slidesMessage() {
            List<ShowPollMessage> showPollMessages = new List<ShowPollMessage>();
            for (int i = 0; i < slides.Count; i++) {

                PEPoll poll = null;
                if (slides[i].Polls.Count > 0) {
                    poll = slides[i].Polls[0];
                }

                MessageRect boundsMessageRect = null;
                if (poll != null) {
                    boundsMessageRect = new MessageRect((int)poll.Bounds.X, (int)poll.Bounds.Y, (int)poll.Bounds.Width, (int)poll.Bounds.Height);
                }

                showPollMessages.Add(new ShowPollMessage {
                    slideIndex = i,
                    title = poll?.Title,
                    url = poll?.Url.ToString(),
                    notes = poll?.Notes,
                    bounds = boundsMessageRect // Could be impacted by screen resolution and DPI
                });
            }
            return showPollMessages;
        }

        /* electron.beginSlideShow()
        * 
        * Called
        * - When slideshow begins
       */
        public void BeginSlideShow(int slideshowHWND, List<PESlide> slides) {
            // The window handle is kept for forceForegroundWindow and sent as a decimal string
            // formatted with the resource culture.
            this.slides = slides;
            this.slideshowHWND = slideshowHWND;

            if (CheckConnection(true)) {
                SendToSpc(
                    new IpcMessage(
                        "presentationStart",
                        new PresentationStartMessage {
                            slides = slidesMessage(),
                            slideshowHWnd = this.slideshowHWND.ToString(Resources.Culture)
                        }
                    )
                );
            }
        }

        /* electron.showPoll(index)
        *
        * Called
        * - When slideshow begins
        * - When 'next' or 'previous' buttons are pressed
        * - When the view changes from poll to slide view
        */
        public string ShowPoll(int index) {
            // Returns null on success, "bad_state" when CheckConnection fails, and "exception: "
            // plus details on any error, including a null slides list or an index outside it. The
            // slide lookup comes before the connection check, so a bad index never causes a
            // restart.
            try {
                // Recorded even if the call later fails.
                this.slideshowIndex = index;
                bool slideHasPollData = slides[index].Polls.Count > 0;

                if (CheckConnection(true)) {
                    Trace.TraceInformation("ShowPoll index: {0}, slide index in current show: {1}", index, adaptee.Presentation?.CurrentSlideIndex);

                    PEPoll poll = null;
                    if (slideHasPollData) {
                        poll = slides[index].Polls[0];
                    }

                    MessageRect boundsMessageRect = null;
                    if (poll != null) {
                        boundsMessageRect = new MessageRect((int)poll.Bounds.X, (int)poll.Bounds.Y, (int)poll.Bounds.Width, (int)poll.Bounds.Height);
                    }

                    if (CheckConnection(true)) {
                        SendToSpc(
                            new IpcMessage(
                                "showPoll",
                                new ShowPollMessage {
                                    slideIndex = index,
                                    bounds = boundsMessageRect,
                                    title = poll?.Title,
                                    url = poll?.Url.ToString(),
                                    notes = poll?.Notes
                                }
                            )
                        );
                    }
                    return null;
                } else {
                    return "bad_state";
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_browser_manager_show_poll");
                return "exception: " + ex.ToString();
            }
        }

        public void HandleBrowserEvent(int eventId) {
            adaptee.HandleBrowserEvent(eventId);
        }

        /// <summary>
        /// windowRect supplies the browser window's position and size. A null url is logged and
        /// ignored.
        /// </summary>
        public void OpenWebApp(Uri url, Rectangle windowRect, bool incognito) {
            if (url == null) {
                ErrorHandler.Instance.LogError("win_browser_manager_url_null", "Open web app called with null url");
                return;
            }
            if (CheckConnection(true)) {
                SendToSpc(new IpcMessage("updateWindow", new SlidewareMessage(url, windowRect.Location.X, windowRect.Location.Y, windowRect.Size.Width, windowRect.Size.Height, incognito)));
            }
        }

        private void SendToSpc(IpcMessage ipcMessage) {
            if (spc != null) {
                spc.SendMessage(ipcMessage);
            } else {
                ErrorHandler.Instance.LogError("win_browser_manager_spc_null", "send - Spc is null. Cannot send message:\n" + ipcMessage.ToJson());
            }
        }

        public void OpenWebApp(AppRoute route, string title, Rectangle windowRect, bool incognito) {
            OpenWebApp(route, "", title, windowRect, incognito);
        }

        /// <summary>
        /// The query is appended to the route's base URL as plain text, so it has to carry its own
        /// leading "?". new Uri throws if the result is not a valid absolute URI, for example when
        /// the route has no URL and only the query is left.
        /// </summary>
        public void OpenWebApp(AppRoute route, string query, string title, Rectangle windowRect, bool incognito) {
            Uri url = new Uri(SpecialUrls.Instance.Url(route)?.ToString() + query);
            OpenWebApp(url, windowRect, incognito);
        }

        /// <summary>
        /// The URL is handed to the shell through Process.Start. On failure, the URL is shown in a
        /// message box and logged, and nothing is thrown.
        /// </summary>
        public void OpenExternalBrowser(AppRoute route, string query = "") {
            var urlString = SpecialUrls.Instance.Url(route)?.ToString() + query;
            try {
                Process.Start(urlString);
            } catch(Exception e) {
                MessageBox.Show($"Unable to open {urlString}.\nPlease try opening the URL using a preferred web browser.");
                ErrorHandler.Electron.LogError("win_open_external_browser", $"System.Diagnostics.Process.Start exception. Url: {urlString} Ex: {e}");
            }
        }

        public void InsertSlideWidget(Uri url, string notes, bool cache, string bytes) {
            adaptee.AddWebSlide(url, notes);
        }

        /// <summary>
        /// With preserveCache set, the window handle is kept and the browser gets a showPoll for
        /// index -1 with no poll data instead of presentationEnd. Otherwise the handle is cleared
        /// and presentationEnd is sent. If the first check fails under preserveCache, control falls
        /// through to a second check and presentationEnd.
        /// </summary>
        public void EndSlideShow(bool preserveCache = false) {
            this.slideshowIndex = -1;
            if (!preserveCache) {
                this.slideshowHWND = -1;
            } else {
                if (CheckConnection(true)) {
                    SendToSpc(
                            new IpcMessage(
                                "showPoll",
                                new ShowPollMessage {
                                    slideIndex = this.slideshowIndex,
                                    bounds = null,
                                    title = null,
                                    url = null,
                                    notes = null
                                }
                            )
                        );
                    return;
                }
            }
            if (CheckConnection(true)) {
                SendToSpc(
                        new IpcMessage("presentationEnd")
                    );
            }
        }

        /// <summary>
        /// Errors from the presentation are logged, not thrown back to the browser caller.
        /// </summary>
        public void NextSlide() {
            try {
                if (adaptee.InSlideShow) {
                    adaptee.Presentation.Next();
                    forceForegroundWindow();
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.LogError("win_com_communication", ex.ToString());
            }
        }

        public void PrevSlide() {
            try {
                if (adaptee.InSlideShow) {
                    adaptee.Presentation.Previous();
                    forceForegroundWindow();
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.LogError("win_com_communication", ex.ToString());
            }
        }

        public void ExitPresentationFromBrowser() => adaptee.ExitPresentationFromBrowser();

        /// <summary>
        /// Attaches this thread's input to the foreground window's thread so the slideshow window
        /// can be raised and shown, then detaches again. Nothing is done when this thread already
        /// owns the foreground window.
        /// </summary>
        private void forceForegroundWindow() {
            if (this.slideshowHWND == -1) {
                return;
            }

            IntPtr hWnd = new IntPtr(this.slideshowHWND);
            
            uint foreThread = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), IntPtr.Zero);
            uint appThread = NativeMethods.GetCurrentThreadId();

            if (foreThread != appThread) {
                NativeMethods.AttachThreadInput(foreThread, appThread, true);
                NativeMethods.BringWindowToTop(hWnd);
                NativeMethods.ShowWindow(hWnd, NativeMethods.SW_SHOW);
                NativeMethods.AttachThreadInput(foreThread, appThread, false);
            }
        }

        /// <summary>
        /// Returns -1 when not presenting or when the presentation reports no current index.
        /// </summary>
        public int CurrentSlide() {
            if (adaptee.InSlideShow) {
                if (adaptee.Presentation.CurrentSlideIndex != null) {
                    return (int) adaptee.Presentation.CurrentSlideIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// -1 when there is no presentation.
        /// </summary>
        public int TotalSlides() => adaptee.Presentation?.SlidesCount ?? -1;

        public int MasterSlideWidth() => adaptee.Presentation?.MasterSlideWidth ?? UNKNOWN_SLIDE_DIMENSION;

        public int MasterSlideHeight() => adaptee.Presentation?.MasterSlideHeight ?? UNKNOWN_SLIDE_DIMENSION;

        /// <summary>
        /// True only when a presentation exists and reports CanModify. Exceptions are reported and
        /// give false.
        /// </summary>
        public bool SlidesInsertable() {
            try {
                return adaptee != null && adaptee.Presentation?.CanModify == true;
            }  catch(Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_com_communication");
            }
            return false;
        }

        /// <summary>
        /// Parses the JSON, updates the route URLs and the stored config (which may fire
        /// FeaturesEnabledChanged), then opens the login-information page in a zero-size window
        /// with incognito set. A null result from DeserializeJson changes nothing.
        /// </summary>
        public void ConfigApp(string jsonResult) {
            // Make sure we only update the config if the current version is tied to a proper JalvoRio domain
            if (!SpecialUrls.IsPEDomain(SpecialUrls.Instance.Url(AppRoute.Website).ToString())) {
                return;
            }

            ConfigAppJsonResponse result = AppConfigJson.DeserializeJson(jsonResult);
            if (result != null) {
                SpecialUrls.Instance.UpdateUrls(result);
                this.adaptee.AppConfigManager.UpdateAppConfig(result);
                if (CheckConnection(true)) {
                    SendToSpc(new IpcMessage("updateWindow", new SlidewareMessage(SpecialUrls.Instance.Url(AppRoute.LoginInformation), 0, 0, 0, 0, true)));
                }
            }            
        }

        /// <summary>
        /// Makes the browser window a child of the slideshow window, using the two handles carried
        /// in the message. The Win32 return value is only traced.
        /// </summary>
        public void SetParent(SetParentMessage message) {
            if (message == null) {
                ErrorHandler.Instance.LogError("win_browser_manager_message_null", "set parent - message is null");
                return;
            }
            Trace.TraceInformation("Attempting to set parent for electron (" + message.electronHWND + ")");
            long retVal = NativeMethods.SetParent(new IntPtr(message.electronHWND), new IntPtr(message.slideshowHWND));
            Trace.TraceInformation("SetParent return (" + retVal + ")");
        }

        /// <summary>
        /// Exceptions are swallowed. The fallback uses CurrentSlide, so outside a slideshow the
        /// result is "Slide -1".
        /// </summary>
        public string Title() {
            try {
                if (adaptee.InSlideShow && CurrentSlide() <= TotalSlides()) {
                    var title = adaptee?.Presentation?.CurrentSlide?.Title;
                    if (title != null) {
                        return title;
                    }
                }
            } catch { }
            return "Slide " + CurrentSlide();
        }

        /// <summary>
        /// Returns an empty string when not presenting, when there are no notes, or when an
        /// exception is reported.
        /// </summary>
        public string Notes() {
            try {
                if (adaptee.InSlideShow && CurrentSlide() <= TotalSlides()) {
                    var notes = adaptee?.Presentation?.CurrentSlide?.Notes;
                    if (notes != null) {
                        return notes;
                    }
                }
            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_com_communication");
            }
            return "";
        }

        /// <summary>
        /// Each call gets a fresh GUID so its perf marks pair up, and every return path turns the
        /// mark off exactly once. The URL is looked up in the current slide's notes, and null is
        /// returned when none is found or when not presenting.
        /// </summary>
        public Uri PollUrl() {
            string linkGuid = Guid.NewGuid().ToString();
            Util.PerfMarkToggle(true, $"PollUrl-{linkGuid}");
            try {
                if (adaptee.InSlideShow && CurrentSlide() <= TotalSlides()) {
                    Uri pollUrl = SpecialUrls.UriToPresentInText(adaptee?.Presentation?.CurrentSlide?.Notes, false);
                    Util.PerfMarkToggle(false, $"PollUrl-{linkGuid}");
                    return pollUrl;
                }

            } catch (Exception ex) {
                ErrorHandler.Electron.HandleException(ex, "win_com_communication");
            }

            Util.PerfMarkToggle(false, $"PollUrl-{linkGuid}");
            return null;
        }

        /// <summary>
        /// Wraps the adaptee's activity URLs under the "activityUrls" key, and returns an empty
        /// string on error.
        /// </summary>
        public string AllActivityUrlsJson() {
            try {
                return Util.CreateJsonObjectForKey("activityUrls", adaptee.AllActivityUrls());
            } catch (Exception ex) {
                ErrorHandler.Electron.LogError("win_com_communication", ex.ToString());
            }
            return "";
        }

        public bool IsPresenting() => adaptee.InSlideShow;

        /// <summary>
        /// The browser passes object arrays, which are converted with Util before reaching the
        /// adaptee. Any null array is logged and the call is dropped.
        /// </summary>
        public void InsertScreenshotSlidesByBytes(object[] titles, object[] urls, object[] encodedImageBytes) {
            if (titles == null || urls == null || encodedImageBytes == null) {
                ErrorHandler.Instance.LogError("win_slideware_binding_arg_errors", "InsertScreenshotSlidesByBytes: titles, urls, or encodedImageBytes are null");
                return;
            }

            adaptee.InsertScreenshotSlidesByBytes(Util.ToStringArray(titles), Util.ToUriArray(urls), Util.ToStringArray(encodedImageBytes));
        }

        public void InsertImageSlidesByBytes(object[] titles, object[] urls, object[] encodedImageBytes) {
            if (titles == null || urls == null || encodedImageBytes == null) {
                ErrorHandler.Instance.LogError("win_slideware_binding_arg_errors", "InsertImageSlidesByBytes: title, urls, or encodedImageBytes are null");
                return;
            }
            adaptee.InsertImageSlidesByBytes(Util.ToStringArray(titles), Util.ToUriArray(urls), Util.ToStringArray(encodedImageBytes));
        }

        /// <summary>
        /// The single object is passed on as its ToString text. A null is logged and dropped.
        /// </summary>
        public void UpdatePlaceholderByBytes(object encodedImageBytes) {
            if (encodedImageBytes == null) {
                ErrorHandler.Instance.LogError("win_slideware_binding_arg_errors", "UpdatePlaceholderByBytes: encodedImageBytes are null");
                return;
            }
            adaptee.UpdatePlaceholderByBytes(encodedImageBytes.ToString());
        }

        /// <summary>
        /// Both arrays are converted to strings. Either being null drops the call after logging.
        /// </summary>
        public void UpdatePlaceholdersByBytes(object[] activityUrls, object[] encodedImagesBytes) {
            if (activityUrls == null || encodedImagesBytes == null) {
                ErrorHandler.Instance.LogError("win_slideware_binding_arg_errors", "UpdatePlaceholderByBytes: activityUrls or encodedImagesBytes are null");
                return;
            }
            adaptee.UpdatePlaceholdersByBytes(Util.ToStringArray(activityUrls), Util.ToStringArray(encodedImagesBytes));
        }

        /// <summary>
        /// Login opens a 768 by 576 window 50 pixels in from the top-left with incognito off.
        /// </summary>
        public void Login(string username) {
            Point point = new Point(50, 50);
            Rectangle rectangle = new Rectangle(point, new Size(768, 576));
            OpenWebApp(UrlUtilities.AppRoute.Login, "Log in", rectangle, false);
        }

        /// <summary>
        /// Logout uses a zero-size window with incognito set.
        /// </summary>
        public void Logout() {
            Rectangle rectangle = new Rectangle(0, 0, 0, 0);
            OpenWebApp(UrlUtilities.AppRoute.Logout, "Log out", rectangle, true);
        }

        public void ClearBrowserCookies() {
            Trace.TraceInformation("Clearing browser cookies.");
            if (CheckConnection(true)) {
                SendToSpc(new IpcMessage("clearCookies"));
            }
        }

        /// <summary>
        /// Trace.Close flushes and closes the local trace listeners before the browser is asked to
        /// flush its own logs.
        /// </summary>
        public void FlushLogs() {
            Trace.TraceInformation("Flushing the presenter logs");
            Trace.Close();
            if (CheckConnection(true)) {
                SendToSpc(new IpcMessage("flushLogs"));
            }
        }

        public string FileName() {
            if ( adaptee.Presentation != null ) {
                return adaptee.Presentation.Name;
            }
            return "";
        }
        
        /// <summary>
        /// Logs are flushed first so they are current when troubleshooting help opens.
        /// </summary>
        public void OpenContactSupportHelp(string errorCode) {
            this.FlushLogs();
            LogUtilities.OpenTroubleshootHelpInBrowser(SpecialUrls.Instance.Url(AppRoute.Help), errorCode);
        }

        public void CloseWebApp() {
            if (CheckConnection(true)) {
                SendToSpc(new IpcMessage("close"));
            }
        }

        #endregion
    }
}
