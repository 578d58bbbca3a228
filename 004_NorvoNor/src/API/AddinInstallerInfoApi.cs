/*
 * Fetches the add-in release configuration with a GET to the server's addinRelease config
 * endpoint, using the server URL and token held in NeonGlobals.
 */
namespace NorvoNor.API
{
    #region Using Directives

    using System;

    using NorvoNor;
    using NorvoNor.UiApi;
    using NorvoNor.Models;

    #endregion

    /// <summary>
    /// Retrieves release information about the add-ins
    /// </summary>
    public class AddinInstallerInfoApi
	{
		public static AddinReleaseConfig GetAllAddinsInfo()
		{
			String url = NeonGlobals.serverUrl + "/api/addinRelease/config";
			return NorvoNor.UiApi.ApiHelper.Execute<AddinReleaseConfig>(url, "GET", NeonGlobals.authToken);
		}
	}
}
