/*
 * Shows two daily-service tables: per-operator service counts and a service summary filtered by
 * client and date range. It also offers a manual refresh and a one-second auto-refresh cycle. On
 * load it fills the client picker, runs both queries through CapaDeNegocio stored procedures and
 * starts the timer. Each DataTable becomes a list of dictionaries keyed by column names with ".",
 * " " and "#" removed. Item templates bind labels to those keys through indexer paths. A header
 * row holding the raw column names is put ahead of the data, and the operator columns are then
 * widened to a shared width.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;
using System.Data;
namespace DraveTra.Servicios;

public partial class ServicesReportDorbeno : ContentView
{
    /// <summary>
    /// Must be set before the view loads, since Loaded uses it to register the taskbar entry.
    /// </summary>
    public Ds_Inicio dsinicio { get; set; }
    private List<Clientes> itemClientes;
    /// <summary>
    /// Counts auto-refresh ticks, one per second; at 16 the reports reload and the count restarts
    /// at 0.
    /// </summary>
    private int qSecond;
    private bool isControl;
    /// <summary>
    /// Ensures the taskbar window is created only on the first Loaded, even if the view is loaded
    /// again.
    /// </summary>
    private bool pageCreate = true;
    /// <summary>
    /// True while a tick is pending, so a toggle during the one-second wait cannot start a second
    /// parallel cycle.
    /// </summary>
    private bool autoEnCurso;
    /// <summary>
    /// Holds every grid the operator template has built, so column widths can be matched across
    /// rows.
    /// </summary>
    private List<Grid> operadoreslista = new List<Grid>();
    private List<Grid> servicioslista = new List<Grid>();
    public ServicesReportDorbeno()
    {
        InitializeComponent();
    }

    /// <summary>
    /// UpdateAutoReport runs one tick here even when the switch is off; it only repeats while
    /// automatico is toggled.
    /// </summary>
    private void reporteservs_Loaded(object sender, EventArgs e)
    {
        ClientesLista();
        UpdateReports();
        UpdateAutoReport();

        if (pageCreate)
        {
            dsinicio.CreateTaskBarWindow(reporteservs,"SERV. DIARIOS");
            pageCreate = false;
        }

        // Removing first keeps repeated Loaded events from attaching the handler more than once.
        Window.SizeChanged -= Window_SizeChanged;
        Window.SizeChanged += Window_SizeChanged;
    }
    /// <summary>
    /// Waits 600 ms for the layout to settle, then copies the parent's height. If the view has been
    /// detached from any VisualElement parent, it unsubscribes from that window instead.
    /// </summary>
    private async void Window_SizeChanged(object sender, EventArgs e)
    {
        await Task.Delay(600);
        if (Parent is VisualElement padre) HeightRequest = padre.Height; else ((Window)sender).SizeChanged -= Window_SizeChanged;
    }
    private void UpdateReports()
    {
        GetOperadoresService();
        GetServicesDaily();
    }
    /// <summary>
    /// Rebuilds the picker synchronously on each load and resets it to the placeholder entry. That
    /// entry has Id "0", the same value GetServicesDaily sends when nothing is selected.
    /// </summary>
    private void ClientesLista()
    {
        itemClientes = new List<Clientes>();
        Clientes c = new Clientes();
        c.Descripcion = "Cliente...";
        c.Id = "0";
        itemClientes.Add(c);
        CapaDeNegocio.CapaDeNegocio sp;
        sp = new CapaDeNegocio.CapaDeNegocio();
        sp.commandText = "getAllClients";
        foreach (DataRow dr in sp.ProcesarSolicitudes().Rows)
        {
            c = new Clientes();
            c.Descripcion = dr["Descripcion"].ToString();
            c.Id = dr["Id"].ToString();
            itemClientes.Add(c);
        }
        iCnt.ItemsSource = itemClientes;
        iCnt.SelectedIndex = 0;
    }

    /// <summary>
    /// Runs the query off the UI thread, then builds the template and items on the main thread. Any
    /// exception is discarded, leaving the table as it was.
    /// </summary>
    private async void GetOperadoresService()
    {

        try
        {
            DataTable dt = await Task.Run(() =>
            {
                DataAplication userData = DataAplication.GetInstance();
                CapaDeNegocio.CapaDeNegocio sp = new CapaDeNegocio.CapaDeNegocio { dataCommand = new Dictionary<string, object>() };
                // Passes the id from the first row of the session's user table as the "iUi"
                // parameter.
                sp.dataCommand.Add("iUi", userData.dt.Rows[0]["usr_id"].ToString());
                sp.commandText = "monitor_get_operators_Services";
                return sp.ProcesarSolicitudes();
            });

            // The template is built only once, and its closure keeps the first call's dt. The
            // column set of that first result therefore fixes the labels for all later refreshes.
            if (operadores.ItemTemplate == null)
            {
                operadoreslista = new List<Grid>();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    operadores.ItemTemplate = new DataTemplate(() =>
                    {
                        var grid = new Grid
                        {
                            ColumnSpacing = 1,
                            BackgroundColor = Colors.Gray
                        };
                        grid.RowDefinitions.Add(new RowDefinition());
                        foreach (DataColumn column in dt.Columns)
                        {
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            Label lab = new Label { BackgroundColor = Colors.White, Margin = new Thickness(0, 0, 0, 1), Padding = new Thickness(5, 0) };
                            lab.FontSize = Preferences.Get("fontSize", lab.FontSize);
                            // A column named "No. Op" binds to "[NoOp]", and its alignment to
                            // "[NoOpha]"; the same key rules must be used when the rows are filled
                            // below.
                            lab.SetBinding(Label.TextProperty, "[" + column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "]");
                            lab.SetBinding(Label.HorizontalTextAlignmentProperty, "[" + column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha]");
                            lab.SetBinding(Label.FontAttributesProperty, "[FontAttributes]");
                            grid.Add(lab, grid.ColumnDefinitions.Count - 1, 0);
                        }
                        // Each grid reports back when it gets its data, so widths are recomputed
                        // as rows appear.
                        grid.BindingContextChanged += GridOpes_BindingContextChanged;
                        operadoreslista.Add(grid);
                        return grid;
                    });
                });
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                List<Dictionary<string, object>> tabla = new List<Dictionary<string, object>>();
                foreach (DataRow row in dt.Rows)
                {
                    // Before the first data row, a header entry is added whose values are the raw
                    // column names, in bold. An empty result gets no header and shows nothing.
                    if (dt.Rows.IndexOf(row) == 0)
                    {
                        Dictionary<string, object> cell = new Dictionary<string, object>();
                        foreach (DataColumn column in dt.Columns)
                        {
                            cell.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", ""), column.ColumnName);
                            // Only columns 0 and 2 get a centered key; the others have no "ha"
                            // entry, so their labels keep the default alignment.
                            if (dt.Columns.IndexOf(column) == 0 || dt.Columns.IndexOf(column) == 2)
                            {
                                cell.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha", TextAlignment.Center);
                            }
                        }
                        cell.Add("FontAttributes", FontAttributes.Bold);
                        tabla.Add(cell);
                    }
                    Dictionary<string, object> fila = new Dictionary<string, object>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        fila.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", ""), row[column.ColumnName].ToString());
                        if (dt.Columns.IndexOf(column) == 0 || dt.Columns.IndexOf(column) == 2)
                        {
                            fila.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha", TextAlignment.Center);
                        }
                    }
                    fila.Add("FontAttributes", "");
                    tabla.Add(fila);
                }
                operadores.ItemsSource = tabla;
            });
        }
        catch (Exception)
        {
        }

    }
    /// <summary>
    /// After 600 ms, for each column index it takes the largest rendered width among all built row
    /// grids and requests it on every grid. Example: widths 40, 65 and 52 give 65 to all three. The
    /// list's width becomes the sum of the first grid's label widths.
    /// </summary>
    private async void GridOpes_BindingContextChanged(object sender, EventArgs e)
    {
        await Task.Delay(600);
        Grid primera = operadoreslista[0];
        foreach (Label lab in primera.Children)
        {
            double maxW = 0;
            foreach (Grid gri in operadoreslista)
            {
                if ((gri.Children[primera.Children.IndexOf(lab)] as Label).Width > maxW)
                {
                    maxW = (gri.Children[primera.Children.IndexOf(lab)] as Label).Width;
                }
            }
            foreach (Grid gri in operadoreslista)
            {
                (gri.Children[primera.Children.IndexOf(lab)] as Label).WidthRequest = maxW;
            }
        }
        double sW = 0;
        foreach (Label lab in primera.Children) { sW += lab.Width; }
        operadores.WidthRequest = sW;
    }
    /// <summary>
    /// Sends the picked days as a whole-day range, from 00:00:00 of the start date to 23:59:59 of
    /// the end date, plus the selected client's Id. Errors are discarded like in the operator
    /// query.
    /// </summary>
    private async void GetServicesDaily()
    {
        try
        {
            DataTable dt = await Task.Run(() =>
            {
                DataAplication userData = DataAplication.GetInstance();
                CapaDeNegocio.CapaDeNegocio sp = new CapaDeNegocio.CapaDeNegocio { dataCommand = new Dictionary<string, object>() };
                sp.dataCommand.Add("dtStart", dtStart.Date?.ToString("yyyy-MM-dd 00:00:00"));
                sp.dataCommand.Add("dtEnd", dtEnd.Date?.ToString("yyyy-MM-dd 23:59:59"));
                if (iCnt.SelectedItem != null) sp.dataCommand.Add("iCnt", ((Clientes)iCnt.SelectedItem).Id); else sp.dataCommand.Add("iCnt", 0);
                sp.commandText = "getServicesSummaryMonitor";
                return sp.ProcesarSolicitudes();
            });

            // Reset on every call but filled only by the template factory, which is created once.
            servicioslista = new List<Grid>();
            if (servicios.ItemTemplate == null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    servicios.ItemTemplate = new DataTemplate(() =>
                    {
                        var grid = new Grid
                        {
                            ColumnSpacing = 1,
                            BackgroundColor = Colors.Gray
                        };
                        grid.RowDefinitions.Add(new RowDefinition());
                        foreach (DataColumn column in dt.Columns)
                        {
                            // Only the first five columns are displayed. Later columns, such as
                            // color_code, still feed the row values below.
                            if (dt.Columns.IndexOf(column) < 5)
                            {
                                // Star widths share the available width equally among the five
                                // columns, unlike the auto-sized operator grid.
                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                                Label lab = new Label { Margin = new Thickness(0, 0, 0, 1), Padding = new Thickness(5, 0), LineBreakMode = LineBreakMode.NoWrap };
                                lab.FontSize = Preferences.Get("fontSize", lab.FontSize);
                                lab.SetBinding(Label.TextProperty, "[" + column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "]");
                                lab.SetBinding(Label.HorizontalTextAlignmentProperty, "[" + column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha]");
                                lab.SetBinding(Label.BackgroundColorProperty, "[BackgroundColor]");
                                lab.SetBinding(Label.FontAttributesProperty, "[FontAttributes]");
                                grid.Add(lab, grid.ColumnDefinitions.Count - 1, 0);
                            }
                        }
                        servicioslista.Add(grid);
                        return grid;
                    });
                });
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                List<Dictionary<string, object>> tabla = new List<Dictionary<string, object>>();
                foreach (DataRow row in dt.Rows)
                {
                    if (dt.Rows.IndexOf(row) == 0)
                    {
                        Dictionary<string, object> cell = new Dictionary<string, object>();
                        foreach (DataColumn column in dt.Columns)
                        {
                            if (dt.Columns.IndexOf(column) < 5)
                            {
                                cell.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", ""), column.ColumnName);
                                cell.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha", TextAlignment.Center);
                            }
                        }
                        cell.Add("FontAttributes", FontAttributes.Bold);
                        // The header row gets a light gray background; data rows take theirs from
                        // color_code.
                        cell.Add("BackgroundColor", Microsoft.Maui.Graphics.Color.FromRgb(240, 240, 240));
                        tabla.Add(cell);
                    }
                    Dictionary<string, object> fila = new Dictionary<string, object>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        if (dt.Columns.IndexOf(column) < 5)
                        {
                            fila.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", ""), row[column.ColumnName].ToString());
                            // In data rows only columns 2 and 3 are centered, whereas the header
                            // centers all five.
                            if (dt.Columns.IndexOf(column) == 2 || dt.Columns.IndexOf(column) == 3)
                            {
                                fila.Add(column.ColumnName.Replace(".", "").Replace(" ", "").Replace("#", "") + "ha", TextAlignment.Center);
                            }
                        }
                    }
                    // A code starting with "ff" is treated as bare hex and prefixed with "#".
                    // Anything else goes to Color.Parse as is.
                    fila.Add("BackgroundColor", row["color_code"].ToString().StartsWith("ff") ? Color.FromHex("#" + row["color_code"].ToString()) : Color.Parse(row["color_code"].ToString()));
                    fila.Add("FontAttributes", FontAttributes.Bold);
                    tabla.Add(fila);
                }
                servicios.ItemsSource = tabla;
            });
        }
        catch { }

    }
    /// <summary>
    /// One tick: on the main thread it either refreshes, when qSecond is 16, and shows green, or
    /// flips the button between IndianRed and Blue. It then waits a second, clears the guard and,
    /// if still toggled, starts the next tick before bumping qSecond.
    /// </summary>
    private async void UpdateAutoReport()
    {
        if (autoEnCurso) return;
        autoEnCurso = true;
        try
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (qSecond == 16)
                        {
                            buscar.BackgroundColor = Colors.Green;
                            qSecond = 0;
                            UpdateReports();
                        }
                        else if (buscar.BackgroundColor != Colors.IndianRed)
                        {
                            buscar.BackgroundColor = Colors.IndianRed;
                        }
                        else
                        {
                            buscar.BackgroundColor = Colors.Blue;
                        }
                    }
                    catch { }
                });
            });

            await Task.Delay(1000);
            autoEnCurso = false;
            if (automatico.IsToggled)
            {
                // The guard was cleared just before, so this call is not rejected and the cycle
                // continues.
                UpdateAutoReport();
            }
            qSecond++;
        }
        catch { }

    }

    /// <summary>
    /// Turning the switch on starts the tick cycle; turning it off lets the pending tick end
    /// without scheduling another and resets the button color.
    /// </summary>
    private void automatico_Toggled(object sender, ToggledEventArgs e)
    {
        if (automatico.IsToggled)
        {
            UpdateAutoReport();
        }
        else
        {
            buscar.BackgroundColor = Colors.Blue;
        }
    }

    /// <summary>
    /// Refreshes both tables immediately without touching qSecond, so the automatic count
    /// continues.
    /// </summary>
    private void buscar_Clicked(object sender, EventArgs e)
    {
        UpdateReports();
    }
}
