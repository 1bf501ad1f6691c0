/*
 * Implements a service search panel. On first load it fills the client and arrival-type pickers
 * from the business layer. A button click runs the "searchEntries3" query with the filter controls
 * as parameters and shows up to 350 result rows in a CollectionView. That view has a header row
 * and one label per column, and its column widths are equalised after binding. One tap on a row
 * highlights it; a second tap within 600 ms opens a ServociosDorbeno window for that row's client
 * and service. Shared fields hold the result table, every row layout created and the selected
 * labels.
 */
using CapaDeNegocio;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using DraveTra.Usuarios;
using System.Collections;
using System.Data;
using System.Threading.Tasks;


namespace DraveTra.Servicios;

public partial class BusquedaServiciosDorbeno : ContentView
{
    /// <summary>
    /// Must be set before Loaded or SizeChanged run, since both read it without a null check.
    /// </summary>
    public Ds_Inicio dsinicio { get; set; } = null!;
    bool pageCreate = true;
    /// <summary>
    /// Holds every row layout the item template has produced, the header row included; width
    /// alignment, selection colouring and teardown all walk this list.
    /// </summary>
    List<HorizontalStackLayout> listaFilasTabla = new();
    /// <summary>
    /// Counts taps inside a 600 ms window, so a value of 1 on entry to the tap handler marks a
    /// double tap.
    /// </summary>
    int gridClick = 0;
	Grid gridselected = null!;
	/// <summary>
	/// Labels of the currently highlighted row, filled on the main thread by the first tap and read
	/// by the second.
	/// </summary>
	ArrayList labelSelected = null!;
	/// <summary>
	/// One recognizer instance is attached to every cell label, so Taprec_Tapped receives taps for
	/// the whole table; the pointer recognizer below is shared the same way across rows.
	/// </summary>
	TapGestureRecognizer tapRec = new TapGestureRecognizer();
    PointerGestureRecognizer pointRec = new PointerGestureRecognizer();
    List<Clientes> clientesLista = new List<Clientes>(); 
    List<TAs> taslista = new List<TAs>();
    Grid tabla = null!;
	/// <summary>
	/// Latest query result; the item template also reads its columns when building each row.
	/// </summary>
	DataTable dt = new DataTable();
	int qPageTable = 0;
	bool isControl = false;

