using System.ServiceModel;

namespace JalvoRio.WCFContracts
{
    /// <summary>
    /// The plugin's side of the browser link: what the browser asks of PowerPoint.
    /// </summary>
    [ServiceContract]
    public interface IPluginServer
    {
    }

    /// <summary>
    /// The browser's side of the link: the windows that the plugin asks the browser to show.
    /// </summary>
    [ServiceContract]
    public interface IBrowserContainerProxy
    {
    }

    /// <summary>
    /// The browser's container, which the plugin pings to know it is alive.
    /// </summary>
    [ServiceContract]
    public interface IBrowserContainer
    {
        [OperationContract]
        void Ping();
    }
}
