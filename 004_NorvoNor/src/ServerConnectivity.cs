/*
 * Tracks and changes the server login state, which is held in NeonGlobals and mirrored in
 * persisted options. IsConnected loads the stored token, session and feature settings into the
 * globals once, guarded by m_bRegistryRead, and then judges the connection from the token and web
 * session. DoLogin, Connect and Disconnect change that state through the login dialog and a server
 * logout call. ResetConnectionState clears the token in memory and in storage and resets the
 * guard, so the next IsConnected reloads and finds no token. The web exception handlers show the
 * server's message, reset state on authorization failures, and can reconnect and repeat a request
 * once.
 */
using NorvoNor.Helpers;
using NorvoNor.Hooks;
using NorvoNor.UI.Comments;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using NorvoNor.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorvoNor
{
    public class ServerConnectivity
    {
        /// <summary>
        /// Always true, so every branch guarded by this property runs: the token and settings are
        /// always persisted and read back.
        /// </summary>
        public static bool SaveTokenOnExit
        {
            get { return true;  } // Save Registry token always to avoid asking web authentication all the time
        }

        /// <summary>
        /// Persists the API URL and token. ResetConnectionState calls it with empty strings, which
        /// IsConnected then treats as having no stored login.
        /// </summary>
        public static void SaveRegistryTokenInfo( string sAuthToken = "", string  sAPIUrl = "" )
        {            
            if (SaveTokenOnExit)
            {
                OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginURL, sAPIUrl);
                OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginSSOToken, sAuthToken);
            }
        }

        /// <summary>
        /// Toggles login. When connected it asks whether to log off and then disconnects; otherwise
        /// it connects. Returns true only when a new connection exists afterwards, so a completed
        /// logoff, a declined prompt or any caught error all yield false.
        /// </summary>
        public static bool DoLogin()
        {
            bool bSuccessfulConnect = false;

            try
            {
                bool bWasConnected = IsConnected();
                if (bWasConnected)
                {
                    if(!UserNotification.Confirm(NorvoNor.Properties.Resources.Logoff_Confirm))
                    {
                        // Declining the prompt leaves the session intact. The empty exception only
                        // jumps to the catch, which logs it, and the method returns false.
                        throw new Exception("");
                    }
                    Disconnect();
                }
                else
                {
                    // Holding Ctrl while logging in clears the remembered SSO URL both in memory
                    // and in storage, so the dialog does not reuse it.
                    if (HooksImpl.IsKeyDown(Keys.ControlKey))
                    {
                        NeonGlobals.SSOUrl = "";
                        OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginSSOURL, "");
                    }
                    Connect();
                }
                // cannot check connect error here because connect is aynchronously executed, so we rely on isconnected.
                bSuccessfulConnect = IsConnected();

                // if we were not connected before but connect succeeded, then it was a connect, otherwise disconnect
                if (!bWasConnected & bSuccessfulConnect)
                {
                    // Login hooks run only on a transition from disconnected to connected.
                    NorvoNorCF.Get.OnLogin();
                    CommentsHost.OnConnect(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), LogLevel.Error);
            }

            return bSuccessfulConnect;
        }

        /// <summary>
        /// Guards the one-time load in IsConnected. ResetConnectionState and ForceReconnect clear
        /// it to force a reload.
        /// </summary>
        static bool m_bRegistryRead = false;

        /// <summary>
        /// On the first call after a reset, loads the persisted settings into NeonGlobals. It then
        /// returns true when both the token and the web session are non-blank. With
        /// bProbeCachedInfo it also needs the dialog to report an earlier connection, or a Connect
        /// with the stored token and URL to succeed. Because of short-circuiting, that server call
        /// happens only when probing and not yet connected once.
        /// </summary>
        public static bool IsConnected(bool bProbeCachedInfo=false)
        {
            // only needs to read once, only after a registry token reset, the state can change again
            if (m_bRegistryRead == false)
            {
                // The flag is set before any reads, so a parse failure below (int.Parse) is not
                // retried on the next call.
                m_bRegistryRead = true;
                // New Browser Control prerequisite - EBR needs to be enabled for Spotlight supervisor.
                string sManageEBR = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.NewBrowserControlEnabledAtMachine);
                // An empty option leaves the global as it was. Any value other than exactly "True"
                // turns it off.
                if (sManageEBR.Length > 0)
                {
                    NeonGlobals.IsNewBrowserControlEnabledAtMachine = sManageEBR == "True"; /*at global level*/
                }

                string sWebview2HelpUrl = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.Webview2HelpUrl);
                if (!string.IsNullOrEmpty(sWebview2HelpUrl))
                {
                    NeonGlobals.Webview2HelpUrl = sWebview2HelpUrl; /*at global level*/
                }
                // Read Excel settings from registry
                NeonGlobals.excelSettings = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ExcelSettings));
               
                // Unlike the optional reads above, this is always overwritten: anything other than
                // "True", including an empty value, sets it to false.
                NeonGlobals.EnableFIPSEncryption = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableFIPSEncryption) == "True"; /*at global level*/

                string sAuthToken = string.Empty;   // by default
                string sAPIURL = string.Empty;      // by default

                if (SaveTokenOnExit)
                {
                    sAuthToken = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginSSOToken);
                    sAPIURL = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginURL);
                }
                // The session globals are loaded only when both a token and a URL were stored.
                // Otherwise they keep their current values; after a reset the token stays null, so
                // the method reports disconnected.
                if (sAuthToken.Length != 0 && sAPIURL.Length != 0)
                {
                    NeonGlobals.authToken = sAuthToken;
                    NeonGlobals.serverUrl = sAPIURL;
                    NeonGlobals.SSOUrl = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ModelingWebURL);
                    // if Spotlight.Net is hidden, it has not saved this information before, instead, it asks for it during first login
                    NeonGlobals.userName = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginUserName);
                    NeonGlobals.userRole = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginRole);
                    NeonGlobals.userRoleDescription = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginRoleDescription);
                    NeonGlobals.userGroups = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginGroups);
                    // An empty or non-boolean tenant-admin entry is treated as false.
                    bool bTenantAdmin;
                    Boolean.TryParse(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginTenantAdmin), out bTenantAdmin);
                    NeonGlobals.userTenantAdmin = bTenantAdmin;
                    NeonGlobals.requestAutoRetry = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.RequestAutoRetry) == "True";
                    NeonGlobals.webSession = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginWebSession);
                    NeonGlobals.cookieData = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.CookieData);
                    // ModelingWebURL takes precedence, and LoginSSOURL is only the fallback when
                    // it is empty.
                    if (NeonGlobals.SSOUrl.Length == 0)
                    {
                        NeonGlobals.SSOUrl = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginSSOURL);
                    }

                    // read tenants
                    NeonGlobals.tenants = null;
                    string sTenants = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginTenants);
                    // An empty stored list leaves tenants null rather than an empty list.
                    // Otherwise, for example, two names joined by the separator give a two-item
                    // list.
                    if(sTenants.Length>0)
                    {
                        NeonGlobals.tenants = sTenants.Split(NeonGlobals.GetTenantListSeparator()).ToList();
                    }
                    NeonGlobals.selectedTenant = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginSelectedTenant);
                    NeonGlobals.adhocTabColor = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.OptionAdhocTabColor);
                    NeonGlobals.reportTabColor = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.OptionReportTabColor);
                    NeonGlobals.modelTabColor = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.OptionsModelTabColor);
                    // Always true, so these feature settings are read whenever a stored login
                    // exists. Each flag is on only for the exact string "True".
                    if (SaveTokenOnExit)
                    {
                        NeonGlobals.excelReporting = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ExcelFormulaBasedReportingEnabled) == "True"; /*at user level*/
                        NeonGlobals.excelReportingSaveData = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ExcelFormulaBasedReportingSaveEnabled) == "True"; /*at user level*/
                        NeonGlobals.excelReportingDisplayBlankCellsWithZeros = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ExcelReportingDisplayBlankCellsWithZeros) == "True";
                        NeonGlobals.enableZoomInDataLeafLevels = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableZoomInDataLeafLevels) == "True"; /*at global level*/
                        NeonGlobals.saveWithoutRefreshEnabled = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.SaveWithoutRefreshEnabled) == "True";
                        NeonGlobals.enableDapMultiselectPov = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.enableDapMultiselectPov) == "True";
                        NeonGlobals.enableDisplayViewProps = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.enableDisplayViewProps) == "True";
                        NeonGlobals.enableDapAdhocAxisApi = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.enableDapAdhocAxisApi) == "True";
                        NeonGlobals.modelSeparateTabsEnabled = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ModelSeparateTabsEnabled) == "True";
                        NeonGlobals.NewPOVFilterEnabled = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.NewPOVFilterEnabled) == "True";
                        NeonGlobals.EnableVariableManagement = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableVariableManagement) == "True";
                        NeonGlobals.EBRDataCellDropdownEnabled = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EBRDataCellDropdownEnabled) == "True";
                        NeonGlobals.EnableVersionedHierarchyManagement = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableVersionedHierarchyManagement) == "True";
                        NeonGlobals.EnableChunkingOptimization = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableChunkingOptimization) == "True";
                        NeonGlobals.EnableMultiCascadeBlocks = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableMultiCascadeBlocks) == "True";
                        string sChunkSize = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ChunkSize);
                        // An empty value falls back to the default. A non-numeric value makes
                        // int.Parse throw; the exception reaches the caller and the settings after
                        // this line stay unread.
                        NeonGlobals.ChunkSize = string.IsNullOrEmpty(sChunkSize) ? NeonGlobals.DEFAULT_CHUNKSIZE : int.Parse(sChunkSize);

                        string sEbrPerfChunkSize = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EbrPerf_ChunkSize);
                        NeonGlobals.EbrPerf_ChunkSize = string.IsNullOrEmpty(sEbrPerfChunkSize) ? NeonGlobals.DEFAULT_EBRPERF_CHUNKSIZE : int.Parse(sEbrPerfChunkSize);
                       
                        // TryParse writes straight into the global. An empty or non-numeric value,
                        // for example "abc", gives -1.
                        if (!int.TryParse(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ProgressBarDelay), out NeonGlobals.iProgressBarDelay))
                            NeonGlobals.iProgressBarDelay = -1;

                        string noOfConcurrentCalls = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.MaxNoOfConcurrentAPICalls);
                        // Both concurrency limits default to DefaultPersistentConnectionLimit when
                        // unset.
                        NeonGlobals.MaxNoOfConcurrentAPICalls = string.IsNullOrEmpty(noOfConcurrentCalls) ? NeonGlobals.DefaultPersistentConnectionLimit : int.Parse(noOfConcurrentCalls);

                        string ebrNoOfConcurrentCalls = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EbrPerf_MaxNoOfConcurrentAPICalls);
                        NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls = string.IsNullOrEmpty(ebrNoOfConcurrentCalls) ? NeonGlobals.DefaultPersistentConnectionLimit : int.Parse(ebrNoOfConcurrentCalls);

                        NeonGlobals.EnableAxisQueryApiForEbr = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableAxisQueryApiForEbr) == "True";
                        // Sets the process-wide limit on outgoing HTTP connections from whichever
                        // API path is enabled. ParseWebException can later switch it back to the
                        // general limit.
                        if (NeonGlobals.EnableAxisQueryApiForEbr)
                        {
                            System.Net.ServicePointManager.DefaultConnectionLimit = NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls;
                        }
                        else
                        {
                            System.Net.ServicePointManager.DefaultConnectionLimit = NeonGlobals.MaxNoOfConcurrentAPICalls;
                        }
                        Logger.Log("IsEnabledAxisQueryApiForEbr: " + NeonGlobals.EnableAxisQueryApiForEbr + ":: Max no. of conncurrent ÁPI Calls: " + ServicePointManager.DefaultConnectionLimit, LogLevel.Application);
                    }
                }
            }

            // we are connected if we have user data and we are connected to the server
            return
                (String.IsNullOrWhiteSpace(NeonGlobals.authToken) == false
                && String.IsNullOrWhiteSpace(NeonGlobals.webSession) == false
                && (!bProbeCachedInfo || SSOLoginDlg.IsConnectedOnce() || SSOLoginDlg.Connect(NeonGlobals.authToken, NeonGlobals.serverUrl, true) == SSOLoginDlg.ConnectStatus.Successful)
                );
        }

        static SSOLoginDlg m_ssoLoginDlg = null;

        /// <summary>
        /// With the check on, the dialog opens only when the probing IsConnected fails. Passing
        /// false, as the retry path does, always opens it. Any dialog held in m_ssoLoginDlg is
        /// closed first. The result reflects the token and web session in the globals after the
        /// dialog returns.
        /// </summary>
        public static bool Connect(bool bCheckExistingConnectionStatus = true)
        {
            // new approach: close existing sso connection box if not needed by redundant registry token check (e.g. nn1.5.1 drop on neon1.4.1)
            if (!bCheckExistingConnectionStatus || !IsConnected(true))
            {
                if (m_ssoLoginDlg != null)
                {
                    m_ssoLoginDlg.Close();
                }

                SSOLoginDlg loginDlg = new SSOLoginDlg();
                // ShowDialog blocks until the login dialog closes.
                loginDlg.ShowDialog();
            }
            NorvoNorCF.Get.RibbonInvalidate();
            return IsConnected();
        }

        public static void Disconnect()
        {
            // Does nothing when already disconnected.
            if (!IsConnected())
                return;

            // deletes login info and destroys server resources
            try
            {
                // Logs out on the server. A failure here is only logged, and local state is
                // cleared regardless.
                ApiHelper.Execute<string>(NeonGlobals.serverUrl + "/api/login", "DELETE", NeonGlobals.authToken, false);
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
            }
            ResetConnectionState(true);
        }

        /// <summary>
        /// Clears the process cookies, the in-memory token and URL, and the stored token before it
        /// clears m_bRegistryRead. The next IsConnected reload therefore finds empty storage and
        /// leaves the token null. Passing false for bResetRibbonMenus lets the retry path keep the
        /// ribbon until it knows whether the user or server changed.
        /// </summary>
        public static void ResetConnectionState(bool bResetRibbonMenus)
        {
            // set web session to be invalid / logged out
            SSOLoginDlg.ClearProcessCookies();
            NeonGlobals.authToken = null;
            NeonGlobals.serverUrl = null;
            // clear registry tokens
            SaveRegistryTokenInfo("","");
            if (bResetRibbonMenus)
            {
                ResetRibbonMenus();
            }
            m_bRegistryRead = false;
            CommentsHost.OnConnect(false);
            NorvoNorCF.Get.OnLogoff();
        }

        public static void ResetRibbonMenus()
        {
	        NeonGlobals.ResetOnDisconnect();
            NorvoNorCF.Get.RibbonInvalidate();
        }

        /// <summary>
        /// Computed lazily, once, by InheritAPIToken; null means the answer is not decided yet.
        /// </summary>
        static bool? m_bInheritAPIToken = null;

        // if there is an exception while contacting the server, we are logging off
        public static bool IsConnectionTransportException(Exception oEx)
        {
            // Returns true for an IOException and for any WebException, except one whose response
            // status is 401, 404, 408, 407, 500 or 412. Every other exception gives false. For
            // example, a 503 response or a WebException with no response gives true.
            if (oEx is IOException)
            {
                return true;
            }

            WebException we = oEx as WebException;
            if (we != null)
            {
                if (we.Response != null)
                {
                    HttpStatusCode status = ((HttpWebResponse)we.Response).StatusCode;
                    if (
                        status == HttpStatusCode.Unauthorized
                        || status == HttpStatusCode.NotFound
                        || status == HttpStatusCode.RequestTimeout
                        || status == HttpStatusCode.ProxyAuthenticationRequired
                        || status == HttpStatusCode.InternalServerError // prob GATEWAY needs to be authenticated
                        || status == HttpStatusCode.PreconditionFailed
                        )
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the error to the user and always ends by throwing an exception with an empty
        /// message, which tells callers the user was already informed. With no response, such as a
        /// connection failure, state is reset unconditionally; with a response, only a 401 resets
        /// it.
        /// </summary>
        public static void HandleWebException4AsyncExecute(WebException we)
        {
            string sMessage = string.Format(Resources.ServerConnectivity_HandleWebException4Execute_Please_contact_administrator___0_, we.Message);
            string sDownloadMessage = "";
            if (we.Response == null)
            {
                // details would be shown by default
                UserNotification.ShowMessage(sMessage, null, false);
                ResetConnectionState(true);
            }
            else
            {
                bool bUnauthorized = false, bRetryRequest = false;
                // ParseWebException may replace the message and set the download link and the
                // unauthorized flag.
                ParseWebException(we, ref sMessage, ref sDownloadMessage, ref bUnauthorized, ref bRetryRequest);

                //details would be shown by default
                if (string.IsNullOrWhiteSpace(sDownloadMessage))
                {
                    UserNotification.ShowMessage(sMessage, null, false);
                }
                else
                {
                    // details would be shown by default
                    UserNotification.ShowDownloadMessage(sMessage, sDownloadMessage);
                }

                if (bUnauthorized)	// broke connection, cleared credentials
                    ResetConnectionState(true);
            }

            // we already informed the user, prevent the other handler from informing about the same by sending empty message
            throw new Exception("");


        }


        /// <summary>
        /// Reports errors the same way as the async variant. On a 401 with
        /// bRetryOnConnectivityException, it also clears the session and reopens the login dialog.
        /// If the same user then reconnects to the same server and bSendClientVersion is false, it
        /// returns the result of repeating the request with the new token. Every other path ends in
        /// the empty-message exception.
        /// </summary>
        public static T HandleWebException4Execute<T>(WebException we, string url, string method, string model, object body, bool bRetryOnConnectivityException, bool bSendClientVersion) where T : class
        {
            string sMessage = string.Format(Resources.ServerConnectivity_HandleWebException4Execute_Please_contact_administrator___0_, we.Message);
            string sDownloadMessage = "";
            if (we.Response == null)
            {
                // details would be shown by default
                UserNotification.ShowMessage(sMessage, null, false);
                ResetConnectionState(true);
            }
            else
            {
                bool bUnauthorized = false, bRetryRequest = false;
                ParseWebException(we, ref sMessage, ref sDownloadMessage, ref bUnauthorized, ref bRetryRequest);

                //details would be shown by default
                if (string.IsNullOrWhiteSpace(sDownloadMessage))
                {
                    UserNotification.ShowMessage(sMessage, null, false);
                }
                else
                {
                    // details would be shown by default
                    UserNotification.ShowDownloadMessage(sMessage, sDownloadMessage);
                }

                if (bUnauthorized && bRetryOnConnectivityException)	// broke connection, cleared credentials
                {
                    // save server, user info to check if there is any change before and after login
                    String sOldUserName = NeonGlobals.userName; ;
                    String sOldServerUrl = NeonGlobals.serverUrl;

                    // Passing false keeps the ribbon menus until the outcome of the new login is
                    // known.
                    ResetConnectionState(false);
                    // Passing false skips the probe and always shows the login dialog.
                    if (Connect(false))
                    {
                        // some errors like internal server error needs to turn off client version header, mostly Axis Query API issues
                        if (sOldUserName == NeonGlobals.userName && sOldServerUrl == NeonGlobals.serverUrl && !bSendClientVersion)
                        {
                            // Repeats the original request with the fresh token.
                            return ApiHelper.Execute<T>(url, method, NeonGlobals.authToken, model, body, false, false, false);
                        }
                        else
                        {
                            // A different user or server, or a request sent with the client
                            // version, is not repeated. The ribbon menus are reset instead, and
                            // the empty-message exception follows.
                            ResetRibbonMenus();
                        }
                    }
                    else
                    {
                        // The reconnect failed, so state is fully reset, including the ribbon
                        // menus.
                        ResetConnectionState(true);
                    }
                }
            }

            // we already informed the user, prevent the other handler from informing about the same by sending empty message
            throw new Exception("");
        }

        private static string ERROR_CODE_AXIS_QUERY_EBR_API = "1097";
        private static string ERROR_MESSAGE_AXIS_QUERY_EBR_API = "Error while fetching data from Axis Based Query API for EBR";
        /// <summary>
        /// Reads the HTTP status from the response, so callers must pass a WebException with a
        /// non-null Response. Only 401, 404 and 412 change the outputs; other statuses leave the
        /// preset message.
        /// </summary>
        public static void ParseWebException(WebException we, ref string message, ref string sDownloadMessage, ref bool bUnauthorized, ref bool bRetryRequest )
        {
            switch (((HttpWebResponse)we.Response).StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    message = NorvoNor.Properties.Resources.ServerConnectivity_HandleWebException4Execute_Session_expired__Login_is_required_;
                    bUnauthorized = true;
                    break;
                case HttpStatusCode.NotFound:
                    message = we.Message;
                    break;
                case HttpStatusCode.PreconditionFailed:
                    try
                    {
                        // The 412 body is expected to be a flat JSON object of strings, with a
                        // required message and an optional installUrl and errorCode. If the body
                        // fails to parse or lacks a message, the error is logged and the earlier
                        // message is kept.
                        Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(we.Response.GetResponseStream()).ReadToEnd());
                        message = dictionary["message"];
                        if (dictionary.ContainsKey("installUrl"))
                        {
                            sDownloadMessage = dictionary["installUrl"];
                        }
                        string errorCode = "";
                        if (dictionary.ContainsKey("errorCode"))
                        {
                            errorCode = dictionary["errorCode"];
                        }
                        // The axis query API is turned off only when it is enabled and both the
                        // code and the message match, case-insensitively. In that case the
                        // connection limit is restored, the choice is saved and bRetryRequest is
                        // set.
                        if (NeonGlobals.EnableAxisQueryApiForEbr && string.Equals(errorCode, ERROR_CODE_AXIS_QUERY_EBR_API, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(message, ERROR_MESSAGE_AXIS_QUERY_EBR_API, StringComparison.OrdinalIgnoreCase))
                        {
                            NeonGlobals.EnableAxisQueryApiForEbr = false;
                            System.Net.ServicePointManager.DefaultConnectionLimit = NeonGlobals.MaxNoOfConcurrentAPICalls;
                            Logger.Log("IsEnabledAxisQueryApiForEbr: " + NeonGlobals.EnableAxisQueryApiForEbr + ":: Max no. of conncurrent ÁPI Calls: " + ServicePointManager.DefaultConnectionLimit, LogLevel.Application);
                            OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.EnableAxisQueryApiForEbr, NeonGlobals.EnableAxisQueryApiForEbr.ToString());
                            bRetryRequest = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e, LogLevel.Error);
                    }                    
                    break;
            }
        }

        /// <summary>
        /// Clears the load guard so the persisted login is read again and probed against the
        /// server. If that fails, it falls back to the interactive DoLogin toggle.
        /// </summary>
        public static bool ForceReconnect()
        {
            m_bRegistryRead = false;
            return IsConnected(true) || DoLogin();
        }

        public static bool InheritAPIToken()
        {
            if (m_bInheritAPIToken == null)
            {
                m_bInheritAPIToken = false;
                // True when either InstanceHelper check passes. The answer is cached for the life
                // of the process.
                if (InstanceHelper.IsStartedBySpotlight() || InstanceHelper.IsFirstInstanceStartedByUser())
                {
                    m_bInheritAPIToken = true;
                }
            }
            return m_bInheritAPIToken.Value;
        }
    }
}
