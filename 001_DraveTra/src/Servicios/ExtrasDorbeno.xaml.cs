/*
 * Shows the extra charges recorded for one entry in a modal page, and lets the user add or delete
 * them through stored procedures run by CapaDeNegocio. On load it fills the reason picker from
 * "getDifs" and rebuilds the extras grid from "getEntryExtras". Each successful rebuild also calls
 * the parent page's GetDataService. Adding sends the caller-set keys plus the form values to
 * "saveEntryExtras3". Deleting walks the grid for checked rows, runs "deleteEntryExtra" for each
 * and passes each row's third-column value to the parent's RemoveExtras.
 */
using DraveTra.Usuarios;
using CapaDeNegocio;
using System.Data;

namespace DraveTra.Servicios;

public partial class ExtrasDorbeno : ContentPage
{
    /// <summary>
    /// These keys are copied unchanged into the saveEntryExtras3 parameters; sExp also sets the
    /// title, and iEntryId alone selects the rows getEntryExtras returns.
    /// </summary>
    public string iCntId { get; set; }
    public string sExp { get; set; }
    public string s2ndKey { get; set; }
    public string sSerie { get; set; }
    public string sFolio { get; set; }
    public string iEntryId { get; set; }
    /// <summary>
    /// Must be set before the page loads, because the Loaded handler reads its "sExpediente" entry
    /// outside any try block.
    /// </summary>
    public ServociosDorbeno ServicioDorbeno { get; set; }
	int iId = -1;
    public ExtrasDorbeno()
	{
		InitializeComponent();
	}
    async private void Button_Clicked(object sender, EventArgs e)
    {
        // Focus goes back to the parent's "sExpediente" entry before the modal is removed.
        ServicioDorbeno.FindByName<Entry>("sExpediente").Focus();
        await Navigation.PopModalAsync();
    }

    private void extrasgmt_Loaded(object sender, EventArgs e)
    {
        this.Title = "EXTRAS: " + this.sExp;
        GetDifts();
        GetExtras();
        // Black at alpha 0.4 dims the page underneath the modal.
        this.BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
        explbl.Text = "EXTRAS EXPDIENTE: " + ServicioDorbeno.FindByName<Entry>("sExpediente").Text;
    }


    private void AgregarExtras(object sender, EventArgs e)
    {
        try
        {
            // "$", "," and spaces are stripped, so "$ 1,250" becomes "1250"; a null, blank or
            // symbols-only amount is set to "0" so the save always gets a value.
            if ((damnt.Text ?? "").Replace("$", "").Replace(",", "").Replace(" ", "") == "")
            {
                damnt.Text = "0";
            }
            // DisplayAlert is not awaited; with no reason selected only the alert runs, since the
            // save block below needs a selection.
            if (sExtras.SelectedItem == null)
            {
                DisplayAlert("CABINA LOGISTICA", "DEBES SELECCIONAR MOTIVO DE LAS EXTRAS","OK");
            }
            if (sExtras.SelectedItem != null)
            {
                // The user id comes from the first row of the shared application instance's table.
                var ua = DataAplication.GetInstance();

                CapaDeNegocio.CapaDeNegocio scmd = new CapaDeNegocio.CapaDeNegocio();
                scmd.commandText = "saveEntryExtras3";
                // sExtras sends the selected Diferencias' dif_dx text, not its dif_id; a null
                // detail becomes "", and the toggle is sent as 1 or 0.
                scmd.dataCommand = new()
                {
                    //add parameters
                    { "iCntId", iCntId },
                    { "sExp", sExp },
                    { "s2ndKey", s2ndKey },
                    { "sSerie", sSerie },
                    { "sFolio", sFolio },
                    { "sExtras", (sExtras.SelectedItem as Diferencias).dif_dx },
                    { "damnt", damnt.Text.Replace("$","").Replace(",","").Replace(" ","") },
                    { "iUI", ua.dt.Rows[0]["usr_id"].ToString() },
                    { "sDifDX", sDifDX.Text == null ? "" : sDifDX.Text },
                    { "iEntryId", iEntryId },
                    { "iNeto", iNeto.IsToggled?1:0 }

                };
                //se ejecuta el procedimiento
                scmd.ProcesarSolicitudes();


                // Rebuilding the grid also refreshes the parent; the detail and amount are then
                // cleared, so a blank amount becomes "0" on the next add.
                GetExtras();
                sDifDX.Text = "";
                damnt.Text = "";
            }

        }
        catch (Exception ex) {
            // Any failure in the save or reload is only shown here, and the entered values are
            // left in place.
            DisplayAlert("GRUAS DORBENO", ex.Message, "OK");
        }

        
    }




    void GetDifts()
    {
        try
        {
            DataTable dt = new CapaDeNegocio.CapaDeNegocio()
            {
                commandText = "getDifs"
            }.ProcesarSolicitudes();

            List<Diferencias> l = new List<Diferencias>();
            foreach (DataRow row in dt.Rows)
            {
                Diferencias reg = new Diferencias();
                reg.dif_id = row["dif_id"].ToString();
                reg.dif_dx = row["dif_dx"].ToString();
                l.Add(reg);
            }
            // If getDifs fails, the empty catch leaves the picker without items and no message is
            // shown.
            sExtras.ItemsSource = l;

        }
        catch
        {

        }
    }


