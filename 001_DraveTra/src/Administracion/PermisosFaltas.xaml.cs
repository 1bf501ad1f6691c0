/*
 * Runs a screen for recording employee attendance times for a chosen date, built from three lists:
 * the attendance records already saved, the pow rows and an employee search. Each list's rows come
 * from a business-layer command, are copied into all-string tables with a header row inserted at
 * index 0, and are drawn as grids of labels whose taps are handled by one shared recognizer per
 * list. A pow row must be selected first; double-tapping a search result then opens a modal where
 * the start and end times are entered. Closing that modal inserts a new row into dtemployees. The
 * save button writes every non-header row back and reloads the attendance list.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace DraveTra.Administracion;

public partial class PermisosFaltas : ContentView
{
    /// <summary>
    /// Label of the selected row in the pow list; an operator can only be added to attendance while
    /// this is set.
    /// </summary>
    private Label labelSelected;
    /// <summary>
    /// Label of the operator row picked in the search results; its grid's columns 0 and 4 supply
    /// the id and name of the row that gets added.
    /// </summary>
    private Label labelOPSelected;
    /// <summary>
    /// Label of the selected attendance row; the delete button reads the employee id from column 0
    /// of its grid.
    /// </summary>
    private Label labelEMPSelected; // Keep track of the selected label
    /// <summary>
    /// Tap counter for the search list: 1 selects a row, 2 opens the time modal, and it is reset to
    /// 0 about 600 ms after each tap.
    /// </summary>
    private int opClick;
    /// <summary>
    /// Must be assigned before the view loads, because the Loaded handler calls CreateTaskBarWindow
    /// on it.
    /// </summary>
    public Ds_Inicio dsinicio { get; set; }
    /// <summary>
    /// Current attendance table, header row included; the modal inserts rows into it and the save
    /// button writes its rows back.
    /// </summary>
    DataTable dtemployees { get; set; }

    /// <summary>
    /// Makes the Loaded work run only once, so the tap handlers are not subscribed a second time if
    /// Loaded fires again.
    /// </summary>
    private Boolean RecargarPagina = true;
    /// <summary>
    /// Grids created by each list's item template, in creation order; the binding-context handlers
    /// repaint them and style the grid at index 0 as the header.
    /// </summary>
    List<Grid> empAtendances = new List<Grid>();
    List<Grid> powsemps = new List<Grid>();
    List<Grid> searchemps = new List<Grid>();
    List<Grid> empsattendance = new List<Grid> { };
    /// <summary>
    /// One recognizer per list, shared by every label in that list, so a single subscription in the
    /// Loaded handler covers all rows.
    /// </summary>
    TapGestureRecognizer gruaSelect = new TapGestureRecognizer();
    TapGestureRecognizer opSelect = new TapGestureRecognizer();
    TapGestureRecognizer empSelect = new TapGestureRecognizer();

    public PermisosFaltas()
    {
        InitializeComponent();
    }

    private void asistencias_Tapped(object sender, TappedEventArgs e)
    {
    }

    private void permisos_Tapped(object sender, TappedEventArgs e)
    {
    }
    /// <summary>
    /// Subscribes the tap handlers, then loads the attendance list (which chains to the pow list)
    /// and the companies (which chain to the employee criteria).
    /// </summary>
    private void permisosfaltas_Loaded(object sender, EventArgs e)
    {
        if (RecargarPagina)
        {
            gruaSelect.Tapped += GruaSelect_Tapped;
            opSelect.Tapped += OpSelect_Tapped;
            empSelect.Tapped += EmpSelect_Tapped;
            dsinicio.CreateTaskBarWindow(this, "PERMISOS Y FALTAS");
            RecargarPagina = false;
            employee_get_attendance_time();
            GetAllCompanies();
        }
    }

    /// <summary>
    /// Highlights the tapped attendance row in blue and records it for deletion. Rows whose first
    /// label is blue (already selected) or black (the header) are not selected.
    /// </summary>
    private void EmpSelect_Tapped(object? sender, TappedEventArgs e)
    {
        // Before handling the new tap, the previously selected row is painted back to white with
        // black text.
        if (labelEMPSelected != null)
        {
            // Restore background color of previously selected label
            foreach (Label labelsub in ((Grid)labelEMPSelected.Parent).Children)
            {
               labelsub.BackgroundColor = Colors.White;
               labelsub.TextColor = Colors.Black;
            }
        }

        var grid = ((Grid)((Label)sender).Parent);
        if (((Label)grid.Children[0]).BackgroundColor != Colors.Blue && ((Label)grid.Children[0]).BackgroundColor != Colors.Black)
        {
            labelEMPSelected = (Label)sender;

            // Change background color of the newly selected label
            foreach (Label labelsub in grid.Children)
            {
                labelsub.BackgroundColor = Colors.Blue;
                labelsub.TextColor = Colors.White;
            }
        }
    }

    /// <summary>
    /// Tapping a search result once selects the operator; tapping it a second time within about 600
    /// ms opens the modal for entering start and end times. Nothing happens except an alert when no
    /// pow row is selected.
    /// </summary>
    private async void OpSelect_Tapped(object? sender, TappedEventArgs e)
    {
        if (labelSelected != null)
        {
            // Example: a tap sets the count to 1 and selects the row; a second tap 300 ms later
            // sets it to 2 and opens the modal; the first tap's 600 ms delay then sets it back to
            // 0.
            opClick++;
            if (opClick == 1)
            {
                if (labelOPSelected != null)
                {
                    // Restore background color of previously selected label
                    foreach (Label labelsub in ((Grid)labelOPSelected.Parent).Children)
                    {
                        labelsub.BackgroundColor = Colors.White;
                        labelsub.TextColor = Colors.Black;
                    }
                }

                labelOPSelected = (Label)sender;
                // Change background color of the newly selected label
                foreach (Label labelsub in ((Grid)labelOPSelected.Parent).Children)
                {
                    labelsub.BackgroundColor = Colors.Blue;
                    labelsub.TextColor = Colors.White;
                }
            }
            // The modal has an X button, a start entry and an end entry; closing it with X is what
            // adds the row to the table.
            if (opClick == 2)
            {
                Global_modal gm = new Global_modal();
                gm.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba(0, 0, 0, 0.5);

                Global_content_modal gcm = new Global_content_modal();
                Grid gridcontainerModal = new Grid { };
                gridcontainerModal.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgb(220, 220, 220);
                var buttonCancel = new Button
                {
                    Text = "X",
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 5, 5, 0),
                };

                // The start defaults to the current time of day and the end defaults to ten hours
                // later. Only the time part is kept, so 22:30:00 gives 08:30:00.
                Entry entryIni = new Entry
                {
                    BackgroundColor = Colors.White,
                    Text = DateTime.Now.ToString("HH:mm:ss"),
                    Margin = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                };

                Entry entryFin = new Entry
                {
                    BackgroundColor = Colors.White,
                    Text = DateTime.Now.Add(TimeSpan.FromHours(10)).ToString("HH:mm:ss"),
                    Margin = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Reads the operator id from column 0 of the search row and the pow value from
                // column 1 of the selected pow row. The row is added only if neither value already
                // appears in an attendance grid; otherwise an alert is shown for each duplicate.
                // The modal closes in every case.
                buttonCancel.Clicked += (s, i) =>
                {
                    var idemp = ((Label)((Grid)labelOPSelected.Parent).Children[0]).Text;
                    var gruaop = ((Label)((Grid)labelSelected.Parent).Children[1]).Text;
                    // Duplicates are checked against the realized attendance grids: column 0 holds
                    // the employee id and column 2 holds the pow value.
                    var dupOp = empAtendances.FirstOrDefault(items => ((Label)items.Children[0]).Text == idemp);
                    var dupGrua = empAtendances.FirstOrDefault(items => ((Label)items.Children[2]).Text == gruaop);

                    if (dupOp == null && dupGrua == null)
                    {
                        empAtendances.Clear();
                        empAtendances = new List<Grid>();

                        // Column order Id, Empleado, Grua, Inicia, Termina matches the indexes 0
                        // to 4 that the save button reads.
                        var newRow = dtemployees.NewRow();
                        newRow["Id"] = idemp;
                        newRow["Empleado"] = ((Label)((Grid)labelOPSelected.Parent).Children[4]).Text;
                        newRow["Grua"] = gruaop;
                        newRow["Inicia"] = entryIni.Text;
                        newRow["Termina"] = entryFin.Text;
                        // Inserting at index 1 puts the new row just under the header row, which
                        // stays at index 0.
                        dtemployees.Rows.InsertAt(newRow, 1);

                        // Reassigning the source makes the list rebuild its rows so that the
                        // inserted row appears.
                        empatendance.ItemsSource = dtemployees.AsEnumerable();
                    }
                    if (dupOp != null)
                    {
                        Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "EL OPERADOR QUE INTENTAS AGREGAR, YA SE ENCUENTRA EN LA LISTA", "OK");
                    }
                    if (dupGrua != null)
                    {
                        Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "LA GRUA ASIGNADA, YA SE ENCUENTRA EN LA LISTA", "OK");
                    }
                    gm.CloseModal();
                };

                FlexLayout flContainerEntries = new FlexLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(15, 5, 15, 5),
                };

                Label lblIni = new Label { Text = "INICIA", VerticalOptions = LayoutOptions.Start };
                flContainerEntries.Children.Add(lblIni);

                // Validando con evento
                entryIni.Unfocused += async (s, biz) =>
                {
                    try
                    {
                        // The parse only checks that the text is a valid time; the parsed value
                        // itself is thrown away.
                        DateTime.Parse(entryIni.Text).ToString("HH:mm:ss");
                    }
                    catch
                    {
                        entryIni.Text = DateTime.Now.ToString("HH:mm:ss");
                        // If the text cannot be parsed, it is reset to the current time and the
                        // entry flashes: 30 toggles of 100 ms each, about three seconds, after
                        // which the background is set back to white.
                        for (int i = 0; i < 30; i++)
                        {
                            if (entryIni.BackgroundColor == Colors.Red)
                            {
                                entryIni.BackgroundColor = Colors.White;
                            }
                            else
                            {
                                entryIni.BackgroundColor = Colors.Red;
                            }
                            // Backgroun del entry se pone en rojo.
                            await Task.Delay(100);
                        }
                        // despues hay que volver a ponder en blanco el background del entry
                        entryIni.BackgroundColor = Colors.White;
                    }
                };
                flContainerEntries.Children.Add(entryIni);

                // aqui termina el codigo de validacion

                Label lblFin = new Label { Text = "TERMINA", VerticalOptions = LayoutOptions.Start, Margin = new Thickness(15, 0, 0, 0) };
                flContainerEntries.Children.Add(lblFin);

                // Validando con evento
                entryFin.Unfocused += async (s, biz) =>
                {
                    try
                    {
                        DateTime.Parse(entryFin.Text).ToString("HH:mm:ss");
                    }
                    catch
                    {
                        // The same check as for the start entry, but the reset value is now plus
                        // ten hours, matching the default for the end time.
                        entryFin.Text = DateTime.Now.Add(TimeSpan.FromHours(10)).ToString("HH:mm:ss");
                        for (int i = 0; i < 30; i++)
                        {
                            if (entryFin.BackgroundColor == Colors.Red)
                            {
                                entryFin.BackgroundColor = Colors.White;
                            }
                            else
                            {
                                entryFin.BackgroundColor = Colors.Red;
                            }
                            // Backgroun del entry se pone en rojo.
                            await Task.Delay(100);
                        }
                        // despues hay que volver a ponder en blanco el background del entry
                        entryFin.BackgroundColor = Colors.White;
                    }
                };
                flContainerEntries.Children.Add(entryFin);
                // aqui termina el codigo de validacion

                gridcontainerModal.Add(buttonCancel, 0, 0);
                gridcontainerModal.Add(flContainerEntries, 0, 1);

                ((Border)gcm.FindByName("borderModal")).Content = gridcontainerModal;
                ((Border)gcm.FindByName("borderModal")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgb(240, 240, 240);

                gm.Content = gcm;

                // The modal is pushed without waiting for it to close; the row is added later by
                // the X button's handler.
                await Navigation.PushModalAsync(gm);


                opClick = 0;
            }
        }
        else
        {
            // Shown when a search result is tapped before any pow row has been selected.
            Application.Current.MainPage.DisplayAlert("GRUAS DORBENO", "NO HAS ELEGIDO LA GRUA CORRESPONDIENTE.", "OK");
        }
        // Lets a second tap arrive within this window and count as a double tap before the counter
        // goes back to 0.
        await Task.Delay(600);
        opClick = 0;
    }

    /// <summary>
    /// Marks the tapped pow row by painting only its first two labels blue. The previous
    /// selection's first two labels are painted back to white first. Rows whose first label is blue
    /// or black are skipped.
    /// </summary>
    private void GruaSelect_Tapped(object? sender, TappedEventArgs e)
    {
        // Check if there is a previously selected label
        if (labelSelected != null)
        {
            // Restore background color of previously selected label
            var labelSelectedgrid = ((Grid)labelSelected.Parent);
            ((Label)labelSelectedgrid.Children[0]).BackgroundColor = Colors.White;
            ((Label)labelSelectedgrid.Children[1]).BackgroundColor = Colors.White;
            ((Label)labelSelectedgrid.Children[0]).TextColor = Colors.Black;
            ((Label)labelSelectedgrid.Children[1]).TextColor = Colors.Black;
        }

        var grid = ((Grid)((Label)sender).Parent);
        // Blue marks the current selection and black marks the header row, so neither can be
        // selected.
        if (((Label)grid.Children[0]).BackgroundColor != Colors.Blue && ((Label)grid.Children[0]).BackgroundColor != Colors.Black)
        {
            labelSelected = (Label)sender;

            // Change background color of the newly selected label
            ((Label)grid.Children[0]).BackgroundColor = Colors.Blue;
            ((Label)grid.Children[1]).BackgroundColor = Colors.Blue;
            ((Label)grid.Children[0]).TextColor = Colors.White;
            ((Label)grid.Children[1]).TextColor = Colors.White;
        }
    }

    /// <summary>
    /// Fills the company picker and then loads the employee criteria, which depend on the selected
    /// company.
    /// </summary>
    private void GetAllCompanies()
    {
        var cnn = new CapaDeNegocio.CapaDeNegocio
        {
            commandText = "getCompanies"
        };
        DataTable dtcmp = cnn.ProcesarSolicitudes();
        empresa.ItemsSource = dtcmp.AsEnumerable().ToList();
        employee_get();
    }

    /// <summary>
    /// Loads active employees for the criterio picker, using the selected company (or "0" when none
    /// is selected), an empty search seed and the operators-only flag (1 when checked, -1 when
    /// not).
    /// </summary>
    private void employee_get()
    {
        // The user id is taken from the first row of the application's user table, so a user row
        // must already be loaded.
        var cnn = new CapaDeNegocio.CapaDeNegocio
        {
            dataCommand = new Dictionary<string, object>
            {
                { "iCmpId", empresa.SelectedItem != null ? ((DataRow)empresa.SelectedItem)["cmp_id"].ToString() : "0" },
                { "sSeed", ""},
                { "iUsrId", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() },
                { "iOps", solooperadores.IsChecked ? 1 : -1 },
                { "iActive", 1 }
            },
            commandText = "employee_get"
        };
        DataTable dtop = cnn.ProcesarSolicitudes();
        criterio.ItemsSource = dtop.AsEnumerable().ToList();
    }

    /// <summary>
    /// Loads the attendance records for the date in the fecha picker and shows them in
    /// empatendance, with a header row on top, then loads the pow list. The company id sent is
    /// always 0.
    /// </summary>
    private void employee_get_attendance_time()
    {
        try
        {
            var cnnCommand = new CapaDeNegocio.CapaDeNegocio
            {
                dataCommand = new Dictionary<string, object>
                {
                    { "iCmpId", 0 },
                    { "iUsrId", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() },
                    { "dtDate", fecha.Date?.ToString("yyyy-MM-dd") }
                },
                commandText = "employee_get_attendance_time"
            };
            // The result is copied into a new table whose columns have no given type, so they are
            // string columns. This lets the header row put column names into every column, for
            // example the text "Id" into a numeric id column.
            var ds = cnnCommand.ProcesarSolicitudes();
            var dt = new DataTable();

            foreach (DataColumn col in ds.Columns)
            {
                dt.Columns.Add(new DataColumn(col.ColumnName));
            }

            foreach (DataRow row in ds.Rows)
            {
                dt.Rows.Add();
                foreach (DataColumn col in ds.Columns)
                {
                    // The copy is written by the source row's index, matching the empty row just
                    // added at that same index.
                    dt.Rows[ds.Rows.IndexOf(row)][col.ColumnName] = row[col.ColumnName].ToString();
                }
            }

            empAtendances.Clear();
            empAtendances = new List<Grid>();

            // The template is created only on the first load. Its lambda captures this first
            // table's columns, so later loads are drawn with the same column layout.
            if (empatendance.ItemTemplate == null)
            {
                empatendance.ItemTemplate = new DataTemplate(() =>
                {
                    var hlTemp = new Grid
                    {
                        ColumnSpacing = 1,
                        BackgroundColor = Colors.Gray,
                    };

                    // Every grid that is created re-runs the styling pass over all attendance
                    // grids, which repaints them and attaches the tap recognizer.
                    hlTemp.BindingContextChanged += HlTemp_BindingContextChanged;
                    foreach (DataColumn col in dt.Columns)
                    {
                        var label = new Label
                        {
                            Margin = new Thickness(0, 0.5, 0, 0.5),
                            Padding = new Thickness(10, 0, 10, 0),
                        };

                        // Each label binds to its column by DataRow indexer path, for example
                        // "[Inicia]".
                        label.SetBinding(Label.TextProperty, "[" + col.ColumnName + "]");

                        hlTemp.Add(label, dt.Columns.IndexOf(col), 0);
                    }
                    // The grid is recorded in creation order; the styling pass treats the first
                    // recorded grid as the header.
                    empAtendances.Add(hlTemp);
                    return hlTemp;
                });
            }

            // A result with no columns gets no header row, which leaves the table empty.
            if (dt.Columns.Count > 0)
            {
                var rowHeader = dt.NewRow();
                foreach (DataColumn col in dt.Columns)
                {
                    rowHeader[col.ColumnName] = col.ColumnName;
                }
                // The header row is inserted at index 0. The save button recognizes it by the text
                // "Id" in column 0 and skips it.
                dt.Rows.InsertAt(rowHeader, 0);
            }
            // dtemployees is replaced on every reload, so rows added in the modal but not yet
            // saved are discarded.
            dtemployees = dt;
            empatendance.ItemsSource = dt.AsEnumerable();
            pow_get();
        }
        catch (Exception ex)
        {
            var s = ex.Message;
        }
    }

    /// <summary>
    /// Loads the pow rows into powsemp using the same steps: a string copy of the table, a template
    /// built once, a header row at index 0, and taps handled by gruaSelect.
    /// </summary>
    private void pow_get()
    {
        try
        {
            var cnnCommand = new CapaDeNegocio.CapaDeNegocio
            {
                commandText = "pow_get"
            };
            var ds = cnnCommand.ProcesarSolicitudes();
            var dt = new DataTable();

            foreach (DataColumn col in ds.Columns)
            {
                dt.Columns.Add(new DataColumn(col.ColumnName));
            }

            foreach (DataRow row in ds.Rows)
            {
                dt.Rows.Add();
                foreach (DataColumn col in ds.Columns)
                {
                    dt.Rows[ds.Rows.IndexOf(row)][col.ColumnName] = row[col.ColumnName].ToString();
                }
            }

            powsemps.Clear();
            powsemps = new List<Grid>();

            // Grids here are a fixed 300 units wide, unlike the other two lists.
            if (powsemp.ItemTemplate == null)
            {
                powsemp.ItemTemplate = new DataTemplate(() =>
                {
                    var hlTemp = new Grid
                    {
                        ColumnSpacing = 1,
                        BackgroundColor = Colors.Gray,
                        Margin = new Thickness(0, 0, 20, 0),
                        WidthRequest = 300
                    };

                    hlTemp.BindingContextChanged += HlTemp1_BindingContextChanged;
                    foreach (DataColumn col in dt.Columns)
                    {
                        var label = new Label
                        {
                            Margin = new Thickness(0, 0.5, 0, 0.5),
                            Padding = new Thickness(10, 0, 10, 0),
                        };

                        label.SetBinding(Label.TextProperty, "[" + col.ColumnName + "]");

                        hlTemp.Add(label, dt.Columns.IndexOf(col), 0);
                    }
                    powsemps.Add(hlTemp);
                    return hlTemp;
                });
            }

            if (dt.Columns.Count > 0)
            {
                var rowHeader = dt.NewRow();
                foreach (DataColumn col in dt.Columns)
                {
                    rowHeader[col.ColumnName] = col.ColumnName;
                }
                dt.Rows.InsertAt(rowHeader, 0);
            }
            powsemp.ItemsSource = dt.AsEnumerable();
        }
        catch (Exception ex)
        {
            var s = ex.Message;
        }
    }

    /// <summary>
    /// Searches for employees by the company, the criterio name as the seed, and the operators-only
    /// flag. The results are shown in searchresult, where taps go to the operator handler.
    /// </summary>
    private void buscar_Clicked(object sender, EventArgs e)
    {
        // The seed is the Nombre column of the chosen criterio, or an empty string when none is
        // chosen.
        var cnnCommand = new CapaDeNegocio.CapaDeNegocio
        {
            dataCommand = new Dictionary<string, object>
                {
                    { "iCmpId", empresa.SelectedItem != null ? ((DataRow)empresa.SelectedItem)["cmp_id"].ToString() : "0" },
                    { "sSeed", criterio.SelectedItem != null ? ((DataRow)criterio.SelectedItem)["Nombre"].ToString() : "" },
                    { "iUsrId", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() },
                    { "iOps", solooperadores.IsChecked ? 1 : -1 },
                    { "iActive", 1 }
                },
            commandText = "employee_get"
        };
        var ds = cnnCommand.ProcesarSolicitudes();
        var dt = new DataTable();

        foreach (DataColumn col in ds.Columns)
        {
            dt.Columns.Add(new DataColumn(col.ColumnName));
        }

        foreach (DataRow row in ds.Rows)
        {
            dt.Rows.Add();
            foreach (DataColumn col in ds.Columns)
            {
                dt.Rows[ds.Rows.IndexOf(row)][col.ColumnName] = row[col.ColumnName].ToString();
            }
        }

        searchemps.Clear();
        searchemps = new List<Grid>();

        // As in the other lists, the template is built once, captures the first search's columns,
        // and registers each of its grids in searchemps.
        if (searchresult.ItemTemplate == null)
        {
            searchresult.ItemTemplate = new DataTemplate(() =>
            {
                var hlTemp = new Grid
                {
                    ColumnSpacing = 1,
                    BackgroundColor = Colors.Gray,
                    Margin = new Thickness(0, 0, 20, 0)
                };

                hlTemp.BindingContextChanged += HlTemp2_BindingContextChanged;
                foreach (DataColumn col in dt.Columns)
                {
                    var label = new Label
                    {
                        Margin = new Thickness(0, 0.5, 0, 0.5),
                        Padding = new Thickness(10, 0, 10, 0),
                    };

                    label.SetBinding(Label.TextProperty, "[" + col.ColumnName + "]");

                    hlTemp.Add(label, dt.Columns.IndexOf(col), 0);
                }
                searchemps.Add(hlTemp);
                return hlTemp;
            });
        }

        if (dt.Columns.Count > 0)
        {
            var rowHeader = dt.NewRow();
            foreach (DataColumn col in dt.Columns)
            {
                rowHeader[col.ColumnName] = col.ColumnName;
            }
            dt.Rows.InsertAt(rowHeader, 0);
        }
        searchresult.ItemsSource = dt.AsEnumerable();
    }

    /// <summary>
    /// Repaints every search grid white, gives each label the shared operator recognizer, and
    /// styles grid 0 as a black, bold header.
    /// </summary>
    private void HlTemp2_BindingContextChanged(object? sender, EventArgs e)
    {
        foreach (var grid in searchemps)
        {
            foreach (View labelGrid in grid)
            {
                var label = ((Label)labelGrid);
                label.BackgroundColor = Colors.White;
                // The count check attaches the recognizer only once per label, even though this
                // pass runs again every time a grid's binding context changes.
                if (label.GestureRecognizers.Count == 0)
                {
                    label.GestureRecognizers.Add(opSelect);
                }
            }
        }

        // Grid 0 is the first grid the template created, which is taken to be the header row.
        foreach (Label label in searchemps[0])
        {
            label.BackgroundColor = Colors.Black;
            label.TextColor = Colors.White;
            label.FontAttributes = FontAttributes.Bold;
        }
    }

    /// <summary>
    /// Styling pass for the attendance list: every grid is painted white, tap selection is attached
    /// to unmarked labels, and grid 0 is styled as the header. A row highlighted in blue is turned
    /// back to white when this pass runs.
    /// </summary>
    private void HlTemp_BindingContextChanged(object? sender, EventArgs e)
    {
        foreach (var grid in empAtendances)
        {
            foreach (View labelGrid in grid)
            {
                var label = ((Label)labelGrid);
                label.BackgroundColor = Colors.White;
                if (label.GestureRecognizers.Count == 0)
                {
                    label.GestureRecognizers.Add(empSelect);
                }
            }
        }

        foreach (Label label in empAtendances[0])
        {
            label.BackgroundColor = Colors.Black;
            label.TextColor = Colors.White;
            label.FontAttributes = FontAttributes.Bold;
        }

    }

    /// <summary>
    /// Styling pass for the pow list, which works like the other two but attaches gruaSelect.
    /// </summary>
    private void HlTemp1_BindingContextChanged(object? sender, EventArgs e)
    {
        foreach (var grid in powsemps)
        {
            foreach (View labelGrid in grid)
            {
                var label = ((Label)labelGrid);
                label.BackgroundColor = Colors.White;
                if (label.GestureRecognizers.Count == 0)
                {
                    label.GestureRecognizers.Add(gruaSelect);
                }
            }
        }

        foreach (Label label in powsemps[0])
        {
            label.BackgroundColor = Colors.Black;
            label.TextColor = Colors.White;
            label.FontAttributes = FontAttributes.Bold;
        }
    }

    /// <summary>
    /// Sends one save command for each non-header row in dtemployees, then reloads the list from
    /// the server.
    /// </summary>
    private void guardarbtn_Clicked(object sender, EventArgs e)
    {
        var cnnCommand = new CapaDeNegocio.CapaDeNegocio();

        // One timestamp is taken once and sent with every row, so all rows in a single save share
        // it.
        var pdt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        foreach (DataRow row in dtemployees.Rows)
        {
            // Skips the header row, whose column 0 holds the column name "Id".
            if (row[0].ToString() != "Id")
            {
                // Columns are read by position: 0 is the employee id, 2 is the pow value sent as
                // dEconomy, 3 is the start and 4 is the end.
                cnnCommand.dataCommand = new Dictionary<string, object>
                {
                    { "iCmpId", empresa.SelectedItem != null ? ((DataRow)empresa.SelectedItem)["cmp_id"].ToString() : "0" },
                    { "dtDate", fecha.Date?.ToString("yyyy-MM-dd") },
                    { "pStart", row[3].ToString() },
                    { "pEnd", row[4].ToString() },
                    { "iEmpId", row[0].ToString() },
                    { "dEconomy", row[2].ToString() },
                    { "iUsrId", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() },
                    { "Pdt", pdt }
                };
                // The same command object is reused for each row, with its parameters replaced
                // before each call.
                cnnCommand.commandText = "employe_save_attendance_time";
                cnnCommand.ProcesarSolicitudes();
            }
        }
        // The reload rebuilds the table from stored data, so the view shows what was actually
        // saved.
        employee_get_attendance_time();
    }

    /// <summary>
    /// Deletes the attendance of the selected employee for the chosen date and reloads the list.
    /// Nothing happens when no attendance row is selected.
    /// </summary>
    private void eliminarbtn_Clicked(object sender, EventArgs e)
    {
        if (labelEMPSelected == null)
        {
            return;
        }

        var cnnCommand = new CapaDeNegocio.CapaDeNegocio
        {
            dataCommand = new Dictionary<string, object>
                {
                    { "dtDate", fecha.Date?.ToString("yyyy-MM-dd") },
                    { "iEmpId", ((Label)((Grid)labelEMPSelected.Parent).Children[0]).Text },
                    { "iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
                },
            commandText = "employee_delete_attendance_time"
        };
        cnnCommand.ProcesarSolicitudes();
        employee_get_attendance_time();
    }

    /// <summary>
    /// Toggling operators-only reloads the criterio picker with iOps set to 1 or -1.
    /// </summary>
    private void solooperadores_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        employee_get();
    }
}
