/*
 * Calls the server's data source model screen endpoints for get, refresh, save, delete and clear,
 * each returning the deserialized UiObject. It also lists source model names. The GET calls need
 * only the URL and token, while the POST calls send the caller's UiObject as the body.
 */
using System;
using System.Collections.Generic;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class DataSourceModelAPI
    {
        public static UiObject GetDataSourceModel(String applicationUrl, String authToken) 
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/get", "GET", authToken);
            return uiObject;
        }

        public static UiObject RefreshDataSourceModel(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/refresh", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject SaveDataSourceModel(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/save", "POST", authToken, requestObject);
            return uiObject;
        }
        
        public static UiObject DeleteDataSourceModel(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/delete", "POST", authToken, requestObject);
            return uiObject;
        }

        /// <summary>
        /// Clear and delete use separate endpoints but take the same request shape.
        /// </summary>
        public static UiObject ClearDataSourceModel(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/clear", "POST", authToken, requestObject);
            return uiObject;
        }

        /// <summary>
        /// Unlike the other methods, this returns a plain list of strings from the base dataSource
        /// path instead of a screen UiObject.
        /// </summary>
        public static List<string> GetSourceModels(String applicationUrl, String authToken)
        {
            var uiObject = ApiHelper.Execute<List<string>>(applicationUrl + "/api/dataSource", "GET", authToken);
            return uiObject;
        }

    }
}
