using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ServidorIndicadores;
using Util;
using Xunit;

namespace Util.Tests
{
    public class IndicadoresTests
    {
        private static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        [Fact]
        public async Task DolarYEuroDelServidor()
        {
            int puerto = PuertoLibre();
            using (new Servidor(puerto, 950.25m, 1030.5m))
            {
                Utilidades.UrlIndicadores = "http://127.0.0.1:" + puerto + "/economy/indicators.json";
                Assert.Equal(950.25m, await Utilidades.DolarObservado());
                Assert.Equal(1030.5m, await Utilidades.EuroObservado());

                Utilidades.UrlIndicadores = "http://127.0.0.1:" + puerto + "/otra";
                Exception error = await Assert.ThrowsAsync<Exception>(() => Utilidades.DolarObservado());
                Assert.StartsWith("Error al obtener el dólar desde Boostr.cl.", error.Message);
            }
        }

        [Fact]
        public void GetHTMLfromURL_DevuelveLoServido()
        {
            int puerto = PuertoLibre();
            using (new Servidor(puerto, 1m, 2m))
            {
                Assert.Equal("{\"status\":\"success\",\"data\":{\"dolar\":{\"value\":1},\"euro\":{\"value\":2}}}",
                    Utilidades.GetHTMLfromURL("http://127.0.0.1:" + puerto + "/economy/indicators.json"));
            }
        }
    }
}
