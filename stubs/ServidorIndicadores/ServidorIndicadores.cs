// Stand-in for the Boostr indicators API (https://api.boostr.cl/economy/indicators.json), which no machine here reaches.
// It serves on 127.0.0.1 the dollar and euro values given to it, in the JSON that Utilidades.DolarObservado and EuroObservado read.
// Use: mono ServidorIndicadores.exe PUERTO DOLAR EURO
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace ServidorIndicadores
{
    public class Servidor : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string json;

        public Servidor(int puerto, decimal dolar, decimal euro)
        {
            json = String.Format(CultureInfo.InvariantCulture,
                "{{\"status\":\"success\",\"data\":{{\"dolar\":{{\"value\":{0}}},\"euro\":{{\"value\":{1}}}}}}}", dolar, euro);
            listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            listener.Start();
            listener.BeginGetContext(Atender, null);
        }

        private void Atender(IAsyncResult resultado)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = listener.EndGetContext(resultado);
            }
            catch (Exception)
            {
                return; // el servidor se detuvo
            }
            listener.BeginGetContext(Atender, null);

            bool encontrado = contexto.Request.Url.AbsolutePath == "/economy/indicators.json";
            byte[] cuerpo = Encoding.UTF8.GetBytes(encontrado ? json : "No encontrado");
            contexto.Response.StatusCode = encontrado ? 200 : 404;
            contexto.Response.ContentType = encontrado ? "application/json" : "text/plain";
            contexto.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            contexto.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (new Servidor(int.Parse(args[0]), Decimal.Parse(args[1], CultureInfo.InvariantCulture), Decimal.Parse(args[2], CultureInfo.InvariantCulture)))
            {
                Console.WriteLine("Sirviendo http://127.0.0.1:" + args[0] + "/economy/indicators.json hasta que se detenga.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
