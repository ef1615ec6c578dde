/*
 * Loads a plug-in module from a directory through MEF and forwards PowerPoint add-in calls to it.
 * LoadAssembly must run first, because it builds the catalog and container that RecomposeAdaptee
 * later rescans. Until an IAdaptee is imported, every forwarding member does nothing or returns
 * null. Host objects arrive as raw COM interface pointers and are turned back into managed objects
 * before they are passed on.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Tools.Ribbon;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace JalvoRio.Interface
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets the shim be called through a remoting proxy from
    /// another application domain instead of being copied.
    /// </summary>
    public class AdapterShim : MarshalByRefObject
    {
        private CompositionContainer container;
        private DirectoryCatalog directoryCatalog;

		private IAdaptee adaptee;
        /// <summary>
        /// AllowRecomposition lets MEF replace this import when the catalog's contents change after
        /// composition.
        /// </summary>
        [Import(AllowRecomposition = true)]
        public IAdaptee Adaptee { get { return adaptee; } set { adaptee = value; } }
        public bool hasAdaptee { get { return Adaptee != null; } }

        public void LoadAssembly(String path)
        {
            try
            {
                var c = new AggregateCatalog();
                directoryCatalog = new DirectoryCatalog(path);
                c.Catalogs.Add(directoryCatalog);
                container = new CompositionContainer(c);
                // SatisfyImportsOnce fills the Adaptee import from the directory's exports; any
                // exception is only written to the trace, leaving Adaptee as it was.
                container.SatisfyImportsOnce(this);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        public void RecomposeAdaptee()
        {
            // Clearing first means any failure below leaves no module attached, including a call
            // made before LoadAssembly has set the catalog and container.
            Adaptee = null;
            try
            {
                // Refresh rescans the directory so that added or changed assemblies become parts.
                directoryCatalog.Refresh();
                container.ComposeParts(directoryCatalog.Parts);
                // Only the first IAdaptee export is kept; with none, Adaptee stays null.
                Adaptee = container.GetExports<IAdaptee>().ToList().Count > 0 ? container.GetExports<IAdaptee>().ToList()[0].Value : null;
            }
            catch (Exception ex)
            {
                Adaptee = null;
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Converts each pointer to its managed object, renews its remoting lease and passes the
        /// collected arrays to the module; the addin pointer is not converted and the module
        /// receives null for it.
        /// </summary>
        public void Setup(IntPtr addin, IntPtr factory, IntPtr[] tabs, IntPtr[] groups, IntPtr[] items)
        {
            if (Adaptee == null) return;
            object factoryObject = Marshal.GetObjectForIUnknown(factory);
            Type fType = factoryObject.GetType();
            var Tabs = new List<RibbonTab>();
            foreach (IntPtr tabPtr in tabs)
            {
                object tabObject = Marshal.GetObjectForIUnknown(tabPtr);
                // Each tab, group and item must be a MarshalByRefObject and of the matching ribbon
                // type, or the casts throw out of Setup.
                System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)System.Runtime.Remoting.RemotingServices.GetLifetimeService((MarshalByRefObject)tabObject);
                // 365 * 5 gives a lease of 1825 days, so the remote object's lease does not lapse
                // while the module holds it.
                lease.Renew(TimeSpan.FromDays(365 * 5));
                Type tabType = tabObject.GetType();
                Tabs.Add((RibbonTab)tabObject);
            }
            var Groups = new List<RibbonGroup>();
            foreach (IntPtr groupPtr in groups)
            {
                object groupObject = Marshal.GetObjectForIUnknown(groupPtr);
                System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)System.Runtime.Remoting.RemotingServices.GetLifetimeService((MarshalByRefObject)groupObject);
                lease.Renew(TimeSpan.FromDays(365 * 5));
                Type groupType = groupObject.GetType();
                Groups.Add((RibbonGroup)groupObject);
            }
            var Items = new List<RibbonControl>();
            foreach (IntPtr itemPtr in items)
            {
                object itemObject = Marshal.GetObjectForIUnknown(itemPtr);
                System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)System.Runtime.Remoting.RemotingServices.GetLifetimeService((MarshalByRefObject)itemObject);
                lease.Renew(TimeSpan.FromDays(365 * 5));
                Type itemType = itemObject.GetType();
                Items.Add((RibbonControl)itemObject);
            }
            Adaptee.Setup(null, (RibbonFactory)factoryObject, Tabs.ToArray(), Groups.ToArray(), Items.ToArray());
        }

        public void SetProxy(string host, int port, string username, string password)
        {
            if (Adaptee == null) return;
            Adaptee.SetProxy(host, port, username, password);
        }

        public void Startup(IntPtr app)
        {
            if (Adaptee == null) return;
            // The IUnknown pointer is wrapped as a managed object and cast to the PowerPoint
            // interop type; the presentation and slide-show calls below follow the same pattern.
            Adaptee.Startup((Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetObjectForIUnknown(app));
        }

        public void Shutdown()
        {
            if (Adaptee == null) return;
            Adaptee.Shutdown();
        }

        public void Open(IntPtr Pres)
        {
            if (Adaptee == null) return;
            Adaptee.Open((Microsoft.Office.Interop.PowerPoint.Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void Save(IntPtr Pres)
        {
            if (Adaptee == null) return;
            Adaptee.Save((Microsoft.Office.Interop.PowerPoint.Presentation)Marshal.GetObjectForIUnknown(Pres));
        }

        public void Begin(IntPtr wn)
        {
            if (Adaptee == null) return;
            Adaptee.Begin((Microsoft.Office.Interop.PowerPoint.SlideShowWindow)Marshal.GetObjectForIUnknown(wn));
        }

        public void Next(IntPtr wn)
        {
            if (Adaptee == null) return;
            Adaptee.Next((Microsoft.Office.Interop.PowerPoint.SlideShowWindow)Marshal.GetObjectForIUnknown(wn));
        }

        public void End(IntPtr Pres, bool specialEOS)
        {
            if (Adaptee == null) return;
            Adaptee.End((Microsoft.Office.Interop.PowerPoint.Presentation)Marshal.GetObjectForIUnknown(Pres), specialEOS);
        }

        public void SlideSelectionChanged(IntPtr SlideRange)
        {
            if (Adaptee == null) return;
            Adaptee.SlideSelectionChanged((Microsoft.Office.Interop.PowerPoint.SlideRange)Marshal.GetObjectForIUnknown(SlideRange));
        }

        /// <summary>
        /// Returns null while no module is loaded.
        /// </summary>
        public IRibbon AdapteeRibbon
        {
            get
            {
                if (Adaptee == null) return null;
                return Adaptee.AdapteeRibbon;
            }
        }

        /// <summary>
        /// Handlers are attached to the current module only, and dropped while none is loaded.
        /// After RecomposeAdaptee swaps the module, earlier subscriptions stay on the old one.
        /// </summary>
        public event LoginEventHandler LoginStateChanged
        {
            add { if (Adaptee != null) Adaptee.LoginStateChanged += value; }
            remove { if (Adaptee != null) Adaptee.LoginStateChanged -= value; }
        }

        public void FireLoginStateChanged(object sender)
        {
            if (Adaptee == null) return;
            Adaptee.FireLoginStateChanged(sender);
        }

        /// <summary>
        /// Returning null gives the shim an unlimited remoting lease, so its proxy does not expire.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
