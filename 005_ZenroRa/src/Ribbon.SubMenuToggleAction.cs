/*
 * Maps a ribbon sub-menu control ID to the action for that sub-task, inside a
 * PauseExcelWindowRedrawsAndEvents scope that is disposed on every exit. The static handler first
 * checks task access. It then manages the report-sheet-changed flag and a warning for leaving
 * report design, activates the worksheet for the ID, and switches on it. Most design and admin
 * cases record the choice in shared NeonGlobals selection fields before acting. Model-design cases
 * fetch a UiObject from the server with the global URL and auth token, store it, convert it to
 * Excel ranges and bind those ranges to the sheet. Adhoc option cases rewrite a display option on
 * the analysis ranges and refresh the grid.
 */
#region Using declarations

using Microsoft.Office.Core;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using NorvoNor;
using NorvoNor.Helpers;

#endregion Using declarations

namespace ZenroRa
{
    // Main Ribbon implementation
    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Handles every sub-menu press by comparing sControlID with RibbonId constants, which must
        /// be compile-time constants to serve as case labels. An ID that matches no case still goes
        /// through the access check, the flag reset and SetActiveWorksheet before the switch does
        /// nothing. NeonGlobals.currentSubMenuSelection is only overwritten inside the cases, so
        /// every check before the switch sees the previous selection.
        /// </summary>
        public static void OnSubMenuToggleActionEx(string sControlID)
        {
            // The using statement disposes the scope object when the block exits by any path,
            // including the early return after a denied access check and any exception thrown by a
            // server request inside a case.
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                // verify user task has access save to save the inscope tab for current subtask
                if (!CheckTaskAccess(sControlID))
                {
                    // Returning here leaves every selection field, the report flag and the active
                    // worksheet untouched, so a denied press has no side effects in this method.
                    return;
                }

                // reset the report sheet change flag unless a report is being designed
                if (NeonGlobals.currentSubMenuSelection != RibbonIdDesignFormattedReport)
                {
                    // currentSubMenuSelection still holds the previous sub-task at this point. So
                    // when the user leaves report design, the flag survives long enough for the
                    // warning check below; resetting it unconditionally would leave that check
                    // relying on isSheetChange() alone.
                    NorvoNorCF.Get.isReportSheetChanged = false;
                }

                // Example: the previous selection is RibbonIdDesignFormattedReport and the press
                // is RibbonIdRunFormattedReport. The flag was not reset above, so if it is true,
                // or isSheetChange() returns true, WarnOnReportDesignChange is called with an
                // empty string before the report runs. Reaching the run-report button from any
                // other sub-task skips the warning.
                if (sControlID == RibbonIdRunFormattedReport &&
                    NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                {
                    // The || short-circuits, so isSheetChange() is only evaluated when the stored
                    // flag is false.
                    if (NorvoNorCF.Get.isReportSheetChanged || isSheetChange())
                    {
                        WarnOnReportDesignChange("");
                    }
                }

                // Runs for every ID, including the empty ID and IDs with no case, and before any
                // case logic, so each case works against the worksheet chosen for sControlID.
                SetActiveWorksheet(sControlID);

                switch (sControlID)
                {
                    // The run-view, adhoc report, EBR, PPT and Word cases, and the run and design
                    // formatted report cases, don't set currentSubMenuSelection in this method.
                    case RibbonIdRunAdhocView:

                        RunAdhocSubTask();
                        break;

                    case RibbonIdRunAdhocModeling:

                        // Modeling restores the adhoc context for its own ID and refreshes before
                        // the selection fields and interactiveAnalysisSubMenu are written. It then
                        // rebinds the grid with a null argument and false.
                        RestoreAdhocContext(RibbonIdRunAdhocModeling, true);
                        AdhocRefresh();
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.interactiveAnalysisSubMenu = sControlID;
                        // Adhoc cases bind through populateGridRangeAndSetViewBinding with null,
                        // whereas the design cases below pass their converted ranges to
                        // populateGridRangeAndSetWorksheetUIBinding.
                        RangeProcessorExcel.populateGridRangeAndSetViewBinding(null, false);
                        break;

                    case RibbonIdRunAdhocFormula:

                        // Same sequence as modeling but without the AdhocRefresh call before the
                        // selection fields are written.
                        RestoreAdhocContext(RibbonIdRunAdhocFormula, true);
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.interactiveAnalysisSubMenu = sControlID;
                        RangeProcessorExcel.populateGridRangeAndSetViewBinding(null, false);
                        break;

                    case RibbonIdRunAdhocReport:
                        DesignReportFromAdhocGrid();
                        break;

                    case RibbonIdRunAdhocEBR:
                        DesignEBRFromAdhocGrid();
                        break;

                    case RibbonIdRunAdhocPPT:
                        // The flag is true for the PPT button and false for the WORD button; both
                        // go through the same method.
                        SendAdhocGridToPPTorWord(true);
                        break;

                    case RibbonIdRunAdhocWORD:
                        SendAdhocGridToPPTorWord(false);
                        break;

                    case RibbonIdRunFormattedReport:
                        RunReportSubTask();
                        break;

                    case RibbonIdDesignFormattedReport:
                        DesignReportSubTask(false);
                        break;

                    case RibbonIdDesignAdhocView:
                        DesignView();
                        break;

                    case RibbonIdDesignModelSetup:
                        DesignModelSetup();
                        break;

                    case RibbonIdDesignModelMap:

                        // Model map sets the pattern shared by most model-design cases. It records
                        // the ID in currentSubMenuSelection and designModelSubMenu, calls
                        // IsSheetContentConsistentWithSubtask, requests the object with
                        // NeonGlobals.serverUrl and authToken, stores it in modelObject, converts
                        // it and binds the ranges. Here the consistency result is discarded, so
                        // the server request always follows.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelMap =
                            UiApi.ModelMapDesign.GetModelMapRequest(NeonGlobals.serverUrl,NeonGlobals.authToken);
                        // modelObject and modelExcelRanges are replaced together, so the bound
                        // ranges come from the object just stored; any later model-design press
                        // overwrites both slots.
                        NeonGlobals.modelObject = modelMap;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelMap);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelFormula:

                        // Formula, scope, dimension, attribute and lookup repeat the model map
                        // sequence, differing only in the UiApi request they call.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelFormula =
                            UiApi.ModelFormulaDesigner.GetModelFormulaRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelFormula;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelFormula);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelScope:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelScope =
                            UiApi.ModelScopeDesigner.GetModelScopeRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelScope;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelScope);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelCalculation:
                        // Calculation records no selection in this method and leaves the work
                        // entirely to OpenDefaultCalculation.
                        OpenDefaultCalculation();
                        break;

