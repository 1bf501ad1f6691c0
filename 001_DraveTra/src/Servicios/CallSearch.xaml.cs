/*
 * Searches the recordings FTP server for call recordings, lists the matches in resultsgrv and
 * downloads one when its row is double tapped. The BUSCAR button, Enter in any of the three
 * entries, and Enter in hora all run calsearchentry_Completed. That handler turns the entries into
 * a dash-separated code, splits it into extensionSearch and valSearch, fills a new dt through the
 * recursive SearchFileR and binds dt's rows. Every row shares the tapgr recognizer, which passes
 * the row's recording path to DownloadFileR. A CalendarView added at load keeps its selected date
 * and hora's text in step.
 */
using CalendarView.MAUI;
using System.Data;
using System.Net;


namespace DraveTra.Servicios;

public partial class CallSearch : ContentView
{
    /// <summary>
    /// Must be set before Loaded fires, because CallSearch_Load calls it; the result height is also
    /// computed from its Height and its VerMenus button.
    /// </summary>
    public Usuarios.Ds_Inicio dsinicio { get; set; }

    /// <summary>
    /// Replaced on every search. SearchFileR adds rows to it, and the row template reads its
    /// columns to build one label per column.
    /// </summary>
    private DataTable dt {get; set; }

    public CallSearch()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Makes the setup below run only on the first Loaded, so the handlers are not subscribed twice
    /// and no second calendar is added.
    /// </summary>
    bool recargarPagina = true;
    private void CallSearch_Load(object sender, EventArgs e)
    {
        if(recargarPagina)
        {
            dsinicio.CreateTaskBarWindow(this, "BUSQUEDA LLAMADAS");

            // Subscribed once here; the row template attaches this same recognizer to every row,
            // so one handler serves all results.
            tapgr.Tapped += Tapgr_Tapped;

            CalendarView.MAUI.CalendarView calendario = new CalendarView.MAUI.CalendarView();
            calendario.SelectionChanged += Calhora1_SelectionChanged;
            calendario.IsVisible = false;
            // The calendar becomes Children[1] of hora1, after the hora entry. The hora handlers
            // and the 📅 tap all reach it by that index, so nothing may be inserted before it.
            hora1.Children.Add(calendario);

            // The "dd/MM/yyyy HH:mm" form is exactly 16 characters, which is hora's MaxLength.
            hora.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

            Window.SizeChanged += Window_SizeChanged;
            recargarPagina = false;
        }
    }

    /// <summary>
    /// The Border around the results gets the host height minus the VerMenus button, the search bar
    /// and a 40 margin; for example 900 - 50 - 60 - 40 = 750.
    /// </summary>
    private void Window_SizeChanged(object sender, EventArgs e)
    {
        ((View)resultsgrv.Parent.Parent).HeightRequest = dsinicio.Height - (dsinicio.FindByName("VerMenus") as ImageButton).Height - callsbarcontrols.Height - 40;
    }

    private void Calhora1_SelectionChanged(object sender, EventArgs e)
    {
        CalendarView.MAUI.CalendarView cal = (CalendarView.MAUI.CalendarView)sender;
        // Keeps the picked day but takes the time of day from the moment of selection.
        hora.Text = cal.SelectedDate.Value.ToString("dd/MM/yyy "+DateTime.Now.ToString("HH:mm"));
        cal.IsVisible = false;
    }

