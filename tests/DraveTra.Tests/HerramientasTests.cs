// Tools (menu HERRAMIENTAS): IVA/retention calculator, knowledge base, Windows calculator,
// run from the program's start through the host against MariaDB (getSettings: 0.16 and 0.04).
using System.IO.Compression;
using DraveTra.Herramientas;
using DraveTra.Neuronas;
using DraveTra.Usuarios;
using Xunit;

namespace DraveTra.Tests;

public class HerramientasTests
{
    static Programa Entrar(string entrada)
    {
        string usuario = BaseDatos.NuevoUsuario("Herr.123");
        var p = new Programa();
        p.Ingresar(usuario, "Herr.123");
        p.Run("click VerMenus", "tap HERRAMIENTAS", $"tap \"{entrada}\"");
        return p;
    }

    static string Texto(Programa p, string nombre) => p.Pagina.FindByName<Entry>(nombre).Text;

    [Fact]
    public void CalculadoraDaIvaRetencionYTotalConCargoYDescuento()
    {
        using var p = Entrar("CALCULADORA IVA / RETENCION");
        Assert.IsType<calculadoraIvaRet>(p.Pagina);
        Assert.Equal("CALCULADORA", p.Pagina.Window.Title);

        p.Run("set subtotal 1000");
        Assert.Equal(["$160.00", "$40.00", "$1,120.00"], new[] { Texto(p, "iva"), Texto(p, "retencion"), Texto(p, "total") });
        p.Run("set porcentaje 10", "toggle cargo on");
        Assert.Equal(["$1,100.00", "$1,232.00"], new[] { Texto(p, "subtotal1"), Texto(p, "total1") });
        p.Run("toggle descuento on");
        Assert.False(p.Pagina.FindByName<Switch>("cargo").IsToggled);
        Assert.Equal(["$900.00", "$1,008.00"], new[] { Texto(p, "subtotal1"), Texto(p, "total1") });
        // A percentage being typed ("-" before "-5") counts as 0.
        Assert.DoesNotContain("ERROR", p.Run("set porcentaje -"));
        Assert.Equal(["$1,000.00", "$1,120.00"], new[] { Texto(p, "subtotal1"), Texto(p, "total1") });
    }

    [Fact]
    public void CalculadoraDesdeTotalIvaSinRetencionYTextoNoNumerico()
    {
        using var p = Entrar("CALCULADORA IVA / RETENCION");

        // From the total the subtotal is total / (1 + 0.16 - 0.04 with retention), from the IVA it is IVA / 0.16.
        p.Run("set total 1120");
        Assert.Equal(["$1,000.00", "$160.00", "$40.00"], new[] { Texto(p, "subtotal"), Texto(p, "iva"), Texto(p, "retencion") });
        p.Run("set iva 100");
        Assert.Equal(["$625.00", "$25.00", "$700.00"], new[] { Texto(p, "subtotal"), Texto(p, "retencion"), Texto(p, "total") });

        // Retention off: "0" and read-only, the subtotal stays and the total carries no retention; so does the next subtotal's.
        p.Run("toggle cRet off");
        Assert.Equal("0", Texto(p, "retencion"));
        Assert.True(p.Pagina.FindByName<Entry>("retencion").IsReadOnly);
        Assert.Equal(["$625.00", "$725.00"], new[] { Texto(p, "subtotal"), Texto(p, "total") });
        p.Run("set subtotal 1000");
        Assert.Equal(["$160.00", "0", "$1,160.00"], new[] { Texto(p, "iva"), Texto(p, "retencion"), Texto(p, "total") });
        p.Run("set total 1160");
        Assert.Equal("$1,000.00", Texto(p, "subtotal"));

        // A non-number counts as 0.
        string salida = p.Run("set subtotal abc");
        Assert.DoesNotContain("ERROR", salida);
        Assert.Equal(["$0.00", "0", "$0.00"], new[] { Texto(p, "iva"), Texto(p, "retencion"), Texto(p, "total") });
    }

