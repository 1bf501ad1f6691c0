/*
 * Builds the row template for the street suggestion list: each row is a padded label showing the
 * item's street_dx, and tapping it calls Pentry_calle_Tapped.
 */
using CapaDeNegocio;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Microsoft.Maui.Controls;
using System.Text.Json;
using Newtonsoft.Json;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        private DataTemplate CreateStreetTemplate()
        {
            return new DataTemplate(() =>
            {
                var streetLabel = new Label
                {
                    Padding = new Thickness(10)
                };
                streetLabel.SetBinding(BindableObject.BindingContextProperty, new Binding());
                streetLabel.SetBinding(Label.TextProperty, new Binding("street_dx"));

                var cell = new ViewCell();
                // The factory runs once per row, so every cell subscribes on its own and the
                // handler gets the tapped cell as sender.
                cell.Tapped += Pentry_calle_Tapped;
                cell.View = streetLabel;
                return cell;
            });
        }
    }
}
