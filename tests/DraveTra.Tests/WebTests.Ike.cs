// IKE Asistencia (client 9): the stand-in portal stubs/Portales/ike lists servicios.json; words whose letter came
// through broken (U+FFFD) are mended by the LanguageTool stand-in.
using DraveTra.Servicios;
using Xunit;

namespace DraveTra.Tests;

public partial class WebTests
{
    /// <summary>
    /// The address the portal button must open. AbrirPortal checks that its output contains
    /// "WEBVIEW navigated " followed by exactly this text.
    /// </summary>
    const string Ike = "https://yaab.ikeasistencia.com";
    /// <summary>
    /// AbrirPortal sends this script to the portal window as a "web" command and then waits 1000
    /// ms. It fills the username field and clicks entrar. No password field is set.
    /// </summary>
    const string IkeEntrar = "document.getElementById('username').value = 'operador'; document.getElementById('entrar').click()";

    // The catalogue rows the IKE records name.
    static void CatalogosIke()
    {
        // Each pair names a table and a value. The switch maps the table to its description
        // column; anything else, here only arrival_times, falls to ta_dx. Catalogo inserts a row
        // only when none matches, so repeated runs add no duplicates.
        foreach (var (tabla, valor) in new[] { ("brands", "NISSAN"), ("colors", "BLANCO"), ("colors", "GRIS"), ("cities", "ZAPOPAN"),
            ("cities", "GUADALAJARA"), ("arrival_times", "60 MIN"), ("arrival_times", "CITA") })
            Catalogo(tabla, tabla switch { "brands" => "brand_dx", "colors" => "color_dx", "cities" => "city_dx", _ => "ta_dx" }, valor);
        // There are two columns here. Catalogo splits "cnt_id, sub_dx" on ", " and binds 9 to @p0
        // and the description to @p1, so the NOT EXISTS check needs both to match. This is the
        // subaccount that the sSubClient picker is expected to select.
        Catalogo("subaccounts", "cnt_id, sub_dx", 9, "PRIEMROS SEGUROS");
        // The car takes the brand_id of a NISSAN row. LIMIT 1 keeps it to one insert even if
        // several NISSAN brands exist, and NOT EXISTS checks car_dx alone.
        BaseDatos.Consulta("INSERT INTO cars (brand_id, car_dx) SELECT brand_id, 'VERSA' FROM brands WHERE brand_dx = 'NISSAN' " +
            "AND NOT EXISTS (SELECT 1 FROM cars WHERE car_dx = 'VERSA') LIMIT 1");
    }

