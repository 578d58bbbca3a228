/*
 * Wraps the server's data source map endpoints: getting, refreshing, opening, saving and deleting
 * a map, and creating a model. Every method builds its URL from applicationUrl and returns the
 * deserialized UiObject. Refresh, save, delete and createModel post the caller's UiObject as the
 * body. Open builds its own request from a name and a model.
 */
using System;
using System.Collections.Generic;
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class DataSourceMapAPI
    {
        public static UiObject GetDataSourceMap(String applicationUrl, String authToken) 
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSourceMap/ui/get", "GET", authToken);
            return uiObject;
        }

        public static UiObject RefreshDataSourceMap(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSourceMap/ui/refresh", "POST", authToken, requestObject);
            return uiObject;
        }
        
        /// <summary>
        /// Open sends a ReportObject rather than a UiObject: the map name, plus a "models" param
        /// holding a one-element list with sModel.
        /// </summary>
        public static UiObject OpenDataSourceMap(String applicationUrl, String authToken, String sName, string sModel)
        {
            var globalParam = new ReportObject();
            var models = new List<String>();
            models.Add(sModel);
            globalParam.name = sName;
            globalParam.@params = new Dictionary<String, Object>();
            globalParam.@params.Add("models", models);            
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSourceMap/ui/open", "POST", authToken, globalParam);
            return uiObject;
        }

        public static UiObject SaveDataSourceMap(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSourceMap/ui/save", "POST", authToken, requestObject);
            return uiObject;
        }
        
        public static UiObject DeleteDataSourceMap(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSourceMap/ui/delete", "POST", authToken, requestObject);
            return uiObject;
        }

        /// <summary>
        /// Unlike the other methods in this class, this posts under the dataSource path rather than
        /// the dataSourceMap path.
        /// </summary>
        public static UiObject CreateModel(String applicationUrl, String authToken, UiObject requestObject)
        {
            var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/dataSource/ui/createModel", "POST", authToken, requestObject);
            return uiObject;
        }

    }
}
