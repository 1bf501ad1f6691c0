/*
 * Builds the list row template, where each row is a tappable cell whose padded label shows the
 * bound item's veh_economy value.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        private DataTemplate CreateGruaTemplate()
        {
            // The factory runs once for each created row, so every cell gets its own label and
            // Tapped subscription.
            return new DataTemplate(() =>
            {
                ViewCell vc0 = new ViewCell();
                vc0.Tapped += Grua_Tapped;
                Label lb0 = new Label
                {
                    Padding = new Thickness(10)
                };
                lb0.SetBinding(Label.TextProperty, new Binding("veh_economy"));
                vc0.View = lb0;
                return vc0;
            });
        }
    }
}
