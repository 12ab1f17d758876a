/*
 * Calls the WSUS client web service over SOAP. GetConfig sends the protocol version as a
 * document/literal wrapped request and casts the first returned object to Config. Url, and any
 * proxy, must be set on the instance before the call. SOAP faults and HTTP errors reach the caller
 * as exceptions from Invoke.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace WSUSDiagAgentLib.WsusServiceClient
{
    /// <summary>
    /// SOAP client of the WSUS client web service (ClientWebService/client.asmx).
    /// </summary>
    [WebServiceBinding(Name = "ClientWebServiceSoap", Namespace = ServiceNamespace)]
    public class Client : SoapHttpClientProtocol
    {
        public const string ServiceNamespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService";

        [SoapDocumentMethod(ServiceNamespace + "/GetConfig", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Config GetConfig(string protocolVersion)
        {
            var results = Invoke("GetConfig", new object[] { protocolVersion });
            return (Config)results[0];
        }
    }
}
