/*
 * Runs the start page. On load it reads the signed-in user's row from the shared DataAplication
 * table and asks CapaDeNegocio for menu rows, the employee photo and system config. It builds the
 * menu tree, footer and profile image from those results. botoneraIni shows one work view at a
 * time, and windowsopened holds one taskbar row per view whose buttons swap or close views. A menu
 * tap either opens a client service window or calls a page method by reflection. The chat
 * singleton is wired to page controls and connected once per page instance, and closing the main
 * window closes every window, disconnects chat and quits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using CapaDeNegocio;
using DraveTra.Servicios;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace DraveTra.Usuarios;

public partial class Ds_Inicio : Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Chat singleton, set only inside the one-time block of ContentPage_Loaded; Window_Destroying
    /// checks it for null because the window can close before that block runs.
    /// </summary>
    private chatClaseDorbeno _chatClaseDorbeno;
    /// <summary>
    /// Read after the 1.5 s delay in ContentPage_Loaded, so a caller must set it before the page
    /// loads for the monitor windows to open automatically.
    /// </summary>
    public bool Monitorsw { get; set; }
    /// <summary>
    /// Guards the chat wiring, colour picker and chat connection so they run only on the first
    /// Loaded event; it is cleared once the connect attempt returns.
    /// </summary>
    private bool RecargarPagina = true;

    public Ds_Inicio()
	{
		InitializeComponent();
    }


    /// <summary>
    /// Every lookup here uses row 0 of DataAplication's dt, so the user's data must already be
    /// loaded; an empty table throws on the title line.
    /// </summary>
    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        MiCollectionView.MaximumWidthRequest = this.Width / 3;
        // Hooked here rather than in the constructor because Window is only available once the
        // page is attached to one.
        Window.Destroying += Window_Destroying;

        DataAplication daplication = DataAplication.GetInstance();
        Window.Title = "GRUAS, MANIOBRAS Y TRASLADOS - " + daplication.dt.Rows[0]["usr_show_name"].ToString();

        //************************CARGA MENUS
        DataTable dtusuario = DataAplication.GetInstance().dt;
        CapaDeNegocio.CapaDeNegocio cndMenu = new CapaDeNegocio.CapaDeNegocio();
        cndMenu.commandText = "getAllMenus";
        // The user id from the session row filters getAllMenus, so each user only gets their own
        // menu rows.
        cndMenu.dataCommand = new Dictionary<string, object> { { "iUsrId", dtusuario.Rows[0]["usr_id"].ToString() } };
        DataTable dtmenus = cndMenu.ProcesarSolicitudes();
        CrearMenus(dtmenus);

        //************************FIN CARGA MENUS

        inicioBotonera vistaInicio = new inicioBotonera();
        // Gives the default work view a reference back to this page.
        vistaInicio.dsinicio = this;
        botoneraIni.Children.Clear();
        botoneraIni.Children.Add(vistaInicio);

        // One shared recognizer: tapping the work area, taskbar or footer closes the menu panel,
        // and does nothing when the panel is already hidden.
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (s, g) =>
        {
            if (MiCollectionView.IsVisible)
            {
                VerMenus_Clicked(VerMenus, new EventArgs());
            }
        };


        botoneraIni.GestureRecognizers.Add(tapGestureRecognizer);
        windowsopened.GestureRecognizers.Add(tapGestureRecognizer);
        footervl.GestureRecognizers.Add(tapGestureRecognizer);

        FooterIni();

        cndMenu.commandText = "getEmployeeData";
        cndMenu.dataCommand = new Dictionary<string, object>
        {
            { "iEmpid", daplication.dt.Rows[0]["usr_employee_id"].ToString() }
        };
        DataTable dt = cndMenu.ProcesarSolicitudes();

        if (dt.Rows.Count > 0)
        {
            // A row with a null emp_pic would fail this cast; an empty byte array is skipped below
            // and leaves the default image.
            byte[] archivoBytes = (byte[])dt.Rows[0]["emp_pic"];

            if (archivoBytes.Length > 0)
            {
                // Mejorar la calidad de la imagen a 50x50 (reducir del tamaño original)
                byte[] imagenMejorada = MejorarCalidadImagen(archivoBytes, 50, 50);

                // Cargar la imagen mejorada
                empleadoperfil.Source = ImageSource.FromStream(() =>
                {
                    // The factory can be called more than once, so each call wraps the same bytes
                    // in a new stream instead of reusing one that has been read.
                    return new MemoryStream(imagenMejorada);
                });
            }
        }



        // The monitor windows open only after this pause, once the page has laid out.
        await Task.Delay(1500);
        if (Monitorsw)
        {
            AbrirMonitor();
            AbrirResumenServiciosDiarios();
        }

        autologin.IsToggled = Preferences.Get("autologinsw", false);

        CapaDeNegocio.CapaDeNegocio negocios = new CapaDeNegocio.CapaDeNegocio();
        negocios.commandText = "getSisConfig";
        negocios.dataCommand = new Dictionary<string, object>();
        // The config table is replaced on every load, and other code reads it through the shared
        // DataAplication instance.
        DataAplication.GetInstance().dtConfig = negocios.ProcesarSolicitudes();

        if (RecargarPagina)
        {
            // Hands the page's chat controls to the singleton so that it can fill user lists and
            // messages itself.
            _chatClaseDorbeno = chatClaseDorbeno.GetInstance();
            _chatClaseDorbeno.usersChat = usersgmtactivos;
            _chatClaseDorbeno.userChatTo = userChatTo;
            _chatClaseDorbeno.openchat = openchat;
            _chatClaseDorbeno.userChat = userChat;
            _chatClaseDorbeno.usersgmtmensajes = usersgmtmensajes;
            _chatClaseDorbeno.chatmessage = chatmessage;
            _chatClaseDorbeno.eviarChatlbl = eviarChatlbl;


            // Lista de colores con sus respectivos nombres personalizados
            List<ColoresFondo> colors = new List<ColoresFondo>()
            {
                new ColoresFondo{_color=Colors.Transparent,_colorNm="ELIGE UN COLOR..." }
            };
            // Each pass of i from 1 to 8 hits exactly one case, so the list gets eight named
            // colours in a fixed order after the placeholder.
            for (int i = 1; i < 9; i++)
            {
                switch (i)
                {
                    case 1:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(189, 215, 238), _colorNm = "AZUL" });
                        break;
                    case 2:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(255, 230, 153), _colorNm = "AMARILLO" });
                        break;
                    case 3:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(217, 217, 217), _colorNm = "GRIS" });
                        break;
                    case 4:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(242, 242, 242), _colorNm = "GRIS CLARO" });
                        break;
                    case 5:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(226, 239, 218), _colorNm = "VERDE" });
                        break;
                    case 6:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(217, 225, 242), _colorNm = "MORADO" });
                        break;
                    case 7:
                        colors.Add(new ColoresFondo { _color = Color.FromRgb(231, 230, 230), _colorNm = "PLATA" });
                        break;
                    case 8:
                        colors.Add(new ColoresFondo { _color = Color.FromHex("#380000"), _colorNm = "GUINDO" });
                        break;


                }
            }

            // Asignar la colección al Picker
            fondocolor.ItemsSource = colors;
 
            // The stored BACKCOLOR value is a JSON ColoresFondo, and it is matched back to a list
            // entry by _colorNm only. A name that is no longer listed selects null, and bad JSON
            // is ignored, so the picker stays unset.
            try
            {
                if (Preferences.Get("BACKCOLOR", "") != "")
                {
                    fondocolor.SelectedItem = colors.FirstOrDefault(item => item._colorNm == Newtonsoft.Json.JsonConvert.DeserializeObject<ColoresFondo>(Preferences.Get("BACKCOLOR", ""))._colorNm);
                }
            }
            catch { }

            // Only the exact reply "CLIENTE CONECTADO" counts as success; any other reply skips
            // the announcement and the receive loop.
            string fconect = await _chatClaseDorbeno.ConectarAlchat();
            // Cleared after the await, so this block runs once per page instance even if Loaded
            // fires again later.
            RecargarPagina = false;
            if (fconect == "CLIENTE CONECTADO")
            {
                ConectarMensaje();
                _chatClaseDorbeno.RecibirMensaje();
            }
            // Users without usr_can_test equal to "1" lose the test toggle, but the switch still
            // shows the current Test setting.
            if (daplication.dt.Rows[0]["usr_can_test"].ToString() != "1")
            {
                testhl.IsVisible = false;
            }
            testsw.IsToggled = SettingsClase.GetInstance().Test;

        }


    }

    /// <summary>
    /// Announces this user to the chat as the JSON
    /// {"mensaje":"conectar","user":"&lt;usr_full_name&gt;"}. It is called only after the
    /// connection reports success.
    /// </summary>
    private async void ConectarMensaje()
    {
        var daplication = DataAplication.GetInstance();
        var msj = new Dictionary<string, object> { };
        msj.Add("mensaje", "conectar");
        msj.Add("user", daplication.dt.Rows[0]["usr_full_name"].ToString());
        _chatClaseDorbeno.EnviarMensaje(Newtonsoft.Json.JsonConvert.SerializeObject(msj));

    }

    private void Window_Destroying(object? sender, EventArgs e)
    {
        //****************CERRAR TODAS LAS VENTANAS QUE ESTAN ABIERTAS
        foreach (var window in Application.Current.Windows.ToList())
        {
            Application.Current.CloseWindow(window);
        }
        //**************************FIN

        if (_chatClaseDorbeno != null)
        {
            _chatClaseDorbeno.Desconectar();
        }
        // Quits the whole application, not just this window, so closing the start page ends the
        // session.
        Application.Current.Quit();
    }
    /// <summary>
    /// Decodes the image, resizes it to exactly nuevoAncho x nuevoAlto with high filtering, redraws
    /// it on a transparent surface and returns PNG bytes. Aspect ratio is not kept: a 200x100 photo
    /// becomes 50x50. If Resize returns null, the original bytes come back unchanged.
    /// </summary>
    public byte[] MejorarCalidadImagen(byte[] imagenOriginal, int nuevoAncho, int nuevoAlto)
    {
        using (var memoryStream = new MemoryStream(imagenOriginal))
        {
            // Cargar la imagen original desde el stream
            using (SKBitmap sourceBitmap = SKBitmap.Decode(memoryStream))
            {
                // Redimensionar la imagen a un tamaño más pequeño
                using (SKBitmap resizedBitmap = sourceBitmap.Resize(new SKImageInfo(nuevoAncho, nuevoAlto), SKFilterQuality.High))
                {
                    // Si la imagen redimensionada es nula, devuelve la imagen original
                    if (resizedBitmap == null)
                        return imagenOriginal;

                    // Convertir SKBitmap a SKImage usando el método FromBitmap
                    using (SKImage image = SKImage.FromBitmap(resizedBitmap))
                    {
                        // Crear una nueva superficie (SKSurface) para poder dibujar cosas con alta calidad
                        using (SKSurface surface = SKSurface.Create(new SKImageInfo(nuevoAncho, nuevoAlto)))
                        {
                            // Obtener acceso al canvas para dibujar en la superficie
                            SKCanvas canvas = surface.Canvas;

                            // Limpiar el fondo del canvas con transparencia
                            canvas.Clear(SKColors.Transparent);

                            // Dibujar la imagen redimensionada en el canvas
                            SKPaint paint = new SKPaint
                            {
                                IsAntialias = true, // Activar antialiasing para bordes suaves
                                FilterQuality = SKFilterQuality.High // Alta calidad de filtro
                            };
                            // Drawn at 0,0 on a surface the same size as the bitmap, so the output
                            // covers the whole surface with no offset or scaling.
                            canvas.DrawBitmap(resizedBitmap, 0, 0, paint);

                            // Guardar la imagen mejorada en memoria
                            using (MemoryStream resultStream = new MemoryStream())
                            {
                                // Guardar la imagen con la mejor calidad posible
                                surface.Snapshot()
                                    .Encode(SKEncodedImageFormat.Png, 100) // PNG sin pérdida de calidad
                                    .SaveTo(resultStream);

                                // Devolver los bytes de la imagen mejorada
                                return resultStream.ToArray();
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Adds one taskbar row holding a caption button and an X button. Both buttons carry the view
    /// as BindingContext, so the click handlers can find the view from the button alone.
    /// </summary>
    public void CreateTaskBarWindow(Microsoft.Maui.Controls.ContentView wnd, string captionwnd)
    {
        HorizontalStackLayout hstack = new HorizontalStackLayout();
        Button btnwnd = new Button
        {
            Text = captionwnd,
            Margin = new Thickness(10, 5, 0, 5),
            MinimumHeightRequest = 25,
            MaximumHeightRequest = 25,
            Padding = new Thickness(10, 5, 10, 5),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Start
        };

        btnwnd.BindingContext = wnd;

        Button btnclosw = new Button()
        {
            Text = "X",
            Margin = new Thickness(1, 5, 0, 5),
            MinimumHeightRequest = 25,
            MaximumHeightRequest = 25,
            Padding = new Thickness(10, 5, 10, 5),
            TextColor = Colors.IndianRed,
            FontSize = 11,
            VerticalOptions = LayoutOptions.Start
        };

        btnclosw.BindingContext = wnd;

        btnwnd.Clicked += Btnwnd_Clicked;
        btnclosw.Clicked += Btnclosewnd_Clicked;


        // A view whose own BindingContext reads "botoneracv" is the default work view, and its X
        // is hidden so it can never be removed from the bar.
        if (wnd.BindingContext.ToString() == "botoneracv")
        {
            btnclosw.IsVisible = false;
        }

        hstack.Children.Add(btnwnd);
        hstack.Children.Add(btnclosw);
        windowsopened.Children.Add(hstack);


    }

    /// <summary>
    /// Before removing the row, it switches the work area to the view of the first taskbar row, so
    /// a closed view never stays on screen. This needs at least one row in windowsopened.
    /// </summary>
    private void Btnclosewnd_Clicked(object? sender, EventArgs e)
    {
        //cerrar la ventana y quitarle el FLEX
        Btnwnd_Clicked((Button)((HorizontalStackLayout)windowsopened.Children[0]).Children[0], new EventArgs());
        // The sender's parent is its HorizontalStackLayout row, so removing that row drops both of
        // its buttons together.
        windowsopened.Remove((HorizontalStackLayout)((Button)sender).Parent);

    }

    /// <summary>
    /// botoneraIni always holds a single view at Children[0]; clicking a taskbar button replaces it
    /// with the view bound to that button.
    /// </summary>
    private void Btnwnd_Clicked(object? sender, EventArgs e)
    {
        Button btncl = (Button)sender;
        //CAMBIAR EL TRABAJO EN LA VENTANA O QUITAR BOTONERA
        var vistaActual = (Microsoft.Maui.Controls.ContentView)botoneraIni.Children[0];
        // When the default view is already showing and its own button is clicked again, only focus
        // moves, and the view is not detached and re-added.
        if (vistaActual.BindingContext.ToString() == "botoneracv" && ((Microsoft.Maui.Controls.ContentView)btncl.BindingContext).BindingContext.ToString() == "botoneracv")
        {
            btncl.Focus();
            return;
        }
        botoneraIni.Children.Clear();
        botoneraIni.Children.Clear();
        botoneraIni.Children.Add((Microsoft.Maui.Controls.ContentView)btncl.BindingContext);

    }

    /// <summary>
    /// Builds the tree from flat rows: rows with parent "0" become roots, and the recursive
    /// overload collects children by matching parent to id. For example, id 3 with parent 0 is a
    /// root, and id 7 with parent 3 lands in its SubItems. Rows whose parent chain never reaches
    /// "0" are left out.
    /// </summary>
    private void CrearMenus(DataTable dt)
    {
        
        var items = new List<MiModelo>();
        // Agregar elementos padre
        foreach (DataRow row in dt.Rows)
        {
            if (row["parent"].ToString() == "0")
            {
                var item = new MiModelo { mnu_dx = row["mnu_dx"].ToString(), mnu_name= row["mnu_name"].ToString(), SubItems = new List<MiModelo>() };
                CrearMenus(dt, row["id"].ToString(), item.SubItems);
                items.Add(item);
            }
        }

        MiCollectionView.ItemsSource = items;
    }
    /// <summary>
    /// Scans the whole table once per node, so the order of siblings follows the row order of the
    /// query result.
    /// </summary>
    private void CrearMenus(DataTable dt, string itemId, List<MiModelo> SubItemsX)
    {
        foreach (DataRow row in dt.Rows)
        {
            if (row["parent"].ToString() == itemId)
            {
                var subItem = new MiModelo { mnu_dx = row["mnu_dx"].ToString(), mnu_name = row["mnu_name"].ToString(), SubItems = new List<MiModelo>() };
                CrearMenus(dt, row["id"].ToString(), subItem.SubItems);
                SubItemsX.Add(subItem);
            }
        }
    }
    private void FooterIni()
    {
        var settings = CapaDeNegocio.SettingsClase.GetInstance();
        var daplication = DataAplication.GetInstance();
        // Test decides the colour and the label, red for test and green for production, before the
        // remote or local mode is appended.
        if (settings.Test)
        {
            footerLbl.TextColor = Colors.Red;
            footerLbl.Text = "GRUAS, MANIOBRAS Y TRASLADOS: PRUEBA -";
        }
        else
        {
            footerLbl.TextColor = Colors.Green;
            footerLbl.Text = "GRUAS, MANIOBRAS Y TRASLADOS: PROD. -";
        }

        if (settings.Remote)
        {
            footerLbl.Text += " REMOTO,";
        }
        else
        {
            footerLbl.Text += " LOCAL,";
        }


        // Ruta completa al archivo AppxManifest.xml en el paquete
        string packageFolderPath = Path.Combine(AppContext.BaseDirectory);
        string appxManifestPath = Path.Combine(packageFolderPath, "AppxManifest.xml");
        string strver = "";
        try
        {
            // Cargar el archivo XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(appxManifestPath);

            // Takes the Version attribute of the root's second child node. Any failure, such as a
            // missing file, different layout or absent attribute, is caught, and the version is
            // then left out of the footer.
            string version = xmlDoc.DocumentElement.ChildNodes[1].Attributes["Version"].Value;

            strver = ", V" + version;

        }
        catch (Exception ex)
        {
            string mensaje = ex.Message;
            strver = "";
        }

        // Appends user name, extension, optional version and the current time; the month name in
        // MMM follows the current culture.
        footerLbl.Text += $" {daplication.dt.Rows[0]["usr_name"]} EXT:{daplication.dt.Rows[0]["usr_default_ext"]}{strver} {DateTime.Now.ToString("dd 'DE' MMM 'DEL' yyyy HH:mm")}";
        // Upper-cases the whole footer, including the user name and month name.
        footerLbl.Text = footerLbl.Text.ToUpper();
        userChat.Text = daplication.dt.Rows[0]["usr_full_name"].ToString();
    }
    /// <summary>
    /// The sender can be an ImageButton, a Label or a VerticalStackLayout, each bound to a client
    /// id. The spinner is always the last child of the enclosing VerticalStackLayout. Any other
    /// sender type leaves client_id empty and shows no spinner.
    /// </summary>
    private async void TapGesture_Tapped(object sender, TappedEventArgs e)
    {
        //INDICADOR DE ACTIVIDAD 

        ActivityIndicator Indicador = new ActivityIndicator();

        //NOMBRE DEL TIPO DE OBJETO PARA GUARDAR LOS DATOS POR SEPARADO 

        string objSend = sender.GetType().Name;

        //VARIABLE PARA GUARDAR EL ID DEL CLIENTE QUE SE CARGARA EN EL FORMULARIO

        string client_id = "";

        //SI ES IMAGEN
        if (objSend == "ImageButton")
        {
            client_id = ((ImageButton)sender).BindingContext.ToString();
            ImageButton img = (ImageButton)sender;
            //CAST DE LA IMAGEN A VERTICAL STACK LAYOUT PARA DOCUMENTO DOND ESTA EL INDICADOR
            VerticalStackLayout vbtn = (VerticalStackLayout)img.Parent;
            //cargar le indicador de actividad en la imagen
            Indicador = (ActivityIndicator)vbtn.Children[vbtn.Children.Count - 1];
            Indicador.IsVisible = true;
            Indicador.IsRunning = true;
            //SE PAUSA 100 MILISEGUNDOS PARA QUE SE MUESTRE EL ICONO
            await Task.Delay(100);
        }//SI ES LABEL BOTON
        if (objSend == "Label")
        {
            client_id = ((Label)sender).BindingContext.ToString();
            Label lbl = (Label)sender;
            //CAST DE LA IMAGEN A VERTICAL STACK LAYOUT PARA DOCUMENTO DOND ESTA EL INDICADOR
            VerticalStackLayout vlbl = (VerticalStackLayout)lbl.Parent;
            //cargar le indicador de actividad en la imagen
            Indicador = (ActivityIndicator)vlbl.Children[vlbl.Children.Count - 1];
            Indicador.IsVisible = true;
            Indicador.IsRunning = true;
            //SE PAUSA 100 MILISEGUNDOS PARA QUE SE MUESTRE EL ICONO
            await Task.Delay(100);
        }
        if (objSend == "VerticalStackLayout")
        {
            client_id = ((VerticalStackLayout)sender).BindingContext.ToString();
            //cargar le indicador de actividad en la imagen
            Indicador = (ActivityIndicator)((VerticalStackLayout)sender).Children[((VerticalStackLayout)sender).Children.Count - 1];
            Indicador.IsVisible = true;
            Indicador.IsRunning = true;
            //SE PAUSA 100 MILISEGUNDOS PARA QUE SE MUESTRE EL ICONO
            await Task.Delay(100);
        }


        //PASANDO DATOS DEL CLIENTE AL FORMULARIO Y ABRIENDO LA VENTANAS

        ServociosDorbeno Servicios = new ServociosDorbeno();
        // The id is set before the window opens so the service page has it when it loads.
        Servicios.client_id = client_id;

        Window nuevoCntX = new Window { Page = Servicios };
        nuevoCntX.Parent = this;
        Application.Current?.OpenWindow(nuevoCntX);

        // Queued on the main thread, so the spinner stops only after OpenWindow has returned and
        // the UI thread has handled it.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Indicador.IsVisible = false;
            Indicador.IsRunning = false;
        });

    }
    /// <summary>
    /// Toggles the menu panel; other handlers call it only when the panel is visible, so that it
    /// closes.
    /// </summary>
    private void VerMenus_Clicked(object sender, EventArgs e)
    {
        if (MiCollectionView.IsVisible)
        {
            MiCollectionView.IsVisible = false;
        }
        else
        {
            MiCollectionView.IsVisible = true;
        }
    }
    private void OnItemTapped(object sender, EventArgs e)
    {
        if (sender is Label label && label.BindingContext is MiModelo item)
        {
            // Expands only entries that have children; tapping a leaf always leaves IsExpanded
            // false.
            item.IsExpanded = item.SubItems.Count > 0 && !item.IsExpanded;

            //BUSCAR ID DEL CLIENTE    
            CapaDeNegocio.CapaDeNegocio negocios = new CapaDeNegocio.CapaDeNegocio();
            // The tapped label's text is used as a client name. A match opens that client's
            // service window, and no match treats the entry as a command instead.
            negocios.dataCommand = new Dictionary<string, object> { { "pcnt_dx", label.Text } };
            negocios.commandText = "getClientIdByName";
            DataTable dtcntClient = negocios.ProcesarSolicitudes();

            if (dtcntClient.Rows.Count > 0)
            {


                negocios.dataCommand = new Dictionary<string, object>()
                {
                    {
                        "client_id",dtcntClient.Rows[0]["Id"].ToString()
                    }
                };
                negocios.commandText = "getClientData";
                DataTable dt = negocios.ProcesarSolicitudes();

                if (dt.Rows.Count > 0)
                {

                    ServociosDorbeno Servicios = new ServociosDorbeno();
                    Servicios.client_id = dtcntClient.Rows[0]["Id"].ToString();
                    // The window title comes from the cnt_dx column of the name lookup, not from
                    // getClientData, whose result is only checked for rows.
                    Servicios._windowsTitle = dtcntClient.Rows[0]["cnt_dx"].ToString();
                    Window nuevoCnt = new Window { Page = Servicios };
                    Application.Current?.OpenWindow(nuevoCnt);

                }

            }
            else
            {
                try
                {
                    // Calls the page method named mnu_name plus "_click" with no arguments. For
                    // example, a menu named monitorToolStripMenuItem runs
                    // monitorToolStripMenuItem_click below. If no such method exists or it throws,
                    // the tap does nothing.
                    this.GetType().InvokeMember(((MiModelo)label.BindingContext).mnu_name + "_click", BindingFlags.InvokeMethod, null, this, null);
                }
                catch
                {

                }
            }
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Builds the path where the downloaded package is expected: the Downloads folder under the
        // user profile.
        String download = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            @"Downloads");
        // Only hands the link to the system's default handler; the file is not downloaded or
        // checked here.
        await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://downloads.example/dgsystem/DraveTra.msix");

        // The wait for the user to confirm the alert is what lets the download finish before
        // explorer opens the file.
        await this.DisplayAlert("GRUAS DORBENO", "CUANDO TERMINE LA DESCARGADA PRESIONA EL BOTON PARA ACTUALIZAR", "ok");
        // Opens the package path with explorer; if the file is not yet in Downloads, the package
        // is not opened.
        Process.Start("explorer.exe", download + "\\DraveTra.msix");
    }

    private void AbrirMonitor()
    {
        // The menu panel is closed first so it does not stay open over the page.
        if (MiCollectionView.IsVisible)
        {
            VerMenus_Clicked(VerMenus, new EventArgs());
        }

        MonitorDorbeno cliente = new MonitorDorbeno();
        
        // Each call opens a new monitor window, so repeated calls give several monitors.
        Window nuevoCnt = new Window { Page = cliente };
        Application.Current.OpenWindow(nuevoCnt);
    }
    /// <summary>
    /// Reached by reflection from OnItemTapped, so renaming it breaks the matching menu entry.
    /// </summary>
    public async void monitorToolStripMenuItem_click()
    {
        AbrirMonitor();
    }
}
