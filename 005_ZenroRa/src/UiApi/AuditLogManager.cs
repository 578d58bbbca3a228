/*
 * Fetches and refreshes the audit log screen from the server. Each call returns the UiObject that
 * ApiHelper.Execute deserializes from the response.
 */
using System;
using NorvoNor;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class AuditLogManager
    {
        public static UiObject GetAuditLog(String applicationUrl, String authToken)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/audit/ui", "GET", authToken);
            return uiObject;
        }

        public static UiObject RefreshAuditLog(String applicationUrl, String authToken, UiObject requestObject)
        {
            // Unlike the GET above, refresh sends the caller's UiObject as the POST body.
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/audit/ui/refresh", "POST", authToken, requestObject);
            return uiObject;
        }
    }
}