    public BusquedaServiciosDorbeno()
	{	
		
		InitializeComponent();
    }
	/// <summary>
	/// Cycles the activity indicator colour Red, Green, Blue, Yellow and back to Red, one step
	/// every 255 ms, while IsRunning stays true. Any other starting colour goes to Red.
	/// </summary>
	private async Task ColoresIndicador()
    {
        if (indicador.IsRunning)
        {
            await Task.Run(() =>
            {
                if (indicador.Color == Colors.Red)
                {
                    MainThread.BeginInvokeOnMainThread(() => { indicador.Color = Colors.Green; });
                }
                else if (indicador.Color == Colors.Green)
                {
                    MainThread.BeginInvokeOnMainThread(() => { indicador.Color = Colors.Blue; });
                }
                else if (indicador.Color == Colors.Blue)
                {
                    MainThread.BeginInvokeOnMainThread(() => { indicador.Color = Colors.Yellow; });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => { indicador.Color = Colors.Red; });
                }
            });
            await Task.Delay(255);
            // The recursive call is not awaited, so the caller's await finishes after the first
            // step while the cycle continues until IsRunning is cleared.
            ColoresIndicador();
        }
    }

	#region//ENTRIES
    /// <summary>
    /// Runs the query off the UI thread, converts the rows into string dictionaries and binds them.
    /// UI updates are marshalled through BeginInvokeOnMainThread.
    /// </summary>
    private async Task SearchEntries3()
    {
        await Task.Run(async () =>
        {
            MainThread.BeginInvokeOnMainThread(() => { infoservicos.Text = "BUSCANDO..."; });
			CapaDeNegocio.CapaDeNegocio n = new();
			// Date range rule: with the date switch on, dtFrom/dtTo span the picked days. With it
			// off and no seed text, the range is today only. With it off and seed text present,
			// the range is 1900-01-01 to the end of today. Empty pickers send 0, and an empty
			// limit sends 0.
			n.dataCommand = new Dictionary<string, object>(){
				{"sSeed",(!string.IsNullOrEmpty(sSeed.Text))?sSeed.Text:""},
				{"iClient",(iClient.SelectedItem != null)?((Clientes)iClient.SelectedItem).Id:0},
				{"dtFrom",(fecha.IsToggled) ? dtFrom.Date?.ToString("yyyy-MM-dd 00:00:00") :(string.IsNullOrEmpty(sSeed.Text))?DateTime.Now.ToString("yyyy-MM-dd 00:00:00"):"1900-01-01 00:00:00"},
				{"dtTo",(fecha.IsToggled)? dtTo.Date?.ToString("yyyy-MM-dd 23:59:59"):DateTime.Now.ToString("yyyy-MM-dd 23:59:59")},
				{"iTA",(iTA.SelectedItem != null)?((TAs)iTA.SelectedItem).ta_id:0},
				{"iRunning",(iRunning.IsToggled == true)?1:0},
				{"iDifs",(iDifs.IsToggled == true)?1:0},
				{"iParts",(iParts.IsToggled == true)?1:0},
				{"iLimit",(iLimit.Text != "" && iLimit.Text != null)?iLimit.Text:0 }};
			n.commandText = "searchEntries3";
            dt = n.ProcesarSolicitudes();
            MainThread.BeginInvokeOnMainThread(() => { infoservicos.Text = "CREANDO EL REPORTE, PUEDE SER TARDARDADO..."; });

            //-------------------------------------
            List<Dictionary<string, string>> listaSearch = dt
            .AsEnumerable()
            .Take(350)
            .Select(row =>
                dt.Columns
                .Cast<DataColumn>()
                .ToDictionary(
                    col => col.ColumnName.Replace(".",""),
                    col => row[col].ToString() ?? "")
            )
            .ToList();

            // The rows above are capped at 350 and keyed by column name with dots removed. This
            // dictionary uses the same keys with the original names as values. Inserting it at
            // index 0 makes the first displayed row show the column titles; for example, 1000
            // result rows give 351 items.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (DataColumn headerColumn in dt.Columns)
            {
                headers.Add(headerColumn.ColumnName.Replace(".", ""), headerColumn.ColumnName);
            }
            listaSearch.Insert(0, headers);
            //-------------------------------------
            MainThread.BeginInvokeOnMainThread(() => { infoservicos.Text = "REPORTE CREADO..."; });
            await Task.Run(() => {
                MainThread.BeginInvokeOnMainThread(async () => { tableGrd.ItemsSource = listaSearch; });
            });

                        
            // The template is built once; later searches reuse it.
            if (tableGrd.ItemTemplate == null)
            {
                MainThread.BeginInvokeOnMainThread(() => {
                    tableGrd.ItemTemplate = new DataTemplate(() =>
                    {
                        HorizontalStackLayout filaHL = new HorizontalStackLayout();

                        // Columns come from dt as it is when each row is created, not when the
                        // template was assigned.
                        foreach (DataColumn column in dt.Columns)
                        {
                            Label label = new()
                            {
                                Margin = 0.5,
                                BackgroundColor = Colors.White,
                                Padding = new Thickness(10, 5, 10, 5),
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            label.GestureRecognizers.Add(tapRec);
                            // The binding path is an indexer into the row dictionary, so it must
                            // use the same dot-free key as the conversion above.
                            label.SetBinding(Label.TextProperty, "[" + column.ColumnName.Replace(".", "") + "]");
                            filaHL.Add(label);
                        }

                        // Rows are recorded in listaFilasTabla as they are created; the
                        // BindingContextChanged hook aligns widths once the data is set.
                        filaHL.GestureRecognizers.Add(pointRec);
                        filaHL.BindingContextChanged += FilaHL_BindingContextChanged;
                        listaFilasTabla.Add(filaHL);
                        return filaHL;
                    });
                });
            }
        });
    }
    /// <summary>
    /// After a 500 ms pause, aligns columns across all recorded rows. For each column index of the
    /// first row, it finds the widest label and sets every row's label in that column to that
    /// width. It also styles the header row and finally hides the indicator.
    /// </summary>
    private async void FilaHL_BindingContextChanged(object? sender, EventArgs e)
    {
        await Task.Delay(500);
        int z = 0;
        foreach (Label item in listaFilasTabla[0].Children)
        {
            double maxW = 0;
            foreach (HorizontalStackLayout filas in listaFilasTabla)
            {
                // Example: widths 40, 85 and 60 in one column give maxW 85, and all three labels
                // get WidthRequest 85.
                maxW = (((Label)filas.Children[z]).Width > maxW)?((Label)filas.Children[z]).Width: maxW;
            }
            foreach (HorizontalStackLayout filas in listaFilasTabla)
            {
                // The header row is recognised by its first cell reading "Id", which assumes the
                // query's first column is named Id.
                if (((Label)filas.Children[0]).Text == "Id")
                {
                    if (z < filas.Children.Count)
                    {
                        ((Label)filas.Children[z]).BackgroundColor = Color.FromRgb(70, 70, 70);
                        ((Label)filas.Children[z]).TextColor = Colors.White;
                        ((Label)filas.Children[z]).FontAttributes = FontAttributes.Bold;
                    }
                }

                if (z < filas.Children.Count)
                {
                    ((Label)filas.Children[z]).WidthRequest = maxW;
                } 
            }
            z++;
        }
        indicador.IsRunning = false;
        indicador.IsVisible = false;
        infoservicos.Text = "";
    }
    #endregion
    /// <summary>
    /// Restores white on hover exit, leaving blue (selected) cells and the header row untouched,
    /// unless isControl is set.
    /// </summary>
    private void PointRec_PointerExited(object? sender, PointerEventArgs e)
    {
        if(isControl == false)
        {
            if (((Label)((HorizontalStackLayout)sender).Children[0]).Text != "Id")
            {
                foreach (Label label in ((HorizontalStackLayout)sender).Children)
                {
                    if (label.BackgroundColor != Colors.Blue)
                    {
                        label.BackgroundColor = Colors.White;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hover highlight in sky blue, with the same exclusions as the exit handler.
    /// </summary>
    private void PointRec_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (isControl == false)
        {
            if (((Label)((HorizontalStackLayout)sender).Children[0]).Text != "Id")
            {
                foreach (Label label in ((HorizontalStackLayout)sender).Children)
                {
                    if (label.BackgroundColor != Colors.Blue)
                    {
                        label.BackgroundColor = Colors.SkyBlue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single tap selects a row; a second tap before the 600 ms reset opens the service detail
    /// window.
    /// </summary>
    private async void Taprec_Tapped(object? sender, TappedEventArgs e)
    {
        if (isControl == false)
        {
            if (gridClick == 0)
            {
                HorizontalStackLayout fila = (HorizontalStackLayout)((Label)sender).Parent;

                if (((Label)fila.Children[0]).Text != "Id")
                {
                    // Clears the previous selection's colours before the new row's labels are
                    // collected.
                    if (labelSelected != null)
                    {
                        foreach (View item in labelSelected)
                        {
                            item.BackgroundColor = Colors.White;
                            ((Label)item).TextColor = Colors.Black;
                        }
                    }
                    labelSelected = new ArrayList();
                    if (fila != null)
                    {
                        foreach (Label item in fila)
                        {
                            MainThread.BeginInvokeOnMainThread(() => {
                                item.BackgroundColor = Colors.Blue;
                                item.TextColor = Colors.White;
                                labelSelected.Add(item);
                            });
                        }
                    }
                }
            } else if (gridClick == 1 && labelSelected != null)
            {
                // Waits 900 ms before reading labelSelected, which the first tap fills through
                // queued main-thread calls.
                await Task.Delay(900);
                Label lClient = new Label();
                Label lServ = new Label();
                int qLabel = 0;
                foreach (View label in labelSelected)
                {
                    // Only selected labels on the same vertical position as the tapped label
                    // count. The sixth (index 5) is taken as the client name and the eighth (index
                    // 7) as the service. If none match, both stay as new empty labels.
                    if(label.Frame.Top == ((Label)sender).Frame.Top)
                    {
                        if(qLabel == 5)
                        {
                            lClient = (Label)label;
                        }
                        if (qLabel == 7)
                        {
                            lServ = (Label)label;
                        }
                        qLabel++;
                    }
                }
                var clientId = "";
                // Maps the displayed client description back to its Id. The last match wins, and
                // the Id stays empty when none match.
                foreach (var item in clientesLista)
                {
                    if (item.Descripcion == lClient.Text)
                        clientId = item.Id;
                }

                ServociosDorbeno servicio = new ServociosDorbeno();
                servicio.client_id = clientId;
                ((Entry)servicio.FindByName("sExpediente")).Text = lServ.Text;
                var window = new Window { Page = servicio };
                Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
            }
            // Each tap raises the counter, and the counter returns to 0 after 600 ms; two taps 300
            // ms apart therefore see 0 and then 1.
            gridClick++;
            await Task.Delay(600);
            gridClick = 0;
        }
    }
    /// <summary>
    /// The pageCreate flag makes this setup run on the first Loaded only, so events are not
    /// subscribed twice.
    /// </summary>
    private void BusquedaServiciosDorbeno_Loaded(object? sender, EventArgs e)
    {
        if (pageCreate == true)
        {   
            #region //CLIENTES
            clientesLista = new List<Clientes>();
            taslista = new List<TAs>();

            CapaDeNegocio.CapaDeNegocio o = new CapaDeNegocio.CapaDeNegocio();
			o.commandText = "getAllClients";
            var respuestacs = o.ProcesarSolicitudes();
            Clientes clienteEfectivo = new Clientes();
            clienteEfectivo.Descripcion = "CLIENTES";
            clienteEfectivo.Id = "0";
            // Picker placeholder with Id "0", matching the 0 the search sends when nothing is
            // picked.
            clientesLista.Add(clienteEfectivo);
            foreach (DataRow rows in respuestacs.Rows)
            {
                clienteEfectivo = new Clientes();
                clienteEfectivo.Descripcion = rows["Descripcion"].ToString();
                clienteEfectivo.Id = rows["Id"].ToString();
                clientesLista.Add(clienteEfectivo);
            }
            //---------TA
            o.commandText = "getTA";
            taslista = new List<TAs>();
            var respuestaTAs = o.ProcesarSolicitudes();
            TAs taInicial = new TAs();
            taInicial.ta_dx = "T. ARRIBO";
            taInicial.ta_id = "0";
            taslista.Add(taInicial);
            foreach (DataRow rows in respuestaTAs.Rows)
            {
                taInicial = new TAs();
                taInicial.ta_dx = rows["ta_dx"].ToString();
                taInicial.ta_id = rows["ta_id"].ToString();
                taslista.Add(taInicial);
            }
            //---------------------
            iClient.ItemsSource = clientesLista;
            iTA.ItemsSource = taslista;

            #endregion
            // Registers this view's busqueda element in the host's task bar.
            dsinicio.CreateTaskBarWindow(busqueda, "BUSQUEDA EXP.");
            pageCreate = false;
            tapRec.Tapped += Taprec_Tapped;
            pointRec.PointerEntered += PointRec_PointerEntered;
            pointRec.PointerExited += PointRec_PointerExited;
            //---
            sSeed.Focus();

            // Requires the view to be attached to a window at this point.
            this.Window.Destroying += Window_Destroying;
        }
    }

    /// <summary>
    /// Releases the bound rows and the recorded row layouts when the window closes.
    /// </summary>
    private void Window_Destroying(object? sender, EventArgs e)
    {
        tableGrd.ItemsSource = null;
        listaFilasTabla.Clear();
    }
#region//CONTROL DE LA PANTALLA
    private async void Button_Clicked(object sender, EventArgs e)
    {
        infoservicos.Text = "";
        cantservicos.Text = "";
        infocancelados.Text = "";
        cantcancelados.Text = "";
        indicador.IsVisible = true;
        indicador.IsRunning = true;
        // Starts the colour cycle; the search begins after its first step.
        await ColoresIndicador();
       
        // Sizes the result area to what the busqueda panel leaves below the filter area, minus 40.
        scrollServ.HeightRequest = busqueda.Height - flexServ.Height - 40;
        await SearchEntries3();
    }
#endregion

    private void busqueda_SizeChanged(object? sender, EventArgs e)
    {
        // Fits this view to the host height minus the VerMenus button height and a 40-unit margin.
        HeightRequest = dsinicio.Height - ((ImageButton)dsinicio.FindByName("VerMenus")).Height - 40;
    }

    /// <summary>
    /// With isControl set, every selected item's entry enumerated first is matched against each
    /// row's first cell text, and matching rows turn blue. Otherwise all rows go back to white and
    /// black, and single selection is restored.
    /// </summary>
    private void tableGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (isControl == true)
        {
            foreach (var item in e.CurrentSelection.ToList())
            {
                foreach (HorizontalStackLayout fila in listaFilasTabla)
                {
                    var first = ((Dictionary<string, string>)item).ToList()[0];
                    if (((Label)fila.Children[0]).Text == first.Value)
                    {
                        foreach (Label lInFila in fila.Children)
                        {
                            lInFila.BackgroundColor = Colors.Blue;
                            lInFila.TextColor = Colors.White;
                        }
                    }
                }
            }
        }
        else
        {
            foreach (HorizontalStackLayout fila in listaFilasTabla)
            {
                foreach (Label lInFila in fila.Children)
                {
                    lInFila.BackgroundColor = Colors.White;
                    lInFila.TextColor = Colors.Black;
                }
            }
            tableGrd.SelectionMode = SelectionMode.Single;
        }
    }
}
