using System.Net.Http;
using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        private sealed partial class it
        {
        }
    }

}
