// The main window (Ds_Inicio): menu, client panel, taskbar, user menu, photo and footer,
// run from the program's start through the host against MariaDB.
using System.Reflection;
using DraveTra.Servicios;
using DraveTra.Usuarios;
using SkiaSharp;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Each test seeds rows through BaseDatos, starts a Programa, logs in and drives the UI with text
/// commands passed to Run, then checks controls of the main window's page and the windows the host
/// keeps in p.Host.App.Windows.
/// </summary>
public class InicioTests
{
    // The user goes back to the main window, opens the menu if it is closed and taps the entry.
    static string Abrir(Programa p, string entrada)
    {
        // An earlier entry may have opened its own window, so the user switches back to window 0
        // first; the menu lookup and the tap then act on the main window.
        p.Run("window 0");
        // The check only clicks VerMenus when the menu is hidden. Each entry shown in the work
        // area closes the menu, as the check on the menu's visibility in MenuAbreCadaModulo shows.
        if (!Control<CollectionView>(p, "MiCollectionView").IsVisible) p.Run("click VerMenus");
        // Returns the host's output for the tap, so callers can look for UNHANDLED or an ALERT
        // line.
        return p.Run($"tap \"{entrada}\"");
    }

    /// <summary>
    /// Looks the control up in the host's name map of window 0's page rather than p.Pagina, so it
    /// still reaches the main window while another window is current. The cast through object lets
    /// any T be asked for; a wrong T throws InvalidCastException.
    /// </summary>
    static T Control<T>(Programa p, string nombre) => (T)(object)p.Host.Names(p.Host.App.Windows[0].Page)[nombre];

    static Ds_Inicio Entrar(Programa p, string usuario, string clave)
    {
        // Logs in, then requires the main window's page to be Ds_Inicio and returns it, so a
        // failed login stops the test here.
        p.Ingresar(usuario, clave);
        return Assert.IsType<Ds_Inicio>(p.Host.App.Windows[0].Page);
    }

    static string Cliente(string color, byte[] logo = null)
    {
        // The client gets a name from BaseDatos.Unico, and IdCliente and Boton later find it by
        // that name. The color is stored as given, either hex text or a color name, and logo stays
        // null for a client without one.
        string nombre = BaseDatos.Unico("CLIENTE INI ");
        BaseDatos.Consulta("INSERT INTO clients (cnt_dx, cnt_color_code, cnt_Logo) VALUES (@p0, @p1, @p2)", nombre, color, logo);
        return nombre;
    }

    /// <summary>
    /// Reads back the id the table assigned, looking it up by the client's name.
    /// </summary>
    static int IdCliente(string nombre) => Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", nombre));

