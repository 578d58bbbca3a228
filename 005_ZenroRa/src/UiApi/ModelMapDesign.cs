/*
 * Wraps the model map design endpoints under /api/ui/modelMap. Get uses GET with no body. Refresh,
 * save and delete POST the caller's UiObject, and open POSTs a ReportObject built from a name and
 * one model. All of them return the UiObject from ApiHelper.Execute.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
    class ModelMapDesign
    {
        public static UiObject GetModelMapRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMap/get", "GET", authToken);
        }

        public static UiObject GetModelMap(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMap/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveModelMap(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMap/save", "POST", authToken, requestObject);
        }

        public static UiObject DeleteModelMap(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMap/delete", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Builds the same request shape as the formula designer's open call: name is sName and
        /// params["models"] is a one-item list holding sModel, so each call opens the map of a
        /// single model.
        /// </summary>
        internal static UiObject OpenModelMap(string applicationUrl, string authToken, string sName, string sModel)
        {
            var reportObject = new ReportObject();
            List<string> models = new List<string>();
            models.Add(sModel);
            reportObject.name = sName;
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("models", models);
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMap/open", "POST", authToken, reportObject);
        }
    }
}
