using System.ServiceModel;

namespace KactusDiscovery
{
    //Canal WCF del contrato T hacia el servidor de aplicaciones en host:port
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// The contract's leading "I" is dropped to form the endpoint path, so IKNmCarmgWCF is
        /// reached at /KNmCarmgWCF.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            string name = typeof(T).Name.StartsWith("I") ? typeof(T).Name.Substring(1) : typeof(T).Name;
            // Transport security must match the host's binding, or the channel cannot open.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + name));
            Channel = factory.CreateChannel();
        }
    }
}
