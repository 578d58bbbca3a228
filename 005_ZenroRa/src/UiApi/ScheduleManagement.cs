/*
 * Wraps the schedule manager endpoints of the UI API. Each static method appends a fixed path to
 * the given application URL and hands it, with the auth token, to ApiHelper.Execute, returning the
 * response as a UiObject. The methods hold no state of their own, so they can be called in any
 * order.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
    class ScheduleManagement
    {
        public static UiObject Get(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/scheduleManager/get",
                "GET",
                authToken,
                false
            );
        }

        /// <summary>
        /// Used to refresh schedule_ResultObjects with current values for a selected schedule
        /// </summary>
        public static UiObject Refresh(string applicationUrl, string authToken, UiObject requestObject)
        {
            // Unlike Get, this posts the caller's UiObject as the request body.
            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/scheduleManager/refresh",
                "POST",
                authToken,
                requestObject,
                false
            );
        }

        /// <summary>
        /// Used to save a schedule
        /// </summary>
        public static UiObject Save(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/scheduleManager/save",
                "POST",
                authToken,
                requestObject,
                false
            );
        }

        public static UiObject Delete(string applicationUrl, string authToken, UiObject requestObject, List<int> arSelectedLines)
        {
            // This replaces any @params the caller's requestObject already held, so the passed
            // object is changed by this call. Its only entry is "selection", holding
            // arSelectedLines. A null requestObject throws here, before any request is sent.
            requestObject.@params = new Dictionary<string, object>();
            requestObject.@params.Add("selection", arSelectedLines);

            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/scheduleManager/delete",
                "POST",
                authToken,
                requestObject,
                false
            );
        }
    }
}
