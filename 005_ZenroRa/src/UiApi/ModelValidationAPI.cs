/*
 * Both methods POST to /api/modeldesigner/refresh and return the UiObject from ApiHelper.Execute.
 * GetModelValidation sends a null body, while RefreshModelValidation sends the caller's UiObject.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelValidationAPI
    {
        public static UiObject GetModelValidation(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/modeldesigner/refresh", "POST", authToken, null);
        }

        public static UiObject RefreshModelValidation(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/modeldesigner/refresh", "POST", authToken, requestObject);
        }
    }
}
