/*
 * Builds list rows that show each item's auth_fullname and send every tap to one shared handler.
 */
namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    private DataTemplate CrearPlantillaAutorizados()
    {
        // Runs once per row, so each cell gets its own label.
        return new DataTemplate(() =>
        {
            var etiqueta = new Label { Padding = new Thickness(10) };
            etiqueta.SetBinding(Label.TextProperty, "auth_fullname");

            var celda = new ViewCell { View = etiqueta };
            celda.Tapped += TapGestureRecognizer_Tapped;
            return celda;
        });
    }
}
