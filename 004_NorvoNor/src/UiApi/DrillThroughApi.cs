/*
 * Posts the request object to the drill-through refresh endpoint and returns the server's
 * UiObject.
 */
namespace NorvoNor.UiApi
{
    public class DrillThroughApi
    {
		public static UiObject RefreshDrillThrough(string applicationUrl, string authToken, UiObject requestObject)
		{
			string url = $"{applicationUrl}/api/drillthrough/ui/refresh";
			return ApiHelper.Execute<UiObject>(url, "POST", authToken, requestObject);
		}
	}
}
