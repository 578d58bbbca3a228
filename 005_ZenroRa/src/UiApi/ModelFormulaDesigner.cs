/*
 * Wraps the formula designer endpoints, each as a single ApiHelper.Execute call against
 * applicationUrl plus a fixed path. The get call is a GET without a body. Refresh, save, delete
 * and open are POSTs, and the first three send the caller's UiObject unchanged.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
    class ModelFormulaDesigner
    {
        public static UiObject GetModelFormulaRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/formulaDesigner/get", "GET", authToken);
        }

        public static UiObject GetFormula(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/formulaDesigner/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveFormula(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/formulaDesigner/save", "POST", authToken, requestObject);
        }

        public static UiObject DeleteFormula(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/formulaDesigner/delete", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Open sends a ReportObject instead of a UiObject: its name is sName and its params hold
        /// one key, "models", mapped to a list whose only entry is sModel, so sModel "Sales" gives
        /// models = ["Sales"].
        /// </summary>
        internal static UiObject OpenModelFormula(string applicationUrl, string authToken, string sName, string sModel)
        {
            var reportObject = new ReportObject();
            List<string> models = new List<string>();
            models.Add(sModel);
            reportObject.name = sName;
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("models", models);
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/formulaDesigner/open", "POST", authToken, reportObject);
        }
    }
}
