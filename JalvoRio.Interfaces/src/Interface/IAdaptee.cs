/*
 * Defines the contract a loaded module implements to receive PowerPoint lifecycle, slide-show and
 * slide-selection calls, ribbon setup and proxy settings, and to report login changes through an
 * event.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using System;

namespace JalvoRio.Interface
{
    public interface IAdaptee
    {
        /// <summary>
        /// The addin argument may be null, as AdapterShim passes null for it.
        /// </summary>
        void Setup(AddInBase addin, RibbonFactory factory, RibbonTab[] tabs, RibbonGroup[] groups, RibbonControl[] items);
        void SetProxy(string host, int port, string username, string password);
        void Startup(Application app);
        void Shutdown();

        void Open(Presentation Pres);
        void Save(Presentation Pres);

        void Begin(SlideShowWindow wn);
        void Next(SlideShowWindow wn);
        void End(Presentation Pres, bool specialEOS);
        void SlideSelectionChanged(SlideRange slideRange);

        IRibbon AdapteeRibbon { get; }
        event LoginEventHandler LoginStateChanged;
        void FireLoginStateChanged(Object sender);
    }

    public delegate void LoginEventHandler(object sender, LoginStateArgs args);
    /// <summary>
    /// Carries a single flag, LoggedIn, to LoginStateChanged handlers.
    /// </summary>
    public class LoginStateArgs : EventArgs
    {
        private Boolean loggedIn;
        public Boolean LoggedIn { get { return loggedIn; } set { loggedIn = value; } }
    }

    interface IPlugin
    {
         string Version { get; }
    }
}
