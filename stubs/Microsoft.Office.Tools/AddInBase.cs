// Stand-in: the VSTO runtime's AddInBase, the base class of an Office add-in. The host hands
// it the application object, raises Startup and Shutdown, and asks it for its services (the
// ribbon) through RequestService.
using System;

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>The host application's object model (PowerPoint's Application).</summary>
        public object HostApplication { get; private set; }

        public void Start(object application)
        {
            this.HostApplication = application;
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            this.Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The host asks for an extensibility interface (the ribbon) by its GUID.</summary>
        public virtual object RequestService(Guid serviceGuid)
        {
            return null;
        }
    }
}
