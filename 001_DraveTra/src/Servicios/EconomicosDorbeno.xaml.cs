/*
 * A modal page that shows, adds and deletes the "economicos" rows linked to one entry id of a
 * parent ServociosDorbeno page. On load it fills the difs picker from getDifs and rebuilds the
 * economicos grid from entry_get_Xtended. Adding sends entry_save_Xtended using the key
 * properties. Deleting sends entry_delete_Xtended for each checked grid row. After each change the
 * grid is rebuilt and the parent is called to refresh. The caller must set ServicioDorbeno and the
 * key properties before the page loads, because the Loaded handler and every action read them.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mime;
using System.Text.Json;
using static System.String;

namespace DraveTra.Servicios;

public partial class EconomicosDorbeno : ContentPage
{
    /// <summary>
    /// Sent unchanged as iId with every save; nothing on this page assigns it, so it stays -1
    /// unless the caller sets it.
    /// </summary>
    public int iIdE { get; set; } = -1;

    /// <summary>
    /// These keys are filled by the caller and passed as they are to entry_save_Xtended.
    /// </summary>
    public string iCntId { get; set; }
    public string sExp { get; set; }
    public string s2ndKey { get; set; }
    public string sSerie { get; set; }
    public string sFolio { get; set; }
    public string iEntryId { get; set; }
    public ServociosDorbeno ServicioDorbeno { get; set; }

    public EconomicosDorbeno()
	{
		InitializeComponent();
	}


    /// <summary>
    /// Focus returns to the parent's sExpediente entry before this modal is popped.
    /// </summary>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        ServicioDorbeno.FindByName<Entry>("sExpediente").Focus();
        await Navigation.PopModalAsync();
    }


    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        economicosgmt.Title = $"ECONOMICOS: {sExp}";

        GetDifts();

        GetEconomicos();

        // Black at 0.4 alpha, so the parent page stays visible behind the modal.
        BackgroundColor = Color.FromRgba(0, 0, 0, .4);

        explbl.Text = $"ECO/FR EXPDIENTE: {ServicioDorbeno.FindByName<Entry>("sExpediente").Text}";
    }

    private void AgregarEconomicos(object sender, EventArgs e)
    {
        try
        {
            // Formatting is stripped before the blank check, so "$ " becomes "0", while
            // "$1,250.00" is sent later as "1250.00".
            if (damnt.Text.Replace("$", "").Replace(",", "").Replace(" ", "") == "")
            {
                damnt.Text = "0";
            }

            // The alerts are not awaited. The separate second check below decides whether to save,
            // and it needs both a picked difference and a billing folio.
            if (difs.SelectedItem == null)
            {
                DisplayAlert("CABINA LOGISTICA", "DEBES SELECCIONAR A QUE PERTENECE EL ECONOMICO", "OK");
            }
            else if (sExtras.Text.Replace(" ", "") == "")
            {
                DisplayAlert("CABINA LOGISTICA", "DEBES AGREGAR FOLIO FACTURACION", "OK");
            }
            if (difs.SelectedItem != null && sExtras.Text.Replace(" ", "") != "")
            {
                var usr = DataAplication.GetInstance();

                // sDifDX joins the picked difference and the free text, for example "dx: note".
                // The selected item is never null at this point.
                CapaDeNegocio.CapaDeNegocio sl = new CapaDeNegocio.CapaDeNegocio
                {
                    commandText = "entry_save_Xtended",
                    dataCommand = new Dictionary<string, object>
                    {
                        { "iCntId", iCntId},
                        { "sExp", sExp},
                        { "s2ndKey", s2ndKey},
                        { "sSerie", sSerie},
                        { "sFolio", sFolio},
                        { "sExtras", sExtras.Text.Replace(" ", "")},
                        { "damnt", damnt.Text.Replace("$", "").Replace(",", "").Replace(" ", "") },
                        { "iUI", usr.dt.Rows[0]["usr_id"].ToString()},
                        {"sDifDX", $"{(sDifDX.Text == null && difs.SelectedItem == null ?"" : $"{((Diferencias)difs.SelectedItem).dif_dx}: {sDifDX.Text}")}"},
                        {"iEntryId", iEntryId },
                        {"iId", iIdE }
                    }
                };
                // The returned table is ignored. Rebuilding the grid confirms the save and
                // refreshes the parent.
                sl.ProcesarSolicitudes();

                GetEconomicos();

                // Inputs are cleared only after a successful save, so a failed save keeps what was
                // typed.
                sExtras.Text = "";

                damnt.Text = "";
                sDifDX.Text = "";
            }

        }
        catch (Exception ex)
        {
            // An exception from the save or from reading the user row is shown instead of thrown.
            DisplayAlert("GRUAS DORBENO", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Each getDifs row becomes a Diferencias with id and description. On an exception the picker
    /// keeps its previous items.
    /// </summary>
    private void GetDifts()
    {
        try
        {
            CapaDeNegocio.CapaDeNegocio s = new CapaDeNegocio.CapaDeNegocio
            {
                commandText = "getDifs",
            };

            var dt = s.ProcesarSolicitudes();

            List<Diferencias> difl = new List<Diferencias>();

            foreach (DataRow dr in dt.Rows)
            {
                Diferencias dif = new Diferencias();
                dif.dif_id = dr["dif_id"].ToString();
                dif.dif_dx = dr["dif_dx"].ToString();
                difl.Add(dif);
            }

            difs.ItemsSource = difl;
        }
        catch
        {

        }
    }

    private void GetEconomicos()
    {
        try
        {
            // A null iEntryId is sent as 0 rather than as a null parameter.
            CapaDeNegocio.CapaDeNegocio s = new CapaDeNegocio.CapaDeNegocio
            {
                commandText = "entry_get_Xtended",
                dataCommand = new Dictionary<string, object>
                    {
                        { "iEntryId", iEntryId == null ? (object)0 : iEntryId }
                    }
            };
            var dt = s.ProcesarSolicitudes();


            // Rows, columns and children are all cleared, so the rebuilt grid mirrors only the
            // newest result.
            economicos.RowDefinitions.Clear();
            economicos.ColumnDefinitions.Clear();

            while (economicos.Children.Count > 0)
            {
                economicos.RemoveAt(economicos.Children.Count - 1);
            }

            // Row 0 holds the headers, one bold label for each result column.
            RowDefinition r = new RowDefinition();

            economicos.RowDefinitions.Add(r);

            foreach (DataColumn col in dt.Columns)
            {
                ColumnDefinition c = new ColumnDefinition();

                economicos.ColumnDefinitions.Add(c);

                Label lbl = new Label();

                lbl.Text = col.ColumnName;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.BackgroundColor = Colors.LightGray;
                lbl.Padding = new Thickness(5, 0, 0, 5);
                lbl.Margin = new Thickness(1, 1, 1, 1);

                economicos.Add(lbl, dt.Columns.IndexOf(col), 0);


            }

            // Each data row adds a RowDefinition, so its index is Count - 1. Cells are added row
            // by row, column by column, which is the child order Removeeconomicos depends on.
            foreach (DataRow row in dt.Rows)
            {
                economicos.RowDefinitions.Add(new RowDefinition());

                foreach (DataColumn col in dt.Columns)
                {
                    // The first column gets a checkbox plus label. Removeeconomicos expects
                    // Children[0] to be the CheckBox and Children[1] to be the Label holding the
                    // id.
                    if (dt.Columns.IndexOf(col) == 0)
                    {
                        HorizontalStackLayout sl = new HorizontalStackLayout { BackgroundColor = Colors.White };

                        Label lbl = new Label();

                        lbl.Text = row[col.ColumnName].ToString();
                        lbl.BackgroundColor = Colors.White;
                        lbl.Padding = new Thickness(5, 0, 0, 5);
                        lbl.Margin = new Thickness(1, 1, 1, 1);

                        CheckBox ch = new CheckBox { BackgroundColor = Colors.White, Margin = new Thickness(1, 1, 1, 1) };

                        sl.Children.Add(ch);
                        sl.Children.Add(lbl);

                        economicos.Add(sl, dt.Columns.IndexOf(col), economicos.RowDefinitions.Count - 1);
                    }
                    else
                    {

                        Label lbl = new Label();

                        lbl.Text = row[col.ColumnName].ToString();
                        lbl.BackgroundColor = Colors.White;
                        lbl.Padding = new Thickness(5, 0, 0, 5);
                        lbl.Margin = new Thickness(1, 1, 1, 1);

                        economicos.Add(lbl, dt.Columns.IndexOf(col), economicos.RowDefinitions.Count - 1);
                    }

                }


            }

            // The parent page reloads its own data after each rebuild.
            ServicioDorbeno.GetDataService();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Deletes every checked row by the id in its first cell, then reloads. Any exception is
    /// swallowed.
    /// </summary>
    private void Removeeconomicos(object sender, EventArgs e)
    {
        try
        {
            var usr = DataAplication.GetInstance();

            CapaDeNegocio.CapaDeNegocio sl = new CapaDeNegocio.CapaDeNegocio();

            foreach (var item in economicos)
            {
                // Only data rows use a HorizontalStackLayout, so header labels are skipped.
                if (item.GetType().Name == "HorizontalStackLayout" && ((CheckBox)((HorizontalStackLayout)item).Children[0]).IsChecked)
                {
                    sl.commandText = "entry_delete_Xtended";
                    sl.dataCommand = new Dictionary<string, object>
                        {
                            {"iId", ((Label)((HorizontalStackLayout)item).Children[1]).Text},
                            {"iUI", usr.dt.Rows[0]["usr_id"].ToString()}

                        };
                    sl.ProcesarSolicitudes();

                    // Values are read from the children that follow the checked row's stack. For a
                    // stack at index 4, the folio is at 5, the amount at 6 and the difference at
                    // 7, as long as the result columns keep that order.
                    var monto = ((Label)economicos.Children[economicos.IndexOf(item) + 2]).Text;
                    var folio = ((Label)economicos.Children[economicos.IndexOf(item) + 1]).Text;
                    var dif = ((Label)economicos.Children[economicos.IndexOf(item) + 3]).Text;

                    // The deleted row's values are copied back into the inputs. With several rows
                    // checked, the last one remains.
                    sExtras.Text = folio;
                    damnt.Text = monto;

                    sDifDX.Text = dif;

                    
                    // The parent is called once per deleted row with that row's amount, then once
                    // more without an argument after the loop.
                    ServicioDorbeno.RemoveEconomicos(monto);
                    
                }
            }
            ServicioDorbeno.RemoveEconomicos();
            GetEconomicos();
        }
        catch
        {

        }

    }

}
