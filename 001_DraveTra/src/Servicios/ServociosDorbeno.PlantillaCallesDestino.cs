/*
 * A row template shows each item's street_dx value and sends taps on any row to
 * one shared handler.
 */
using System.Data;
using Microsoft.Maui.Controls;
using System.Net.NetworkInformation;
using SkiaSharp;
using CapaDeDatos;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{

    private DataTemplate CrearPlantillaCalles()
    {
        // The factory runs once per row, so each cell gets its own label, bindings and tap
        // subscription.
        return new DataTemplate(() =>
        {
            var etiqueta = new Microsoft.Maui.Controls.Label { Padding = new Thickness(10) };
            etiqueta.SetBinding(BindingContextProperty, new Binding());
            etiqueta.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Binding("street_dx"));
            var celda = new ViewCell { View = etiqueta };
            celda.Tapped += Pentry_d_calle_Tapped;
            return celda;
        });
    }

    private void Pentry_saldos_Tapped(object sender, TappedEventArgs e)
    {
    }
}
