// Issue 9: search of services, quality sheets and call recordings, opened from the menu and run through the
// host against MariaDB (quality sheets also in app_system) and the recordings' FTP server of .ci/db-start.
using DraveTra.Servicios;
using MySqlConnector;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Each test seeds its own rows with a unique root from BaseDatos.Unico, opens a SERVICIOS page
/// through Programa, and checks what the page shows or saves against those rows.
/// </summary>
public class BusquedaTests
{
    /// <summary>
    /// The Downloads folder under the user profile, where both download tests expect the fetched
    /// file; the tests create it before use and delete each file after checking it.
    /// </summary>
    static readonly string Descargas = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

    /// <summary>
    /// Makes a fresh user with password "clave", logs in, and walks VerMenus, then SERVICIOS, then
    /// the given option, waiting 1500 ms for the page; the caller disposes the returned Programa.
    /// </summary>
    static Programa Abrir(string opcion)
    {
        string usuario = BaseDatos.NuevoUsuario("clave");
        var p = new Programa();
        p.Ingresar(usuario, "clave");
        p.Run("click VerMenus", "tap \"SERVICIOS\"", $"tap \"{opcion}\"", "wait 1500");
        return p;
    }

    /// <summary>
    /// Inserts a client with serie 'BS' and the given particular flag, then reads the id back by
    /// name, so the name must be unique or the lookup may match more than one row.
    /// </summary>
    static int Cliente(string nombre, int particular = 0)
    {
        BaseDatos.Consulta("INSERT INTO clients (cnt_dx, cnt_serie, cnt_particular) VALUES (@p0, 'BS', @p1)", nombre, particular);
        return Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", nombre));
    }

