// Web pages inside the app (the WebView stand-in drives chromium; outside hosts are stand-in pages
// under stubs/Portales), run from the program's start through the host against MariaDB.
using System.Net.WebSockets;
using System.Text;
using Xunit;

namespace DraveTra.Tests;

public partial class WebTests
{
    const string Clave = "web.1";

    // A client whose name is a menu row under SERVICIOS (opens its capture window), and a user with every menu.
    static (string usuario, string cliente, int id) ClienteConMenu()
    {
        string cliente = BaseDatos.Unico("WEBCLI");
        BaseDatos.Consulta("INSERT INTO clients (cnt_dx) VALUES (@p0)", cliente);
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", cliente));
        BaseDatos.Consulta("INSERT INTO sis_menus (id, parent, mnu_dx, mnu_name, mnu_order) VALUES (@p0, 1, @p1, 'cliente', 90)", 100000 + id, cliente);
        return (BaseDatos.NuevoUsuario(Clave), cliente, id);
    }

    [Fact]
    public void EnlacesDelMenuAbrenLaPaginaDeLaFila()
    {
        BaseDatos.Consulta("REPLACE INTO sis_urls VALUES ('zones_map', 'https://zonas.example.com/zonas.html'), ('costos_tag', 'https://zonas.example.com/costos.html')");
        using var p = new Programa();
        p.Ingresar(BaseDatos.NuevoUsuario(Clave), Clave);
        string salida = p.Run("click VerMenus", "tap HERRAMIENTAS", "tap \"MAPA DE ZONAS\"", "wait 1500", "web document.body.innerText");
        Assert.Contains("WEBVIEW navigated https://zonas.example.com/zonas.html", salida);
        Assert.Contains("NORTE\\tGUADALAJARA, ZAPOPAN", salida);
        salida = p.Run("window 0", "click VerMenus", "tap COSTOS", "wait 1500", "web document.title");
        Assert.Contains("WEB \"COSTOS\"", salida);
    }

