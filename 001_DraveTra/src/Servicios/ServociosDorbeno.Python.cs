/*
 * Adds an empty, private nested class to the partial page class.
 */
using System.Net.Http;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Networking;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        /// <summary>
        /// Sealed and private, so only the enclosing page can reference it and nothing can subclass
        /// it.
        /// </summary>
        private sealed class Python
        {
        }
    }
}
