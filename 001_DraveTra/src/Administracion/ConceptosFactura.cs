/*
 * Holds one invoice line of the grid as strings, defaulting to one unit, a fixed unit/product
 * text, identification 1, a tax-object text and Importe 0.00. Properties raise no change
 * notifications, so later code edits show only after rebinding.
 */
namespace DraveTra.Administracion;

public class ConceptosFactura
{
    public string Id { get; set; }
    public string Expediente { get; set; }
    public string Cantidad { get; set; } = "1";
    public string Unidad { get; set; } = "78101803,E48,1 - SERVICIO DE GRUA";
    public string nIdentificacion { get; set; } = "1";
    public string Descripcion { get; set; }
    public string PrecioUnitario { get; set; }
    public string PrecioUnitario1 { get; set; }
    public string ObjetoImp { get; set; } = "02 - Sí objeto de impuesto.";
    public string Importe { get; set; } = "0.00";
    public Color BgColor { get; set; } = Colors.White;
    public Color TxColor { get; set; } = Colors.Black;
}
