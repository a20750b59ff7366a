using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to the application server: servidor is its host name, puerto its
    /// TCP port, and the endpoint is named after the contract without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, typeof(T).Name.Substring(1)));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