    /// <summary>
    /// Inserts an entry dated diasAtras days before now and reads its id back by expediente; a
    /// non-empty extra is spliced in as a raw SET list, e.g. "entry_close = NOW()" marks the
    /// service closed.
    /// </summary>
    static int Servicio(int cliente, string exp, int diasAtras = 0, string extra = "")
    {
        BaseDatos.Consulta($"INSERT INTO entries (entry_cnt_id, entry_expediente, entry_fecha) VALUES (@p0, @p1, NOW() - INTERVAL @p2 DAY)", cliente, exp, diasAtras);
        int id = Convert.ToInt32(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
        if (extra != "") BaseDatos.Consulta($"UPDATE entries SET {extra} WHERE entry_id = @p0", id);
        return id;
    }

    /// <summary>
    /// The single descendant of type T in the current page's visual tree; Single throws if the page
    /// holds none or several.
    /// </summary>
    static T Vista<T>(Programa p) => ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<T>().Single();

    // Rows the search shows, header left out: (Id, client, expediente) by position.
    static List<(string, string, string)> Filas(Programa p) =>
        ((List<Dictionary<string, string>>)Vista<BusquedaServiciosDorbeno>(p).FindByName<CollectionView>("tableGrd").ItemsSource).Skip(1)
        .Select(f => f.Values.ToList()).Select(v => (v[0], v[5], v[7])).ToList();

    [Fact]
    public void BuscarConCadaFiltroYAbrirElServicio()
    {
        // Every name and expediente starts with raiz, so the text filter and the client picker
        // only ever see this test's rows.
        string raiz = BaseDatos.Unico("BQ");
        // Only client A is particular, so the iParts filter later keeps A's services, uno and
        // tres.
        int a = Cliente(raiz + "A", particular: 1), b = Cliente(raiz + "B");
        // An arrival time named raiz, linked only to the open service, so picking it in iTA
        // narrows the result to uno.
        int ta = Convert.ToInt32(BaseDatos.Valor("INSERT INTO arrival_times (ta_dx) VALUES (@p0) RETURNING ta_id", raiz));
        int abierto = Servicio(a, raiz + "-1", extra: $"entry_tiempo_arribo_id = {ta}");
        int cerrado = Servicio(b, raiz + "-2", extra: "entry_close = NOW()");
        // Open and entered 10 days ago, and the only service with an entry_difs row, so iDifs and
        // the date range both select it alone.
        int viejo = Servicio(a, raiz + "-3", diasAtras: 10);
        BaseDatos.Consulta("INSERT INTO entry_difs (entry_id, amount) VALUES (@p0, 150)", viejo);
        // Expected rows in the (Id, client, expediente) shape that Filas returns.
        var uno = (abierto.ToString(), raiz + "A", raiz + "-1");
        var dos = (cerrado.ToString(), raiz + "B", raiz + "-2");
        var tres = (viejo.ToString(), raiz + "A", raiz + "-3");

        using var p = Abrir("BUSQUEDA DE EXPEDIENTES");
        // "T. ARRIBO" is the picker's placeholder; picking it later clears the arrival-time
        // filter, as picking "CLIENTES" clears the client filter.
        Assert.Contains("T. ARRIBO", Vista<BusquedaServiciosDorbeno>(p).FindByName<Picker>("iTA").Items);
        // Filters set by earlier calls stay set on the page, so each step below turns off the
        // previous filter before setting the next.
        string Buscar(params string[] filtros) => p.Run([.. filtros, "click \"BUSCAR\"", "wait 700"]);

        Buscar($"set sSeed {raiz}");
        // Sorted by expediente because the result order is not under test.
        Assert.Equal(new[] { uno, dos, tres }, Filas(p).OrderBy(f => f.Item3));
        Buscar($"pick iClient {raiz}B");
        Assert.Equal(new[] { dos }, Filas(p));
        Buscar("pick iClient CLIENTES", $"pick iTA {raiz}");
        Assert.Equal(new[] { uno }, Filas(p));
        // iRunning keeps services with no close time: uno and tres, not the closed dos.
        Buscar("pick iTA T. ARRIBO", "toggle iRunning on");
        Assert.Equal(new[] { uno, tres }, Filas(p).OrderBy(f => f.Item3));
        Buscar("toggle iRunning off", "toggle iDifs on");
        Assert.Equal(new[] { tres }, Filas(p));
        Buscar("toggle iDifs off", "toggle iParts on");
        Assert.Equal(new[] { uno, tres }, Filas(p).OrderBy(f => f.Item3));
        // The range from 12 to 8 days ago holds only tres, entered 10 days ago.
        Buscar("toggle iParts off", "toggle fecha on", $"set dtFrom {DateTime.Today.AddDays(-12):yyyy-MM-dd}", $"set dtTo {DateTime.Today.AddDays(-8):yyyy-MM-dd}");
        Assert.Equal(new[] { tres }, Filas(p));
        Buscar("toggle fecha off", "set iLimit 1");
        // The limit caps the result at one row, whichever row that is.
        Assert.Single(Filas(p));
        Buscar("set sSeed ", "set iLimit ", $"pick iClient {raiz}B");   // no text: today's services only
        // Only dos belongs to client B and was entered today.
        Assert.Equal(new[] { dos }, Filas(p));

        // A double tap on the header before any row was selected: nothing opens, no error.
        MonitorTests.DobleToque(MonitorTests.Celda(p, "Id"));
        // "UNHANDLED" in the output would mean an exception escaped the tap handler.
        Assert.DoesNotContain("UNHANDLED", p.Run("wait 1500"));

        // A double tap on dos's expediente cell opens the capture page with that service and
        // client B loaded.
        MonitorTests.DobleToque(MonitorTests.Celda(p, raiz + "-2"));
        p.Run("wait 1500");
        var captura = Assert.IsType<ServociosDorbeno>(p.Pagina);
        Assert.Equal(raiz + "-2", captura.FindByName<Entry>("sExpediente").Text);
        Assert.Equal(b.ToString(), captura.client_id);
    }

    /// <summary>
    /// Writes a quality-sheet PDF for an entry through its own connection to the app_system
    /// database, on the server and port named by DRAVETRA_DB_SERVER and DRAVETRA_DB_PORT.
    /// </summary>
    static void Hoja(int entrada, byte[] pdf)
    {
        using var con = new MySqlConnection($"server={Environment.GetEnvironmentVariable("DRAVETRA_DB_SERVER")};port={Environment.GetEnvironmentVariable("DRAVETRA_DB_PORT")};" +
            "user=app_user;password=<PASSWORD>;database=app_system");
        con.Open();
        using var cmd = new MySqlCommand("INSERT INTO sisadmin_sheetquality (entry_id, doc_documento) VALUES (@e, @d)", con);
        cmd.Parameters.AddWithValue("@e", entrada);
        cmd.Parameters.AddWithValue("@d", pdf);
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void HojaDeCalidadDescargaElPdfOAbreElDocumento()
    {
        string raiz = BaseDatos.Unico("HC");
        int c = Cliente(raiz);
        // -1 has a finish time and gets a PDF, -2 has a finish time and a document token but no
        // PDF, and -3 has neither.
        int conPdf = Servicio(c, raiz + "-1", extra: "entry_termino = NOW()");
        Servicio(c, raiz + "-2", extra: $"entry_termino = NOW(), entry_document = 'tok{raiz}'");
        Servicio(c, raiz + "-3");
        byte[] pdf = "%PDF-1.4 hoja"u8.ToArray();
        Hoja(conPdf, pdf);
        Directory.CreateDirectory(Descargas);
        // The file the page is expected to save: client name, an underscore, the expediente and
        // ".PDF".
        string archivo = Path.Combine(Descargas, $"{raiz}_{raiz}-1.PDF");

        using var p = Abrir("CUMPLIMIENTO HOJA DE CALIDAD");
        // The criterion raiz- matches all three expedientes by prefix.
        p.Run($"set criterio {raiz}-", "click buscar_HC", "wait 1000", "show");
        var filas = ((List<Dictionary<string, string>>)Vista<HojaCalidad>(p).FindByName<CollectionView>("hojaCalidadclv").ItemsSource).Skip(1).ToList();
        // The row with a PDF is expected first, while the others are compared sorted.
        Assert.Equal(raiz + "-1", filas[0]["EXPEDIENTE"]);
        // CON DOCUMENTO is "1" only for the stored PDF; a token alone leaves it empty.
        Assert.Equal(new[] { (raiz + "-1", "1"), (raiz + "-2", ""), (raiz + "-3", "") }, filas.Select(f => (f["EXPEDIENTE"], f["CON DOCUMENTO"])).OrderBy(f => f.Item1));
        // Cell colours: green with a PDF, red with a finish time but no PDF, white with neither;
        // the PDF row's checkbox is ticked.
        Assert.Equal(Colors.LightGreen, MonitorTests.Celda(p, raiz + "-1").BackgroundColor);
        Assert.True(((Grid)MonitorTests.Celda(p, raiz + "-1").Parent).Children.OfType<HorizontalStackLayout>().Single().Children.OfType<CheckBox>().Single().IsChecked);
        Assert.Equal(Colors.Red, MonitorTests.Celda(p, raiz + "-2").BackgroundColor);
        Assert.Equal(Colors.White, MonitorTests.Celda(p, raiz + "-3").BackgroundColor);

        // Two taps on the cell make a double tap, which saves the PDF to Downloads; the file is
        // compared byte for byte, then deleted and the alert answered.
        string salida = p.Run($"tap \"{raiz}-1\"", $"tap \"{raiz}-1\"");
        Assert.Contains("ALERT HOJA DE CALIDAD DORBENO: EL DOCUMENTO ESTA EN LA CARPETA DE DESCARGAS", salida);
        Assert.Equal(pdf, File.ReadAllBytes(archivo));
        File.Delete(archivo);
        p.Run("answer OK");

        // Without a PDF, the double tap launches the sheet URL with the entry's token appended.
        salida = p.Run($"tap \"{raiz}-2\"", $"tap \"{raiz}-2\"");
        Assert.Contains($"LAUNCH https://hoja-calidad.example/?tok{raiz}", salida);
    }

    [Fact]
    public void LlamadasPorFechaYExtensionYDescarga()
    {
        // Two unique values used as phone extensions: ext is searched and otra names another
        // extension's recording.
        string ext = BaseDatos.Unico(""), otra = BaseDatos.Unico("");
        using var p = Abrir("BUSQUEDA DE LLAMADAS");
        var vista = Vista<CallSearch>(p);

        // With nothing set, BUSCAR asks for an extension; with a code typed but no date, it asks
        // for the date and time.
        Assert.Contains("PARA PODER REALIZAR UNA BUSQUEDA DE GRABACIONES, DEBES AGREGAR UNA EXTENSION TELEFONICA VALIDA.", p.Run("click \"BUSCAR\""));
        p.Run("answer OK");
        Assert.Contains("DEBES AGREGAR LA FECHA Y HORA DE BUSQUEDA", p.Run("set calsearchentry 111", "click \"BUSCAR\""));
        p.Run("answer OK", "set calsearchentry ");

        // The day picked in the calendar, with the time of the moment it was picked; then a time typed, which
        // stays once hora's check has moved the calendar to it.
        var cuando = DateTime.Today.AddDays(-3).AddHours(10.5);
        // The calendar sets hora to the picked day with the current time, so only the date is
        // compared.
        p.Run("tap 📅", $"set dia {cuando:dd/MM/yyyy}");
        Assert.Equal(cuando.Date, DateTime.ParseExact(vista.FindByName<Entry>("hora").Text, "dd/MM/yyyy HH:mm", null).Date);
        // The calendar is the second child of hora1; the wait polls until its SelectedDate follows
        // the time typed in hora.
        var calendario = (CalendarView.MAUI.CalendarView)vista.FindByName<VerticalStackLayout>("hora1").Children[1];
        p.Run($"set hora {cuando:dd/MM/yyyy HH:mm}");
        p.Esperar(() => calendario.SelectedDate == cuando, 10);
        Assert.Equal($"{cuando:dd/MM/yyyy HH:mm}", vista.FindByName<Entry>("hora").Text);

        // Enter in hora with a time half typed asks for the date; then the date typed key by key, slower than
        // hora's check, stays as typed.
        var hora = vista.FindByName<Entry>("hora");
        var paciencia = p.Host.Patience;
        // Patience is cut to 100 ms for the typing below and restored before the assertion.
        p.Host.Patience = TimeSpan.FromMilliseconds(100);
        // "dd/MM/yyyy 1" is a half-typed time; completing hora must raise the date alert and must
        // not throw.
        string salida = p.Run($"set extension {ext}", $"set hora \"{cuando:dd/MM/yyyy} 1\"", "complete hora");
        Assert.DoesNotContain("UNHANDLED", salida);
        Assert.Contains("DEBES AGREGAR LA FECHA Y HORA DE BUSQUEDA", salida);
        p.Run("answer OK", "wait 2500");
        string tecleada = $"{cuando:dd/MM/yyyy HH:mm}";
        // Each step sends the current text plus the next character, 150 ms apart, to type tecleada
        // key by key.
        for (int i = 0; i < tecleada.Length; i++) p.Run($"set hora \"{(i == 0 ? "" : hora.Text)}{tecleada[i]}\"", "wait 150");
        p.Run("wait 2500");
        p.Host.Patience = paciencia;
        Assert.Equal(tecleada, hora.Text);

        // Recordings are read from a folder per extension under DRAVETRA_FTP_DIR; file names carry
        // direction, extension, number and timestamp.
        string carpeta = Path.Combine(Environment.GetEnvironmentVariable("DRAVETRA_FTP_DIR"), ext);
        Directory.CreateDirectory(carpeta);
        // buscada is ext's recording at cuando; deOtra is another extension's recording of the
        // same minute, placed in ext's folder; a third file is from a day earlier.
        string buscada = $"in-{ext}-5512345678-{cuando:yyyyMMdd-HHmm}05-1.1.wav", deOtra = $"out-{otra}-5512345678-{cuando:yyyyMMdd-HHmm}10-2.1.wav";
        File.WriteAllText(Path.Combine(carpeta, buscada), "RIFF grabacion");
        File.WriteAllText(Path.Combine(carpeta, deOtra), "RIFF otra");
        File.WriteAllText(Path.Combine(carpeta, $"in-{ext}-5512345678-{cuando.AddDays(-1):yyyyMMdd-HHmm}00-3.1.wav"), "RIFF ayer");

        List<Dictionary<string, string>> Grabaciones() => (List<Dictionary<string, string>>)vista.FindByName<CollectionView>("resultsgrv").ItemsSource;
        p.Run($"set extension {ext}", "click \"BUSCAR\"", "show");
        // The search builds the code as extension-yyyyMMdd-HHmm from extension and hora, and only
        // buscada matches it.
        Assert.Equal($"{ext}-{cuando:yyyyMMdd-HHmm}", vista.FindByName<Entry>("calsearchentry").Text);
        Assert.Equal(new[] { ($"ftp://203.0.113.9/{ext}/{buscada}", ext) }, Grabaciones().Select(g => (g["GRABACION"], g["EXTENSION"])));

        // Another time in hora: the code built before is built again from it.
        string ayer = $"in-{ext}-5512345678-{cuando.AddDays(-1):yyyyMMdd-HHmm}00-3.1.wav";
        // A new time in hora rebuilds the code, so the next search finds only the file from a day
        // earlier.
        p.Run($"set hora {cuando.AddDays(-1):dd/MM/yyyy HH:mm}");
        p.Esperar(() => calendario.SelectedDate == cuando.AddDays(-1), 10);
        p.Run("click \"BUSCAR\"");
        Assert.Equal($"{ext}-{cuando.AddDays(-1):yyyyMMdd-HHmm}", vista.FindByName<Entry>("calsearchentry").Text);
        Assert.Equal(new[] { $"ftp://203.0.113.9/{ext}/{ayer}" }, Grabaciones().Select(g => g["GRABACION"]));

        p.Run($"set calsearchentry 0-{cuando:yyyyMMdd}", "click \"BUSCAR\"", "show");   // any extension, the whole day
        // Rows are kept to ext's folder because other files may match the day; both files of that
        // day are found and the earlier day's file is not.
        Assert.Equal(new[] { buscada, deOtra }, Grabaciones().Select(g => g["GRABACION"]).Where(g => g.Contains($"/{ext}/")).Select(Path.GetFileName).Order());

        Directory.CreateDirectory(Descargas);
        // A double tap on the row, the cell's parent, saves the recording to Downloads; the alert
        // is read from Host.Dialogs.
        MonitorTests.DobleToque((View)MonitorTests.Celda(p, $"ftp://203.0.113.9/{ext}/{buscada}").Parent);
        p.Run("wait 200");
        Assert.Equal($"LA GRABACION: {buscada} ESTA EN LA CARPETA DE DESCARGAS", p.Host.Dialogs.OfType<Microsoft.Maui.Controls.Internals.AlertArguments>().Single().Message);
        Assert.Equal("RIFF grabacion", File.ReadAllText(Path.Combine(Descargas, buscada)));
        File.Delete(Path.Combine(Descargas, buscada));
    }
}
