/*
 * Decides whether each Excel ribbon group, menu item, separator, selection dropdown and button is
 * shown, using callbacks that the ribbon invokes with an IRibbonControl. GetGroupVisible parses
 * the ribbon XML from GetCustomUI and finds the children of the requested group or menu. It shows
 * the group as soon as one child passes the visibility handler picked for that group. Separators
 * are handled the same way, by walking their sibling controls and asking GetButtonVisibleEx about
 * each one. The per-control checks read shared NeonGlobals state (connection, current menu and
 * sub-menu selection, user role, current model and report, EBR access), so their answers change
 * with that state and with the active sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using NorvoNor;

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Returns true once any child of the group passes its handler. Returns false for an
        /// embedded container, when no child is visible, or after an exception has been reported to
        /// the user.
        /// </summary>
        public bool GetGroupVisible(IRibbonControl control)
        {
            string customUI;
            XmlDocument xmlDocument;
            XmlNamespaceManager ns;
            string menuTag;
            string xpath;

            try
            {
                // This check runs before any XML is parsed, so every group is hidden in an
                // embedded container whatever its children would report.
                if (ThisAddIn.IsEmbeddedContainer(null))
                    return false;

                customUI = GetCustomUI("");
                xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(customUI);
                ns = new XmlNamespaceManager(xmlDocument.NameTable);
                // The customUI elements sit in the root element's default namespace, and XPath 1.0
                // cannot match such elements by an unprefixed name, so the prefix "neon" is bound
                // to that namespace URI.
                ns.AddNamespace("neon", xmlDocument.DocumentElement.NamespaceURI);

                switch (control.Id)
                {
                    case RibbonIdGroupAction:
                    case RibbonIdGroupAdhocOptions:
                    case RibbonIdGroupMainTask:
                    case RibbonIdGroupRunAdhoc:
                    case RibbonIdGroupExternalSourceModel:
                    case RibbonIdGroupModelAdministration:
                    case RibbonIdGroupApplicationAdministration:
                    case RibbonIdReportManagementGroup:
                    case RibbonIdGroupSubTask:
                    case RibbonIdGroupSelection:
                    case RibbonIdGroupTokenManagement:
                    case RibbonIdGroupAdminGroupManagement:
                    case RibbonIdNeonContext:
                        menuTag = "menu";
                        break;

                    default:
                        menuTag = "group";
                        break;
                }

                xpath = string.Format(@"//{0}:{1}[@id='{2}']/*"
                                                , "neon"
                                                , menuTag
                                                , control.Id);
                // If a child element has no id attribute, Attributes["id"] is null and the access
                // throws. The catch below then reports the error, and the method returns false.
                foreach (XmlNode node in xmlDocument.SelectNodes(xpath, ns))
                {
                    string id = node.Attributes["id"].Value;
                    _IsGroupControlVisible ControlVisibilityHandler = null;

                    // The handler depends on the group's id, not the child's, so every child of
                    // one group goes through the same check. The 13 ids listed here are exactly
                    // the ids of the menu case above; a default-case group gets no handler and is
                    // therefore never shown.
                    switch (control.Id)
                    {
                        case RibbonIdGroupMainTask: ControlVisibilityHandler = GetMainMenuVisibleEx; break;
                        case RibbonIdGroupSubTask: ControlVisibilityHandler = GetSubMenuVisibleEx; break;
                        case RibbonIdGroupSelection: ControlVisibilityHandler = GetSelectionVisibleEx; break;
                        case RibbonIdGroupAction:
                        case RibbonIdNeonContext:
                        case RibbonIdGroupAdhocOptions: ControlVisibilityHandler = GetButtonVisibleEx; break;

                        // These groups only have sub-menus
                        case RibbonIdGroupApplicationAdministration:
                        case RibbonIdGroupRunAdhoc:
                        case RibbonIdGroupExternalSourceModel:
                        case RibbonIdGroupModelAdministration:
                        case RibbonIdGroupTokenManagement:
                        case RibbonIdGroupAdminGroupManagement:
                        case RibbonIdReportManagementGroup:
                            ControlVisibilityHandler = GetSubMenuVisibleEx; break;
                    }

                    // The loop stops at the first visible child, so children after it are not
                    // evaluated.
                    if (ControlVisibilityHandler != null)
                    {
                        if (ControlVisibilityHandler(id))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading or querying the XML, or inside a handler, is shown to
                // the user and then yields a hidden group.
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// A separator is shown only if GetButtonVisibleEx reports a visible control both before it
        /// and after it among its siblings. There is no try/catch here, so exceptions reach the
        /// caller.
        /// </summary>
        public bool IsActionsSeparatorControlVisible(string SeparatorId)
        {
            string customUI = GetCustomUI("");

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(customUI);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);
            ns.AddNamespace("neon", xmlDocument.DocumentElement.NamespaceURI);

            // The path goes up to the separator's parent and selects all of its children,
            // including the separator itself. This is how the loop sees controls on both sides.
            var xpath = string.Format(@"//{0}:{1}[@id='{2}']/../*"
                                            , "neon"
                                            , "separator"
                                            , SeparatorId);
            XmlNodeList List = xmlDocument.SelectNodes(xpath, ns);

            bool EnabledControlBeforeSeparator = false;
            bool EnabledControlAfterSeparator = false;
            bool isSeparatorEncountered = false;

            foreach (XmlNode node in List)
            {
                string controlId = node.Attributes["id"].Value;
                if (controlId == SeparatorId)
                {
                    isSeparatorEncountered = true;
                    continue;
                }
                else
                {
                    // Before the target separator is reached, other separators are skipped, so any
                    // visible control earlier in the parent counts as "before". After it, the next
                    // separator ends the search. Example: children [A, sep1, B, sep2, C] with A
                    // visible and B hidden: for sep1, A sets the before flag, and sep2 returns
                    // false because nothing visible came after sep1.
                    if (node.Name == "separator")
                    {
                        if (isSeparatorEncountered && !EnabledControlAfterSeparator)
                            return false;
                        else
                            continue;
                    }

                    else if (GetButtonVisibleEx(controlId))
                    {
                        if (isSeparatorEncountered)
                            EnabledControlAfterSeparator = true;
                        else
                            EnabledControlBeforeSeparator = true;
                    }

                    // Once both sides have a visible control, the remaining siblings cannot change
                    // the result, so the loop stops.
                    if (EnabledControlBeforeSeparator && EnabledControlAfterSeparator)
                        break;
                }
            }

            return EnabledControlBeforeSeparator && EnabledControlAfterSeparator;
        }

        /// <summary>
        /// Ribbon callback that delegates to GetMainMenuVisibleEx using the control's id.
        /// </summary>
        public bool GetMainMenuVisible(IRibbonControl control)
        {
            return GetMainMenuVisibleEx(control.Id);
        }

        /// <summary>
        /// Returns false for all main menus when disconnected, with no active workbook, or when the
        /// active sheet is the chart sheet. Otherwise the result is decided by control id, and ids
        /// not handled below stay false.
        /// </summary>
        public bool GetMainMenuVisibleEx(string controlId)
        {
            bool retval = false;

            // Always disable if the window is hidden or view is pointing to the chart sheet
            if (!ServerConnectivity.IsConnected(false)
                    || IsActiveWorkbookNull()
                    || NeonSheetIDs.SheetIdChartExcelSheet == GetNeonSheetId(null))
                return false;

            switch (controlId)
            {
                case RibbonIdAdhocAnalysis:
                case RibbonIdFormattedReport:
                    // These two menus are shown only if CheckTaskAccess allows the subtask that
                    // GetDefaultSubtask4Task returns for the menu.
                    retval = CheckTaskAccess(GetDefaultSubtask4Task(controlId));
                    break;

                case RibbonIdTasks:
                    retval = true;
                    break;

                case RibbonIdDesignModel:
                    if (NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer")
                        retval = true;
                    break;

                case RibbonIdAdminApplication:
                    if (NeonGlobals.userRole == "Admin")
                        retval = true;
                    break;

                case RibbonIdEBRTask:
                    // Visible for either Design or Run EBR access; any other access value hides
                    // it.
                    retval = NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Design ||
                             NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Run;
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Ribbon callback that delegates to GetSubMenuVisibleEx using the control's id.
        /// </summary>
        public bool GetSubMenuVisible(IRibbonControl control)
        {
            return GetSubMenuVisibleEx(control.Id);
        }

        /// <summary>
        /// Control ids missing from the map are always allowed. A mapped id returns false when
        /// NeonGlobals.CheckAccessRestriction returns true for its key. The dictionary is rebuilt
        /// on every call, and RibbonIdRunAdhocReport and RibbonIdDesignFormattedReport share the
        /// key "report.design".
        /// </summary>
        public static bool CheckTaskAccess(string sTaskID)
        {
            var _taskDict = new Dictionary<string, string>()
            {
                { RibbonIdDesignModelCalculation, "model.calculation" },
                { RibbonIdDesignModelVariables, "model.subs_vars" },
                { RibbonIdDesignVariables, "model.vars" },
                { RibbonIdDesignModelLocking, "model.data_locking" },
                { RibbonIdDesignModelLookup, "model.lookup" },
                { RibbonIdSourceDataLoad, "model.sourcedata" },
                { RibbonIdDesignModelData, "model.data" },
                { RibbonIdSourceModelMap, "model.sourcemap" },
                { RibbonIdDesignModelScope, "model.scope" },
                { RibbonIdSourceModelSetup, "model.sourcemodel" },
                { RibbonIdDesignModelFormula, "model.formula" },
                { RibbonIdDesignModelSetup, "model.setup" },
                { RibbonIdDesignModelMap, "model.map" },
                { RibbonIdModelImportExportData, "model.importexportdata" },
                { RibbonIdDesignModelDimension, "model.dimension" },
                { RibbonIdDesignModelValidation, "model.validation" },
                { RibbonIdDesignModelAttribute, "model.attribute" },
                { RibbonIdRunAdhocView, "analyze.data" },
                { RibbonIdDesignAdhocView, "analyze.design_view" },
                { RibbonIdRunAdhocReport, "report.design" },
                { RibbonIdRunAdhocEBR, "ebr.design" },
                { RibbonIdRunAdhocPPT, "ppt.design" },
                { RibbonIdRunAdhocWORD, "word.design" },
                { RibbonIdRunAdhocModeling, "analyze.design_model" },
                { RibbonIdRunAdhocFormula, "analyze.design_formula" },
                { RibbonIdRunFormattedReport, "report.run" },
                { RibbonIdDesignFormattedReport, "report.design" },
            };
            if (_taskDict.ContainsKey(sTaskID) && NeonGlobals.CheckAccessRestriction(_taskDict[sTaskID]))
                return false;

            return true;
        }

        /// <summary>
        /// The checks run in a fixed order: connection, workbook, chart sheet, menu selection, then
        /// task access. Only after those does the switch on the current main menu selection, not on
        /// controlId, decide which ids are allowed.
        /// </summary>
        public static bool GetSubMenuVisibleEx(string controlId)
        {
            bool retval = false;

            // Always disable if the window is hidden or view is pointing to the chart sheet
            if (!ServerConnectivity.IsConnected(false)
                    || IsActiveWorkbookNull()
                    || NeonSheetIDs.SheetIdChartExcelSheet == GetNeonSheetId(null))
                return false;

            // Until NeonGlobals.currentMenuSelection holds a value, every sub-menu is hidden,
            // including RibbonIdSubTasks.
            if (String.IsNullOrEmpty(NeonGlobals.currentMenuSelection))
                return false; // don't proceed if there is no menu selected

            // Task access is checked before any role logic, so a restricted task stays hidden even
            // for Admin.
            if (!CheckTaskAccess(controlId))
                return false;

            switch (NeonGlobals.currentMenuSelection)
            {
                case RibbonIdAdhocAnalysis:
                    // With no current model, nothing in this menu is shown. An ESM model offers
                    // run and design view to Admin and Designer but only run view to other roles.
                    if (NeonGlobals.currentModel.IsNull())
                        retval = false;
                    else if (NeonGlobals.currentModelInfo.m_bEsmModel)  // check is the model is an ESM model
                    {                        
                        if (NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer")
                        {
                            if (controlId == RibbonIdRunAdhocView || controlId == RibbonIdDesignAdhocView)
                                retval = true;
                        }
                        // viewer can only access the run.
                        else if (controlId == RibbonIdRunAdhocView)
                            retval = true;
                    }
                    else
                    if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocDrillThrough)
                    {
                        // In drill-through mode, only the drill-through control is shown, and only
                        // while the active sheet is the drill-through sheet.
                        if (controlId == RibbonIdRunAdhocDrillThrough && 
                            GetNeonSheetId(null) == NeonSheetIDs.SheetIdDrillThrough)
                            retval = true;
                    }
                    else
                    {
                        // This role block adds only the report control, since the two view ids are
                        // set true again below for every role. Example: a Viewer on a normal model
                        // gets RibbonIdDesignAdhocView true and RibbonIdRunAdhocReport false.
                        if (NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer")
                        {
                            if ( (controlId == RibbonIdRunAdhocView) || 
                                 (controlId == RibbonIdDesignAdhocView) || 
                                 (controlId == RibbonIdRunAdhocReport) )    // report
                                retval = true;
                        }

                        if ( controlId == RibbonIdRunAdhocView || 
                             controlId == RibbonIdDesignAdhocView )
                            retval = true;
                        else
                        if ( controlId == RibbonIdRunAdhocEBR ||
                             controlId == RibbonIdRunAdhocPPT ||
                             controlId == RibbonIdRunAdhocWORD )
                            retval = NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Design;
                    }
                    break;

                case RibbonIdFormattedReport:
                    // Run is always shown in this menu. Design is shown only for Admin or
                    // Designer, and only when the current report is not a snapshot.
                    if (controlId == RibbonIdRunFormattedReport)
                        retval = true;
                    else if (controlId == RibbonIdDesignFormattedReport &&
                             ((NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer") && 
                              !NeonGlobals.currentReport.IsSnapshot()))
                        retval = true;
                    break;

                case RibbonIdEBRTask:
                    // Returning here skips the RibbonIdSubTasks override at the end, so both ids
                    // stay hidden under the EBR task. Every other id in this menu stays false.
                    if ( controlId == RibbonIdEBRSubtask || controlId == RibbonIdSubTasks )
                        return false;
                    break;

                case RibbonIdDesignModel:
                    if (NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer")
                    {
                        // The attribute control also needs NeonGlobals.userAttributes; the other
                        // listed ids need only the Admin or Designer role.
                        if ( (controlId == RibbonIdDesignModelSetup) ||
                             (controlId == RibbonIdDesignModelMap) ||
                             (controlId == RibbonIdDesignModelDimension) ||
                             (controlId == RibbonIdDesignModelAttribute && NeonGlobals.userAttributes) ||
                             (controlId == RibbonIdDesignModelFormula) ||
                             (controlId == RibbonIdDesignModelScope) ||
                             (controlId == RibbonIdDesignModelCalculation) ||
                             (controlId == RibbonIdDesignModelValidation) ||
                             (controlId == RibbonIdDesignModelLookup) ||
                             (controlId == RibbonIdDesignModelVariables) ||                             
                             (controlId == RibbonIdDesignModelLocking) ||
                             (controlId == RibbonIdModelImportExportData) ||
                             (controlId == RibbonIdSourceDataLoad) ||
                             (controlId == RibbonIdSourceModelMap) ||
                             (controlId == RibbonIdSourceModelSetup) ||
                             (controlId == RibbonIdDesignModelData))
                            retval = true;
                    }
                    // This overwrites any earlier value, so RibbonIdDesignVariables depends only
                    // on variable management being enabled, whatever the role.
                    if (controlId == RibbonIdDesignVariables)
                    {
                        if (NeonGlobals.IsVariableManagementEnabled())
                            retval = true;
                        else
                            retval = false;
                    }
                    break;

                case RibbonIdAdminApplication:
                    // RibbonIdReportManagement also needs EBR Design access; the other listed ids
                    // need only the Admin role.
                    if (NeonGlobals.userRole == "Admin")
                    {
                        if ((controlId == RibbonIdDownloadMetadata) ||
                             (controlId == RibbonIdRequestStatus) ||
                             (controlId == RibbonIdAdminUser) ||
                             (controlId == RibbonIdAdminTaskCancel) ||
                             (controlId == RibbonIdAdminAccessToken) ||
                             (controlId == RibbonIdAdminAccessTokenGenerateRemove) ||
                             (controlId == RibbonIdAdminGroup) ||
                             (controlId == RibbonIdAdminGroupAccess) ||
                             (controlId == RibbonIdAdminUserGroup) ||
                             (controlId == RibbonIdNavigationAccess) ||
                             (controlId == RibbonIdReportManagement && NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Design) ||
                             (controlId == RibbonIdCPMSettings) ||
                             (controlId == RibbonIdDBStats) ||
                             (controlId == RibbonIdAuditLog) ||
                             (controlId == RibbonIdDesignModelPermission) ||
                             (controlId == RibbonIdScheduleManagement) ||
                             (controlId == RibbonIdModelImportExport))
                            retval = true;
                    }
                    // The tenant-admin flag is checked separately from the role, so a non-Admin
                    // tenant admin still gets these two controls.
                    if (NeonGlobals.userTenantAdmin)
                    {
                        if (controlId == RibbonIdTenantAdmin || controlId == RibbonIdSupportUser)
                            retval = true;
                    }
                    break;
            }

            // This is for adding a new dropdown (placeholder) (EX: from FBR dropdown to EBR app)
            if (controlId == RibbonIdSubTasks)
                return true;

            // An id not matched in its menu case, or any menu selection outside the five handled
            // here, gives false.
            return retval;
        }
        /// <summary>
        /// Ribbon callback that delegates to GetSelectionVisibleEx using the control's id.
        /// </summary>
        public bool GetSelectionVisible(IRibbonControl control)
        {
            return GetSelectionVisibleEx(control.Id);
        }
        /// <summary>
        /// Unlike the menu checks, this method does not hide anything for the chart sheet. Each
        /// dropdown id is tested by its own if-block against the current sub-menu selection, and
        /// unmatched ids stay false.
        /// </summary>
        public bool GetSelectionVisibleEx(string controlId)
        {
            bool retVal = false;

            // Always disable if the window is hidden
            if (!ServerConnectivity.IsConnected(false)
                || IsActiveWorkbookNull())
                return false;

            // Check if EBR is enabled.
            NorvoNor.NeonGlobals.EBRAccess isEbrEnabled = NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled();

            // show Select Model dropdown only in model metadata, map, formula and adhoc view/design
            if (controlId == RibbonIdSelectModel)
            {
                // The model dropdown is shown only for these five sub-menu selections.
                if (NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdAdminModelMetadata ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdAdminModelMap ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdAdminModelFormula ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdDesignAdhocView ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdRunAdhocView)
                    retVal = true;                
            }

            // show Select Report dropdown only in Ribbon.RibbonIdFormattedReport > RunFormattedReport|DesignFormattedReport | ViewAdhoc|Design
            if (controlId == RibbonIdSelectReport)
            {
                // The report dropdown appears in ad hoc view or design and in formatted report run
                // or design.
                if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdRunFormattedReport ||
                    NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdDesignFormattedReport)
                    retVal = true;                
            }

            // If EBR/FBR and folder dropdown should be visible
            if (controlId == RibbonIdRepositoryCustomDropdown)
            {
                // Besides the listed sub-menus, the folder dropdown is shown in Excel-formulas
                // mode whenever EBR access is Design or Run, whatever the sub-menu.
                if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelFormula ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelMap  ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelMap  ||
                    (IsNeonExcelFormulasMode() && (isEbrEnabled == NorvoNor.NeonGlobals.EBRAccess.Design || isEbrEnabled == NorvoNor.NeonGlobals.EBRAccess.Run))) // If EBR
                    retVal = true;
            }

            // Comprehensive Zoom dropdowns
            if (controlId == RibbonIdComprehensiveZoomInDropdown || controlId == RibbonIdComprehensiveZoomOutDropdown)
            {
                // retVal starts false, and this branch is the only one reached for the zoom
                // dropdown ids, and it assigns only false, so these dropdowns are not shown for
                // any selection.
                if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                    retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Unlike GetGroupVisible, an exception here is not reported; the button is just hidden.
        /// </summary>
        public bool GetButtonVisible(IRibbonControl control)
        {
            try
            {
                return GetButtonVisibleEx(control.Id);
            }
            catch (Exception) { }
            return false;
        }
    }
}
