/*
 * Groups server calls for metadata and data downloads, request status, database statistics and
 * pending notifications. Each is one ApiHelper.Execute call. The downloads POST without a body,
 * and RequestPendingNotifications returns a typed list that AsyncNotificationMonitor polls.
 */
using System.Collections.Generic;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelManager
    {
        public static UiObject MetadataDownload(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/download/metadata", "POST", authToken);
        }

        public static UiObject DataDownload(string applicationUrl, string authToken)
        {
            var sResult = ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/download/data", "POST", authToken);
            return null;
        }

        public static UiObject RequestStatus(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/lrprequest/all", "GET", authToken);
        }

        /// <summary>
        /// GetDBStats and RefreshDBStats share the /api/stats/dbStats path and differ only in verb:
        /// a GET with no body versus a POST with a request body.
        /// </summary>
        public static UiObject GetDBStats(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/stats/dbStats", "GET", authToken);
        }

        public static UiObject RefreshDBStats(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/stats/dbStats", "POST", authToken, requestObject);
        }

        /// <summary>
        /// The response is read as a list of AsyncNotification rather than as a UiObject.
        /// </summary>
        public static List<AsyncNotification> RequestPendingNotifications(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<List<AsyncNotification>>(applicationUrl + @"/api/ui/notification", "GET", authToken);
        }
    }
}
