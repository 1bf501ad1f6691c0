// Stand-in for the generated proxy (Connected Service) of the PAC's stamp-and-PDF web service
// (test): namespace wsTestTimbrado, with only the members Facturacion.Timbrado.cs calls and the
// response type Facturacion reads (xml, pdf).
// It calls no service: the XML is stamped locally if it is not yet, and a plain one-page PDF is
// made from it (ServiciosPAC.PacLocal).
namespace wsTestTimbrado
{
    public class wsTimbradoSoapClient
    {
        public enum EndpointConfiguration
        {
            wsTimbradoSoap,
        }

        public wsTimbradoSoapClient(EndpointConfiguration endpointConfiguration)
        {
        }

        public Task<XmlYPdfResponse> TimbrarXMLYObtenerPdfAsync(string xml, string token, bool obtenerPdf)
        {
            string timbrado = ServiciosPAC.PacLocal.Timbrar(xml, token);
            return Task.FromResult(new XmlYPdfResponse
            {
                xml = timbrado,
                pdf = obtenerPdf ? ServiciosPAC.PacLocal.Pdf(timbrado) : null
            });
        }
    }

    public class XmlYPdfResponse
    {
        public string xml { get; set; }
        public string pdf { get; set; }
    }
}
