/*
 * Loads quality-sheet compliance rows for a text criterion and a date range, marks which rows have
 * a document, and shows them in a collection view whose row template is built in code, with a
 * header row first. The first Loaded event runs the initial query and hooks resizing of the host
 * page `dsinicio`, which must be assigned beforehand. Each row is coloured when its binding
 * context changes: dark for the header, green when it has a document, red when its next-to-last
 * column holds a date whose year is not 1900. Every second tap on any cell either saves the row's
 * PDF to Downloads or opens its entry document in the browser.
 */
using CapaDeNegocio;
using DraveTra.Herramientas;
using DraveTra.Usuarios;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace DraveTra.Servicios;

public partial class HojaCalidad : ContentView
{
    /// <summary>
    /// Must be set before the view loads; Loaded and the resize handler use it without a null
    /// check.
    /// </summary>
    public Ds_Inicio dsinicio { get; set; }
    /// <summary>
    /// Cleared after the first load, so a later Loaded event does not run the query again or attach
    /// a second SizeChanged handler.
    /// </summary>
    bool RecargarPagina = true;

    public HojaCalidad()
    {
        InitializeComponent();
    }

    async void hCalidadcnv_Loaded(object sender, EventArgs e)
    {
        if (RecargarPagina)
        {
            buscar_HC.IsEnabled = false;
            criterio.IsEnabled = false;

            dsinicio.CreateTaskBarWindow(this, "HOJA DE CALIDAD");

            indicador.IsVisible = true;
            indicador.IsRunning = true;
            // The search is started without being awaited, so the search controls are enabled
            // again before its data arrives.
            await Task.Delay(1200);
            BuscarCumplimientoHojaCalidad();
            dsinicio.SizeChanged += Dsinicio_SizeChanged;
            buscar_HC.IsEnabled = true;
            criterio.IsEnabled = true;

            RecargarPagina = false;
        }
    }

    async private void Dsinicio_SizeChanged(object sender, EventArgs e)
    {
        // The view fills the host height minus the VerMenus button and 40 units, e.g. 900 - 60 -
        // 40 = 800.
        this.HeightRequest = dsinicio.Height - (dsinicio.FindByName<ImageButton>("VerMenus")).Height-40;
        // After the pause, the list height is computed from this view's new height minus the
        // control bar and 40.
        await Task.Delay(400);
        hojaCalidadclv.HeightRequest = this.Height - barControls.Height-40;
    }

