// The service capture window (ServociosDorbeno), opened from the client panel after the login, against MariaDB.
using DraveTra.Servicios;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls.Internals;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Each test makes its own client with Cliente and its own user with Usuario, opens the capture
/// window through the login and panel with Abrir, drives it with text commands through Run, and
/// then checks both the controls and the database rows. Catalogue rows come from U, which creates
/// them once and shares them with every test.
/// </summary>
public class CapturaTests
{
    // Catalogue rows of one run (shared tables, so each name carries the run's mark).
    static readonly object candado = new();
    /// <summary>
    /// The run's mark, null until U has finished creating the catalogue rows.
    /// </summary>
    static string u;
    /// <summary>
    /// Returns the mark. The first read inserts one row into each catalogue the window lists:
    /// arrival time, brand with a car, colour, tow type, city with a colony and a street, fail, and
    /// an operator with a crane. Later reads return the cached mark without touching the database.
    /// </summary>
    static string U
    {
        get
        {
            lock (candado)
            {
                if (u != null) return u;
                // Each name below embeds this mark, so this run's rows are found by name in tables
                // that other runs also use.
                string m = BaseDatos.Unico("");
                BaseDatos.Consulta("INSERT INTO arrival_times (ta_dx) VALUES (@p0)", m + " MIN");
                BaseDatos.Consulta("INSERT INTO brands (brand_dx) VALUES (@p0)", "MARCA" + m);
                // INSERT ... SELECT resolves the parent id by the name just inserted, so the
                // parent row must come first. If it were missing, the SELECT would yield no rows
                // and nothing would be inserted. Colony, street and crane follow the same pattern.
                BaseDatos.Consulta("INSERT INTO cars (brand_id, car_dx) SELECT brand_id, @p1 FROM brands WHERE brand_dx = @p0", "MARCA" + m, "AUTO" + m);
                BaseDatos.Consulta("INSERT INTO colors (color_dx) VALUES (@p0)", "COLOR" + m);
                BaseDatos.Consulta("INSERT INTO pow_types (pow_type, pow_order) VALUES (@p0, 1)", "TIPO" + m);
                BaseDatos.Consulta("INSERT INTO cities (city_dx) VALUES (@p0)", "CIUDAD" + m);
                BaseDatos.Consulta("INSERT INTO colonies (city_id, colony_dx) SELECT city_id, @p1 FROM cities WHERE city_dx = @p0", "CIUDAD" + m, "COL" + m);
                BaseDatos.Consulta("INSERT INTO streets (colony_id, street_dx) SELECT colony_id, @p1 FROM colonies WHERE colony_dx = @p0", "COL" + m, "CALLE" + m);
                BaseDatos.Consulta("INSERT INTO fails (fail_dx) VALUES (@p0)", "FALLA" + m);
                BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator) VALUES (@p0, 1)", "OPER" + m);
                // The crane hangs from the operator, which is why picking the operator in
                // ListasDeSugerencias also fills in the crane.
                BaseDatos.Consulta("INSERT INTO pows (veh_economy, emp_id) SELECT @p1, emp_id FROM employees WHERE emp_showname = @p0", "OPER" + m, "G" + m);
                // The mark is cached only after every insert has succeeded. If an insert throws, u
                // stays null and the next read starts over with a fresh mark from Unico.
                return u = m;
            }
        }
    }

    /// <summary>A client of the panel (one word, so the panel label can be tapped), with its subaccount and authoriser.</summary>
    static string Cliente(int id = 0, string color = "#FFE0C0")
    {
        // With id 0, the client is inserted at max(largest id, 1000) + 1, for example 1001 when
        // the largest id is 37, with folio 500. Tests later see that folio as the provisional "T -
        // 500" and as the saved folio.
        string nombre = "CAP" + BaseDatos.Unico("");
        // Ids above 1000: the page has rules for some low ids (4, 5, 7, 16, 44...).
        if (id == 0) BaseDatos.Consulta("INSERT INTO clients (cnt_id, cnt_dx, cnt_color_code, cnt_folio, cnt_serie) "
            + "SELECT GREATEST(IFNULL(MAX(cnt_id), 0), 1000) + 1, @p0, @p1, 500, 'CP' FROM clients", nombre, color);
        else
        {
            // With a fixed id, INSERT IGNORE keeps any client that already has that id instead of
            // failing.
            BaseDatos.Consulta("INSERT IGNORE INTO clients (cnt_id, cnt_dx) VALUES (@p0, @p1)", id, nombre);
            // The client is renamed only when its current name contains a space, so the panel
            // label stays one tappable word. Panel access and the active flag are switched on in
            // either case.
            BaseDatos.Consulta("UPDATE clients SET cnt_dx = IF(cnt_dx LIKE '% %', @p1, cnt_dx), cnt_panel_access = 1, cnt_active = 1 WHERE cnt_id = @p0", id, nombre);
            // Reads back the name that is actually stored, which may be the existing one-word name
            // rather than nombre.
            nombre = (string)BaseDatos.Valor("SELECT cnt_dx FROM clients WHERE cnt_id = @p0", id);
        }
        // Attached by name lookup. A fixed-id client that is requested again gains another
        // subaccount and authoriser on each call.
        BaseDatos.Consulta("INSERT INTO subaccounts (cnt_id, sub_dx) SELECT cnt_id, @p1 FROM clients WHERE cnt_dx = @p0", nombre, "SUB" + U);
        // The same full name that Servicio writes into entry_autoriza, so that loaded services
        // match an existing authoriser.
        BaseDatos.Consulta("INSERT INTO authorizers (cnt_id, auth_fullname) SELECT cnt_id, @p1 FROM clients WHERE cnt_dx = @p0", nombre, "AUT" + U + " PEREZ");
        return nombre;
    }

    /// <summary>
    /// Client id looked up by its unique name, for the client_costs checks.
    /// </summary>
    static int Id(string cliente) => Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", cliente));

    /// <summary>
    /// A new user with password clave1, then the role. With the default 2 the operator entry is
    /// enabled; with role 0 it is not (see AbreLaVentanaDelCliente).
    /// </summary>
    internal static string Usuario(int rol = 2)
    {
        string usuario = BaseDatos.NuevoUsuario("clave1");
        BaseDatos.Consulta("UPDATE sis_users SET usr_role_id = @p1 WHERE usr_name = @p0", usuario, rol);
        return usuario;
    }

    /// <summary>Login, then the client's button on the panel: the capture window opens.</summary>
    internal static ServociosDorbeno Abrir(Programa p, string usuario, string cliente)
    {
        p.Ingresar(usuario, "clave1");
        // Up to 20 rounds of waiting 250 ms and tapping the client's label, about 5 seconds in
        // all, which tolerates the panel loading after login. The loop stops as soon as the
        // capture window is the current page.
        for (int i = 0; i < 20 && p.Pagina is not ServociosDorbeno; i++) Run(p, "wait 250", "tap " + cliente);
        // Fails the test if the window never opened, and otherwise returns it typed.
        return Assert.IsType<ServociosDorbeno>(p.Pagina);
    }

    /// <summary>Runs the commands; each plain message (one button) that opens is read and closed with its button.</summary>
    internal static string Run(Programa p, params string[] comandos)
    {
        string salida = "";
        foreach (var c in comandos)
        {
            // After each command, every alert without an Accept button is answered "ok", including
            // alerts opened by that answer. Yes/no questions stay open, which is why tests follow
            // "click savebtn" with "answer SI".
            salida += p.Run(c);
            while (p.Host.Dialogs.FirstOrDefault() is AlertArguments { Accept: null }) salida += p.Run("answer ok");
        }
        return salida;
    }

    /// <summary>
    /// Typed FindByName shorthand for the window's named controls.
    /// </summary>
    static T C<T>(ServociosDorbeno s, string nombre) where T : Element => s.FindByName<T>(nombre);

    /// <summary>A service of the client as expediente_SaveN leaves it (columns not given keep their defaults).</summary>
    static int Servicio(string cliente, string exp, string extra = "")
    {
        // Inserts the row straight into entries. It carries folio '77', the run's authoriser,
        // fail, arrival time and origin city, roadside flag 1, a transfer payment with its bank,
        // and observations "OBS". The window is expected to show these values back when the
        // service is loaded.
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio, entry_autoriza, entry_falla, entry_tiempo_arribo_id, entry_Auxilio_Vial, "
            + "formaDePago, entry_bank, entry_observaciones, entry_municipio_dx) SELECT cnt_id, @p1, '77', @p2, @p3, (SELECT ta_id FROM arrival_times WHERE ta_dx = @p4), 1, 'TRANSFERENCIA', 'BBVA', 'OBS', @p5 "
            + "FROM clients WHERE cnt_dx = @p0", cliente, exp, "AUT" + U + " PEREZ", "FALLA" + U, U + " MIN", "CIUDAD" + U);
        // Found by expediente, which is unique because each caller builds it from Unico.
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
        // extra is a SET fragment appended as raw SQL, so callers may use subselects. An empty
        // string leaves the column defaults untouched.
        if (extra != "") BaseDatos.Consulta("UPDATE entries SET " + extra + " WHERE entry_id = @p0", id);
        return id;
    }

    [Fact]
    public void AbreLaVentanaDelCliente()
    {
        string cliente = Cliente();
        // Only three bytes; the test checks that the image gets a stream source, not that the
        // image decodes.
        BaseDatos.Consulta("UPDATE clients SET cnt_Logo = @p1 WHERE cnt_dx = @p0", cliente, new byte[] { 1, 2, 3 });
        // The first program is disposed before a second user with another role opens the same
        // client.
        using (var p = new Programa())
        {
        var s = Abrir(p, Usuario(rol: 2), cliente);

        // The window title is the client's name.
        Assert.Equal(cliente, s.Window.Title);
        // The background is the client's cnt_color_code, which Cliente defaults to #FFE0C0.
        Assert.Equal(Color.Parse("#FFE0C0"), C<VerticalStackLayout>(s, "servicios_dorbeno").BackgroundColor);
        Assert.IsType<StreamImageSource>(C<Image>(s, "cntLogo").Source);
        // Before saving, the folio shows as "T - " followed by the client's next folio, 500.
        Assert.Equal("T - 500", C<Entry>(s, "Pentry_folio").Text);
        Assert.Contains("SUB" + U, C<Picker>(s, "sSubClient").Items);
        Assert.Contains(U + " MIN", C<Picker>(s, "Pentry_tiempo_arribo_id").Items);
        Assert.Contains("MARCA" + U, C<Picker>(s, "Pentry_brand_id").Items);
        Assert.Contains("COLOR" + U, C<Picker>(s, "Pentry_color").Items);
        Assert.Contains("TIPO" + U, C<Picker>(s, "Pentry_grua_tipo_id").Items);
        Assert.Contains("CIUDAD" + U, C<Picker>(s, "Pentry_municipio_dx").Items);
        Assert.Contains("CIUDAD" + U, C<Picker>(s, "Pentry_d_municipio_dx").Items);
        Assert.Contains(s.sugerenciasAutoriza, a => a.auth_fullname == "AUT" + U + " PEREZ");
        Assert.Contains(s.sugerenciasFalla, f => f.fail_dx == "FALLA" + U);
        Assert.Contains(s.sugerenciaOperadores, o => o.emp_showname == "OPER" + U);
        Assert.Contains(s.sugerenciaGruas, g => g.veh_economy == "G" + U);
        Assert.True(C<Entry>(s, "Pentry_operador_id").IsEnabled);
        // The follow-up grid shows the procedure's headers for a new service.
        var cabeceras = C<Grid>(s, "hisfollowandcomments").Children.OfType<Label>().Select(l => l.Text);
        // Exactly four header labels, in this order, for a service that has no follow-ups.
        Assert.Equal(["Fecha", "Llamó", "Comentario", "Usuario"], cabeceras);
        }

        // Other roles do not assign operator and crane.
        using var q = new Programa();
        // Role 0: both the operator and crane entries are disabled.
        var t = Abrir(q, Usuario(rol: 0), cliente);
        Assert.False(C<Entry>(t, "Pentry_operador_id").IsEnabled);
        Assert.False(C<Entry>(t, "Pentry_veh_id").IsEnabled);
    }

    [Fact]
    public void CapturaYGuardaUnServicioNuevo()
    {
        string cliente = Cliente();
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        string exp = "E" + BaseDatos.Unico("");

        // Each validation, in the order the save makes them.
        Run(p, "set sExpediente " + exp + "/A");
        // Each save first asks a yes/no question answered SI. The first missing field then comes
        // back as a one-button message that Run reads and closes.
        string salida = Run(p, "click savebtn", "answer SI");
        Assert.Contains("QUIEN AUTORIZA ES REQUERIDO", salida);
        // Typing filters the suggestions, and tapping item 0 takes the run's authoriser.
        Run(p, "set Pentry_autoriza AUT" + U, "tap autorizacoll 0");
        Assert.Contains("TIEMPO DE ARRIBO ES REQUERIDO", Run(p, "click savebtn", "answer SI"));
        Run(p, $"pick Pentry_tiempo_arribo_id {U} MIN");
        Assert.Contains("LA FALLA ES REQUERIDA", Run(p, "click savebtn", "answer SI"));
        Run(p, "set Pentry_falla FALLA" + U, "tap Pentry_FallaColl 0");
        Assert.Contains("EL MUNICIPIO DE ORIGEN ES REQUERIDO.", Run(p, "click savebtn", "answer SI"));
        Run(p, "pick Pentry_municipio_dx CIUDAD" + U, "set Pentry_op_has_cash 250",
            "pick sSubClient SUB" + U, "pick PformaDePago TARJETA", "pick Pentry_bank BANORTE");

        // All required fields are now set, so the save creates the service.
        salida = Run(p, "click savebtn", "answer SI");
        Assert.Contains("EXPEDIENTE CREADO CON EXITO", salida);
        // The "/A" typed in the expediente was stored as "-A".
        var fila = BaseDatos.Consulta("SELECT * FROM entries WHERE entry_expediente = @p0", exp + "-A").Rows[0];
        // The service takes folio 500 and the client's folio advances to 501.
        Assert.Equal("500", fila["entry_folio"]);
        Assert.Equal(501, Convert.ToInt32(BaseDatos.Valor("SELECT cnt_folio FROM clients WHERE cnt_dx = @p0", cliente)));
        // The cash amount typed as text is stored as the decimal 250.
        Assert.Equal(250m, fila["entry_op_has_cash"]);
        Assert.Equal("SUB" + U, fila["entry_subclient"]);
        Assert.Equal("FALLA" + U, fila["entry_falla"]);
        Assert.Equal("TARJETA", fila["formaDePago"]);
        Assert.Equal(1, fila["entry_Auxilio_Vial"]);
        // The form now shows the saved service.
        Assert.Equal("ACTUALIZAR", C<Button>(s, "savebtn").Text);
        Assert.Equal("500", C<Entry>(s, "Pentry_folio").Text);
        Assert.Equal("FALLA" + U, C<Entry>(s, "Pentry_falla").Text);

        // Saved again: updated.
        Assert.Contains("EXPEDIENTE ACTUALIZADO CON EXITO", Run(p, "click savebtn"));
    }

    [Fact]
    public void NoGuardaSiRechazaElPago()
    {
        string cliente = Cliente();
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        string exp = "N" + BaseDatos.Unico("");
        // An hour entry left empty or with text: no crash.
        Assert.DoesNotContain("UNHANDLED", Run(p, "set pentry_horaEntry \"\"", "complete pentry_horaEntry", "set pentry_horaEntry abc", "complete pentry_horaEntry"));
        // Origin and destination are given the same coordinates, which raises a second question
        // after the payment question.
        Run(p, "set sExpediente " + exp, "set Pentry_autoriza AUT" + U, "tap autorizacoll 0", $"pick Pentry_tiempo_arribo_id {U} MIN",
            "set Pentry_falla FALLA" + U, "tap Pentry_FallaColl 0", "pick Pentry_municipio_dx CIUDAD" + U,
            "set Pentry_ubicacion 25.68,-100.31", "set Pentry_destino 25.68,-100.31");
        // NO to the payment, then SI to the equal coordinates: not saved.
        Run(p, "click savebtn", "answer NO");
        // The wait lets any save started by the last answer finish before the output is checked.
        Assert.DoesNotContain("EXPEDIENTE CREADO CON EXITO", Run(p, "answer SI", "wait 300"));
        // No row exists, so the NO given to the payment question stopped the save.
        Assert.Null(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
    }

    [Fact]
    public void BuscaUnServicioYLoLiberaAlCerrar()
    {
        string cliente = Cliente();
        string exp = "B" + BaseDatos.Unico("");
        // The extra columns give the service a contact time, the listed operator and crane, zero
        // kilometres and the run's colony, so that the loaded form has each of these to show.
        int id = Servicio(cliente, exp, "entry_contact_time = '2025-03-04 10:20:00', entry_operador_id = (SELECT emp_id FROM employees WHERE emp_showname = 'OPER" + U
            + "'), entry_veh_id = (SELECT veh_id FROM pows WHERE veh_economy = 'G" + U + "'), entry_kms = 0, entry_colonia_dx = 'COL" + U + "'");
        string usuario = Usuario();
        using var p = new Programa();
        var s = Abrir(p, usuario, cliente);

        // Completing an expediente that already exists asks whether to load it for update.
        Assert.Contains($"EL EXPEDIENTE {exp} YA EXISTE, DESEAS ACTUALIZARLO?", Run(p, "set sExpediente " + exp, "complete sExpediente"));
        Run(p, "answer SI");
        Assert.Equal("77", C<Entry>(s, "Pentry_folio").Text);
        Assert.Equal("AUT" + U + " PEREZ", C<Entry>(s, "Pentry_autoriza").Text);
        // The picker selects the catalogue object itself, so the test reads its description.
        Assert.Equal(U + " MIN", ((TAs)C<Picker>(s, "Pentry_tiempo_arribo_id").SelectedItem).ta_dx);
        Assert.Equal("OPER" + U, C<Entry>(s, "Pentry_operador_id").Text);
        Assert.Equal("G" + U, C<Entry>(s, "Pentry_veh_id").Text);
        Assert.Equal("CIUDAD" + U, ((Cities)C<Picker>(s, "Pentry_municipio_dx").SelectedItem).city_dx);
        Assert.Equal("COL" + U, C<Entry>(s, "Pentry_colonia_dx").Text);
        Assert.Equal("TRANSFERENCIA", C<Picker>(s, "PformaDePago").SelectedItem);
        Assert.Equal("BBVA", C<Picker>(s, "Pentry_bank").SelectedItem);
        Assert.False(C<Switch>(s, "foraneo").IsToggled);
        // A loaded time keeps its own date (the switch sets "now" when it turns on).
        Assert.True(C<Switch>(s, "Pentry_contact_timeSw").IsToggled);
        // The date picker keeps the stored date rather than today.
        Assert.Equal(new DateTime(2025, 3, 4), C<DatePicker>(s, "Pentry_contact_time").Date);
        Assert.Equal("10:20", C<Entry>(s, "Entry_contact_time_hora").Text);
        // The status label for this loaded service reads CONTACTO.
        Assert.Equal("CONTACTO", C<Label>(s, "infoserv").Text);
        Assert.Equal("OBS", C<Editor>(s, "Pentry_observaciones").Text);

        // Held for this user until the window closes.
        var uid = BaseDatos.Valor("SELECT usr_id FROM sis_users WHERE usr_name = @p0", usuario);
        // Loading the service records this user as its editor.
        Assert.Equal(uid, BaseDatos.Valor("SELECT entry_usr_editando FROM entries WHERE entry_id = @p0", id));
        Assert.Contains("EXPEDIENTE ACTUALIZADO CON EXITO", Run(p, "click savebtn"));
        // Saving does not release the hold.
        Assert.Equal(uid, BaseDatos.Valor("SELECT entry_usr_editando FROM entries WHERE entry_id = @p0", id));
        Run(p, "close");
        // Closing the window clears the in-edit flag.
        Assert.Equal(0, BaseDatos.Valor("SELECT entry_exp_enEdicion FROM entries WHERE entry_id = @p0", id));
    }

    [Fact]
    public void CargaConOperadorYGruaQueYaNoSeListan()
    {
        string cliente = Cliente();
        // An operator and a crane, both inactive, so neither appears in the suggestion lists.
        string baja = "BAJA" + BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator, emp_active) VALUES (@p0, 1, 0)", baja);
        BaseDatos.Consulta("INSERT INTO pows (veh_economy, emp_id, veh_active) SELECT @p0, emp_id, 0 FROM employees WHERE emp_showname = @p0", baja);
        // Both gone from the lists; then a listed operator with a crane gone from the list.
        foreach (string operador in new[] { baja, "OPER" + U })
        {
            string exp = "L" + BaseDatos.Unico("");
            // The crane is always the inactive one. The first round also uses the inactive
            // operator, and the second round uses the listed one.
            Servicio(cliente, exp, "entry_operador_id = (SELECT emp_id FROM employees WHERE emp_showname = '" + operador
                + "'), entry_veh_id = (SELECT veh_id FROM pows WHERE veh_economy = '" + baja + "')");
            // Each round uses its own program and user, and both are disposed at the end of the
            // iteration.
            using var p = new Programa();
            var s = Abrir(p, Usuario(), cliente);
            Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");
            Assert.Equal("ACTUALIZAR", C<Button>(s, "savebtn").Text);
            // Observations still load, so an unlisted operator or crane does not stop the rest of
            // the form from filling.
            Assert.Equal("OBS", C<Editor>(s, "Pentry_observaciones").Text);
            // The inactive operator leaves the entry empty, while the listed one shows its name.
            Assert.Equal(operador == baja ? "" : operador, C<Entry>(s, "Pentry_operador_id").Text);
        }
    }

    [Fact]
    public void OcupadoPorOtroUsuario()
    {
        string cliente = Cliente();
        string exp = "O" + BaseDatos.Unico("");
        string otro = Usuario();
        // The service is marked as in edit by the other user before this user opens it.
        int id = Servicio(cliente, exp, "entry_exp_enEdicion = 1, entry_usr_editando = (SELECT usr_id FROM sis_users WHERE usr_name = '" + otro + "')");
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        Run(p, "set sExpediente " + exp, "complete sExpediente");
        // The message names the user who holds the service.
        Assert.Contains("EL EXPEDIENTE ESTA SIENDO EDITADO POR " + otro, Run(p, "answer SI"));
        Assert.False(C<Button>(s, "savebtn").IsEnabled);
        Assert.False(C<Entry>(s, "Pentry_falla").IsEnabled);
        // Closing does not take the other user's lock away.
        Run(p, "close");
        // The flag is still 1 after closing.
        Assert.Equal(1, BaseDatos.Valor("SELECT entry_exp_enEdicion FROM entries WHERE entry_id = @p0", id));

        // Cancelled and held by the other user: it cannot be reactivated meanwhile.
        string cancelado = "O" + BaseDatos.Unico("");
        // Cancelled and held by the other user at the same time.
        Servicio(cliente, cancelado, "entry_canceled = 1, entry_exp_enEdicion = 1, entry_usr_editando = (SELECT usr_id FROM sis_users WHERE usr_name = '" + otro + "')");
        using var q = new Programa();
        var t = Abrir(q, Usuario(), cliente);
        Run(q, "set sExpediente " + cancelado, "complete sExpediente", "answer SI");
        Assert.Equal("REACTIVAR", C<Button>(t, "savebtn").Text);
        // REACTIVAR is shown but disabled while another user holds the service.
        Assert.False(C<Button>(t, "savebtn").IsEnabled);
    }

    [Fact]
    public void PrefijosDeLosClientes4Y16()
    {
        using (var p = new Programa())
        {
            // Fixed ids 4 and 16 receive client-specific expediente handling; Cliente ensures each
            // has a one-word name.
            var s = Abrir(p, Usuario(), Cliente(4));
            Run(p, "set sExpediente 04123");
            // For client 4, the leading "04" is dropped as the text is set.
            Assert.Equal("123", C<Entry>(s, "sExpediente").Text);
        }
        using var q = new Programa();
        var t = Abrir(q, Usuario(), Cliente(16));
        Run(q, "set sExpediente 04250777");
        // Client 16 also drops a leading "04", leaving "250777".
        Assert.Equal("250777", C<Entry>(t, "sExpediente").Text);
        Run(q, "set sExpediente 9/8 7");
        // Leaving the field normalises it: the slash becomes a hyphen and the space is removed, so
        // "9/8 7" becomes "9-87".
        Run(q, "unfocus sExpediente", "focus Pentry_autoriza");
        Assert.Equal("9-87", C<Entry>(t, "sExpediente").Text);
    }

    [Fact]
    public void TerminaReactivaYNuevo()
    {
        string cliente = Cliente();
        string exp = "T" + BaseDatos.Unico("");
        int id = Servicio(cliente, exp);
        // User 216 is upserted so it exists with password clave1 and is active, whatever state an
        // earlier run left it in. The password is encrypted with the same key as BaseDatos.Llave
        // so that login succeeds.
        BaseDatos.Consulta("INSERT INTO sis_users (usr_id, usr_name, usr_pwd, usr_show_name, usr_role_id) VALUES (216, 'REACTIVA216', @p0, 'REACTIVA216', 2) "
            + "ON DUPLICATE KEY UPDATE usr_name = 'REACTIVA216', usr_pwd = @p0, usr_active = 1", Seguridad.Encrypt("clave1", BaseDatos.Llave));
        using (var p = new Programa())
        {
        var s = Abrir(p, Usuario(), cliente);
        // The loaded service becomes held by this first user.
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");

        // Regulatory time, then closed: the switches stamp now, the save says FINALIZADO.
        Run(p, "toggle Pentry_t_reglamsw", "toggle Pentry_terminosw");
        // Turning on the regulatory-time and end switches makes the save report FINALIZADO instead
        // of ACTUALIZADO.
        Assert.Contains("EXPEDIENTE FINALIZADO CON EXITO", Run(p, "click savebtn"));
        var fila = BaseDatos.Consulta("SELECT entry_termino, entry_close, entry_t_reglam FROM entries WHERE entry_id = @p0", id).Rows[0];
        Assert.Equal(DateTime.Today, ((DateTime)fila["entry_termino"]).Date);
        Assert.Equal(DateTime.Today, ((DateTime)fila["entry_close"]).Date);
        Assert.Equal(DateTime.Today, ((DateTime)fila["entry_t_reglam"]).Date);
        Assert.Equal("REACTIVAR", C<Button>(s, "savebtn").Text);
        Assert.Equal("ASIS. VIAL TERMINADO", C<Label>(s, "infoserv").Text);
        Assert.False(C<Entry>(s, "Pentry_falla").IsEnabled);
        // Only the listed users reactivate.
        Assert.Contains("CONTACTA UN ADMINISTRADOR PARA REACTIVAR EL SERVICIO", Run(p, "click savebtn"));
        // Closing releases the hold, so user 216 can load the service without the in-edit lock.
        Run(p, "close");
        }

        using var q = new Programa();
        var t = Abrir(q, "REACTIVA216", cliente);
        Run(q, "set sExpediente " + exp, "complete sExpediente", "answer SI");
        // Reactivation asks for a confirmation word; a wrong word is rejected and the question is
        // asked again.
        Assert.Contains("EL TEXTO INGRESADO NO ES CORRECTO", Run(q, "click savebtn", "answer REACTIVO"));
        // The exact word REACTIVAR reopens the service.
        Assert.Contains("EXPEDIENTE REABIERTO", Run(q, "answer REACTIVAR"));
        Assert.Equal("ACTUALIZAR", C<Button>(t, "savebtn").Text);
        Assert.True(C<Entry>(t, "Pentry_falla").IsEnabled);
        // Reopening sets entry_close back to a value in year 1900.
        Assert.Equal(1900, Convert.ToDateTime(BaseDatos.Valor("SELECT entry_close FROM entries WHERE entry_id = @p0", id)).Year);

        // New service keeping the data: same data, expediente + "-1", provisional folio; saved as a new one.
        Run(q, "click nuevobtn", "answer SI");
        // "New, keeping data" appends "-1" to the expediente.
        Assert.Equal(exp + "-1", C<Entry>(t, "sExpediente").Text);
        // The provisional folio shows the loaded service's folio, 77.
        Assert.Equal("T - 77", C<Entry>(t, "Pentry_folio").Text);
        Assert.Equal("FALLA" + U, C<Entry>(t, "Pentry_falla").Text);
        Assert.Contains("EXPEDIENTE CREADO CON EXITO", Run(q, "click savebtn", "answer SI"));
        // The new service takes the client's folio 500, which is still unused because the earlier
        // saves only updated.
        Assert.Equal("500", BaseDatos.Valor("SELECT entry_folio FROM entries WHERE entry_expediente = @p0", exp + "-1"));
        // New service clearing the data.
        Run(q, "click nuevobtn", "answer NO");
        Assert.Equal("", C<Entry>(t, "sExpediente").Text);
        Assert.Equal("", C<Entry>(t, "Pentry_autoriza").Text);
        Assert.Equal("GUARDAR", C<Button>(t, "savebtn").Text);
        // Pentry_id -1 marks the form as holding an unsaved service.
        Assert.Equal(-1, t.Pentry_id);
    }

    [Fact]
    public void TiempoMuertoYCancelado()
    {
        string cliente = Cliente();
        string exp = "M" + BaseDatos.Unico("");
        int id = Servicio(cliente, exp);
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");
        // Dead time reveals the row that holds the cancel switch.
        Run(p, "toggle Pentry_has_tiempo_muertosw");
        Assert.True(C<HorizontalStackLayout>(s, "muertocanceladohl").IsVisible);
        Run(p, "toggle Pentry_canceled");
        Assert.Contains("EXPEDIENTE FINALIZADO CON EXITO", Run(p, "click savebtn"));
        // Cancelling also finalises the service and stores entry_canceled = 1.
        Assert.Equal(1, BaseDatos.Valor("SELECT entry_canceled FROM entries WHERE entry_id = @p0", id));
        Assert.Equal("CANCELADO", C<Label>(s, "infoserv").Text);
        Assert.Equal("REACTIVAR", C<Button>(s, "savebtn").Text);
    }

    [Fact]
    public void GuardaComoCotizado()
    {
        // Client 7 is one of the fixed ids.
        string cliente = Cliente(7);
        string exp = "Q" + BaseDatos.Unico("");
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        // With cotizado on, a save writes the observations text into exp_cotizado as the cost.
        Run(p, "toggle cotizado", "set sExpediente " + exp, "set Pentry_observaciones COSTO 1800 MAS IVA", "click savebtn");
        Assert.Equal("COSTO 1800 MAS IVA", BaseDatos.Valor("SELECT costo FROM exp_cotizado WHERE exp = @p0", exp));
        // No service row is created for a quoted expediente.
        Assert.Null(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
    }

    [Fact]
    public void ListasDeSugerencias()
    {
        string cliente = Cliente();
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        // The vehicle suggestions appear once the brand is picked; tapping item 0 takes the run's
        // car.
        Run(p, "pick Pentry_brand_id MARCA" + U, "set Pentry_vehiculo AUTO" + U, "tap Pentry_vehiculoColl 0");
        Assert.Equal("AUTO" + U, C<Entry>(s, "Pentry_vehiculo").Text);
        // The suggestion list hides after a pick.
        Assert.False(C<ListView>(s, "Pentry_vehiculoColl").IsVisible);
        // Operator: its crane comes with it.
        Run(p, "set Pentry_operador_id OPER" + U, "tap OperadorColl 0");
        Assert.Equal("OPER" + U, C<Entry>(s, "Pentry_operador_id").Text);
        Assert.Equal("G" + U, C<Entry>(s, "Pentry_veh_id").Text);
        // Colony, then its streets; origin and destination.
        foreach (var (col, calle) in new[] { ("Pentry_colonia", "Pentry_calle"), ("Pentry_d_colonia", "Pentry_d_calle") })
        {
            // The city picker name is derived from the colony prefix: "Pentry_colonia" gives
            // "Pentry_municipio_dx" and "Pentry_d_colonia" gives "Pentry_d_municipio_dx". Street
            // suggestions follow the chosen colony.
            Run(p, $"pick {col.Replace("colonia", "municipio")}_dx CIUDAD{U}", $"set {col}_dx COL{U}", $"tap {col}Coll 0", $"set {calle}_dx CALLE{U}", $"tap {calle}Coll 0");
            Assert.Equal("COL" + U, C<Entry>(s, col + "_dx").Text);
            Assert.Equal("CALLE" + U, C<Entry>(s, calle + "_dx").Text);
        }
    }

    [Fact]
    public async Task WhatsappYSeguimiento()
    {
        string cliente = Cliente();
        string exp = "W" + BaseDatos.Unico("");
        // A contact number for the service, which the message text is expected to include.
        int id = Servicio(cliente, exp, "entry_contacto = '8110001111'");
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");

        // The message is put on the clipboard rather than sent, and the user is told to open the
        // messaging app.
        Assert.Contains("ABRE WHATSAPP PARA ENVIARLO", Run(p, "click whatsapbtn"));
        string mensaje = await Clipboard.GetTextAsync();
        Assert.Contains("EXPEDIENTE: " + exp, mensaje);
        Assert.Contains("CONTACTO: 8110001111", mensaje);

        Run(p, "click seguimientobtn");
        // The editors are taken by position: the first is who called and the second is the
        // comment.
        var editores = ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<Editor>().ToList();
        editores[0].Text = "EL ASEGURADO";
        editores[1].Text = "PIDE TIEMPO DE LLEGADA";
        Assert.Contains("SEGUIMIENTO CREADO CON EXITO", Run(p, "click GUARDAR"));
        // Only the comment is stored in fu_comments.
        Assert.Equal("PIDE TIEMPO DE LLEGADA", BaseDatos.Valor("SELECT fu_comments FROM entry_followups WHERE entry_id = @p0", id));
        // The clipboard receives "caller: comment".
        Assert.Contains("EL ASEGURADO: PIDE TIEMPO DE LLEGADA", await Clipboard.GetTextAsync());
    }

    // Issue 7: tariffs, totals, extras.

    [Fact]
    public void TarifaDelCliente()
    {
        string cliente = Cliente();
        // A client tariff for the run's city and tow type, with flags 0, type 1, cost 1234 and 0
        // kilometres.
        BaseDatos.Consulta("INSERT INTO client_costs (kms_city, kms_client_id, kms_pow_type, kms_flags, kms_type, kms_costo, kms_kilometros) "
            + "SELECT (SELECT city_id FROM cities WHERE city_dx = @p1), cnt_id, (SELECT pow_id FROM pow_types WHERE pow_type = @p2), 0, 1, 1234, 0 FROM clients WHERE cnt_dx = @p0",
            cliente, "CIUDAD" + U, "TIPO" + U);
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        // Picking both the tow type and the city looks the tariff up and fills the cost, formatted
        // with two decimals.
        Run(p, "pick Pentry_grua_tipo_id TIPO" + U, "pick Pentry_municipio_dx CIUDAD" + U);
        Assert.Equal("1234.00", C<Entry>(s, "Pentry_costo").Text);
        // A local tariff turns on the roadside-cost switch and leaves the assistance switch off.
        Assert.True(C<Switch>(s, "tcostoauxilio").IsToggled);
        Assert.False(C<Switch>(s, "tcostoasistencia").IsToggled);
        // A new cost is stored for the client, city and tow type.
        Run(p, "pick Pentry_d_municipio_dx CIUDAD" + U, "set Pentry_costo 1500", "tap tcostosavelbl");
        Assert.Equal(1500m, BaseDatos.Valor("SELECT kms_costo FROM client_costs WHERE kms_client_id = @p0", Id(cliente)));
        // An out-of-town tariff keeps its kilometres.
        Run(p, "toggle foraneo on", "set Pentry_kms 50", "set Pentry_costo 2500", "tap tcostosavelbl");
        Assert.Equal(2500m, BaseDatos.Valor("SELECT kms_costo FROM client_costs WHERE kms_client_id = @p0", Id(cliente)));
        Assert.Equal(50m, BaseDatos.Valor("SELECT kms_kilometros FROM client_costs WHERE kms_client_id = @p0", Id(cliente)));
    }

    [Fact]
    public void ExtrasYTotales()
    {
        string cliente = Cliente();
        string exp = "X" + BaseDatos.Unico("");
        // A reason for the extras picker.
        BaseDatos.Consulta("INSERT INTO difs_catalog (dif_dx) VALUES (@p0)", "MOTIVO" + U);
        int id = Servicio(cliente, exp, "entry_costo = 1000");
        // The tax rate from sis_config, or 0 when no row exists.
        decimal tasa = Convert.ToDecimal(BaseDatos.Valor("SELECT IFNULL((SELECT sisiva FROM sis_config LIMIT 1), 0)"));
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");
        // The subtotal starts at the service's cost of 1000.
        Assert.Equal("1000.00", C<Entry>(s, "subtotal").Text);

        // Focusing the extras saves the service and opens its extras.
        Assert.Contains("EXPEDIENTE ACTUALIZADO CON EXITO", Run(p, "focus Pentry_extra"));
        // Focusing the extras field saves the service first, then opens its extras page.
        Assert.IsType<ExtrasDorbeno>(p.Pagina);
        Run(p, "pick sExtras MOTIVO" + U, "set damnt 350", "click agregarbtn");
        Assert.Contains(((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<Label>(), l => l.Text == "MOTIVO" + U);
        Run(p, "click CERRAR");
        // Closing the extras page returns to the same window instance.
        Assert.Same(s, p.Pagina);
        Assert.Equal("350.00", C<Entry>(s, "Pentry_extra").Text);
        // Cost 1000 plus extra 350 gives 1350.
        Assert.Equal("1350.00", C<Entry>(s, "subtotal").Text);
        // The tax is 1350 × rate; for example, a rate of 0.16 gives 216.00.
        Assert.Equal((1350m * tasa).ToString("0.00"), C<Entry>(s, "iva").Text);
        // The total adds the rounded tax, so at that rate 1350 + 216 = 1566.00.
        Assert.Equal((1350m + Math.Round(1350m * tasa, 2)).ToString("0.00"), C<Entry>(s, "total").Text);
        Assert.Equal(350m, BaseDatos.Valor("SELECT entry_extra FROM entries WHERE entry_id = @p0", id));
    }

    [Fact]
    public void CorrigeElExpediente()
    {
        string cliente = Cliente();
        string exp = "C" + BaseDatos.Unico("");
        int id = Servicio(cliente, exp);
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        // The correction button opens the correction page for the loaded service.
        Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI", "click corregirbtn");
        var c = Assert.IsType<CorregirExp>(p.Pagina);
        Assert.Equal(exp, c.FindByName<Entry>("sOldExp").Text);
        Assert.Equal(cliente, ((Clientes)c.FindByName<Picker>("iOldClient").SelectedItem).Descripcion);
        // iType on makes it a change of expediente; the "/N" is normalised to "-N".
        Run(p, "toggle iType on", "set sNewExp " + exp + "/N", "click validarbtn");
        // Validation enables the correction button, whose name is corregirbetn.
        Assert.True(c.FindByName<Button>("corregirbetn").IsEnabled);
        Assert.Contains("EXPEDIENTE CORREGIDO CON EXITO", Run(p, "click corregirbetn"));
        // After correcting, the window shows again with the new expediente.
        Assert.Same(s, p.Pagina);
        Assert.Equal(exp + "-N", C<Entry>(s, "sExpediente").Text);
        // The same row is renamed rather than a new row being created.
        Assert.Equal(exp + "-N", BaseDatos.Valor("SELECT entry_expediente FROM entries WHERE entry_id = @p0", id));
    }

    [Fact]
    public void DiferenciasYEconomicos()
    {
        string cliente = Cliente();
        string exp = "D" + BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO difs_catalog (dif_dx) VALUES (@p0)", "MOTIVO" + U);
        int id = Servicio(cliente, exp, "entry_costo = 1000");
        using (var p = new Programa())
        {
            var s = Abrir(p, Usuario(), cliente);
            Run(p, "set sExpediente " + exp, "complete sExpediente", "answer SI");
            // Focusing the difference field saves the service, then opens the differences page.
            Assert.Contains("EXPEDIENTE ACTUALIZADO CON EXITO", Run(p, "focus Pentry_diferencia"));
            Assert.IsType<DiferenciasDorbeno>(p.Pagina);
            Run(p, "pick sExtras MOTIVO" + U, "set damnt 120", "click savebtn", "click CERRAR");
            Assert.Same(s, p.Pagina);
            Assert.Equal("120.00", C<Entry>(s, "Pentry_diferencia").Text);
            // Cost 1000 plus difference 120 gives 1120.
            Assert.Equal("1120.00", C<Entry>(s, "subtotal").Text);
        }

        // Economicos: the clients whose cost is not shown (5, 7) capture them instead.
        string cinco = Cliente(5);
        string exp5 = "E" + BaseDatos.Unico("");
        int id5 = Servicio(cinco, exp5);
        using var q = new Programa();
        var t = Abrir(q, Usuario(), cinco);
        Assert.False(C<HorizontalStackLayout>(t, "costohl").IsVisible);
        Run(q, "set sExpediente " + exp5, "complete sExpediente", "answer SI");
        // Focusing the extended total opens the economicos page.
        Run(q, "focus Pentry_xtended_total");
        Assert.IsType<EconomicosDorbeno>(q.Pagina);
        Run(q, "pick difs MOTIVO" + U, "set sExtras F-77", "set damnt 640", "click AGREGAR", "click CERRAR");
        // The 640 is stored in entry_xtended_total.
        Assert.Equal(640m, BaseDatos.Valor("SELECT entry_xtended_total FROM entries WHERE entry_id = @p0", id5));
        // The subtotal on the window picks up the 640.
        Assert.Equal("640.00", C<Entry>(t, "subtotal").Text);
    }

    [Fact]
    public async Task LlenaDesdeElTextoCopiado()
    {
        string cliente = Cliente();
        // Copy rules: the field to fill and the reference text that precedes its value.
        BaseDatos.Consulta("INSERT INTO clipboard_portal (field, string_reference, string_next) VALUES ('Pentry_placa', @p0, ''), ('sSubClient', @p1, '')",
            "PLACA" + U + ":", "SUBCTA" + U + ":");
        using var p = new Programa();
        var s = Abrir(p, Usuario(), cliente);
        // The clipboard text is mixed case while the rules are upper case.
        await Clipboard.SetTextAsync($"Reporte\nPlaca{U}: xyz987\nSubcta{U}: sub{U}\n");
        Run(p, "click decopiadobtn");
        // The value after the plate reference is taken and upper-cased.
        Assert.Equal("XYZ987", C<Entry>(s, "Pentry_placa").Text);
        // "sub" plus the mark, once upper-cased, selects the run's subaccount.
        Assert.Equal("SUB" + U, ((SubCuentas)C<Picker>(s, "sSubClient").SelectedItem).Descripcion);
    }

    // Nothing copied: each reading of the clipboard fills nothing and fails nowhere. A line repeated
    // further down (the holder who reports) is labelled where it stands.
    [Fact]
    public async Task CopiadoVacioYLineaRepetida()
    {
        using var p = new Programa();
        var s = Abrir(p, Usuario(), Cliente());
        // The clipboard reader is built directly, bound to this window and with client_id "1".
        var clip = new ServiceDataClipboardClase { serviciosDorbeno = s, client_id = "1" };
        // Sets the window's dispatcher as the synchronization context while the reader starts, so
        // its async continuations run on the dispatcher. Restores the previous context afterwards,
        // then pumps for 3 seconds and returns that output.
        string Copiado(Action lee)
        {
            var fuera = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext((SynchronizationContext)s.Dispatcher);
            lee();
            SynchronizationContext.SetSynchronizationContext(fuera);
            return p.Run("wait 3000");
        }
        // A null clipboard, for the empty case.
        await Clipboard.Default.SetTextAsync(null);   // nothing copied (the static form stores "")
        // The button and both readers run on an empty clipboard without an UNHANDLED report.
        Assert.DoesNotContain("UNHANDLED", Run(p, "click decopiadobtn", "wait 500") + Copiado(clip.DeCopiado2) + Copiado(clip.DeCopiado));
        // The name on the second line is repeated on the last line.
        await Clipboard.SetTextAsync("ID FACTURACION: 5\nJUAN PEREZ\nNISSAN\nJUAN PEREZ");
        Copiado(clip.DeCopiado);
        // The repeated last line comes back on the clipboard labelled "REPORTA:".
        Assert.Contains("REPORTA: JUAN PEREZ", await Clipboard.GetTextAsync());
    }

    [Fact]
    public void ConfiguraLetraYReglasDelCopiado()
    {
        using var p = new Programa();
        var s = Abrir(p, Usuario(), Cliente());
        // Double tap on the logo: the font size.
        MonitorTests.DobleToque(C<Image>(s, "cntLogo"));
        Assert.Contains("TAMAÑO DE LETRA", p.Run("wait 1000"));
        Run(p, "answer 18", "wait 1000");
        // The size is kept as a double under ServiciosFS.
        Assert.Equal(18, Preferences.Get("ServiciosFS", 0D));
        // The size is applied to the window's entries.
        Assert.Equal(18, C<Entry>(s, "Pentry_vehiculo").FontSize);

        // No size: the copied text is kept for support, or the rules are edited.
        MonitorTests.DobleToque(C<Image>(s, "cntLogo"));
        // An empty size answer moves on to the question about keeping the copied text.
        Assert.Contains("¿GUARDAR, EL COPIADO PARA SER CONFIGURADO?", p.Run("wait 1000", "answer "));
        // Answering RECHAZAR opens the rules editor, which the following lines fill in through its
        // first picker and entries.
        p.Run("answer RECHAZAR", "wait 500");
        var vistas = ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants();
        // The first picker holds the target field.
        var campo = vistas.OfType<Picker>().First();
        campo.SelectedItem = campo.ItemsSource.Cast<ClipboardsPortal>().First(c => c.fieldviewstr == "SUBCUENTA");
        vistas.OfType<Entry>().First(e => e.Placeholder == "REFERENCIA INICIO").Text = "CUENTA" + U + ":";
        ((IButtonController)vistas.OfType<Button>().First(b => b.Text == "GUARDAR DATOS CAMPOS")).SendClicked();
        // The saved rule maps the reference to the subaccount picker.
        Assert.Equal("sSubClient", BaseDatos.Valor("SELECT field FROM clipboard_portal WHERE string_reference = @p0", "CUENTA" + U + ":"));
    }

    [Fact]
    public void CorrigeDesdeElMenu()
    {
        string cliente = Cliente();
        string exp = "K" + BaseDatos.Unico("");
        int id = Servicio(cliente, exp);
        using var p = new Programa();
        // Logs in without opening a client, so the page is the panel.
        p.Ingresar(Usuario(), "clave1");
        // Opens the menu.
        Run(p, "click VerMenus");
        var menu = ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<Label>().First(l => l.Text == "CORREGIR EXPEDIENTE");
        var toque = menu.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        // Raises the label's tap through TapGestureRecognizer's non-public SendTapped, with the
        // label as the sender and a null parameter, because the label has only a gesture and no
        // command.
        typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(toque, [menu, null]);
        Run(p, "wait 200");
        Assert.IsType<CorregirExp>(p.Pagina);
        // Opened from the menu, the correction page starts empty, so the client and the old
        // expediente are entered by hand.
        Run(p, "pick iOldClient " + cliente, "set sOldExp " + exp, "toggle iType on", "set sNewExp " + exp + "M", "click validarbtn");
        Assert.Contains("EXPEDIENTE CORREGIDO CON EXITO", Run(p, "click corregirbetn"));
        // The same row now carries the new expediente.
        Assert.Equal(exp + "M", BaseDatos.Valor("SELECT entry_expediente FROM entries WHERE entry_id = @p0", id));
    }
}
