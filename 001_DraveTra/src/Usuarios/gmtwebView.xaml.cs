/*
 * Defines a content view and a GPS helper that ranks nearby operators. The view can restore the
 * page's previous content, shows a fixed alert on save and hands its shared services object to a
 * clipboard helper. The GPS helper reads the typed location from the services view, gets a token
 * and then the current position list from a SOAP service, and matches those positions to available
 * operators from a database query by vehicle number. It then sorts the operators by a rough
 * distance and maps each row back to a suggestion held by the services object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CapaDeNegocio;
using DraveTra.Servicios;
using DraveTra.Usuarios;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics.Text;
using Newtonsoft.Json;
using Orientation = Microsoft.Maui.Controls.StackOrientation;

namespace DraveTra.Usuarios;

public partial class gmtwebContentView : ContentView
{
    /// <summary>
    /// Holds the view that was on the page before this one; the close button puts it back, so
    /// whoever shows this view must set it first.
    /// </summary>
    public View oldContent { get; set; }
    public ServociosDorbeno serviciosDorbeno { get; set; }
    public gmtwebContentView()
    {
        InitializeComponent();
    }

    private async void webDorbeno_Navigated(object sender, WebNavigatedEventArgs e)
    {
        
    }

    private void ContentView_Loaded(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Restores the page by swapping its content back to oldContent; the cast means the window's
    /// page must be a ContentPage or this throws.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        ((ContentPage)Window.Page).Content = oldContent;
    }
    private async void Savebtn_Clicked(object sender, EventArgs e)
    {
        await Window.Page.DisplayAlert("GRUAS DORBENO","PENDIENTE DE INTERACCION","OK");
    }
    private void DePortal_Clicked(object sender, EventArgs e)
    {
        // Passes this view's services object to the helper before calling it, so the helper works
        // on the same shared instance this view was given.
        ServiceDataClipboardClase clipboardClase = new()
        {
            serviciosDorbeno = serviciosDorbeno
        };
        clipboardClase.DeCopiado2();
    }
}
/// <summary>
/// GetToken writes the key, day, hour and position fields, and getOperadoresJson reuses them. The
/// token request must therefore run first in each instance, and the token is kept in obtenerToken
/// after the first call.
/// </summary>
internal class gps_gmtclase
{
    public int Llave;
    public int IdCliente;
    public int dia;
    public int hora;
    public int _IdPosicionMax;
    private string obtenerToken;
    public ServociosDorbeno serviciosDorbeno;

    /// <summary>
    /// Obtener una lista de los operadores mas cercanos a la ubicacion capturada...
    /// </summary>
    /// <returns></returns>
    public async Task<List<Operadores>> ListaOperadoresCerca()
    {
        List<Operadores> listaoperadorescerca = new List<Operadores>();
        DataTable dtConsultaOperadores = new DataTable();
        // With no services object the table stays empty with no columns, the sort block below is
        // skipped and an empty list is returned.
        if (serviciosDorbeno != null)
        {
            Entry Pentry = serviciosDorbeno.FindByName<Entry>("Pentry_ubicacion");
            // A blank location skips the whole lookup, so the table never gets a distancia column
            // and the result is empty.
            if (!string.IsNullOrEmpty(Pentry.Text))
            {
                //coordenadas del lugar donde se requiere la grua...
                var coordserv1 = await ObtenerCoordenadas(Pentry.Text);
                var operadoresposiciones = await getOperadoresJson();
                //creates new XML document to parse XML response

                XmlDocument xmlDoc = new XmlDocument();

                //loads XML document with XML response

                xmlDoc.LoadXml(operadoresposiciones);

                //Gets Operadores

                XmlNode xmlOperadores = xmlDoc.FirstChild.FirstChild.FirstChild.FirstChild.ChildNodes[1];


                // Available operators come from a stored procedure filtered by the logged-in user
                // id, taken from the first row of the application's shared data table.
                dtConsultaOperadores = new CapaDeNegocio.CapaDeNegocio()
                {
                    commandText = "monitor_get_AvailableOps_Disp"
                    ,dataCommand = new Dictionary<string, object>()
                    {
                        {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                    }
                }.ProcesarSolicitudes();
                dtConsultaOperadores.Columns.Add(new DataColumn("coordenadas"));
                // Typing distancia as decimal makes the later sort numeric rather than textual;
                // coordenadas holds plain "longitude,latitude" text.
                dtConsultaOperadores.Columns.Add(new DataColumn("distancia", typeof(decimal)));
                foreach (DataRow dr in dtConsultaOperadores.Rows)
                {
                    // Only rows flagged Disponible = 1 are matched against GPS positions; any
                    // other row gets 500 so it sorts after operators with a real distance.
                    if (dr["Disponible"].ToString() == "1")
                    {
                        foreach (var item in xmlOperadores.ChildNodes)
                        {
                            // Each position node is read by child index: 3 is longitude, 4 is
                            // latitude and 5 is the unit label, so the response layout must keep
                            // that order.
                            XmlNode xmlLongitudOperador =  ((XmlNode)item).ChildNodes[3];
                            XmlNode xmlLatitudOperador = ((XmlNode)item).ChildNodes[4];
                            XmlNode xmlUnidadOperador = ((XmlNode)item).ChildNodes[5];

                            // The unit label's text before its first space is compared with
                            // veh_economy, e.g. the label "123 ABC" matches a row whose
                            // veh_economy is "123". Labels without a space are skipped, as is
                            // everything when the typed location did not match the pattern, which
                            // leaves distancia empty.
                            if (coordserv1[0].Success && xmlUnidadOperador.InnerText.Contains(" "))
                            {
                                if (xmlUnidadOperador.InnerText
                                        .Substring(0, xmlUnidadOperador.InnerText.IndexOf(" ")) == dr["veh_economy"].ToString())
                                {
                                    dr["coordenadas"] =  (xmlLongitudOperador.InnerText + "," + xmlLatitudOperador.InnerText);
                                        //fórmula para calcular distancia entre coordenadas que no toma en cuenta la curvatura del planeta...
                                        string c1 = coordserv1[1].Value;
                                        string c2 = coordserv1[2].Value;
                                        // Distance is the sum of absolute coordinate differences.
                                        // E.g. an operator at longitude -99.10 and latitude 19.40,
                                        // with typed values -99.13 and 19.43, gives 0.03 + 0.03 =
                                        // 0.06.
                                        decimal Diferencia1 = System.Math.Abs(decimal.Parse(xmlLongitudOperador.InnerText) - decimal.Parse(c1));
                                        decimal Diferencia2 = System.Math.Abs(decimal.Parse(xmlLatitudOperador.InnerText) - decimal.Parse(c2));
                                        dr["distancia"] = (Diferencia1 + Diferencia2).ToString();
                                        // Stops at the first matching position, so each operator
                                        // row gets one distance.
                                        break;
                                }

                            }
                        }
                    }
                    else
                    {
                            dr["distancia"] = "500";
                    }
                }
            }
        }
        //ordenamos por distancia
        //hacemos un ciclo e ingresamos ordenados los operadores en la lista
        if (dtConsultaOperadores.Columns.Contains("distancia"))
        {
            foreach (DataRow fila in dtConsultaOperadores.Rows)
            {
                // Rows that found no position still hold an empty distance; giving them 500 puts
                // them in the same place in the sort as unavailable operators.
                if (string.IsNullOrEmpty(fila["distancia"].ToString()))
                {
                    fila["distancia"] = "500";
                }
            }
            dtConsultaOperadores.DefaultView.Sort = "distancia asc";
            // ToTable turns the sorted view into rows visited nearest first. Each row is matched
            // to sugerenciaOperadores by display name, and rows with no match are dropped from the
            // result.
            foreach (DataRow dtr in dtConsultaOperadores.DefaultView.ToTable().Rows)
            {
                var operador = serviciosDorbeno.sugerenciaOperadores.FirstOrDefault(item => item.emp_showname == dtr["emp_showname"].ToString());
                if (operador != null)
                {
                    // Only the id and display name are copied into a new Operadores.
                    listaoperadorescerca.Add(
                        new Operadores() { emp_id = operador.emp_id, emp_showname = operador.emp_showname }
                    );
                }

            }
        }
        return listaoperadorescerca;
    }
    /// <summary>
    /// Obrener un token...
    /// </summary>
    /// <returns></returns>
    private async Task<string> GetToken()
    {
        IdCliente = 123456789;
        //CÁLCULO DE LLAVE...
        hora = DateTime.UtcNow.Hour;
        dia = DateTime.UtcNow.Day;
        // The key is the UTC hour times the UTC day of month, plus the client id. E.g. at hour 14
        // on day 10 it adds 140 to IdCliente, so the key changes with the clock, and the same
        // fields are sent again with the position request.
        Llave = (hora * dia) + IdCliente;
        // getOperadoresJson sends this value as _IdPosicionMax.
        _IdPosicionMax = 0;


        HttpClient obtenerhttp = new HttpClient();
        // The endpoint comes from the DRAVETRA_GPS_GATEWAY environment variable when it is set,
        // otherwise from a fixed fallback.
        HttpRequestMessage obtenerreq = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("DRAVETRA_GPS_GATEWAY") ?? "https://gateway.example/ws_gruas_DORBENO/ws_Gruas_DORBENO.svc");
        obtenerreq.Headers.Add("SOAPAction", "http://tempuri.org/Iws_Gruas_DORBENO/ObtenerToken");
        // The SOAP envelope is built by string concatenation, with the key and client id written
        // as decimal text.
        var content = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"http://tempuri.org/\">" +
                      "\r\n<soapenv:Header/>\r\n    <soapenv:Body>\r\n        " +
                      "<tem:ObtenerToken>\r\n            <tem:_Llave>" + Llave.ToString() + "</tem:_Llave>\r\n            " +
                      "<tem:_Cliente>" + IdCliente.ToString() + "</tem:_Cliente>\r\n        </tem:ObtenerToken>" +
                      "\r\n    </soapenv:Body>\r\n</soapenv:Envelope>";
        obtenerreq.Content = new StringContent(content, System.Text.Encoding.UTF8, "text/xml");
        var resp = await obtenerhttp.SendAsync(obtenerreq);
        // The token is taken as the text three levels below the root element's first child chain;
        // a response of another shape yields different text or throws.
        var respbody = await resp.Content.ReadAsStringAsync();
        //creates new XML document to parse XML response
        XmlDocument xmlDoc = new XmlDocument();

        //loads XML document with XML response

        xmlDoc.LoadXml(respbody);
        //Gets Token
        return xmlDoc.DocumentElement.FirstChild.FirstChild.FirstChild.InnerText;
    }
    /// <summary>
    /// Obtener los diferentes operadores registrados con DORBENO...
    /// </summary>
    /// <returns></returns>
    private async Task<string> getOperadoresJson()
    {
        // The token is fetched once per instance and then reused; GetToken also fills Llave and
        // IdCliente, which this request sends.
        if (string.IsNullOrEmpty(obtenerToken))
        {
            obtenerToken = await GetToken();
        }
        HttpClient obtenerhttp = new HttpClient();
        HttpRequestMessage obtenerreq = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("DRAVETRA_GPS_GATEWAY") ?? "https://gateway.example/ws_gruas_DORBENO/ws_Gruas_DORBENO.svc");
        obtenerreq.Headers.Add("SOAPAction", "http://tempuri.org/Iws_Gruas_DORBENO/ObtenerPosicionActual");
        var content = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"http://tempuri.org/\">\r\n"+
                      "<soapenv:Header/>\r\n    <soapenv:Body>\r\n        " +
                      "<tem:ObtenerPosicionActual>\r\n            <tem:_IdPosicionMax>" + _IdPosicionMax.ToString() + "</tem:_IdPosicionMax>\r\n            " +
                      "<tem:_Llave>" + Llave.ToString() + "</tem:_Llave>\r\n            <tem:_Cliente>" + IdCliente.ToString() + "</tem:_Cliente>\r\n            " +
                      "<tem:_Token>" + obtenerToken + "</tem:_Token>\r\n        </tem:ObtenerPosicionActual>\r\n    </soapenv:Body>\r\n</soapenv:Envelope>";
        obtenerreq.Content = new StringContent(content, System.Text.Encoding.UTF8, "text/xml");
        var resp = await obtenerhttp.SendAsync(obtenerreq);
        var respbody = await resp.Content.ReadAsStringAsync();
        // Returns the raw response XML as text; ListaOperadoresCerca loads it into an XmlDocument
        // and walks it by child position.
        return respbody;
    }
    /// <summary>
    /// Realiza un <see cref="System.Text.RegularExpressions.Regex"/> en las coordenadas proporcionadas y devuelve un <see cref="System.Text.RegularExpressions.GroupCollection"/>...
    /// </summary>
    /// <param name="coords">coordenadas en formato de texto...</param>
    /// <returns><see cref="System.Text.RegularExpressions.GroupCollection"/> => Grupo de colección...</returns>
    private async Task<System.Text.RegularExpressions.GroupCollection> ObtenerCoordenadas(string coords)
    {
        var regex = @"(-?\d+\.\d+),\s*(-?\d+\.\d+)";
        // Spaces are stripped before matching, so "19.43, -99.13" yields group 1 "19.43" and group
        // 2 "-99.13". Both numbers need a decimal point, and without a match Groups[0].Success is
        // false, which the caller checks.
        var match = System.Text.RegularExpressions.Regex.Match(coords.Replace(" ", ""), regex);
        return match.Groups;
    }

}
