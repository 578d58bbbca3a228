/*
 * Wraps the load data screen. A GET returns the initial screen object, and the refresh, save and
 * delete calls post that object back and return the server's updated UiObject.
 */
using System;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelDataDesign
    {
        #region "Common"
        public static UiObject GetModelDataRequest(String applicationUrl, String authToken)
        {
            var sResource= "/api/ui/loadData/get";
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + sResource, "GET", authToken);
            return uiObject;
        }

        /// <summary>
        /// Despite the Get name, this posts to refresh and returns the reloaded screen for the
        /// given request object.
        /// </summary>
        public static UiObject GetModelData(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/loadData/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        /// <summary>
        /// Save sends the whole requestObject as the body.
        /// </summary>
        public static UiObject SaveModelData(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/loadData/save", "POST", authToken, requestObject);
            return uiObject;
        }


        public static UiObject DeleteModelData(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/loadData/delete", "POST", authToken, requestObject);
            return uiObject;
        }
        #endregion
    }
}
