// Stand-in for the PDF service that GenerarPDF posts to, which can't be reached from here:
// answers a dispatch request with a one-page PDF built from it.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ServicioPDF
{
    public static class Servidor
    {
        static void Main(string[] args)
        {
            Iniciar(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            Console.WriteLine("Servicio PDF escuchando");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering requests on the given prefix in a background thread.
        /// </summary>
        public static void Iniciar(string prefijo)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefijo);
            listener.Start();
            new Thread(() => { while (true) Atender(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private static void Atender(HttpListenerContext contexto)
        {
            var respuesta = contexto.Response;
            byte[] cuerpo = new byte[0];
            if (contexto.Request.HttpMethod != "POST") { respuesta.StatusCode = 405; }
            else
            {
                var json = JObject.Parse(new StreamReader(contexto.Request.InputStream).ReadToEnd());
                string nro = (string)json["NroDespacho"];
                var login = json["Login"] as JObject;
                if (string.IsNullOrEmpty(nro)) { respuesta.StatusCode = 400; }
                else if (login == null || string.IsNullOrEmpty((string)login["Username"]) || (string)login["Username"] != Environment.GetEnvironmentVariable("USUARIO_PDF") || (string)login["Password"] != Environment.GetEnvironmentVariable("CLAVE_PDF")) { respuesta.StatusCode = 401; }
                else
                {
                    respuesta.ContentType = "application/pdf";
                    cuerpo = Pdf(nro);
                }
            }
            respuesta.ContentLength64 = cuerpo.Length;
            respuesta.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            respuesta.Close();
        }

        /// <summary>
        /// A one-page PDF whose page reads "Despacho &lt;nro&gt;".
        /// </summary>
        private static byte[] Pdf(string nro)
        {
            string texto = "BT /F1 24 Tf 30 45 Td (Despacho " + nro.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET";
            string[] objetos =
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 400 120]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>",
                "<</Length " + texto.Length + ">>\nstream\n" + texto + "\nendstream",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objetos.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append(i + 1 + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            int inicioXref = pdf.Length;
            pdf.Append(xref).Append("trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n" + inicioXref + "\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
