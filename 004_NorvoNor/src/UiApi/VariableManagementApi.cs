/*
 * Wraps the variable-setup endpoints: it reads the variables UI, reads and bulk-saves variable
 * metadata, and refreshes and saves the UI object. Each method builds its URL from the given
 * application URL, sends the caller's token through ApiHelper.Execute and returns the deserialized
 * result. The metadata calls exchange a VariableMetaData, and the UI calls exchange a UiObject.
 */
using RestSharp;

namespace NorvoNor.UiApi
{
    public class VariableManagementApi
    {
        public static UiObject GetVariables(string applicationUrl, string authToken)
        {
            string url = $"{applicationUrl}/api/variableSetup/ui/get";
            return ApiHelper.Execute<UiObject>(url, "GET", authToken);
        }
        /// <summary>
        /// Posts the metadata and returns the response as a string rather than as a typed object.
        /// </summary>
        public static string BulkSaveVariables(string applicationUrl, string authToken, VariableMetaData requestObject)
        {
            string url = $"{applicationUrl}/api/variableSetup/ui/save/varMetaData";
            return ApiHelper.Execute<string>(url, "POST", authToken, requestObject);
        }
        
        /// <summary>
        /// This is a read, but it uses POST so that the VariableMetaData request can go in the
        /// body.
        /// </summary>
        public static VariableMetaData GetVariableMetaData(string applicationUrl, string authToken, VariableMetaData requestObject)
        {
			string url = $"{applicationUrl}/api/variableSetup/ui/get/varMetaData";
			return ApiHelper.Execute<VariableMetaData>(url, "POST", authToken, requestObject, true);
		}

		public static UiObject RefreshVariables(string applicationUrl, string authToken, UiObject requestObject)
		{
			string url = $"{applicationUrl}/api/variableSetup/ui/refresh";
			return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
		}

		public static UiObject SaveVariables(string applicationUrl, string authToken, UiObject requestObject)
		{
			string url = $"{applicationUrl}/api/variableSetup/ui/save";
			return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
		}
    }
}
