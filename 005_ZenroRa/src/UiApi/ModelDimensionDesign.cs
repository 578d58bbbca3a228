/*
 * Calls two parallel sets of server endpoints, dimensionSetup and attributeSetup, each with get,
 * refresh, save and delete. The get calls return the starting UiObject for a screen. The refresh,
 * save and delete calls post a UiObject back to the matching set. Each method's path is fixed, so
 * a dimension screen object belongs with the dimension methods and an attribute screen object with
 * the attribute methods.
 */
using System;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelDimensionDesign
    {
        #region "Common"
        public static UiObject GetModelDimensionRequest(String applicationUrl, String authToken)
        {
            var sResource= "/api/ui/dimensionSetup/get";
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + sResource, "GET", authToken);
            return uiObject;
        }

        /// <summary>
        /// Same as GetModelDimensionRequest, but against attributeSetup.
        /// </summary>
        public static UiObject GetModelAttributeRequest(String applicationUrl, String authToken)
        {
            var sResource = "/api/ui/attributeSetup/get";
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + sResource, "GET", authToken);
            return uiObject;
        }


        /// <summary>
        /// Despite the Get name, this posts the caller's screen object to refresh and returns the
        /// refreshed one.
        /// </summary>
        public static UiObject GetModelDimension(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dimensionSetup/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject GetModelAttribute(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/attributeSetup/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject SaveModelDimension(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dimensionSetup/save", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject SaveModelAttribute(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/attributeSetup/save", "POST", authToken, requestObject);
            return uiObject;
        }


        /// <summary>
        /// DeleteModelDimension and DeleteModelAttribute differ only in their endpoint path.
        /// </summary>
        public static UiObject DeleteModelDimension(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dimensionSetup/delete", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject DeleteModelAttribute(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/attributeSetup/delete", "POST", authToken, requestObject);
            return uiObject;
        }

        #endregion
    }
}
