// Morfeo Asistencias portal (client 25): its stand-in page lists stubs/Portales/morfeo/servicios.json.
using DraveTra.Servicios;
using Xunit;

namespace DraveTra.Tests;

public partial class WebTests
{
    // Catalogue rows the record's texts are matched against.
    static void CatalogosMorfeo()
    {
        foreach (var (tabla, campo, valor) in new[] { ("brands", "brand_dx", "NISSAN"), ("brands", "brand_dx", "CHEVROLET"), ("colors", "color_dx", "GRIS"),
            ("cities", "city_dx", "GUADALAJARA"), ("cities", "city_dx", "ZAPOPAN"), ("arrival_times", "ta_dx", "90 MIN") })
            Catalogo(tabla, campo, valor);
    }

    /// <summary>
    /// Morfeo's login script targets login-username, unlike IKE's username field, and the address
    /// ends with a slash.
    /// </summary>
    static Page AbrirMorfeo(Programa p, string usuario, string cliente) =>
        AbrirPortal(p, usuario, cliente, "https://app.morfeoasistencias.com/",
            "document.getElementById('login-username').value = 'operador'; document.getElementById('entrar').click()");

    [Fact]
    public void MorfeoCapturaManualLlenaLaFormaDelExpediente()
    {
        CatalogosMorfeo();
        var (usuario, cliente) = ClientePortal(25);
        using var p = new Programa();
        var captura = AbrirMorfeo(p, usuario, cliente);
        // This local function shortens the Entry lookups on the capture page captured above.
        Entry Campo(string nombre) => captura.FindByName<Entry>(nombre);
        p.Run("set sExpediente MF25004", "toggle portalvals on");
        // The destination is waited on because the other asserted fields are read right after it
        // without further waiting.
        p.Esperar(() => !string.IsNullOrEmpty(Campo("Pentry_destino").Text));
        Assert.Equal("20.6736, -103.3667", Campo("Pentry_ubicacion").Text);     // from the token in 15..35
        Assert.Equal("20.6401,-103.4102", Campo("Pentry_destino").Text);        // "lat,lng,..." gives its first two parts
        // Only the start is compared; the observaciones editor begins with the origin address
        // text.
        Assert.StartsWith("ORIGEN AV CHAPULTEPEC 15, AMERICANA, GUADALAJARA", captura.FindByName<Editor>("Pentry_observaciones").Text);
        Assert.Equal("CHEVROLET", ((Brands)captura.FindByName<Picker>("Pentry_brand_id").SelectedItem).brand_dx);  // make cells empty: vehicle text
        Assert.Equal("GUADALAJARA", ((Cities)captura.FindByName<Picker>("Pentry_municipio_dx").SelectedItem).city_dx);
        // The origin and destination municipality pickers are matched separately, to GUADALAJARA
        // and ZAPOPAN from CatalogosMorfeo.
        Assert.Equal("ZAPOPAN", ((Cities)captura.FindByName<Picker>("Pentry_d_municipio_dx").SelectedItem).city_dx);
        // A single tuple compares colonia, street and number. Colonia keeps a leading space and
        // street a trailing one.
        Assert.Equal((" AMERICANA", "AV CHAPULTEPEC ", "15"), (Campo("Pentry_colonia_dx").Text, Campo("Pentry_calle_dx").Text, Campo("Pentry_num").Text));
        Assert.Equal("LAURA MENDEZ", Campo("Pentry_titular").Text);
        // A count of zero shows the manual fill left MF25004 unsaved; no row is deleted
        // beforehand.
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'MF25004'"));
    }

    [Fact]
    public void MorfeoCapturaAutomaticaGuardaUnaVezLosAceptados()
    {
        CatalogosMorfeo();
        // The LIKE pattern's underscore matches one character, clearing MF25001 through MF25009
        // before MF25003 is added back as already saved.
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente LIKE 'MF2500_'");
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (25, 'MF25003')");
        var (usuario, cliente) = ClientePortal(25, portalIA: true);
        using var p = new Programa();
        var captura = AbrirMorfeo(p, usuario, cliente);
        // The automatic routine writes the expediente it works on into this field and clears it.
        // The waits below follow its progress through these changes.
        var exp = captura.FindByName<Entry>("sExpediente");
        // Every count in this test is read through this helper, which casts the COUNT(*) result to
        // long.
        long Guardados(string e) => (long)BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = @p0", e);
        p.Run("toggle portalIA on");
        p.Esperar(() => exp.Text == "MF25002");          // the first pass is at the second "Aceptado" row
        // By the time the field shows MF25002, MF25001 has been stored; its ubicacion has a space
        // after the comma and its destino has none.
        var guardado = BaseDatos.Consulta("SELECT entry_titular, entry_ubicacion, entry_destino FROM entries WHERE entry_expediente = 'MF25001'");
        Assert.Equal(1, guardado.Rows.Count);
        Assert.Equal(("JUAN PEREZ LOPEZ", "20.6767, -103.3475", "20.7208,-103.3915"),
            ((string)guardado.Rows[0][0], (string)guardado.Rows[0][1], (string)guardado.Rows[0][2]));
        // The field is cleared once the pass over MF25002 ends.
        p.Esperar(() => exp.Text == "");
        Assert.Equal(0L, Guardados("MF25002"));          // a "NULL" street is not saved
        p.Esperar(() => exp.Text == "MF25002");          // the next pass found MF25001 saved and went on
        // MF25003 stays at one row, and MF25004 and MF25005 are never saved.
        Assert.Equal((1L, 1L, 0L, 0L), (Guardados("MF25001"), Guardados("MF25003"), Guardados("MF25004"), Guardados("MF25005")));
        // Window 2 is the portal; the text of its active tab is read back.
        Assert.Contains("\"EN CURSO\"", p.Run("window 2", "web document.querySelector('a.active').innerText"));   // reloaded, tab clicked
    }
}