    [Fact]
    public void IkeCapturaManualLlenaLaFormaDelExpediente()
    {
        CatalogosIke();
        // Without portalIA the user keeps its own usr_id, so only the manual routine is exercised.
        var (usuario, cliente) = ClientePortal(9);
        // The LanguageTool process gets a free port and DRAVETRA_LANGUAGETOOL its URL with no
        // suffix. Using declarations dispose in reverse order, so the program quits before this
        // process is killed and the variable cleared.
        using var lt = new Suplente("LanguageTool", "DRAVETRA_LANGUAGETOOL", "");
        using var p = new Programa();
        // IK5001 is not deleted first, so the count is taken before capture and compared at the
        // end. An equal count shows the manual fill saved nothing.
        var antes = BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'IK5001'");
        // The returned page is the capture form, read before the portal window opened. The host is
        // left on window 1 with a patience of 1 s.
        var captura = AbrirPortal(p, usuario, cliente, Ike, IkeEntrar);
        // Typing the expediente and then switching portalvals on starts the manual fill for that
        // record.
        p.Run("set sExpediente IK5001", "toggle portalvals on");
        // The destination number is waited on, at most the default 45 s. It ends up "0" even when
        // the address has no number, so it never stays empty once filled.
        p.Esperar(() => !string.IsNullOrEmpty(captura.FindByName<Entry>("Pentry_d_num").Text));
        Assert.Equal("ROSA MARTINEZ DIAZ", captura.FindByName<Entry>("Pentry_titular").Text);
        Assert.Equal("VERSA", captura.FindByName<Entry>("Pentry_vehiculo").Text);
        // SelectedItem is cast to SubCuentas. The match comes from the subaccount row inserted by
        // CatalogosIke.
        Assert.Equal("PRIEMROS SEGUROS", ((SubCuentas)captura.FindByName<Picker>("sSubClient").SelectedItem).Descripcion);
        Assert.Equal("ZAPOPAN", ((Cities)captura.FindByName<Picker>("Pentry_municipio_dx").SelectedItem).city_dx);
        Assert.Equal("CITA", ((TAs)captura.FindByName<Picker>("Pentry_tiempo_arribo_id").SelectedItem).ta_dx);
        // "AV. PE\uFFFDA BLANCA 120, COL. LAS AGUILAS DEL. O MUN. ZAPOPAN, ...": the word mended, number split off, DOLLY.
        Assert.Equal("AV. PEÑA BLANCA ", captura.FindByName<Entry>("Pentry_calle_dx").Text);
        // The digits split off the street text land here, and the street keeps its trailing space.
        Assert.Equal("120", captura.FindByName<Entry>("Pentry_num").Text);
        Assert.Equal("**DOLLY**  LAS AGUILAS ", captura.FindByName<Entry>("Pentry_colonia_dx").Text);
        // "JALISCO, CALZ. INDEPENDENCIA SUR S/N, COL. LA CA\uFFFDADA DEL. O MUN. ...": street in part 1, no number.
        Assert.Equal(" CALZ. INDEPENDENCIA SUR S/N", captura.FindByName<Entry>("Pentry_d_calle_dx").Text);
        // The destination address has no number, so the field gets "0" rather than staying empty.
        Assert.Equal("0", captura.FindByName<Entry>("Pentry_d_num").Text);
        Assert.Equal(" LA CAÑADA ", captura.FindByName<Entry>("Pentry_d_colonia_dx").Text);
        // The destination field holds coordinates as "lat, lng", with a space after the comma.
        Assert.Equal("20.6597, -103.3496", captura.FindByName<Entry>("Pentry_destino").Text);
        Assert.Equal(antes, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'IK5001'"));
    }

    [Fact]
    public void IkeCapturaAutomaticaGuardaUnaVezYNoLosNull()
    {
        CatalogosIke();
        // Removing all three records makes the counts below start from a known state; IK5001 is
        // added back as already saved.
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente IN ('IK5001', 'IK5002', 'IK5003')");
        // portalIA moves this user to usr_id 210, so the PORTAL IA switch can be toggled.
        var (usuario, cliente) = ClientePortal(9, portalIA: true);
        // A record already saved for IK5001 must not be duplicated by the automatic passes; it is
        // checked at the end.
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (9, 'IK5001')");
        using var p = new Programa();
        AbrirPortal(p, usuario, cliente, Ike, IkeEntrar);
        p.Run("toggle portalIA on");
        // COUNT(*) comes back as a long, hence the match on 1L; the wait allows up to 60 s.
        p.Esperar(() => BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'IK5002'") is 1L, 60);
        p.Run("wait 13000");                                        // a second pass finds it saved
        var guardado = BaseDatos.Consulta("SELECT entry_titular, entry_calle_dx, entry_num, entry_d_colonia_dx FROM entries WHERE entry_expediente = 'IK5002'");
        Assert.Equal(1, guardado.Rows.Count);
        Assert.Equal("LUIS ORTEGA RAMOS", guardado.Rows[0]["entry_titular"]);
        // Stored text keeps the spaces the address split leaves around the street.
        Assert.Equal(" AV. VALLARTA ", guardado.Rows[0]["entry_calle_dx"]);
        Assert.Equal("5000", guardado.Rows[0]["entry_num"]);
        Assert.Equal(1L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'IK5001'"));
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'IK5003'"));   // vehicle NULL
    }
}
