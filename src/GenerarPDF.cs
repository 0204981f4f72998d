/*
 * Downloads a PDF for a dispatch number by POSTing a JSON body to the ENDPOINT_PDF service and
 * streaming the response into directorio as despacho.pdf. ObtenerPDF drives the flow:
 * VerificarJson builds the body from ObjetoJson, using credentials from the USUARIO_PDF and
 * CLAVE_PDF environment variables, and VerificarPath checks the target folder. Errors from either
 * helper, the network or the file writes are caught once in ObtenerPDF and shown in a message box,
 * so callers get false rather than an exception.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Biblioteca
{
    public class GenerarPDF : GenerarPDF.IGetPDF
    {
        public interface IGetPDF
        {
            bool ObtenerPDF(string despacho,string directorio);
        }

        public bool ObtenerPDF(string despacho, string directorio)
        {
            try
            {
                // The fixed URL is used only when ENDPOINT_PDF is unset; an empty value is still
                // taken as the endpoint.
                string endpoint = Environment.GetEnvironmentVariable("ENDPOINT_PDF") ?? "https://api.pdfservice.example/pdfs";
                // OR-ing adds TLS 1.2 to the process-wide protocol set without dropping protocols
                // already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                var request = (HttpWebRequest)WebRequest.Create(endpoint);
                request.Method = "POST";
                request.Accept = "application/json";
                request.ContentType = "application/json";


                var jsonObj = VerificarJson(despacho);
                // The body must be fully written and the writer disposed before GetResponse, which
                // completes the request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonObj);
                }
                // The folder is checked after the body is sent, so a bad path aborts the request
                // written but never read, which would otherwise keep its connection.
                string file = String.Empty;
                if(VerificarPath(directorio))
                {
                    // For example, despacho "123" and directorio C:\pdf give C:\pdf\123.pdf;
                    // FileMode.Create later overwrites any existing file of that name.
                    file = Path.Combine(directorio, (despacho + ".pdf"));
                }
                else { request.Abort(); throw new Exception("La ruta indicada no es válida o no existe"); }

                var httpResponse = (HttpWebResponse)request.GetResponse();

                using (Stream stream = httpResponse.GetResponseStream())
                using (FileStream fileStream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {

                    byte[] buffer = new Byte[100 * 1024];

                    int bytesLeidos = 0;

                    while ((bytesLeidos = stream.Read(buffer, 0, 10400)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesLeidos);
                        fileStream.Flush();
                    }
                    fileStream.Close();
                    stream.Close();
                }

                // This compares the enum name, so only status 200 counts as success; a 201 Created
                // reply returns false even though the file was already written.
                if(httpResponse.StatusCode.ToString() == "OK")
                {
                    return true;
                }
                return false;
            }
            catch(Exception exc)
            {
                MessageBox.Show("ERROR! NO SE PUDO DESCARGAR EL ARCHIVO - " + exc.Message , "Consulta de Operaciones [Descarga PDF]" , MessageBoxButtons.OK , MessageBoxIcon.Exclamation);
                return false;
            }
        }
        
        private string VerificarJson(string despacho)
        {
            try
            {
                var ps = new ObjetoJson(despacho, false, Environment.GetEnvironmentVariable("USUARIO_PDF"), Environment.GetEnvironmentVariable("CLAVE_PDF"));
                return JsonConvert.SerializeObject(ps);
            }
            catch(Exception exc)
            {
                // The exception carries the download prefix, and ObtenerPDF's catch shows it in
                // its message box.
                throw new Exception("ERROR! NO SE PUDO DESCARGAR EL ARCHIVO - " + exc.Message);
            }
        }
        
        /// <summary>
        /// A missing folder gives false; a null or empty ruta also gives false, since
        /// Directory.Exists returns false for those instead of throwing.
        /// </summary>
        private bool VerificarPath(string ruta)
        {
            try
            {
                if(Directory.Exists(ruta))
                {
                    return true;
                }
                else{ return false; }
            }
            catch(Exception exc)
            {
                throw new Exception("ERROR! PATH DENEGADO - " + exc.Message);
            }
        }
    }
}
