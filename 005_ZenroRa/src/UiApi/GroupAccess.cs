/*
 * Wraps the group-access endpoints. Get uses GET without a body, while refresh and save POST the
 * caller's UiObject. Each returns the UiObject from ApiHelper.Execute, and each URL is built by
 * appending a fixed path to applicationUrl.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class GroupAccess
    {
        public static UiObject GetGroupAccess(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/groupAccess/get", "GET", authToken);
        }

        public static UiObject RefreshGroupAccess(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/groupAccess/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveGroupAccess(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/groupAccess/save", "POST", authToken, requestObject);
        }
    }
}
