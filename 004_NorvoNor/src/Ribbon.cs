/*
 * Answers the Office ribbon's callbacks. A control id string is mapped to that control's label,
 * image, visibility, enabled state, tooltip, toggle state and click action. Init stores the
 * IRibbonUI, and it must run before invalidateControls, OnDocumentSelectionChange or
 * OnSelectionChange, because those use the stored ribbon without checking it. Most answers are
 * read live from ServerConnectivity, NeonGlobals and the comments and data-history features of
 * NorvoNorCF.Get. Invalidating a control is therefore the only way a change in that state reaches
 * the ribbon. Button, toggle and checkbox handlers change the same shared state, or open help
 * pages, uploads, comment actions and the data-history window.
 */
namespace NorvoNor
{
    using System.Drawing;
    using System.Runtime.InteropServices;

    using Microsoft.Office.Core;

    using NorvoNor.Helpers;
    using NorvoNor.UI.Comments;
    using NorvoNor.UI.CTP;

    /// <summary>
    /// Exposed to COM. Every member here is static, and the only state the class holds itself is
    /// m_oRibbon; everything else is read from global objects on each callback.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon
    {
        /// <summary>
        /// Each constant is compared against a control id passed into the callbacks below. Changing
        /// a value changes which control a case answers for, so a value must stay identical across
        /// every switch that uses it.
        /// </summary>
        private const string RibbonIdGroupInfo = "Info";
        private const string RibbonIdGroupComments = "Comments";
        /// <summary>
        /// These ids are public, so they can be named outside this class; the private ones are only
        /// used inside it.
        /// </summary>
        public const string RibbonIdRepositoryCustomDropdown = "RepositoryDropdown";
        public const string RibbonIdPressShowMembers = "PressShowMembers";
        public const string RibbonIdPressDocumentUpload = "PressDocumentUpload";
        public const string RibbonIdPressDocumentUploadDropdown = "PressDocumentUploadDropdown";
        public const string RibbonIdPressDocumentUploadAs = "PressDocumentUploadAs";
        private const string RibbonIdLogin = "Login";
        private const string RibbonIdInfoMsg1 = "InfoMsg1";
        private const string RibbonIdInfoMsg2 = "InfoMsg2";
        private const string RibbonIdInfoMsg3 = "InfoMsg3";
        private const string RibbonIdSelectedTenant = "SelectedTenant";
        private const string RibbonIdTenantDropdown = "TenantDropdown";
        private const string RibbonIdInfoSeparator1 = "InfoSeparator1";
        private const string RibbonIdAboutHelpDefault = "PressHelpDefault";
        private const string RibbonIdAboutHelp = "PressHelp";
        private const string RibbonIdAboutSupport = "PressSupport";
        private const string RibbonIdAboutCommunity = "PressCommunity";
        private const string RibbonIdAboutSolutions = "PressSolutions";
        private const string RibbonIdAboutHelpDropdown = "PressHelpSplitDropdown";
        private const string RibbonIdPressInfoDropdown = "PressInfoDropdown";
        private const string RibbonIdPressInfoDropdownUser = "PressInfoDropdownUser";
        private const string RibbonIdPressInfoDropdownRole = "PressInfoDropdownRole";
        private const string RibbonIdPressInfoDropdownGroup = "PressInfoDropdownGroup";
        private const string RibbonIdPressInfoDropdownTenant = "PressInfoDropdownTenant";
        private const string RibbonIdPressInfoDropdownVersion = "PressInfoDropdownVersion";
        private const string RibbonIdPressDebugInfoDropdown = "PressDebugInfoDropdown";
        private const string RibbonIdPressInfoEnableApiLoggingDropdown = "PressInfoEnableApiLoggingDropdown";
        private const string RibbonIdPressInfoEnableDebugLoggingDropdown = "PressInfoEnableDebugLoggingDropdown";
        private const string RibbonIdToggleCommentsEnable = "ToggleCommentsEnable";
        private const string RibbonIdPressAddComment = "PressAddComment";
        private const string RibbonIdPressAddCommentContextMenu = "PressAddCommentContextMenu";
        private const string RibbonIdPressDeleteComment = "PressDeleteComment";
        private const string RibbonIdPressDeleteCommentContextMenu = "PressDeleteCommentContextMenu";
        private const string RibbonIdPressCommentExtraction = "PressCommentExtraction";
        /// <summary>
        /// Null until Init runs. invalidateControls and both selection handlers dereference it
        /// without a check.
        /// </summary>
        static private IRibbonUI m_oRibbon;
        public const string RibbonIdWebview2BoxInfoWarning = "Webview2boxInfoWarning";
        public const string RibbonIdWebview2InfoWarning = "Webview2InfoWarning";
        public const string RibbonIdPressWebview2InfoWarningMore = "PressWebview2InfoWarningMore";
        public const string RibbonIdWebview2InfoWarningSeparator = "Webview2InfoWarningSeparator";
        public const string RibbonIdPressEnableIEControl = "PressEnableIEControl";
        public const string RibbonIdPressDataHistory = "PressDataHistory";
        public const string RibbonIdPressDataHistoryContextMenu = "PressDataHistoryContextMenu";

        #region Ribbon XML loading
        /// <summary>
        /// Keeps the ribbon handle so later code can ask Office to re-query callbacks. A second
        /// call replaces the earlier handle.
        /// </summary>
        public static void Init(IRibbonUI oRibbon)
        {
            m_oRibbon = oRibbon;
        }

        /// <summary>
        /// Invalidates each id constant declared in the class, so Office calls the label, image,
        /// visible, enabled and toggle callbacks again the next time it shows them. Without this, a
        /// change such as logging in would leave stale labels and visibility on screen. A new
        /// control id must be added here as well, or it will only refresh when invalidated
        /// elsewhere.
        /// </summary>
        public static void invalidateControls()
        {
            m_oRibbon.InvalidateControl(RibbonIdGroupInfo);
            m_oRibbon.InvalidateControl(RibbonIdGroupComments);
            m_oRibbon.InvalidateControl(RibbonIdRepositoryCustomDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressShowMembers);
            m_oRibbon.InvalidateControl(RibbonIdPressDocumentUploadDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressDocumentUpload);
            m_oRibbon.InvalidateControl(RibbonIdPressDocumentUploadAs);
            m_oRibbon.InvalidateControl(RibbonIdLogin);
            m_oRibbon.InvalidateControl(RibbonIdInfoMsg1);
            m_oRibbon.InvalidateControl(RibbonIdInfoMsg2);
            m_oRibbon.InvalidateControl(RibbonIdInfoMsg3);
            m_oRibbon.InvalidateControl(RibbonIdSelectedTenant);
            m_oRibbon.InvalidateControl(RibbonIdTenantDropdown);
            m_oRibbon.InvalidateControl(RibbonIdInfoSeparator1);
            m_oRibbon.InvalidateControl(RibbonIdAboutHelpDefault);
            m_oRibbon.InvalidateControl(RibbonIdAboutHelp);
            m_oRibbon.InvalidateControl(RibbonIdAboutSupport);
            m_oRibbon.InvalidateControl(RibbonIdAboutCommunity);
            m_oRibbon.InvalidateControl(RibbonIdAboutSolutions);
            m_oRibbon.InvalidateControl(RibbonIdAboutHelpDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdownUser);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdownRole);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdownGroup);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdownTenant);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoDropdownVersion);
            m_oRibbon.InvalidateControl(RibbonIdPressDebugInfoDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoEnableApiLoggingDropdown);
            m_oRibbon.InvalidateControl(RibbonIdPressInfoEnableDebugLoggingDropdown);
            m_oRibbon.InvalidateControl(RibbonIdToggleCommentsEnable);
            m_oRibbon.InvalidateControl(RibbonIdPressAddComment);
            m_oRibbon.InvalidateControl(RibbonIdPressDeleteComment);
            m_oRibbon.InvalidateControl(RibbonIdPressAddCommentContextMenu);
            m_oRibbon.InvalidateControl(RibbonIdPressDeleteCommentContextMenu);
            m_oRibbon.InvalidateControl(RibbonIdPressCommentExtraction);
            m_oRibbon.InvalidateControl(RibbonIdWebview2BoxInfoWarning);
            m_oRibbon.InvalidateControl(RibbonIdWebview2InfoWarning);
            m_oRibbon.InvalidateControl(RibbonIdPressWebview2InfoWarningMore);
            m_oRibbon.InvalidateControl(RibbonIdWebview2InfoWarningSeparator);
            m_oRibbon.InvalidateControl(RibbonIdPressEnableIEControl);
            m_oRibbon.InvalidateControl(RibbonIdPressDataHistory);
            m_oRibbon.InvalidateControl(RibbonIdPressDataHistoryContextMenu);
        }
        #endregion

        #region Ribbon XML content related methods

        /// <summary>
        /// This may be called when there is no ribbon instance available
        /// </summary>
        /// <param name="sControlID">the id</param>
        /// <returns>the label</returns>
        public static string GetLabelEx(string sControlID)
        {
            string sLabel = "";
            switch (sControlID)
            {
                // While disconnected the group gets an empty label rather than the account
                // caption.
                case RibbonIdGroupInfo:
                    if (!ServerConnectivity.IsConnected(false))
                        break;

                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Account;
                    break;
                case RibbonIdGroupComments:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_GroupComments;
                    break;
                case RibbonIdLogin:
                    // The same button serves for both login and logoff, so its label (and its
                    // image in getImageEx) follows the connection state. The action itself is
                    // always ServerConnectivity.DoLogin.
                    if (ServerConnectivity.IsConnected(false))
                        sLabel = Properties.Resources.Ribbon_GetLabelEx_Logoff;
                    else
                        sLabel = Properties.Resources.Ribbon_GetLabelEx_Login;
                    break;
                case RibbonIdInfoMsg1:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_User___0_, NeonGlobals.userName);
                    break;
                case RibbonIdInfoMsg2:
                    // Role and groups share one line here, while the info dropdown shows them as
                    // separate Role and Group entries below.
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_Role___0___Group___1_, NeonGlobals.userRoleDescription, NeonGlobals.userGroups);
                    break;
                case RibbonIdInfoMsg3:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_Version__, NeonGlobals.GetVersion4Display());
                    break;
                case RibbonIdAboutHelpDefault:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Help;
                    break;
                case RibbonIdAboutHelp:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Help;
                    break;
                case RibbonIdAboutSupport:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Support;
                    break;
                case RibbonIdAboutCommunity:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Community;
                    break;
                case RibbonIdAboutSolutions:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Solutions;
                    break;
                case RibbonIdSelectedTenant:
                    // Falls back to the first known tenant only when none is selected. For
                    // example, selectedTenant "" with tenants ["A", "B"] gives "A"; a null or
                    // empty tenants list leaves the blank value in place.
                    string selectedTenant = NeonGlobals.selectedTenant;
                    if (string.IsNullOrWhiteSpace(selectedTenant) && !NeonGlobals.tenants.IsNull())
                    {
                        if (NeonGlobals.tenants.Count > 0)
                        {
                            selectedTenant = NeonGlobals.tenants[0];
                        }
                    }
                    // string.Format renders a null argument as empty text, so with no tenant at
                    // all the label is the resource text with an empty placeholder.
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_App___0_, selectedTenant);
                    break;
                case RibbonIdPressInfoDropdown:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_Info;
                    break;
                case RibbonIdPressInfoDropdownRole:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_Role___0, NeonGlobals.userRoleDescription);
                    break;
                case RibbonIdPressInfoDropdownUser:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_User___0_, NeonGlobals.userName);
                    break;
                case RibbonIdPressInfoDropdownGroup:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_Group___0, NeonGlobals.userGroups);
                    break;
                case RibbonIdPressInfoDropdownTenant:
                    // Uses the same fallback rule as the SelectedTenant case above; if one
                    // changes, the other should change with it so both labels show the same
                    // tenant.
                    string tenant = NeonGlobals.selectedTenant;
                    if (string.IsNullOrWhiteSpace(tenant) && !NeonGlobals.tenants.IsNull())
                    {
                        if (NeonGlobals.tenants.Count > 0)
                        {
                            tenant = NeonGlobals.tenants[0];
                        }
                    }
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_App___0_, tenant);
                    break;
                case RibbonIdPressInfoDropdownVersion:
                    sLabel = string.Format(Properties.Resources.Ribbon_GetText_Version___0, NeonGlobals.GetVersion4Display());
                    // Line breaks in the version text are flattened to spaces so the dropdown
                    // entry fits on one line. InfoMsg3 keeps the text as formatted.
                    sLabel = sLabel.Replace("\r\n", " ");
                    break;

                case RibbonIdPressDebugInfoDropdown:
                    sLabel = Properties.Resources.Debug_Info;
                    break;
                case RibbonIdPressInfoEnableApiLoggingDropdown:
                    sLabel = Properties.Resources.Enable_API_Logging;
                    break;
                case RibbonIdPressInfoEnableDebugLoggingDropdown:
                    sLabel = Properties.Resources.Enable_Debug_Logging;
                    break;
                case RibbonIdPressDocumentUpload:
                    sLabel = Properties.Resources.Upload_Document;
                    break;
                case RibbonIdPressDocumentUploadAs:
                    sLabel = Properties.Resources.Upload_Document_As;
                    break;
                case RibbonIdPressShowMembers:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_ShowMembers;
                    break;
                case RibbonIdRepositoryCustomDropdown:
                    // The generic caption is the default and is replaced by the report name only
                    // when the active document is bound to a shared report.
                    sLabel = Properties.Resources.EBR_Dropdown_Open_Report;
                    Document2ContentBinding.SharedDocumentContent oSharedContent = null;
                    // The && short-circuits, so oSharedContent is only dereferenced after
                    // GetSharedDocumentBinding returns true.
                    if (Document2ContentBinding.GetSharedDocumentBinding(out oSharedContent) && oSharedContent.IsSharedReportEx())
                    {
                        sLabel = oSharedContent.m_sReportName;
                    }
                    break;
                case RibbonIdPressAddComment:
                case RibbonIdPressAddCommentContextMenu:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_AddComment;
                    break;
                case RibbonIdPressDeleteComment:
                case RibbonIdPressDeleteCommentContextMenu:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_DeleteComment;
                    break;
                case RibbonIdToggleCommentsEnable:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_ToggleComments;
                    break;
                case RibbonIdPressCommentExtraction:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_CommentExtraction;
                    break;
                case RibbonIdWebview2InfoWarning:
                    // The warning text differs depending on whether the runtime is installed.
                    // GetVisibleEx only shows this control while disconnected and when a help URL
                    // is configured.
                    bool webview2version4EbrInstalled = NeonGlobals.IsWebview2RuntimeInstalled();
                    if (webview2version4EbrInstalled)
                    {
                        sLabel = Properties.Resources.Webview2InstalledWarning;
                    }
                    else
                    {
                        sLabel = Properties.Resources.Webview2NotInstalledWarning;
                    }
                    break;
                case RibbonIdPressWebview2InfoWarningMore:
                    sLabel = Properties.Resources.Webview2WarningPressMore;
                    break;
                case RibbonIdPressEnableIEControl:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_EnableIEControl;
                    break;
                case RibbonIdPressDataHistory:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_DataHistory;
                    break;
                case RibbonIdPressDataHistoryContextMenu:
                    sLabel = Properties.Resources.Ribbon_GetLabelEx_DataHistory;
                    break;
            }

            // Runs after the switch, so it also covers report names and tenant text. For example,
            // "R&D" becomes "R&&D", the doubled form displayed as a single ampersand rather than
            // being read as a mnemonic marker. Unknown ids return "" unchanged.
            sLabel = sLabel.Replace("&", "&&");

            return sLabel;

        }

        /// <summary>
        /// Maps a control id to its icon. Some cases wrap the resource in a new Bitmap and others
        /// return the resource value as it is. Any id not listed yields null, meaning no image.
        /// </summary>
        public static System.Drawing.Bitmap getImageEx(string sControlID)
        {
            switch (sControlID)
            {
                case RibbonIdLogin:
                    if (!ServerConnectivity.IsConnected(false))
                        return new System.Drawing.Bitmap(Properties.Resources.Login_Icon_32); 
                    else
                        return new System.Drawing.Bitmap(Properties.Resources.Logout_Icon_32); 
                case RibbonIdAboutHelpDefault:
                    return new System.Drawing.Bitmap(Properties.Resources.Help_Icon_16); 
                case RibbonIdAboutHelp:
                    return new System.Drawing.Bitmap(Properties.Resources.Help_Icon_16); 
                case RibbonIdAboutSupport:
                    return new System.Drawing.Bitmap(Properties.Resources.zendeskIcon);
                case RibbonIdAboutCommunity:
                    return new System.Drawing.Bitmap(Properties.Resources.getSatisfaction); 
                case RibbonIdAboutSolutions:
                    return new System.Drawing.Bitmap(Properties.Resources.icn_SolutionHub);
                case RibbonIdPressDocumentUpload:
                    return new System.Drawing.Bitmap(Properties.Resources.publishIcon);
                case RibbonIdPressInfoDropdown:
                    // Returned as-is, without the new Bitmap wrapper used by the other cases.
                    return Properties.Resources.Info_Icon_16; 

                case RibbonIdPressShowMembers:
                    return Properties.Resources.DropDown_32;

                case RibbonIdRepositoryCustomDropdown:
                    return new System.Drawing.Bitmap(Properties.Resources.Open_Folder_Icon_32); 
                case RibbonIdPressDocumentUploadAs:
                    return new System.Drawing.Bitmap(Properties.Resources.publishAsIcon); 
                case RibbonIdToggleCommentsEnable:
                    return Properties.Resources.showComments_32;
                case RibbonIdPressAddComment:
                case RibbonIdPressAddCommentContextMenu:
                    return Properties.Resources.newComment_32;
                case RibbonIdPressDeleteComment:
                case RibbonIdPressDeleteCommentContextMenu:
                    return Properties.Resources.deleteComment_32;
                case RibbonIdPressCommentExtraction:
                    return Properties.Resources.commentExtraction_32;
                case RibbonIdPressWebview2InfoWarningMore:
                    return Properties.Resources.Nav_error1;
                case RibbonIdPressDataHistory:
                    return Properties.Resources.DataHistory;
                case RibbonIdPressDataHistoryContextMenu:
                    return Properties.Resources.DataHistory;
                // Ids without an icon, such as the info messages and the tenant label, fall
                // through to null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Supplies no screentip for any id; GetSupertipEx carries the longer tooltip text instead.
        /// </summary>
        public static string GetScreentipEx(string id)
        {
            return "";
        }

        /// <summary>
        /// Always returns an empty string. Its only effect is that, for the repository dropdown or
        /// the show-members control, it tells the shared dynamic-dropdown object which of the two
        /// is being opened.
        /// </summary>
        public static string GetContent(IRibbonControl control)
        {
            string sControlID = control.Id;
            if ((sControlID == RibbonIdRepositoryCustomDropdown) || (sControlID == RibbonIdPressShowMembers))
            {
                NeonGlobals.m_oRibbonDynamicDropdown.SetOpen(control.Id);
            }

            return "";
        }

        /// <summary>
        /// Unlisted ids, such as the upload buttons outside Design access, reach the final return
        /// true and stay visible.
        /// </summary>
        public static bool GetVisibleEx(string controlId)
        {
            switch (controlId)
            {
                case RibbonIdGroupInfo:
                    return true;
                case RibbonIdGroupComments:
                    // The whole comments group hides when the comments feature is disabled,
                    // whatever the connection state.
                    return NorvoNorCF.Get.Comments.Enabled;
                case RibbonIdInfoMsg1:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdInfoMsg2:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdInfoMsg3:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdSelectedTenant:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdTenantDropdown:
                    // Always hidden; the current tenant is shown through the SelectedTenant label
                    // instead.
                    return false;
                case RibbonIdInfoSeparator1:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdAboutHelpDropdown:
                case RibbonIdAboutSupport:
                case RibbonIdAboutCommunity:
                case RibbonIdAboutSolutions:
                    // These four about entries are shown only when connected and a document is
                    // active. RibbonIdAboutHelpDefault is not routed here and falls to the default
                    // true.
                    return GetAboutButtonVisibleEx(controlId);
                case RibbonIdPressInfoDropdown:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdLogin:
                    return true;
                case RibbonIdRepositoryCustomDropdown:
                    return true;
                case RibbonIdPressShowMembers:
                    return ServerConnectivity.IsConnected(false);
                case RibbonIdPressDocumentUploadDropdown:
                case RibbonIdPressDocumentUpload:
                case RibbonIdPressDocumentUploadAs:
                    // With Design access, the upload button and its dropdown are shown. Upload As
                    // is shown only when the document is already a shared report. For example, a
                    // document that has never been shared shows Upload but not Upload As.
                    if (NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NeonGlobals.EBRAccess.Design)
                    {
                        if ((!controlId.Equals(RibbonIdPressDocumentUploadAs))
                            || Document2ContentBinding.SharedDocumentContent.IsSharedReport())
                        {
                            return true;
                        }
                        return false;
                    }
                    break;
                case RibbonIdToggleCommentsEnable:
                    return ServerConnectivity.IsConnected(false) && NorvoNorCF.Get.Comments.Enabled;
                case RibbonIdPressCommentExtraction:
                    return ServerConnectivity.IsConnected(false) && NorvoNorCF.Get.Comments.ServerEBREnabled;
                case RibbonIdPressAddComment:
                case RibbonIdPressAddCommentContextMenu:
                    // Add and delete comment controls are always hidden here, even though
                    // OnButtonActionEx still handles them and OnDocumentSelectionChange
                    // invalidates them.
                    return false;
                case RibbonIdPressDeleteComment:
                case RibbonIdPressDeleteCommentContextMenu:
                    return false;
                case RibbonIdPressDebugInfoDropdown:
                    // The debug submenu follows NeonGlobals.IsDebugRibbonOptionVisible,
                    // independent of the connection.
                    if (NeonGlobals.IsDebugRibbonOptionVisible())
                        return true;
                    else
                        return false;
                case RibbonIdWebview2InfoWarningSeparator:
                case RibbonIdPressWebview2InfoWarningMore:
                case RibbonIdWebview2InfoWarning:
                    // The WebView2 warning, its More button and separator show only while
                    // disconnected and only if a help URL is configured, so ShowWebview2Help's
                    // empty-URL exception is not reached from this button.
                    return !ServerConnectivity.IsConnected(false) && !string.IsNullOrWhiteSpace(NeonGlobals.Webview2HelpUrl);
                case RibbonIdPressEnableIEControl:
                    // The browser-control checkbox is offered only before login and only when the
                    // runtime exists to switch between.
                    return !ServerConnectivity.IsConnected(false) && NeonGlobals.IsWebview2RuntimeInstalled();
                case RibbonIdPressDataHistory:
                case RibbonIdPressDataHistoryContextMenu:
                    return NorvoNorCF.Get.DataHistory.Enabled;

            }

            return true;
        }

        /// <summary>
        /// Records the new shown state first, then activates or deactivates the comments task pane
        /// if one exists. When no CommentsCTPHandler is registered, only the flag changes and the
        /// pane picks it up later through UpdateCommentsDisplay.
        /// </summary>
        private static void ShowComments(bool bShow)
        {
            NorvoNorCF.Get.Comments.Shown = bShow;
            // The pattern match also filters out a null result or a pane of another handler type.
            if (CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS) is CommentsCTPHandler commentCTP)
            {
                commentCTP.ActivateContext(bShow);
            }
        }

        /// <summary>
        /// Re-applies the stored state to the pane. A pane stays inactive while comments are
        /// disabled, even if Shown is true; for example, Enabled false and Shown true gives
        /// ActivateContext(false).
        /// </summary>
        public static void UpdateCommentsDisplay()
        {
            bool bEnable = NorvoNorCF.Get.Comments.Enabled;
            if (CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS) is CommentsCTPHandler commentCTP)
            {
                commentCTP.ActivateContext(bEnable && NorvoNorCF.Get.Comments.Shown);
            }
        }

        #region EBR Methods

        /// <summary>
        /// Returns true only for the four listed about ids, and only when connected with an active
        /// document. Any other id returns false.
        /// </summary>
        private static bool GetAboutButtonVisibleEx(string controlId)
        {
            bool bEnable = false;
            if ((controlId == RibbonIdAboutHelpDropdown) || (controlId == RibbonIdAboutCommunity)
                || (controlId == RibbonIdAboutSolutions) || (controlId == RibbonIdAboutSupport)
                )
            {
                bEnable = ServerConnectivity.IsConnected(false) && !IsActiveDocumentNull();
            }
            return bEnable;
        }

        /// <summary>
        /// True when NorvoNorCF.Get has no active document.
        /// </summary>
        public static bool IsActiveDocumentNull()
        {
            return (NorvoNorCF.Get.ActiveDocument == null);
        }

        /// <summary>
        /// Dispatches a button click by control id. Exceptions from the handlers, such as
        /// ShowHelpEx's checks for missing URLs, propagate to the caller. Unknown ids do nothing in
        /// the switch.
        /// </summary>
        public static void OnButtonActionEx(string sControlID)
        {
            string sMsg = "";
            switch (sControlID)
            {
                case RibbonIdLogin:
                    ServerConnectivity.DoLogin();
                    break;

                case RibbonIdAboutHelpDefault:
                    {
                        // Both help ids open the same default help page.
                        ShowHelp();
                        break;
                    }
                case RibbonIdAboutHelp:
                    {
                        ShowHelp();
                        break;
                    }

                case RibbonIdAboutCommunity:
                    {
                        ShowCommunity();
                        break;
                    }
                case RibbonIdAboutSolutions:
                    {
                        // Solutions composes its URL without the SSO token, whereas support and
                        // community pass true.
                        OpenURLInBrowser(NeonGlobals.ComposeWebUrl("/solution", false));
                        break;
                    }
                case RibbonIdAboutSupport:
                    {
                        ShowSupport();
                        break;
                    }
                case RibbonIdPressDocumentUpload:
                    {
                        // The flag selects between plain upload (false) and upload-as (true).
                        ReportSharing.OnDocumentUpload(false);
                        break;
                    }
                case RibbonIdPressDocumentUploadAs:
                    {
                        ReportSharing.OnDocumentUpload(true);
                        break;
                    }
                case RibbonIdPressAddComment:
                case RibbonIdPressAddCommentContextMenu:
                    // The ribbon button and its context-menu twin run the same action.
                    CommentsHost.AddComment();
                    break;
                case RibbonIdPressDeleteComment:
                case RibbonIdPressDeleteCommentContextMenu:
                    CommentsHost.DeleteComment();
                    break;
                case RibbonIdPressCommentExtraction:
                    NorvoNorCF.Get.Comments.ExtractComments();
                    break;
                case RibbonIdPressWebview2InfoWarningMore:
                    ShowWebview2Help();
                    break;
                case RibbonIdPressDataHistory:
                    ShowDataHistory();
                    break;
                case RibbonIdPressDataHistoryContextMenu:
                    ShowDataHistory();
                    break;
            }

            UserNotification.ShowNonModalMessage(sMsg, 4000, 600);
        }



        /// <summary>
        /// Inverts the stored Shown flag rather than reading the toggle's pressed state, so the
        /// flag is the single source of truth for the comments toggle.
        /// </summary>
        private static void ToggleComments()
        {
            ShowComments(!NorvoNorCF.Get.Comments.Shown);
        }
        #endregion EBR Methods
        /// <summary>
        /// Only the login button and the browser-control checkbox get a supertip. The login tip is
        /// rebuilt from the live connection status on each call; every other id gets "".
        /// </summary>
        public static string GetSupertipEx(string sControlID)
        {
            string sTip = "";
            switch (sControlID)
            {
                case RibbonIdLogin:
                    sTip = GetConnectionStatus();
                    break;
                case RibbonIdPressEnableIEControl:
                    sTip = Properties.Resources.Ribbon_GetSupertipEx_Try_this_in_case_of_an_issue_while_logging_in_via_Login_button;
                    break;
            }
            return sTip;
        }

        /// <summary>
        /// Every control is enabled except the two data-history entries, which are disabled when
        /// the current cell cannot be tracked. OnSelectionChange invalidates them so this is
        /// re-evaluated as the selection moves.
        /// </summary>
        public static bool GetEnabledEx(string controlId)
        {

            bool bEnable = true;
            if (controlId == RibbonIdPressDataHistory || controlId == RibbonIdPressDataHistoryContextMenu)
            {
                if (!NorvoNorCF.Get.DataHistory.IsDataCellTrackable)
                {
                    bEnable = false;
                }
            }
            return bEnable;
        }
        /// <summary>
        /// When connected, the status names the version, the domain extracted from the SSO URL and
        /// the server URL. When disconnected, it shows the version and the default login URL from
        /// SSOLoginDlg.
        /// </summary>
        public static string GetConnectionStatus()
        {
            string sStatus;
            if (ServerConnectivity.IsConnected(false))
            {
                sStatus = string.Format(Properties.Resources.GetVersion4Display_Connected, NeonGlobals.GetVersion4Display(), NeonGlobals.ExtractDomain(NeonGlobals.SSOUrl), NeonGlobals.serverUrl);
            }
            else
            {
                sStatus = string.Format(Properties.Resources.GetVersion4Display_Disconnected, NeonGlobals.GetVersion4Display(), SSOLoginDlg.GetDefaultURL());
            }
            return sStatus;
        }



        /// <summary>
        /// Opens the default help page without sending the SSO token.
        /// </summary>
        public static void ShowHelp()
        {
            ShowHelpEx("help/Default.htm", false);
        }

        /// <summary>
        /// Both checks run before any URL is composed, and either failure throws a plain
        /// System.Exception. An empty appendix is rejected even though ComposeWebUrl would
        /// otherwise be given it. The bSendSSOToken flag is passed through to ComposeWebUrl
        /// unchanged.
        /// </summary>
        public static void ShowHelpEx(string sURLAppendix, bool bSendSSOToken)
        {
            if (string.IsNullOrWhiteSpace(NeonGlobals.SSOUrl))
                throw new System.Exception("ShowHelpEx() - NeonGlobals.SSOUrl is empty/null");

            if (string.IsNullOrWhiteSpace(sURLAppendix))
                throw new System.Exception("ShowHelpEx() - sURLAppendix is empty/null");

            OpenURLInBrowser(NeonGlobals.ComposeWebUrl(sURLAppendix, bSendSSOToken));
        }

        /// <summary>
        /// Opens the configured WebView2 help URL directly, without composing it from the SSO URL,
        /// and throws when none is configured.
        /// </summary>
        public static void ShowWebview2Help()
        {
            if (string.IsNullOrWhiteSpace(NeonGlobals.Webview2HelpUrl))
                throw new System.Exception("ShowWebview2Help() - NeonGlobals.Webview2HelpUrl is empty/null");

            OpenURLInBrowser(NeonGlobals.Webview2HelpUrl);
        }



        /// <summary>
        /// First asks the system to open the URL with its default handler through Process.Start. If
        /// that throws for any reason, it retries by launching IExplore.exe with the URL as its
        /// argument.
        /// </summary>
        public static void OpenURLInBrowser(string sURL)
        {
            try
            {
                System.Diagnostics.Process.Start(sURL);
            }
            catch
            {
                // A failure here is not caught and propagates to the caller.
                System.Diagnostics.Process.Start(@"IExplore.exe", sURL);
            }
        }

        /// <summary>
        /// Support and community both send the SSO token, unlike the plain help page.
        /// </summary>
        private static void ShowSupport()
        {
            ShowHelpEx("support", true);
        }

        private static void ShowCommunity()
        {
            ShowHelpEx("community", true);
        }

        /// <summary>
        /// Reports toggle state for the two toggle-style controls; every other id reports
        /// unpressed.
        /// </summary>
        public static bool IsButtonToggledEx(string id)
        {
            switch (id)
            {
                case RibbonIdToggleCommentsEnable:
                    return NorvoNorCF.Get.Comments.Shown;
                case RibbonIdPressEnableIEControl:
                    // Inverted, so the checkbox appears pressed when the new browser control is
                    // disabled on the machine.
                    return !NeonGlobals.IsNewBrowserControlEnabledAtMachine;

            }

            return false;
        }


        /// <summary>
        /// bPressed is ignored. The comments toggle flips the stored Shown flag, and
        /// IsButtonToggledEx later reports that flag, so the ribbon's pressed state follows the
        /// flag rather than the click.
        /// </summary>
        public static void OnCommonToggleAction(string id, bool bPressed)
        {
            switch (id)
            {
                case RibbonIdToggleCommentsEnable:
                    ToggleComments();
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless connected with comments enabled and shown. Otherwise it refreshes
        /// the add and delete buttons and lets the comments host react to the new selection.
        /// </summary>
        public static void OnDocumentSelectionChange()
        {
            if (ServerConnectivity.IsConnected(false) && NorvoNorCF.Get.Comments.Enabled && NorvoNorCF.Get.Comments.Shown)
            {
                // Only the ribbon buttons are invalidated here, not their context-menu twins.
                m_oRibbon.InvalidateControl(RibbonIdPressAddComment);
                m_oRibbon.InvalidateControl(RibbonIdPressDeleteComment);

                CommentsHost.OnActivateComment();
            }
        }

        /// <summary>
        /// Each checkbox flips its global flag instead of using isPressed, so the flag and the
        /// checkbox can only stay in step if the checkbox state is read back from that flag.
        /// </summary>
        public static void OnCheckBoxButtonActionEx(string sControlID, bool isPressed)
        {
            switch (sControlID)
            {
                case RibbonIdPressInfoEnableApiLoggingDropdown:
                    {
                        // The flag is inverted first, so the log line records the new value.
                        NeonGlobals.isApiLoggingEnabled = !NeonGlobals.isApiLoggingEnabled;
                        Logger.Log("Changed the API Logging to : " + NeonGlobals.isApiLoggingEnabled, LogLevel.Application);
                        break;
                    }
                case RibbonIdPressInfoEnableDebugLoggingDropdown:
                    {
                        NeonGlobals.iDebugLoggingEnabled = !NeonGlobals.iDebugLoggingEnabled;
                        if (NeonGlobals.iDebugLoggingEnabled)
                        {
                            // Debug logging on sets the Debug level; turning it off sets Warning.
                            Logger.SetLogLevel(LogLevel.Debug);
                        }
                        else
                        {
                            Logger.SetLogLevel(LogLevel.Warning);
                        }
                        Logger.Log("Changed the Debug Logging to : " + NeonGlobals.iDebugLoggingEnabled, LogLevel.Application);
                        break;
                    }
                case RibbonIdPressEnableIEControl:
                    {
                        // With IsButtonToggledEx reporting the inverse, a machine value of true
                        // shows the checkbox unpressed; one click sets it to false and the
                        // checkbox then shows pressed.
                        NeonGlobals.IsNewBrowserControlEnabledAtMachine = !NeonGlobals.IsNewBrowserControlEnabledAtMachine;
                        break;
                    }
            }
        }

        /// <summary>
        /// Refreshes both data-history controls so GetEnabledEx re-checks whether the newly
        /// selected cell is trackable. Nothing is invalidated while the feature is disabled.
        /// </summary>
        public static void OnSelectionChange()
        {
            if (NorvoNorCF.Get.DataHistory.Enabled)
            {
                m_oRibbon.InvalidateControl(RibbonIdPressDataHistory);
                m_oRibbon.InvalidateControl(RibbonIdPressDataHistoryContextMenu);

            }
        }

        /// <summary>
        /// Refuses to open the history while disconnected, showing a message and returning.
        /// Otherwise it opens a new DataHistory window with ShowDialog only when
        /// NeonGlobals.ShouldHonourWebview2 allows it, and shows the IE-control message instead
        /// when it does not.
        /// </summary>
        public static void ShowDataHistory()
        {
            if (!ServerConnectivity.IsConnected(false))
            {
                UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state, null, false);
                return;
            }
            if (NeonGlobals.ShouldHonourWebview2())
            {
                DataHistory objDHLogEntry = new DataHistory();
                objDHLogEntry.ShowDialog();
            }
            else
            {
                UserNotification.ShowMessage(Properties.Resources.Error_Message_When_IE_Control_Is_Enabled, null, false);
            }
        }
        #endregion
    }
}
