// The service capture window, part 2 (issue 7): pasted text with the spelling stand-in, nearest operators with the
// GPS gateway stand-in. Opened from the client panel after the login, against MariaDB.
using DraveTra.Servicios;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Tests on the service capture page, opened through the CapturaTests helpers, each seeding its own
/// rows under a unique marker.
/// </summary>
public class CapturaExtrasTests
{
    /// <summary>
    /// Makes a client whose name starts with CEX plus a unique value, with colour, folio 500 and
    /// serie CP; returns the name, which Abrir uses to find the panel button.
    /// </summary>
    static string Cliente()
    {
        string nombre = "CEX" + BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO clients (cnt_dx, cnt_color_code, cnt_folio, cnt_serie) VALUES (@p0, '#FFE0C0', 500, 'CP')", nombre);
        return nombre;
    }

    // Login as a role-2 user, then the client's button on the panel (as CapturaTests opens it).
    static ServociosDorbeno Abrir(Programa p, string cliente) => CapturaTests.Abrir(p, CapturaTests.Usuario(), cliente);

    /// <summary>
    /// Passes straight through to CapturaTests.Run.
    /// </summary>
    static string Run(Programa p, params string[] comandos) => CapturaTests.Run(p, comandos);

    [Fact]
    public async Task PegaElTextoDelPortal()
    {
        // A Suplente named LanguageTool, bound to DRAVETRA_LANGUAGETOOL for this test and disposed
        // when it ends.
        using var lt = new Suplente("LanguageTool", "DRAVETRA_LANGUAGETOOL", "");
        string m = BaseDatos.Unico("");
        // Two parsing rules: text after TITULARm: goes to Pentry_titular, and text after TELm:
        // goes to Pentry_contacto, which stops at EXT.
        BaseDatos.Consulta("INSERT INTO clipboard_portal (field, string_reference, string_next) VALUES ('Pentry_titular', @p0, ''), ('Pentry_contacto', @p1, 'EXT')",
            "TITULAR" + m + ":", "TEL" + m + ":");
        using var p = new Programa();
        var s = Abrir(p, Cliente());
        // A broken letter (U+FFFD) is mended from the word list, then accents go and all is upper case.
        await Clipboard.SetTextAsync($"Titular{m}: Pe\uFFFDa Juan\r\nTel{m}:\t8112345678 ext 12\r\n");
        // The button reads the clipboard and fills the fields; "ext 12" is cut off by the contact
        // rule's EXT stop.
        Run(p, "click decopiadobtn", "wait 1500");
        Assert.Equal("PENA JUAN", s.FindByName<Entry>("Pentry_titular").Text);
        Assert.Equal("8112345678", s.FindByName<Entry>("Pentry_contacto").Text);
    }

