/*
 * Wraps the data-locking design endpoints. Get fetches with a GET and no body, while Refresh and
 * Save POST the caller's UiObject. All three return the UiObject from ApiHelper.Execute and build
 * the URL by appending a fixed path to applicationUrl.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelLockingDesign
    {
        public static UiObject Get(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/dataLocking/get", "GET", authToken);
        }

        public static UiObject Refresh(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/dataLocking/refresh", "POST", authToken, requestObject);
        }

        public static UiObject Save(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/dataLocking/save", "POST", authToken, requestObject);
        }
    }
}
