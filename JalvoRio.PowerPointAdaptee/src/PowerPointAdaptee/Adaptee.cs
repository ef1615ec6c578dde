using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using JalvoRio.ErrorHandling;
using JalvoRio.Interfaces;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using static JalvoRio.SharedUtilities.UrlUtilities;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The plugin: AdapterShim hands it PowerPoint's events, and it drives the browser process,
    /// the ribbon's buttons and the presentation.
    /// </summary>
    [Export(typeof(IAdaptee))]
    public class Adaptee : MarshalByRefObject, IAdaptee, IRemoteHost
    {
        /// <summary>
        /// Every window the ribbon opens starts at (50, 50) and is 800 by 600.
        /// </summary>
        private static readonly Rectangle windowRect = new Rectangle(50, 50, 800, 600);

        private Application application;
        private IRibbon ribbon;
        private IPlaceholderDetector placeholderDetector;
        private RemoteElectronBrowserManager browserManager;
        private string userName;

        public PresentationProxy Presentation { get; private set; }

        public AppConfigManager AppConfigManager { get; private set; }

        public IRemoteBrowserManager RemoteBrowserManager => browserManager;

        /// <summary>Cleared when the browser's files fail their check, and at shutdown.</summary>
        public bool AllowBrowserRestart { get; set; } = true;

        public bool InSlideShow { get; private set; }

        /// <summary>Keeps the placeholder detector's slide pictures and marks.</summary>
        public bool Debug { get; }

        public bool AutofitEnabled { get; private set; }

        /// <summary>
        /// A null lease keeps this remoted object alive for the life of its domain. Otherwise the
        /// default lease would expire and later calls from the other side would fail.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        #region IAdaptee

        public void Startup(Application app)
        {
            Trace.TraceInformation("Adaptee starting");
            application = app;
            // The answers to the browser are formatted in the resources' culture.
            Properties.Resources.Culture = CultureInfo.InvariantCulture;
            // Bound to no presentation, so it follows whichever one is active at each call.
            Presentation = new PresentationProxy(app);
            AppConfigManager = new AppConfigManager();
            AppConfigManager.FeaturesEnabledChanged += updateRibbon;
            var notifications = new ModalNotificationStrategy();
            new UserNotification(notifications);
            placeholderDetector = new PlaceholderDetector(this);
            browserManager = new RemoteElectronBrowserManager(this);
            browserManager.BrowserReady += onBrowserReady;
            browserManager.BrowserFaulted += onBrowserFaulted;
            // Set here because the notifications are made before the browser manager exists.
            notifications.WebAppController = browserManager;
        }

        public void Shutdown()
        {
            Trace.TraceInformation("Adaptee shutting down");
            // Cleared first, so a fault raised while the browser shuts down does not make
            // onBrowserFaulted restart it.
            AllowBrowserRestart = false;
            // Null when Shutdown comes without Startup.
            browserManager?.Shutdown();
        }

        public void SetProxy(string host, int port, string username, string password)
        {
            if (Proxy.Set(host, port, username, password) && browserManager != null)
            {
                browserManager.UpdateProxy();
            }
        }

        public void SetAutofitSettings(bool enabled) => AutofitEnabled = enabled;

        public string RibbonXml() => Properties.Resources.Ribbon;

        /// <summary>
        /// Each ribbon id is addressed as "#id". The buttons' state is set at the end, because
        /// updateRibbon does nothing until the ribbon is kept.
        /// </summary>
        public void Setup(AddInBase addin, IRibbon ribbon)
        {
            this.ribbon = ribbon;
            bind("login", "Log in", Properties.Resources.login, onLogin);
            bind("logout", "Log out", Properties.Resources.logout, onLogout);
            bind("insert-activities", "Activities", Properties.Resources.insert, onInsertActivities);
            bind("create-activity", "Create", Properties.Resources.create, onCreateActivity);
            bind("edit-activity", "Edit", Properties.Resources.edit, onEditActivity);
            bind("sync-activity", "Sync", Properties.Resources.sync, onSyncActivity);
            bind("clear-responses", "Clear responses", Properties.Resources.clear_responses_large, onClearResponses);
            bind("join-instructions", "Join instructions", Properties.Resources.join_instructions, onJoinInstructions);
            bind("user-profile", "Profile", Properties.Resources.user, onUserProfile);
            bind("help", "Help", Properties.Resources.help, onHelp);
            bind("contact-support", "Contact support", Properties.Resources.contact_support, onContactSupport);
            updateRibbon();
        }

        public void Open(Presentation Pres) => Trace.TraceInformation("Presentation opening");

        public void AfterPresentationOpen(Presentation Pres)
        {
            // Bound to the opened deck rather than the active one, so the checks read this deck.
            var opened = new PresentationProxy(application, Pres);
            // Placeholders are looked for only when CheckAndNotify answers false.
            if (!NonEditableFileState.CheckAndNotify(opened))
            {
                placeholderDetector.FindAndTagPlaceholder(opened);
            }
            updateRibbon();
        }

        public void AfterNewPresentation(Presentation Pres) => updateRibbon();

        public void NewPresentation(Presentation Pres) => Trace.TraceInformation("New presentation");

        public void PresentationClose(Presentation Pres) => Trace.TraceInformation("Presentation closing");

        public void PresentationCloseFinal(Presentation Pres) => updateRibbon();

        public void Save(Presentation Pres) => Trace.TraceInformation("Presentation saved");

        public void Begin(SlideShowWindow wn)
        {
            InSlideShow = true;
            // The show's own deck is read, not the active one.
            browserManager.BeginSlideShow(wn.HWND, showSlides(new PresentationProxy(application, wn.Presentation)));
        }

        /// <summary>
        /// CurrentShowPosition counts from 1 and the browser's polls count from 0, so position 3
        /// shows poll 2.
        /// </summary>
        public void Next(SlideShowWindow wn) => browserManager.ShowPoll(wn.View.CurrentShowPosition - 1);

        public void End(Presentation Pres)
        {
            InSlideShow = false;
            browserManager.EndSlideShow();
        }

        public void SlideSelectionChanged(SlideRange slideRange) => updateRibbon();

        public void PresentationNewSlide(Slide slide) => updateRibbon();

        public void WindowSelectionChange(Selection selection) => updateRibbon();

        #endregion

        #region Browser requests

        /// <summary>Sends the show's slides again, as after the browser restarted.</summary>
        public void RefreshContainers(bool showCurrent)
        {
            SlideShowWindow wn = Presentation.SlideShowWindow;
            // Outside a show there is nothing to send.
            if (!InSlideShow || wn == null)
            {
                return;
            }
            browserManager.BeginSlideShow(wn.HWND, showSlides(Presentation));
            if (showCurrent)
            {
                browserManager.ShowPoll(wn.View.CurrentShowPosition - 1);
            }
        }

        public void HandleBrowserEvent(int eventId) => Trace.TraceInformation("Browser event " + eventId);

        public void ExitPresentationFromBrowser()
        {
            if (InSlideShow)
            {
                Presentation.EndShow();
            }
        }

        /// <summary>
        /// Slides without an activity are left out, so positions in this list are not slide
        /// indexes.
        /// </summary>
        public List<string> AllActivityUrls() =>
            Presentation.Slides.Select(s => s.ActivityUrl?.ToString()).Where(u => u != null).ToList();

        public void HandleLogin(string username)
        {
            userName = username;
            updateRibbon();
        }

        public void HandleLogout()
        {
            userName = null;
            updateRibbon();
        }

        /// <summary>Adds a web slide: a slide that shows the page at url, named in its notes.</summary>
        public void AddWebSlide(Uri url, string title)
        {
            if (!canInsert())
            {
                return;
            }
            // A null URL gives null notes.
            Presentation.InsertSlide(Presentation.InsertIndex, title, url?.ToString());
        }

        /// <summary>
        /// Activity pictures are tagged as placeholders so UpdatePlaceholders can swap them later;
        /// screenshots are not tagged.
        /// </summary>
        public void InsertImageSlidesByBytes(string[] titles, Uri[] urls, string[] encodedImageBytes) =>
            insertSlides(titles, urls, encodedImageBytes, true);

        public void InsertScreenshotSlidesByBytes(string[] titles, Uri[] urls, string[] encodedImageBytes) =>
            insertSlides(titles, urls, encodedImageBytes, false);

        /// <summary>Replaces the placeholder pictures of the selected slide.</summary>
        public void UpdatePlaceholderByBytes(string encodedImageBytes)
        {
            SlideProxy slide = Presentation.SelectedSlide;
            if (slide == null || !canInsert())
            {
                return;
            }
            // Placeholders answers a copied list, so ReplacePicture can delete shapes while this
            // loop runs.
            foreach (Shape placeholder in slide.Placeholders)
            {
                // Bad base64 throws here, after the earlier placeholders have already been
                // replaced.
                slide.ReplacePicture(placeholder, Convert.FromBase64String(encodedImageBytes));
            }
        }

        /// <summary>
        /// Replaces the placeholder pictures of each slide whose notes hold one of the activity
        /// URLs with that activity's picture.
        /// </summary>
        public void UpdatePlaceholdersByBytes(string[] activityUrls, string[] encodedImagesBytes)
        {
            if (activityUrls == null || encodedImagesBytes == null || !canInsert())
            {
                return;
            }
            foreach (SlideProxy slide in Presentation.Slides)
            {
                // Empty URLs are skipped because every notes text contains the empty string, and
                // missing notes count as empty. The first URL found in the notes wins.
                int i = Array.FindIndex(activityUrls, url => !string.IsNullOrEmpty(url) && (slide.Notes ?? "").Contains(url));
                // A URL without a matching image leaves the slide as it is.
                if (i < 0 || i >= encodedImagesBytes.Length)
                {
                    continue;
                }
                foreach (Shape placeholder in slide.Placeholders)
                {
                    slide.ReplacePicture(placeholder, Convert.FromBase64String(encodedImagesBytes[i]));
                }
            }
        }

        #endregion

        private bool canInsert()
        {
            if (Presentation.CanModify)
            {
                return true;
            }
            Trace.TraceInformation("The presentation cannot be modified; nothing is inserted");
            NonEditableFileState.CheckAndNotify(Presentation);
            return false;
        }

        /// <summary>
        /// One slide per title, each with its picture over the whole slide and its activity URL in
        /// its notes; activity pictures are tagged as placeholders.
        /// </summary>
        private void insertSlides(string[] titles, Uri[] urls, string[] encodedImageBytes, bool placeholders)
        {
            if (titles == null || urls == null || encodedImageBytes == null || !canInsert())
            {
                return;
            }
            var page = Presentation.Presentation.PageSetup;
            // Slides go in the titles' order from here. With InsertIndex 4, three titles become
            // slides 4, 5 and 6.
            int index = Presentation.InsertIndex;
            for (int i = 0; i < titles.Length; i++)
            {
                // A title without a URL gets null notes.
                SlideProxy slide = Presentation.InsertSlide(index++, titles[i], i < urls.Length ? urls[i]?.ToString() : null);
                if (i < encodedImageBytes.Length && !string.IsNullOrEmpty(encodedImageBytes[i]))
                {
                    // The picture covers the whole slide; the page sizes are in points, which is
                    // what AddPicture takes.
                    Shape picture = slide.AddPicture(Convert.FromBase64String(encodedImageBytes[i]), 0, 0, page.SlideWidth, page.SlideHeight);
                    if (placeholders)
                    {
                        // Any non-empty tag value marks a placeholder, and a new GUID keeps each
                        // picture's value apart.
                        picture.Tags.Add(SlideProxy.PlaceholderTag, Guid.NewGuid().ToString());
                    }
                }
            }
        }

        /// <summary>Each slide with its first activity, placed over its placeholder picture.</summary>
        private static List<PESlide> showSlides(PresentationProxy presentation)
        {
            // There is one entry per slide, even without an activity, so entry n matches show
            // position n + 1, the number ShowPoll is given.
            var slides = new List<PESlide>();
            foreach (SlideProxy slide in presentation.Slides)
            {
                var peSlide = new PESlide();
                Uri url = slide.ActivityUrl;
                if (url != null)
                {
                    Shape placeholder = slide.Placeholders.FirstOrDefault();
                    // At 96 DPI a point is 4/3 of a pixel, so a 720-point width gives 960 pixels.
                    Func<float, float> pixels = points => (float)Util.PointsToPixels(points, 96);
                    var page = presentation.Presentation.PageSetup;
                    // Without a placeholder picture the activity fills the whole slide.
                    var bounds = placeholder == null
                        ? new RectangleF(0, 0, pixels(page.SlideWidth), pixels(page.SlideHeight))
                        : new RectangleF(pixels(placeholder.Left), pixels(placeholder.Top), pixels(placeholder.Width), pixels(placeholder.Height));
                    peSlide.Polls.Add(new PEPoll { Url = url, Title = slide.Title, Notes = slide.Notes, Bounds = bounds });
                }
                slides.Add(peSlide);
            }
            return slides;
        }

        private void onBrowserReady(object sender, EventArgs e)
        {
            Trace.TraceInformation("Browser ready");
            updateRibbon();
        }

        private void onBrowserFaulted(object sender, MessageEventArgs args)
        {
            // args may be null; the message is then logged as null.
            ErrorHandler.Electron.LogError(args?.Message, "Browser faulted");
            if (AllowBrowserRestart)
            {
                browserManager.ForceRestart();
            }
        }

        private void bind(string id, string label, Bitmap image, Action onClick)
        {
            ribbon.SetAttribute("#" + id + ".label", label);
            ribbon.SetAttribute("#" + id + ".image", image);
            ribbon.SetAttribute("#" + id + ".onclick", onClick);
        }

        /// <summary>Shows the ribbon's state: who is logged in and what the deck allows.</summary>
        private void updateRibbon()
        {
            // Events can arrive before Setup keeps the ribbon.
            if (ribbon == null)
            {
                return;
            }
            // This runs from PowerPoint's selection and presentation events. A failing COM read is
            // logged here instead of being passed back into PowerPoint.
            try
            {
                bool loggedIn = userName != null;
                // "== true" turns a missing presentation into false.
                bool canModify = Presentation?.CanModify == true;
                bool hasActivity = Presentation?.SelectedSlide?.ActivityUrl != null;
                ribbon.SetAttribute("#login.visible", !loggedIn);
                ribbon.SetAttribute("#logout.visible", loggedIn);
                ribbon.SetAttribute("#user-profile.label", loggedIn ? userName : "Profile");
                ribbon.SetAttribute("#user-profile.enabled", loggedIn);
                ribbon.SetAttribute("#insert-activities.enabled", canModify);
                ribbon.SetAttribute("#create-activity.enabled", canModify);
                ribbon.SetAttribute("#join-instructions.enabled", canModify);
                ribbon.SetAttribute("#edit-activity.enabled", hasActivity);
                ribbon.SetAttribute("#sync-activity.enabled", hasActivity);
                ribbon.SetAttribute("#clear-responses.enabled", hasActivity);
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_update", e.Message);
            }
        }

        private string selectedActivityQuery()
        {
            Uri url = Presentation.SelectedSlide?.ActivityUrl;
            // The activity URL is escaped whole, so its own "?", "&" and "/" stay inside the
            // parameter: "a/b?c=1" becomes "a%2Fb%3Fc%3D1". With no activity the route opens
            // without a query.
            return url == null ? "" : "?activity_url=" + Uri.EscapeDataString(url.ToString());
        }

        private void onLogin() => browserManager.Login(userName);

        private void onLogout() => browserManager.Logout();

        private void onInsertActivities() => browserManager.OpenWebApp(AppRoute.Activities, "Activities", windowRect, false);

        private void onCreateActivity() => browserManager.OpenWebApp(AppRoute.NewActivity, "Create", windowRect, false);

        private void onEditActivity() => browserManager.OpenWebApp(AppRoute.EditActivity, selectedActivityQuery(), "Edit", windowRect, false);

        private void onSyncActivity() => browserManager.OpenWebApp(AppRoute.SyncActivity, selectedActivityQuery(), "Sync", windowRect, false);

        private void onClearResponses() => browserManager.OpenWebApp(AppRoute.ClearCurrentActivityResponses, selectedActivityQuery(), "Clear responses", windowRect, false);

        private void onJoinInstructions() => browserManager.OpenWebApp(AppRoute.InsertJoinInstructions, "Join instructions", windowRect, false);

        private void onUserProfile() => browserManager.OpenWebApp(AppRoute.UserProfile, "Profile", windowRect, false);

        private void onHelp() => browserManager.OpenWebApp(AppRoute.Help, "Help", windowRect, false);

        private void onContactSupport() => browserManager.OpenContactSupportHelp(Util.DetectedErrorCodes);
    }
}
