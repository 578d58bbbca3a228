using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using NorvoNor.Models;

namespace NorvoNor.API
{
    /// <summary>
    /// Each overload sends a request to url with the given HTTP method and deserializes the reply
    /// into T, which must be a class.
    /// </summary>
    public interface IApiRelayHelper
    {
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method) where T : class;
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method, object body) where T : class;
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method, string authToken, bool bSendClientVersion = false) where T : class;
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method, string authToken, object body) where T : class;
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method, string authToken, string model) where T : class;
        /// <typeparam name="T"> Deserilize to the type of modal class</typeparam>
        T Execute<T>(string url, string method, string authToken, string model, object body, bool bRetryOnConnectivityException = true, bool bSendClientVersion = false) where T : class;
    }
}
