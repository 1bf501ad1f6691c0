using Microsoft.Maui.Controls;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        private sealed partial class ir
        {

        }
    }
}
