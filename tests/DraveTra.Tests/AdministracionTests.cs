// Administracion: attendance of drivers and cranes (PermisosFaltas), invoicing (Facturacion) and the
// invoice status list (Adminfacts), run from the program's start through the host against MariaDB.
using System.Data;
using System.Reflection;
using DraveTra.Administracion;
using Xunit;

namespace DraveTra.Tests;

public class AdministracionTests
{
    // A user's tap on a menu label of the main window (its TapGestureRecognizer).
    static string Tocar(Programa p, string texto)
    {
        var etiqueta = ((IVisualTreeElement)p.Host.App.Windows[0].Page).GetVisualTreeDescendants().OfType<Label>()
            .First(l => l.Text == texto && l.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        var toque = etiqueta.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toque, [etiqueta, null]);
        return p.Run("");
    }

    static T Abrir<T>(Programa p, string entrada) where T : Element
    {
        string usuario = BaseDatos.NuevoUsuario("Adm.1");
        p.Ingresar(usuario, "Adm.1");
        p.Run("click VerMenus");
        Tocar(p, "ADMINISTRACION");
        Tocar(p, entrada);
        p.Run("wait 300");
        return ((IVisualTreeElement)p.Host.App.Windows[0].Page).GetVisualTreeDescendants().OfType<T>().Single();
    }

    static T Control<T>(Element vista, string nombre) => (T)((Element)vista).FindByName(nombre);

    static List<DataRow> Filas(Element vista, string lista) => ((IEnumerable<DataRow>)Control<CollectionView>(vista, lista).ItemsSource).ToList();

    static int Fila(Element vista, string lista, int col, string texto) => Filas(vista, lista).FindIndex(r => r[col].ToString() == texto);

    // A company with an active operator, an active non-operator, an inactive operator, and two cranes.
    static (string empresa, string op, string cap, string baja, string grua1, string grua2) Personal()
    {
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
        var paciencia = p.Host.Patience;
        p.Host.Patience = TimeSpan.FromMilliseconds(200);
        p.Run("tap searchresult 1", "tap searchresult 1");
        p.Host.Patience = paciencia;
        var modal = Assert.IsType<Global_modal>(p.Pagina);
        return ((IVisualTreeElement)modal).GetVisualTreeDescendants().OfType<Entry>().ToList();
    }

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
        Assert.DoesNotContain(d.baja, Control<Picker>(pf, "criterio").Items);

        p.Run($"pick empresa {d.empresa}", "toggle solooperadores on");
        Assert.Equal([d.op], Control<Picker>(pf, "criterio").Items);
        p.Run($"pick criterio {d.op}", "click buscar");
        var hallados = Filas(pf, "searchresult");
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
            p.Run($"set {horas[0].Text} 07:30:00", $"set {horas[1].Text} 19:00:00", "click X");
            Assert.IsType<DraveTra.Usuarios.Ds_Inicio>(p.Pagina);
            Assert.Equal([d.op, d.grua1, "07:30:00", "19:00:00"], Filas(pf, "empatendance")[1].ItemArray.Skip(1));
            Assert.Equal(0, Asistencias(d.op));

            p.Run("click guardarbtn");
            p.Run("click guardarbtn");
            Assert.Equal(1, Asistencias(d.op));
        }
        using (var p = new Programa())
        {
            var pf = Abrir<PermisosFaltas>(p, "PERMISOS Y FALTAS");
            int i = Fila(pf, "empatendance", 1, d.op);
            Assert.Equal([d.grua1, "07:30:00", "19:00:00"], Filas(pf, "empatendance")[i].ItemArray.Skip(2));
            p.Run($"tap empatendance {i}", "click eliminarbtn");
            Assert.Equal(0, Asistencias(d.op));
            Assert.Equal(-1, Fila(pf, "empatendance", 1, d.op));
        }
    }

    [Fact]
    public void PermisosFaltasAvisaRepetidosYHoraMala()
    {
        var d = Personal();
        using var p = new Programa();
        var pf = Abrir<PermisosFaltas>(p, "PERMISOS Y FALTAS");
        var horas = Asignar(p, pf, d.grua1, d.op);
        p.Run($"set {horas[0].Text} 25:99");
        Assert.Equal(DateTime.Now.AddHours(10).ToString("HH:mm"), horas[0].Text[..5]);
        p.Run("click X");

        Asignar(p, pf, d.grua2, d.op);
        Assert.Contains("EL OPERADOR QUE INTENTAS AGREGAR, YA SE ENCUENTRA EN LA LISTA", p.Run("click X"));
        p.Run("answer OK");
        Asignar(p, pf, d.grua1, d.cap);
        Assert.Contains("LA GRUA ASIGNADA, YA SE ENCUENTRA EN LA LISTA", p.Run("click X"));
        p.Run("answer OK");
        Assert.Single(Filas(pf, "empatendance"), r => r[1].ToString() == d.op);
        Assert.Single(Filas(pf, "empatendance"), r => r[2].ToString() == d.grua1);
    }
}
