using System;
using System.ServiceModel;


namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF net.tcp channel of contract T to the application server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel to net.tcp://{host:port}/{service}.
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="server">The server as host:port.</param>
        /// <param name="serviceName">The service's name.</param>
        public ServiceWrapper(string server, string serviceName)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress(new Uri("net.tcp://" + server + "/" + serviceName));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
