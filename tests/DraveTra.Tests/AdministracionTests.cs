// Administracion: attendance of drivers and cranes (PermisosFaltas), invoicing (Facturacion) and the
// invoice status list (Adminfacts), run from the program's start through the host against MariaDB.
using System.Data;
using System.Reflection;
using System.Xml;
using CapaDeNegocio;
using DraveTra.Administracion;
using PdfSharp.Pdf.IO;
using SAT_Catalogos;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Each test makes its own rows, named with the suffix BaseDatos.Unico returns, and finds them
/// again by those names, so the tests read only their own data.
/// </summary>
public class AdministracionTests
{
    // What the user does on controls the host's commands cannot name (unnamed buttons, pickers and cells
    // of the code-built pages), done on the host's UI context, then the host runs.
    static string EnUi(Programa p, Action accion)
    {
        var antes = SynchronizationContext.Current;
        // The host's dispatcher becomes the current synchronization context while the action runs,
        // so anything the action posts lands on the host's UI queue; the earlier context comes
        // back even if the action throws.
        SynchronizationContext.SetSynchronizationContext((SynchronizationContext)p.Host.App.Dispatcher);
        try { accion(); } finally { SynchronizationContext.SetSynchronizationContext(antes); }
        // An empty command lets the host process what the action queued; its output is returned so
        // callers can check for alerts.
        return p.Run("");
    }

    static IEnumerable<Element> Arbol(Programa p) => ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<Element>();

    /// <summary>
    /// Walks up the parents: false at the first VisualElement with IsVisible false, true on
    /// reaching a Page or a null parent, so a control inside a hidden layout counts as hidden even
    /// when its own IsVisible is true.
    /// </summary>
    static bool Visible(Element e) => e == null || e is Page || (e is not VisualElement { IsVisible: false } && Visible(e.Parent));

    /// <summary>
    /// SendTapped is not public, so it is found by reflection and called on the label's first
    /// TapGestureRecognizer with the label as sender; a label with no tap recognizer makes First
    /// throw.
    /// </summary>
    static string Tocar(Programa p, Label etiqueta) => EnUi(p, () =>
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(etiqueta.GestureRecognizers.OfType<TapGestureRecognizer>().First(), [etiqueta, null]));