    [Fact]
    public void HojaDeSeguimientoMuestraSuHtml()
    {
        var (usuario, _, id) = ClienteConMenu();
        string exp = BaseDatos.Unico("WSEG");
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_observaciones) VALUES (@p0, @p1, 'LLAMAR <ANTES>')", id, exp);
        using var p = new Programa();
        p.Ingresar(usuario, Clave);
        p.Run("click VerMenus", "tap SERVICIOS", "tap MONITOR", "wait 1000", $"pointer {exp} entered", "click seguimiento", "wait 1500");
        Assert.Equal("SEGUIMIENTO EXPEDIENTE: " + exp, p.Pagina.Window.Title);
        string html = p.Run("web document.body.innerHTML");
        Assert.Contains($"<b>Expediente:</b> {exp}</div>", html);
        Assert.Contains("<b>Observaciones:</b> LLAMAR &lt;ANTES&gt;", html);
    }

    [Fact]
    public void MapaDeOrigenYDestinoLlenanLaDireccion()
    {
        var (usuario, cliente, _) = ClienteConMenu();
        using var p = new Programa();
        p.Ingresar(usuario, Clave);
        p.Run("click VerMenus", "tap SERVICIOS", $"tap \"{cliente}\"", "wait 1000");
        var captura = p.Pagina;
        // A place typed in the origin: the map opens on it and its centre is read back.
        p.Run("set Pentry_ubicacion AV VALLARTA 1500", "click mapaorigen", "wait 7000");
        Assert.Equal("https://google.com/maps/search/20.6747,-103.3707", captura.FindByName<Entry>("Pentry_origen_url").Text);
        // No destination yet: the map has no centre until it is moved; then the field follows it.
        p.Run("window 1", "click mapadestino", "wait 2000", "web moverMapa(0.01, -0.02)", "wait 4500");
        Assert.Equal("https://google.com/maps/search/20.6867,-103.3675", captura.FindByName<Entry>("Pentry_destino_url").Text);
    }

    [Fact]
    public void MapaGpsMarcadorYMenuDelServicio()
    {
        var (usuario, _, id) = ClienteConMenu();
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente = 'GPS1001'");
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (@p0, 'GPS1001')", id);
        using var p = new Programa();
        p.Ingresar(usuario, Clave);
        p.Host.Patience = TimeSpan.FromSeconds(1);                 // the map's script loop never ends
        p.Run("click VerMenus", "tap HERRAMIENTAS", "tap \"NAVEGADOR MAPAS\"", "wait 2000");
        Assert.Contains("SERVICIO NO SELECCIONADO", p.Run("click mensajeop"));
        p.Run("answer OK");
        Assert.Contains("WEB \"GPS1001\"", p.Run("web clicMarcador('GPS1001')"));
        Assert.Contains("MENSAJE DE WHATSAPP DEL EXPEDIENTE: GPS1001", p.Run("click mensajeop"));
        p.Run("answer OK", "web clicMarcador('GPS1001')", "click seguimiento", "wait 1000");
        Assert.Equal("SEGUIMIENTO EXPEDIENTE: GPS1001", p.Pagina.Window.Title);
    }

    [Fact]
    public void PesoDelVehiculoEligeElTipoDeGrua()
    {
        BaseDatos.Consulta("INSERT INTO brands (brand_dx) SELECT 'NISSAN' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM brands WHERE brand_dx = 'NISSAN')");
        // The code picks the crane type by its place in the list (after "TIPO..."): the catalogue needs four.
        BaseDatos.Consulta("INSERT INTO pow_types (pow_type) SELECT t FROM (SELECT 'GRUA A' t UNION SELECT 'GRUA B' UNION SELECT 'GRUA C' UNION SELECT 'GRUA D') x WHERE (SELECT COUNT(*) FROM pow_types) < 4");
        var (usuario, cliente, _) = ClienteConMenu();
        using var p = new Programa();
        p.Ingresar(usuario, Clave);
        p.Run("click VerMenus", "tap SERVICIOS", $"tap \"{cliente}\"");
        p.Esperar(() => p.Pagina is Servicios.ServociosDorbeno, 20);
        var tipo = p.Pagina.FindByName<Picker>("Pentry_grua_tipo_id");
        p.Run("pick Pentry_brand_id NISSAN", "set Pentry_vehiculo VERSA", "unfocus Pentry_vehiculo");
        p.Esperar(() => tipo.SelectedIndex == 1);
        Assert.Equal(1, tipo.SelectedIndex);                       // 1,100 kg
        p.Run("set Pentry_vehiculo CASCADIA", "unfocus Pentry_vehiculo");
        p.Esperar(() => tipo.SelectedIndex == 3);
        Assert.Equal(3, tipo.SelectedIndex);                       // 12,500 kg
        Assert.Contains("LAUNCH https://www.google.com/search?q=NISSAN CASCADIA&udm=2&dpr=1", p.Run("click imgvehbtn"));
    }

    // The client with the id the portal code names (made when missing), its menu row, and a user with every
    // menu; user 210 is one of the two the code shows the PORTAL IA switch to.
    static (string usuario, string cliente) ClientePortal(int id, bool portalIA = false)
    {
        BaseDatos.Consulta("INSERT IGNORE INTO clients (cnt_id, cnt_dx) VALUES (@p0, @p1)", id, "PORTAL " + id);
        string cliente = (string)BaseDatos.Valor("SELECT cnt_dx FROM clients WHERE cnt_id = @p0", id);
        BaseDatos.Consulta("INSERT INTO sis_menus (id, parent, mnu_dx, mnu_name, mnu_order) VALUES (@p0, 1, @p1, 'cliente', 90) ON DUPLICATE KEY UPDATE mnu_dx = @p1", 100000 + id, cliente);
        string usuario = BaseDatos.NuevoUsuario(Clave);
        if (portalIA)
        {
            BaseDatos.Consulta("DELETE FROM sis_users WHERE usr_id = 210");
            BaseDatos.Consulta("UPDATE sis_users SET usr_id = 210 WHERE usr_name = @p0", usuario);
            BaseDatos.Consulta("UPDATE sis_user_menus SET usr_id = 210 WHERE usr_id = (SELECT usr_id FROM sis_users WHERE usr_name = @p0)", usuario);
        }
        return (usuario, cliente);
    }

    // A catalogue row the portal records name (matched against the form's pickers), inserted when missing.
    static void Catalogo(string tabla, string columnas, params object[] valores)
    {
        var c = columnas.Split(", ");
        BaseDatos.Consulta($"INSERT INTO {tabla} ({columnas}) SELECT {string.Join(", ", c.Select((x, i) => "@p" + i))} FROM DUAL " +
            $"WHERE NOT EXISTS (SELECT 1 FROM {tabla} WHERE {string.Join(" AND ", c.Select((x, i) => $"{x} = @p{i}"))})", valores);
    }

    // From the start to the capture window of the client, its portal opened and logged into with `cuenta`.
    // The browser keeps its sessions from one start to the next (as WebView2's profile does): it logs out first.
    static Page AbrirPortal(Programa p, string usuario, string cliente, string cuenta) =>
        AbrirPortal(p, usuario, cliente, "http://pmq.qualitas.com.mx/GRUASQ-APP/firma.gq", "salir()",
            $"document.getElementById('j_idt13:username').value = '{cuenta}'; document.getElementById('j_idt13:entrar').click()");

    // The same for any portal: its address, and the scripts that log into its stand-in page.
    static Page AbrirPortal(Programa p, string usuario, string cliente, string direccion, params string[] entrar)
    {
        p.Ingresar(usuario, Clave);
        p.Run("click VerMenus", "tap SERVICIOS", $"tap \"{cliente}\"", "wait 1000");
        var captura = p.Pagina;
        // The capture loop restarts itself every 12 s, so the host would never find the app idle.
        p.Host.Patience = TimeSpan.FromSeconds(1);
        string salida = p.Run("click portalwebbtn", "wait 2000");
        Assert.Equal(cliente, p.Pagina.Window.Title);
        Assert.Contains("WEBVIEW navigated " + direccion, salida);
        foreach (var script in entrar) p.Run("web " + script, "wait 1000");
        p.Run("window 1");
        return captura;
    }

    // The menu's WhatsApp capture is client 4's form: its portal button opens WhatsApp Web under that
    // client's name, and the page is reloaded once 1.5 s after it loads.
    [Fact]
    public void WhatsappAbreSuPaginaConElNombreDelCliente()
    {
        var (usuario, cliente) = ClientePortal(4);
        using var p = new Programa();
        p.Ingresar(usuario, Clave);
        p.Run("click VerMenus", "tap SERVICIOS", "tap \"CAPTURA DE WHATSAPP\"", "wait 1000");
        p.Host.Patience = TimeSpan.FromSeconds(1);
        string salida = p.Run("click portalwebbtn", "wait 3000");
        Assert.Equal(cliente, p.Pagina.Window.Title);
        Assert.Equal(2, salida.Split("WEBVIEW navigated https://web.whatsapp.com").Length - 1);
    }

    [Fact]
    public void QualitasCapturaManualLlenaLaFormaDelReporte()
    {
        var (usuario, cliente) = ClientePortal(16);
        using var p = new Programa();
        var antes = BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC1002'");
        var captura = AbrirPortal(p, usuario, cliente, "colision");
        p.Run("set sExpediente QC1002", "toggle portalvals on");
        p.Esperar(() => !string.IsNullOrEmpty(captura.FindByName<Entry>("Pentry_contacto").Text));
        Assert.Equal("MARIA GOMEZ RUIZ", captura.FindByName<Entry>("Pentry_titular").Text);
        Assert.Equal("3398765432", captura.FindByName<Entry>("Pentry_contacto").Text);
        Assert.Equal("20.6401, -103.4102", captura.FindByName<Entry>("Pentry_ubicacion").Text);
        Assert.Equal("AV LOPEZ MATEOS 2200", captura.FindByName<Entry>("Pentry_calle_dx").Text);
        Assert.Equal("PORTAL", captura.FindByName<Entry>("Pentry_autoriza").Text);
        Assert.Equal(antes, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC1002'"));
    }

    [Fact]
    public void QualitasVialCapturaManualLlenaOrigenYDestino()
    {
        var (usuario, cliente) = ClientePortal(4);
        using var p = new Programa();
        var captura = AbrirPortal(p, usuario, cliente, "vial");
        p.Run("set sExpediente QV2001", "toggle portalvals on");
        p.Esperar(() => !string.IsNullOrEmpty(captura.FindByName<Entry>("Pentry_contacto").Text));
        Assert.Equal("ING. CARLOS RIOS", captura.FindByName<Entry>("Pentry_autoriza").Text);
        Assert.Equal("LAURA MENDEZ", captura.FindByName<Entry>("Pentry_titular").Text);
        Assert.Equal("33 36581234", captura.FindByName<Entry>("Pentry_contacto").Text);
        Assert.Equal("AMERICANA", captura.FindByName<Entry>("Pentry_colonia_dx").Text);
        Assert.Equal("CIUDAD GRANJA", captura.FindByName<Entry>("Pentry_d_colonia_dx").Text);
        Assert.Equal("AV VALLARTA 5000", captura.FindByName<Entry>("Pentry_d_calle_dx").Text);
    }

    [Fact]
    public void QualitasCapturaAutomaticaGuardaUnaVezLosNuevos()
    {
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente IN ('QC1001', 'QC1002', 'QC0999')");
        var (usuario, cliente) = ClientePortal(16, portalIA: true);
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (16, 'QC1001')");
        using var p = new Programa();
        var captura = AbrirPortal(p, usuario, cliente, "colision");
        p.Run("toggle portalIA on");
        p.Esperar(() => BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC1002'") is 1L, 60);
        p.Run("wait 13000");                                        // a second pass finds it saved
        var guardado = BaseDatos.Consulta("SELECT entry_titular, entry_calle_dx FROM entries WHERE entry_expediente = 'QC1002'");
        Assert.Equal(1, guardado.Rows.Count);
        Assert.Equal("MARIA GOMEZ RUIZ", guardado.Rows[0]["entry_titular"]);
        Assert.Equal(1L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC1001'"));
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC0999'"));
    }

    // Both switches on: while the auto routine fills and saves the expediente it wrote into the form, the
    // next pass starts no manual routine on it; the portal's report is opened once (counted in the page).
    [Fact]
    public void QualitasAutomaticaConManualAbreElReporteUnaVez()
    {
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente IN ('QC1001', 'QC1002', 'QC0999')");
        var (usuario, cliente) = ClientePortal(16, portalIA: true);
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (16, 'QC1001')");
        using var p = new Programa();
        AbrirPortal(p, usuario, cliente, "colision");
        p.Run("window 2", "web localStorage.setItem('abiertos', 0); var abrir = window.abrir; "
            + "window.abrir = i => { localStorage.setItem('abiertos', +localStorage.getItem('abiertos') + 1); abrir(i); }; 0",
            "window 1", "toggle portalIA on", "toggle portalvals on");
        p.Esperar(() => BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'QC1002'") is 1L, 60);
        p.Run("wait 13000");
        Assert.Contains("WEB \"1\"", p.Run("window 2", "web localStorage.getItem('abiertos')"));
    }

    // Logged out, the auto capture sends one notice through the chat (the stand-in relay hands it to every
    // other connection); after a pass logged in, the next logout sends it again.
    [Fact]
    public void PortalSinSesionAvisaUnaVezPorElChat()
    {
        var relay = new ChatServer.Relay();
        relay.Start();
        try
        {
            using var ws = new ClientWebSocket();
            ws.ConnectAsync(new Uri("ws://127.0.0.1:41459"), CancellationToken.None).Wait();
            var tramas = new List<string>();
            _ = Task.Run(async () =>
            {
                var b = new byte[8192];
                while (true) { var r = await ws.ReceiveAsync(b, CancellationToken.None); lock (tramas) tramas.Add(Encoding.UTF8.GetString(b, 0, r.Count)); }
            });
            foreach (var exp in new[] { "QC1001", "QC1002" })       // already saved: the passes only look
                BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) SELECT 16, @p0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM entries WHERE entry_expediente = @p0)", exp);
            var (usuario, cliente) = ClientePortal(16, portalIA: true);
            using var p = new Programa();
            AbrirPortal(p, usuario, cliente, "http://pmq.qualitas.com.mx/GRUASQ-APP/firma.gq", "salir()");
            string aviso = $"EL PORTAL DEL CLIENTE {cliente} CERRO SESION";
            int Avisos() { lock (tramas) return tramas.Count(t => t.Contains(aviso)); }
            p.Run("toggle portalIA on", "wait 26000");
            Assert.Equal(1, Avisos());
            p.Run("window 2", "web document.getElementById('j_idt13:username').value = 'colision'; document.getElementById('j_idt13:entrar').click()",
                "wait 14000", "web salir()", "wait 14000");
            Assert.Equal(2, Avisos());
        }
        finally { relay.Stop(); }
    }
}
