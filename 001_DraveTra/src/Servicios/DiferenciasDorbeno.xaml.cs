/*
 * Shows a modal page for recording, listing and deleting amount differences against one service
 * record, identified by the key properties the caller sets. On load it fills the reason list from
 * "getDifs" and builds a grid from "getEntryDifs". Saving or deleting sends a stored command
 * through CapaDeNegocio, rebuilds the grid, and has the parent ServicioDorbeno page reload its own
 * data. Deletion reads the grid that GetDiferencias builds, so the two methods must agree on its
 * cell layout.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;
using System.Collections.Generic;
using System.Data;

namespace DraveTra.Servicios;

public partial class DiferenciasDorbeno : ContentPage
{
    /// <summary>
    /// Together with sExp, s2ndKey, sSerie and sFolio, identifies the record; all five go to the
    /// load, save and delete commands, so the caller must set them before the page loads.
    /// </summary>
    public string iCntId { get; set; }
    public string sExp { get; set; }
    public string s2ndKey { get; set; }
    public string sSerie { get; set; }
    public string sFolio { get; set; }
    public string iEntryId { get; set; }

    /// <summary>
    /// The page that opened this modal; it must be set before loading, because it is used to read
    /// and focus its "sExpediente" entry and to refresh its data.
    /// </summary>
    public ServociosDorbeno ServicioDorbeno { get; set; }

    int iId = -1;

    public DiferenciasDorbeno()
    {
        InitializeComponent();
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        ((Entry)ServicioDorbeno.FindByName("sExpediente")).Focus();
        await Navigation.PopModalAsync();
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        diferenciasgmt.Title = "DIFERENCIAS: " + sExp;

        GetDifts();
        GetDiferencias();

        // Black at 40% opacity, so the page underneath stays visible behind the modal.
        this.BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);

        explbl.Text = "DIFERENCIA EXPDIENTE: " + ((Entry)ServicioDorbeno.FindByName("sExpediente")).Text;
    }

    void GetDifts()
    {
        try
        {

            CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
            // Sent with no parameters; each returned row becomes one selectable reason with an id
            // and a description.
            cn.commandText = "getDifs";

            DataTable dt = cn.ProcesarSolicitudes();

            var categorias = new List<Diferencias>();

            foreach (DataRow row in dt.Rows)
            {
                Diferencias diferencias = new Diferencias();

                diferencias.dif_id = row["dif_id"].ToString();
                diferencias.dif_dx = row["dif_dx"].ToString();

                categorias.Add(diferencias);

            }
            sExtras.ItemsSource = categorias;
        }
        catch
        {


        }
    }

    void AgregarDiferencias(object sender, EventArgs e)
    {
        try
        {
            // Currency formatting is removed before the check; for example "$1,250.00" is sent as
            // "1250.00", and an empty field is saved as 0.
            if (damnt.Text.Replace("$", "").Replace(",", "").Replace(" ", "") == "")
            {
                damnt.Text = "0";
            }

            if (sExtras.SelectedItem == null)
            {
                DisplayAlert("CABINA LOGISTICA", "DEBES SELECCIONAR MOTIVO DE LA DIFERENCIA", "OK");
            }

            if (sExtras.SelectedItem != null)
            {
                // The signed-in user's id is taken from the first row of the shared DataAplication
                // table.
                DataAplication db = DataAplication.GetInstance();
                CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();

                cn.commandText = "entry_save_Dif";
                cn.dataCommand = new Dictionary<string, object>();

                cn.dataCommand.Add("iCntId", iCntId);
                cn.dataCommand.Add("sExp", sExp);
                cn.dataCommand.Add("s2ndKey", s2ndKey);
                cn.dataCommand.Add("sSerie", sSerie);
                cn.dataCommand.Add("sFolio", sFolio);
                cn.dataCommand.Add("iId", ((Diferencias)sExtras.SelectedItem).dif_id);
                cn.dataCommand.Add("damnt", damnt.Text.Replace("$", "").Replace(",", "").Replace(" ", ""));
                cn.dataCommand.Add("iUI", db.dt.Rows[0]["usr_id"].ToString());
                cn.dataCommand.Add("sDifDX", sDifDX.Text == null ? "" : sDifDX.Text);
                cn.dataCommand.Add("iEntryId", iEntryId);
                // The tax switch is sent as 1 or 0.
                cn.dataCommand.Add("iTax", iTax.IsToggled == true ? 1 : 0);

                cn.ProcesarSolicitudes();

                // Reloads the grid before the inputs are cleared.
                GetDiferencias();


                damnt.Text = "";
                sDifDX.Text = "";

            }








        }
        catch (Exception ex)
        {

            // Any error in saving is shown to the user instead of escaping the handler.
            DisplayAlert("GRUAS DORBENO", ex.Message, "OK");
        }


    }

    void GetDiferencias()
    {
        try
        {

            CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
            cn.commandText = "getEntryDifs";
            cn.dataCommand = new Dictionary<string, object>();

            cn.dataCommand.Add("iCntId", iCntId);
            cn.dataCommand.Add("sExp", sExp);
            cn.dataCommand.Add("s2ndKey", s2ndKey);
            cn.dataCommand.Add("sSerie", sSerie);
            cn.dataCommand.Add("sFolio", sFolio);

            DataTable dt = cn.ProcesarSolicitudes();


            // Rows, columns and children are all removed, so each call rebuilds the grid from
            // scratch.
            diferencias.RowDefinitions.Clear();
            diferencias.ColumnDefinitions.Clear();

            while (diferencias.Children.Count > 0)
            {
                diferencias.RemoveAt(diferencias.Children.Count - 1);
            }

            // Row 0 is a bold header with one cell per returned column name.
            diferencias.RowDefinitions.Add(new RowDefinition());
            foreach (DataColumn col in dt.Columns)
            {
                diferencias.ColumnDefinitions.Add(new ColumnDefinition());

                Label l = new Label();
                l.Text = col.ColumnName;
                l.FontAttributes = FontAttributes.Bold;
                l.BackgroundColor = Colors.LightGray;
                l.Padding = new Thickness(5, 0, 0, 5);
                l.Margin = new Thickness(1, 1, 1, 1);
                l.LineBreakMode = LineBreakMode.WordWrap;
                diferencias.Add(l, dt.Columns.IndexOf(col));

            }

            foreach (DataRow row in dt.Rows)
            {
                diferencias.RowDefinitions.Add(new RowDefinition());

                foreach (DataColumn col in dt.Columns)
                {

                    // The first column holds a checkbox at child index 0 and the value label at
                    // index 1; Removediferencias depends on this order and on this being the only
                    // HorizontalStackLayout in the grid.
                    if (dt.Columns.IndexOf(col) == 0)
                    {

                        HorizontalStackLayout hsl2 = new HorizontalStackLayout();
                        hsl2.BackgroundColor = Colors.White;


                        Label l2 = new Label();
                        l2.Text = row[col.ColumnName].ToString();
                        l2.BackgroundColor = Colors.White;
                        l2.Padding = new Thickness(5, 0, 0, 5);
                        l2.Margin = new Thickness(1, 1, 1, 1);

                        CheckBox checkBox = new CheckBox();
                        checkBox.BackgroundColor = Colors.White;
                        checkBox.Margin = new Thickness(1, 1, 1, 1);


                        hsl2.Children.Add(checkBox);
                        hsl2.Children.Add(l2);

                        // Each data row goes into the row definition that was added last.
                        diferencias.Add(hsl2, dt.Columns.IndexOf(col), diferencias.RowDefinitions.Count - 1);

                    }
                    else
                    {

                        Label l2 = new Label();
                        l2.Text = row[col.ColumnName].ToString();
                        l2.BackgroundColor = Colors.White;
                        l2.Padding = new Thickness(5, 0, 0, 5);
                        l2.Margin = new Thickness(1, 1, 1, 1);

                        diferencias.Add(l2, dt.Columns.IndexOf(col), diferencias.RowDefinitions.Count - 1);

                    }

                }

            }

            // Has the parent page reload, so its totals follow the changed differences.
            ServicioDorbeno.GetDataService();

        }
        catch
        {


        }
    }

    void Removediferencias(object sender, EventArgs e)
    {


        try
        {

            DataAplication db = DataAplication.GetInstance();
            CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();




            // Header and other cells are plain Labels, so only first-column cells match the type
            // check below.
            foreach (var v in diferencias)
            {

                if(v.GetType().Name== "HorizontalStackLayout")//son las lineas de datos para borrar
                {

                    if (((CheckBox)((HorizontalStackLayout)v).Children[0]).IsChecked)
                    {
                        // One CapaDeNegocio instance is reused, with its command and a fresh
                        // dictionary set for each checked row.
                        cn.commandText = "entry_delete_Dif";
                        cn.dataCommand = new Dictionary<string, object>();

                        cn.dataCommand.Add("iCntId", iCntId);
                        cn.dataCommand.Add("sExp", sExp);
                        cn.dataCommand.Add("s2ndKey", s2ndKey);
                        cn.dataCommand.Add("sSerie", sSerie);
                        cn.dataCommand.Add("sFolio", sFolio);
                        // The id sent for deletion is the text of the first-column label, which is
                        // the first column of "getEntryDifs".
                        cn.dataCommand.Add("iId", ((Label)((HorizontalStackLayout)v).Children[1]).Text);
                        cn.dataCommand.Add("iUi", db.dt.Rows[0]["usr_id"].ToString());

                        cn.ProcesarSolicitudes();


                    }

                }
                
            }


            // Rebuilds the grid once after all checked rows have been sent.
            GetDiferencias();
        }
         catch
        {

            
        }



    }


}
