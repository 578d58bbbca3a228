/*
 * Gets, refreshes and saves the navigation setup screen. The get call returns the starting
 * UiObject, and refresh and save post a UiObject back to the navigation endpoints.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class NavigationManager
    {
        /// <summary>
        /// Save posts the caller's screen object and returns the server's reply.
        /// </summary>
        public static UiObject SaveNavigationAccess(string applicationUrl, string authToken,UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl+ "/api/navigation/ui/save", "POST", authToken, requestObject);
            return uiObject;
        }
        public static UiObject GetNavigationSetup(string applicationUrl, string authToken)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/navigation/ui/get", "GET", authToken);
            return uiObject;
        }
        public static UiObject RefreshNavigationSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/navigation/ui/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

    }
}
