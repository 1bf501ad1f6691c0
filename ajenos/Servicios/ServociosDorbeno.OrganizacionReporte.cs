/*
 * On construction the page queries the database for the current organization and shows its name in
 * a label. A tap handler builds a report document and writes it as a PDF under a configured
 * pictures folder.
 */
using System.Data;
using DraveTra.Controles.Otros;
using DraveTra.CorreosMail;
using DraveTra.DataBase;
using Microsoft.Maui.Controls;
using DocumentFormat.OpenXml.Wordprocessing;
using CapaDeNegocios;
using System.Net.NetworkInformation;
using QuestPDF.Fluent;
using SkiaSharp;
using DraveTra.Reportes.Admin.VentaProducto;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DraveTra.Documentos;
using DraveTra.Reportes.Admin.Almacen;
using DraveTra.Reportes.Entidades;
using QuestPDF.Previewer;
using CapaDeDatos;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
	public ServociosDorbeno()
	{
		InitializeComponent();
        // Not awaited, so the constructor returns before the query ends and the label fills in
        // later.
        ObtenerDatosClientes();
    }

    public async void  ObtenerDatosClientes()
    {
        // GnVariables.InfoOrganizacion must already be set when the page is created.
        DataTable Tabla = await EjecutarConsulta.EjecutarConsultSql_conrow(GnCn.ConnectionString($"SELECT TOP 1 * FROM Organizacion WITH (NOLOCK) where id_Organizacion = {GnVariables.InfoOrganizacion!.Id_organizacion} "));
        // Reads only the first row and expects the query to return one.
        nombre_lb.Text = Tabla.Rows[0]["nombre_org"].ToString();
    }

    public async static Task ReporteFact_Electronicas(string Id_ClienteSrv)
    {
    }

    private async void Pentry_saldos_reserva_Tapped(object sender, TappedEventArgs e)
    {
        string Id_ClienteSRV = "4456";
        await ReporteFact_Electronicas(Id_ClienteSRV);

        var document = new ReportDocument2();
        // The file name is fixed, so every tap writes to the same path.
        string pdfPath = $"{GnConfiguracion.CapetaPictures3}/MyDocument.pdf";
        document.GeneratePdf(pdfPath);  // QuestPDF
    }
}
