using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using CefSharp;
using JalvoRio.WCFContracts;
using CefSharp.Wpf;


namespace JalvoRio.Browsers
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml.
    /// A window that hosts a web browser instance.
    /// </summary>
    public partial class BrowserWindow: Window, IBrowserWindow
    {

        /// <summary>
        /// Backing value for SlideshowHwnd; also read in OnSourceInitialized to set the owner once
        /// the native window exists.
        /// </summary>
        private int slideShowHwnd;

        /// <summary>
        /// The browser manager for this browser. Used to notify the host application 
        /// when key events take place in the browser window in specific cases (ESC).
        /// </summary>
        private BrowserManager browserManager;

        /// <summary>
        /// Whether or not the browser has a key event hook; used to keep track of 
        /// letting go of that hook when necessary.
        /// </summary>
        private bool hookAdded = false;

        /// <summary>
        /// Whether a key down message has been seen, so that the following key up may be handled.
        /// </summary>
        private bool canHandle;

        /// <summary>
        /// Created on first use through the javascriptManager property, so SlideHidden can be set
        /// before any browser is loaded.
        /// </summary>
        private JavascriptManager _javascriptManager;

        /// <summary>
        /// The embed ID for the currently loaded poll within this awesome browser.
        /// </summary>
        public string EmbedID {get; set;}

        /// <summary>
        /// Whether or not the browser window has navigated somewhere other than the initial page.
        /// </summary>
        public bool Navigated { get; set; } = false;

        /// <summary>
        /// Lazily created render process message handler for the browser.
        /// </summary>
        private JavascriptManager javascriptManager
        {
            get
            {
                if (_javascriptManager == null)
                {
                    _javascriptManager = new JavascriptManager();
                }
                return _javascriptManager;
            }
        }

        /// <summary>
        /// Windows style constant for a pop-up window.
        /// </summary>
        public const long WS_POPUP = 0x80000000;
        /// <summary>
        /// Windows style constant for a child window.
        /// </summary>
        public const long WS_CHILD = 0x40000000;
        /// <summary>
        /// An extension of MS Window's constants for Windows styles, specifically to assist with the GetWindowLongPtr function.
        /// </summary>
        public const int GWL_STYLE = (-16);

        /// <summary>
        /// Windows constant for a message-only window parent.
        /// </summary>
        public const int HWND_MESSAGE = -3;
        /// <summary>
        /// The horizontal position used to place the window offscreen.
        /// </summary>
        public const int OFFSCREEN = -32000;

        /// <summary>
        /// An extension of MS Window's constant for WM_KeyDown to assist in passing through keystrokes to the underlying WebView
        /// </summary>
        public const int WM_KEYDOWN = 0x0100;
        /// <summary>
        /// An extension of MS Window's constant for WM_Key_Up to assist in passing through keystrokes to the underlying WebView
        /// </summary>
        public const int WM_KEYUP = 0x0101;

        /// <summary>
        /// Windows constant for WM_KILLFOCUS.
        /// </summary>
        public const int WM_KILLFOCUS = 0x0008;
        /// <summary>
        /// Windows constant for WM_SETFOCUS.
        /// </summary>
        public const int WM_SETFOCUS = 0x0007;

        /// <summary>
        /// An extension of MS Window's constant for SWP_SHOWWINDOW.
        /// </summary>
        public const int SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// An extension of MS Windows's constant for SWP_NOACTIVATE.
        /// </summary>
        public const int SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Windows constant for SWP_NOSIZE.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        /// <summary>
        /// Windows constant for SWP_NOMOVE.
        /// </summary>
        public const int SWP_NOMOVE = 0x0002;

        /// <summary>
        /// The window source of the web control, used to hook its key messages.
        /// </summary>
        private HwndSource hwndSource;

        /// <summary>
        /// The browser's rectangular area and global measurement. Sets where the browser is within the presentation.
        /// </summary>
        private RECT location;
        /// <summary>
        /// Plain get and set: changing this does not move the window until PositionAndShow or
        /// Shrink is called.
        /// </summary>
        public RECT Location {
            get {
                return location;
            }
            set {
                location = value;
            }
        }

        /// <summary>
        /// The Window handle of the Slideshow; setting it makes the slideshow the owner of this window.
        /// </summary>
        public int SlideshowHwnd
        {
            get
            {
                return slideShowHwnd;
            }
            set
            {
                // The value is kept so OnSourceInitialized can apply the same owner if the handle
                // is created later.
                slideShowHwnd = value;
                WindowInteropHelper helper = new WindowInteropHelper(this);
                // An owner keeps this window above the slideshow and ties its lifetime to the
                // owner window.
                helper.Owner = new IntPtr(value);
            }
        }
        /// <summary>
        /// Retrieves the web control that is being used for the browser instance.
        /// </summary>
        public BrowserStack WebControl { get { return webControl; } }

        /// <summary>
        /// The browser manager notified of key events in the browser.
        /// </summary>
        public BrowserManager BrowserManager
        {
            get
            {
                return browserManager;
            }
            set
            {
                browserManager = value;
            }
        }

        /// <summary>
        /// Show runs in the constructor, so the native handle exists and the window is visible
        /// before SetupPoll is ever called.
        /// </summary>
        public BrowserWindow(){
            InitializeComponent();
            Trace.TraceInformation("Showing window");

            Show();
        }


        #region Browser Stack Passthrough.

        private IWpfWebBrowser currentWebBrowser
        {
            get
            {
                // Null when the control or its model is missing; callers such as Navigate
                // dereference it without a check.
                return model?.Current;
            }
        }

        /// <summary>
        /// Convenience wrapper around the BrowserStack's datacontext.
        /// </summary>
        private BrowserStackModel model
        {
            get
            {
                // The cast holds because BrowserStack always sets a BrowserStackModel as its
                // DataContext in its constructor.
                return (BrowserStackModel)WebControl?.DataContext;
            }
        }

        #endregion

        public void Navigate(string url)
        {
            // Building a Uri first makes a malformed address throw UriFormatException here rather
            // than reach the browser.
            currentWebBrowser.Load(new Uri(url).ToString());
        }

        public void ExecuteJavaScript(string rawJavaScript)
        {
            try
            {
                // The script runs asynchronously, so only failures raised while dispatching it are
                // caught here, not script errors.
                currentWebBrowser.ExecuteScriptAsync(rawJavaScript);
            }
            catch (Exception e)
            {
                Trace.TraceError("Error while evaluating Javascript: {0}", e.Message);
            }
        }

        /// <summary>
        /// The native handle of this window, created if needed.
        /// </summary>
        private IntPtr handle { 
            get {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                // EnsureHandle creates the native window if needed, so this is valid before the
                // window is first shown.
                return helper.EnsureHandle();
            }
        }

        public void Destroy() {
            Trace.TraceInformation("Destroy, bounds Left: {0} Top {1} Width {2} Height {3}", 
                         Left, Top, Width, Height);
            // Hiding first keeps the presenter from seeing the browser being torn down.
            Hide();

            try
            {
                if (webControl != null)
                {
                    // The key hooks go while the window's source can still be found.
                    HookKeyboardEvents(false);
                    // CleanUpAll is called before Close so the browser views are released while
                    // the window still exists.
                    model.CleanUpAll();

                    webControl.InvalidateVisual();
                    webControl.UpdateLayout();
                }                
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException here is logged and skipped so that Close still
                // runs.
                Trace.TraceWarning("Called Stop on an invalid view");
            }

            Close();
        }


        protected override void OnClosed(EventArgs e)
        {
            try
            {
                base.OnClosed(e);

                // Removing the hooks after base.OnClosed leaves no ThreadFilterMessage handler
                // pointing at a closed window.
                HookKeyboardEvents(false);
            } 
            catch (InvalidOperationException ex)
            {
                // We should generally never have an invalid operation seen to occur, but this was seen once by a client.
                Trace.TraceError("Error while trying to close browser window: " + ex.ToString());
            }
              

            // Cleared last so that any later filter or setup call sees a null control and returns
            // early.
            webControl = null;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowInteropHelper helper = new WindowInteropHelper(this);
            // The popup style has to be added before the owner is set, because the handle is only
            // now available.
            addPopUpStyle();
            // Reapplies the owner in case SlideshowHwnd was set before the native window existed;
            // zero means no owner.
            helper.Owner = new IntPtr(slideShowHwnd);

            Trace.TraceInformation("Set as WS_POPUP and as a child of slideShowHWND");
        }

        /// <summary>
        /// Adds a style of pop up to the window.
        /// </summary>
        private void addPopUpStyle() {
            long windowStyle = DLLImports.GetWindowLongPtr(handle, GWL_STYLE);
            // The bits are ORed in so the styles already on the window are kept.
            windowStyle |= WS_POPUP;
            DLLImports.SetWindowLongPtr(handle, GWL_STYLE, windowStyle);
        }

        /// <summary>
        /// Handle the window message event before trying to find another way to handle it
        /// </summary>
        /// <param name="msg"> the message... </param>
        /// <param name="handled"> boolean to track whether we've handled... </param>
        private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            // Keys are left alone while the page loads or is hidden, so the slideshow keeps its
            // normal key handling.
            if (!webBrowserInitialized())
            {
                return;
            }

            // don't handle keyboard input when the chromebrowser isn't the active window handle
            if (msg.hwnd != hwndSource.Handle)
            {
                // Only messages sent to the web control's own window are translated; all other
                // windows on the thread pass through.
                return;
            }

            // This method also processes key down events.
            HandleBrowserMessages(msg.hwnd, msg.message, msg.wParam, msg.lParam, ref handled);
        }

        /// <summary>
        /// Checks that the web control and its current browser exist, have finished loading and are visible.
        /// </summary>
        /// <returns> Whether or not the browser is ready to handle key messages. </returns>
        private bool webBrowserInitialized()
        {
            return webControl != null && currentWebBrowser != null && !currentWebBrowser.IsLoading && currentWebBrowser.IsVisible;
        }

        /// <summary>
        /// Handles key messages for undoing iframe swallow. Called within the Filtering Thread Messages function
        /// and as a window hook of the web control.
        /// When Iframe swallow is undone, browser needs to reclaim events before the LibRendering Slideshow thread. 
        /// A key up following a key down is translated into advance, back or escape and forwarded to the browser manager.
        /// </summary>
        /// <param name="hwnd"> The handle of the window receiving the message. </param>
        /// <param name="msg"> The window message identifier. </param>
        /// <param name="wParam"> The virtual key code of the key. </param>
        /// <param name="lParam"> Additional message information. </param>
        /// <param name="handled"> Boolean pass-through value to see if the keys have been handled yet. </param>
        /// <returns></returns>
        private IntPtr HandleBrowserMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Recording the key down ensures that a key up with no matching down, such as one from
            // a key held during a slide change, is ignored.
            if (msg == WM_KEYDOWN)
            {
                canHandle = true;
            }

            // WM_KEYUP used instead of KEYDOWN to remedy #1583 "Skipping over slides" 
            // which resulted in double advancing when arrow key held down
            if (msg == WM_KEYUP && canHandle)
            {
                // Any time the iframe swallowing behavior was undone that event 
                // corresponding to the key up event needs to be reclaimed and 
                // sent to the slideshow process.
                Key key = Key.None;

                // Virtual key codes: space, page down, right and down advance; page up, left and
                // up go back; 27 is escape.
                switch (wParam.ToInt32())
                {
                    case 32: // Space is used to advance the slide when an option is selected.
                    case 34: // Fall through to advance.
                    case 39:
                    case 40:
                        key = Key.Right;
                        break;
                    case 33: // Fall through to reverse back.
                    case 37:
                    case 38:
                        key = Key.Left;
                        break;
                    case 27:
                        key = Key.Escape;
                        break;
                }

                Trace.TraceInformation("Key Press: {0}", key);
                switch (key)
                {
                    case Key.Left:
                    case Key.Right:
                    case Key.Escape:
                        // The WPF Key enum value, not the virtual key code, is what the browser
                        // manager receives.
                        browserManager.HandleBrowserEvent((int)key);
                        handled = true;
                        // Reset only after a key was forwarded, so unmapped keys leave canHandle
                        // set until the next mapped key up.
                        canHandle = false;
                        break;
                }
            }

            // Zero is returned in every case; whether the message was consumed is reported only
            // through handled.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Hooks the second-chance keyboard event handler for window messages. This is needed
        /// in cases where key events occur in iframes, which is why the general keydown and keyup events
        /// in an HTML page are not going to be fired.
        /// </summary>
        /// <param name="hook"> Boolean to represent whether or not we're trying to hook something. </param>
        private void HookKeyboardEvents(bool hook) {
            // The source is looked up again on each call, so after closing it may be null and the
            // hooks are then not removed; Destroy removes them before it closes.
            hwndSource = (HwndSource)PresentationSource.FromVisual(webControl);

            if (hwndSource != null && hwndSource.Handle != System.IntPtr.Zero)
            {
                if (hook && !hookAdded)
                {
                    // The thread filter and the window hook both call HandleBrowserMessages; after
                    // one forwards a key, canHandle is false, so the other does nothing.
                    ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
                    hwndSource.AddHook(HandleBrowserMessages);
                    // hookAdded keeps repeated show calls from subscribing twice and keys from
                    // being forwarded more than once.
                    hookAdded = true;
                }
                else if (!hook && hookAdded)
                {
                    ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
                    hwndSource.RemoveHook(HandleBrowserMessages);
                    hookAdded = false;
                }
            }
        }

        /// <summary>
        /// Loads a poll into the browser and renders it offscreen until it is shown.
        /// </summary>
        /// <param name="url"> URL of the poll content. </param>
        /// <param name="coords"> Coordinates where the window should be placed when shown. </param>
        /// <param name="embedId"> The embed ID of the poll. </param>
        /// <param name="show"> Not used. </param>
        /// <param name="handler"> The request handler to use for the browser. </param>
        public void SetupPoll(string url, RECT coords, string embedId, bool show, IRequestHandler handler)
        {
            // Invoke runs the work on the UI thread and blocks the caller until it is done.
            Dispatcher.Invoke((Action)(() => {
                // If any argument is missing, nothing is loaded and the earlier location and embed
                // ID are kept.
                if (String.IsNullOrEmpty(url) || String.IsNullOrEmpty(embedId) || handler == null)
                {
                    return;
                }

                location = coords;
                EmbedID = embedId;

                updateWebBrowserUrl(url, handler);

                startRenderOffscreen();
                Trace.TraceInformation(String.Format("Creating activity {0} (w:{1}, h:{2}, offscreen)", url, Width, Height));
            }));
        }

        private void updateWebBrowserUrl(string url, IRequestHandler handler)
        {
            if (model == null)
            {
                return;
            }

            model.Handler = handler;

            // Load browser view, create if needed.
            ChromiumWebBrowser webBrowser = (ChromiumWebBrowser)currentWebBrowser;
            if (webBrowser == null)
            {
                // The first load adds a tab and selects it, so currentWebBrowser is set before the
                // handlers are attached.
                model.AtIndex(model.AddTab(url));

                webBrowser = (ChromiumWebBrowser)currentWebBrowser;
            }
            else
            {
                webBrowser.Address = url;
            }

            // Read again because the branch above may have made a new view.
            webBrowser = (ChromiumWebBrowser)currentWebBrowser;
            if (webBrowser != null)
            {
                webBrowser.RequestHandler = handler;

                // An empty menu handler removes the page's right-click menu during the show.
                webBrowser.MenuHandler = new EmptyMenuHandler();
                webBrowser.RenderProcessMessageHandler = javascriptManager;
            }

        }

        private void startRenderOffscreen()
        {
            if (webControl == null)
            {
                return;
            }

            WindowInteropHelper helper = new WindowInteropHelper(this);

            // OFFSCREEN is used as the x position so the page loads and lays out at full size
            // without being seen.
            DLLImports.SetWindowPos(helper.EnsureHandle(), IntPtr.Zero, OFFSCREEN, (int)location.Y, (int)location.Width, (int)location.Height, SWP_SHOWWINDOW | SWP_NOACTIVATE);

            // The control takes the window's WPF size, which may not yet match the native size set
            // just above.
            webControl.Width = Width;
            webControl.Height = Height;
        }

        /// <summary>
        /// Call whenever the offscreen activity should be positioned and placed over the slideshow.
        /// </summary>
        public void PositionAndShow()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DLLImports.SetWindowPos(handle, IntPtr.Zero, (int)Location.X, (int)Location.Y,
                    (int)Location.Width, (int)Location.Height, 
                    SWP_SHOWWINDOW);
                // Keys are hooked only while the poll is visible; SpecialHide removes the hooks
                // again.
                HookKeyboardEvents(true);
                // Focus goes back to the slideshow so it keeps receiving input after the poll
                // window is shown.
                DLLImports.SetFocus(new IntPtr(SlideshowHwnd));
                // Lets the page script know the poll is on screen again.
                javascriptManager.SlideHidden = false;
            }));
        }

        public void SpecialHide()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                // The window is resized to zero, not hidden, so the browser keeps its page and
                // state.
                Shrink();
                HookKeyboardEvents(false);
                DLLImports.SetFocus(new IntPtr(slideShowHwnd));
                javascriptManager.SlideHidden = true;
            }));
        }

        /// <summary>
        /// Moves the browser embed to its location with a size of zero.
        /// </summary>
        private void Shrink()
        {
            // Zero width and height with SWP_SHOWWINDOW keep the window shown but with no visible
            // area.
            DLLImports.SetWindowPos(handle, IntPtr.Zero, (int)location.X, (int)location.Y,
                0, 0,
                SWP_SHOWWINDOW);
        }

        #region Debug Context Menus.
        private ChromiumWebBrowser firstView()
        {
            try
            {
                // Any failure, including a missing model, is logged here and turned into null for
                // the click handlers.
                return (ChromiumWebBrowser)model.AtIndex(0);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error when attempting to retrieve first view from webcontrol:\r\n {0}", ex.ToString());
            }
            return null;
        }

        private void Inspect_Click(object sender, RoutedEventArgs e)
        {
            var browser = firstView();
            if (browser == null)
            {
                return;
            }
            browser.ShowDevTools();
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            var browser = firstView();
            if (browser == null)
            {
                return;
            }
            browser.Reload();
        }
        #endregion

    }
}
