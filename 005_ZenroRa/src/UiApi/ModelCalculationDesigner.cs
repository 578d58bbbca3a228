/*
 * Drives the calculation script designer on the server: getting and opening scripts, refreshing,
 * saving, deleting and running them, and fetching metadata for selected rows. The metadata and
 * schedule calls first write the selected row numbers into the caller's UiObject params and then
 * post that object. As a result, the request object stays changed after the call. The nested
 * classes are the shapes the server returns or accepts for parameter metadata, breakback metadata
 * and schedules.
 */
using System;
using System.Collections.Generic;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    public class ModelCalculationDesigner
    {
        #region "Common"
        public static UiObject GetModelCalculationRequest(String applicationUrl, String authToken)
        {
            var sResource = "/api/ui/calcScript/get";
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + sResource,  "GET", authToken);
            return uiObject;
        }

        /// <summary>
        /// The request is a ReportObject with the script name and a one-element "models" list, the
        /// same shape OpenDataSourceMap builds.
        /// </summary>
        public static UiObject OpenModelCalculation(String applicationUrl, String authToken, String sName, String sModel)
        {
            var globalParam = new ReportObject();
            var models = new List<String>();
            models.Add(sModel);
            globalParam.name = sName;
            globalParam.@params = new Dictionary<String, Object>();
            globalParam.@params.Add("models", models);
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/open", "POST", authToken, globalParam);
            return uiObject;
        }

        /// <summary>
        /// Despite the Get name, this posts the caller's screen object to the refresh endpoint.
        /// </summary>
        public static UiObject GetModelCalculation(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject SaveModelCalculation(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/save", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject DeleteModelCalculation(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/delete", "POST", authToken, requestObject);
            return uiObject;
        }
        /// <summary>
        /// Run posts the same screen object to its own run endpoint and returns the reply.
        /// </summary>
        public static UiObject RunModelCalculation(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/run", "POST", authToken, requestObject);
            return uiObject;
        }

        /// <summary>
        /// One entry of the getvarmetadata response; each entry may carry a list of
        /// ParameterDependency records.
        /// </summary>
        public class ParameterMetadata
        {
            public String name;
            public String model;
            public String dimension;
            public String filter;
            public String value;
            public List<ParameterDependency> dependencies;
        }

        /// <summary>
        /// Pairs a line number and a name with a calcArtefactName.
        /// </summary>
        public class ParameterDependency
        {
            public int lineNumber;
            public String name;
            public String calcArtefactName;
        }

        /// <summary>
        /// Replaces whatever params requestObject had with a single "selection" entry holding
        /// arSelectedRows. Earlier params are lost, and the caller's object keeps this change after
        /// the call.
        /// </summary>
        public static List<ParameterMetadata> GetParametersMetadata(String applicationUrl, String authToken, List<int> arSelectedRows, UiObject requestObject)
        {
            requestObject.@params = new Dictionary<string, object>();
            requestObject.@params.Add("selection", arSelectedRows);
            var lstParamsMetadata = ApiHelper.Execute<List<ParameterMetadata>>(applicationUrl + "/api/ui/calcScript/getvarmetadata", "POST", authToken, requestObject);
            return lstParamsMetadata;
        }

        /// <summary>
        /// One entry of the getBreakbackMetadata response: a row and column, a model name, and a
        /// json string.
        /// </summary>
        public class CalculationBreakbackMetadata
        {
            public int row;
            public int column;
            public String model;
            public String json;
        }

        /// <summary>
        /// Same params replacement as GetParametersMetadata, but posted to getBreakbackMetadata.
        /// </summary>
        public static List<CalculationBreakbackMetadata> GetBreakbackMetadata(String applicationUrl, String authToken, List<int> arSelectedRows, UiObject requestObject)
        {
            requestObject.@params = new Dictionary<string, object>();
            requestObject.@params.Add("selection", arSelectedRows);
            var lstBreakbackMetadata = ApiHelper.Execute<List<CalculationBreakbackMetadata>>(applicationUrl + "/api/ui/calcScript/getBreakbackMetadata", "POST", authToken, requestObject);
            return lstBreakbackMetadata;
        }

        /// <summary>
        /// Holds one recipient's email and name, plus two flags taken from the constructor's
        /// selectedSuccessEx and selectedFailEx.
        /// </summary>
        public class EmailEntry
        {
            public Boolean success;
            public Boolean failure;
            public String email;
            public String name;

            public EmailEntry(string emailEx, string nameEx, Boolean selectedSuccessEx, Boolean selectedFailEx)
            {
                email = emailEx;
                name = nameEx;
                success = selectedSuccessEx;
                failure = selectedFailEx;
            }
        }

        /// <summary>
        /// Schedule exchanged with the scheduler metadata endpoints. The start, end and time values
        /// are strings, while the day, date, month and year selections are integer lists.
        /// </summary>
        public class CalculationSchedule
        {
            public String startDate;
            public String endDate;

            public String frequency;

            public String scheduleTime;

            public int every;

            public List<int> daysOfWeek;
            public List<int> dates;
            public List<int> months;
            public List<int> years;
            public List<EmailEntry> notifications;
        }

        /// <summary>
        /// Adds selection through AddParam rather than replacing params as the methods above do.
        /// sURI picks the ui area, so "calcScript" gives /api/ui/calcScript/getschedmetadata.
        /// </summary>
        public static CalculationSchedule GetSchedulerMetadata(String applicationUrl, String authToken, String sURI, UiObject requestObject, List<int> arSelectedRows)
        {
            requestObject.AddParam("selection", arSelectedRows);
            var lstParamsMetadata = ApiHelper.Execute<CalculationSchedule>(applicationUrl + "/api/ui/" + sURI + "/getschedmetadata", "POST", authToken, requestObject);
            return lstParamsMetadata;
        }

        /// <summary>
        /// Adds the schedule and then the selection, and posts to updateschedmetadata under the
        /// same sURI.
        /// </summary>
        public static UiObject SetSchedulerMetadata(String applicationUrl, String authToken, String sURI, UiObject requestObject, CalculationSchedule oSchedule, List<int> arSelectedRows)
        {
            requestObject.AddParam("schedule", oSchedule);
            requestObject.AddParam("selection", arSelectedRows);
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/" + sURI + "/updateschedmetadata", "POST", authToken, requestObject);
            return uiObject;
        }

        #endregion
    }
}
