/*
 * Sends ad hoc model and formula design requests to the server. Each method replaces the report
 * object's params with one placeholder-keyed entry, POSTs the whole object through
 * ApiHelper.Execute, and returns the server's UiObject reply.
 */
using System.Collections.Generic;
using ExcelShared.RangeProcessor;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi {
    class AdhocModelingApi {
        public static UiObject FilterModel(string applicationUrl, string authToken, UiObject reportObject, int selectedRow, int selectedColumn) {
            var cell = new GridCell() { C = selectedColumn, R = selectedRow };

            // A new dictionary discards any params set earlier, so only the selected cell is sent,
            // and the caller's reportObject keeps this change after the call.
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{SELECTED_CELL}", cell);

            UiObject filteredModel = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/adhocModelDesign/filter", "POST", authToken, reportObject);

            return filteredModel;
        }

        public static UiObject SaveModel(string applicationUrl, string authToken, UiObject reportObject, string modelName) {
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{MODEL}", modelName);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/adhocModelDesign/save", "POST", authToken, reportObject);
        }

        public static UiObject SaveFormula(string applicationUrl, string authToken, UiObject reportObject, string formulaName) {
            // The formula name goes under "{NAME}", while a model name goes under "{MODEL}".
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{NAME}", formulaName);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/adhocFormulaDesign/save", "POST", authToken, reportObject);
        }
    }
}
