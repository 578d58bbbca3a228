/*
 * Sends the Excel report screen's get, refresh, save and delete requests to the server's
 * excelreport endpoints. Each method returns the UiObject the response deserializes to. Only get
 * is a GET with no body; the others post the caller's UiObject.
 */
using System;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ExcelReport
    {
        /// <summary>
        /// Save posts the current report UiObject and returns the server's reply.
        /// </summary>
        public static UiObject Save(String applicationUrl, String authToken,UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/excelreport/save", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject Get(String applicationUrl, String authToken)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/excelreport/get", "GET", authToken);
            return uiObject;
        }

        public static UiObject Refresh(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/excelreport/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject Delete(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/excelreport/delete", "POST", authToken, requestObject);
            return uiObject;
        }
    }
}
