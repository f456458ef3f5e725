// Replacement for the maker's discovery library, which no registry serves: it gives
// KNmRcNSw.Set_Appserver a real WCF channel to net.tcp://{server}/{service}.
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T over net.tcp, without security, to the service named
    /// service on server, a host:port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string service)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + service)).CreateChannel();
        }

        public T Channel { get; }
    }
}