    [Fact]
    public void OperadoresCercanos()
    {
        string m = BaseDatos.Unico("");
        // Three operators on shift today with their trucks; the gateway keeps the trucks' positions.
        foreach (var o in new[] { "A", "B", "C" })
        {
            BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator) VALUES (@p0, 1)", "OP" + o + m);
            // Each operator's attendance covers the whole of today with a truck named E plus its
            // letter and the marker, the key the gateway's positions use.
            BaseDatos.Consulta("INSERT INTO attendance (emp_id, att_date, att_start, att_end, att_veh_economy) SELECT emp_id, CURDATE(), '00:00:00', '23:59:59', @p1 FROM employees WHERE emp_showname = @p0",
                "OP" + o + m, "E" + o + m);
        }
        // Truck positions; measured from the location set below, 25.68, -100.31, EB is 0.01
        // degrees away, EC 2.5 and EA 10.
        using var gps = new Suplente("GpsGateway", "DRAVETRA_GPS_GATEWAY", "/", $"EA{m}=35.68,-100.31", $"EB{m}=25.69,-100.31", $"EC{m}=25.68,-102.81");
        string cliente = Cliente();
        string exp = "G" + m;
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio) SELECT cnt_id, @p1, '77' FROM clients WHERE cnt_dx = @p0", cliente, exp);
        using var p = new Programa();
        var s = Abrir(p, cliente);
        // Enter on the expediente asks whether to load the service; SI loads it, and the location
        // is then set as coordinates.
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI", "set Pentry_ubicacion 25.68, -100.31");
        // Enter twice on the empty operator: the operators by the distance of their trucks (10, 0.01, 2.5).
        Run(p, "complete Pentry_operador_id", "complete Pentry_operador_id", "wait 1500");
        // The operator list is the page's only CollectionView; names are filtered by the marker
        // because other operators may be on shift today.
        var lista = ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<CollectionView>().Single();
        var nombres = ((List<Operadores>)lista.ItemsSource).Select(o => o.emp_showname).Where(n => n.EndsWith(m)).ToList();
        Assert.Equal(new[] { "OPB" + m, "OPC" + m, "OPA" + m }, nombres);
        // An address instead of coordinates: the operators come back, with no distance to order them by.
        Run(p, "click X", "set Pentry_ubicacion \"Av. Juarez 100, Monterrey\"", "complete Pentry_operador_id", "complete Pentry_operador_id", "wait 1500");
        lista = ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<CollectionView>().Single();
        // Compared sorted, since with no distance there is no order to check.
        Assert.Equal(new[] { "OPA" + m, "OPB" + m, "OPC" + m }, ((List<Operadores>)lista.ItemsSource).Select(o => o.emp_showname).Where(n => n.EndsWith(m)).Order());
    }

    [Fact]
    public void BorraExtrasEconomicosYDiferencias()
    {
        string m = BaseDatos.Unico("");
        string cliente = Cliente();
        BaseDatos.Consulta("INSERT INTO arrival_times (ta_dx) VALUES (@p0)", m + " MIN");
        BaseDatos.Consulta("INSERT INTO fails (fail_dx) VALUES (@p0)", "FALLA" + m);
        BaseDatos.Consulta("INSERT INTO cities (city_dx) VALUES (@p0)", "CIUDAD" + m);
        BaseDatos.Consulta("INSERT INTO difs_catalog (dif_dx) VALUES (@p0)", "MOTIVO" + m);
        BaseDatos.Consulta("INSERT INTO authorizers (cnt_id, auth_fullname) SELECT cnt_id, @p1 FROM clients WHERE cnt_dx = @p0", cliente, "AUT" + m);
        string exp = "B" + m;
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio, entry_autoriza, entry_falla, entry_tiempo_arribo_id, entry_Auxilio_Vial, formaDePago, entry_bank, "
            + "entry_observaciones, entry_municipio_dx, entry_costo, entry_extra, entry_xtended_total, entry_diferencia) SELECT cnt_id, @p1, '77', @p2, @p3, "
            + "(SELECT ta_id FROM arrival_times WHERE ta_dx = @p4), 1, 'TRANSFERENCIA', 'BBVA', 'OBS', @p5, 1000, 450, 300, 70 FROM clients WHERE cnt_dx = @p0",
            cliente, exp, "AUT" + m, "FALLA" + m, m + " MIN", "CIUDAD" + m);
        // The entry's sums match the rows below: extras 100 + 350 = 450, xtended 100 + 200 = 300,
        // differences 30 + 40 = 70.
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
        Programa p = null;
        ServociosDorbeno s = null;
        BaseDatos.Consulta("INSERT INTO entry_extras (entry_id, concept, amount, neto, obs, usr_id) VALUES (@p0, 'A', 100, 0, '', 0), (@p0, 'B', 350, 0, '', 0)", id);
        BaseDatos.Consulta("INSERT INTO entry_xtended (entry_id, x_folio, amount, obs, usr_id) VALUES (@p0, 'F-1', 100, '', 0), (@p0, 'F-2', 200, '', 0)", id);
        BaseDatos.Consulta("INSERT INTO entry_difs (entry_id, dif_id, amount, tax, obs, usr_id) SELECT @p0, dif_id, 30, 0, '', 0 FROM difs_catalog WHERE dif_dx = @p1", id, "MOTIVO" + m);
        BaseDatos.Consulta("INSERT INTO entry_difs (entry_id, dif_id, amount, tax, obs, usr_id) SELECT @p0, dif_id, 40, 0, '', 0 FROM difs_catalog WHERE dif_dx = @p1", id, "MOTIVO" + m);
        // On each page the first row is ticked and deleted; closing shows the service's new sum. Economicos: client 5 only.
        foreach (var (campo, columna, queda) in new[] { ("Pentry_extra", "entry_extra", 350m), ("Pentry_diferencia", "entry_diferencia", 40m), ("Pentry_xtended_total", "entry_xtended_total", 200m) })
        {
            // The xtended page works only for client 5, so the entry moves to client 5, which gets
            // an authorizer with the same name as the one the entry names.
            if (campo == "Pentry_xtended_total")
            {
                // INSERT IGNORE keeps an existing client 5; the update renames it only if its name
                // contains a space, and always enables panel access and active.
                BaseDatos.Consulta("INSERT IGNORE INTO clients (cnt_id, cnt_dx) VALUES (5, @p0)", "CINCO" + m);
                BaseDatos.Consulta("UPDATE clients SET cnt_dx = IF(cnt_dx LIKE '% %', @p0, cnt_dx), cnt_panel_access = 1, cnt_active = 1 WHERE cnt_id = 5", "CINCO" + m);
                BaseDatos.Consulta("UPDATE entries SET entry_cnt_id = 5 WHERE entry_id = @p0", id);
                BaseDatos.Consulta("INSERT INTO authorizers (cnt_id, auth_fullname) VALUES (5, @p0)", "AUT" + m);
                cliente = (string)BaseDatos.Valor("SELECT cnt_dx FROM clients WHERE cnt_id = 5");
            }
            // The page opens on the first pass and opens again for client 5, disposing the earlier
            // Programa.
            if (p == null || campo == "Pentry_xtended_total")
            {
                p?.Dispose();
                p = new Programa();
                s = Abrir(p, cliente);
                Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");
                // The update ends with its message (on a cold start after the command returns): read and closed.
                p.Esperar(() => p.Host.Dialogs.Count > 0, 20);
                Run(p, "");
            }
            // Focusing a sum field opens its detail page, not s, with one checkbox per row, two
            // here.
            Run(p, "focus " + campo);
            var pagina = p.Pagina;
            Assert.NotSame(s, pagina);
            Assert.Equal(2, ((IVisualTreeElement)pagina).GetVisualTreeDescendants().OfType<CheckBox>().Count());
            ((IVisualTreeElement)pagina).GetVisualTreeDescendants().OfType<CheckBox>().First().IsChecked = true;
            Run(p, "click ELIMINAR");
            Assert.Single(((IVisualTreeElement)pagina).GetVisualTreeDescendants().OfType<CheckBox>());
            Run(p, "click CERRAR");
            Assert.Same(s, p.Pagina);
            // The column and the field both show the remaining sum, the field formatted with two
            // decimals.
            Assert.Equal(queda, BaseDatos.Valor("SELECT " + columna + " FROM entries WHERE entry_id = @p0", id));
            Assert.Equal(queda.ToString("0.00"), s.FindByName<Entry>(campo).Text);
        }
        // p is reassigned in the loop, so it is disposed by hand.
        p.Dispose();
    }

    [Fact]
    public void CorrigeDesdeElMenu()
    {
        string cliente = Cliente();
        string exp = "M" + BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio) SELECT cnt_id, @p1, '77' FROM clients WHERE cnt_dx = @p0", cliente, exp);
        // A new user logs in so the menu, not the client panel, opens the correction page.
        string usuario = BaseDatos.NuevoUsuario("clave1");
        using var p = new Programa();
        p.Ingresar(usuario, "clave1");
        Run(p, "click VerMenus", "tap \"SERVICIOS\"", "tap \"CORREGIR EXPEDIENTE\"");
        var c = Assert.IsType<CorregirExp>(p.Pagina);
        // An expediente the client does not have is not found: nothing to take.
        Assert.DoesNotContain("UNHANDLED", Run(p, "pick iOldClient " + cliente, "set sOldExp X" + exp, "unfocus sOldExp"));
        // The expediente is looked up once the old client is chosen; the new one is cleaned of separators.
        Run(p, "pick iOldClient " + cliente, "set sOldExp " + exp, "unfocus sOldExp", "toggle iType on", "set sNewExp " + exp + "/M.", "unfocus sNewExp", "click validarbtn");
        // Here "/M." is cleaned to "-M": the slash becomes a dash and the trailing dot is dropped.
        Assert.Equal(exp + "-M", c.FindByName<Entry>("sNewExp").Text);
        Assert.Contains("EXPEDIENTE CORREGIDO CON EXITO", Run(p, "click corregirbetn", "wait 800"));
        // The LIKE finds the corrected expediente, since the old one no longer exists.
        Assert.Equal(exp + "-M", BaseDatos.Valor("SELECT entry_expediente FROM entries WHERE entry_expediente LIKE @p0", exp + "%"));
        // The expediente the lookup took for editing is let go once it is corrected.
        Assert.Equal(0, Convert.ToInt32(BaseDatos.Valor("SELECT entry_exp_enEdicion FROM entries WHERE entry_expediente = @p0", exp + "-M")));
        // The correction page closes once the correction succeeds.
        Assert.IsNotType<CorregirExp>(p.Pagina);

        // The client: refused while the new client has that expediente, then made.
        string otro = Cliente();
        // otro already holds exp-M, so moving the expediente to otro must be refused.
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio) SELECT cnt_id, @p1, '78' FROM clients WHERE cnt_dx = @p0", otro, exp + "-M");
        Run(p, "click VerMenus", "tap \"CORREGIR EXPEDIENTE\"");
        c = Assert.IsType<CorregirExp>(p.Pagina);
        Run(p, "pick iOldClient " + cliente, "set sOldExp " + exp + "-M", "unfocus sOldExp", "toggle iType2 on", "pick iNewClient " + otro, "click validarbtn");
        Assert.False(c.FindByName<Button>("corregirbetn").IsEnabled);
        // Renaming otro's entries frees exp-M, so validating again enables the correction.
        BaseDatos.Consulta("UPDATE entries SET entry_expediente = 'OTRO' WHERE entry_cnt_id = @p0", Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", otro)));
        Run(p, "click validarbtn");
        Assert.Contains("EXPEDIENTE CORREGIDO CON EXITO", Run(p, "click corregirbetn", "wait 800"));
        // The entry now belongs to otro.
        Assert.Equal(otro, BaseDatos.Valor("SELECT cnt_dx FROM entries JOIN clients ON cnt_id = entry_cnt_id WHERE entry_expediente = @p0", exp + "-M"));
    }

    [Fact]
    public void CorregirElFolioDejaElExpediente()
    {
        string cliente = Cliente();
        string exp = "F" + BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio) SELECT cnt_id, @p1, '77' FROM clients WHERE cnt_dx = @p0", cliente, exp);
        using var p = new Programa();
        var s = Abrir(p, cliente);
        // From the capture page: load the service, open the correction, choose the folio (iType1)
        // and set 78.
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI", "click corregirbtn", "toggle iType1 on", "set sNewFolio 78", "click validarbtn");
        Assert.Contains("EXPEDIENTE CORREGIDO CON EXITO", Run(p, "click corregirbetn", "wait 800"));
        Assert.Equal("78", BaseDatos.Valor("SELECT entry_folio FROM entries WHERE entry_expediente = @p0", exp));
        // The capture field still shows the unchanged expediente.
        Assert.Equal(exp, s.FindByName<Entry>("sExpediente").Text);
    }

    [Fact]
    public void CalleSugeridaLlevaSuId()
    {
        string m = BaseDatos.Unico("");
        // A city, colony and street chain, so each picker has a suggestion under this marker.
        BaseDatos.Consulta("INSERT INTO cities (city_dx) VALUES (@p0)", "CD" + m);
        BaseDatos.Consulta("INSERT INTO colonies (city_id, colony_dx) SELECT city_id, @p1 FROM cities WHERE city_dx = @p0", "CD" + m, "COL" + m);
        BaseDatos.Consulta("INSERT INTO streets (colony_id, street_dx) SELECT colony_id, @p1 FROM colonies WHERE colony_dx = @p0", "COL" + m, "CALLE" + m);
        string id = BaseDatos.Valor("SELECT street_id FROM streets WHERE street_dx = @p0", "CALLE" + m).ToString();
        using var p = new Programa();
        var s = Abrir(p, Cliente());
        // Both passes run on origin and destination; the municipio picker's name comes from the
        // colonia field's name.
        foreach (var (col, calle) in new[] { ("Pentry_colonia", "Pentry_calle"), ("Pentry_d_colonia", "Pentry_d_calle") })
        {
            // The partial text LLE plus the marker matches CALLE plus the marker, and tapping the
            // first suggestion binds its Streets row to the entry.
            Run(p, $"pick {col.Replace("colonia", "municipio")}_dx CD{m}", $"set {col}_dx COL{m}", $"tap {col}Coll 0", $"set {calle}_dx LLE{m}", $"tap {calle}Coll 0");
            Assert.Equal(id, ((Streets)s.FindByName<Entry>(calle + "_dx").BindingContext).street_id);
        }
    }

    [Fact]
    public void VentanasDeMapaSeMuestran()
    {
        using var p = new Programa();
        var s = Abrir(p, Cliente());
        // A destination link already present before the map opens.
        s.FindByName<Entry>("Pentry_destino_url").Text = "https://maps.app.goo.gl/antes";
        foreach (var (manejador, campo) in new[] { ("Ventana_desplazamiento", "Pentry_destino_url"), ("Ventana_origen", "Pentry_origen_url") })
        {
            int ventanas = p.Host.App.Windows.Count;
            // The private instance handlers are called by reflection with a null sender, as a
            // click would call them.
            typeof(ServociosDorbeno).GetMethod(manejador, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(s, [null, EventArgs.Empty]);
            Run(p, "wait 200");
            Assert.Equal(ventanas + 1, p.Host.App.Windows.Count);
            // The new window is the last one; its WebView opens on Google Maps.
            var mapa = (IVisualTreeElement)p.Host.App.Windows[^1].Page;
            Assert.Equal("https://www.google.com/maps", ((UrlWebViewSource)mapa.GetVisualTreeDescendants().OfType<WebView>().Single().Source).Url);
            // The user copies the place's link and adds it.
            Run(p, "clip https://maps.app.goo.gl/" + campo, "click \"Agregar Coordenadas\"", "wait 200");
            Assert.Equal("https://maps.app.goo.gl/" + campo, s.FindByName<Entry>(campo).Text);
        }
    }

    [Fact]
    public void MapaDeDestinoEscribeEnElHiloDeLaPagina()
    {
        using var p = new Programa();
        var s = Abrir(p, Cliente());
        var url = s.FindByName<Entry>("Pentry_destino_url");
        // A link whose page gives no centre stays as it is.
        Run(p, "set Pentry_destino_url https://maps.app.goo.gl/abc", "click mapadestino", "wait 3000", "close", "window 1");
        Assert.Equal("https://maps.app.goo.gl/abc", url.Text);
        bool fuera = false;
        // fuera becomes true if Text changes while a dispatch is required, i.e. off the page's
        // thread.
        url.PropertyChanged += (o, e) => fuera |= e.PropertyName == nameof(Entry.Text) && url.Dispatcher.IsDispatchRequired;
        // With the field empty, moving the map in the page's script makes the field receive the
        // map centre as a search link.
        Run(p, "set Pentry_destino_url \"\"", "click mapadestino", "wait 2000", "web moverMapa(0.01, -0.02)", "wait 4500");
        Assert.Equal("https://google.com/maps/search/20.6867,-103.3675", url.Text);
        Assert.False(fuera);
    }

    /// <summary>Two taps within the 800 ms the logo waits for the second.</summary>
    static string DobleToque(Programa p, params string[] luego) => p.Run("doubletap cntLogo") + Run(p, luego) + p.Run("wait 900");

    [Fact]
    public async Task ConfiguraElCopiado()
    {
        // The marker keeps this test's clipboard text and rules apart from others in the database.
        string m = BaseDatos.Unico("");
        using var p = new Programa();
        var s = Abrir(p, Cliente());
        // This copied text is what the later prompts keep or show.
        await Clipboard.SetTextAsync("PORTAL " + m);
        // Double tap on the logo: the font size; else keep the copied text for support; else the parsing rules.
        Assert.Contains("TAMAÑO DE LETRA", DobleToque(p, "answer 6"));
        Assert.Equal(6d, Preferences.Get("ServiciosFS", 4d));
        // Cancelling the size prompt leads to the question about keeping the copied text; ACEPTAR
        // stores it in clipboard_lost.
        Assert.Contains("¿GUARDAR, EL COPIADO PARA SER CONFIGURADO?", DobleToque(p, "cancel", "answer ACEPTAR"));
        Assert.Equal(1L, BaseDatos.Valor("SELECT COUNT(*) FROM clipboard_lost WHERE clipboard = @p0", "PORTAL " + m));
        // RECHAZAR opens the rules editor, whose third editor shows the copied text.
        DobleToque(p, "cancel", "answer RECHAZAR");
        var modal = (IVisualTreeElement)p.Pagina;
        var editores = modal.GetVisualTreeDescendants().OfType<Editor>().ToList();
        Assert.Equal("PORTAL " + m, editores[2].Text);
        var campo = modal.GetVisualTreeDescendants().OfType<Picker>().Single();
        // The picker's ClipboardsPortal item for Pentry_titular and the first entry form a field
        // rule that is saved to clipboard_portal.
        campo.SelectedItem = campo.ItemsSource.Cast<ClipboardsPortal>().First(c => c.fieldviewp == "Pentry_titular");
        modal.GetVisualTreeDescendants().OfType<Entry>().First().Text = "TITULAR" + m + ":";
        Run(p, "click \"GUARDAR DATOS CAMPOS\"");
        Assert.Equal("Pentry_titular", BaseDatos.Valor("SELECT field FROM clipboard_portal WHERE string_reference = @p0", "TITULAR" + m + ":"));
        // The first two editors hold a word and its replacement, saved to clipboard_adjust.
        editores[0].Text = "VIEJO" + m;
        editores[1].Text = "NUEVO" + m;
        Run(p, "click \"GUARDAR REMPLAZO DE PALABRAS\"");
        Assert.Equal("NUEVO" + m, BaseDatos.Valor("SELECT string_replace FROM clipboard_adjust WHERE string_reference = @p0", "VIEJO" + m));
    }
}
