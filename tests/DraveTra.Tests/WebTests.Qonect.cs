// Qonect portal (clients 7 and 29): stand-in pages stubs/Portales/qonect (services of servicios.json).
using DraveTra.Servicios;
using Xunit;

namespace DraveTra.Tests;

public partial class WebTests
{
    /// <summary>
    /// The login fills the usuario field; the address carries a hash route to the login view.
    /// </summary>
    static Page AbrirQonect(Programa p, string usuario, string cliente) =>
        AbrirPortal(p, usuario, cliente, "https://management.qonect.com.mx/#/views/login",
            "document.getElementById('usuario').value = 'dorbeno'; document.getElementById('entrar').click()");

    [Fact]
    public void QonectCapturaManualLlenaLaFormaDelRegistro()
    {
        // ROJO is inserted when missing so the color picker has an item to select.
        Catalogo("colors", "color_dx", "ROJO");
        // BB7201 is deleted so the final count can be checked as zero.
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente = 'BB7201'");
        var (usuario, cliente) = ClientePortal(7);
        using var p = new Programa();
        var captura = AbrirQonect(p, usuario, cliente);
        p.Run("set sExpediente BB7201", "toggle portalvals on");
        // Contacto is the field waited on; every other assert reads the form afterwards.
        p.Esperar(() => !string.IsNullOrEmpty(captura.FindByName<Entry>("Pentry_contacto").Text));
        Assert.Equal("ING. PABLO REYES", captura.FindByName<Entry>("Pentry_autoriza").Text);
        Assert.Equal("COROLLA", captura.FindByName<Entry>("Pentry_vehiculo").Text);
        // SelectedItem is cast to Colores; the match uses the catalogue row inserted above.
        Assert.Equal("ROJO", ((Colores)captura.FindByName<Picker>("Pentry_color").SelectedItem).color_dx);
        Assert.Equal("5YFBURHE0NP000222", captura.FindByName<Entry>("Pentry_vin").Text);
        Assert.Equal("PROVIDENCIA", captura.FindByName<Entry>("Pentry_colonia_dx").Text);
        Assert.Equal("2800", captura.FindByName<Entry>("Pentry_num").Text);
        Assert.Equal("AV AVILA CAMACHO", captura.FindByName<Entry>("Pentry_d_calle_dx").Text);
        Assert.Equal("AGENCIA TOYOTA", captura.FindByName<Entry>("Pentry_destino").Text);
        Assert.Equal("3399887766", captura.FindByName<Entry>("Pentry_contacto").Text);
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'BB7201'"));
    }

    // Client 29 saves the quoted BANORTE rows once, at the quoted cost, and drops the quote; an unquoted
    // row and a quoted one already captured are left alone, on the first pass and the next.
    [Fact]
    public void QonectBanorteGuardaUnaVezSoloLosCotizados()
    {
        // Both tables are cleared for the three expedientes so quotes and saved records start
        // known.
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente IN ('BN5101', 'BN5102', 'BN5104')");
        BaseDatos.Consulta("DELETE FROM exp_cotizado WHERE exp IN ('BN5101', 'BN5102', 'BN5104')");
        // BN5101 and BN5104 are quoted at 1850 and 700; BN5104 is also saved below, and BN5102
        // gets no quote.
        BaseDatos.Consulta("INSERT INTO exp_cotizado (exp, costo) VALUES ('BN5101', '1850'), ('BN5104', '700')");
        var (usuario, cliente) = ClientePortal(29, portalIA: true);
        BaseDatos.Consulta("INSERT INTO entries (entry_cnt_id, entry_expediente) VALUES (29, 'BN5104')");
        using var p = new Programa();
        AbrirQonect(p, usuario, cliente);
        p.Run("toggle portalIA on");
        // The first save of BN5101 is waited on for up to 60 s.
        p.Esperar(() => BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'BN5101'") is 1L, 60);
        p.Run("wait 13000");                                        // a second pass finds it saved
        var guardado = BaseDatos.Consulta("SELECT entry_cnt_id, entry_costo, entry_titular, entry_colonia_dx FROM entries WHERE entry_expediente = 'BN5101'");
        Assert.Equal(1, guardado.Rows.Count);
        // The saved row is stored under client 29.
        Assert.Equal(29, guardado.Rows[0]["entry_cnt_id"]);
        // The text cost '1850' in exp_cotizado comes back as the decimal 1850 in entry_costo.
        Assert.Equal(1850m, guardado.Rows[0]["entry_costo"]);
        Assert.Equal("CIUDAD GRANJA", guardado.Rows[0]["entry_colonia_dx"]);
        // Saving consumes the quote: its exp_cotizado row is gone.
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM exp_cotizado WHERE exp = 'BN5101'"));
        // BN5102 has no quote, so it is never saved.
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'BN5102'"));
        // BN5104 was quoted but already stored, so it keeps one row.
        Assert.Equal(1L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'BN5104'"));
    }

    // Client 7: a quoted BBVA row whose record reads NULL is not saved; the other is saved without cost and
    // its #campoC1372 becomes an economico of the quoted amount.
    [Fact]
    public void QonectBbvaGuardaElCargoExtraYNoLosNull()
    {
        BaseDatos.Consulta("DELETE FROM entries WHERE entry_expediente IN ('BB7201', 'BB7202')");
        // REPLACE sets both quotes afresh even if rows remain from an earlier run.
        BaseDatos.Consulta("REPLACE INTO exp_cotizado (exp, costo) VALUES ('BB7201', '1200'), ('BB7202', '900')");
        var (usuario, cliente) = ClientePortal(7, portalIA: true);
        using var p = new Programa();
        AbrirQonect(p, usuario, cliente);
        p.Run("toggle portalIA on");
        // Success here needs both the entries row and its entry_xtended row, so the join is waited
        // on, for up to 70 s.
        p.Esperar(() => BaseDatos.Valor("SELECT COUNT(*) FROM entries e JOIN entry_xtended x ON x.entry_id = e.entry_id WHERE e.entry_expediente = 'BB7201'") is 1L, 70);
        // The wait lets another pass run, so the absence of BB7202 and the single BB7201 row hold
        // after it.
        p.Run("wait 13000");
        Assert.Equal(0L, BaseDatos.Valor("SELECT COUNT(*) FROM entries WHERE entry_expediente = 'BB7202'"));
        var guardado = BaseDatos.Consulta("SELECT e.entry_costo, x.x_folio, x.amount, x.obs FROM entries e JOIN entry_xtended x ON x.entry_id = e.entry_id WHERE e.entry_expediente = 'BB7201'");
        Assert.Equal(1, guardado.Rows.Count);
        // The entry itself is stored with zero cost; the quoted amount goes to the extended row
        // instead.
        Assert.Equal(0m, guardado.Rows[0]["entry_costo"]);
        Assert.Equal("ECO7201", guardado.Rows[0]["x_folio"]);
        // The extended row's amount is the quoted 1200 from exp_cotizado, with folio ECO7201 and
        // obs GRUA.
        Assert.Equal(1200m, guardado.Rows[0]["amount"]);
        Assert.Equal("GRUA", guardado.Rows[0]["obs"]);
    }
}