    [Fact]
    public void BaseDeConocimientoGuardaAyudaYBorraEnElZip()
    {
        using var p = Entrar("CREAR CLAVE");
        string clave = BaseDatos.Unico("calle.") + " norte", ayuda = BaseDatos.Unico("ayuda ");

        p.Run("click guardar");
        Assert.Contains("EL TEXTO VIEJO Y EL NUEVO DEBEN TENER CONTENIDO", p.Run("show"));
        Assert.Contains("EL TEXTO NUEVO DEBE TENER CONTENIDO", p.Run($"set oldValue {clave}", "click guardar"));
        Assert.Contains("EL TEXTO VIEJO DEBE TENER CONTENIDO", p.Run("set oldValue ", "set newValue CALLE NORTE", "click guardar"));

        p.Run($"set oldValue {clave}", "click guardar", $"set ayudaClave {ayuda}", "click guardar");
        Assert.Equal("", ((Editor)p.Host.Names(p.Pagina)["oldValue"]).Text);
        Assert.Equal("", ((Editor)p.Host.Names(p.Pagina)["ayudaClave"]).Text);

        // The path is written for Windows: here it is one file of that name in the working folder.
        string zip = Path.GetFullPath(@"c:\base conocimiento\neuronas.zip");
        string nombre = clave.Replace(" ", "_").Replace(".", "_");
        using (var z = ZipFile.OpenRead(zip))
        {
            var regla = z.Entries.Single(e => e.Name.StartsWith(nombre));
            using (var r = new StreamReader(regla.Open())) Assert.Equal($"[\"{clave}\",\"CALLE NORTE\",\"remplaza_texto\"]", r.ReadToEnd());
            using (var r = new StreamReader(z.GetEntry("ayuda").Open())) Assert.EndsWith($"\"{ayuda}\"]", r.ReadToEnd());
        }

        p.Run($"set oldValue {clave}", "click borrar");
        using (var z = ZipFile.OpenRead(zip)) Assert.DoesNotContain(z.Entries, e => e.Name.StartsWith(nombre));
    }

    [Fact]
    public void BaseDeConocimientoSeparaClavesQueEmpiezanIgual()
    {
        using var p = Entrar("CREAR CLAVE");
        // A key and a longer one that begins with it, both beginning like the help list, which is not there yet.
        string clave = BaseDatos.Unico("ayuda."), nombre = clave.Replace(".", "_"), ayuda = BaseDatos.Unico("ayuda ");
        string zip = Path.GetFullPath(@"c:\base conocimiento\neuronas.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Update)) z.GetEntry("ayuda")?.Delete();
        string[] Reglas() { using var z = ZipFile.OpenRead(zip); return z.Entries.Select(e => e.Name.Length > 18 ? e.Name[..^18] : e.Name).Where(n => n == nombre || n == nombre + "_norte").Order().ToArray(); }

        p.Run($"set oldValue {clave} norte", "set newValue NORTE", "click guardar", $"set oldValue {clave}", "set newValue CORTA", "click guardar");
        Assert.Equal([nombre, nombre + "_norte"], Reglas());
        Assert.DoesNotContain("ERROR", p.Run($"set ayudaClave {ayuda}", "click guardar"));
        using (var z = ZipFile.OpenRead(zip)) using (var r = new StreamReader(z.GetEntry("ayuda").Open())) Assert.Equal($"[\"{ayuda}\"]", r.ReadToEnd());
        // The text that is the whole key is replaced too.
        Assert.Equal("NORTE", Procesamiento_neuronas.instance.GetZip($"{clave} norte")[1]);

        p.Run($"set oldValue {clave}", "click borrar");
        Assert.Equal([nombre + "_norte"], Reglas());
    }

    [Fact]
    public void CalculadoraDeWindowsNoAbreNadaAqui()
    {
        using var p = Entrar("CALCULADORA");
        // Process.Start("calc.exe") throws here; the menu's own catch takes it: the menu closes, no window opens.
        Assert.Single(p.Host.App.Windows);
        Assert.IsType<Ds_Inicio>(p.Pagina);
        Assert.False(((CollectionView)p.Host.Names(p.Pagina)["MiCollectionView"]).IsVisible);
    }
}
