/*
 * Shows a login form that posts the typed user and password to the chosen server's login endpoint,
 * then passes the returned token to Connect. Connect is static and can also be called without the
 * form, for example with bSilent set. With the token it fetches the user's profile, copies it into
 * NeonGlobals and, through SaveSession, writes it to the stored options. The list of recent server
 * URLs makes a round trip: GetURLs reads it to fill the combo box, and SaveSession writes it back
 * with the URL just used moved to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using NorvoNor.UiApi;
using OptionKeys = NorvoNor.OptionsPersistence.OptionKeys;

namespace NorvoNor
{
    /// <summary>
    /// Login dialog: server URL, user and password. A successful login hands the token to Connect,
    /// which loads the user's profile into NeonGlobals and stores it in the options.
    /// </summary>
    public class SSOLoginDlg : Form
    {
        public enum ConnectStatus
        {
            Successful,
            Failed
        }

        /// <summary>
        /// Process-wide flag that IsConnectedOnce reports. Connect sets it only after the profile
        /// has been loaded and saved, and ClearProcessCookies resets it.
        /// </summary>
        private static bool m_bConnectedOnce = false;

        private ComboBox m_comboURL;
        private TextBox m_textUser;
        private TextBox m_textPassword;

        /// <summary>
        /// Builds the form in code as a two-column table of labels and inputs, with the button row
        /// spanning both columns.
        /// </summary>
        public SSOLoginDlg()
        {
            Text = Properties.Resources.Product_Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            m_comboURL = new ComboBox() { Width = 300 };
            // The combo offers every stored URL, but its text may be any typed address; OnLogin
            // reads Text, not the selected item.
            m_comboURL.Items.AddRange(GetURLs().ToArray());
            m_comboURL.Text = GetDefaultURL();
            // Prefills the user with the name from the current session, which Connect may have set
            // to the profile email.
            m_textUser = new TextBox() { Width = 300, Text = NeonGlobals.userName ?? "" };
            m_textPassword = new TextBox() { Width = 300, UseSystemPasswordChar = true };
            // DialogResult.None keeps a click, or Enter through AcceptButton, from closing the
            // form on its own. OnLogin sets OK only after Connect succeeds, so a failed login
            // leaves the form open for another try.
            Button btnLogin = new Button() { Text = "Login", DialogResult = DialogResult.None };
            Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnLogin.Click += OnLogin;

            TableLayoutPanel oLayout = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            oLayout.Controls.Add(new Label() { Text = "Server URL", AutoSize = true, Anchor = AnchorStyles.Left });
            oLayout.Controls.Add(m_comboURL);
            oLayout.Controls.Add(new Label() { Text = "User", AutoSize = true, Anchor = AnchorStyles.Left });
            oLayout.Controls.Add(m_textUser);
            oLayout.Controls.Add(new Label() { Text = "Password", AutoSize = true, Anchor = AnchorStyles.Left });
            oLayout.Controls.Add(m_textPassword);
            FlowLayoutPanel oButtons = new FlowLayoutPanel() { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            oButtons.Controls.Add(btnCancel);
            oButtons.Controls.Add(btnLogin);
            oLayout.Controls.Add(oButtons);
            oLayout.SetColumnSpan(oButtons, 2);
            Controls.Add(oLayout);

            AcceptButton = btnLogin;
            CancelButton = btnCancel;
        }

        private void OnLogin(object sender, EventArgs e)
        {
            try
            {
                string sAPIUrl = m_comboURL.Text.Trim().TrimEnd('/');
                UiLogin oLogin = new UiLogin() { username = m_textUser.Text.Trim(), password = m_textPassword.Text };
                // The name is stored before the request is sent. Because it is then non-empty,
                // Connect keeps it rather than replacing it with the profile email, unless the
                // user field was left blank.
                NeonGlobals.userName = oLogin.username;
                // No retry on a 401, so a wrong password does not open a second login dialog.
                string sAuthToken = ApiHelper.Execute<string>(sAPIUrl + "/api/login", "POST", string.Empty, string.Empty, oLogin, false).Replace("\"", string.Empty);
                // Connect is not silent here, so its failures are shown to the user. A null
                // profile returns Failed with no message, and the form simply stays open.
                if (Connect(sAuthToken, sAPIUrl, false) == ConnectStatus.Successful)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Errors from the login request land here, for example a rejected password. They
                // are shown with the form as owner, and the form stays open.
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Loads the user's profile with the token and makes it the session; bSilent only logs a
        /// failure instead of showing it.
        /// </summary>
        public static ConnectStatus Connect(string sAuthToken, string sAPIUrl, bool bSilent = false)
        {
            // Any exception in this block, including one from SaveSession, is logged and turns
            // into Failed. Globals already assigned before the exception keep their new values.
            try
            {
                // Uses the token to fetch the profile. A null result returns Failed before any
                // global is touched.
                UiUser oUser = ApiHelper.Execute<UiUser>(sAPIUrl + "/api/security/user", "GET", sAuthToken, string.Empty, null, false, true);
                if (oUser == null)
                {
                    return ConnectStatus.Failed;
                }

                NeonGlobals.authToken = sAuthToken;
                NeonGlobals.serverUrl = sAPIUrl;
                // The web session is the auth token itself; ClearProcessCookies can later drop it
                // while authToken stays set.
                NeonGlobals.webSession = sAuthToken;
                // An SSO URL that is already set is kept. Only an empty one takes the API URL.
                if (string.IsNullOrEmpty(NeonGlobals.SSOUrl))
                {
                    NeonGlobals.SSOUrl = sAPIUrl;
                }
                if (string.IsNullOrEmpty(NeonGlobals.userName))
                {
                    // The email is a fallback used only when no user name is known, for example
                    // after a silent Connect with nothing stored.
                    NeonGlobals.userName = oUser.email;
                }
                NeonGlobals.userRole = oUser.role;
                NeonGlobals.userRoleDescription = oUser.roleDescription;
                NeonGlobals.userGroups = oUser.groups;
                NeonGlobals.userTenantAdmin = oUser.sys;
                NeonGlobals.userAttributes = oUser.attributes;
                NeonGlobals.accessRestrictions = oUser.restrict;
                NeonGlobals.tenants = oUser.tenants;
                NeonGlobals.selectedTenant = oUser.tenant;
                NeonGlobals.requestAutoRetry = oUser.autoRetry;
                NeonGlobals.excelReporting = oUser.excelReporting;
                NeonGlobals.excelReportingSaveData = oUser.excelReportingSaveData;
                NeonGlobals.excelReportingDisplayBlankCellsWithZeros = oUser.excelReportingDisplayBlankCellsWithZeros;
                NeonGlobals.iProgressBarDelay = oUser.progressBarSetting;
                NeonGlobals.enableZoomInDataLeafLevels = oUser.enableZoomInDataLeafLevels;
                NeonGlobals.adhocTabColor = oUser.adhocTabColorHex;
                NeonGlobals.reportTabColor = oUser.reportTabColorHex;
                NeonGlobals.modelTabColor = oUser.modelTabColorHex;
                NeonGlobals.saveWithoutRefreshEnabled = oUser.saveWithoutRefreshEnabled;
                NeonGlobals.enableDapMultiselectPov = oUser.enableDapMultiselectPov;
                NeonGlobals.enableDisplayViewProps = oUser.enableDisplayViewProps;
                NeonGlobals.enableDapAdhocAxisApi = oUser.enableDapAdhocAxisApi;
                NeonGlobals.newEsmEnabled = oUser.newEsmEnabled;
                NeonGlobals.NewPOVFilterEnabled = oUser.newPOVFilterEnabled;
                NeonGlobals.modelSeparateTabsEnabled = oUser.modelSeparateTabsEnabled;
                NeonGlobals.EnableVariableManagement = oUser.enableVariableManagement;
                NeonGlobals.EBRDataCellDropdownEnabled = oUser.ebrDataCellDropdownEnabled;
                NeonGlobals.EnableChunkingOptimization = oUser.enableChunkingOptimization;
                NeonGlobals.ChunkSize = oUser.chunkSize;
                NeonGlobals.EnableReportOptimization = oUser.enableReportOptimization;
                NeonGlobals.addinReleaseConfig = oUser.addinReleaseConfig;
                NeonGlobals.EnableVersionedHierarchyManagement = oUser.enableVersionedHierarchyManagement;
                NeonGlobals.MaxNoOfConcurrentAPICalls = oUser.maxNoOfConcurrentAPICalls;
                NeonGlobals.excelSettings = oUser.excelSettings;
                NeonGlobals.EnableAxisQueryApiForEbr = oUser.isEnabledAxisQueryApiForEbr;
                NeonGlobals.EbrPerf_ChunkSize = oUser.ebrPerf_ChunkSize;
                NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls = oUser.ebrPerf_MaxNoOfConcurrentAPICalls;
                NeonGlobals.EnableMultiCascadeBlocks = oUser.enableMultiCascadeBlocks;
                // An empty help URL from the profile does not overwrite the one already held.
                if (!string.IsNullOrEmpty(oUser.Webview2HelpUrl))
                {
                    NeonGlobals.Webview2HelpUrl = oUser.Webview2HelpUrl;
                }
                // Caps concurrent HTTP connections per endpoint at the limit for whichever query
                // path is active. For example, with EnableAxisQueryApiForEbr true and
                // EbrPerf_MaxNoOfConcurrentAPICalls 8, the cap is 8 whatever
                // MaxNoOfConcurrentAPICalls says.
                System.Net.ServicePointManager.DefaultConnectionLimit = NeonGlobals.EnableAxisQueryApiForEbr ? NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls : NeonGlobals.MaxNoOfConcurrentAPICalls;

                // Saving comes before the flag is set, so a save that throws leaves
                // IsConnectedOnce false and Connect returns Failed.
                SaveSession();
                m_bConnectedOnce = true;
                return ConnectStatus.Successful;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
                if (!bSilent)
                {
                    UserNotification.ShowMessage(ex);
                }
            }
            return ConnectStatus.Failed;
        }

        /// <summary>
        /// Writes the session to the options that ServerConnectivity.IsConnected reads back.
        /// </summary>
        private static void SaveSession()
        {
            // Token and server URL go through ServerConnectivity. Everything else below goes
            // through OptionsPersistence.
            ServerConnectivity.SaveRegistryTokenInfo(NeonGlobals.authToken, NeonGlobals.serverUrl);
            List<string> listURLs = GetURLs();
            // Moves the current URL to the front of the list. With stored URLs a, b, c and server
            // b, the list written back is b, a, c, so GetDefaultURL's fallback picks b next time.
            listURLs.Remove(NeonGlobals.serverUrl);
            listURLs.Insert(0, NeonGlobals.serverUrl);
            // The same separator is used by GetURLs to split this list, so the two must agree.
            string sSeparator = NeonGlobals.GetTenantListSeparator().ToString();
            Dictionary<OptionKeys, object> mapOptions = new Dictionary<OptionKeys, object>()
            {
                { OptionKeys.LoginURLs, string.Join(sSeparator, listURLs) },
                { OptionKeys.LoginSSOURL, NeonGlobals.SSOUrl },
                { OptionKeys.LoginWebSession, NeonGlobals.webSession },
                { OptionKeys.LoginUserName, NeonGlobals.userName ?? "" },
                { OptionKeys.LoginRole, NeonGlobals.userRole ?? "" },
                { OptionKeys.LoginRoleDescription, NeonGlobals.userRoleDescription ?? "" },
                { OptionKeys.LoginGroups, NeonGlobals.userGroups ?? "" },
                { OptionKeys.LoginTenantAdmin, NeonGlobals.userTenantAdmin },
                { OptionKeys.LoginTenants, NeonGlobals.tenants == null ? "" : string.Join(sSeparator, NeonGlobals.tenants) },
                { OptionKeys.LoginSelectedTenant, NeonGlobals.selectedTenant ?? "" },
                { OptionKeys.RequestAutoRetry, NeonGlobals.requestAutoRetry },
                { OptionKeys.OptionAdhocTabColor, NeonGlobals.adhocTabColor ?? "" },
                { OptionKeys.OptionReportTabColor, NeonGlobals.reportTabColor ?? "" },
                { OptionKeys.OptionsModelTabColor, NeonGlobals.modelTabColor ?? "" },
                { OptionKeys.ExcelFormulaBasedReportingEnabled, NeonGlobals.excelReporting },
                { OptionKeys.ExcelFormulaBasedReportingSaveEnabled, NeonGlobals.excelReportingSaveData },
                { OptionKeys.ExcelReportingDisplayBlankCellsWithZeros, NeonGlobals.excelReportingDisplayBlankCellsWithZeros },
                { OptionKeys.EnableZoomInDataLeafLevels, NeonGlobals.enableZoomInDataLeafLevels },
                { OptionKeys.SaveWithoutRefreshEnabled, NeonGlobals.saveWithoutRefreshEnabled },
                { OptionKeys.enableDapMultiselectPov, NeonGlobals.enableDapMultiselectPov },
                { OptionKeys.enableDisplayViewProps, NeonGlobals.enableDisplayViewProps },
                { OptionKeys.enableDapAdhocAxisApi, NeonGlobals.enableDapAdhocAxisApi },
                { OptionKeys.ModelSeparateTabsEnabled, NeonGlobals.modelSeparateTabsEnabled },
                { OptionKeys.NewPOVFilterEnabled, NeonGlobals.NewPOVFilterEnabled },
                { OptionKeys.EnableVariableManagement, NeonGlobals.EnableVariableManagement },
                { OptionKeys.EBRDataCellDropdownEnabled, NeonGlobals.EBRDataCellDropdownEnabled },
                { OptionKeys.EnableVersionedHierarchyManagement, NeonGlobals.EnableVersionedHierarchyManagement },
                { OptionKeys.EnableChunkingOptimization, NeonGlobals.EnableChunkingOptimization },
                { OptionKeys.EnableReportOptimization, NeonGlobals.EnableReportOptimization },
                { OptionKeys.EnableMultiCascadeBlocks, NeonGlobals.EnableMultiCascadeBlocks },
                { OptionKeys.ChunkSize, NeonGlobals.ChunkSize },
                { OptionKeys.EbrPerf_ChunkSize, NeonGlobals.EbrPerf_ChunkSize },
                { OptionKeys.ProgressBarDelay, NeonGlobals.iProgressBarDelay },
                { OptionKeys.MaxNoOfConcurrentAPICalls, NeonGlobals.MaxNoOfConcurrentAPICalls },
                { OptionKeys.EbrPerf_MaxNoOfConcurrentAPICalls, NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls },
                { OptionKeys.EnableAxisQueryApiForEbr, NeonGlobals.EnableAxisQueryApiForEbr },
                { OptionKeys.Webview2HelpUrl, NeonGlobals.Webview2HelpUrl },
                { OptionKeys.ExcelSettings, JsonConvert.SerializeObject(NeonGlobals.excelSettings) }
            };
            // Every value is written as text through ToString. Booleans become "True" or "False",
            // and numbers use the current culture's format.
            foreach (KeyValuePair<OptionKeys, object> oOption in mapOptions)
            {
                OptionsPersistence.WriteOption(oOption.Key, oOption.Value.ToString());
            }
        }

        /// <summary>
        /// True once some Connect call in this process has fully succeeded and no
        /// ClearProcessCookies call has come after it.
        /// </summary>
        public static bool IsConnectedOnce()
        {
            return m_bConnectedOnce;
        }

        /// <summary>
        /// Drops the web session of this process, here and in the stored options.
        /// </summary>
        public static void ClearProcessCookies()
        {
            // Only the session and cookie data are dropped. The auth token, server URL and profile
            // settings in NeonGlobals and in the options stay as they were.
            m_bConnectedOnce = false;
            NeonGlobals.webSession = null;
            NeonGlobals.cookieData = null;
            OptionsPersistence.WriteOption(OptionKeys.LoginWebSession, "");
            OptionsPersistence.WriteOption(OptionKeys.CookieData, "");
        }

        /// <summary>
        /// The stored login URL, else the most recently used one.
        /// </summary>
        public static string GetDefaultURL()
        {
            // The result's Length is read directly, so ReadOption is expected to return a non-null
            // string for a missing option.
            string sURL = OptionsPersistence.ReadOption(OptionKeys.LoginURL);
            // Null-coalescing binds tighter than the conditional operator, so "" is only the
            // fallback for an empty URL list. A stored LoginURL always wins; otherwise the front
            // of LoginURLs is used, which SaveSession keeps most-recent-first.
            return sURL.Length > 0 ? sURL : GetURLs().FirstOrDefault() ?? "";
        }

        private static List<string> GetURLs()
        {
            // Splits the stored list on the tenant-list separator and drops empty pieces, so an
            // empty option gives an empty list, and so does a stray leading or trailing separator.
            return OptionsPersistence.ReadOption(OptionKeys.LoginURLs).Split(new char[] { NeonGlobals.GetTenantListSeparator() }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
