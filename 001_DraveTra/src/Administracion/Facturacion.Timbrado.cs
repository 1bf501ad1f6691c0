/*
 * Stamps a CFDI XML through web service proxies, with one method for the production services and
 * one for the test services. Each method authenticates with a user and password, sends the XML
 * with the returned token to be stamped, then passes the stamping result and the same token to a
 * call that returns XML and PDF. Every step waits on the previous task's Result, so only the final
 * call comes back as a pending task. The handlers keep the invoice form consistent: a receipt type
 * containing PAGO saves five catalog selections into the *Prev fields and forces payment defaults,
 * and any other type restores them.
 */
using CapaDeNegocio;
using System.Text.Json;
using System.Net.WebSockets;
using System.Text.Json.Nodes;
using System.Data.Common;
using Exception = System.Exception;
using Microsoft.Maui.Dispatching;
using System.Threading.Tasks;
using SAT_Catalogos;
using Microsoft.Extensions.Primitives;
using String = System.String;
using System.Numerics;
using wsTimbrado;

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{

	/// <summary>
	/// Production path. The AutenticarBasicoResult token is used twice, once for stamping and once
	/// for the XML-and-PDF request, and the string returned by stamping is what the second service
	/// receives as its XML. Reading .Result blocks the calling thread until each earlier call
	/// finishes, so a failure there surfaces here as an AggregateException rather than inside the
	/// returned task.
	/// </summary>
	private Task<wsTimbrado.XmlYPdfResponse> Facturar(string _cfdiXml)
	{

		wsAutenticacion.wsAutenticacionSoapClient client = new wsAutenticacion.wsAutenticacionSoapClient(wsAutenticacion.wsAutenticacionSoapClient.EndpointConfiguration.wsAutenticacionSoap);


		// A Task keeps its result, so the two .Result reads below share one authentication call.
		var respuestaAut = client.AutenticarBasicoAsync("<TIMBRADO_USER>", "<TIMBRADO_PASSWORD>");

		Timbrado.TimbradoClient client2 =
		new Timbrado.TimbradoClient(Timbrado.TimbradoClient.EndpointConfiguration.TimbradoEndpoint);

		// The local is named like the wsTimbrado namespace and is already in scope, so the type
		// needs global:: to reach the namespace.
		wsTimbrado.wsTimbradoSoapClient wsTimbrado = new wsTimbrado.wsTimbradoSoapClient(global::wsTimbrado.wsTimbradoSoapClient.EndpointConfiguration.wsTimbradoSoap);

		var respuesta = client2.TimbrarXmlV2Async(_cfdiXml, respuestaAut.Result.Body.AutenticarBasicoResult);

		return wsTimbrado.TimbrarXMLYObtenerPdfAsync(respuesta.Result, respuestaAut.Result.Body.AutenticarBasicoResult, true);

	}


	/// <summary>
	/// Test path with the same three steps and its own credentials; the response type comes from
	/// wsTestTimbrado, so callers cannot treat it as the production XmlYPdfResponse.
	/// </summary>
	private Task<wsTestTimbrado.XmlYPdfResponse> FacturarTest(string _cfdiXml)
	{

		wsTestAutentication.wsAutenticacionSoapClient client = new wsTestAutentication.wsAutenticacionSoapClient(wsTestAutentication.wsAutenticacionSoapClient.EndpointConfiguration.wsAutenticacionSoap);


		var respuestaAut = client.AutenticarBasicoAsync("<TEST_TIMBRADO_USER>", "<TEST_TIMBRADO_PASSWORD>");

		TestTimbrado.TimbradoClient client2 =
		new TestTimbrado.TimbradoClient(TestTimbrado.TimbradoClient.EndpointConfiguration.TimbradoEndpoint);

		wsTestTimbrado.wsTimbradoSoapClient wsTimbrado = new wsTestTimbrado.wsTimbradoSoapClient(wsTestTimbrado.wsTimbradoSoapClient.EndpointConfiguration.wsTimbradoSoap);

		var respuesta = client2.TimbrarXmlV2Async(_cfdiXml, respuestaAut.Result.Body.AutenticarBasicoResult);

		return wsTimbrado.TimbrarXMLYObtenerPdfAsync(respuesta.Result, respuestaAut.Result.Body.AutenticarBasicoResult, true);

	}

	/// <summary>
	/// Selections are cast to Catalogos and each ItemsSource to List&lt;Catalogos&gt;, so any other
	/// item or collection type makes the cast throw. The payment test is a substring check on
	/// fdescripcion.
	/// </summary>
	private void tipocomprobante_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (tipocomprobante.SelectedItem == null)
			return;

		if (((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).fdescripcion.Contains("PAGO"))
		{
				// Saved before the defaults overwrite them, so the else branch has something to
				// restore; each is null if its picker had no selection.
				objetoimpuestoPrev = (SAT_Catalogos.Catalogos)objetoimpuesto.SelectedItem;

				formapagoPrev = (SAT_Catalogos.Catalogos)formapago.SelectedItem;
				claveprodservPrev = (SAT_Catalogos.Catalogos)claveprodserv.SelectedItem;
				receptorusocfdiPrev = (SAT_Catalogos.Catalogos)receptorusocfdi.SelectedItem;

				tiporelacionPrev = (SAT_Catalogos.Catalogos)tiporelacion.SelectedItem;

				if (objetoimpuesto.ItemsSource != null)
				{
					// The first item whose clave contains "01" is chosen; FirstOrDefault gives
					// null when nothing matches, which clears the selection.
					objetoimpuesto.SelectedItem = ((List<SAT_Catalogos.Catalogos>)objetoimpuesto.ItemsSource).FirstOrDefault(items => items.clave.Contains("01"));
				}

				if (formapago.ItemsSource != null)
				{
					formapago.SelectedItem = ((List<SAT_Catalogos.Catalogos>)formapago.ItemsSource).FirstOrDefault(items => items.clave.Contains("03"));
				}

				if (claveprodserv.ItemsSource != null)
				{
					claveprodserv.SelectedItem = ((List<SAT_Catalogos.Catalogos>)claveprodserv.ItemsSource).FirstOrDefault(items => items.fdescripcion.Contains("SERVICIO DE FACTURACION"));
				}

				if (receptorusocfdi.ItemsSource != null)
				{
					receptorusocfdi.SelectedItem = ((List<SAT_Catalogos.Catalogos>)receptorusocfdi.ItemsSource).FirstOrDefault(items => items.fdescripcion.Contains("CP01 - Pagos"));
				}

				if (tiporelacion.ItemsSource != null)
				{
					// Takes the first item whose description contains "04" anywhere, so an earlier
					// item with those digits in its text would win.
					tiporelacion.SelectedItem = ((List<SAT_Catalogos.Catalogos>)tiporelacion.ItemsSource).FirstOrDefault(items => items.fdescripcion.Contains("04"));
				}
		}
		else {

			// Restores by comparing fdescripcion, so a rebuilt list of new objects still finds the
			// saved entry. A Prev still null, because no payment type was chosen yet, leaves that
			// picker unchanged.
			if (objetoimpuestoPrev != null && objetoimpuesto.ItemsSource != null)
			{
				objetoimpuesto.SelectedItem = ((List<SAT_Catalogos.Catalogos>)objetoimpuesto.ItemsSource).FirstOrDefault(items => items.fdescripcion == objetoimpuestoPrev.fdescripcion);
			}

			if (formapagoPrev != null && formapago.ItemsSource != null)
			{
				formapago.SelectedItem = ((List<SAT_Catalogos.Catalogos>)formapago.ItemsSource).FirstOrDefault(items => items.fdescripcion == formapagoPrev.fdescripcion);
			}
			if (claveprodservPrev != null && claveprodserv.ItemsSource != null)
			{
				claveprodserv.SelectedItem = ((List<SAT_Catalogos.Catalogos>)claveprodserv.ItemsSource).FirstOrDefault(items => items.fdescripcion == claveprodservPrev.fdescripcion);
			}

			if (receptorusocfdiPrev != null && receptorusocfdi.ItemsSource != null)
			{
				receptorusocfdi.SelectedItem = ((List<SAT_Catalogos.Catalogos>)receptorusocfdi.ItemsSource).FirstOrDefault(items => items.fdescripcion == receptorusocfdiPrev.fdescripcion);
			}

			if (tiporelacionPrev != null && tiporelacion.ItemsSource != null)
			{
				tiporelacion.SelectedItem = ((List<SAT_Catalogos.Catalogos>)tiporelacion.ItemsSource).FirstOrDefault(items => items.fdescripcion == tiporelacionPrev.fdescripcion);
			}
		}
	}


	/// <summary>
	/// Uses exact equality with "P - PAGO", not the Contains("PAGO") test of the selection handler.
	/// Nothing changes while no receipt type is selected.
	/// </summary>
	private void tipofacturacion_Toggled(object sender, ToggledEventArgs e)
	{

		if (tipocomprobante != null && tipocomprobante.SelectedItem != null)
		{
			if (((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).fdescripcion == "P - PAGO")
			{
				if (tipofacturacionlbl != null)
				{
					tipofacturacionlbl.Text = tipofacturacion.IsToggled ? "UNA COMLEMENTO PARA TODOS LOS UUID" : "UNA COMPLEMENTO POR UUID";
				}
			}
			else
			{
				if (tipofacturacionlbl!=null)
				{
					tipofacturacionlbl.Text = tipofacturacion.IsToggled ? "UNA FACTURA PARA TODOS LOS CONCEPTOS" : "UNA FACTURA POR CONCEPTO";
				}
			}
		}

	}


	/// <summary>
	/// Keeps the whole picked file in memory as bytes; a cancelled picker returns null and leaves
	/// any earlier factComplemento in place.
	/// </summary>
	private async void cargarcomplemento_Clicked(object sender, EventArgs e)

	{
		var pdf = await FilePicker.PickAsync();

		if (pdf == null)
			return;

		factComplemento = System.IO.File.ReadAllBytes(pdf.FullPath);
	}


	/// <summary>
	/// CancelacionCfdi runs only when the user answers SI in the confirmation dialog.
	/// </summary>
	private async void cancelaruuidsbtn_Clicked(object sender, EventArgs e)
	{

		var result = await Application.Current.MainPage.DisplayAlert("FACTURACION ZETA", "¿CANCELAR LOS UUIDS?", "SI", "NO");

		if (result)
		{
			CancelacionCfdi();
		}
	}
}
