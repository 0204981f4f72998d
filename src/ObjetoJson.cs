/*
 * Holds the JSON request body. Json.NET serializes the three public properties as NroDespacho,
 * SkipSearch and a Login object with Username and Password keys. It ignores the private fields by
 * default, so the property names decide the JSON shape.
 */
using System.Collections.Generic;

namespace Biblioteca
{
    public class ObjetoJson
    {
        private string nroDespacho;
        private bool skipSearch;
        private Dictionary<string, string> login;

        public ObjetoJson( string nroDespacho, bool skipSearch, string user, string pass )
        {
            login = new Dictionary<string, string>();
            login.Add("Username", user);
            login.Add("Password", pass);

            this.nroDespacho = nroDespacho;
            this.skipSearch = skipSearch;
        }

        public string NroDespacho
        {
            get => nroDespacho;
            set => nroDespacho = value;
        }
        
        public bool SkipSearch
        {
            get => skipSearch;
            set => skipSearch = value;
        }
        
        public Dictionary<string, string> Login
        {
            get => login;
            set => login = value;
        }
    }
}
