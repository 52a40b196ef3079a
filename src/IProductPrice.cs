/*
 * Declares the WCF service contract for sixteen operations, each exposed as an HTTP GET with a
 * JSON reply. Ten take an IP string and return Params. Of the rest, two return PriceParam, one
 * taking an IP and a product id and the other only a product id. Two return a country code as a
 * string, and two take a country code and a product id and return PlanInfo.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace wcfProductPrice
{
    [ServiceContract]
    public interface IProductPrice
    {
        #region Operations

        /// <summary>
        /// WebGet without a UriTemplate reads each parameter from the query-string value of the
        /// same name, for example ?ip=...&amp;pid=..., and a string parameter missing from the
        /// query arrives as null.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        PriceParam FetchProdPrice(string ip, string pid);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        PriceParam FetchIPProdPrice(string pid);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetPcpPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetWPCRPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetUSSCPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetAPMPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetASCPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetDUPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetPCFPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetUMMPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params HistoryFixerPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Params GetMacMechanicPrice(string ip);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetCountryCode();

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetCCode(string ipaddress);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        PlanInfo PlanPrice(string ccode, string pid);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        PlanInfo PaddlePlanPrice(string ccode, string pid);

        #endregion
    }
}
