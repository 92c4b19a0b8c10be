using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel that every KPeConfi call goes through: net.tcp with no security to
    /// net.tcp://{serverAddress}/{serviceName}, serverAddress the application server's host and port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string serverAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
