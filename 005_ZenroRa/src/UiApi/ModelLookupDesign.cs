/*
 * Wraps the lookup setup endpoints with one ApiHelper.Execute call per method, each returning a
 * UiObject. The parameterless get uses GET, while refresh, save and delete each POST the caller's
 * requestObject to their own path under applicationUrl.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelLookupDesign
    {
        public static UiObject GetModelLookupRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/lookupSetup/get", "GET", authToken);
        }

        public static UiObject GetModelLookup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/lookupSetup/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveModelLookup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/lookupSetup/save", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Delete goes through POST with the request body, not through an HTTP DELETE.
        /// </summary>
        public static UiObject DeleteModelLookup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/lookupSetup/delete", "POST", authToken, requestObject);
        }
    }
}
