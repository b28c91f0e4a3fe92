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

        /// <param name="valueA">The server as host:port.</param>
        /// <param name="valueB">The service's name.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress(new Uri("net.tcp://" + valueA + "/" + valueB));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