    int tapg = 0;
    TapGestureRecognizer tapgr = new TapGestureRecognizer();
    /// <summary>
    /// Double-tap detection: the first tap sets tapg to 1, and a second tap within 700 ms finds 1
    /// and downloads. Each tap resets the count to 0 after its delay. Children[0] is the GRABACION
    /// label, which holds the full FTP path.
    /// </summary>
    private async void Tapgr_Tapped(object sender, TappedEventArgs e)
    {
        HorizontalStackLayout hsl = (HorizontalStackLayout)sender;
        if (tapg == 1)
        {
            DownloadFileR(((Label)hsl.Children[0]).Text);
        }
        tapg++;
        await Task.Delay(700);
        tapg = 0;
    }
    /// <summary>
    /// Set by calsearchentry_Completed and read by every level of the SearchFileR recursion.
    /// </summary>
    string valSearch = "";
    string extensionSearch = "";
    /// <summary>
    /// The last code built from the extension and hora, so that it is built again while the user
    /// has typed no other.
    /// </summary>
    string codigoArmado = "";
    private async void calsearchentry_Completed(object sender, EventArgs e)
    {
        // With no code typed, or the one built last, one is built from the extension and hora;
        // extension 111 with time 07:30 gives "111-yyyyMMdd-0730". With no valid date in hora it
        // is the extension alone, so the prompt below asks for the date.
        if ((string.IsNullOrEmpty(calsearchentry.Text) || calsearchentry.Text == codigoArmado) && !string.IsNullOrEmpty(extension.Text))
        {
            calsearchentry.Text = codigoArmado = extension.Text + (DateTime.TryParse(hora.Text, out DateTime fechaHora) ? "-" + fechaHora.ToString("yyyyMMdd-HHmm") : "");
        }
        if(!string.IsNullOrEmpty(calsearchentry.Text))
        {
            // The number of dashes picks the mode: two means EXT-DATE-TIME, one means EXT plus a
            // single fragment, and anything else shows a prompt.
            var guiones = 0;
            for(int i=0;i<calsearchentry.Text.Length;i++)
            {
                if (calsearchentry.Text[i].ToString() == "-")
                {
                    guiones++;
                }
            }
            if (guiones == 2)
            {
                // For "111-yyyyMMdd-0730", valSearch becomes "yyyyMMdd-0730" and extensionSearch
                // becomes "111".
                valSearch = calsearchentry.Text.Split('-')[1] + "-" + calsearchentry.Text.Split('-')[2];
                extensionSearch = calsearchentry.Text.Split('-')[0];
                dt = new DataTable();
                // GRABACION must stay the first column so that its label is Children[0], the one
                // Tapgr_Tapped reads.
                dt.Columns.Add("GRABACION");
                dt.Columns.Add("EXTENSION");
                // Runs synchronously, so every row is in dt before ItemsSource is set below.
                SearchFileR("ftp://203.0.113.9");

                // Built only on the first search. The lambda reads the dt field when it creates
                // rows, so it sees the current table, whose columns are the same on every search.
                if (resultsgrv.ItemTemplate == null)
                {
                    resultsgrv.ItemTemplate = new DataTemplate(() =>
                    {
                        var horizontalStackLayout = new HorizontalStackLayout();
                        foreach (DataColumn column in dt.Columns)
                        {
                            var label = new Label
                            {
                                Padding = new Thickness(10, 5, 10, 5)
                            };
                            // The "[GRABACION]" path indexes the Dictionary<string,string> items
                            // built from dt below.
                            label.SetBinding(Label.TextProperty, $"[{column.ColumnName}]");
                            horizontalStackLayout.Children.Add(label);
                            
                        }
                        horizontalStackLayout.GestureRecognizers.Add(tapgr);
                        return horizontalStackLayout;
                    });
                }
                // Asignar la lista al CollectionView
                resultsgrv.ItemsSource = dt.AsEnumerable()
                                .Select(row => dt.Columns.Cast<DataColumn>()
                                .ToDictionary(col => col.ColumnName, col => row[col.ColumnName].ToString()))
                                .ToList();
            }
            else if (guiones == 1)
            {
                // With one dash, such as "111-yyyyMMdd", only the date part is matched, so every
                // recording of that day is a candidate.
                valSearch = calsearchentry.Text.Split('-')[1]??"";
                extensionSearch = calsearchentry.Text.Split('-')[0];
                dt = new DataTable();
                dt.Columns.Add("GRABACION");
                dt.Columns.Add("EXTENSION");
                SearchFileR("ftp://203.0.113.9");

                if (resultsgrv.ItemTemplate == null)
                {
                    resultsgrv.ItemTemplate = new DataTemplate(() =>
                    {
                        var horizontalStackLayout = new HorizontalStackLayout();
                        foreach (DataColumn column in dt.Columns)
                        {
                            var label = new Label
                            {
                                Padding = new Thickness(10, 5, 10, 5)
                            };
                            label.SetBinding(Label.TextProperty, $"[{column.ColumnName}]");
                            horizontalStackLayout.Children.Add(label);
                        }
                        horizontalStackLayout.GestureRecognizers.Add(tapgr);
                        return horizontalStackLayout;
                    });
                }
                // Asignar la lista al CollectionView
                resultsgrv.ItemsSource = dt.AsEnumerable()
                                .Select(row => dt.Columns.Cast<DataColumn>()
                                .ToDictionary(col => col.ColumnName, col => row[col.ColumnName].ToString()))
                                .ToList();

                ((View)resultsgrv.Parent.Parent).HeightRequest = dsinicio.Height - (dsinicio.FindByName("VerMenus") as ImageButton).Height - callsbarcontrols.Height - 40;
            }
            else
            {
                // Reached for zero dashes or more than two.
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet("DEBES AGREGAR LA FECHA Y HORA DE BUSQUEDA", "BUSCADOR DE GRABACIONES", "OK");
            }
        }
        else
        {
            // Reached only when both the search code and the extension are empty.
            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("BUSQUEDA LLAMADAS", "PARA PODER REALIZAR UNA BUSQUEDA DE GRABACIONES, DEBES AGREGAR UNA EXTENSION TELEFONICA VALIDA.", "OK");
        }
    }