    /// <summary>
    /// Clicks the first visible ImageButton showing that image file; buttons with the same image on
    /// hidden panels are skipped, and if none is visible, First throws.
    /// </summary>
    static string Pulsar(Programa p, string imagen) => EnUi(p, () =>
        ((IButtonController)Arbol(p).OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File == imagen && Visible(b))).SendClicked());

    /// <summary>
    /// Logs in a new user, opens the named Administracion entry from the menu, and returns the one
    /// element of type T in the window's tree; Single throws unless exactly one was opened.
    /// </summary>
    static T Abrir<T>(Programa p, string entrada) where T : Element
    {
        string usuario = BaseDatos.NuevoUsuario("Adm.1");
        p.Ingresar(usuario, "Adm.1");
        p.Run("click VerMenus", "tap ADMINISTRACION", $"tap \"{entrada}\"", "wait 300");
        return ((IVisualTreeElement)p.Host.App.Windows[0].Page).GetVisualTreeDescendants().OfType<T>().Single();
    }

    static T Control<T>(Element vista, string nombre) => (T)((Element)vista).FindByName(nombre);

    /// <summary>
    /// A copy of the rows at call time, so tests read it again after each command; the ItemsSource
    /// must be a sequence of DataRow.
    /// </summary>
    static List<DataRow> Filas(Element vista, string lista) => ((IEnumerable<DataRow>)Control<CollectionView>(vista, lista).ItemsSource).ToList();

    /// <summary>
    /// Index of the first row whose column col reads texto, or -1 if none; row 0 of these lists is
    /// a header row, so a found data row is 1 or more.
    /// </summary>
    static int Fila(Element vista, string lista, int col, string texto) => Filas(vista, lista).FindIndex(r => r[col].ToString() == texto);

    // A company with an active operator, an active non-operator, an inactive operator, and two cranes.
    static (string empresa, string op, string cap, string baja, string grua1, string grua2) Personal()
    {
        // One suffix names the company, the three employees and the two cranes, so lookups by name
        // find only the rows this call made.
        string s = BaseDatos.Unico("");
        BaseDatos.Consulta("INSERT INTO companies (cmp_dx) VALUES (@p0)", "EMPRESA " + s);
        BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator, emp_active, emp_cmp_id, emp_puesto) SELECT @p1, 1, 1, cmp_id, 'OPERADOR' FROM companies WHERE cmp_dx = @p0 " +
            "UNION ALL SELECT @p2, 0, 1, cmp_id, 'CAPTURA' FROM companies WHERE cmp_dx = @p0 UNION ALL SELECT @p3, 1, 0, cmp_id, 'OPERADOR' FROM companies WHERE cmp_dx = @p0",
            "EMPRESA " + s, "OPER " + s, "CAPT " + s, "BAJA " + s);
        BaseDatos.Consulta("INSERT INTO pows (veh_economy) VALUES (@p0), (@p1)", "GA" + s, "GB" + s);
        return ("EMPRESA " + s, "OPER " + s, "CAPT " + s, "BAJA " + s, "GA" + s, "GB" + s);
    }

    // Tap a crane, search the employee, double-tap it (within the code's 600 ms) and get the INICIA/TERMINA modal.
    static List<Entry> Asignar(Programa p, PermisosFaltas pf, string grua, string empleado)
    {
        p.Run($"tap powsemp {Fila(pf, "powsemp", 1, grua)}", $"pick criterio {empleado}", "click buscar");
        GC.Collect();                                  // as it may at any time: an earlier search's rows are gone
        p.Run("doubletap searchresult 1");
        // The double-tap must leave a Global_modal as the current page; its Entry boxes come in
        // tree order, and the tests fill [0] with the start time and [1] with the end time.
        var modal = Assert.IsType<Global_modal>(p.Pagina);
        return ((IVisualTreeElement)modal).GetVisualTreeDescendants().OfType<Entry>().ToList();
    }

    /// <summary>
    /// Counts today's rows, using CURDATE on the database server, matched by show name, so two
    /// employees with one name would be counted together.
    /// </summary>
    static int Asistencias(string empleado) => Convert.ToInt32(BaseDatos.Valor(
        "SELECT COUNT(*) FROM attendance a JOIN employees e ON e.emp_id = a.emp_id WHERE e.emp_showname = @p0 AND a.att_date = CURDATE()", empleado));

    [Fact]
    public void PermisosFaltasCargaDelMenuYFiltraEmpleados()
    {
        var d = Personal();
        using var p = new Programa();
        var pf = Abrir<PermisosFaltas>(p, "PERMISOS Y FALTAS");
        Assert.Equal("Id", Filas(pf, "empatendance")[0][0]);
        Assert.True(Fila(pf, "powsemp", 1, d.grua1) > 0);
        Assert.Contains(d.empresa, Control<Picker>(pf, "empresa").Items);
        Assert.Contains(d.cap, Control<Picker>(pf, "criterio").Items);
        // The active non-operator is offered and the inactive operator is not.
        Assert.DoesNotContain(d.baja, Control<Picker>(pf, "criterio").Items);

        p.Run($"pick empresa {d.empresa}", "toggle solooperadores on");
        // With the company chosen and only operators on, the picker holds the active operator
        // alone.
        Assert.Equal([d.op], Control<Picker>(pf, "criterio").Items);
        p.Run($"pick criterio {d.op}", "click buscar");
        var hallados = Filas(pf, "searchresult");
        // The header names column 0 Id and column 4 Nombre, so the employee found is read from
        // index 4.
        Assert.Equal(["Id", "Nombre"], [hallados[0][0], hallados[0][4]]);
        Assert.Equal(d.op, Assert.Single(hallados.Skip(1))[4]);
    }

    [Fact]
    public void PermisosFaltasAsignaGuardaYElimina()
    {
        var d = Personal();
        using (var p = new Programa())
        {
            var pf = Abrir<PermisosFaltas>(p, "PERMISOS Y FALTAS");
            var horas = Asignar(p, pf, d.grua1, d.op);
            p.Run($"set {horas[0].Text} 7:");              // typed a key at a time: a partial time stays while it is typed
            Assert.Equal("7:", horas[0].Text);
            // X closes the modal and Ds_Inicio is the current page again, while the PermisosFaltas
            // view keeps the new row.
            p.Run($"set {horas[0].Text} 7:30", $"set {horas[1].Text} 19:00:00", "click X");
            Assert.IsType<DraveTra.Usuarios.Ds_Inicio>(p.Pagina);
            // The new row is row 1, with the times as typed, and nothing reaches attendance before
            // guardar.
            Assert.Equal([d.op, d.grua1, "7:30", "19:00:00"], Filas(pf, "empatendance")[1].ItemArray.Skip(1));
            Assert.Equal(0, Asistencias(d.op));

            p.Run("click guardarbtn");
            // A second guardar still leaves one attendance row for the operator.
            p.Run("click guardarbtn");
            Assert.Equal(1, Asistencias(d.op));
            Assert.Equal("07:30:00", Filas(pf, "empatendance")[Fila(pf, "empatendance", 1, d.op)][3]);

            // A second assignment in the same window: a new search, the company's other operator.
            BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator, emp_active, emp_cmp_id, emp_puesto) SELECT @p0, 1, 1, emp_cmp_id, 'OPERADOR' FROM employees WHERE emp_showname = @p1", "OTRO " + d.op, d.op);
            p.Run($"pick empresa {d.empresa}", "toggle solooperadores on");
            Asignar(p, pf, d.grua2, "OTRO " + d.op);
            p.Run("click X", "click guardarbtn");
            Assert.Equal(1, Asistencias("OTRO " + d.op));
        }
        using (var p = new Programa())
        {
            var pf = Abrir<PermisosFaltas>(p, "PERMISOS Y FALTAS");
            int i = Fila(pf, "empatendance", 1, d.op);
            Assert.Equal([d.grua1, "07:30:00", "19:00:00"], Filas(pf, "empatendance")[i].ItemArray.Skip(2));
            // Selecting the row and pressing eliminar removes both the database row and the list
            // row.
            p.Run($"tap empatendance {i}", "click eliminarbtn");
            Assert.Equal(0, Asistencias(d.op));
            Assert.Equal(-1, Fila(pf, "empatendance", 1, d.op));
        }
    }

    /// <summary>
    /// Controls are looked up in the host's name table for the current page; the cast through
    /// object lets any named value be cast to T.
    /// </summary>
    static T Campo<T>(Programa p, string nombre) => (T)(object)p.Host.Names(p.Pagina)[nombre];

    /// <summary>
    /// Found once, when the class is first used, from the user profile (HOME on Unix), so the later
    /// change of HOME in FacturacionMuestraLosErroresDelTimbrado does not move it.
    /// </summary>
    static readonly string Descargas = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

    // A client with its fiscal data and three services; a report (html, F-8) with the first two and an unknown one.
    static (string cliente, int id, string[] exps, int[] entradas, string html) Facturable()
    {
        Directory.CreateDirectory(Descargas);
        string s = BaseDatos.Unico("");
        string cliente = "ASEG FACT " + s;
        // The issuer row is added only when sis_emisor is empty, so all tests share the first
        // issuer.
        BaseDatos.Consulta("INSERT INTO sis_emisor (em_rfc, em_nombre, em_regimen, em_cp) SELECT 'EKU9003173C9', 'ESCUELA KEMPER URGATE', '601', '42501' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM sis_emisor)");
        BaseDatos.Consulta("INSERT INTO clients (cnt_dx, cnt_rfc, cnt_razonsocial, cnt_cp, cnt_MetodoPago, cnt_usocfdi, cnt_regimenfiscal, cnt_CtaOrdenante) VALUES (@p0, 'XAXX010101000', @p1, '06600', 'PUE', 'G03', '601', '0123456789')",
            cliente, "RAZON SOCIAL " + s);
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", cliente));
        string[] exps = { $"FA{s}-1", $"FA{s}-2", $"FA{s}-3" };
        // The three services cost 1500, 2300.50 and 700; the report names only the first two.
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_costo) VALUES (@p0, @p1, 1500), (@p0, @p2, 2300.50), (@p0, @p3, 700)", id, exps[0], exps[1], exps[2]);
        int[] entradas = exps.Select(e => Convert.ToInt32(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", e))).ToArray();
        string fila(string exp, string costo, string fecha) =>
            $"<tr><td class=\"tddata\">{exp}</td><td class=\"tddata\">{cliente}</td><td class=\"tddata\">ARRASTRE</td><td class=\"tddata\">OPERADOR</td><td class=\"tddata\">{costo}</td><td class=\"tddata\">{fecha}</td></tr>";
        string html = Path.Combine(Path.GetTempPath(), $"reporte{s}.html");
        // The third row's SINEXP expediente matches no entry, so its concept loads with no Id and
        // a red row.
        File.WriteAllText(html, "<html><body><table><tr><th>EXPEDIENTE</th></tr>" + fila(exps[0], "$1,500.00", "15/12/2026 10:30:00")
            + fila(exps[1], "$2,300.50", "16/12/2026 11:00:00") + fila("SINEXP" + s, "$800.00", "17/12/2026 12:00:00") + "</table></body></html>");
        return (cliente, id, exps, entradas, html);
    }

    // From the menu to the concepts panel, with the client's fiscal data loaded.
    static Facturacion HastaConceptos(Programa p, string cliente, string tipo = null)
    {
        var f = Abrir<Facturacion>(p, "FACTURACION");
        p.Run($"pick cntfacts {cliente}");
        Pulsar(p, "lupa.png");
        p.Run("click siguiente1");
        // tipo is a tipocomprobante item such as "P - PAGO"; null keeps the default, which the
        // first invoice test reads as I.
        if (tipo != null) p.Run($"pick tipocomprobante {tipo}");
        Pulsar(p, "flecha_correcta.png");
        return f;
    }

    static string Celda(Programa p, object concepto, int columna)
    {
        // A concept's row is the HorizontalStackLayout bound to it with 10 children; columna
        // counts those cells from 0, each a Border around the Label that is tapped.
        var fila = Arbol(p).OfType<HorizontalStackLayout>().First(h => h.BindingContext == concepto && h.Children.Count == 10);
        return Tocar(p, (Label)((Border)fila.Children[columna]).Content);
    }

    static string ElegirEnModal(Programa p, int indice)
    {
        // The cell's modal must hold the page's only Picker; its index is set on the UI context,
        // then X closes the modal.
        var lista = Arbol(p).OfType<Picker>().Single();
        EnUi(p, () => lista.SelectedIndex = indice);
        return p.Run("tap X");
    }

    /// <summary>
    /// Rows come in fac_id order; comp is the length of fac_comp, which the tests compare with the
    /// size of the complement file.
    /// </summary>
    static DataTable Facturas(int cliente) =>
        BaseDatos.Consulta("SELECT fac_id, fac_factura, fac_foliofiscal, fac_costo, fac_st, LENGTH(fac_comp) comp FROM facturas WHERE cnt_id = @p0 ORDER BY fac_id", cliente);

    static XmlDocument Cfdi(string uuid)
    {
        var doc = new XmlDocument();
        // Exactly one XML and one PDF must start with the UUID and an underscore, else Single
        // throws; the PDF title must carry the series DORBENO and the XML's Folio.
        doc.Load(Directory.GetFiles(Descargas, uuid + "_*.xml").Single());
        var pdf = PdfReader.Open(Directory.GetFiles(Descargas, uuid + "_*.pdf").Single(), PdfDocumentOpenMode.Import);
        Assert.Equal($"CFDI DORBENO {doc.DocumentElement.GetAttribute("Folio")}", pdf.Info.Title);
        Assert.True(pdf.PageCount > 0);
        return doc;
    }

    // The stamped files the program left in Downloads for this client.
    static void Limpiar(int cliente)
    {
        foreach (DataRow f in Facturas(cliente).Rows)
            foreach (var archivo in Directory.GetFiles(Descargas, f["fac_foliofiscal"] + "_*")) File.Delete(archivo);
    }

    static List<XmlElement> Nodos(XmlDocument doc, string nombre) => doc.GetElementsByTagName(nombre, "http://www.sat.gob.mx/cfd/4").Cast<XmlElement>().ToList();

    [Fact]
    public void FacturacionCargaEditaConceptosYTimbraPrueba()
    {
        var d = Facturable();
        using var p = new Programa();
        HastaConceptos(p, d.cliente);
        // cliente[10..] drops "ASEG FACT " (10 characters), leaving the suffix the razón social
        // was built with.
        Assert.Equal(["EKU9003173C9", "RAZON SOCIAL " + d.cliente[10..], "XAXX010101000", "06600", "0123456789"],
            new[] { "emisorRfc", "receptor_nombre_comercial", "receptorRfc", "receptorDF", "cuentaordenante" }.Select(n => Campo<Entry>(p, n).Text));
        Assert.Equal(["601", "I", "002", "G03", "PUE", "02", "99", "78101803,E48,1"],
            new[] { "emisorRF", "tipocomprobante", "impuestotraslado", "receptorusocfdi", "metodopago", "objetoimpuesto", "formapago", "claveprodserv" }
                .Select(n => ((Catalogos)Campo<Picker>(p, n).SelectedItem).clave));

        p.Run($"file {d.html}", "click cargararchivo");
        var conceptos = ((List<ConceptosFactura>)Campo<CollectionView>(p, "facConceptos").ItemsSource).Skip(1).ToList();
        Assert.Equal([d.entradas[0].ToString(), d.entradas[1].ToString(), null], conceptos.Select(c => c.Id));
        // The two known expedientes get their entry ids and white rows; SINEXP gets no id and a
        // red row.
        Assert.Equal([Colors.White, Colors.White, Colors.Red], conceptos.Select(c => c.BgColor));

        Celda(p, conceptos[0], 2);
        // Column 2 asks for the quantity: answering 3 gives the first concept Cantidad 3 in the
        // XML.
        p.Run("answer 3");
        Celda(p, conceptos[0], 8);
        // Column 8 opens the tax-object picker: item 0 makes the first concept's ObjetoImp 01,
        // while the others keep 02.
        ElegirEnModal(p, 0);
        Celda(p, conceptos[1], 3);
        // Column 3, item 1 changes the second concept to 84111506, unit ACT, NoIdentificacion 2.
        ElegirEnModal(p, 1);
        Celda(p, conceptos[2], 0);
        // Column 0 asks for the entry id: the third entry is given by hand, so facturas_entries
        // ends up with all three entries.
        p.Run($"answer {d.entradas[2]}");
        Pulsar(p, "flecha_correcta.png");
        p.Run("click timbrar");

        Assert.False(SettingsClase.GetInstance().Test);
        var fac = Assert.Single(Facturas(d.id).AsEnumerable());
        // The invoice is named DORBENO plus its fac_id, which is also the XML's Folio.
        Assert.Equal("DORBENO" + fac["fac_id"], fac["fac_factura"]);
        // 1500 + 2300.50 + 800 = 4600.50: the third concept keeps the report's $800.00, not the
        // 700 stored with its entry.
        Assert.Equal(4600.50m, fac["fac_costo"]);
        var doc = Cfdi(fac["fac_foliofiscal"].ToString());
        Assert.Equal(fac["fac_id"].ToString(), doc.DocumentElement.GetAttribute("Folio"));
        var xml = Nodos(doc, "Concepto");
        Assert.Equal(["3", "1", "1"], xml.Select(c => c.GetAttribute("Cantidad")));
        Assert.Equal(["01", "02", "02"], xml.Select(c => c.GetAttribute("ObjetoImp")));
        Assert.Equal(["78101803,E48,1", "84111506,ACT,2", "78101803,E48,1"],
            xml.Select(c => $"{c.GetAttribute("ClaveProdServ")},{c.GetAttribute("ClaveUnidad")},{c.GetAttribute("NoIdentificacion")}"));
        Assert.Equal(fac["fac_foliofiscal"], doc.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")[0].Attributes["UUID"].Value);
        Assert.Equal(d.entradas.OrderBy(e => e).Select(e => (object)e), BaseDatos.Consulta("SELECT entry_id FROM facturas_entries WHERE fac_id = @p0 ORDER BY entry_id", fac["fac_id"]).AsEnumerable().Select(r => r[0]));
        Limpiar(d.id);
    }

    // A razón social with "/" (no file name holds it), report files with no or too few cells, and a concept with no
    // tax object stamped alone (its CFDI has no retention total nor node).
    [Fact]
    public void FacturacionReceptorConDiagonalYReportesIncompletos()
    {
        var d = Facturable();
        BaseDatos.Consulta("UPDATE clients SET cnt_razonsocial = CONCAT('GRUAS A/B ', cnt_razonsocial) WHERE cnt_id = @p0", d.id);
        string vacio = Path.Combine(Path.GetTempPath(), $"vacio{d.id}.html"), corto = Path.Combine(Path.GetTempPath(), $"corto{d.id}.html");
        File.WriteAllText(vacio, "<html><body><p>SIN SERVICIOS</p></body></html>");
        File.WriteAllText(corto, $"<html><body><table><tr><td class=\"tddata\">{d.exps[0]}</td><td class=\"tddata\">{d.cliente}</td></tr></table></body></html>");
        using (var p = new Programa())
        {
            HastaConceptos(p, d.cliente);
            // Neither the report with no table nor the one with two cells a row may make the host
            // print UNHANDLED, and the file indicator must have stopped afterwards.
            Assert.DoesNotContain("UNHANDLED", p.Run($"file {vacio}", "click cargararchivo", $"file {corto}", "click cargararchivo"));
            Assert.False(Campo<ActivityIndicator>(p, "indicadorFile").IsRunning);
            p.Run($"file {d.html}", "click cargararchivo");
            Pulsar(p, "flecha_correcta.png");
            p.Run("click timbrar");
        }
        using (var p = new Programa())
        {
            HastaConceptos(p, d.cliente);
            // With tipofacturacion off, one CFDI is stamped per concept: 1500, 2300.50 and 800,
            // after the joint invoice of 4600.50.
            p.Run($"file {d.html}", "click cargararchivo", "toggle tipofacturacion off");
            // Item 1 is the first concept; picker item 0 gives it ObjetoImp 01, so its CFDI, the
            // second one stamped, has no retention.
            Celda(p, ((List<ConceptosFactura>)Campo<CollectionView>(p, "facConceptos").ItemsSource)[1], 8);
            ElegirEnModal(p, 0);
            Pulsar(p, "flecha_correcta.png");
            p.Run("click timbrar");
        }
        var facturas = Facturas(d.id).AsEnumerable().ToList();
        Assert.Equal(facturas.Select(f => "DORBENO" + f["fac_id"]), facturas.Select(f => f["fac_factura"]));
        Assert.Equal(["4600.50", "1500.00", "2300.50", "800.00"], facturas.Select(f => ((decimal)f["fac_costo"]).ToString("0.00")));
        // Last() takes the comprobante's Impuestos, which comes after the concepts' own Impuestos
        // in document order.
        var impuestos = facturas.Select(f => Nodos(Cfdi(f["fac_foliofiscal"].ToString()), "Impuestos").Last()).ToList();
        Assert.Equal([true, false, true, true], impuestos.Select(i => i.HasAttribute("TotalImpuestosRetenidos")));
        Assert.Equal([1, 0, 1, 1], impuestos.Select(i => i.GetElementsByTagName("Retenciones", "http://www.sat.gob.mx/cfd/4").Count));
        Limpiar(d.id);
    }

    // With no Downloads folder the stamped files can't be written: each way of stamping tells the user so.
    [Fact]
    public void FacturacionMuestraLosErroresDelTimbrado()
    {
        var d = Facturable();
        string home = Environment.GetEnvironmentVariable("HOME"), sinDescargas = Path.Combine(Path.GetTempPath(), "sindescargas" + d.id);
        Directory.CreateDirectory(sinDescargas);
        // Each call runs a fresh program with a report or paid invoice as the file, the report
        // again as complement and the chosen mode, and returns what timbrar printed.
        string Timbrar(string tipo, string archivo, string modo)
        {
            using var p = new Programa();
            HastaConceptos(p, d.cliente, tipo);
            p.Run($"file {archivo}", "click cargararchivo", $"file {d.html}", "click cargarcomplemento", $"toggle tipofacturacion {modo}");
            Pulsar(p, "flecha_correcta.png");
            return p.Run("click timbrar");
        }
        // Stamped with HOME unchanged, this invoice's XML in the real Downloads becomes the paid
        // document for the P - PAGO runs.
        Timbrar(null, d.html, "on");
        string pagada = Directory.GetFiles(Descargas, Facturas(d.id).Rows[0]["fac_foliofiscal"] + "_*.xml").Single();
        // HOME now points to a folder with no Downloads, so the program's writes there fail;
        // Descargas keeps the real folder, and HOME is set back in finally even if an assertion
        // fails.
        Environment.SetEnvironmentVariable("HOME", sinDescargas);
        try
        {
            // Each mode, with an invoice and with a payment, must show the missing path in a
            // FACTURAS DORBENO alert.
            foreach (var modo in new[] { "on", "off" })
                foreach (var salida in new[] { Timbrar(null, d.html, modo), Timbrar("P - PAGO", pagada, modo) })
                    Assert.Contains($"ALERT FACTURAS DORBENO: Could not find a part of the path '{Path.Combine(sinDescargas, "Downloads")}", salida);
        }
        finally { Environment.SetEnvironmentVariable("HOME", home); }
        Limpiar(d.id);
    }

    [Fact]
    public void FacturacionPorConceptoYComplementosDePago()
    {
        var d = Facturable();
        using (var p = new Programa())
        {
            HastaConceptos(p, d.cliente);
            p.Run($"file {d.html}", "click cargararchivo", "toggle tipofacturacion off");
            Pulsar(p, "flecha_correcta.png");
            // timbrarprod in per-concept mode makes three invoices: 1500, 2300.50 and 800.
            p.Run("click timbrarprod");
        }
        var facturas = Facturas(d.id).AsEnumerable().ToList();
        Assert.Equal(["1500.00", "2300.50", "800.00"], facturas.Select(f => ((decimal)f["fac_costo"]).ToString("0.00")));
        var pagadas = facturas.Select(f => Directory.GetFiles(Descargas, f["fac_foliofiscal"] + "_*.xml").Single()).ToList();

        using (var p = new Programa())
        {
            HastaConceptos(p, d.cliente, "P - PAGO");
            p.Run($"file {pagadas[0]}", $"file {pagadas[1]}", "click cargararchivo");
            // With no complement file, the arrow shows this alert, which answer OK closes.
            Assert.Contains("PARA TIMBRAR UN COMPLEMENTO ES NECESARIO AGREGAR UN COMPROBANTE", Pulsar(p, "flecha_correcta.png"));
            p.Run("answer OK", $"file {d.html}", "click cargarcomplemento");
            Pulsar(p, "flecha_correcta.png");
            p.Run("click timbrar");
        }
        using (var p = new Programa())
        {
            HastaConceptos(p, d.cliente, "P - PAGO");
            // The third paid invoice goes into a second payment, stamped per concept through
            // timbrarprod.
            p.Run($"file {pagadas[2]}", "click cargararchivo", $"file {d.html}", "click cargarcomplemento", "toggle tipofacturacion off");
            Pulsar(p, "flecha_correcta.png");
            p.Run("click timbrarprod");
        }
        var complementos = Facturas(d.id).AsEnumerable().Skip(3).ToList();
        Assert.Equal(2, complementos.Count);
        // The complement file is stored whole: fac_comp is exactly as long as the report file.
        Assert.All(complementos, c => Assert.Equal(new FileInfo(d.html).Length, Convert.ToInt64(c["comp"])));
        Assert.All(complementos, c => Assert.Equal(2, Convert.ToInt32(c["fac_st"])));
        var ligas = BaseDatos.Consulta("SELECT comp_fac_id, fac_id FROM facturas_complementos WHERE comp_fac_id IN (@p0, @p1) ORDER BY fac_id", complementos[0]["fac_id"], complementos[1]["fac_id"]);
        Assert.Equal(facturas.Select(f => f["fac_id"]), ligas.AsEnumerable().Select(r => r["fac_id"]));
        // The first two invoices link to the first payment, and the third links to the second.
        Assert.Equal([complementos[0]["fac_id"], complementos[0]["fac_id"], complementos[1]["fac_id"]], ligas.AsEnumerable().Select(r => r["comp_fac_id"]));
        var pago = Cfdi(complementos[0]["fac_foliofiscal"].ToString());
        Assert.Equal(facturas.Take(2).Select(f => f["fac_foliofiscal"]),
            pago.GetElementsByTagName("DoctoRelacionado", "http://www.sat.gob.mx/Pagos20").Cast<XmlElement>().Select(e => e.GetAttribute("IdDocumento")));
        var pagos = pagadas.Take(2).Select(x => { var c = new XmlDocument(); c.Load(x); return c.DocumentElement; }).ToList();
        // ImpPagado is each invoice's Total, Monto is their sum to two decimals, and
        // TotalTrasladosBaseIVA16 is the sum of their SubTotals.
        Assert.Equal(pagos.Select(c => c.GetAttribute("Total")),
            pago.GetElementsByTagName("DoctoRelacionado", "http://www.sat.gob.mx/Pagos20").Cast<XmlElement>().Select(e => e.GetAttribute("ImpPagado")));
        Assert.Equal(pagos.Sum(c => decimal.Parse(c.GetAttribute("Total"))).ToString("0.00"), ((XmlElement)pago.GetElementsByTagName("Pago", "http://www.sat.gob.mx/Pagos20")[0]).GetAttribute("Monto"));
        Assert.Equal(pagos.Sum(c => decimal.Parse(c.GetAttribute("SubTotal"))).ToString("0.00"),
            ((XmlElement)pago.GetElementsByTagName("Totales", "http://www.sat.gob.mx/Pagos20")[0]).GetAttribute("TotalTrasladosBaseIVA16"));
        Limpiar(d.id);
    }

    [Fact]
    public void AdminfactsFiltraPorEstadoClienteYTexto()
    {
        var d = Facturable();
        // F1 will be paid by C1, F2 stays owed, and C1 is a payment (fac_st 2); f holds their ids
        // in that order.
        BaseDatos.Consulta("INSERT INTO facturas (cnt_id, fac_factura, fac_foliofiscal, fac_st) VALUES (@p0, 'F1', 'UUID-PAGADA', 1), (@p0, 'F2', @p1, 1), (@p0, 'C1', 'UUID-PAGO', 2)", d.id, "UUID-DEBIDA-" + d.id);
        var f = Facturas(d.id).AsEnumerable().Select(r => r["fac_id"]).ToList();
        // F1 covers the first service and F2 the second; the third service has no invoice.
        BaseDatos.Consulta("INSERT INTO facturas_entries (fac_id, entry_id) VALUES (@p0, @p1), (@p2, @p3)", f[0], d.entradas[0], f[1], d.entradas[1]);
        BaseDatos.Consulta("INSERT INTO facturas_complementos (comp_fac_id, fac_id) VALUES (@p0, @p1)", f[2], f[0]);
        using var p = new Programa();
        Abrir<Adminfacts>(p, "ADMINISTRACION DE FACTURAS Y SERVICIOS COBRADOS");
        p.Run($"pick cliente {d.cliente}", "wait 700");
        List<string> Filas() => ((IEnumerable<DataRow>)Campo<CollectionView>(p, "bodytable").ItemsSource).Select(r => r["EXPEDIENTE"].ToString()).ToList();

        p.Run("toggle facturados on", "wait 700");
        // Facturados lists the service invoiced but unpaid, pendientes the one not invoiced, and
        // pagados the one whose invoice a payment covers.
        Assert.Equal([d.exps[1]], Filas());
        p.Run("toggle pendientes on", "wait 700");
        Assert.Equal([d.exps[2]], Filas());
        p.Run("toggle pagados on", "wait 700");
        Assert.Equal([d.exps[0]], Filas());
        // The switches exclude one another: turning pagados on turned the other two off.
        Assert.Equal(["off", "off"], new[] { "facturados", "pendientes" }.Select(n => Campo<Switch>(p, n).IsToggled ? "on" : "off"));

        // The folio fiscal typed as criterio finds the owed invoice's service.
        p.Run("pick cliente 0", $"set criterio UUID-DEBIDA-{d.id}", "toggle facturados on", "wait 700");
        Assert.Equal([d.exps[1]], Filas());
    }
}
