/*
 * Holds the state fields and input handlers of a service capture page. SeleccionItems turns free
 * text into a picker selection by matching its words against item descriptions. CalculateTotal1
 * sends the parsed cost, record id and client id to the calculateTotal1 business command and
 * copies the returned amounts into the form; it runs when the cost loses focus or the extended
 * total changes. The map buttons build a Google Maps search from the address fields, open it in a
 * new window and poll it in the background until a coordinates value can be stored in the URL
 * field.
 */
using CapaDeNegocio;
using HtmlAgilityPack;
using DraveTra.WebPortales;
using System.Data;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using System.Net.Mail;


namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    /// <summary>
    /// Compared with "5", "7" and "44" in CalculateTotal1, where those clients get zero cost and
    /// extra; also handed to the clipboard helper.
    /// </summary>
    public string client_id;
    /// <summary>
    /// Starts at -1 until assigned and is sent as iEntryId to the calculateTotal1 command.
    /// </summary>
    public int Pentry_id = -1;
    public DataRow ClientData;
    public bool showAlerts = true;
    bool RecargarPagina = true;
    public string sExtras;
    public string damnt;
    public bool DeWhatsapp;
    public string _windowsTitle;
    NavegadorWeb navegador;
    /// <summary>
    /// Replaced by a new instance on each press of the copy button.
    /// </summary>
    ServiceDataClipboardClase servDTClase;
    string Pentry_expedienteOld;
    int clickop, cntlogoclient, nEditorTap;
    List<string> zonasLocales = new List<string>();
    List<List<object>> HistorialCambios = new List<List<object>>();
    public List<Fallas> sugerenciasFalla;
    public List<Autorizacion> sugerenciasAutoriza;
    public List<Vehiculos> sugerenciasVehiculo;
    public List<Operadores> sugerenciaOperadores;
    public List<Gruas> sugerenciaGruas;
    public List<Colonies> sugerenciasColoniaOrigen;
    public List<Colonies> sugerenciasColoniaDestino;
    public List<Streets> sugerenciasCalleOrigen;
    public List<Streets> sugerenciasCalleDestino;

    /// <summary>
    /// Navigated and Destroying handlers for the destination map window, attached in
    /// mapadestino_Clicked; their bodies run nothing.
    /// </summary>
    private void Navegadorgmt_Navigateddestino(object sender, WebNavigatedEventArgs e)
    {
    }

    private void Ventgmt_Destroyingdestino(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Same pair for the origin map window, attached in mapaorigen_Clicked.
    /// </summary>
    private void Navegadorgmt_Navigatedorigen(object sender, WebNavigatedEventArgs e)
    {
    }

    private void Ventgmt_Destroyingorigen(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// async void, so callers go on before the alert is dismissed; only mensaje is shown.
    /// </summary>
    private async void AlertSuccessFailure(string mensaje, int tipo)
    {
        await DisplayAlert("GRUAS DORBENO", mensaje, "OK");
    }

    /// <summary>
    /// For the named picker, splits valor on spaces, keeps words over a minimum length and, for
    /// each, adds the first item whose text matches the word. One hit is selected directly; several
    /// hits are narrowed by checking which full description occurs in valor. Any exception, such as
    /// no hits, an ItemsSource of another type or a null valor, is swallowed and leaves the picker
    /// as it was.
    /// </summary>
    public void SeleccionItems(string nameControl, string valor)
    {
        try
        {

            // An unknown nameControl matches no case and nothing changes.
            switch (nameControl)
            {
                case "Pentry_brand_id":
                    List<Brands> brand_src = Pentry_brand_id.ItemsSource as List<Brands>;

                    // Split on single spaces, so repeated spaces yield empty words, which the test
                    // below drops.
                    var palabrasmarca = valor.Split(' ');

                    var brand_item_add = new List<Brands>();
                    foreach (var palabra in palabrasmarca)
                    {
                        // Each case has its own minimum: more than 1 character here and for
                        // arrival time, 2 for model, 3 for color and 4 for municipalities and
                        // subaccount.
                        if (palabra != "" & palabra.Length > 1)
                        {

                            // Commas are removed before the prefix test, so "ABC," matches an item
                            // starting with "ABC". One item can be added once per word that hits
                            // it, which also pushes Count above 1.
                            var encontrado = brand_src.FirstOrDefault(item => item.brand_dx.StartsWith((palabra).Replace(",","")));

                            if (encontrado != null)
                                brand_item_add.Add(encontrado);
                        }
                    }
                    // With several hits, each one whose full description occurs in valor is
                    // selected in turn, so the last such hit in word order wins; if none occurs in
                    // full, the selection stays as it was.
                    if (brand_item_add.Count > 1)
                    {
                        foreach (var itemont in brand_item_add)
                        {
                            if (valor.Contains(itemont.brand_dx))
                                Pentry_brand_id.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        // A single hit is selected; with no hits [0] throws and the final catch
                        // leaves the picker unchanged.
                        Pentry_brand_id.SelectedItem = brand_item_add[0];
                    }
                    break;

                case "Pentry_color":
                    List<Colores> color_src = Pentry_color.ItemsSource as List<Colores>;

                    var palabrasclr = valor.Split(' ');

                    var color_item_add = new List<Colores>();
                    foreach (var palabra in palabrasclr)
                    {
                        if (palabra != "" & palabra.Length > 3)
                        {
                            var encontrado = color_src.FirstOrDefault(item => item.color_dx.StartsWith(palabra.Replace(",", "")));

                            if (encontrado != null)
                                color_item_add.Add(encontrado);
                        }
                    }
                    if (color_item_add.Count > 1)
                    {
                        foreach (var itemont in color_item_add)
                        {
                            if (valor.Contains(itemont.color_dx))
                                Pentry_color.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        Pentry_color.SelectedItem = color_item_add[0];
                    }
                    break;

                case "Pentry_modelo":
                    List<Años> modelo_src = Pentry_modelo.ItemsSource as List<Años>;

                    var palabras0 = valor.Split(' ');

                    var modelo_item_add = new List<Años>();
                    foreach (var palabra in palabras0)
                    {
                        if (palabra != "" & palabra.Length > 2)
                        {
                            var encontrado = modelo_src.FirstOrDefault(item => item.entry_modelo.StartsWith(palabra.Replace(",", "")));

                            if (encontrado != null)
                                modelo_item_add.Add(encontrado);
                        }
                    }
                    if (modelo_item_add.Count > 1)
                    {
                        foreach (var itemont in modelo_item_add)
                        {
                            if (valor.Contains(itemont.entry_modelo))
                                Pentry_modelo.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        Pentry_modelo.SelectedItem = modelo_item_add[0];
                    }
                    break;

                case "Pentry_municipio_dx":
                    List<Cities> municipio_src = Pentry_municipio_dx.ItemsSource as List<Cities>;

                    var palabras = valor.Split(' ');

                    var municipio_item_add = new List<Cities>();
                    foreach (var palabra in palabras)
                    {
                        if (palabra != "" & palabra.Length > 4)
                        {
                            // Municipalities match with Contains instead of StartsWith, so a word
                            // can hit anywhere in the city name.
                            var encontrado = municipio_src.FirstOrDefault(item => item.city_dx.Contains(palabra.Replace(",", "")));

                            // Example: for valor "GARCIA CENTRO" the word GARCIA could first hit
                            // SAN PEDRO GARZA GARCIA by Contains; because valor has GARCIA but not
                            // that full name, the search is redone with StartsWith. The test looks
                            // at the whole valor, so StartsWith then applies to every word of it.
                            if(valor.Contains("GARCIA") & !valor.Contains("SAN PEDRO GARZA GARCIA"))
                            {
                                encontrado = municipio_src.FirstOrDefault(item => item.city_dx.StartsWith(palabra.Replace(",", "")));;
                            }

                            if (encontrado != null) 
                                municipio_item_add.Add(encontrado);
                        }
                    }
                    if (municipio_item_add .Count >1 )
                    {
                        foreach(var itemont  in municipio_item_add)
                        {
                            if (valor.Contains(itemont.city_dx))
                            Pentry_municipio_dx.SelectedItem  = itemont;
                        }
                    }
                    else
                    {
                        Pentry_municipio_dx.SelectedItem = municipio_item_add[0];
                    }
                    break;
                
                case "Pentry_d_municipio_dx":
                    List<Cities> municipio_src1 = Pentry_d_municipio_dx.ItemsSource as List<Cities>;

                    var palabras1 = valor.Split(' ');

                    var municipio_item_add1 = new List<Cities>();
                    foreach (var palabra in palabras1)
                    {
                        if (palabra != "" & palabra.Length > 4)
                        {
                            var encontrado = municipio_src1.FirstOrDefault(item => item.city_dx.Contains(palabra.Replace(",", "")));

                            if (valor.Contains("GARCIA") & !valor.Contains("SAN PEDRO GARZA GARCIA"))
                            {
                                encontrado = municipio_src1.FirstOrDefault(item => item.city_dx.StartsWith(palabra.Replace(",", "")));
                            }

                            if (encontrado != null)
                                municipio_item_add1.Add(encontrado);
                        }
                    }
                    if (municipio_item_add1.Count > 1)
                    {
                        foreach (var itemont in municipio_item_add1)
                        {
                            if (valor.Contains(itemont.city_dx))
                                Pentry_d_municipio_dx.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        Pentry_d_municipio_dx.SelectedItem = municipio_item_add1[0];
                    }
                    break;

                case "Pentry_tiempo_arribo_id":
                    List<TAs> tiempoarribo_src = Pentry_tiempo_arribo_id.ItemsSource as List<TAs>;

                    var palabrastiempo = valor.Split(' ');

                    var tiempoarribo_item_add = new List<TAs>();
                    foreach (var palabra in palabrastiempo)
                    {
                        if (palabra != "" & palabra.Length > 1)
                        {
                            // Arrival times match with Contains and, unlike the cases above, keep
                            // commas in the word.
                            var encontrado = tiempoarribo_src.FirstOrDefault(item => item.ta_dx.Contains(palabra));

                            if (encontrado != null)
                                tiempoarribo_item_add.Add(encontrado);
                        }
                    }
                    if (tiempoarribo_item_add.Count > 1)
                    {
                        foreach (var itemont in tiempoarribo_item_add)
                        {
                            if (valor.Contains(itemont.ta_dx))
                                Pentry_tiempo_arribo_id.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        Pentry_tiempo_arribo_id.SelectedItem = tiempoarribo_item_add[0];
                    }
                    break;

                case "sSubClient":
                    List<SubCuentas> subclient_src = sSubClient.ItemsSource as List<SubCuentas>;

                    var palabrassubcliente = valor.Split(' ');

                    var subcliente_item_add = new List<SubCuentas>();
                    foreach (var palabra in palabrassubcliente)
                    {
                        if (palabra != "" & palabra.Length > 4)
                        {
                            // Subaccounts also match with Contains and keep commas.
                            var encontrado = subclient_src.FirstOrDefault(item => item.Descripcion.Contains(palabra));
                            if (encontrado != null)
                                subcliente_item_add.Add(encontrado);
                        }
                    }
                    if (subcliente_item_add.Count > 1)
                    {
                        foreach (var itemont in subcliente_item_add)
                        {
                            if (valor.Contains(itemont.Descripcion))
                                sSubClient.SelectedItem = itemont;
                        }
                    }
                    else
                    {
                        sSubClient.SelectedItem = subcliente_item_add[0];
                    }
                    break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Opens an image search in the default browser. Index 0 counts as no brand, so only the
    /// vehicle text is used then; a null vehicle text still passes the != "" test and joins as
    /// empty.
    /// </summary>
    private async void imgvehbtn_Clicked(object sender, EventArgs e)
    {
        if(Pentry_brand_id.SelectedIndex>0 || Pentry_vehiculo.Text !="")
        {
            string marca = "";
            if(Pentry_brand_id.SelectedIndex > 0)
            { 
            marca = (Pentry_brand_id.SelectedItem as Brands).brand_dx;
            }
            await Launcher.Default.OpenAsync("https://www.google.com/search?q=" + marca + "%20" + Pentry_vehiculo.Text + "&udm=2&dpr=1");
        }
        
    }

    /// <summary>
    /// Sends the cost to the business layer and fills the amount fields from row 0 of the returned
    /// table. Any exception, including an empty table or an unparsable amount, stops at the catch
    /// and leaves the remaining fields as they were.
    /// </summary>
    private void CalculateTotal1()
    {
        try
        {
            decimal c = decimal .Parse("0.00");
            // Unparsable or null cost text leaves c at 0.
            try { c = decimal.Parse(Pentry_costo.Text); } catch { }


            // For these client ids the cost sent is zero whatever was typed.
            if (client_id == "5" || client_id == "7" || client_id == "44")
            {
                c = decimal.Parse("0.00");
            }




            // Parameters go by name in dataCommand and commandText picks the operation;
            // ProcesarSolicitudes returns the table whose row 0 supplies every value below.
            CapaDeNegocio.CapaDeNegocio oCapaDeNegocio = new CapaDeNegocio.CapaDeNegocio();
            oCapaDeNegocio.dataCommand = new Dictionary<string, object>();
            oCapaDeNegocio.dataCommand.Add("iEntryId", Pentry_id);
            oCapaDeNegocio.dataCommand.Add("dCosto", c);
            oCapaDeNegocio.dataCommand.Add("iClient", client_id);
            oCapaDeNegocio.commandText = "calculateTotal1";
            DataTable datatable = new DataTable();
            datatable = oCapaDeNegocio.ProcesarSolicitudes();

            if (client_id == "5" || client_id == "7" || client_id == "44")
            {
                Pentry_costo.Text = "0";
                Pentry_extra.Text = "0";
            }
            else
            {
                // Costo strips only "$" while the others also strip commas, so "$1,234.50" becomes
                // "1,234.50" here but "1234.50" in the other fields.
                Pentry_costo.Text = datatable.Rows[0]["Costo"].ToString().Replace("$", "");
                Pentry_extra.Text = datatable.Rows[0]["Xtra"].ToString().Replace("$", "").Replace(",", "");
            }

            // Writing this field raises its TextChanged when the text differs, which calls this
            // method again; it settles once the returned text repeats.
            Pentry_xtended_total.Text = datatable.Rows[0]["Xtended"].ToString().Replace("$", "").Replace(",", "");
            Pentry_diferencia.Text = datatable.Rows[0]["Difs"].ToString().Replace("$", "").Replace(",", "");


            subtotal.Text = datatable.Rows[0]["SubTotal"].ToString().Replace("$", "").Replace(",", "");
            iva.Text = datatable.Rows[0]["IVA"].ToString().Replace("$", "").Replace(",", "");
            // Total is recomputed from the two stripped fields with two decimals, for example 1000
            // and 160 give "1160.00"; a parse failure goes to the catch and leaves total as it
            // was.
            total.Text = (decimal.Parse(subtotal.Text) + decimal.Parse(iva.Text)).ToString("0.00");
        }
        catch
        {
        }
    }

    private async void decopiadobtn_Clicked(object sender, EventArgs e)
    {
        // A fresh helper gets this page and the client id before DeCopiado1 runs.
        servDTClase = new ServiceDataClipboardClase();

        servDTClase.serviciosDorbeno = this;
        servDTClase.client_id = client_id;
        servDTClase.DeCopiado1();
    }

    private void Pentry_costo_Unfocused(object sender, FocusEventArgs e)
    {
        CalculateTotal1();
    }

    private void Pentry_xtended_total_TextChanged(object sender, TextChangedEventArgs e)
    {
        CalculateTotal1();
    }

    /// <summary>
    /// Trims outer spaces and collapses double spaces in one pass, so four spaces become two. After
    /// 300 ms, if no suggestion in autorizacoll is selected, the container is moved behind other
    /// content and the list hidden; a layout that is not a VerticalStackLayout makes the cast
    /// throw, which is ignored.
    /// </summary>
    private async void Pentry_autoriza_Unfocused(object sender, FocusEventArgs e)
    {

        if (!String.IsNullOrEmpty(Pentry_autoriza.Text))
        {
            Pentry_autoriza.Text = Pentry_autoriza.Text.TrimStart(' ').TrimEnd(' ').Replace("  ", " ");
        }
        try
        {
            await Task.Delay(300);
            if (autorizacoll.SelectedItem == null)
            {
                ((VerticalStackLayout)Pentry_autoriza.Parent.Parent.Parent).ZIndex = -10;
                autorizacoll.IsVisible = false;
            }
        }
        catch
        { }
    }

    private void portalIA_Toggled(object sender, ToggledEventArgs e)
    {
        // Keeps portalvals opposite to portalIA.
        portalvals.IsToggled = !portalIA.IsToggled;
    }
        /// <summary>
        /// URL choice: the saved destination URL, then the typed destination, then municipality,
        /// colonia and street joined with '+'; if none apply, the plain maps address opens. Null
        /// texts become "" first so the comparisons work, and an empty municipality picker is set
        /// to index 0.
        /// </summary>
        private void mapadestino_Clicked(object sender, EventArgs e)
    {
        string urlmapa = "https://google.com/maps";
        if (Pentry_destino.Text == null)
        {
            Pentry_destino.Text = "";
        }
        if (this.Pentry_d_municipio_dx.SelectedItem == null)
        {
            this.Pentry_d_municipio_dx.SelectedIndex = 0;
        }
        if (Pentry_d_colonia_dx.Text == null)
        {
            Pentry_d_colonia_dx.Text = "";
        }
        if (Pentry_d_calle_dx.Text == null)
        {
            Pentry_d_calle_dx.Text = "";
        }
        if (Pentry_destino_url.Text == null)
        {
            Pentry_destino_url.Text = "";
        }

       
        
        if (Pentry_destino_url.Text != "")
        {
            urlmapa = Pentry_destino_url.Text;
        }
        else if (Pentry_destino.Text != "")
        {
            urlmapa = "https://google.com/maps/search/@/" + Pentry_destino.Text;
        }
        else if (this.Pentry_d_municipio_dx.SelectedIndex > 0 || Pentry_d_colonia_dx.Text != "" | Pentry_d_calle_dx.Text != "")
        {
            // Reached when municipality index is above 0 or colonia or street is non-empty; |
            // binds tighter than ||, and index 0 with empty colonia and street keeps the default
            // address.
            string Municipio = "";
            try
            {
                // A failed cast leaves Municipio empty, so the search text starts with '+'.
                Municipio = ((Cities)this.Pentry_d_municipio_dx.SelectedItem).city_dx;
            }
            catch { }
            urlmapa = "https://google.com/maps/search/@/" + Municipio + "+" + Pentry_d_colonia_dx.Text + "+" + Pentry_d_calle_dx.Text;
        }


        NavegadorWeb view = new NavegadorWeb();
        // The WebView is looked up by name in the new view's markup.
        WebView navegadorgmt = (WebView)view.FindByName("navegadorwebgmt");

        navegadorgmt.Source = urlmapa;
        
        Microsoft.Maui.Controls.Window newWindow = new Microsoft.Maui.Controls.Window
        {
            Page = view
        };

        string urlcords = "";

        navegadorgmt.Navigated += Navegadorgmt_Navigateddestino;
        newWindow.Destroying += Ventgmt_Destroyingdestino;
        Application.Current.OpenWindow(newWindow);
        // Background poll: every 800 ms it runs a script on the main thread reading the content of
        // the third meta element in a result container. The loop repeats only while urlcords is
        // exactly "": a non-empty value ends it after the steps below, a null script result ends
        // it too, and an exception keeps it polling. The loop does not check the window's state.
        Task.Run(async () =>
        {
            while (urlcords == "")
            {
                await Task.Delay(800);
                try
                {
                    var task2 = MainThread.InvokeOnMainThreadAsync(() => navegadorgmt.EvaluateJavaScriptAsync("document.getElementById('rcnt').getElementsByClassName('ikdsTc')[0].getElementsByTagName('meta')[2].content"));
                    // Result blocks this background thread until the main thread has run the
                    // script.
                    var cords = task2.Result;
                    if (!string.IsNullOrEmpty(cords)) MainThread.BeginInvokeOnMainThread(() => Pentry_destino_url.Text = "https://google.com/maps/search/" + cords);
                    urlcords = cords;
                    await Task.Delay(3000);
                    if (!string.IsNullOrEmpty(urlcords))
                    {
                        // Reads the field back, strips the prefix, escapes & as &amp; and restores
                        // the prefix, so a value a&b becomes a&amp;b.
                        MainThread.BeginInvokeOnMainThread(() => Pentry_destino_url.Text = "https://google.com/maps/search/" + Pentry_destino_url.Text.Replace("https://google.com/maps/search/", "").Replace("&", "&amp;"));
                        HtmlDocument document = new HtmlDocument();


                        try
                        {
                            HttpClient oHttpClient = new HttpClient();
                            // Fetches a fixed short link synchronously and scans the script nodes
                            // the XPath selects; SelectNodes gives null when none match, which the
                            // outer catch absorbs.
                            document.LoadHtml(oHttpClient.GetStringAsync("https://maps.app.goo.gl/nsgZsQA82Untrq4o9").Result);
                            foreach (HtmlAgilityPack.HtmlNode node in document.DocumentNode.SelectNodes("//script [contains(@nonce,a)]"))
                            {
                                try
                                {
                                    // Example: after APP_INITIALIZATION_STATE and past the
                                    // "Tmw9oc": marker, text like [x,["p","q"]] is cut after the
                                    // next ",[" and before the first "]" to "p","q", then quotes
                                    // are dropped, leaving p,q in urlcords. A node without a
                                    // marker throws on [1] and the next node is tried; break stops
                                    // at the first success.
                                    var text = node.InnerHtml.Split(new[] { "APP_INITIALIZATION_STATE" }, StringSplitOptions.None)[1];
                                    text = "APP_INITIALIZATION_STATE" + text;

                                    var form1 = text.Split(new[] { "\"Tmw9oc\":" }, StringSplitOptions.None)[1];
                                    var form2 = form1.Split(new[] { ",[" }, StringSplitOptions.None)[1];
                                    var form3 = form2.Split(new[] { "]" }, StringSplitOptions.None)[0];
                                    urlcords = form3.Replace("\"", "");
                                    break;
                                }
                                catch
                                { }
                            }
                        }
                        catch { }


                    }
                }
                catch
                { }
            }
        });
    }

    /// <summary>
    /// Origin counterpart of mapadestino_Clicked with the same URL choice, null handling and
    /// background polling, using the location, origin municipality, colonia, street and origin URL
    /// fields.
    /// </summary>
    private void mapaorigen_Clicked(object sender, EventArgs e)
    {

        string urlmapa = "https://google.com/maps";
        if (Pentry_ubicacion.Text == null)
        {
            Pentry_ubicacion.Text = "";
        }
        if (this.Pentry_municipio_dx.SelectedItem == null)
        {
            this.Pentry_municipio_dx.SelectedIndex = 0;
        }
        if (Pentry_colonia_dx.Text == null)
        {
            Pentry_colonia_dx.Text = "";
        }
        if (Pentry_calle_dx.Text == null)
        {
            Pentry_calle_dx.Text = "";
        }
        if (Pentry_origen_url.Text == null)
        {
            Pentry_origen_url.Text = "";
        }



        if (Pentry_origen_url.Text != "")
        {
            urlmapa = Pentry_origen_url.Text;
        }
        else if (Pentry_ubicacion.Text != "")
        {
            urlmapa = "https://google.com/maps/search/@/" + Pentry_ubicacion.Text;
        }
        else if (this.Pentry_municipio_dx.SelectedIndex > 0 || Pentry_colonia_dx.Text != "" | Pentry_calle_dx.Text != "")
        {
            string Municipio = "";
            try
            {
                Municipio = ((Cities)this.Pentry_municipio_dx.SelectedItem).city_dx;
            }
            catch { }
            urlmapa = "https://google.com/maps/search/@/" + Municipio + "+" + Pentry_colonia_dx.Text + "+" + Pentry_calle_dx.Text;
        }


        NavegadorWeb view = new NavegadorWeb();
        WebView navegadorgmt = (WebView)view.FindByName("navegadorwebgmt");

        navegadorgmt.Source = urlmapa;

        Microsoft.Maui.Controls.Window newWindow = new Microsoft.Maui.Controls.Window
        {
            Page = view
        };

        string urlcords = "";

        navegadorgmt.Navigated += Navegadorgmt_Navigatedorigen;
        newWindow.Destroying += Ventgmt_Destroyingorigen;
        Application.Current.OpenWindow(newWindow);
        Task.Run(async () =>
        {
            while (urlcords == "")
            {
                await Task.Delay(800);
                try
                {
                    var task2 = MainThread.InvokeOnMainThreadAsync(() => navegadorgmt.EvaluateJavaScriptAsync("document.getElementById('rcnt').getElementsByClassName('ikdsTc')[0].getElementsByTagName('meta')[2].content"));
                    var cords = task2.Result;
                    if (!string.IsNullOrEmpty(cords)) MainThread.BeginInvokeOnMainThread(() => Pentry_origen_url.Text = "https://google.com/maps/search/" + cords);
                    urlcords = cords;
                    await Task.Delay(3000);
                    if (!string.IsNullOrEmpty(urlcords))
                    {
                        MainThread.BeginInvokeOnMainThread(() => Pentry_origen_url.Text = "https://google.com/maps/search/" + Pentry_origen_url.Text.Replace("https://google.com/maps/search/", "").Replace("&", "&amp;"));
                        HtmlDocument document = new HtmlDocument();


                        try
                        {
                            HttpClient oHttpClient = new HttpClient();
                            document.LoadHtml(oHttpClient.GetStringAsync("https://maps.app.goo.gl/nsgZsQA82Untrq4o9").Result);
                            foreach (HtmlAgilityPack.HtmlNode node in document.DocumentNode.SelectNodes("//script [contains(@nonce,a)]"))
                            {
                                try
                                {
                                    var text = node.InnerHtml.Split(new[] { "APP_INITIALIZATION_STATE" }, StringSplitOptions.None)[1];
                                    text = "APP_INITIALIZATION_STATE" + text;

                                    var form1 = text.Split(new[] { "\"Tmw9oc\":" }, StringSplitOptions.None)[1];
                                    var form2 = form1.Split(new[] { ",[" }, StringSplitOptions.None)[1];
                                    var form3 = form2.Split(new[] { "]" }, StringSplitOptions.None)[0];
                                    urlcords = form3.Replace("\"", "");
                                    break;
                                }
                                catch
                                { }
                            }
                        }
                        catch { }


                    }
                }
                catch
                { }
            }
        });
    }

    /// <summary>
    /// Trims outer spaces. With no suggestion picked, hides the list, raises the row's ZIndex to 10
    /// where the other address handlers use -10, and runs Pentry_d_colonia_dx_Completed; a picked
    /// suggestion skips all three.
    /// </summary>
    private void Pentry_d_colonia_dx_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_d_colonia_dx.Text))
        {
            Pentry_d_colonia_dx.Text = Pentry_d_colonia_dx.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if (Pentry_d_coloniaColl.SelectedItem == null)
            {
                Pentry_d_coloniaColl.IsVisible = false;
                ((HorizontalStackLayout)Pentry_d_colonia_dx.Parent.Parent).ZIndex = 10;
                Pentry_d_colonia_dx_Completed(Pentry_d_colonia_dx, new EventArgs());
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Street handlers trim and, with no suggestion picked, hide the list and move its row behind
    /// content with ZIndex -10, without calling a Completed handler.
    /// </summary>
    private void Pentry_d_calle_dx_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_d_calle_dx.Text))
        {
            Pentry_d_calle_dx.Text = Pentry_d_calle_dx.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if (Pentry_d_calleColl.SelectedItem == null)
            {
                Pentry_d_calleColl.IsVisible = false;
                ((HorizontalStackLayout)Pentry_d_calle_dx.Parent.Parent).ZIndex = -10;
            }
        }
        catch
        {
        }
    }

    private void Pentry_calle_dx_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_calle_dx.Text))
        {
            Pentry_calle_dx.Text = Pentry_calle_dx.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if (Pentry_calleColl.SelectedItem == null)
            {
                Pentry_calleColl.IsVisible = false;
                ((HorizontalStackLayout)Pentry_calle_dx.Parent.Parent).ZIndex = -10;
            }
        }
        catch
        {
        }
    }

   

    /// <summary>
    /// Unlike the destination colonia handler, Pentry_colonia_dx_Completed runs after the try in
    /// every case, even when a suggestion was selected or the layout cast failed.
    /// </summary>
    private void Pentry_colonia_dx_Unfocused(object sender, FocusEventArgs e)
    {

        if (!String.IsNullOrEmpty(Pentry_colonia_dx.Text))
        {
            Pentry_colonia_dx.Text = Pentry_colonia_dx.Text.TrimStart(' ').TrimEnd(' ');
        }
        try
        {
            if (Pentry_coloniaColl.SelectedItem == null)
            {
                Pentry_coloniaColl.IsVisible = false;
                ((HorizontalStackLayout)Pentry_colonia_dx.Parent.Parent).ZIndex = -10;
            }
        }
        catch
        {
        }
        Pentry_colonia_dx_Completed(Pentry_colonia_dx,new  EventArgs());

    }
}
