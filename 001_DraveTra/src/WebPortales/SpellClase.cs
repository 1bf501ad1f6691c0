/*
 * Corrects a Spanish word containing the Unicode replacement character U+FFFD through a single
 * lazily created instance. Correcciones1 sends the word to LanguageTool's check endpoint, collects
 * suggested replacements that begin with the text before that character, and returns the first
 * one, or the word unchanged.
 */
using Microsoft.Maui.Platform;
using CapaDeNegocio;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Data.Common;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Net.Http;
using System.Threading.Tasks;

namespace DraveTra.WebPortales
{
    internal class SpellClase
    {
        private static SpellClase _instance = null;
        private static readonly object lockObj = new object();
        private SpellClase()
        {
          
        }
        public static SpellClase instance
        {
            get
            {
                // Double-checked locking: the second null test inside the lock stops two threads
                // from each creating an instance.
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new SpellClase();
                        }
                    }
                }
                return _instance;
            }
        }
       
        public async Task<string> Correcciones1(string palabra)
        {

           
            var client = new HttpClient();
            // The base address comes from the DRAVETRA_LANGUAGETOOL environment variable when set,
            // otherwise the public LanguageTool service; the language is fixed to Spanish.
            var response = await client.GetAsync((Environment.GetEnvironmentVariable("DRAVETRA_LANGUAGETOOL") ?? "https://api.languagetool.org") + "/v2/check?language=es&text=" + palabra);
            var content = await response.Content.ReadAsStringAsync();
            JObject respuesta = JObject.Parse(content);
            JArray Matches = respuesta["matches"] as JArray;
            List<string> lstreemplazos = new List<string>();
            foreach (var match in Matches)
            {
                var Replacements = match["replacements"];
                if ((Replacements is JArray) && (Replacements as JArray).Count > 0)
                {
                    foreach (JToken replacements in Replacements)
                    {
                        string strReemplazo = replacements["value"].ToString();
                        if (strReemplazo.StartsWith(palabra.Substring(0, palabra.IndexOf('\uFFFD'))))
                        {
                            lstreemplazos.Add(strReemplazo);
                        }
                    }
                }
            }
            // Suggestions keep response order, so the earliest matching one wins.
            if (lstreemplazos.Count > 0)
            {
                return lstreemplazos[0];
            }
            else
            {
                return palabra;
            }

        }
    }
}
