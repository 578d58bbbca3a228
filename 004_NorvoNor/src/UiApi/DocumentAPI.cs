/*
 * Builds document upload and download requests against the server and runs them through
 * Utilities.ExecuteHttpRequestRaw, which returns the raw response. Each call first points the
 * shared static Utilities.BaseAddress at NeonGlobals.serverUrl, so whatever base address was set
 * before is replaced. Each call also sends NeonGlobals.authToken in the X-AUTH-TOKEN header.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace NorvoNor.UiApi
{
    public class DocumentAPI
    {
        /// <summary>
        /// Sends the file at sFilePath as a form part named "document", together with the document
        /// id, change id and repository type as separate request parameters.
        /// </summary>
        public static IRestResponse UploadDocumentFile(string sDocumentId, string sChangeId, string sFilePath, string sRepositoryType)
        {
            Utilities.BaseAddress = NeonGlobals.serverUrl;
            RestRequest oRestRequestPost = new RestRequest(Method.POST);

            oRestRequestPost.AddHeader("X-AUTH-TOKEN", NeonGlobals.authToken);
            oRestRequestPost.RequestFormat = DataFormat.Json;
            oRestRequestPost.Resource = "api/file/upload";
            oRestRequestPost.AddFile("document", sFilePath);
            oRestRequestPost.AddParameter("documentId", sDocumentId);
            oRestRequestPost.AddParameter("changeId", sChangeId);
            oRestRequestPost.AddParameter("repositoryType", sRepositoryType);

            return Utilities.ExecuteHttpRequestRaw(oRestRequestPost);
        }

        /// <summary>
        /// Uses a POST, not a GET: the document id goes in the params map of a UiObject JSON body,
        /// and the state, events and dirtyCells fields are sent as null.
        /// </summary>
        public static IRestResponse DownloadDocumentFile(string sDocumentId)
        {
            Utilities.BaseAddress = NeonGlobals.serverUrl;
            RestRequest oRestRequestPost = new RestRequest(Method.POST);

            oRestRequestPost.AddHeader("X-AUTH-TOKEN", NeonGlobals.authToken);
            oRestRequestPost.RequestFormat = DataFormat.Json;
            oRestRequestPost.Resource = "api/file/download";

            UiObject uiObject = new UiObject();
            uiObject.state = null;
            uiObject.events = null;
            uiObject.dirtyCells = null;
            uiObject.@params = new Dictionary<string, object>();
            uiObject.@params.Add("documentId", sDocumentId); 
            oRestRequestPost.AddJsonBody(uiObject);

            return Utilities.ExecuteHttpRequestRaw(oRestRequestPost);
        }

        public static Dictionary<string, object> GetProperties(string sDocumentId)
        {
            return new Dictionary<string, object>();
        }
    }
}