    void GetExtras()
    {
        try
        {
            CapaDeNegocio.CapaDeNegocio cmd = new CapaDeNegocio.CapaDeNegocio();
            cmd.commandText = "getEntryExtras";

            cmd.dataCommand = new()
            {
                //add parameters
                { "iEntryId", iEntryId }

            };


            //se ejecuta el procedimiento
            DataTable dt = cmd.ProcesarSolicitudes();

            // Rows, columns and children are all cleared first, removing children from the end, so
            // repeated calls don't stack old cells.
            extras.RowDefinitions.Clear();
            extras.ColumnDefinitions.Clear();

            while (extras.Children.Count > 0)
            {
                extras.RemoveAt(extras.Children.Count - 1);

            }

            // Row 0 holds the header: one bold gray label per returned column, titled with the
            // column name.
            extras.RowDefinitions.Add(new RowDefinition());

            foreach (DataColumn dc in dt.Columns) {

                extras.ColumnDefinitions.Add(new ColumnDefinition());

                Label lb = new Label();
                lb.Text = dc.ColumnName;
                lb.FontAttributes = FontAttributes.Bold;
                lb.BackgroundColor = Colors.LightGray;
                lb.Padding = new Thickness(5,0,0,5);
                lb.Margin = new Thickness(1,1,1,1);
                lb.LineBreakMode = LineBreakMode.NoWrap;
                extras.Add(lb, dt.Columns.IndexOf(dc), 0);
            }


            // Each data row adds a grid row and uses index RowDefinitions.Count - 1, so the first
            // data row lands in row 1.
            foreach (DataRow dr in dt.Rows) {

                extras.RowDefinitions.Add(new RowDefinition());

                foreach (DataColumn dc in dt.Columns) 
                {
                    // The first column holds a stack with the CheckBox at Children[0] and the
                    // Label at Children[1]; Removeextras relies on this order and reads that
                    // label's text as the id to delete.
                    if (dt.Columns.IndexOf(dc) == 0)
                    {
                        var hsl = new HorizontalStackLayout();
                        hsl.BackgroundColor = Colors.White;

                        Label lb = new Label();
                        lb.Text = dr[dc.ColumnName].ToString();
                        lb.BackgroundColor = Colors.White;
                        lb.Padding = new Thickness(5, 0, 0, 5);
                        lb.Margin = new Thickness(1, 1, 1, 1);

                        CheckBox ch = new CheckBox();
                        ch.BackgroundColor = Colors.White;
                        ch.Margin = new Thickness(1, 1, 1, 1);
                        hsl.Children.Add(ch);
                        hsl.Children.Add(lb);

                        extras.Add(hsl, dt.Columns.IndexOf(dc), extras.RowDefinitions.Count - 1);
                    }
                    else
                    {
                        Label lb = new Label();
                        lb.Text = dr[dc.ColumnName].ToString();
                        lb.BackgroundColor = Colors.White;
                        lb.Padding = new Thickness(5, 0, 0, 5);
                        lb.Margin = new Thickness(1, 1, 1, 1);
                        extras.Add(lb, dt.Columns.IndexOf(dc), extras.RowDefinitions.Count - 1);
                    }
                    
                }
            
            }

            // Runs only if the whole rebuild succeeded; after an exception the catch skips it, and
            // the grid may be left partly built.
            ServicioDorbeno.GetDataService();
        }
        catch
        {
        }

    }


    void Removeextras(object sender, EventArgs e) {
        try
        {
            var ua = DataAplication.GetInstance();
            CapaDeNegocio.CapaDeNegocio scmd = new CapaDeNegocio.CapaDeNegocio();


            // Only first-column cells are HorizontalStackLayout, matched here by type name, so
            // each checked box stands for one row.
            foreach (IView w in extras)
            {
                if (w.GetType().Name == "HorizontalStackLayout")
                {
                    if (((w as HorizontalStackLayout).Children[0] as CheckBox).IsChecked)
                    {

                        // The same command object is reused for every checked row, with its
                        // parameters replaced each time.
                        scmd.commandText = "deleteEntryExtra";
                        scmd.dataCommand = new()
                        {
                            //add parameters
                            { "iId", ((w as HorizontalStackLayout).Children[1] as Label).Text }
                        };
                        scmd.ProcesarSolicitudes();

                        // Children are added row by row in column order, so the child two places
                        // after a row's stack is that row's third cell; for a stack at index 5,
                        // index 7 is read.
                        var indexnoneto = this.extras.Children.IndexOf(w)+2;
                        var neto = (this.extras.Children[indexnoneto] as Label).Text;
                        ServicioDorbeno.RemoveExtras(neto);
                    }
                }
            }

            // After all deletions, the parent's RemoveEconomicos runs once and then the grid is
            // reloaded.
            ServicioDorbeno.RemoveEconomicos();
            GetExtras();
        }
        catch (Exception ex)
        {
            // The extras deleted before the failure are gone: the grid and the totals are read again.
            GetExtras();
            DisplayAlert("GRUAS DORBENO", ex.Message, "OK");
        }
    }
}
