// Web pages inside the app (the WebView stand-in drives chromium; outside hosts are stand-in pages
// under stubs/Portales), run from the program's start through the host against MariaDB.
using Xunit;

namespace DraveTra.Tests;

public class WebTests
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
        p.Run("set Pentry_ubicacion AV VALLARTA 1500", "click mapaorigen", "wait 2500");
        Assert.Equal("https://google.com/maps/search/20.6747,-103.3707", captura.FindByName<Entry>("Pentry_origen_url").Text);
        // No destination yet: the map has no centre until it is moved; then the field follows it.
        p.Run("window 1", "click mapadestino", "wait 2000", "web moverMapa(0.01, -0.02)", "wait 4500");
        Assert.Equal("https://google.com/maps/search/20.6867,-103.3675", captura.FindByName<Entry>("Pentry_destino_url").Text);
    }
}
