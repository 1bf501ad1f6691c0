using Microsoft.Maui.Controls;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
    }
}