                    case RibbonIdDesignModelValidation:

                        // Validation records the selection like the other model-design cases, but
                        // the fetch is made by GetModelValidation rather than filling modelObject
                        // here.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        GetModelValidation();
                        break;

                    case RibbonIdDesignModelDimension:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelDimension =
                            UiApi.ModelDimensionDesign.GetModelDimensionRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelDimension;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelDimension);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelAttribute:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelDimensionAttr =
                            UiApi.ModelDimensionDesign.GetModelAttributeRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelDimensionAttr;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelDimensionAttr);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelPermission:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        // Permissions are tracked under adminSubMenu even though the ID sits among
                        // the model-design cases.
                        NeonGlobals.adminSubMenu = sControlID;
                        // Unlike the model cases above, a true result from the consistency check
                        // ends the case. No permission request is made, and adminObject and
                        // adminExcelRanges keep their previous values.
                        if (IsSheetContentConsistentWithSubtask())
                        {
                            break;
                        }
                        UiObject adminObject =
                            UiApi.ModelPermissionDesign.GetModelPermissionRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        // Permission data goes into the admin slots rather than modelObject and
                        // modelExcelRanges, so pressing this button leaves the model slots as they
                        // were.
                        NeonGlobals.adminObject = adminObject;
                        NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(adminObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        break;

                    case RibbonIdDesignModelLookup:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        UiObject modelLookup =
                            UiApi.ModelLookupDesign.GetModelLookupRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelLookup;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelLookup);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelVariables:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        // The explicit cast to UiObject throws InvalidCastException if the
                        // returned object is of another type. The stored value is then read back
                        // from modelObject for the range conversion.
                        NeonGlobals.modelObject = (UiObject)NorvoNor.UiApi.VariableMembersApi.GetModelVariables(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignVariables:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        // Same shape as the model-variables case but calls
                        // VariableManagementApi.GetVariables; both cases write the same
                        // modelObject and designModelSubMenu slots.
                        NeonGlobals.modelObject = (UiObject)NorvoNor.UiApi.VariableManagementApi.GetVariables(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelLocking:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();

                        // Locking uses ModelLockingDesign.Get and assigns its result straight to
                        // modelObject without a local variable.
                        NeonGlobals.modelObject = ModelLockingDesign.Get(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelExcelRanges =
                            RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDesignModelData:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        // As with permissions, a true consistency result skips the model data
                        // request and leaves modelObject and modelExcelRanges unchanged.
                        if (IsSheetContentConsistentWithSubtask())
                        {
                            break;
                        }
                        UiObject modelData =
                            UiApi.ModelDataDesign.GetModelDataRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelData;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelData);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdModelImportExportData:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        // Import and export follows the same early-exit rule: the server is only
                        // asked for data when the consistency check returns false.
                        if (IsSheetContentConsistentWithSubtask())
                        {
                            break;
                        }
                        UiObject modelImportExport =
                            UiApi.ModelImportExportDataManager.GetModelImportExportDataRequest(
                                NeonGlobals.serverUrl,
                                NeonGlobals.authToken);
                        NeonGlobals.modelObject = modelImportExport;
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(modelImportExport);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        break;

                    case RibbonIdDownloadMetadata:

                        // Download metadata, download data and the three admin model IDs below
                        // only record the selection in currentSubMenuSelection and adminSubMenu;
                        // this method takes no further action for them.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        break;

                    case RibbonIdDownloadData:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        break;

                    case RibbonIdRequestStatus:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        // From request status through support user, each admin case records the ID
                        // in both selection fields first and then calls its own get or refresh
                        // method, so that method runs with the new selection already in place.
                        RunRequestStatus();
                        break;

                    case RibbonIdDBStats:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        GetDBStats();
                        break;

                    case RibbonIdAuditLog:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        GetAuditLog();
                        break;

                    case RibbonIdAdminModelMetadata:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        break;

                    case RibbonIdAdminModelMap:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        break;

                    case RibbonIdAdminModelFormula:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        break;

                    case RibbonIdAdminUser:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        AdminUser();
                        break;

                    case RibbonIdAdminTaskCancel:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        AdminTaskRefresh();
                        break;

                    case RibbonIdAdminAccessToken:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        GetAccessToken();
                        break;

                    case RibbonIdAdminAccessTokenGenerateRemove:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        GetAccessTokenGenerateRemove();
                        break;

                    case RibbonIdAdminGroup:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        AdminGroup();
                        break;

                    case RibbonIdAdminGroupAccess:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        AdminGroupAccessGet();
                        break;

                    case RibbonIdAdminUserGroup:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        AdminUserGroup();
                        break;

                    case RibbonIdNavigationAccess:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        NavigationAccess();
                        break;

                    case RibbonIdCPMSettings:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        RefreshCPMSettings();
                        break;

                    case RibbonIdCPMFormula:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        RefreshCPMFormula();
                        break;

                    case RibbonIdTenantAdmin:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        RefreshTenantAdmin();
                        break;

                    case RibbonIdScheduleManagement:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        GetScheduleManagement();
                        break;

                    case RibbonIdSupportUser:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        RefreshSupportUser();
                        break;

                    case RibbonIdSourceDataLoad:

                        // The source cases record under designModelSubMenu, not adminSubMenu, and
                        // discard the consistency result before delegating to their own method.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        GetSourceDataLoad();
                        break;

                    case RibbonIdSourceModelMap:

                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        GetDataSourceMap();
                        break;

                    case RibbonIdSourceModelSetup:
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.designModelSubMenu = sControlID;
                        IsSheetContentConsistentWithSubtask();
                        GetSourceModelSetup();
                        break;


                    case RibbonIdDesignReportProperties:
                        // Properties doesn't change currentSubMenuSelection, so it acts on
                        // whichever designer is active. The view designer flips
                        // bViewDesignPropertiesMode, the report designer flips
                        // bReportDesignPropertiesMode, and any other sub-task does nothing.
                        // Example: in the report designer with the flag false,
                        // ToggleReportDesignProperties(true) is called.
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        {
                            ToggleViewDesignProperties(!NeonGlobals.bViewDesignPropertiesMode);
                        }
                        else
                        {
                             if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                            {
                                // toggle the properties mode
                                ToggleReportDesignProperties(!NeonGlobals.bReportDesignPropertiesMode);
                            }
                        }

                        break;

                    case RibbonIdPressAdhocFormattingDisabled:
                        // Each of the three retention buttons sets one mode outright rather than
                        // toggling, and none of them touches the selection fields or refreshes the
                        // grid.
                        UiApi.AdhocFormatting.SetRetentionMode(UiApi
                            .AdhocFormatting.RetentionModes.Disabled);
                        break;

                    case RibbonIdPressAdhocFormattingStaticRefreshOnly:
                        UiApi.AdhocFormatting.SetRetentionMode(UiApi
                            .AdhocFormatting.RetentionModes.Static);
                        break;

                    case RibbonIdPressAdhocFormattingDynamic:
                        UiApi.AdhocFormatting.SetRetentionMode(UiApi
                            .AdhocFormatting.RetentionModes.Dynamic);
                        break;

                    case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
                        // Fill on zoom-in is a true toggle: the current value is read and its
                        // negation written, so two presses restore the original setting.
                        UiApi.AdhocFormatting.SetFillOnZoomIn(!UiApi
                            .AdhocFormatting.GetFillOnZoomIn());
                        break;

                    case RibbonIdReportManagement:
                        // Report management is recorded as an admin sub-task before
                        // ReportManagementGet runs.
                        NeonGlobals.currentSubMenuSelection = sControlID;
                        NeonGlobals.adminSubMenu = sControlID;
                        ReportManagementGet();
                        break;

                    case RibbonIdEBRSubtask:
                        OnEBRSubtask();
                        break;

                    case RibbonIdPressEBRAutorefreshOff:
                        // The three autorefresh buttons pass one POVAutoRefresh value each (Off,
                        // Sheet or Document) to the same handler and record no selection.
                        OnEBRAutorefresh(NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent
                            .POVAutoRefresh.Off);
                        break;

                    case RibbonIdPressEBRAutorefreshSheet:
                        OnEBRAutorefresh(NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent
                            .POVAutoRefresh.Sheet);
                        break;

                    case RibbonIdPressEBRAutorefreshDocument:
                        OnEBRAutorefresh(NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent
                            .POVAutoRefresh.Document);
                        break;

                    case RibbonIdCTP:
                        ToggleCTP();
                        break;

                    case RibbonIdAdhocOptionDisplayCodeToggle:
                        // Each adhoc option case writes one option code into
                        // NeonGlobals.analysisExcelRanges and then calls AdhocRefresh so the grid
                        // is redrawn with it. Codes are used as they stand; for example, the code
                        // toggle writes "1" and the label toggle "2" under displayOption.
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.displayOption, "1");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionDisplayLabelToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.displayOption, "2");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressRowsNoneToggle:
                        // Row suppression uses codes "1" through "4" for none, zeros, blanks and
                        // both, and the column cases below reuse the same codes under
                        // suppressColumns.
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressRows, "1");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressRowsZerosToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressRows, "2");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressRowsBlanksToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressRows, "3");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressRowsBothToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressRows, "4");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressColsNoneToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressColumns, "1");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressColsZerosToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressColumns, "2");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressColsBlanksToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressColumns, "3");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionSuppressColsBothToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.suppressColumns, "4");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionIndentOffToggle:
                        // Indent takes the strings "False" and "True" rather than numeric codes.
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.indent, "False");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionIndentOnToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.indent, "True");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionNumberFormatCurrencyToggle:
                        // The format codes don't follow the case order: currency writes "1",
                        // numeric "3" and percentage "2". A new format must match its code, not
                        // its position.
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.format, "1");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionNumberFormatNumericToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.format, "3");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionNumberFormatPercentageToggle:
                        RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges,
                            RangeProcessorUi.AdhocDisplayOptions.format, "2");
                        AdhocRefresh();
                        break;

                    case RibbonIdAdhocOptionShowAlwaysToggle:
                        // Flips the always-show flag in place; no refresh or selection change
                        // follows.
                        NeonGlobals.m_oAdhocPropertiesShowAlways.IsTrue = !NeonGlobals.m_oAdhocPropertiesShowAlways.IsTrue;
                        break;

                    case RibbonIdPressCommentSetting:
                        // The new setting is the opposite of the current Comments.Enabled. With
                        // comments disabled the press passes CommentSetting.On, and with them
                        // enabled it passes Off.
                        OnCommentSettingChange(!NorvoNorCF.Get.Comments.Enabled
                            ? NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.CommentSetting.On
                            : NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.CommentSetting.Off);

                        break;

                    case "":
                        // An empty ID clears only currentSubMenuSelection; designModelSubMenu and
                        // adminSubMenu keep their last values.
                        NeonGlobals.currentSubMenuSelection = "";

                        // For any other top-level menu, the empty ID does nothing beyond clearing
                        // the selection.
                        if (NeonGlobals.currentMenuSelection == RibbonIdDesignModel)
                        {
                            // reset sheet color to model color -- even for root
                            RangeProcessorExcel.SetSheetTabColor(NeonGlobals.excelApplication.ActiveSheet ,NorvoNor.NeonGlobals.modelTabColor);
                        }

                        break;
                }
            }
        }
    }
}
