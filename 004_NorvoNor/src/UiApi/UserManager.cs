namespace NorvoNor.UiApi {
    #region Using Directives


    #endregion

    /// <summary>
    /// Manages all user related actions
    /// </summary>
    internal class UserManager {

        /// <summary>
        /// Gets the user info.
        /// </summary>
        /// <returns>The user info.</returns>
        /// <param name="applicationUrl">Application URL.</param>
        /// <param name="authToken">Auth token.</param>
        public static UiUser GetUserInfo (string applicationUrl, string authToken) {
            // The final true is passed through to ApiHelper.Execute; the path is appended as-is,
            // so applicationUrl should not end with a slash.
            return ApiHelper.Execute<UiUser> (applicationUrl + "/api/security/user",
                "GET",
                authToken,
                true);
        }
    }
}
