/*
 * Collects account, access key, group, tenant and support user calls. Nearly every method is one
 * ApiHelper.Execute call on applicationUrl with a fixed path: a GET without a body for fetching,
 * or a POST with the caller's UiObject for saving. GetUserInfo reads a typed UiUser, and
 * ChangeUserTenant takes its URL and token from NeonGlobals instead of from parameters.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class UserManager
    {
        /// <summary>
        /// Sent with the client version headers, which ApiHelper adds only when the caller asks for
        /// them.
        /// </summary>
        public static UiUser GetUserInfo(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiUser>(applicationUrl + @"/api/security/user", "GET", authToken, bSendClientVersion: true); 
        }

        /// <summary>
        /// Wraps the tenant code in a UiTenant body; the response is read as a string and
        /// discarded.
        /// </summary>
        public static void ChangeUserTenant(string sTenant)
        {
            var tenant = new UiTenant();
            tenant.tenant = sTenant;
            ApiHelper.Execute<string>(NeonGlobals.serverUrl + @"/api/security/switchTenant", "POST", NeonGlobals.authToken, tenant);
        }

        /// <summary>
        /// Uses the same /api/ui/user/get path as UserEditorAPI.GetUserList.
        /// </summary>
        public static UiObject GetUser(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/get", "GET", authToken);
        }

        /// <summary>
        /// Uses the same save path as UserEditorAPI.SaveUserList, but this method returns the
        /// response as a UiObject.
        /// </summary>
        public static UiObject SaveUser(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/save", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Access tokens here live under /api/accessToken/ui, separate from the access key calls
        /// below, which live under /api/ui/user.
        /// </summary>
        public static UiObject GetAccessToken(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/accessToken/ui/get", "GET", authToken);
        }

        public static UiObject SaveAccessToken(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/accessToken/ui/save", "POST", authToken, requestObject);
        }

        /// <summary>
        /// The access key fetch uses accessKey with GET, and the refresh posts to refreshAccessKey.
        /// </summary>
        public static UiObject GetAccessTokenGenerateRemove(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/accessKey", "GET", authToken);
        }

        public static UiObject RefreshAccessTokenGenerateRemove(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/refreshAccessKey", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Generation and removal POST the caller's request to saveAccessKey and deleteAccessKey
        /// respectively, each returning the response UiObject.
        /// </summary>
        public static UiObject GenerateAccessToken(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/saveAccessKey", "POST", authToken, requestObject);
        }

        public static UiObject RemoveAccessToken(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/deleteAccessKey", "POST", authToken, requestObject);
        }

        /// <summary>
        /// The group and user-group pairs each fetch by GET and save by POST with the caller's
        /// request.
        /// </summary>
        public static UiObject GetGroup(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/group/get", "GET", authToken);
        }

        public static UiObject SaveGroup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/group/save", "POST", authToken, requestObject);
        }

        public static UiObject GetUserGroup(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/userGroup/get", "GET", authToken);
        }

        public static UiObject SaveUserGroup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/userGroup/save", "POST", authToken, requestObject);
        }

        /// <summary>
        /// The CPM settings pair uses /api/tenants/refresh and /api/tenants/save, while
        /// RefreshCPMFormula reads /api/ui/download/formulas.
        /// </summary>
        public static UiObject RefreshCPMSettings(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/tenants/refresh", "GET", authToken);
        }

        public static UiObject RefreshCPMFormula(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/download/formulas", "GET", authToken);
        }
        public static UiObject SaveCPMSettings(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/tenants/save", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Tenant admin get and save share /api/admin/tenants and differ only by verb.
        /// </summary>
        public static UiObject RefreshTenantAdmin(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/tenants", "GET", authToken);
        }

        public static UiObject SaveTenantAdmin(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/tenants", "POST", authToken, requestObject);
        }

        /// <summary>
        /// New-tenant fetch and save likewise share /api/admin/newTenant: a GET without a body
        /// versus a POST with the request.
        /// </summary>
        public static UiObject NewAppTenantAdmin(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/newTenant", "GET", authToken);
        }

        public static UiObject SaveNewAppTenantAdmin(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/newTenant", "POST", authToken, requestObject);
        }

        /// <summary>
        /// ConfirmDeleteApp and DeleteApp share /api/admin/deleteTenant. This method POSTs the
        /// request body, while DeleteApp below sends a GET with no body.
        /// </summary>
        internal static UiObject ConfirmDeleteApp(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/deleteTenant", "POST", authToken, requestObject);
        }

        internal static UiObject DeleteApp(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/deleteTenant", "GET", authToken);
        }

        /// <summary>
        /// Support user fetch and save share /api/admin/supportUser, while deletion goes to its own
        /// deleteSupportUser path.
        /// </summary>
        public static UiObject RefreshSuportUser(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/supportUser", "GET", authToken);
        }

        public static UiObject SaveSuportUser(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/supportUser", "POST", authToken, requestObject);
        }

        public static UiObject DeleteSuportUser(string applicationUrl, string authToken, UiObject requestObject)
        {           
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/admin/deleteSupportUser", "POST", authToken, requestObject);
        }
    }
}
