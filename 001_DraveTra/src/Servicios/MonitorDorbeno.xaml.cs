/*
 * Shows a live monitor page with two tables: ongoing services and available operators, both
 * fetched from the business layer for the logged-in user's id. When the page loads it clears both
 * item templates, runs UpdateMonitor once and starts two self-rescheduling loops. TicksMonitor
 * updates the clock about once a second and reloads the data every sixteenth tick, while
 * GridAlertTick makes qualifying service rows blink every 750 ms. Service row grids are created by
 * a DataTemplate and collected in listaServs, and user-chosen column widths in tamColsGridServs
 * are applied to each grid created later. Tap, hover and toolbar handlers share the selection
 * fields and read each row's source DataRow from the "filacb" key.
 */
using CapaDeNegocio;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using DraveTra.Usuarios;
using System.Globalization;
using Newtonsoft.Json;
namespace DraveTra.Servicios;

public partial class MonitorDorbeno : ContentPage
{
    /// <summary>
    /// Service row grids in the order the template created them. GridAlertTick walks this list to
    /// blink rows, and the column dialog resizes each grid in it. ContentPage_Loaded replaces it
    /// with a new list.
    /// </summary>
    List<Grid> listaServs;
    /// <summary>
    /// Tick counter for TicksMonitor. A reload runs when it equals 16, so its starting value makes
    /// the first tick reload. After a reload it is reset to 0 and incremented to 1, so the next
    /// reload comes 15 ticks later.
    /// </summary>
    int Indicador = 16;
    bool isControl = false;
    /// <summary>
    /// Gates row registration in RegistrarFila and blinking in GridAlertTick. UpdateMonitor sets it
    /// to true.
    /// </summary>
    bool updateAlerts = true;
    /// <summary>
    /// Cleared by Window_Destroying. Both loops check it before scheduling their next pass, so they
    /// end after their current delay.
    /// </summary>
    bool runProcess = true;
    /// <summary>
    /// True while a reload is running, so ticks that arrive meanwhile keep the clock red and do not
    /// start a second reload.
    /// </summary>
    bool refrescando = false;
    /// <summary>
    /// Label in the currently selected service row. colorselected holds the background that row had
    /// before it turned blue, so it can be restored.
    /// </summary>
    Label labelselected;
    /// <summary>
    /// Label the pointer last entered, which may be a header cell. colorpreselected holds that
    /// row's background from before the hover darkening, and is null when no data row is hovered.
    /// </summary>
    Label labelpreselected;
    Color colorselected;
    Color colorpreselected;
    /// <summary>
    /// Counts taps so a second tap within about 400 ms is treated as a double tap.
    /// </summary>
    int nToques = 0;
    /// <summary>
    /// Alternates between 0 and 1 on taps in the operator table. The hide prompt appears on the tap
    /// that finds it at 1.
    /// </summary>
    int hideOperadores = 0;
    /// <summary>
    /// One recognizer shared by every service cell. Its enter and exit handlers are attached in
    /// ContentPage_Loaded.
    /// </summary>
    PointerGestureRecognizer pointerRec = new PointerGestureRecognizer();
    /// <summary>
    /// Maps a grid column index (0 to 9) to the width the user chose. It stays null until the first
    /// column dialog, and RegistrarFila applies it to each new row grid.
    /// </summary>
    Dictionary<int, double> tamColsGridServs;
    public MonitorDorbeno()
    {
        InitializeComponent();

    }
    /// <summary>
    /// Attached to Window.Destroying in ContentPage_Loaded. It stops both timer loops.
    /// </summary>
    void Window_Destroying(object sender, EventArgs e)
    {
        runProcess = false;
    }
    /// <summary>
    /// Runs one clock tick and schedules the next. The UI work is posted to the main thread. The
    /// pool task then waits one second and calls TicksMonitor again without awaiting it, so the
    /// loop continues as a chain of independent tasks while runProcess is true.
    /// </summary>
    async Task TicksMonitor()
    {
        await Task.Run(async () =>
        {
            try
            {
                
                // Posting returns at once, so the one-second wait below runs alongside a reload
                // instead of after it.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {

                        // Example: Indicador is 16 and no reload is in progress. The clock turns
                        // red, the page is disabled, the data reloads, the page stays disabled 600
                        // ms more, and the counter goes to 0 and then to 1.
                        if (Indicador == 16 && !refrescando)
                        {
                            refrescando = true;
                            relojlbl.TextColor = Colors.IndianRed;
                            // When the service template has been cleared, the grids registered for
                            // the old template are dropped. The template that UpdateMonitor
                            // rebuilds then registers fresh grids.
                            if (servicios1.ItemTemplate == null)
                            {
                                listaServs.Clear();
                                listaServs = new List<Grid>();
                            }
                            // Blocks taps and button clicks while the rows are being replaced.
                            Window.Page.IsEnabled = false;
                            await UpdateMonitor();
                            await Task.Delay(600);
                            Window.Page.IsEnabled = true;
                            Indicador = 0;
                            refrescando = false;
                        }
                        else if (refrescando || Indicador == 15 || Indicador == 14 || Indicador == 13 || Indicador == 17 || Indicador == 18)
                        {
                            relojlbl.TextColor = Colors.IndianRed;
                        }
                        else
                        {
                            relojlbl.TextColor = Colors.Black;
                        }
                        Indicador++;
                    }
                    catch (Exception ex)
                    {
                        // An exception here skips the increment below. Indicador stays at 16 and
                        // the next tick retries the reload once refrescando is cleared.
                        IsEnabled = true;
                        // The error is only shown while the window is still alive.
                        if (runProcess) await DisplayAlert("MONITOR DORBENO", ex.Message, "OK");
                        refrescando = false;
                    }
                    // The clock text is updated on every tick, including ticks that failed.
                    relojlbl.Text = DateTime.Now.ToString("HH:mm:ss");
                });
            }
            catch (Exception ex)
            {


            }
            // The one-second wait runs on the pool thread, not the UI thread.
            await Task.Delay(1000);
            if (runProcess)
            {
                TicksMonitor();
            }
        });
    }
    /// <summary>
    /// Called by the service template factory for each row grid it creates. It applies any stored
    /// column widths so new grids match columns the user has already resized or hidden, then adds
    /// the grid to listaServs. It runs on a pool thread and is not awaited; if an exception occurs,
    /// the grid is not registered.
    /// </summary>
    async Task RegistrarFila(Grid serviciosMonitor)
    {

        if (updateAlerts)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Stays null until the user has changed a column in the column dialog.
                    if (tamColsGridServs != null)
                    {
                        foreach (var ctl in tamColsGridServs)
                        {
                            // Example: the entry {2, 0} hides the third column of this grid.
                            serviciosMonitor.ColumnDefinitions[ctl.Key].Width = ctl.Value;
                        }
                    }

                    listaServs.Add(serviciosMonitor);
                }
                catch { }
            });
        }



    }
    /// <summary>
    /// One blink pass, which then reschedules itself every 750 ms while runProcess is true. Each
    /// pass flips qualifying cells between White and a highlight colour, so an alerting row
    /// alternates colour about every 750 ms. Cells in other colours, such as a flag colour from the
    /// data, are left as they are.
    /// </summary>
    async Task GridAlertTick()
    {
        if (updateAlerts && listaServs != null)
        {
            if (servicios1.ItemsSource != null)
            {
                // Blinking only runs once at least as many grids are registered as there are
                // items. Example: 12 items (header included) and 10 registered grids means the
                // pass is skipped.
                int listaCantidad = ((List<Dictionary<string, object>>)servicios1.ItemsSource).Count;
                if (listaServs.Count >= listaCantidad)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            foreach (Grid serviciosMonitor in listaServs)
                            {
                                // The header row's dictionary has no "filacb" key, so header grids
                                // are skipped.
                                Dictionary<string, object> dt = (Dictionary<string, object>)(serviciosMonitor.BindingContext);


                                if (dt.ContainsKey("filacb"))
                                {
                                    bool addCondition = false;
                                    DataRow drCb = (DataRow)dt["filacb"];

                                    // Reads the hours before the first colon of TR. Example:
                                    // "01:35:20" gives 1, which is below 2, so the row blinks
                                    // violet. "12:00:00" gives 12 and does not blink, and
                                    // "00:00:00" is excluded by the check below.
                                    if (drCb["TR"].ToString() != "")
                                    {
                                        int dorbenoExpHr = Convert.ToInt32(drCb["TR"].ToString().Substring(0, drCb["TR"].ToString().IndexOf(":")));
                                        if (drCb["TR"].ToString() != "00:00:00" && dorbenoExpHr < 2)
                                        {
                                            // Marks the row as TR-alerting so the coral branch
                                            // below does not also toggle it.
                                            addCondition = true;
                                            // Cells that are violet or coral become white, and
                                            // white cells become violet. The colour writes are
                                            // posted to the main thread because this loop runs on
                                            // a pool thread.
                                            foreach (Label lblCel in serviciosMonitor.Children)
                                            {
                                                if (lblCel.BackgroundColor == Colors.Violet || lblCel.BackgroundColor == Colors.Coral)
                                                {
                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        lblCel.BackgroundColor = Colors.White;
                                                    });
                                                }
                                                else if (lblCel.BackgroundColor == Colors.White)
                                                {
                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        lblCel.BackgroundColor = Colors.Violet;
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    // Rows whose Arb starts with "C" and whose Operador is "S / O"
                                    // blink LightSalmon.
                                    if (drCb["Arb"].ToString().StartsWith("C") && drCb["Operador"].ToString() == "S / O")
                                    {
                                        foreach (Label lblCel in serviciosMonitor.Children)
                                        {
                                            if (lblCel.BackgroundColor == Colors.LightSalmon)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.White;
                                                });
                                            }
                                            else if (lblCel.BackgroundColor == Colors.White)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.LightSalmon;
                                                });
                                            }
                                        }
                                    }
                                    // Rows whose Arb starts with "C" that have an Operador other
                                    // than "S / O" and no TR alert blink Coral.
                                    if (drCb["Arb"].ToString().StartsWith("C") && drCb["Operador"].ToString() != "S / O" && !addCondition)
                                    {
                                        foreach (Label lblCel in serviciosMonitor.Children)
                                        {
                                            if (lblCel.BackgroundColor == Colors.Coral)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.White;
                                                });
                                            }
                                            else if (lblCel.BackgroundColor == Colors.White)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.Coral;
                                                });
                                            }
                                        }
                                    }
                                    // These rows start Purple, because UpdateMonitor gives rows
                                    // with ui "227" a purple background, so the first pass turns
                                    // them white.
                                    if (drCb["ui"].ToString() == "227")
                                    {
                                        foreach (Label lblCel in serviciosMonitor.Children)
                                        {
                                            if (lblCel.BackgroundColor == Colors.Purple)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.White;
                                                });
                                            }
                                            else if (lblCel.BackgroundColor == Colors.White)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    lblCel.BackgroundColor = Colors.Purple;
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    });
                }
            }

        }
        // The delay happens on the calling context. The next pass starts without being awaited.
        await Task.Delay(750);
        if (runProcess)
        {
            GridAlertTick();
        }
    }
    /// <summary>
    /// Reloads both tables. The services query and then the operators query run on pool threads,
    /// one after the other. Four main-thread actions are then posted: build the services template
    /// if it is missing, rebuild the service items, build the operators template if it is missing,
    /// and rebuild the operator items. The method returns once these actions are queued, without
    /// waiting for them to run.
    /// </summary>
    async Task UpdateMonitor()
    {

        updateAlerts = true;
        // The user id comes from the first row of the shared DataAplication instance's table.
        DataAplication userData = DataAplication.GetInstance();

        DataTable dt = await Task.Run(() =>
                       {
                           CapaDeNegocio.CapaDeNegocio dataCn = new();
                           dataCn.dataCommand = new Dictionary<string, object>()
                           {
                               {"iUi",userData.dt.Rows[0]["usr_id"].ToString()},
                           };
                           dataCn.commandText = "getOnGoingServicesStandAloneTestAc";
                           return dataCn.ProcesarSolicitudes();
                       });
        DataTable dtOperadores = await Task.Run(() =>
                       {
                           CapaDeNegocio.CapaDeNegocio dataCn = new();
                           dataCn.dataCommand = new Dictionary<string, object>()
                           {
                               {"iUi",userData.dt.Rows[0]["usr_id"].ToString()},
                           };
                           dataCn.commandText = "monitor_get_AvailableOps_Disp";
                           return dataCn.ProcesarSolicitudes();
                       });

        // The template is built only when none exists. Its factory captures the dt from this call
        // for its column names, so later reloads rely on the same column layout.
        if (servicios1.ItemTemplate == null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    TapGestureRecognizer tapRecog = new TapGestureRecognizer();
                    tapRecog.Tapped += TapGestureRecognizer_Tapped;

                    servicios1.ItemTemplate = new DataTemplate(() =>
                                   {
                                       Grid serviciosMonitor = new()
                                       {
                                           BackgroundColor = Colors.Gray,
                                           ColumnSpacing = 1
                                       };
                                       serviciosMonitor.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                                       // Uses table columns 1–4 and then 7–12, giving ten grid
                                       // columns. Grid indexes 0–3 map to table columns 1–4, and
                                       // indexes 4–9 map to columns 7–12.
                                       for (int s = 1; s < 5; s++)
                                       {
                                           ColumnDefinition cDef = new();
                                           switch (s)
                                           {
                                               case 1:

                                                   // Fixed widths are 130, 50, 60 and 60 here and 67,
                                                   // 50 and 90 in the next loop. The last three columns
                                                   // keep the default width.
                                                   cDef.Width = 130;
                                                   break;
                                               case 2:
                                                   cDef.Width = 50;
                                                   break;
                                               case 3:
                                               case 4:
                                                   cDef.Width = 60;
                                                   break;
                                           }
                                           serviciosMonitor.ColumnDefinitions.Add(cDef);
                                           Label lbl = new()
                                           {
                                               Padding = new Thickness(5, 3, 15, 3),
                                               Margin = new Thickness(0, 0, 0, 1),
                                               FontSize = Preferences.Get("MonitorfSize", (double)0) == 0 ? 9 : Preferences.Get("MonitorfSize", (double)0),
                                               LineBreakMode = LineBreakMode.NoWrap,
                                           };
                                           // The label goes into the column that was just added,
                                           // so a cell's index among the grid's children equals
                                           // its column index. The column dialog relies on this.
                                           serviciosMonitor.Add(lbl, serviciosMonitor.ColumnDefinitions.Count - 1, 0);
                                           // Each row is a dictionary. Bindings index it by the
                                           // column name with dots and spaces removed, and the
                                           // suffixes bc, fa and tc give the background, font
                                           // attributes and text colour. Example: "Id de Cliente"
                                           // becomes key "IddeCliente" and "IddeClientebc".
                                           lbl.SetBinding(Label.TextProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}]");
                                           lbl.SetBinding(Label.BackgroundColorProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc]");
                                           lbl.SetBinding(Label.FontAttributesProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}fa]");
                                           lbl.SetBinding(Label.TextColorProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}tc]");
                                           lbl.GestureRecognizers.Add(tapRecog);
                                           lbl.GestureRecognizers.Add(pointerRec);
                                       }

                                       for (int s = 7; s < 13; s++)
                                       {

                                           ColumnDefinition cDef = new();
                                           switch (s)
                                           {
                                               case 7:

                                                   cDef.Width = 67;
                                                   break;
                                               case 8:
                                                   cDef.Width = 50;
                                                   break;
                                               case 9:
                                                   cDef.Width = 90;
                                                   break;
                                           }
                                           serviciosMonitor.ColumnDefinitions.Add(cDef);
                                           Label lbl = new()
                                           {
                                               Padding = new Thickness(5, 3, 15, 3),
                                               Margin = new Thickness(0, 0, 0, 1),
                                               FontSize = Preferences.Get("MonitorfSize", (double)0) == 0 ? 9 : Preferences.Get("MonitorfSize", (double)0),
                                               LineBreakMode = LineBreakMode.NoWrap,
                                           };
                                           serviciosMonitor.Add(lbl, serviciosMonitor.ColumnDefinitions.Count - 1, 0);
                                           lbl.SetBinding(Label.TextProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}]");
                                           lbl.SetBinding(Label.BackgroundColorProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc]");
                                           lbl.SetBinding(Label.FontAttributesProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}fa]");
                                           lbl.SetBinding(Label.TextColorProperty, $"[{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}tc]");
                                           lbl.GestureRecognizers.Add(tapRecog);
                                           lbl.GestureRecognizers.Add(pointerRec);
                                       }
                                       // Each created grid is registered. This call is not
                                       // awaited, so the factory returns the grid at once.
                                       RegistrarFila(serviciosMonitor);
                                       return serviciosMonitor;
                                   });
                }
                catch
                {
                }
            }
            );
        }

        MainThread.BeginInvokeOnMainThread(async () =>
         {
             try
             {
                 List<Dictionary<string, object>> listaServicios = new List<Dictionary<string, object>>();

                 foreach (DataRow dr in dt.Rows)
                 {

                     // The header dictionary is added before the first data row. With zero rows,
                     // the list is empty and has no header.
                     if (dt.Rows.IndexOf(dr) == 0)
                     {
                         Dictionary<string, object> subtitulo = new Dictionary<string, object>();
                         for (int s = 1; s < 5; s++)
                         {
                             // The header uses the raw column names as text on dark grey with
                             // white bold text. It has no "filacb" key, which is how the handlers
                             // tell it apart from data rows.
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}", dt.Columns[s].ColumnName);
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc", Color.FromRgb(70, 70, 70));
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}tc", Colors.White);
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "") }fa", FontAttributes.Bold);
                         }
                         for (int s = 7; s < 13; s++)
                         {
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}", dt.Columns[s].ColumnName);
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc", Color.FromRgb(70, 70, 70));
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}tc", Colors.White);
                             subtitulo.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "") }fa", FontAttributes.Bold);
                         }
                         listaServicios.Add(subtitulo);
                     }
                     Dictionary<string, object> fila = new Dictionary<string, object>();
                     for (int s = 1; s < 5; s++)
                     {
                         fila.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}", dr[s].ToString());
                         // The background comes from the row's ta_flag_color string, or Purple
                         // when ui is "227". A value that Color.Parse cannot read ends this action
                         // in the empty catch, so the item list is not replaced.
                         fila.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc", dr["ui"].ToString() != "227" ? Color.Parse(dr["ta_flag_color"].ToString()) : Colors.Purple);
                     }

                     for (int s = 7; s < 13; s++)
                     {
                         fila.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}", dr[s].ToString());
                         fila.Add($"{dt.Columns[s].ColumnName.Replace(".", "").Replace(" ", "")}bc", dr["ui"].ToString() != "227" ? Color.Parse(dr["ta_flag_color"].ToString()) : Colors.Purple);
                     }
                     // Keeps the source DataRow so the tap, blink and toolbar code can read fields
                     // such as Id, Expediente, TR and Operador.
                     fila.Add("filacb", dr);
                     listaServicios.Add(fila);
                 }
                 // Replacing the items drops the selection. labelselected is cleared so the next
                 // selection does not try to restore a colour onto a label from the old list.
                 servicios1.ItemsSource = listaServicios;
                 labelselected = null;
                 colorselected = null;
             }
             catch
             {
             }
         });

        // The operators template is built once, with one column per table column. The first two
        // are 45 and 85 wide and the rest use the default width. Its factory captures dtOperadores
        // from this first call.
        if (operadores1.ItemTemplate == null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    TapGestureRecognizer tapHideop = new TapGestureRecognizer();
                    tapHideop.Tapped += TapHideop_Tapped;

                    operadores1.ItemTemplate = new DataTemplate(() =>
                    {
                        Grid operadores = new()
                        {
                            BackgroundColor = Colors.Gray,
                            ColumnSpacing = 1
                        };
                        operadores.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        foreach (DataColumn dc in dtOperadores.Columns)
                        {
                            ColumnDefinition cDef = new();
                            switch (dtOperadores.Columns.IndexOf(dc))
                            {
                                case 0:

                                    cDef.Width = 45;
                                    break;
                                case 1:
                                    cDef.Width = 85;
                                    break;
                            }
                            operadores.ColumnDefinitions.Add(cDef);
                            Label lbl = new()
                            {
                                Padding = new Thickness(5, 3, 15, 3),
                                Margin = new Thickness(0, 1, 0, 0),
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            // A tap on any operator cell goes to TapHideop_Tapped.
                            lbl.GestureRecognizers.Add(tapHideop);
                            operadores.Add(lbl, operadores.ColumnDefinitions.Count - 1, 0);
                            lbl.SetBinding(Label.TextProperty, $"[{dc.ColumnName.Replace(".", "").Replace(" ", "")}]");
                            lbl.SetBinding(Label.BackgroundColorProperty, $"[{dc.ColumnName.Replace(".", "").Replace(" ", "")}bc]");
                        }
                        return operadores;
                    }
                    );
                }
                catch
                {
                }
            }
            );
        }
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                List<Dictionary<string, object>> listaOperadores = new List<Dictionary<string, object>>();
                foreach (DataRow dr in dtOperadores.Rows)
                {

                    Dictionary<string, object> fila = new Dictionary<string, object>();
                    foreach (DataColumn dc in dtOperadores.Columns)
                    {

                        // The "Inicia" column is parsed as a date and shown as hours and minutes,
                        // so a value of 14:05:30 displays as 14:05. A value that cannot be parsed
                        // ends this action in the empty catch, and the previous list stays on
                        // screen.
                        fila.Add($"{dc.ColumnName.Replace(".", "").Replace(" ", "")}", dc.ColumnName != "Inicia" ? dr[dc.ColumnName].ToString() : DateTime.Parse(dr[dc.ColumnName].ToString()).ToString("HH:mm"));
                        // Every operator cell gets a GreenYellow background.
                        fila.Add($"{dc.ColumnName.Replace(".", "").Replace(" ", "")}bc", Colors.GreenYellow);
                    }
                    listaOperadores.Add(fila);
                }
                await Task.Run(() =>
                {
                    // ItemsSource is set from a further post to the main thread made from a pool
                    // task.
                    MainThread.BeginInvokeOnMainThread(() => { operadores1.ItemsSource = listaOperadores; });
                });
            }
            catch
            {
            }
        }
        );
        updateAlerts = true;
    }
    /// <summary>
    /// Example: the first tap finds 0, shows no prompt and leaves 1. The second tap asks the
    /// question, counts to 2 and resets to 0. Answering SI hides the operator list.
    /// </summary>
    async void TapHideop_Tapped(object sender, TappedEventArgs e)
    {
        if (hideOperadores == 1)
        {
            operadores1.IsVisible = !await DisplayAlert("MONITOR DORBENO", "¿OCULTAR LOS OPERADORES?", "SI", "NO");
        }
        hideOperadores++;
        if (hideOperadores > 1)
        {
            hideOperadores = 0;
        }
    }
    /// <summary>
    /// Handles taps on service cells. A tap that finds nToques at 0 selects the row. A tap that
    /// finds 1, meaning a second tap within about 400 ms, opens the service window for a data row
    /// or the column-size dialog for a header cell. Any exception is swallowed.
    /// </summary>
    async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)((Label)sender).Parent).BindingContext;
            if (nToques == 0)
            {
                if (dicionaryService.ContainsKey("filacb"))
                {

                    // Gives the previously selected row back its saved background and black text.
                    if (labelselected != null)
                    {
                        foreach (View v in ((Grid)labelselected.Parent).Children)
                        {
                            ((Label)v).BackgroundColor = colorselected;
                            ((Label)v).TextColor = Colors.Black;
                        }
                    }
                    labelselected = (Label)sender;
                    // While the pointer is over the row, the label shows the dark hover overlay,
                    // so the colour saved on entry is stored instead.
                    colorselected = colorpreselected ?? labelselected.BackgroundColor;
                    foreach (View v in ((Grid)labelselected.Parent).Children)
                    {
                        ((Label)v).BackgroundColor = Colors.Blue;
                        ((Label)v).TextColor = Colors.White;
                    }
                    // The row under the mouse gets the selection's blue back when the mouse leaves it.
                    colorpreselected = colorpreselected != null ? Colors.Blue : null;
                }
            }


            else if (nToques == 1)
            {
                try
                {
                    if (dicionaryService.ContainsKey("filacb"))
                    {
                        // After 900 ms a new window opens with the row's client id and Expediente.
                        // The page then stays disabled for 5 s.
                        await Task.Delay(900);
                        DataRow dr = (DataRow)dicionaryService["filacb"];
                        ServociosDorbeno s = new ServociosDorbeno();
                        s.client_id = dr["Id de Cliente"].ToString();
                        // The form's sExpediente element is looked up by name and cast to Entry.
                        // If the cast fails, the exception lands in the surrounding catch and no
                        // window opens.
                        Entry sExpediente = (Entry)s.FindByName("sExpediente");
                        sExpediente.Text = dr["Expediente"].ToString();
                        Window page = new Window
                        {
                            Page = s
                        };
                        IsEnabled = false;
                        Application.Current?.OpenWindow(page);
                        await Task.Delay(5000);
                        IsEnabled = true;
                    }
                    else
                    {
                        try
                        {
                            // The tapped header cell's child index is the column index. Example:
                            // the third header cell gives 2.
                            int indicecol = ((Grid)((Label)sender).Parent).Children.IndexOf((Label)sender);
                            if (listaServs.IndexOf((Grid)((Label)sender).Parent) == 1)
                            {
                                indicecol = listaServs[1].Children.IndexOf((Label)sender);
                            }
                            if (tamColsGridServs == null)
                            {
                                tamColsGridServs = new();
                            }
                            if (indicecol >= 0)
                            {


                                // SI sets the column's width to 0 in every registered grid and
                                // records 0 for future grids. NO asks for a width instead.
                                if (await DisplayAlert("MONITOR DORBENO", $"¿OCULTAR LA COLUMNA {((Label)sender).Text}?", "SI", "NO"))
                                {

                                    foreach (Grid serviciosMonitor in listaServs)
                                    {
                                        serviciosMonitor.ColumnDefinitions[indicecol].Width = 0;

                                        if (tamColsGridServs.ContainsKey(indicecol))
                                        {
                                            tamColsGridServs[indicecol] = 0;
                                        }
                                        else
                                        {
                                            tamColsGridServs.Add(indicecol, 0);
                                        }

                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        string resInput = await DisplayPromptAsync("MONITOR DORBENO", $"TAMAÑO DE LA COLUMNA {((Label)sender).Text}", "SI", "NO");


                                        // Cancelled or non-numeric input leaves 0, so nothing
                                        // changes. Example: entering "80" sets the column to 80 in
                                        // every registered grid and stores 80 for grids created
                                        // later.
                                        double addwidth = 0;
                                        try
                                        {
                                            addwidth = double.Parse(resInput);
                                        }
                                        catch { }
                                        if (addwidth > 0)
                                        {

                                            foreach (Grid serviciosMonitor in listaServs)
                                            {
                                                serviciosMonitor.ColumnDefinitions[indicecol].Width = addwidth;

                                                if (tamColsGridServs.ContainsKey(indicecol))
                                                {
                                                    tamColsGridServs[indicecol] = addwidth;
                                                }
                                                else
                                                {
                                                    tamColsGridServs.Add(indicecol, addwidth);
                                                }

                                            }
                                        }
                                    }

                                    catch { }
                                }
                            }


                        }
                        catch { }
                    }
                }

                catch { }
            }
            // A first tap moves the counter from 0 to 1, and a tap that finds 1 wraps it back to
            // 0. Either way, the counter returns to 0 after 400 ms, which closes the double-tap
            // window.
            nToques++;
            if (nToques == 2)
            {
                nToques = 0;
            }

            await Task.Delay(400);
            nToques = 0;

        }
        catch { }

    }
    /// <summary>
    /// Puts back the background a data row had before the hover and clears colorpreselected. If the
    /// row was selected during the hover, the selection code has set colorpreselected to Blue, so
    /// the row stays blue.
    /// </summary>
    void PointH_PointerExited(object sender, PointerEventArgs e)
    {
        Label btn = (Label)sender;
        Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)((Label)sender).Parent).BindingContext;


        if (dicionaryService.ContainsKey("filacb"))
        {
            foreach (View v in ((Grid)btn.Parent).Children)
            {
                ((Label)v).BackgroundColor = colorpreselected;

            }
            colorpreselected = null;
        }

    }
    /// <summary>
    /// Records the hovered label even when it is a header cell. For data rows it saves the current
    /// background and darkens every cell. The toolbar buttons act on this last hovered label, even
    /// after the pointer has left it.
    /// </summary>
    void PointH_PointerEntered(object sender, PointerEventArgs e)
    {

        labelpreselected = (Label)sender;
        Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)((Label)sender).Parent).BindingContext;

        if (dicionaryService.ContainsKey("filacb"))
        {
            colorpreselected = labelpreselected.BackgroundColor;
            foreach (View v in ((Grid)labelpreselected.Parent).Children)
            {
                ((Label)v).BackgroundColor = Color.FromRgba(0, 0, 0, 0.3);

            }

        }
    }
    /// <summary>
    /// Does the same selection as a single tap, but for the last hovered label, so the row a
    /// toolbar button acts on appears selected. It does nothing when that label is in the header
    /// row.
    /// </summary>
    void MarcarFila()
    {
        Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)labelpreselected.Parent).BindingContext;
        if (dicionaryService.ContainsKey("filacb"))
        {
            if (labelselected != null)
            {
                foreach (View v in ((Grid)labelselected.Parent).Children)
                {
                    ((Label)v).BackgroundColor = colorselected;
                    ((Label)v).TextColor = Colors.Black;
                }
            }

            labelselected = labelpreselected;
            colorselected = colorpreselected ?? labelselected.BackgroundColor;

            foreach (View v in ((Grid)labelselected.Parent).Children)
            {

                ((Label)v).BackgroundColor = Colors.Blue;
                ((Label)v).TextColor = Colors.White;

            }
            colorpreselected = colorpreselected != null ? Colors.Blue : null;


        }
    }
    /// <summary>
    /// Attaches the hover handlers and applies any saved background colour. It then clears both
    /// templates so UpdateMonitor rebuilds them, sizes the scroll area and creates a fresh grid
    /// list. Finally it starts the first reload and both loops without awaiting them.
    /// </summary>
    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        pointerRec.PointerExited += PointH_PointerExited;
        pointerRec.PointerEntered += PointH_PointerEntered;
        try
        {
            if (Preferences.Get("BACKCOLOR", "") != "")
            {
                BackgroundImageSource = null;
                // The saved BACKCOLOR JSON is read into a ColoresFondo and its _color is used. If
                // this fails, the page keeps its default background.
                BackgroundColor = (Newtonsoft.Json.JsonConvert.DeserializeObject<ColoresFondo>(Preferences.Get("BACKCOLOR", "")))._color;
            }
        }
        catch
        {
        }


        servicios1.ItemTemplate = null;
        operadores1.ItemTemplate = null;
        // Example: a page height of 800 and a bar height of 60 give 720. SizeChanged repeats this
        // calculation.
        serviceScroll.MaximumHeightRequest = monitorpage.Height - barmonitor.Height - 20;
        listaServs = new List<Grid>();
        UpdateMonitor();
        TicksMonitor();
        GridAlertTick();
        // Week 1 is the first week with at least four days in the new year, and weeks start on
        // Monday.
        int WeekOfYear = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        Window.Title = $"MONITOR GRUAS DORBENO - SEMANA {WeekOfYear}";

        Window.Destroying += Window_Destroying;
    }



    /// <summary>
    /// The next tick shows red and increments the counter to 16, and the tick after that reloads.
    /// </summary>
    private void refrescarbtn_Clicked(object sender, EventArgs e)
    {
        Indicador = 15;
    }

    /// <summary>
    /// Opens the operator-assignment modal for the last hovered data row, passing its Id and
    /// Expediente. A hovered header shows neither the modal nor the alert. If no label has been
    /// hovered yet, it shows "SERVICIO NO SELECCIONADO".
    /// </summary>
    private async void asignarop_Clicked(object sender, EventArgs e)
    {
        if (labelpreselected != null)
        {
            MarcarFila();
            Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)labelpreselected.Parent).BindingContext;
            if (dicionaryService.ContainsKey("filacb"))
            {
                AsignarOpServicio AsignarOp = new AsignarOpServicio();
                AsignarOp.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                AsignarOp.Id = ((DataRow)dicionaryService["filacb"])["Id"].ToString();
                AsignarOp.Expediente = ((DataRow)dicionaryService["filacb"])["Expediente"].ToString();
                await Navigation.PushModalAsync(AsignarOp);
            }
        }
        else
        {
            await DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }
    }

    /// <summary>
    /// Fetches text for the hovered row's Id with getData4Clipboard, synchronously on the UI
    /// thread. When a row is returned, its ClipBoard column is copied to the clipboard and a
    /// confirmation naming the Expediente and Operador is shown. When no row is returned, nothing
    /// happens.
    /// </summary>
    private async void mensajeop_Clicked(object sender, EventArgs e)
    {
        if (labelpreselected != null)
        {
            MarcarFila();
            Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)labelpreselected.Parent).BindingContext;
            if (dicionaryService.ContainsKey("filacb"))
            {
                CapaDeNegocio.CapaDeNegocio dataCn = new();
                dataCn.dataCommand = new Dictionary<string, object>()
                       {
                           {"iEntryId",((DataRow)dicionaryService["filacb"])["Id"].ToString()},
                       };
                dataCn.commandText = "getData4Clipboard";
                DataTable dt = dataCn.ProcesarSolicitudes();
                if (dt.Rows.Count > 0)
                {
                    // Neither the clipboard write nor the alert is awaited.
                    Clipboard.SetTextAsync(dt.Rows[0]["ClipBoard"].ToString());
                    DisplayAlert("GRUAS DORBENO", $"MENSAJE DE WHATSAPP DEL EXPEDIENTE: {((DataRow)dicionaryService["filacb"])["Expediente"].ToString()} PARA EL OPERADOR: {((DataRow)dicionaryService["filacb"])["Operador"].ToString()} SE AGREG AL PORTAPAPELES", "ok");
                }


            }
        }
        else
        {
            await DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }
    }

    /// <summary>
    /// Opens the follow-up modal for the hovered data row, passing its client id, Expediente and
    /// Id.
    /// </summary>
    private async void seguimiento_Clicked(object sender, EventArgs e)
    {
        if (labelpreselected != null)
        {
            MarcarFila();
            Dictionary<string, object> dicionaryService = (Dictionary<string, object>)((Grid)labelpreselected.Parent).BindingContext;
            if (dicionaryService.ContainsKey("filacb"))
            {
                SeguimientoService SeguimientoS = new SeguimientoService();
                SeguimientoS.cnt_id = ((DataRow)dicionaryService["filacb"])["Id de Cliente"].ToString();
                SeguimientoS.Expediente = ((DataRow)dicionaryService["filacb"])["Expediente"].ToString();
                SeguimientoS.Id = ((DataRow)dicionaryService["filacb"])["Id"].ToString();
                await Navigation.PushModalAsync(SeguimientoS);
            }
        }
        else
        {
            await DisplayAlert("GRUAS DORBENO", "SERVICIO NO SELECCIONADO", "OK");
        }
    }
    /// <summary>
    /// Keeps the scroll area's height limit at the page height minus the bar and a 20-unit margin.
    /// </summary>
    private void monitorpage_SizeChanged(object sender, EventArgs e)
    {
        serviceScroll.MaximumHeightRequest = monitorpage.Height - barmonitor.Height - 20;
    }
}
