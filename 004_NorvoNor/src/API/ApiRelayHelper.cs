/*
 * Implements IApiRelayHelper by forwarding every call straight to ApiHelper.Execute, so one add-in
 * can hand its requests to the shared HTTP code through the interface. Each overload fills
 * whatever it does not take with a fixed value: string.Empty for the auth token or model, and null
 * for the body.
 */
namespace NorvoNor.API {
    #region Using Directives


    using NorvoNor.UiApi;

    #endregion

    /// <summary>
    /// Helper class to relay all API calls between different VSTO add-ins
    /// </summary>
    public class ApiRelayHelper : IApiRelayHelper {

        public ApiRelayHelper () {

        }
    
        /// <summary>
        /// Sends no token, model or body, so a call such as Execute&lt;UiUser&gt;(url, "GET")
        /// reaches ApiHelper with two empty strings and a null body.
        /// </summary>
        public T Execute<T> (string url, string method) where T : class {
            return ApiHelper.Execute<T> (url, method, string.Empty, string.Empty, null);
        }

        public T Execute<T> (string url, string method, object body) where T : class {

            return ApiHelper.Execute<T> (url, method, string.Empty, string.Empty, body);
        }

        /// <summary>
        /// Passes true explicitly for the retry flag because it must supply the client-version
        /// flag, which comes after it.
        /// </summary>
        public T Execute<T> (string url, string method, string authToken, bool bSendClientVersion = false) where T : class {

            return ApiHelper.Execute<T> (url, method, authToken, string.Empty, null, true, bSendClientVersion);
        }

        public T Execute<T> (string url, string method, string authToken, object body) where T : class {

            return ApiHelper.Execute<T> (url, method, authToken,string.Empty, body);
        }

        public T Execute<T> (string url, string method, string authToken, string model) where T : class {

            return ApiHelper.Execute<T> (url, method, authToken, model, null);
        }

        public T Execute<T> (string url, string method, string authToken, string model, object body, bool bRetryOnConnectivityException = true, bool bSendClientVersion = false) where T : class {

            return ApiHelper.Execute<T> (url, method, authToken, model, body, bRetryOnConnectivityException, bSendClientVersion);
        }
    }
}
