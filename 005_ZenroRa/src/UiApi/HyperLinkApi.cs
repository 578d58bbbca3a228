/*
 * Posts the request parameters with the auth token to the application's UI item-open endpoint and
 * returns the reply as a UiObject.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
	public class HyperLinkApi
	{
		public static UiObject GetUiObjectByParams(string applicationUrl, string authToken, Dictionary<string, object> requestParams)
		{
			return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/item/open", "POST", authToken, requestParams, false);
		}
	}
}
