/*
 * A calculator page keeps subtotal, VAT (iva), withholding (retencion) and total consistent.
 * Whichever entry the user is typing in drives the other entries, using rates read from the
 * business layer when the page loads. A second section applies a percentage surcharge or discount
 * to the subtotal to produce subtotal1 and total1. Each TextChanged handler recalculates only
 * while its own entry has focus, so values written from code do not set off a chain of handlers.
 */
using System;
using Microsoft.Maui.Controls;
using System.Data;
using CapaDeNegocio;

namespace DraveTra.Herramientas;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class calculadoraIvaRet : ContentPage
{
    /// <summary>
    /// Fractional rates applied to the subtotal, such as 0.2 for 20%. They stay 0 until
    /// calivaret_Loaded assigns them.
    /// </summary>
    double sisiva, sisret;

    public calculadoraIvaRet()
	{
		InitializeComponent();
    }

    private void subtotal_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (subtotal.IsFocused)
        {
            double cantidad = 0;
            // Text that cannot be parsed is treated as 0.
            try { cantidad = double.Parse(subtotal.Text); } catch { }

            iva.Text = (cantidad * sisiva).ToString("C");
            retencion.Text = !cRet.IsToggled? "0": (cantidad * sisret).ToString("C");
            // The freshly formatted iva and retencion values are parsed back after stripping "$".
            // For example, subtotal 100 with sisiva 0.2 and sisret 0.1 gives iva 20, retencion 10
            // and total 110.
            total.Text = (cantidad + (double.Parse(iva.Text.Replace("$", "")) - double.Parse(retencion.Text.Replace("$", "")))).ToString("C");
            calcPorcentaje();
        }
       
    }

    private void iva_TextChanged(object sender, TextChangedEventArgs e){
        if (iva.IsFocused)
        {

            double iv = 0;
            try { iv = double.Parse(iva.Text); } catch { }

            // Runs the VAT formula backwards, so iva 20 at rate 0.2 gives subtotal 100.
            subtotal.Text = (iv / sisiva).ToString("C");
            retencion.Text = !cRet.IsToggled ? "0" : (double.Parse(subtotal.Text.Replace("$", "")) * sisret).ToString("C");
            total.Text = (iv + (double.Parse(subtotal.Text.Replace("$", "")) - double.Parse(retencion.Text.Replace("$", "")))).ToString("C");
            calcPorcentaje();
        }
    }

    private void retencion_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Also runs while the switch has focus, because cRet_Toggled rewrites retencion.Text. In
        // that case the subtotal is kept and only iva and total are recomputed.
        if (retencion.IsFocused || cRet.IsFocused)
        {
            double ret = 0;
            try { ret = double.Parse(retencion.Text.Replace("$", "")); } catch { }

            if (retencion.IsFocused) subtotal.Text = (ret / sisret).ToString("C");
            iva.Text = (double.Parse(subtotal.Text.Replace("$", "")) * sisiva).ToString("C");
            total.Text = (double.Parse(subtotal.Text.Replace("$", "")) + (double.Parse(iva.Text.Replace("$", "")) - ret)).ToString("C");
            calcPorcentaje();

        }
    }

    private void cRet_Toggled(object sender, ToggledEventArgs e)
    {
        try
        {
            retencion.IsReadOnly = !cRet.IsToggled;
            // When withholding is enabled, it is recomputed from the current subtotal, with an
            // empty subtotal counted as 0.
            retencion.Text = !cRet.IsToggled ? "0" : (double.Parse(subtotal.Text != "" && subtotal.Text != null ? subtotal.Text.Replace("$", "") : "0") * sisret).ToString("C");
        }
        catch { }
    }

    private void calivaret_Loaded(object sender, EventArgs e)
    {
        retencion.IsReadOnly = !cRet.IsToggled;
        Window.Width = 400;
        Window.Title = "CALCULADORA";

        CapaDeNegocio.CapaDeNegocio CapaN = new CapaDeNegocio.CapaDeNegocio();

        CapaN.commandText = "getSettings";
        DataTable dt = CapaN.ProcesarSolicitudes();

        // Only the first row of the settings result is read, and an empty table throws here.
        sisiva = double.Parse(dt.Rows[0]["sisiva"].ToString());
        sisret = double.Parse(dt.Rows[0]["sisret"].ToString());

    }

    private void total_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (total.IsFocused)
        {
            double to = 0;
            try
            {
                to = double.Parse(total.Text);
            }catch { }

            // Solves total = subtotal × (1 + sisiva − sisret) for the subtotal, so total 110 gives
            // subtotal 100.
            subtotal.Text = (to / (1 + sisiva - (cRet.IsToggled ? sisret : 0))).ToString("C");
            iva.Text = (double.Parse(subtotal.Text.Replace("$", "")) * sisiva).ToString("C");
            retencion.Text = !cRet.IsToggled ? "0" : (double.Parse(subtotal.Text.Replace("$", "")) * sisret).ToString("C");
            calcPorcentaje();

        }
    }

    /// <summary>
    /// If neither cargo nor descuento is on, subtotal1 keeps its previous value. total1 is always
    /// rebuilt from subtotal1.
    /// </summary>
    private void calcPorcentaje()
    {
        if(subtotal.Text == null || subtotal.Text == "")
        {
            subtotal.Text = "0";
        }
        if (porcentaje.Text == null || porcentaje.Text == "")
        {
            porcentaje.Text = "0";
        }
        if (subtotal1.Text == null || subtotal1.Text == "")
        {
            subtotal1.Text = "0";
        }
        double sub = 0, por = 0;
        try { sub = double.Parse(subtotal.Text.Replace("$", "")); } catch { }
        try { por = double.Parse(porcentaje.Text.Replace("$", "")); } catch { }
        if (cargo.IsToggled)
        {
            // With subtotal 100 and porcentaje 10, a surcharge gives 110 and a discount gives 90.
            subtotal1.Text = (sub * (1 + (por / 100))).ToString("C");
        }
        if(descuento.IsToggled)
        {
            subtotal1.Text = (sub - (sub * (por / 100))).ToString("C");
        }
        total1.Text = cRet.IsToggled? ((double.Parse(subtotal1.Text.Replace("$", ""))*(1 + sisiva))-((double.Parse(subtotal1.Text.Replace("$", "")) * sisret))).ToString("C") : ((double.Parse(subtotal1.Text.Replace("$", "")) * (1 + sisiva))).ToString("C");
    }

    private void porcentaje_TextChanged(object sender, TextChangedEventArgs e)
    {
        calcPorcentaje();
    }

    private void cargo_Toggled(object sender, ToggledEventArgs e)
    {
        // Recalculates before clearing the other switch. Setting descuento off raises
        // descuento_Toggled, which recalculates once more.
        calcPorcentaje();
        if(cargo.IsToggled)
        {
            descuento.IsToggled = false;
        }
    }

    private void descuento_Toggled(object sender, ToggledEventArgs e)
    {
        calcPorcentaje();
        if (descuento.IsToggled)
        {
            cargo.IsToggled = false;
        }
    }
}
