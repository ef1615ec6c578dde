/*
 * Defines the contracts between a PowerPoint add-in host and adapters loaded at runtime, plus a
 * shim that connects the two. AdapterShim derives from MarshalByRefObject, so it can be called
 * through remoting. It uses MEF to find an IAdaptee export in a folder and forwards each
 * PowerPoint event to it. The host hands over COM objects as raw IUnknown pointers, which the shim
 * turns back into typed interop objects before forwarding. LoadAssembly must run before
 * RecomposeAdaptee, because it creates the catalog and container that RecomposeAdaptee reuses, and
 * every forwarding method does nothing while no adaptee is present. IRibbon exposes ribbon state
 * through keyed attributes and the Office ribbon callback shapes, and stdole.IPictureDisp declares
 * the picture type that GetImage returns.
 */
namespace JalvoRio.Interfaces
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using Microsoft.Office.Interop.PowerPoint;
    using Microsoft.Office.Tools;
    using Microsoft.VisualBasic.Logging;
    using JalvoRio.Interfaces;
    using Application = Microsoft.Office.Interop.PowerPoint.Application;

    /// <summary>
    /// This interface exposes the PowerPoint events and some PowerPoint Application operations to the Adapters
    /// </summary>
    public interface IAdaptee
    {
        /// <summary>
        /// AdapterShim passes null for addin, so an implementation reached through the shim gets
        /// only the ribbon.
        /// </summary>
        void Setup(AddInBase addin, IRibbon ribbon);

        void SetProxy(string host, int port, string username, string password);

        void SetAutofitSettings(bool enabled);

        void Startup(Application app);

        void Shutdown();

        void Open(Presentation Pres);

        void AfterPresentationOpen(Presentation Pres);

        void AfterNewPresentation(Presentation Pres);

        void PresentationClose(Presentation Pres);

        void PresentationCloseFinal(Presentation Pres);

        void NewPresentation(Presentation Pres);

        void Save(Presentation Pres);

        void Begin(SlideShowWindow wn);

        void Next(SlideShowWindow wn);

        void End(Presentation Pres);

        void SlideSelectionChanged(SlideRange slideRange);

        void PresentationNewSlide(Slide slide);

        void WindowSelectionChange(Selection selection);

        /// <summary>
        /// AdapterShim returns an empty string instead of calling this when no adaptee is loaded.
        /// </summary>
        string RibbonXml();
    }
}

#pragma warning disable CS1591
#pragma warning disable CS1573

