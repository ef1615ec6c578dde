using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAddIn.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

namespace JalvoRio.PowerPointAddIn
{
    /// <summary>
    /// The add-in that PowerPoint loads: it starts the plugin through Adapter, hands it
    /// PowerPoint's events, and gives PowerPoint the ribbon.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        private Application application;
        private AutoUpdateManager autoUpdateManager;

        public event EventHandler<PresentingEventArgs> PresentingChanged;

        public ThisAddIn()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        public override object RequestService(Guid serviceGuid)
        {
            return serviceGuid == typeof(IRibbonExtensibility).GUID ? BririRiaRibbon.Instance : base.RequestService(serviceGuid);
        }

        /// <summary>
        /// Hands a PowerPoint object to the plugin's domain as an IUnknown pointer, released once
        /// the call returns. The calls on Remote stay virtual: Mono reaches the other domain only
        /// through a virtual call, which "?." and method groups do not make.
        /// </summary>
        private static void pass(object comObject, Action<IntPtr> call)
        {
            IntPtr pointer = Marshal.GetIUnknownForObject(comObject);
            try
            {
                call(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            application = (Application)HostApplication;
            var remote = Adapter.Instance.Remote;
            if (remote == null)
            {
                ErrorHandler.Instance.LogError("win_adaptee_missing", "The plugin was not loaded");
                return;
            }
            Settings settings = Settings.Default;
            remote.SetProxy(settings.proxy_host, settings.proxy_port, settings.proxy_username, settings.proxy_password);
            pass(application, p => remote.Startup(p));

            application.PresentationOpen += pres => pass(pres, p => remote.Open(p));
            application.AfterPresentationOpen += pres => pass(pres, p => remote.AfterPresentationOpen(p));
            application.NewPresentation += pres => pass(pres, p => remote.NewPresentation(p));
            application.AfterNewPresentation += pres => pass(pres, p => remote.AfterNewPresentation(p));
            application.PresentationClose += pres => pass(pres, p => remote.PresentationClose(p));
            application.PresentationCloseFinal += pres => pass(pres, p => remote.PresentationCloseFinal(p));
            application.PresentationSave += pres => pass(pres, p => remote.Save(p));
            application.SlideShowBegin += wn =>
            {
                pass(wn, p => remote.Begin(p));
                PresentingChanged?.Invoke(this, new PresentingEventArgs(true));
            };
            application.SlideShowNextSlide += wn => pass(wn, p => remote.Next(p));
            application.SlideShowEnd += pres =>
            {
                pass(pres, p => remote.End(p));
                PresentingChanged?.Invoke(this, new PresentingEventArgs(false));
            };
            application.SlideSelectionChanged += range => pass(range, p => remote.SlideSelectionChanged(p));
            application.PresentationNewSlide += slide => pass(slide, p => remote.PresentationNewSlide(p));
            application.WindowSelectionChange += selection => pass(selection, p => remote.WindowSelectionChange(p));

            // The ribbon goes over as a remote object, so what the plugin binds on it (labels,
            // pictures, actions on the Adaptee) is marshalled into this domain; by its IUnknown
            // Mono would hand over the object itself. The sponsor keeps its lease alive.
            remote.Adaptee.Setup(null, BririRiaRibbon.Instance);
            ((ILease)RemotingServices.GetLifetimeService(BririRiaRibbon.Instance)).Register(new ResourceSponsor());

            autoUpdateManager = new AutoUpdateManager();
            PresentingChanged += autoUpdateManager.Presenting;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Trace.TraceInformation("Add-in shutting down");
            autoUpdateManager?.Dispose();
            try
            {
                if (Adapter.Instance.Remote != null)
                {
                    Adapter.Instance.Remote.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.Instance.LogError(ex);
            }
            // Mono hands objects between domains by their IUnknown as themselves, so PowerPoint's
            // objects may be the plugin domain's own; there the domain ends with the process.
            if (Type.GetType("Mono.Runtime") == null)
            {
                Adapter.Instance.UnLoad();
            }
        }
    }
}
