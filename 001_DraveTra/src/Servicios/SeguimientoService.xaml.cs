/*
 * Shows the observation text for one entry as HTML when the page loads. The caller must set Id
 * (the query key) and Expediente (used in the window title) beforehand. The page closes by popping
 * itself off the modal stack.
 */
using System.Data;
using System.Net;

namespace DraveTra.Servicios;

public partial class SeguimientoService : ContentPage
{
    public string Expediente { get; set; }
	public string cnt_id { get; set; }
    public string Id { get; set; }

    public SeguimientoService()
	{
        InitializeComponent();
    }

    /// <summary>
    /// Runs on load, when this.Window is attached, so the title can be set here.
    /// </summary>
    private void seguimiento_Loaded(object? sender, EventArgs e)
    {
        this.Window.Title = "SEGUIMIENTO EXPEDIENTE: " + Expediente;

        GetServiceClient();
    }

    private void GetServiceClient()
    {
        CapaDeNegocio.CapaDeNegocio CapaDeNegocio = new CapaDeNegocio.CapaDeNegocio();
        CapaDeNegocio.dataCommand = new Dictionary<string, object>();
        CapaDeNegocio.dataCommand.Add("pEntry_id", Id);
        CapaDeNegocio.commandText = "getObsByEntryId";
        // Runs the "getObsByEntryId" command with Id as "pEntry_id"; an empty result makes Rows[0]
        // throw.
        DataTable table = CapaDeNegocio.ProcesarSolicitudes();

        var etiquetas = new string[] { "Operador:","Numero de unidad:", "Expediente:", "Contacto:", "Termino: ", "Costo:", "Extras DX:", "Extras:", "Extend DX:", "Extendido:", "Diferencia:", "Comision:", "Observaciones:" , "Cliente:", "Subcliente:", "Total:" };
        // Only the first cell of the first row is shown, and it is HTML-encoded before the bold
        // tags are added so those tags stay live markup.
        string seguimientoView = @"<body style=""font-family:Arial;"">" + WebUtility.HtmlEncode(table.Rows[0][0].ToString()) + "</body>";
        foreach(string etiqueta in etiquetas)
        {
            // Every occurrence of a label is bolded; "Extras:" does not match inside "Extras DX:"
            // because of the colon.
            seguimientoView = seguimientoView.Replace(etiqueta,"<b>"+etiqueta+"</b>");
        }
        // Each newline becomes a div boundary, so "Costo: 5\nTotal: 9" ends up as two div blocks.
        seguimientoView = @"<div>" + seguimientoView.Replace("\n", "</div><div>");
        seguimientoedit.Source = new HtmlWebViewSource { Html = seguimientoView };
    }

    /// <summary>
    /// Pops the modal page, so this page must have been shown with PushModalAsync.
    /// </summary>
    private async void volver_Clicked(object sender, EventArgs e)
    {
        await this.Navigation.PopModalAsync();
    }
}
