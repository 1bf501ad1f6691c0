/*
 * Holds the fields of one service row as strings, plus styling values for displaying that row.
 */
namespace DraveTra.Servicios{
    public class ServiciosClase
	{
	/// <summary>
	/// These three members set the row's text alignment, font attributes and color; they carry no
	/// service data.
	/// </summary>
	public TextAlignment _TextAlignment { get; set; }
        public FontAttributes _FontAttributes { get; set; }
        public Color _color { get; set; }
		public string Id { get; set; }
	    public string Expediente { get; set; }
		public string Asi { get; set; }
		public string Arb { get; set; }
		public string Res { get; set; }
        public string TR { get; set; }
		public string Operador { get; set; }
		public string Vehiculo { get; set; }
		public string Origen { get; set; }
		public string Destino { get; set; }
		public string Id_de_Cliente { get; set; }
	}
}