    /// <summary>
    /// NLST returns the names in directory lineP. A name that contains valSearch, ignoring case, is
    /// added when its second dash-separated field equals extensionSearch; an extensionSearch of "0"
    /// accepts every extension. Any FTP error ends the listing of that path and keeps the rows
    /// already added.
    /// </summary>
    private void SearchFileR(string lineP)
    {
        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(lineP.Replace("203.0.113.9", Environment.GetEnvironmentVariable("DRAVETRA_FTP_SERVER") ?? "203.0.113.9"));
            request.UseBinary = true;
            request.Method = "NLST";
            request.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");

            request.KeepAlive = false;
            request.UsePassive = false; // Cambia según tu configuración de red

            using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    if (line.ToUpper().Contains(valSearch.ToUpper()))
                    {
                        try
                        {
                            if (extensionSearch != "0")
                            {
                                if (line.Split('-')[1] == extensionSearch)
                                {
                                    dt.Rows.Add(lineP + "/" + line, line.Split('-')[1]);
                                }
                            }
                            else
                            {
                                dt.Rows.Add(lineP + "/" + line, line.Split('-')[1]);
                            }
                        }
                        catch
                        {
                            // A name with no dash makes Split('-')[1] throw, so the row is added
                            // with "S/E" as its extension.
                            dt.Rows.Add(lineP + "/" + line, "S/E");
                        }
                    }
                    // A name without .wav or .txt is treated as a subdirectory and listed
                    // recursively; if it is not one, the nested call's catch absorbs the error.
                    if (!line.Contains(".wav") && !line.Contains(".txt"))
                    {
                        SearchFileR(lineP + "/" + line);
                    }
                    line = sr.ReadLine();
                }
            }
        }
        catch
        { }
    }

    /// <summary>
    /// lineP is the full FTP URL from GRABACION. The whole file is buffered in memory, then written
    /// to UserProfile\Downloads under the last '/' segment of the URL. FileMode.Create overwrites a
    /// file of the same name, and any failure ends silently with no alert.
    /// </summary>
    private void DownloadFileR(string lineP)
    {
        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(lineP.Replace("203.0.113.9", Environment.GetEnvironmentVariable("DRAVETRA_FTP_SERVER") ?? "203.0.113.9"));
            request.UseBinary = true;
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
            request.KeepAlive = false;
            request.UsePassive = false; // Cambia según tu configuración de red
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                responseStream.CopyTo(ms);
                ms.Position = 0;
                using (FileStream file = new FileStream(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")+"/"+lineP.Split('/')[lineP.Split('/').Length-1], FileMode.Create, FileAccess.ReadWrite))
                {
                    file.Write(ms.ToArray(), 0, ms.ToArray().Length);
                    // Shown only after the write succeeds; it is not awaited.
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("REPORTE DE GRABACIONES", "LA GRABACION: "+lineP.Split('/')[lineP.Split('/').Length-1]+" ESTA EN LA CARPETA DE DESCARGAS","OK");
                }
            }
        }
        catch
        { }
    }

    /// <summary>
    /// Enter in hora toggles the calendar and then runs the search.
    /// </summary>
    private void hora_Completed(object sender, EventArgs e)
    {
        ((View)((VerticalStackLayout)hora.Parent).Children[1]).IsVisible = !((View)((VerticalStackLayout)hora.Parent).Children[1]).IsVisible;
        calsearchentry_Completed(calsearchentry, new EventArgs());
    }

    private void hora_Unfocused(object sender, FocusEventArgs e)
    {
        ((View)((VerticalStackLayout)hora.Parent).Children[1]).IsVisible = false;
    }

    /// <summary>
    /// Each keystroke waits 900 ms, then, unless a later keystroke changed hora, parses it. On
    /// success it moves the calendar selection. On failure it restores the calendar's date with the
    /// current time and toggles red five times, about 1.3 s, before ending white. Restoring the text
    /// raises this handler again on valid text.
    /// </summary>
    private async void hora_TextChanged(object sender, TextChangedEventArgs e)
    {
        await Task.Delay(900);
        if (hora.Text != e.NewTextValue)
        {
            return;
        }
        hora.Text.TrimStart(' ').TrimEnd(' ');

        CalendarView.MAUI.CalendarView cal = (CalendarView.MAUI.CalendarView)((VerticalStackLayout)hora.Parent).Children[1];

        try
        {
            cal.SelectedDate = DateTime.Parse(hora.Text);
        }
        catch
        {
            hora.Text = cal.SelectedDate.Value.ToString("dd/MM/yyyy " + DateTime.Now.ToString("HH:mm"));
            for (int i = 0; i < 5; i++)
            {
                hora.BackgroundColor = hora.BackgroundColor == Colors.Red ? Colors.White : Colors.Red;
                await Task.Delay(255);
            }
            hora.BackgroundColor = Colors.White;
        }
    }

    /// <summary>
    /// The 📅 label shows or hides the calendar.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        ((View)((VerticalStackLayout)hora.Parent).Children[1]).IsVisible = !((View)((VerticalStackLayout)hora.Parent).Children[1]).IsVisible;
    }

    /// <summary>
    /// Runs the same path as Enter in the search entry.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        calsearchentry_Completed(calsearchentry, new EventArgs());
    }

    /// <summary>
    /// Runs the search, so the code can be built from the extension and hora.
    /// </summary>
    private void extension_Completed(object sender, EventArgs e)
    {
        calsearchentry_Completed(calsearchentry, new EventArgs());
    }
}