    static byte[] Png(int ancho, int alto)
    {
        // A solid red image of the given size, encoded as PNG. It serves as a client logo here and
        // as an employee photo in FotoPieYTitulo, where a 200x120 picture must come out 50x50.
        using var bmp = new SKBitmap(ancho, alto);
        bmp.Erase(SKColors.Red);
        return SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    [Fact]
    public void MenuAbreCadaModulo()
    {
        // INSERT IGNORE leaves any row already stored under the same key. For that reason the URL
        // that each browser window shows is compared with what the table holds at that point, not
        // with these example links.
        foreach (var (nombre, url) in new[] { ("zones_map", "https://zonas.example/"), ("zones_mpio", "https://mpios.example/"), ("costos_tag", "https://costos.example/") })
            BaseDatos.Consulta("INSERT IGNORE INTO sis_urls (url_name, url_link) VALUES (@p0, @p1)", nombre, url);
        // Client 4 is the one the WhatsApp entry must open; the window's client_id is later
        // checked against "4".
        BaseDatos.Consulta("INSERT IGNORE INTO clients (cnt_id, cnt_dx) VALUES (4, 'CLIENTE WHATSAPP')");   // the client the WhatsApp entry opens
        string usuario = BaseDatos.NuevoUsuario("Menu.1");
        using var p = new Programa();
        var inicio = Entrar(p, usuario, "Menu.1");
        var menu = Control<CollectionView>(p, "MiCollectionView");
        var trabajo = Control<VerticalStackLayout>(p, "botoneraIni");
        // The host's name map must return the same control objects as the page's own FindByName,
        // which backs every lookup the Control helper does.
        Assert.Same(Control<ImageButton>(p, "VerMenus"), inicio.FindByName("VerMenus"));
        Assert.Same(Control<Switch>(p, "ajustariconos"), inicio.FindByName("ajustariconos"));

        // The menu starts hidden after login, and the first click on VerMenus shows it.
        Assert.False(menu.IsVisible);
        p.Run("click VerMenus");
        Assert.True(menu.IsVisible);
        var raices = menu.ItemsSource.Cast<MiModelo>().ToList();
        // Superset only requires these roots, so the user's menu may hold more entries.
        Assert.Superset(new HashSet<string> { "SERVICIOS", "ADMINISTRACION", "HERRAMIENTAS", "SALIR" }, raices.Select(r => r.mnu_dx).ToHashSet());
        Assert.Superset(new HashSet<string> { "MONITOR", "BUSQUEDA DE EXPEDIENTES", "CORREGIR EXPEDIENTE" }, raices[0].SubItems.Select(r => r.mnu_dx).ToHashSet());
        // Taps the first three roots. raices[0] is expected to be SERVICIOS, since its sub-items
        // must include MONITOR, and it must end up expanded.
        foreach (var raiz in raices.Take(3)) p.Run($"tap \"{raiz.mnu_dx}\"");
        Assert.True(raices[0].IsExpanded);

        // Entries shown in the work area: the view replaces the panel and adds its taskbar button.
        p.Host.Patience = TimeSpan.FromSeconds(4);     // the monitor-like views keep refreshing
        foreach (var (entrada, vista) in new (string, Type)[] {
            ("BUSQUEDA DE EXPEDIENTES", typeof(BusquedaServiciosDorbeno)), ("RESUMEN DE SERVICIOS DIARIOS", typeof(ServicesReportDorbeno)),
            ("CUMPLIMIENTO HOJA DE CALIDAD", typeof(HojaCalidad)), ("BUSQUEDA DE LLAMADAS", typeof(CallSearch)),
            ("FACTURACION", typeof(DraveTra.Administracion.Facturacion)), ("ADMINISTRACION DE FACTURAS Y SERVICIOS COBRADOS", typeof(DraveTra.Administracion.Adminfacts)),
            ("PERMISOS Y FALTAS", typeof(DraveTra.Administracion.PermisosFaltas)), ("NAVEGADOR MAPAS", typeof(DraveTra.Herramientas.NavegadorMaps)),
            ("CREAR CLAVE", typeof(DraveTra.Neuronas.NeuronasDorbeno)) })
        {
            // For each entry there is no unhandled exception and the menu closes. The work area
            // then holds exactly one child of the expected type, so the new view replaced the
            // previous one rather than being added next to it.
            string salida = Abrir(p, entrada);
            Assert.DoesNotContain("UNHANDLED", salida);
            Assert.False(menu.IsVisible);
            Assert.IsType(vista, Assert.Single(trabajo.Children));
        }

        // Entries that open a window of their own.
        foreach (var (entrada, pagina) in new (string, Type)[] {
            ("MONITOR", typeof(MonitorDorbeno)), ("CAPTURA DE WHATSAPP", typeof(ServociosDorbeno)),
            ("CALCULADORA IVA / RETENCION", typeof(DraveTra.Herramientas.calculadoraIvaRet)),
            ("MAPA DE ZONAS", typeof(DraveTra.WebPortales.NavegadorWeb)), ("MAPA DE MUNICIPIOS", typeof(DraveTra.WebPortales.NavegadorWeb)),
            ("COSTOS", typeof(DraveTra.WebPortales.NavegadorWeb)) })
        {
            // Each of these entries must add exactly one window, and the new window is the last
            // one in the list.
            int ventanas = p.Host.App.Windows.Count;
            Abrir(p, entrada);
            Assert.Equal(ventanas + 1, p.Host.App.Windows.Count);
            Assert.IsType(pagina, p.Host.App.Windows.Last().Page);
            // The browser windows must load the link stored under their url_name:
            // COSTOS→costos_tag, MAPA DE ZONAS→zones_map, MAPA DE MUNICIPIOS→zones_mpio.
            if (pagina == typeof(DraveTra.WebPortales.NavegadorWeb))
                Assert.Equal(BaseDatos.Valor("SELECT url_link FROM sis_urls WHERE url_name = @p0", entrada == "COSTOS" ? "costos_tag" : entrada == "MAPA DE ZONAS" ? "zones_map" : "zones_mpio"),
                    ((UrlWebViewSource)p.Host.App.Windows.Last().Page.FindByName<WebView>("navegadorwebgmt").Source).Url);
        }
        // Index 2 follows from the loop order, since each entry adds one window: 0 is the main
        // window, 1 is MONITOR and 2 is CAPTURA DE WHATSAPP.
        var whatsapp = (ServociosDorbeno)p.Host.App.Windows[2].Page;
        Assert.Equal("4", whatsapp.client_id);
        Assert.True(whatsapp.DeWhatsapp);

        // CALCULADORA starts calc.exe (Windows only): here Process.Start throws and the tap's catch holds.
        Assert.DoesNotContain("UNHANDLED", Abrir(p, "CALCULADORA"));

        // CORREGIR EXPEDIENTE is a modal on the main window, with the clients in both pickers.
        Abrir(p, "CORREGIR EXPEDIENTE");
        // The correction page must be the only page on the main window's modal stack, not a new
        // window.
        var corregir = Assert.IsType<CorregirExp>(Assert.Single(p.Host.App.Windows[0].Navigation.ModalStack));
        Assert.NotEmpty(corregir.FindByName<Picker>("iOldClient").Items);
    }

    [Fact]
    public void EtiquetaDeClienteAbreSuVentanaYSalirCierra()
    {
        // One client with a hex color, which then gets its own menu entry below.
        string cliente = Cliente("ff336699");
        string usuario = BaseDatos.NuevoUsuario("Menu.2");
        // The id stays clear of existing menu ids. For example, a maximum of 45 gives 9000, and a
        // maximum of 9003 gives 9004.
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT GREATEST(9000, MAX(id) + 1) FROM sis_menus"));
        // parent 1 places the entry where the test later finds it, after tapping SERVICIOS.
        BaseDatos.Consulta("INSERT INTO sis_menus (id, parent, mnu_dx, mnu_name) VALUES (@p0, 1, @p1, 'cliente')", id, cliente);
        // Grants the new entry only to this test's user, by its name.
        BaseDatos.Consulta("INSERT INTO sis_user_menus (usr_id, mnu_id) SELECT usr_id, @p0 FROM sis_users WHERE usr_name = @p1", id, usuario);
        using var p = new Programa();
        Entrar(p, usuario, "Menu.2");
        p.Run("click VerMenus");
        p.Run("tap \"SERVICIOS\"");
        p.Run($"tap \"{cliente}\"");
        // The client's entry opens a service window for that client, with the client name as its
        // title.
        var servicio = Assert.IsType<ServociosDorbeno>(p.Host.App.Windows.Last().Page);
        Assert.Equal(IdCliente(cliente).ToString(), servicio.client_id);
        Assert.Equal(cliente, servicio._windowsTitle);
        // The menu row is removed once the window is open, so users created later do not see it. A
        // failure before this step leaves the row in place.
        BaseDatos.Consulta("DELETE FROM sis_menus WHERE id = @p0", id);

        // SALIR first asks with an alert. Answering OK closes the main window, whose title carries
        // the user, and quits the application.
        string salida = Abrir(p, "SALIR");
        Assert.Contains("ALERT GRUAS DORBENO: ADIOS!!!", salida);
        salida = p.Run("answer OK");
        Assert.Contains("CLOSE window \"GRUAS, MANIOBRAS Y TRASLADOS - " + usuario + "\"", salida);
        Assert.Contains("QUIT", salida);
    }

    [Fact]
    public void PanelDeClientes()
    {
        // The hex color ff80c0ff is expected to show as #80C0FF, which reads the leading ff as the
        // alpha channel.
        string conLogo = Cliente("ff80c0ff", Png(80, 80)), sinLogo = Cliente("LightGreen");
        // Two entries for the client with the logo give "SERVS: 2" in blue; the other client has
        // none and shows "SERVS :0" in red.
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (@p0, 'INI-A1'), (@p0, 'INI-A2')", IdCliente(conLogo));
        string usuario = BaseDatos.NuevoUsuario("Panel.1");
        using var p = new Programa();
        Entrar(p, usuario, "Panel.1");
        // The client panel is the "botonera" FlexLayout inside the single inicioBotonera found in
        // the page's visual tree.
        var panel = (FlexLayout)((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<inicioBotonera>().Single().FindByName("botonera");
        // The children of each button are, in order: image button, name label, activity indicator
        // and service count label. The name label at index 1 picks the button.
        VerticalStackLayout Boton(string nombre) => panel.Children.Cast<Border>().Select(b => (VerticalStackLayout)b.Content)
            .Single(v => ((Label)v.Children[1]).Text == nombre);

        var a = Boton(conLogo);
        var b = Boton(sinLogo);
        Assert.IsType<StreamImageSource>(((ImageButton)a.Children[0]).Source);
        Assert.Null(((ImageButton)b.Children[0]).Source);
        Assert.Equal(Color.FromArgb("#80C0FF"), a.BackgroundColor);
        Assert.Equal(Colors.LightGreen, b.BackgroundColor);
        Assert.Equal("SERVS: 2", ((Label)a.Children[3]).Text);
        Assert.Equal(Colors.Blue, ((Label)a.Children[3]).TextColor);
        Assert.Equal("SERVS :0", ((Label)b.Children[3]).Text);
        Assert.Equal(Colors.Red, ((Label)b.Children[3]).TextColor);

        // Hovering paints the button yellow. The color is changed in the table before the pointer
        // leaves, and the button must come back Orange, so leaving reads the stored color again.
        p.Run($"pointer \"{conLogo}\" entered");
        Assert.Equal(Colors.Yellow, a.BackgroundColor);
        BaseDatos.Consulta("UPDATE clients SET cnt_color_code = 'Orange' WHERE cnt_dx = @p0", conLogo);
        p.Run($"pointer \"{conLogo}\" exited");
        Assert.Equal(Colors.Orange, a.BackgroundColor);

        // Tapping the client opens its service window; the loading indicator must be stopped
        // afterwards.
        p.Run($"tap \"{conLogo}\"");
        var servicio = Assert.IsType<ServociosDorbeno>(p.Host.App.Windows.Last().Page);
        Assert.Equal(IdCliente(conLogo).ToString(), servicio.client_id);
        Assert.False(((ActivityIndicator)a.Children[2]).IsRunning);
    }

    [Fact]
    public void BarraDeTareasCambiaYCierraVistas()
    {
        string usuario = BaseDatos.NuevoUsuario("Barra.1");
        using var p = new Programa();
        Entrar(p, usuario, "Barra.1");
        var barra = Control<FlexLayout>(p, "windowsopened");
        var trabajo = Control<VerticalStackLayout>(p, "botoneraIni");
        // Each taskbar row is a HorizontalStackLayout with a title button (index 0) and a close
        // button (index 1). The INICIO row hides its close button.
        List<Button> Fila(string texto) => barra.Children.Cast<HorizontalStackLayout>().Select(h => h.Children.Cast<Button>().ToList()).Single(f => f[0].Text == texto);
        Assert.False(Fila("INICIO")[1].IsVisible);

        p.Run("click VerMenus");
        p.Run("tap \"SERVICIOS\"");
        p.Run("tap \"BUSQUEDA DE EXPEDIENTES\"");
        p.Run("click VerMenus");
        p.Run("tap \"ADMINISTRACION\"");
        p.Run("tap \"FACTURACION\"");
        // Views are added in the order they were opened; the search view's title is shortened to
        // "BUSQUEDA EXP.".
        Assert.Equal(["INICIO", "BUSQUEDA EXP.", "FACTURACION"], barra.Children.Cast<HorizontalStackLayout>().Select(h => ((Button)h.Children[0]).Text));

        // Tapping a title brings that view back as the only child of the work area.
        p.Run("click INICIO");
        Assert.IsType<inicioBotonera>(Assert.Single(trabajo.Children));
        p.Run("click \"BUSQUEDA EXP.\"");
        Assert.IsType<BusquedaServiciosDorbeno>(Assert.Single(trabajo.Children));
        ((IButtonController)Fila("BUSQUEDA EXP.")[1]).SendClicked();
        // The close button is clicked through IButtonController. The empty Run then gives the host
        // a turn before the checks.
        p.Run("");
        // Closing the view that is shown falls back to the client panel and removes only that
        // view's taskbar row.
        Assert.IsType<inicioBotonera>(Assert.Single(trabajo.Children));
        Assert.Equal(["INICIO", "FACTURACION"], barra.Children.Cast<HorizontalStackLayout>().Select(h => ((Button)h.Children[0]).Text));
    }

    [Fact]
    public void CambioDePasswordAplicaCadaRegla()
    {
        string usuario = BaseDatos.NuevoUsuario("Vieja.123");
        using (var p = new Programa())
        {
            Entrar(p, usuario, "Vieja.123");
            p.Run("click empleadoperfil");
            p.Run("tap \"CAMBIO DE PASSWORD\"");
            Assert.IsType<passwordReset>(p.Pagina);
            Assert.Equal("CAMBIO DE CONTRASEÑA", p.Pagina.Window.Title);
            // Each pair breaks exactly one rule, and each rule shows its own alert: wrong old
            // password, same password, fewer than 8 characters, no special character, no uppercase
            // letter.
            foreach (var (vieja, nueva, mensaje) in new[] {
                ("Otra.123", "Nueva.1234", "LA CONTRASEÑA ANTERIOR ES INCORRECTA"),
                ("Vieja.123", "Vieja.123", "LAS CONTRASEÑAS DEBEN SER DISTINTAS"),
                ("Vieja.123", "Nu.1234", "LA CONTRASEÑA DEBE TENER MINIMO 8 LETRAS"),
                ("Vieja.123", "Nueva1234", "DEBES AGREGAR AL MENOS 1 CARACTER ESPECIAL"),
                ("Vieja.123", "nueva.1234", "LA CONTRASEÑA DEBE TENER AL MENOS UNA LETRA MAYUSCULA Y UNA MINUSCULA") })
            {
                string salida = p.Run($"set oldpsw {vieja}", $"set newpsw {nueva}", "click CAMBIAR");
                Assert.Contains("ALERT GRUAS DORBENO: " + mensaje, salida);
                // The alert is dismissed before the next attempt.
                p.Run("answer OK");
            }
            // A password that passes every rule raises no alert.
            Assert.DoesNotContain("ALERT", p.Run("set oldpsw Vieja.123", "set newpsw Nueva@1234", "click CAMBIAR"));
        }
        // The new password is stored encrypted and must decrypt with BaseDatos.Llave. Logging in
        // with a new Programa proves the change took effect.
        string guardada = (string)BaseDatos.Valor("SELECT usr_pwd FROM sis_users WHERE usr_name = @p0", usuario);
        Assert.Equal("Nueva@1234", Seguridad.Decrypt(guardada, BaseDatos.Llave));
        using var q = new Programa();
        Entrar(q, usuario, "Nueva@1234");
    }

    [Fact]
    public void AutoIngresoYColorDeFondoSeGuardan()
    {
        string usuario = BaseDatos.NuevoUsuario("Fondo.1");
        string datos;
        using (var p = new Programa())
        {
            // p.Datos is handed to the next Programa, which then starts with the same stored
            // preferences and secure storage.
            datos = p.Datos;
            var inicio = Entrar(p, usuario, "Fondo.1");
            // Autologin on stores the flag and a saved password; off clears both.
            p.Run("click empleadoperfil", "toggle autologin on");
            Assert.True(Preferences.Get("autologinsw", false));
            Assert.NotNull(SecureStorage.GetAsync("passWD").Result);
            p.Run("toggle autologin off");
            Assert.False(Preferences.Get("autologinsw", true));
            Assert.Null(SecureStorage.GetAsync("passWD").Result);

            // AZUL sets a fixed background color and removes any background image.
            p.Run("pick fondocolor AZUL");
            Assert.Equal(Color.FromRgb(189, 215, 238), inicio.BackgroundColor);
            Assert.Null(inicio.BackgroundImageSource);
        }
        // The login page of the next run already shows the saved color, and its autologin switch
        // is off.
        using var q = new Programa(datos);
        Assert.Equal(Color.FromRgb(189, 215, 238), q.Pagina.BackgroundColor);
        Assert.False(q.Pagina.FindByName<Switch>("autologinsw").IsToggled);
        var inicio2 = Entrar(q, usuario, "Fondo.1");
        // After the wait, the picker must have restored AZUL as its selection.
        q.Run("wait 1800");
        Assert.Equal("AZUL", ((ColoresFondo)Control<Picker>(q, "fondocolor").SelectedItem)._colorNm);
        Assert.Equal(Color.FromRgb(189, 215, 238), inicio2.BackgroundColor);
        q.Run("click empleadoperfil", "pick fondocolor 0");
        // Index 0 stores BACKCOLOR as an empty string. The default "x" tells an empty stored value
        // apart from a missing key.
        Assert.Equal("", Preferences.Get("BACKCOLOR", "x"));
    }

    [Fact]
    public void InterruptorTestCambiaElPie()
    {
        // Only the user created with puedeTest: 1 is meant to see the test switch row.
        string puede = BaseDatos.NuevoUsuario("Test.1", puedeTest: 1), noPuede = BaseDatos.NuevoUsuario("Test.1");
        using (var p = new Programa())
        {
            Entrar(p, puede, "Test.1");
            p.Run("wait 1800", "click empleadoperfil");
            Assert.True(Control<HorizontalStackLayout>(p, "testhl").IsVisible);
            // The switch sets the shared settings flag, and the footer changes to PRUEBA in red;
            // off restores PROD.
            p.Run("toggle testsw on");
            Assert.True(CapaDeNegocio.SettingsClase.GetInstance().Test);
            Assert.StartsWith("GRUAS, MANIOBRAS Y TRASLADOS: PRUEBA - LOCAL,", Control<Label>(p, "footerLbl").Text);
            Assert.Equal(Colors.Red, Control<Label>(p, "footerLbl").TextColor);
            p.Run("toggle testsw off");
            Assert.False(CapaDeNegocio.SettingsClase.GetInstance().Test);
            Assert.StartsWith("GRUAS, MANIOBRAS Y TRASLADOS: PROD. - LOCAL,", Control<Label>(p, "footerLbl").Text);
        }
        using var q = new Programa();
        Entrar(q, noPuede, "Test.1");
        q.Run("wait 1800");
        // A user without the permission does not see the row after the same wait.
        Assert.False(Control<HorizontalStackLayout>(q, "testhl").IsVisible);
    }

    [Fact]
    public void FotoPieYTitulo()
    {
        // A 200x120 photo is linked to the new user through its employee row.
        BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_pic) VALUES ('FOTO INI', @p0)", Png(200, 120));
        object empleado = BaseDatos.Valor("SELECT MAX(emp_id) FROM employees");
        string usuario = BaseDatos.NuevoUsuario("Foto.1");
        BaseDatos.Consulta("UPDATE sis_users SET usr_employee_id = @p0 WHERE usr_name = @p1", empleado, usuario);
        using var p = new Programa();
        var inicio = Entrar(p, usuario, "Foto.1");
        Assert.Equal("GRUAS, MANIOBRAS Y TRASLADOS - " + usuario, inicio.Window.Title);
        var foto = Assert.IsType<StreamImageSource>(Control<ImageButton>(p, "empleadoperfil").Source);
        // The profile button shows the photo resized to 50x50.
        using (var bmp = SKBitmap.Decode(foto.Stream(CancellationToken.None).Result))
            Assert.Equal((50, 50), (bmp.Width, bmp.Height));
        // The footer is "PROD. - LOCAL", the user in capitals, extension 101, then a day, a month
        // name in capitals with an optional dot, a four-digit year and the time.
        Assert.Matches($"^GRUAS, MANIOBRAS Y TRASLADOS: PROD\\. - LOCAL, {usuario.ToUpper()} EXT:101 \\d\\d DE [A-Z]+\\.? DEL \\d{{4}} \\d\\d:\\d\\d$", Control<Label>(p, "footerLbl").Text);
        // The chat label uses the employee's name with the user appended, as the chat tests
        // expect.
        Assert.Equal("NOMBRE " + usuario, Control<Label>(p, "userChat").Text);

        // An employee without a photo keeps the default image.
        BaseDatos.Consulta("INSERT INTO employees (emp_showname) VALUES ('SIN FOTO')");
        // A second user is linked to the newest employee, which has no photo.
        string otro = BaseDatos.NuevoUsuario("Foto.1");
        BaseDatos.Consulta("UPDATE sis_users SET usr_employee_id = (SELECT MAX(emp_id) FROM employees) WHERE usr_name = @p0", otro);
        using var q = new Programa();
        Entrar(q, otro, "Foto.1");
        Assert.Equal("usuario.png", ((FileImageSource)Control<ImageButton>(q, "empleadoperfil").Source).File);
    }
}
