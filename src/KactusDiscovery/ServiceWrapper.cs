using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            // Must precede CreateChannel, which opens the factory and builds the runtime from this
            // contract.
            KnownTypesBehavior.ApplyTo(factory.Endpoint.Contract);
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
