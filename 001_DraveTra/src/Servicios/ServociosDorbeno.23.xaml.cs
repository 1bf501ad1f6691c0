using System.Net.Http;
using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using VideocallMAUI;
using Channel = DraveTra.Clases.Channel;
using Frame = DraveTra.Clases.Frame;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        private sealed partial class it
        {
        }
    }

}
