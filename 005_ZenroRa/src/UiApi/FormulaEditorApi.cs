/*
 * Loads the formula list for one model and saves an edited list back. Both use the same
 * formulaEditor path, distinguished only by the HTTP method.
 */
using System;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class FormulaEditorApi
    {
        public static UiObject GetFormulaList(String applicationUrl, String authToken, String modelName)
        {
            // modelName is appended to the query string exactly as given.
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/formulaEditor?model=" + modelName, "GET", authToken);
            return uiObject;
        }

        public static UiObject SaveFormulaList(String applicationUrl, String authToken, UiObject formulaEditorObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/formulaEditor", "POST", authToken, formulaEditorObject);
            return uiObject;
        }
    }
}
