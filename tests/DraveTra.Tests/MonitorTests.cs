// Issue 8: the monitor of services in progress (opened by the MONITOR switch at login, with the daily report),
// its context menu (assign operator, WhatsApp message, follow-up sheet), run through the host against MariaDB.
using System.Reflection;
using DraveTra.Servicios;
using DraveTra.Usuarios;
using MySqlConnector;
using Xunit;

namespace DraveTra.Tests;

public class MonitorTests
{
    // A client, an operator on shift with his tow truck (a shift around now, past midnight too), and two open services of today: one captured by user 227.
    internal sealed class Datos
    {
        public string Usuario = BaseDatos.NuevoUsuario("clave"), Cliente = BaseDatos.Unico("CLIMON"), Operador = BaseDatos.Unico("OPMON"),
            Grua = BaseDatos.Unico("G"), Exp = BaseDatos.Unico("EXPM"), Exp227 = BaseDatos.Unico("EXPP");
        public int ClienteId, OperadorId, GruaId, Id, Id227;

        public Datos()
        {
            BaseDatos.Consulta("INSERT INTO clients (cnt_dx, cnt_serie, cnt_color_code) VALUES (@p0, 'CM', 'ffAABBCC')", Cliente);
            ClienteId = Convert.ToInt32(BaseDatos.Valor("SELECT cnt_id FROM clients WHERE cnt_dx = @p0", Cliente));
            BaseDatos.Consulta("INSERT INTO employees (emp_showname, emp_is_operator, emp_active) VALUES (@p0, 1, 1)", Operador);
            OperadorId = Convert.ToInt32(BaseDatos.Valor("SELECT MAX(emp_id) FROM employees WHERE emp_showname = @p0", Operador));
            BaseDatos.Consulta("INSERT INTO attendance (emp_id, att_date, att_start, att_end, att_veh_economy) VALUES (@p0, DATE(NOW() - INTERVAL 2 HOUR), TIME(NOW() - INTERVAL 2 HOUR), TIME(NOW() + INTERVAL 2 HOUR), @p1)", OperadorId, Grua);
            BaseDatos.Consulta("INSERT INTO pows (veh_economy, veh_powtype, emp_id) VALUES (@p0, 'PLATAFORMA', @p1)", Grua, OperadorId);
            GruaId = Convert.ToInt32(BaseDatos.Valor("SELECT MAX(veh_id) FROM pows WHERE veh_economy = @p0", Grua));
            // A colour by name: the blink rules compare with Colors.White itself, which Color.Parse gives only for names.
            int ta = Convert.ToInt32(BaseDatos.Valor("SELECT ta_id FROM arrival_times WHERE ta_dx = '60 MIN' AND ta_flag_color = 'White' LIMIT 1")
                ?? BaseDatos.Valor("INSERT INTO arrival_times (ta_dx, ta_flag_color) VALUES ('60 MIN', 'White') RETURNING ta_id"));
            Id = Nuevo(Exp, ta, 1);
            Id227 = Nuevo(Exp227, ta, 227);
        }

