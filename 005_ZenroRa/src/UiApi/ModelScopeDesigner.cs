/*
 * Wraps the scope designer endpoints under /api/ui/scopes. The initial request is a GET with no
 * body, and refresh, save and delete are POSTs carrying the caller's UiObject. Each method is a
 * single ApiHelper.Execute call that returns its UiObject unchanged.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelScopeDesigner
    {
        public static UiObject GetModelScopeRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/scopes/get", "GET", authToken);
        }

        public static UiObject GetScope(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/scopes/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveScope(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/scopes/save", "POST", authToken, requestObject);
        }

        public static UiObject DeleteScope(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/scopes/delete", "POST", authToken, requestObject);
        }
    }
}
