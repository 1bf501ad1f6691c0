/*
 * Loads the desktop button bar and saved background choice, and runs an in-page chat panel.
 * Loading rebuilds the window buttons from local SQLite rows and reapplies the stored background
 * through the main page. The chat handlers share userChatTo.ClassId as the selected contact, read
 * the Global session values, and toggle openchat, chatgmt, botonera and botoneraIni to switch
 * between the chat and the button bar. Sending saves the message locally, posts a JSON payload
 * over the first registered WebSocket window, and reloads counts.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
namespace DraveTra.Usuarios;

public partial class Ds_Inicio : ContentPage
{
    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        // Adds a built-in image background with id 0 named predeterminado, which the rest of the
        // file treats as the default choice.
        _colorN.Add(new DS_COLORES_DATA { id = 0, NAME = "predeterminado", COLOR_FONDO = "pano_11.jpg", IS_IMAGE = true });
        _colorN.OrderBy(l => l.id);

        // Recreated before CargarVentasMenu, which clears and refills it.
        ventanasOpc = new();

        // Not awaited, so the mosaic source below is set before the menu rows finish loading.
        CargarVentasMenu();

        mosicoInicio.ItemsSource = _colorN;

    }

    private ObservableCollection<DS_COLORES_DATA> _colorN = new();



    private void InicioDorbeno_SizeChanged(object? sender, EventArgs e)
    {
        // Both containers are forced to lay out again whenever the page size changes.
        absolutecontent.ForceLayout();
        iniciogrid.ForceLayout();

       
    }

    public async Task CargarVentasMenu()
    {
        // Clears the button bar and open-window list first, so each call rebuilds them and never
        // appends duplicates.
        botonera.Clear();
        windowsopened.Clear();

        var result = await DSSqlite.SearchMenuChat();

        ventanasOpc.Clear();

        // A null result leaves botonera, windowsopened and ventanasOpc empty.
        if (result != null)
        {
            foreach (var item in result)
            {
                this.ventanasOpc.Add(item);

                // Each row becomes a closed window entry with id 0 and no view; the row's class
                // name, route and file name are kept for opening it later.
                var ventana = new WindowsOpened()
                {
                    windowId = 0,
                    windowName = item.NOMBRE_VENTANA,
                    windowTitle = "",
                    windowMax = false,
                    mostrarIcono = item.SHOW_DESKTOP,
                    imagen = item.IMAGENURL,
                    viewConstract = null,
                    className = item.CLASSNAME,
                    ruta = item.URL_RUTA,
                    ventanaMostrada = false,
                    archivoAbrir = item.NOMBREUUID,
                    isWebView = false,
                };

                botonera.Add(ventana);
            }
        }

        // Looks up the saved background description, defaulting to predeterminado; the default
        // entry and no match both leave the background unchanged.
        var enc = _colorN.Where(l => l.ComboName == Preferences.Get("fondodescripcion", "predeterminado")).FirstOrDefault();

        if (enc != null && enc.ComboName != "predeterminado")
        {
            await Fondocolor(enc.ComboName);
        }
    }

    public async Task CargarChatNoLeidos()
    {
        // Requires MainPage to be a ToPage; any other page type throws InvalidCastException.
        ToPage inicio = (ToPage)Application.Current.MainPage;

        int cuenta = 0;

        // Unread count for the currently selected contact, compared below against each contact's
        // ClassId to pick the number color.
        int chatcounter = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

        foreach (var item in Global.contactos)
        {
            // Running position, so contacts are numbered 1, 2, 3 in Global.contactos order.
            cuenta += 1;

            StackLayout stacklabel = new StackLayout()
            {
                WidthRequest = 100,
            };

            Label labelChat = new Label()
            {
                Text = cuenta.ToString(),
                FontAttributes = FontAttributes.Bold,
                TextColor = chatcounter == item.ClassId ? Colors.Red : Colors.Black
            };

            stacklabel.Children.Add(labelChat);

            chatcolumns.Add(stacklabel);

            // ADMIN sees every contact's name directly; others do when the main page reports the
            // contact as a message sender.
            if (Global.Usuario == "ADMIN" || (item.ClassId == inicio.getMenssageEmisor((int)item.ClassId)))
            {
                var mensajesNoLeidos = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, item.ClassId, "SISTEMA");

                stacklabel.Children.Add(new Label
                {
                    Text = item.USERNAME
                });
                stacklabel.Children.Add(new Label
                {
                    Text = " ("
                });

                stacklabel.Children.Add(new Label
                {
                    Text = mensajesNoLeidos.ToString(),
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold
                });

                stacklabel.Children.Add(new Label
                {
                    Text = ")"
                });
            }
            else
            {
                // Takes the first contact whose EMPNAME equals this USERNAME; with no such contact
                // emName is null and the next label throws NullReferenceException.
                var emName = Global.contactos.Where(l => l.EMPNAME == item.USERNAME).FirstOrDefault();

                var mensajesNoLeidos = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, item.ClassId, "SISTEMA");

                stacklabel.Children.Add(new Label
                {
                    Text = emName.USERNAME
                });
                stacklabel.Children.Add(new Label
                {
                    Text = " ("
                });

                stacklabel.Children.Add(new Label
                {
                    Text = mensajesNoLeidos.ToString(),
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold
                });

                stacklabel.Children.Add(new Label
                {
                    Text = ")"
                });
            }
        }
    }



    private void VerMenus_Clicked(object sender, EventArgs e)
    {
        for (int i = 0; i < menuuser.Content.HeightRequest; i += 5)
        {
            menuuser.Content.HeightRequest = i;
            menuuser.Content.ForceLayout();
        }

        // HeightRequest -1 returns the content to automatic sizing before the menu's visibility is
        // flipped.
        menuuser.Content.HeightRequest = -1;

        menuuser.IsVisible = !menuuser.IsVisible;
    }

    private void empleadoperfil_Clicked(object sender, EventArgs e)
    {
        // Steps the height 10, 15, … 195, then fixes it at 200.
        for (int i = 10; i < 200; i += 5)
        {
            menuuser.Content.HeightRequest = i;
            menuuser.Content.ForceLayout();
        }

        menuuser.Content.HeightRequest = 200;
    }

    private void autologin_Toggled(object sender, ToggledEventArgs e)
    {
        try
        {
            // With the switch on, the current user and password are stored for auto login; off
            // stores empty strings.
            Preferences.Set("LastUserDS", autologin.IsToggled == true ? Global.Usuario : "");
            Preferences.Set("LastPassDS", autologin.IsToggled == true ? Global.Password : "");
            // Any exception from Preferences is swallowed, so the toggle never reports a failure.
            Preferences.Set("AutoLogin", autologin.IsToggled);
        }
        catch
        {

        }
    }

    private async void fondocolor_SelectedIndexChanged(object? sender, EventArgs e)
    {
        Indicador.IsVisible = Indicador.IsRunning = true;

        mosicoInicio.IsVisible = false;

        // Relies on the picker's SelectedIndex matching positions in _colorN.
        if (fondocolor.SelectedIndex != 0)
        {
            Preferences.Set("coloreapplicationdigis", _colorN[fondocolor.SelectedIndex].COLOR_FONDO);
            Preferences.Set("fondodescripcion", _colorN[fondocolor.SelectedIndex].ComboName);
            await Fondocolor(_colorN[fondocolor.SelectedIndex].ComboName);
        }
        else
        {
            // For index 0 the stored color key is ComboName rather than COLOR_FONDO.
            Preferences.Set("coloreapplicationdigis", _colorN[fondocolor.SelectedIndex].ComboName);
            Preferences.Set("fondodescripcion", _colorN[fondocolor.SelectedIndex].ComboName);
            await Fondocolor(_colorN[fondocolor.SelectedIndex].ComboName);
        }

        Indicador.IsVisible = Indicador.IsRunning = false;
    }

    public async Task Fondocolor(string fondo)
    {
        // Only forwards to the main page's own Fondocolor; a null MainPage does nothing.
        var inicio = (ToPage)Application.Current.MainPage;

        if (inicio != null)
        {
            inicio.Fondocolor(fondo);
        }
    }

    #region CHAT
    private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
    {
        openchat.IsVisible = !openchat.IsVisible;

        if (openchat.IsVisible == true)
        {
            // Not awaited; the unread list fills in after the panel is already shown.
            CargarChatNoLeidos();
        }

        botonera.IsVisible = botoneraIni.IsVisible = false;

    }


    private async void TapGestureRecognizer_Tapped_3(object sender, TappedEventArgs e)
    {
        // Downloads the conversation for the fixed DORBENO value before hiding the bars and the
        // chat launcher.
        await DSSqlite.DescargarConversacion(Global.Entorno, Global.Usuario, "DORBENO");

        botonera.IsVisible = botoneraIni.IsVisible = false;

        openchat.IsVisible = false;
    }

    private void TapGestureRecognizer_Tapped_4(object sender, TappedEventArgs e)
    {
        // Leaves the chat view and restores the list and both button bars.
        chatgmt.IsVisible = false;

        MiCollectionView.IsVisible = true;

        botonera.IsVisible = botoneraIni.IsVisible = true;

        openchat.IsVisible = true;
    }

    private void TapGestureRecognizer_Tapped_5(object sender, TappedEventArgs e)
    {
        LoadChat();
    }

    void ScrollTo(ScrollView scrollView, double value)
    {
        int duration = 250;

        // Duration grows with the base-16 log of the distance: from ScrollY 0 to 15, log16(16)=1,
        // 1000×1/50=20, ×250 gives 5000 ms, at 16 ms per frame.
        new Animation(y => scrollView.ScrollToAsync(0, value, false), scrollView.ScrollY, value).Commit(scrollView, "ScrollToAsync",
                                16, (uint)(1000 * (Math.Log(Math.Abs(scrollView.ScrollY - value) + 1) / Math.Log(16)) / 50 *
                                (uint)duration));
    }

    private static string SqlText(object value)
    {
        // Doubles each apostrophe so the value fits inside a single-quoted SQL literal, for
        // example O'Neil becomes O''Neil.
        return Convert.ToString(value)?.Replace("'", "''");
    }

    private async void LoadChat(bool reload = false)
    {
        // Does nothing while the message entry is empty, because its text is used as the contact
        // below.
        if (string.IsNullOrEmpty(chatmessage.Text))
            return;

        reloadChat.IsVisible = false;

        // The bars are hidden only when no open window has the ClassId chatgmt.
        if (windowsopeneds.Where(l => l.ClassId == "chatgmt").Count() == 0)
            botonera.IsVisible = botoneraIni.IsVisible = false;

        if (chatgmt.IsVisible == false && reload == false)
        {
            MiCollectionView.IsVisible = false;

            chatgmt.IsVisible = true;

            var contacto = Global.contactos.Where(l => l.EMPNAME == this.userChatTo.ClassId).FirstOrDefault();

            // Stops after switching to the chat view when the current contact is not in
            // Global.contactos, so the query below does not run.
            if (contacto == null)
                return;

            CargarChatNoLeidos();
        }

        // The entry text becomes the selected contact for both the query and later sends.
        userChatTo.ClassId = chatgmt.ClassId = chatmessage.Text;

        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;


        // Newest messages first, limited to the session's group and to messages between the user
        // and the selected contact.
        var conversacion = await DSSqlite.Search("Conversaciones", $"select M.* from Messages M where (M.enviador = '{SqlText(Global.Usuario)}' or M.receptor = '{SqlText(Global.Usuario)}') and GrupoId = '{SqlText(Global.grupo)}' and (M.enviador = '{SqlText(userChatTo.ClassId)}' or M.receptor = '{SqlText(userChatTo.ClassId)}') ORDER BY M.fecha DESC;", Global.empid);

        // Requires the message list's grandparent to be a ScrollView, otherwise
        // InvalidCastException.
        ScrollView mensajesScroll = (ScrollView)usersgmtmensajes.Parent.Parent;

        int count = 0;

        // Retries up to 101 times, half a second apart, until the scroll offset equals the number
        // of rows returned.
        while (count <= 100)
        {
            usersgmtmensajes.ForceLayout();

            await Task.Delay(500);

            if (mensajesScroll.ScrollY != conversacion.Rows.Count)
            {
                await Task.Delay(50);

                ScrollTo(mensajesScroll, conversacion.Rows.Count);

                await Task.Delay(50);
            }
            else
            {
                break;
            }

            count++;
        }

        for (int i = 100; i < 200; i += 10)
        {
            usersgmtmensajes.HeightRequest = i;
            usersgmtmensajes.ForceLayout();
        }

        usersgmtmensajes.HeightRequest = 150;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;

        chatgmt.WidthRequest = 300;
            chatgmt.TranslationX = 0;
            chatgmt.TranslationY = 0;

            // Replaced two lines below; with the 300 width set here the entry ends at 260 wide.
            chatmessage.WidthRequest = chatgmt.WidthRequest - 30;

            AbsoluteLayout.SetLayoutBounds(chatgmt, new Rect(0, 0, chatgmt.WidthRequest, chatgmt.HeightRequest));

        chatmessage.WidthRequest = chatgmt.WidthRequest - 40;
        chatmessage.HeightRequest = eviarChatlbl.Height;
    }

    private void chatmessage_SizeChanged(object? sender, EventArgs e)
    {
        // Any later size change resets the entry to the chat width minus 30, for example 270 when
        // chatgmt is 300.
        chatmessage.WidthRequest = chatgmt.WidthRequest - 30;
        chatmessage.HeightRequest = eviarChatlbl.Height;
    }

    private async void EnviarChatApp(object sender, TappedEventArgs e)
    {
        // The send label stays hidden unless the whole send block below completes.
        eviarChatlbl.IsVisible = false;

        if (string.IsNullOrEmpty(chatmessage.Text))
            return;

        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;

        for (int i = 100; i < 200; i += 10)
        {
            usersgmtmensajes.HeightRequest = i;
            usersgmtmensajes.ForceLayout();
        }

        bool print = false;
        try
        {
            // When LastMessage returns true, the message is printed before sending and print is
            // set, which picks the closing PrintMessage call.
            if (await DSSqlite.LastMessage(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, this.chatmessage.Text, "SISTEMA") == true)
            {
                await DSSqlite.PrintMessage(true, this.userChatTo.ClassId, false);
                print = true;
            }
        }
        catch
        {

        }
        try
        {
            Conexiones Sysconndata = Ds_Login.LoadContextConnections();

            // Looked up before saving; with no matching contact the message is still saved
            // locally, then reading EMPNAME throws and the silent catch skips the send.
            var contacto = Global.conndata.Where(l => l.EMPNAME == this.userChatTo.ClassId).FirstOrDefault();

            await DSSqlite.SaveMytMessage(false, Global.Usuario, userChatTo.ClassId, chatmessage.Text, Global.Entorno,
                    Global.grupo, Global.empid,"SISTEMA");


            // recibir is false for connections in the user's own group, and for all of them when
            // the user is ADMIN.
            var conexiones = Global.conndata.Select(l => new
            {
                idusuario = l.EMPID,
                loginstatus = l.STATUS,
                entorno = l.EMPNAME,
                nombreentorno = l.EMPENT,
                nombre = l.USERNAME,
                grupo = l.StatusCode,
                emailAdress = l.UrlConection,
                recibir = (l.StatusCode == Global.grupo || Global.Usuario == "ADMIN") ? false : true,
            });

            var conexionesSistema = Sysconndata.conns.Where(l => l.ENTORNO == Global.Entorno).Select(l => new
            {
                grupo = l.ID,
                emailAdress = l.UrlConection,
                logins = l.CONEXIONID
            });

            var json = JsonConvert.SerializeObject(new
            {
                connections = conexiones,
                user = contacto.EMPNAME,
                status = 101,//receptor
                grupo = contacto.EMPENT,
                entorno = Global.Entorno,
                data = "",
                columns = "",
                counts = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, contacto.EMPNAME, "SISTEMA"),//Nuero de mensajes no leidos
                message = chatmessage.Text,
                color = "",
                sysconn = conexionesSistema,
                msgscodes = Global.MsgCode.AddDays(1),
            });

            // Requires at least one registered window on the WebSocket server; index 0 carries
            // every send.
            var result = await Global.serverWebSocket.CurrentWindows[0].miWebSocket.SendMessage(json);

            await DSSqlite.LoadMessage(Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

            await DSSqlite.LastCountMessage(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

            eviarChatlbl.IsVisible = true;
        }
        catch
        {

        }

        // Prints with false after an earlier print, otherwise with true, so exactly one of the two
        // closing calls runs.
        if (print == true)
        {
            await DSSqlite.PrintMessage(false, this.userChatTo.ClassId, false);
            print = true;
        }
        else
        {
            await DSSqlite.PrintMessage(true, this.userChatTo.ClassId, false);
            print = false;
        }

        // Cleared even when the send failed.
        chatmessage.Text = "";
    }

    

    private void botoneraIni_SizeChanged(object? sender, EventArgs e)
    {
        botoneraIni.ForceLayout();
    }

    private void ContentPage_SizeChanged(object? sender, EventArgs e)
    {
        // Shifts the user menu left by its own content width on every page resize.
        menuuser.TranslationX = menuuser.Content.Width * -1;

        windowsopened.WidthRequest = 600;
        windowsopened.FlowDirection = FlowDirection.LeftToRight;
        botonera.WidthRequest = 600;
        botonera.FlowDirection = FlowDirection.LeftToRight;
    }

    /// <summary>
    /// Returns true when the position plus size passes beyond the main display in
    /// device-independent units; for example posx 900 with tam 200 against a 1080-pixel height at
    /// density 1 gives 1100 &gt; 1080.
    /// </summary>
    private static bool isPosOk(int posx, int posy, int tam)
    {
        posx += tam;

        posy += tam;

        // The x coordinate is compared with the display height and the y coordinate with the
        // width.
        if (posx > DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density)
            return true;

        if (posy > DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density)
            return true;

        return false;
    }
    #endregion
}
