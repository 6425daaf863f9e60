// Stand-in for the application server behind IKGnDiusuWCF, which can't be had here: hosts the
// contract on net.tcp://localhost:<port>/KGnDiusuWCF, one service instance per session, over one
// SQLite database in memory that every session shares.
using System;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KGnDiusuBD.ServiceReference;

namespace AppServer
{
    public class ServidorAplicacion
    {
        private readonly ServiceHost host;

        public ServidorAplicacion(int puerto)
        {
            host = new ServiceHost(typeof(ServicioKGnDiusu));
            TiposConocidosBehavior.Aplicar(host.AddServiceEndpoint(typeof(IKGnDiusuWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KGnDiusuWCF").Contract);
            host.Open();
        }

        public void Close()
        {
            host.Close();
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            new ServidorAplicacion(puerto);
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + puerto + "/KGnDiusuWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