        public int Nuevo(string exp, int ta, int ui)
        {
            BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente, entry_fecha, entry_tiempo_arribo_id, entry_user_id, entry_colonia_dx, entry_municipio_dx, entry_contacto, entry_t_reglam) " +
                "VALUES (@p0, @p1, GREATEST(NOW() - INTERVAL 10 MINUTE, CURDATE()), @p2, @p3, 'CENTRO', 'MONTERREY', 'ANA 5512345678', NOW() + INTERVAL 1 HOUR)", ClienteId, exp, ta, ui);
            return Convert.ToInt32(BaseDatos.Valor("SELECT entry_id FROM entries WHERE entry_expediente = @p0", exp));
        }
    }

    // Login with the MONITOR switch on: the monitor window opens (and the daily report in the main window);
    // or the menu entry MONITOR.
    internal static Programa AbrirMonitor(Datos d, bool porMenu = false)
    {
        var p = new Programa();
        p.Host.Patience = TimeSpan.FromSeconds(3);   // the daily report refreshes itself every second for ever
        p.Run($"set ususariotxt {d.Usuario}", "set passwordtxt clave", "set extensiontxt 101", porMenu ? "" : "toggle monitorsw on", "click ingresarbtn", porMenu ? "" : "wait 2500");
        if (porMenu) p.Run("click VerMenus", "tap \"SERVICIOS\"", "tap \"MONITOR\"");
        p.Esperar(() => p.Pagina is MonitorDorbeno);
        Assert.IsType<MonitorDorbeno>(p.Pagina);
        p.Run("show");
        return p;
    }

    internal static Label Celda(Programa p, string texto) =>
        ((IVisualTreeElement)p.Pagina).GetVisualTreeDescendants().OfType<Label>().First(l => l.Text == texto);

    // Two taps in a row (the platform delivers both before the handler's own pause ends), as the host's UI work: the
    // handlers' awaits go on on the UI thread, not on a thread of the test runner beside it.
    internal static void DobleToque(View v)
    {
        var g = v.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        var enviar = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);
        var fuera = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext((SynchronizationContext)v.Dispatcher);
        enviar.Invoke(g, [v, null]);
        enviar.Invoke(g, [v, null]);
        SynchronizationContext.SetSynchronizationContext(fuera);
    }

    static bool Parpadea(Programa p, string exp, Color color) => Enumerable.Range(0, 80).Any(_ => p.Run("wait 250", "show") != null
        && ((Grid)Celda(p, exp).Parent).Children.Cast<Label>().All(l => l.BackgroundColor == color));

    // The board rebuilds itself every 16 s while its clock shows IndianRed: act on it, as a user does, once the clock turns black again.
    static void Asentado(Programa p)
    {
        var reloj = ((MonitorDorbeno)p.Pagina).FindByName<Label>("relojlbl");
        p.Esperar(() => reloj.TextColor == Colors.IndianRed);
        p.Esperar(() => reloj.TextColor == Colors.Black);
    }

    // A double tap on a column's title on a settled board, again after the next rebuild while no question shows (a rebuild
    // that the database slows overlaps the next one, and the board's list of rows may then miss the title until the next).
    static string DobleToqueEnTitulo(Programa p, string titulo)
    {
        string salida = "";
        for (int i = 0; i < 3 && !salida.Contains("MONITOR DORBENO:"); i++)
        {
            Asentado(p);
            DobleToque(Celda(p, titulo));
            salida = p.Run("wait 1000");
        }
        return salida;
    }

    // The row under the mouse (on a settled board: the row is there once the first rebuild ends), then an item of the context menu.
    static string Menu(Programa p, string fila, string item)
    {
        if (fila != null) { Asentado(p); p.Run($"pointer \"{fila}\" entered"); }
        return p.Run($"click {item}", "wait 300");
    }

    [Fact]
    public void TableroMuestraServiciosOperadoresYColores()
    {
        var d = new Datos();
        using var p = AbrirMonitor(d);
        var pagina = (MonitorDorbeno)p.Pagina;
        Asentado(p);
        Assert.StartsWith("MONITOR GRUAS DORBENO - SEMANA ", pagina.Window.Title);

        var fila = (Grid)Celda(p, d.Exp).Parent;
        var textos = fila.Children.Cast<Label>().Select(l => l.Text).ToList();
        Assert.Equal([d.Exp, "", "60 MIN"], textos[0..3]);
        Assert.Equal(["S / O", "", "CENTRO, MONTERREY", "", d.Cliente, d.ClienteId.ToString()], textos[4..]);
        var operador = (Grid)Celda(p, d.Operador).Parent;
        Assert.Equal(BaseDatos.Valor("SELECT TIME_FORMAT(att_start, '%H:%i') FROM attendance WHERE emp_id = @p0", d.OperadorId), ((Label)operador.Children[2]).Text);

        // Less than two hours left: the row blinks violet; captured by user 227: purple.
        Assert.True(Parpadea(p, d.Exp, Colors.Violet));
        Assert.True(Parpadea(p, d.Exp227, Colors.Purple));

        // A new service shows after REFRESCAR.
        string nuevo = BaseDatos.Unico("EXPN");
        d.Nuevo(nuevo, 0, 1);
        p.Run("click refrescarbtn");
        p.Esperar(() => ((IVisualTreeElement)pagina).GetVisualTreeDescendants().OfType<Label>().Any(l => l.Text == nuevo));
        Assert.Equal(nuevo, Celda(p, nuevo).Text);

        // A rebuild that the database holds up past the next ticks of the clock: that rebuild alone, none beside it.
        var indicador = typeof(MonitorDorbeno).GetField("Indicador", BindingFlags.NonPublic | BindingFlags.Instance);
        int listas = 0;
        pagina.FindByName<CollectionView>("servicios1").PropertyChanged += (_, e) => listas += e.PropertyName == "ItemsSource" ? 1 : 0;
        p.Esperar(() => (int)indicador.GetValue(pagina) is 14 or 15);
        using (var bloqueo = new MySqlConnection($"server={Environment.GetEnvironmentVariable("DRAVETRA_DB_SERVER")};port={Environment.GetEnvironmentVariable("DRAVETRA_DB_PORT")};user=app_admin;password=<PASSWORD>;database=app_main"))
        {
            bloqueo.Open();
            new MySqlCommand("LOCK TABLES pows WRITE", bloqueo).ExecuteNonQuery();
            p.Esperar(() => !pagina.IsEnabled, 5);
            p.Run("wait 2500");
        }
        p.Esperar(() => pagina.IsEnabled && listas > 0, 10);
        p.Run("wait 2000");
        Assert.Equal(1, listas);

        // A row under the mouse, tapped, then left stays selected; another row selected gives it its colour back.
        Asentado(p);
        p.Host.Patience = TimeSpan.FromMilliseconds(300);
        Label[] Fila(string exp) => ((Grid)Celda(p, exp).Parent).Children.Cast<Label>().ToArray();
        p.Run($"pointer \"{d.Exp}\" entered", $"tap \"{d.Exp}\"", $"pointer \"{d.Exp}\" exited");
        Assert.All(Fila(d.Exp), l => Assert.Equal(Colors.Blue, l.BackgroundColor));
        p.Run($"pointer \"{d.Exp227}\" entered", $"tap \"{d.Exp227}\"", $"pointer \"{d.Exp227}\" exited");
        Assert.All(Fila(d.Exp227), l => Assert.Equal(Colors.Blue, l.BackgroundColor));
        Assert.All(Fila(d.Exp), l => Assert.Contains(l.BackgroundColor, new[] { Colors.White, Colors.Violet }));

        // Closed, its rows blink no more.
        Asentado(p);
        var celda = Celda(p, d.Exp);
        p.Run("close", "wait 1000");
        var color = celda.BackgroundColor;
        Assert.All(Enumerable.Range(0, 4), _ => Assert.Equal(color, p.Run("wait 800") != null ? celda.BackgroundColor : null));
    }

    [Fact]
    public void DobleToqueEnEncabezadosYOperadoresYFila()
    {
        var d = new Datos();
        using var p = AbrirMonitor(d, porMenu: true);
        var pagina = (MonitorDorbeno)p.Pagina;
        var encabezado = (Grid)Celda(p, "Cliente").Parent;
        int col = encabezado.Children.IndexOf(Celda(p, "Cliente"));

        Assert.Contains("ALERT MONITOR DORBENO: ¿OCULTAR LA COLUMNA Cliente?", DobleToqueEnTitulo(p, "Cliente"));
        p.Run("answer SI");
        p.Esperar(() => ((Grid)Celda(p, d.Exp).Parent).ColumnDefinitions[col].Width.Value == 0);
        Assert.Equal(0, ((Grid)Celda(p, d.Exp).Parent).ColumnDefinitions[col].Width.Value);

        Assert.Contains("ALERT MONITOR DORBENO: ¿OCULTAR LA COLUMNA Destino?", DobleToqueEnTitulo(p, "Destino"));
        Assert.Contains("PROMPT MONITOR DORBENO: TAMAÑO DE LA COLUMNA Destino", p.Run("answer NO"));
        p.Run("answer 150");
        p.Esperar(() => ((Grid)Celda(p, d.Exp).Parent).ColumnDefinitions[col - 1].Width.Value == 150);
        Assert.Equal(150, ((Grid)Celda(p, d.Exp).Parent).ColumnDefinitions[col - 1].Width.Value);

        DobleToque(Celda(p, d.Operador));
        Assert.Contains("¿OCULTAR LOS OPERADORES?", p.Run("wait 1000"));
        p.Run("answer SI");
        Assert.False(pagina.FindByName<CollectionView>("operadores1").IsVisible);

        // A row opens its service in the capture window.
        DobleToque(Celda(p, d.Exp));
        p.Esperar(() => p.Pagina is ServociosDorbeno);
        var captura = Assert.IsType<ServociosDorbeno>(p.Pagina);
        Assert.Equal(d.Exp, captura.FindByName<Entry>("sExpediente").Text);
        Assert.Equal(d.ClienteId.ToString(), captura.client_id);
    }

    [Fact]
    public void AsignarOperadorYGrua()
    {
        var d = new Datos();
        using var p = AbrirMonitor(d, porMenu: true);
        Assert.Contains("SERVICIO NO SELECCIONADO", Menu(p, null, "asignarop"));
        p.Run("answer OK");

        Menu(p, d.Exp, "asignarop");
        var modal = Assert.IsType<AsignarOpServicio>(p.Pagina);
        Assert.Equal("ASIGNAR OPERADOR: " + d.Exp, modal.FindByName<Label>("infoasign").Text);
        p.Run($"pick operador {d.Operador}");
        Assert.Equal(d.Grua, ((Gruas)modal.FindByName<Picker>("grua").SelectedItem).veh_economy);

        string salida = p.Run("click asignar");
        Assert.Contains($"ALERT NORVATIA: {d.Operador} HA SIDO ASIGNADO AL EXPEDIENTE: {d.Exp}", salida);
        p.Run("answer ok");
        var fila = BaseDatos.Consulta("SELECT entry_operador_id, entry_veh_id FROM entries WHERE entry_id = @p0", d.Id).Rows[0];
        Assert.Equal((d.OperadorId, d.GruaId), (Convert.ToInt32(fila[0]), Convert.ToInt32(fila[1])));
        Assert.Contains($"OPERADOR: {d.Operador} GRUA: {d.Grua}", Clipboard.GetTextAsync().Result);
        p.Run("click volver");
        Assert.IsType<MonitorDorbeno>(p.Pagina);
    }

    [Fact]
    public void MensajeDeWhatsappYSeguimiento()
    {
        var d = new Datos();
        using var p = AbrirMonitor(d, porMenu: true);
        string salida = Menu(p, d.Exp, "mensajeop");
        Assert.Contains($"MENSAJE DE WHATSAPP DEL EXPEDIENTE: {d.Exp} PARA EL OPERADOR: S / O SE AGREG AL PORTAPAPELES", salida);
        Assert.StartsWith($"EXPEDIENTE: {d.Exp} ({d.Cliente})", Clipboard.GetTextAsync().Result);
        p.Run("answer ok");

        Menu(p, d.Exp, "seguimiento");
        var hoja = Assert.IsType<SeguimientoService>(p.Pagina);
        Assert.Equal("SEGUIMIENTO EXPEDIENTE: " + d.Exp, hoja.Window.Title);
        string html = ((HtmlWebViewSource)hoja.FindByName<WebView>("seguimientoedit").Source).Html;
        Assert.Contains($"<b>Expediente:</b> {d.Exp}</div><div><b>Operador:</b> ", html);
        Assert.Contains("<b>Contacto:</b> ANA 5512345678", html);
    }

    [Fact]
    public void ReporteDiarioPorOperadorYCliente()
    {
        var d = new Datos();
        BaseDatos.Consulta("UPDATE entries SET entry_operador_id = @p0 WHERE entry_id IN (@p1, @p2)", d.OperadorId, d.Id, d.Id227);
        using var p = AbrirMonitor(d);
        p.Run("window 0", "show");
        var inicio = Assert.IsType<Ds_Inicio>(p.Pagina);
        var reporte = ((IVisualTreeElement)inicio).GetVisualTreeDescendants().OfType<ServicesReportDorbeno>().Single();

        var operador = (Grid)Celda(p, d.Operador).Parent;
        Assert.Equal("2", ((Label)operador.Children[2]).Text);
        var cliente = (Grid)Celda(p, d.Cliente).Parent;
        Assert.Equal("2", ((Label)cliente.Children[2]).Text);
        Assert.Equal(Color.FromArgb("#ffAABBCC"), ((Label)cliente.Children[0]).BackgroundColor);

        // The automatic mode off and on again within a second: one loop, a second a step.
        var segundos = typeof(ServicesReportDorbeno).GetField("qSecond", BindingFlags.NonPublic | BindingFlags.Instance);
        p.Host.Patience = TimeSpan.FromMilliseconds(100);
        p.Run("toggle automatico off", "toggle automatico on");
        int antes = (int)segundos.GetValue(reporte);
        p.Run("wait 3000");
        Assert.InRange(((int)segundos.GetValue(reporte) - antes + 16) % 16, 2, 4);
        p.Host.Patience = TimeSpan.FromSeconds(3);

        // Another view in its place, then the window resized: no error.
        Assert.DoesNotContain("UNHANDLED", p.Run("click VerMenus", "tap \"SERVICIOS\"", "tap \"BUSQUEDA DE EXPEDIENTES\"", "wait 500"));
        var fuera = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext((SynchronizationContext)inicio.Dispatcher);
        ((IWindow)inicio.Window).FrameChanged(new Rect(0, 0, 1000, 700));
        SynchronizationContext.SetSynchronizationContext(fuera);
        Assert.DoesNotContain("UNHANDLED", p.Run("wait 1500"));
        p.Run("click VerMenus", "tap \"RESUMEN DE SERVICIOS DIARIOS\"", "wait 1000", "show");

        // Another day, only that client: nothing of today.
        p.Run("toggle automatico off", $"pick iCnt {d.Cliente}", $"set dtStart {DateTime.Today.AddDays(-3):yyyy-MM-dd}", $"set dtEnd {DateTime.Today.AddDays(-2):yyyy-MM-dd}",
            "click buscar", "wait 500", "show");
        Assert.DoesNotContain(((IVisualTreeElement)inicio).GetVisualTreeDescendants().OfType<Label>(), l => l.Text == d.Cliente && l.Parent is Grid);
    }
}
