/*
 * Looks up variable members and manages model variables. GetVariableMembersAsync uses the server
 * URL and token from NeonGlobals, while the other methods take them as arguments.
 */
namespace NorvoNor.UiApi
{
    #region Using Directives

    using RestSharp.Deserializers;
    using System.Collections.Generic;
    using System.Dynamic;

    using RestSharp;

    #endregion

	public class VariableMembersApi
    {
		/// <summary>
		/// The typed result of the member lookup: the model and dimension that were asked for, plus
		/// the variable/value pairs that were found.
		/// </summary>
		public class VariableMemberLookup
        {
            public string model { get; set; }
			public string dimension { get; set; }
            public List<VariableMember> members { get; set; }
        }


        public class VariableMember
        {
            public string variable { get; set; }
            public string value { get; set; }
        }


		/// <summary>
		/// Builds a body with "model" and "dimension" keys and passes it, together with a new
		/// AsyncState, to ApiHelper.ExecuteAsync. It returns that same AsyncState object, so the
		/// caller holds the state that was handed to the request.
		/// </summary>
		public static AsyncState<VariableMemberLookup> GetVariableMembersAsync(string sModel, string sDimension)
		{
            var bodyVal = new Dictionary<string, string>();
            bodyVal["model"] = sModel;
            bodyVal["dimension"] = sDimension;

            var returnVal = new AsyncState<VariableMemberLookup>();
			var targetUrl = NeonGlobals.serverUrl + "/api/variableLookup/get";
			ApiHelper.ExecuteAsync<VariableMemberLookup>(targetUrl, "POST", NeonGlobals.authToken, bodyVal, returnVal);

			return returnVal;
		}

		/// <summary>
		/// The overload without a request object sends a GET to the get endpoint. The overload with
		/// one posts it to refresh.
		/// </summary>
		public static UiObject GetModelVariables(string applicationUrl, string authToken)
		{
			string url = $"{applicationUrl}/api/variableLookup/ui/get";
			return ApiHelper.Execute<UiObject>(url, "GET", authToken);
		}

		public static UiObject GetModelVariables(string applicationUrl, string authToken, UiObject requestObject)
		{
			string url = $"{applicationUrl}/api/variableLookup/ui/refresh";
			return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
		}

		public static UiObject SaveModelVariables(string applicationUrl, string authToken, UiObject requestObject)
		{
			string url = $"{applicationUrl}/api/variableLookup/ui/save";
			return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
		}

        public static UiObject DeleteModelVariables(string applicationUrl, string authToken, UiObject requestObject)
        {
            string url = $"{applicationUrl}/api/variableLookup/ui/delete";
            return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
        }
    }
}
