// Stand-in for the maker's service-locating library, which can't be had here: ServiceWrapper<T>
// opens a WCF session channel over net.tcp, without security, to valueA + "/" + valueB.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        /// <param name="valueA">the application server's base address, e.g. net.tcp://localhost:8090</param>
        /// <param name="valueB">the service's name, e.g. KGnDiusuWCF</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(valueA + "/" + valueB));
            TiposConocidosBehavior.Aplicar(fabrica.Endpoint.Contract);
            channel = fabrica.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
