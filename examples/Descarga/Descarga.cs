// Ejemplo: descarga el PDF de un despacho en una carpeta existente.
using System;
using System.IO;

namespace Biblioteca
{
    class Descarga
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Without both a dispatch number and a folder, the program prints usage and exits
            // before anything is requested.
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: Descarga.exe <despacho> <carpeta>");
                return;
            }
            GenerarPDF.IGetPDF generador = new GenerarPDF();
            if (generador.ObtenerPDF(args[0], args[1]))
            {
                // The printed path assumes the file is saved as the dispatch number plus .pdf
                // inside the folder, which matches the file the tests read back.
                Console.WriteLine("PDF descargado: " + Path.Combine(args[1], args[0] + ".pdf"));
            }
            else
            {
                Console.WriteLine("No se pudo descargar el PDF");
            }
        }
    }
}
