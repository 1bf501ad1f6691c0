/*
 * Holds one paid invoice as a row of the payment-receipt grid. Its identifiers, currency,
 * instalment data, balances and retained and transferred tax amounts, rates and codes are all kept
 * as strings. Each row also carries background and text colours, white and black by default.
 */
namespace DraveTra.Administracion;

public class ConceptosComplemento
{
    public string UUID { get; set; }
    public string Serie { get; set; }
    public string Folio { get; set; }
    public string MonedaDR { get; set; }
    public string EquivalenciaDR { get; set; }
    public string NumParcialidad { get; set; }
    public string ImpSaldoAnt { get; set; }
    public string ImpPagado { get; set; }
    public string ImpSaldoInsoluto { get; set; }
    public string ObjetoImpDR { get; set; }
    public string ImporteDRRet { get; set; }
    public string TasaOCuotaDRRet { get; set; }
    public string ImpuestoDRRet { get; set; }
    public string ImporteDRIva { get; set; }
    public string TasaOCuotaDRIva { get; set; }
    public string ImpuestoDRIva { get; set; }
    public Color BgColor { get; set; } = Colors.White;
    public Color TxColor { get; set; } = Colors.Black;
}
