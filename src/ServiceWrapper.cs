using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel that every KPeConfi call goes through: net.tcp with no security to
    /// net.tcp://{valueA}/{valueB}, valueA the application server's host and port and valueB the
    /// service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
