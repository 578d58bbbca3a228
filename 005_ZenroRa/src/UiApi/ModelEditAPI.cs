/*
 * Reads and writes one model's editor screen at the modelEditor endpoint, with the model name
 * passed in the query string.
 */
using System;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelEditAPI
    {
        public static UiObject GetModel(String applicationUrl, String authToken, String modelName) {
            UiObject uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelEditor?model=" + modelName, "GET", authToken);
            return uiObject;
        }

        public static void SaveModel(String applicationUrl, String authToken, String modelName, UiObject modelObject) {
            // The response is read as a String and dropped, so nothing is returned to the caller.
            ApiHelper.Execute<String>(applicationUrl + "/api/ui/modelEditor?model=" + modelName, "POST", authToken, modelObject);
        }
    }
}