    /// <summary>
    /// Async void and not awaited by callers; any exception is swallowed, and it ends the method
    /// before the loading indicator is hidden.
    /// </summary>
    private async void BuscarCumplimientoHojaCalidad()
    {
        try
        {
            indicador.IsVisible = true;
            indicador.IsRunning = true;

            CapaDeNegocio.CapaDeNegocio o = new();
            o.commandText = "CumplimientoHojaCalidad";
            o.dataCommand = new();
            // An empty or null criterion is sent as an empty string; the dates cover whole days,
            // 00:00:00 to 23:59:59.
            o.dataCommand.Add("criterio", string.IsNullOrEmpty(criterio.Text) ? "" : criterio.Text);
            o.dataCommand.Add("fechaIni", fechaIni.Date?.ToString("yyyy-MM-dd 00:00:00"));
            o.dataCommand.Add("fechaFin", fechaFin.Date?.ToString("yyyy-MM-dd 23:59:59"));

            DataTable dt = o.ProcesarSolicitudes();
            // Extra column, empty until filled from the document lookup below; it becomes the last
            // column of every row.
            dt.Columns.Add(new DataColumn("CON DOCUMENTO"));

            // Serialises the first column of each row as a JSON array, then strips brackets and
            // turns commas into pipes, e.g. [101,102] becomes "101|102".
            string vals = JsonConvert.SerializeObject(dt.Select().Select(items => items[0])).Replace("[", "").Replace("]", "").Replace(",", "|");
            // The same object is reused; only the parameters change, and commandText keeps its
            // earlier value.
            o.dataCommand = [];
            o.dataCommand.Add("parametros", vals);
            DataTable docs = o.GetDataTableQuery();

            foreach (DataRow items in dt.Rows)
            {
                try
                {
                    // The filter is built by concatenating NO into the expression; a row whose
                    // lookup throws keeps an empty CON DOCUMENTO.
                    if (docs.Select("entry_id = " + items["NO"].ToString()).Count() > 0)
                    {
                        items["CON DOCUMENTO"] = docs.Select("entry_id = " + items["NO"].ToString())[0]["documento"].ToString();
                    }
                }
                catch { }
            }
            // The descending sort puts rows that have a document value before rows without one;
            // ToTable copies the rows in that order.
            dt.DefaultView.Sort = "CON DOCUMENTO desc";
            dt = dt.DefaultView.ToTable();

            // One recognizer is shared by all cells of the template, so every cell tap reaches
            // TapGR_Tapped.
            TapGestureRecognizer TapGR = new TapGestureRecognizer();
            TapGR.Tapped += TapGR_Tapped;
            // The template is built only on the first search, so its columns come from that first
            // result table.
            if (hojaCalidadclv.ItemTemplate == null)
            {
                hojaCalidadclv.ItemTemplate = new DataTemplate(() =>
                {
                    // The gray background shows through each cell's 1-unit margin and draws the
                    // grid lines.
                    Grid hFila = new Grid() { BackgroundColor = Colors.Gray };
                    hFila.BindingContextChanged += HFila_BindingContextChanged;
                    foreach (DataColumn item in dt.Columns)
                    {
                        hFila.ColumnDefinitions.Add(new ColumnDefinition());
                        // The document column shows a fixed "CON DOC." label plus a checkbox
                        // instead of bound text.
                        if (item.ColumnName != "CON DOCUMENTO")
                        {
                            Label lbl = new()
                            {
                                Margin = new Thickness(1),
                                Padding = new Thickness(15, 3, 15, 3),
                                BackgroundColor = Colors.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                LineBreakMode = LineBreakMode.NoWrap,
                            };
                            // The "[name]" path indexes the row dictionary that each item binds
                            // to.
                            lbl.SetBinding(Label.TextProperty, $"[{item.ColumnName}]");
                            lbl.GestureRecognizers.Add(TapGR);
                            hFila.Add(lbl, column: dt.Columns.IndexOf(item));
                        }
                        else
                        {
                            HorizontalStackLayout Container = new()
                            {
                                Margin = new Thickness(1),
                                BackgroundColor = Colors.White,
                            };
                            Label lbl = new()
                            {
                                Padding = new Thickness(15, 3, 15, 3),
                                BackgroundColor = Colors.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                LineBreakMode = LineBreakMode.NoWrap,
                                Text = "CON DOC."
                            };
                            lbl.GestureRecognizers.Add(TapGR);
                            Container.Children.Add(lbl);

                            CheckBox TieneDocc = new CheckBox();
                            Container.Children.Add(TieneDocc);

                            hFila.Add(Container, column: dt.Columns.IndexOf(item));
                        }
                        // Auto width; HFila_BindingContextChanged later sets each cell's width
                        // request.
                        hFila.ColumnDefinitions[dt.Columns.IndexOf(item)].Width = GridLength.Auto;
                    }
                    return hFila;
                });
            }

            // The first item maps each column name to itself, so the header row is drawn by the
            // same template.
            List<Dictionary<string, string>> tableData = new List<Dictionary<string, string>>();
            Dictionary<string, string> rows = new Dictionary<string, string>();
            foreach (DataColumn dcolumns in dt.Columns)
            {
                rows.Add(dcolumns.ColumnName, dcolumns.ColumnName);
            }
            tableData.Insert(0, rows);
            foreach (DataRow tbFilas in dt.Rows)
            {
                rows = new Dictionary<string, string>();
                foreach (DataColumn dcolumns in dt.Columns)
                {
                    // Null database values become empty strings here.
                    rows.Add(dcolumns.ColumnName, tbFilas[dcolumns.ColumnName].ToString());
                }
                tableData.Add(rows);
            }

            hojaCalidadclv.ItemsSource = tableData;
            await Task.Delay(400);
            // The height is recomputed after the delay so that it uses the laid-out height of this
            // view.
            hojaCalidadclv.HeightRequest = this.Height - barControls.Height-40;
            indicador.IsVisible = false;
            indicador.IsRunning = false;
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Uses the second cell's text "CLIENTE" to detect the header row, so CLIENTE must be the
    /// second column.
    /// </summary>
    private void HFila_BindingContextChanged(object sender, EventArgs e)
    {
        Grid Fila = (Grid)sender;
        Dictionary<string, string> items = (Dictionary<string, string>)Fila.BindingContext;
        foreach (var item in Fila.Children)
        {
            try
            {
                if ((Fila.Children[1] as Label).Text != "CLIENTE" && item.GetType().Name == "HorizontalStackLayout")
                {
                    (((HorizontalStackLayout)item).Children[1] as CheckBox).IsChecked = items["CON DOCUMENTO"].ToString() == "1";
                }
            }
            catch { }
        }
        foreach (View item in Fila.Children)
        {
            try
            {
                // Every cell gets a tenth of the list width minus 10, e.g. 1200 gives 110.
                item.WidthRequest = (hojaCalidadclv.Width / 10) - 10;
                // The checks below are applied in order, and the first match wins: header, then
                // has document, then dated.
                if ((Fila.Children[1] as Label).Text == "CLIENTE")
                {
                    if (item.GetType().Name == "Label")
                    {
                        ((Label)item).BackgroundColor = Color.FromRgb(70, 70, 70);
                        ((Label)item).TextColor = Colors.White;
                    }
                    else
                    {
                        ((HorizontalStackLayout)item).BackgroundColor = Color.FromRgb(70, 70, 70);
                        ((Label)((HorizontalStackLayout)item).Children[0]).BackgroundColor = Color.FromRgb(70, 70, 70);
                        ((Label)((HorizontalStackLayout)item).Children[0]).TextColor = Colors.White;
                        ((CheckBox)((HorizontalStackLayout)item).Children[1]).IsEnabled = false;
                    }
                    continue;
                }
                // The last child is the document container, because that column was added after
                // the query.
                if ((((HorizontalStackLayout)Fila.Children[^1]).Children[1] as CheckBox).IsChecked)
                {
                    if (item.GetType().Name == "Label")
                    {
                        ((Label)item).BackgroundColor = Colors.LightGreen;
                    }
                    else
                    {
                        ((HorizontalStackLayout)item).BackgroundColor = Colors.LightGreen;
                        ((Label)((HorizontalStackLayout)item).Children[0]).BackgroundColor = Colors.LightGreen;
                        ((CheckBox)((HorizontalStackLayout)item).Children[1]).IsEnabled = false;
                    }
                    continue;
                }
                // The next-to-last child is the last queried column; if its text does not parse as
                // a date, the exception is caught and the cell stays white.
                if (DateTime.Parse((Fila.Children[^2] as Label).Text).Year != 1900)
                {
                    if (item.GetType().Name == "Label")
                    {
                        ((Label)item).BackgroundColor = Colors.Red;
                    }
                    else
                    {
                        ((HorizontalStackLayout)item).BackgroundColor = Colors.Red;
                        ((Label)((HorizontalStackLayout)item).Children[0]).BackgroundColor = Colors.Red;
                    }
                    continue;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Checks the box only when the bound row's CON DOCUMENTO value is exactly "1".
    /// </summary>
    private void TieneDocc_BindingContextChanged(object sender, EventArgs e)
    {
        CheckBox? TieneDocc = sender as CheckBox;
        TieneDocc.IsChecked = (TieneDocc.BindingContext as Dictionary<string, string>)["CON DOCUMENTO"].ToString() == "1";
    }

    /// <summary>
    /// Counts taps across all cells, not per row, so the action runs on every second tap anywhere.
    /// </summary>
    private int nToques = 0;
    private async void TapGR_Tapped(object sender, TappedEventArgs e)
    {
        if (nToques == 1)
        {
            try
            {
                // The JSON round trip copies the tapped cell's binding context into a new
                // dictionary.
                Dictionary<string, string> items = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject((sender as Label).BindingContext));
                CapaDeNegocio.CapaDeNegocio o = new CapaDeNegocio.CapaDeNegocio();
                o.commandText = "DescargarHojaCalidad";
                o.dataCommand = new();
                // If the row has no NO key, the parameter is left out.
                try { o.dataCommand.Add("iHC", items["NO"].ToString()); } catch
                {
                 
                }
                if (items["CON DOCUMENTO"].ToLower() == "1")
                {
                    // Every returned row is written under the same CLIENTE_EXPEDIENTE name with
                    // line breaks and tabs removed; FileMode.Create overwrites, so the last row's
                    // bytes remain.
                    DataTable dt = o.ProcesarSolicitudes();
                    if (dt.Rows.Count > 0)
                    {
                        foreach (var item in dt.Rows)
                        {
                            byte[] documento = (byte[])((DataRow)item)["doc_documento"];
                            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                            using (var stream = new FileStream($"{path}/{items["CLIENTE"].ToString()}_{items["EXPEDIENTE"].ToString().Replace("\n", "").Replace("\t", "").Replace("\r", "")}.PDF", FileMode.Create, FileAccess.ReadWrite))
                            {
                                stream.Write(documento, 0, documento.Length);
                            }
                        }
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("HOJA DE CALIDAD DORBENO", "EL DOCUMENTO ESTA EN LA CARPETA DE DESCARGAS", "OK");
                    }
                }
                else {
                    // Keeps the same iHC parameter and only switches the command.
                    o.commandText = "ObtenerDocumentoEntry";
                    DataTable dt = o.ProcesarSolicitudes();
                    if (dt.Rows.Count > 0)
                    {
                        // The entry_document value is appended as the query string of the page
                        // that is opened.
                        await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://hoja-calidad.example/?" + dt.Rows[0]["entry_document"].ToString());
                    }
                }
            }
            catch { }
            // Set to -1 so the increment below brings the count back to 0 and the next tap is
            // ignored again.
            nToques = -1;
        }
        nToques++;
    }

    private void buscar_HC_Clicked(object sender, EventArgs e)
    {
        indicador.IsVisible = true;
        indicador.IsRunning = true;
        // Not awaited, so the indicator set above is hidden only when the query finishes without
        // an exception.
        BuscarCumplimientoHojaCalidad();
    }
}
