/*
 * Tests run GenerarPDF against the in-process PDF server. A static constructor starts that server
 * once on a free loopback port and sets the endpoint and credentials as environment variables.
 * Each test instance gets its own new temporary folder, and every call goes through Obtener so
 * that a message box cannot block the run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace Biblioteca
{
    public class GenerarPDFTests
    {
        static GenerarPDFTests()
        {
            // Port 0 makes the OS pick an unused port. The listener is stopped only to free that
            // port for the server.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port + "/";
            libre.Stop();
            ServicioPDF.Servidor.Iniciar(url);
            Environment.SetEnvironmentVariable("ENDPOINT_PDF", url + "pdfs");
            Environment.SetEnvironmentVariable("USUARIO_PDF", "usuario");
            Environment.SetEnvironmentVariable("CLAVE_PDF", "clave");
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty folder of
        /// its own.
        /// </summary>
        private readonly string carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Calls ObtenerPDF as a caller does, closing any message box it shows.
        /// </summary>
        private static bool Obtener(string despacho, string directorio)
        {
            // A Windows Forms timer ticks only while messages are pumped, for example by a modal
            // dialog. Every 300 ms it closes the first open form, so ObtenerPDF can return.
            using (var timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) => { if (Application.OpenForms.Count > 0) Application.OpenForms[0].Close(); };
                timer.Start();
                GenerarPDF.IGetPDF generador = new GenerarPDF();
                return generador.ObtenerPDF(despacho, directorio);
            }
        }

        [Fact]
        public void DescargaEscribeElPdfYReemplazaElAnterior()
        {
            string archivo = Path.Combine(carpeta, "12345.pdf");
            // The 20000-character file is larger than the PDF. If the old file were not fully
            // replaced, leftover x characters would make the EndsWith check fail.
            File.WriteAllText(archivo, new string('x', 20000));

            Assert.True(Obtener("12345", carpeta));
            string pdf = File.ReadAllText(archivo);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Despacho 12345", pdf);
            Assert.EndsWith("%%EOF\n", pdf);
        }

        [Fact]
        public void CarpetaInexistenteDevuelveFalse()
        {
            string inexistente = Path.Combine(carpeta, "no-existe");
            var reloj = System.Diagnostics.Stopwatch.StartNew();
            // Three failed calls in a row must not create the folder or block the valid call that
            // follows. All four calls must finish within 30 seconds.
            for (int i = 0; i < 3; i++)
            {
                Assert.False(Obtener("12345", inexistente));
            }
            Assert.False(Directory.Exists(inexistente));
            Assert.True(Obtener("12345", carpeta));
            Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void ServicioQueRechazaDevuelveFalse()
        {
            // An empty dispatch number makes the server answer 400, so the call must fail and
            // leave no file behind.
            Assert.False(Obtener("", carpeta));
            Assert.Empty(Directory.GetFiles(carpeta));
        }
    }
}
