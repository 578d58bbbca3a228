/*
 * Calls the executor endpoints of the UI API, listing tasks with a GET and cancelling selected
 * ones with a POST, both through ApiHelper.Execute with the caller's URL and token.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
    class TaskManagement
    {
        public static UiObject GetTasks(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/executor/get",
                "GET",
                authToken,
                false
            );
        }

        public static UiObject CancelTask(string applicationUrl, string authToken, UiObject requestObject, List<int> arSelectedLines)
        {
            // Existing @params on requestObject are discarded. The cancel request carries only the
            // ints from arSelectedLines under the "selection" key, as schedule deletion does.
            requestObject.@params = new Dictionary<string, object>();
            requestObject.@params.Add("selection", arSelectedLines);

            return ApiHelper.Execute<UiObject>(
                applicationUrl + "/api/ui/executor/cancel",
                "POST",
                authToken,
                requestObject,
                false
            );
        }
    }
}
