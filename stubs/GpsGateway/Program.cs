// Stand-in for the company's SOAP GPS gateway (https://gateway.example/ws_gruas_DORBENO/ws_Gruas_DORBENO.svc) that
// gps_gmtclase (Usuarios/gmtwebView.xaml.cs) asks for the trucks' positions; the outside server cannot be had here.
// `dotnet run --project stubs/GpsGateway [-- PORT [UNIDAD=N1,N2 ...]]` answers on http://127.0.0.1:PORT/ (default 8020)
// until stopped, keeping the positions of the trucks it is given (N1 goes in Longitud, N2 in Latitud: give them in
// the order of the capture form's "lat,lon" ubicacion, as the code compares them). The program calls it when
// DRAVETRA_GPS_GATEWAY=http://127.0.0.1:PORT/. Actions (SOAPAction header, as the class sends them):
//   ObtenerToken(_Llave, _Cliente)  -> a token when _Llave = UTC hour * UTC day + _Cliente, else empty
//   ObtenerPosicionActual(_IdPosicionMax, _Llave, _Cliente, _Token) -> Estatus, then Posiciones: one Posicion a truck
//     (IdPosicion, IdUnidad, Fecha, Longitud, Latitud, Unidad = "ECONOMICO GRUA"); none for an unknown token.
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

int puerto = args.Length > 0 ? int.Parse(args[0]) : 8020;
var unidades = args.Skip(1).Select(a => a.Split('=', ',')).ToList();
var tokens = new HashSet<string>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
listener.Start();
Console.WriteLine($"gps gateway stand-in on http://127.0.0.1:{puerto}/ ({unidades.Count} trucks)");
while (true)
{
    var ctx = listener.GetContext();
    var peticion = new XmlDocument();
    string accion = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
    string resultado;
    try { peticion.Load(ctx.Request.InputStream); } catch (XmlException) { accion = ""; }
    string Valor(string n) => peticion.GetElementsByTagName(n, "http://tempuri.org/").Item(0)?.InnerText ?? "";
    if (accion.EndsWith("/ObtenerToken"))
    {
        string token = "";
        if (long.TryParse(Valor("_Llave"), out long llave) && long.TryParse(Valor("_Cliente"), out long cliente)
            && llave == DateTime.UtcNow.Hour * DateTime.UtcNow.Day + cliente)
            tokens.Add(token = Guid.NewGuid().ToString("N"));
        resultado = token;
    }
    else if (accion.EndsWith("/ObtenerPosicionActual"))
    {
        bool valido = tokens.Contains(Valor("_Token"));
        var sb = new StringBuilder($"<Estatus>{(valido ? "OK" : "TOKEN INVALIDO")}</Estatus><Posiciones>");
        for (int i = 0; valido && i < unidades.Count; i++)
            sb.Append($"<Posicion><IdPosicion>{i + 1}</IdPosicion><IdUnidad>{i + 1}</IdUnidad><Fecha>{DateTime.UtcNow:s}</Fecha>"
                + $"<Longitud>{unidades[i][1]}</Longitud><Latitud>{unidades[i][2]}</Latitud><Unidad>{SecurityElement.Escape(unidades[i][0])} GRUA</Unidad></Posicion>");
        resultado = sb.Append("</Posiciones>").ToString();
    }
    else
    {
        ctx.Response.StatusCode = 400;
        ctx.Response.Close();
        continue;
    }
    string nombre = accion.Substring(accion.LastIndexOf('/') + 1);
    byte[] cuerpo = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
        + $"<{nombre}Response xmlns=\"http://tempuri.org/\"><{nombre}Result>{resultado}</{nombre}Result></{nombre}Response></s:Body></s:Envelope>");
    ctx.Response.ContentType = "text/xml; charset=utf-8";
    ctx.Response.OutputStream.Write(cuerpo);
    ctx.Response.Close();
}
