using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF client channel for the contract T on the application server. Binding and
    /// address are made in code, because a COM DLL reads no app.config.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The session channel; it can be cast to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// pStServidor is the application server's host, pStPuerto its port. The service is reached
        /// at net.tcp://HOST:PORT/NAME, NAME being the contract's name less its leading I, over a
        /// sessionful NetTcpBinding without security.
        /// </summary>
        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            string stServicio = typeof(T).Name.Substring(1);

            EndpointAddress Direccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + stServicio);

            ChannelFactory<T> Fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), Direccion);

            Channel = Fabrica.CreateChannel();
        }
    }
}