namespace JalvoRio.Interfaces
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using Microsoft.Office.Interop.PowerPoint;
    using Microsoft.Office.Tools;
    using Microsoft.VisualBasic.Logging;
    using JalvoRio.Interfaces;
    using Application = Microsoft.Office.Interop.PowerPoint.Application;

    /// <summary>
    /// Holds at most one IAdaptee and owns the MEF container and directory catalog it came from.
    /// Each event method takes an IUnknown pointer, converts it with Marshal.GetObjectForIUnknown
    /// and casts it to the interop type the adaptee expects, so a pointer to an object of another
    /// type throws InvalidCastException.
    /// </summary>
    public sealed class AdapterShim : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Set by LoadAssembly and reused by RecomposeAdaptee; if RecomposeAdaptee runs while this
        /// or the catalog is null, the resulting NullReferenceException is caught inside its try,
        /// logged, and Adaptee stays null.
        /// </summary>
        private CompositionContainer container;
        private DirectoryCatalog directoryCatalog;
        /// <summary>
        /// Makes a second Dispose call return at once.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// A plain Import needs exactly one matching export, so if none or several exist,
        /// SatisfyImportsOnce throws, LoadAssembly logs it and Adaptee stays null.
        /// SatisfyImportsOnce does not register the shim for recomposition, so later changes arrive
        /// only through RecomposeAdaptee assigning this directly.
        /// </summary>
        [Import(AllowRecomposition = true)]
        public IAdaptee Adaptee { get; set; }

        public bool hasAdaptee => this.Adaptee != null;

        public AdapterShim()
        {
            // Trace.Listeners is static, so the listener added here receives all Trace output in
            // the AppDomain, not only the shim's.
            Trace.TraceInformation("AdapterShim - ctor: Constructing the AdapterShim");
            try
            {
                // Writes to a file in the temp directory, appending to earlier runs and flushing
                // each message at once; when disk space runs out, messages are dropped instead of
                // throwing.
                var listener = new FileLogTraceListener("BririRiaPresenterAdaptee")
                {
                    DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages,
                    Append = true,
                    Location = LogFileLocation.TempDirectory,
                    BaseFileName = "BririRiaPresenterAdaptee",
                    AutoFlush = true,
                    TraceOutputOptions = TraceOptions.DateTime
                };
                Trace.Listeners.Add(listener);
                Trace.TraceInformation("BririRiaPresenterAdaptee log file trace listener created");
            }
            catch (Exception ex)
            {
                // A failure here only loses the log file; construction still completes.
                Trace.TraceError("Error creating BririRiaPresenterAdaptee log file trace listener");
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Disposes the directory catalog and then the container; the Adaptee reference is left as
        /// it is.
        /// </summary>
        public void Dispose()
        {
            this.dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Resources are released only when disposing is true, and isDisposed is set either way.
        /// </summary>
        private void dispose(bool disposing)
        {
            if (this.isDisposed)
                return;
            if (disposing)
            {
                this.directoryCatalog?.Dispose();
                this.container?.Dispose();
            }
            this.isDisposed = true;
        }

        /// <summary>
        /// For a ReflectionTypeLoadException, whose own message does not name the failing types,
        /// this also logs each loader exception and one level of its inner exception.
        /// </summary>
        private static void PrintException(Exception e)
        {
            Trace.TraceError(e.Message);
            if (!(e is ReflectionTypeLoadException))
                return;
            Trace.TraceError("LoaderExceptions:");
            foreach (Exception loaderException in ((ReflectionTypeLoadException)e).LoaderExceptions)
            {
                Trace.TraceError(loaderException.Message);
                if (loaderException.InnerException != null)
                    Trace.TraceError(loaderException.InnerException.Message);
            }
        }

        /// <summary>
        /// path is a folder: every assembly in it that matches the name filter is scanned, not one
        /// named file.
        /// </summary>
        public void LoadAssembly(string path)
        {
            try
            {
                AggregateCatalog aggregateCatalog = new AggregateCatalog();
                // Only assemblies in the folder whose file names start with JalvoRio are scanned
                // for exports.
                this.directoryCatalog = new DirectoryCatalog(path, "JalvoRio*");
                aggregateCatalog.Catalogs.Add(this.directoryCatalog);
                Trace.TraceInformation("Catalog created");
                this.container = new CompositionContainer(aggregateCatalog);
                // Fills the Import-marked Adaptee property from the container's exports.
                this.container.SatisfyImportsOnce(this);
                // The aggregate is left open: disposing it would dispose the directory catalog,
                // which is kept in a field so RecomposeAdaptee can refresh it later.
            }
            catch (Exception ex)
            {
                PrintException(ex);
            }
        }

        public void SetAutofitSettings(bool enabled)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.SetAutofitSettings(enabled);
        }

        /// <summary>
        /// Rescans the folder set up by LoadAssembly, so adapter assemblies added or removed since
        /// then are taken into account.
        /// </summary>
        public void RecomposeAdaptee()
        {
            // Cleared first, so that during the rescan and after any failure the forwarding
            // methods find no adaptee and return.
            this.Adaptee = null;
            try
            {
                this.directoryCatalog.Refresh();
                this.container.ComposeParts(this.directoryCatalog.Parts);
                // Unlike the Import on the property, FirstOrDefault accepts zero or several
                // exports: with none, the ?. yields null, and with several, only the first is
                // used. Reading Value creates the export's instance.
                this.Adaptee = this.container.GetExports<IAdaptee>().FirstOrDefault()?.Value;
            }
            catch (Exception ex)
            {
                PrintException(ex);
                this.Adaptee = null;
            }
        }

        /// <summary>
        /// The object behind the pointer must be a MarshalByRefObject and must also implement
        /// IRibbon, or one of the casts throws.
        /// </summary>
        public void Setup(IntPtr ribbon)
        {
            if (this.Adaptee == null)
                return;
            ILease lifetimeService = (ILease)RemotingServices.GetLifetimeService((MarshalByRefObject)Marshal.GetObjectForIUnknown(ribbon));
            // Extends the ribbon object's remoting lease by 1825 days, about five years, so the
            // reference kept by the adaptee does not expire under the normal lease.
            lifetimeService.Renew(TimeSpan.FromDays(1825.0));
            this.Adaptee.Setup(null, (IRibbon)Marshal.GetObjectForIUnknown(ribbon));
        }

        public void SetProxy(string host, int port, string username, string password)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.SetProxy(host, port, username, password);
        }

        public void Startup(IntPtr app)
        {
            if (this.Adaptee == null)
                return;
            // The pointer must refer to the PowerPoint Application object.
            this.Adaptee.Startup((Application)Marshal.GetObjectForIUnknown(app));
        }

        public void Shutdown()
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.Shutdown();
        }

        public void Open(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.Open((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void NewPresentation(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.NewPresentation((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void Save(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.Save((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        /// <summary>
        /// Begin and Next take a slide show window pointer, while End takes a presentation pointer.
        /// </summary>
        public void Begin(IntPtr wn)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.Begin((SlideShowWindow)Marshal.GetObjectForIUnknown(wn));
        }

        public void Next(IntPtr wn)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.Next((SlideShowWindow)Marshal.GetObjectForIUnknown(wn));
        }

        public void End(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.End((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void SlideSelectionChanged(IntPtr SlideRange)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.SlideSelectionChanged((SlideRange)Marshal.GetObjectForIUnknown(SlideRange));
        }

        public void PresentationNewSlide(IntPtr slide)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.PresentationNewSlide((Slide)Marshal.GetObjectForIUnknown(slide));
        }

        /// <summary>
        /// Returns an empty string when no adaptee is loaded.
        /// </summary>
        public string RibbonXml()
        {
            return this.Adaptee == null ? "" : this.Adaptee.RibbonXml();
        }

        /// <summary>
        /// A null lease means an infinite lifetime, so remoting never disconnects the shim because
        /// of a timeout.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void AfterPresentationOpen(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.AfterPresentationOpen((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void AfterNewPresentation(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.AfterNewPresentation((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void PresentationClose(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.PresentationClose((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        /// <summary>
        /// PresentationClose and PresentationCloseFinal are forwarded separately, and the adaptee
        /// chooses which one to act on.
        /// </summary>
        public void PresentationCloseFinal(IntPtr Pres)
        {
            if (this.Adaptee == null)
                return;
            this.Adaptee.PresentationCloseFinal((Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void WindowSelectionChange(IntPtr Selection)
        {
            if (this.Adaptee == null)
                return;
            // The pointer must refer to a PowerPoint Selection.
            this.Adaptee.WindowSelectionChange((Selection)Marshal.GetObjectForIUnknown(Selection));
        }
    }
}


namespace JalvoRio.Interfaces
{
    using System;
    using System.Reflection;

    public delegate void LoginEventHandler(object sender, LoginStateEventArgs args);

    /// <summary>
    /// UserName has a public setter, so any holder of the arguments can change it.
    /// </summary>
    public class LoginStateEventArgs : EventArgs
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// Internal, so only this assembly can see or implement it.
    /// </summary>
    internal interface IPlugin
    {
        string Version { get; }
    }
}

namespace JalvoRio.Interfaces
{
    using System;
    using System.Drawing;
    using Microsoft.Office.Core;
    using stdole;

    /// <summary>
    /// Receives only the exception, with no sender argument.
    /// </summary>
    public delegate void RibbonExceptionHandler(Exception args);

    /// <summary>
    /// The interface to expose things from the Ribbon to the adapters.
    /// such as getting / setting enabled on buttons
    /// getting / setting images,
    /// selecting menu items 
    /// selecting tabs within ribbons
    /// See all the different methods below for more understanding. 
    /// </summary>
    public interface IRibbon
    {
        /// <summary>
        /// Raised with the exception itself as its single argument.
        /// </summary>
        event RibbonExceptionHandler RibbonHadException;

        /// <summary>
        /// Attributes are addressed by a string key, and the overloads differ only in value type,
        /// so the static type of val picks which one is called.
        /// </summary>
        void SetAttribute(string key, string val);

        void SetAttribute(string key, bool val);

        /// <summary>
        /// Same as the bool overload, with an extra flag named invalidate.
        /// </summary>
        void SetAttribute(string key, bool val, bool invalidate);

        void SetAttribute(string key, Action predicate);

        void SetAttribute(string key, Bitmap image);

        /// <summary>
        /// The getters mirror the setters, returning the value through an out parameter of the
        /// matching type.
        /// </summary>
        void GetAttribute(string key, out string val);

        void GetAttribute(string key, out bool val);

        void GetAttribute(string key, out Action predicate);

        void GetAttribute(string key, out Bitmap image);

        void Update();

        void ActivateTab(string tabId);

        /// <summary>
        /// These five members take an Office IRibbonControl and have the shapes of the ribbon's
        /// getLabel, getEnabled, getVisible, getImage and onAction callbacks.
        /// </summary>
        string GetLabel(IRibbonControl control);

        bool GetEnabled(IRibbonControl control);

        bool GetVisible(IRibbonControl control);

        /// <summary>
        /// Returns the stdole.IPictureDisp declared in this file.
        /// </summary>
        IPictureDisp GetImage(IRibbonControl control);

        void OnAction(IRibbonControl control);
    }
}

namespace stdole
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Handle (DispId 0), hPal and Type are declared; each is read through IDispatch.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Handle")]
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    public interface IPictureDisp
    {
        #pragma warning disable CS1591
        /// <summary>
        /// DispId 0 makes Handle the default member over IDispatch, which matches the DefaultMember
        /// attribute.
        /// </summary>
        [DispId(0)]
        int Handle {
            // InternalCall marks the getter as supplied by the runtime, so it has no managed body.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Dispatch goes by DispId rather than by declaration order, so ids 1, 3 and 4 can stay
        /// undeclared as long as these ids match the COM interface.
        /// </summary>
        [DispId(2)]
        int hPal {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Declared as a short, so the value read through IDispatch is returned as 16 bits.
        /// </summary>
        [DispId(5)]
        short Type {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        #pragma warning restore CS1591
    }
}

namespace JalvoRio.Interfaces
{
    using System;

    /// <summary>
    /// Common interface for all adapters.
    /// Future loader logic must implement this common interface
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// Load the Adapter
        /// </summary>
        void Load();

        /// <summary>
        /// Unload the adapter
        /// </summary>
        void UnLoad();
    }
}
