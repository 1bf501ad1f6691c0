// Stand-in for the generated proxy (Connected Service) of the PAC's authentication web service
// (test): namespace wsTestAutentication, with only the members Facturacion.Timbrado.cs calls.
// It calls no service: the token is made locally from the credentials (ServiciosPAC.PacLocal).
namespace wsTestAutentication
{
    public class wsAutenticacionSoapClient
    {
        public enum EndpointConfiguration
        {
            wsAutenticacionSoap,
        }

        public wsAutenticacionSoapClient(EndpointConfiguration endpointConfiguration)
        {
        }

        public Task<AutenticarBasicoResponse> AutenticarBasicoAsync(string usuario, string password)
        {
            return Task.FromResult(new AutenticarBasicoResponse
            {
                Body = new AutenticarBasicoResponseBody { AutenticarBasicoResult = ServiciosPAC.PacLocal.Token(usuario, password) }
            });
        }
    }

    public class AutenticarBasicoResponse
    {
        public AutenticarBasicoResponseBody Body;
    }

    public class AutenticarBasicoResponseBody
    {
        public string AutenticarBasicoResult;
    }
}
