/*
 * Builds the item template for the start-menu list: each option becomes a grey padded StackLayout
 * holding a label bound to the item's mnu_dx value. Taps go to OnItemTapped with the bound item
 * attached, and pointer enter and exit go to their own handlers.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DraveTra.Usuarios
{
    public partial class Ds_Inicio : ContentPage
    {
        // Plantilla de cada opción del menú
        DataTemplate PlantillaOpcionMenu()
        {
            // The factory runs once for each item shown, so every row gets its own label and
            // recognizers.
            return new DataTemplate(() =>
            {
                var etiqueta = new Label
                {
                    Padding = new Thickness(15, 0, 15, 0),
                    TextColor = Colors.GhostWhite
                };
                etiqueta.SetBinding(Label.TextProperty, "mnu_dx");

                var toque = new TapGestureRecognizer();
                toque.Tapped += OnItemTapped;
                // Binding to "." makes the command parameter the whole item, not just its text, so
                // the tap handler can read the item from the event's parameter.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                etiqueta.GestureRecognizers.Add(toque);

                var puntero = new PointerGestureRecognizer();
                puntero.PointerEntered += PointerGestureRecognizer_PointerEntered;
                puntero.PointerExited += PointerGestureRecognizer_PointerExited;
                // Both recognizers sit on the label, so the container's outer five-unit padding
                // does not react to taps or the pointer.
                etiqueta.GestureRecognizers.Add(puntero);

                var contenedor = new StackLayout
                {
                    Padding = new Thickness(5),
                    BackgroundColor = Color.FromRgb(120, 120, 120)
                };
                contenedor.Children.Add(etiqueta);
                return contenedor;
            });
        }
    }
}
