namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the session channel of T to the application server at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            Channel = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + host + ":" + port + "/")).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
