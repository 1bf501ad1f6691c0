// Stand-in for the generated proxy (Connected Service) of the PAC's stamping service
// (test): namespace TestTimbrado, with only the members Facturacion.Timbrado.cs calls.
// It calls no service: the CFDI is stamped locally (ServiciosPAC.PacLocal: UUID computed from
// the XML, TimbreFiscalDigital added where Facturacion reads it).
namespace TestTimbrado
{
    public class TimbradoClient
    {
        public enum EndpointConfiguration
        {
            TimbradoEndpoint,
        }

        public TimbradoClient(EndpointConfiguration endpointConfiguration)
        {
        }

        public Task<string> TimbrarXmlV2Async(string cfdiXml, string token)
        {
            return Task.FromResult(ServiciosPAC.PacLocal.Timbrar(cfdiXml, token));
        }
    }
}
