/*
 * Wraps the source data load screens through ApiHelper and uploads a data file through RestSharp
 * directly. The get, refresh and save calls follow the usual pattern of a GET, or a POST with a
 * UiObject. The upload builds its own request with a file part and returns the raw response body
 * as a string.
 */
using NorvoNor.UiApi;
using RestSharp;

namespace ZenroRa.UiApi
{
    class SourceDataLoadAPI
    {
        public static UiObject GetSourceDataLoad(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/sourceDataLoad/ui/get", "GET", authToken);
        }

        public static UiObject RefreshSourceDataLoad(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/sourceDataLoad/ui/refresh", "POST", authToken, requestObject);
        }

        public static UiObject SaveSourceDataLoad(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/sourceDataLoad/ui/save", "POST", authToken, requestObject);
        }

        public static string SaveSourceDataLoadFile(string sAppURL, string sAuthToken, string sModel, bool bHeader, string sSeparator, string sFilePath)
        {
            Utilities.BaseAddress = sAppURL;
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("X-AUTH-TOKEN", sAuthToken);
            request.RequestFormat = DataFormat.Json;
            request.Resource = "api/sourceDataLoad/upload";
            // AddFile reads the file at sFilePath into the form field "file", and the model,
            // header and separator values go with it as request parameters.
            request.AddFile("file", sFilePath);
            request.AddParameter("model", sModel);
            request.AddParameter("header", bHeader);
            request.AddParameter("separator", sSeparator);
            IRestResponse response = Utilities.ExecuteHttpRequestRaw(request);
            return response.Content;
        }
    }
}
