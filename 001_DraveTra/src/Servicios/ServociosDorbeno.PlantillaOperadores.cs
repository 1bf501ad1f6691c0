/*
 * Builds the row template for an operator list: each row is a ViewCell holding a padded Label
 * bound to emp_showname, and a tap raises Operador_Tapped.
 */
using CapaDeNegocio;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    private DataTemplate CreateOperadorTemplate()
    {
        // The factory runs once per created row, so each cell gets its own Label and Tapped
        // handler.
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                Padding = new Thickness(10d)
            };
            // The path resolves against the row's item at runtime; a missing property leaves the
            // text blank.
            label.SetBinding(Label.TextProperty, "emp_showname");

            var cell = new ViewCell
            {
                View = label
            };
            cell.Tapped += Operador_Tapped;
            return cell;
        });
    }
}
