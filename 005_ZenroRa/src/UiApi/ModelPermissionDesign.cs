/*
 * Wraps the model security endpoints under /api/ui/modelSecurity, one ApiHelper.Execute call per
 * method, with each result read as a UiObject. The request getter is a GET without a body.
 * Refresh, save and delete POST the caller's requestObject, so delete is not an HTTP DELETE.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelPermissionDesign
    {
        public static UiObject GetModelPermissionRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSecurity/get", "GET", authToken);
        }

        public static UiObject GetModelPermission(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSecurity/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveModelPermission(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSecurity/save", "POST", authToken, requestObject);
        }

        public static UiObject DeleteModelPermission(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSecurity/delete", "POST", authToken, requestObject);
        }
    }
}
