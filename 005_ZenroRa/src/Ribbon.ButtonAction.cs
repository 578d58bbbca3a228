/*
 * Turns a pressed ribbon or context-menu control into an action on the active Excel sheet and the
 * server behind it. OnButtonActionEx first bails out when Check4EditMode reports true, then pauses
 * redraws and events for the whole dispatch and records the control id in NeonGlobals. Many
 * buttons, such as Refresh, Delete, Save and Run, dispatch a second time on
 * NeonGlobals.currentSubMenuSelection, so their effect depends on the screen last opened. Most
 * branches share a round trip over NeonGlobals: read the sheet into cached Excel ranges, copy them
 * into a UI object, call a server API, replace the globals with its result and repaint. A message
 * gathered in e is shown once at the end unless an early return or exception skips it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using ZenroRa.UiApi;
using ZenroRa.RangeProcessor;
using ZenroRa.ReportDesignApi;
using System.Linq;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;
using ZenroRa.UI;
using ZenroRa.Properties;
using Microsoft.Office.Core;
using NorvoNor;
using System.Deployment.Application;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;


namespace ZenroRa
{
    public partial class Ribbon : Office.IRibbonExtensibility
    {

        /// <summary>
        /// Single entry point for a pressed control, keyed by sControlID. It returns nothing; its
        /// effects are server calls, writes to NeonGlobals and repaints of the active sheet.
        /// Exceptions from those calls are not caught here. They leave the method through the using
        /// scope, which is still disposed, and the closing notification is not shown.
        /// </summary>
        public static void OnButtonActionEx(string sControlID)
        {

            // When Check4EditMode returns true the method returns before the redraw pause is
            // created and before lastActionSelection is written, so nothing at all changes for
            // that press.
            if (Check4EditMode()) { return; }

            // Everything below runs inside this scope. It is also disposed on the early returns
            // for a declined data-leaf zoom and for a formatted-report save that needs a refresh
            // first, and when any call inside throws.
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                // Message collected by the branches and shown once at the end; branches that
                // assign nothing leave it as initialised here.
                string e = "";
                // Stored before dispatch so code called from the branches can see which control
                // started the action; the license update branch later replaces it with the refresh
                // id.
                NeonGlobals.lastActionSelection = sControlID;

                #region Switch on control ID
                // First dispatch, on the pressed control. There is no default case, so an id
                // matched by no label does nothing here and goes straight to the closing
                // notification.
                switch (sControlID)
                {
                    case RibbonIdPressUpdateVariable:
                        // Handled without reading the sub-menu selection, unlike the Refresh
                        // button that follows.
                        VariableUpdateDlg.DisplayVariableUpdate(true);
                        break;
                    // Plain Refresh does not run formatted reports; it re-reads whichever design,
                    // admin, source or drill-through screen the sub-menu names.
                    case RibbonIdPressRefresh:

                        // The work is chosen by the last sub-menu, not by the button. A selection
                        // not listed, for example RibbonIdRunFormattedReport, matches no case and
                        // the press ends with only the notification.
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case RibbonIdRunAdhocView:
                                // Only the ad hoc view refresh is wrapped in a RetainColumnsWidth
                                // scope here; the scope is disposed as soon as AdhocRefresh
                                // returns or throws.
                                using (var retainColumnsWidth = new RetainColumnsWidth())
                                {
                                    AdhocRefresh();
                                }
                                break;
                            case RibbonIdDesignFormattedReport:
                                // Passes false, whereas creating a report through
                                // RibbonIdCreateFormattedReport calls the same method with true.
                                RefreshReportDesign(false);
                                break;
                            case RibbonIdDesignAdhocView:
                                //Retain Current view layout when performing refresh.
                                RefreshViewDesign(Ribbon.RefreshDesignViewModes.RefreshCurrentViewLayout, false);
                                break;
                            case RibbonIdDesignModelSetup:
                                // Each model designer screen, and the variables, locking, data and
                                // import/export screens, has its own refresh helper; none of them
                                // consults the sub-menu again here.
                                RefreshModelSetup();
                                break;
                            case RibbonIdDesignModelMap:
                                RefreshModelMap();
                                break;
                            case RibbonIdDesignModelFormula:
                                RefreshModelFormula();
                                break;
                            case RibbonIdDesignModelScope:
                                RefreshModelScope();
                                break;
                            case RibbonIdDesignModelCalculation:
                                RefreshModelCalculation();
                                break;
                            case RibbonIdDesignModelValidation:
                                RefreshModelValidation();
                                break;
                            case RibbonIdDesignModelDimension:
                                RefreshModelDimension();
                                break;
                            case RibbonIdDesignModelAttribute:
                                RefreshModelAttribute();
                                break;
                            case RibbonIdDesignModelPermission:
                                RefreshModelPermission();
                                break;
                            case RibbonIdDesignModelLookup:
                                RefreshModelLookup();
                                break;
                            case RibbonIdDesignModelVariables:
                                RefreshModelVariables();
                                break;
                            case RibbonIdDesignVariables:
                                RefreshVariables();
                                break;
                            case RibbonIdDesignModelLocking:
                                RefreshModelLocking();
                                break;
                            case RibbonIdDesignModelData:
                                RefreshModelData();
                                break;
                            case RibbonIdModelImportExportData:
                                RefreshModelImportExportData();
                                break;
                            case RibbonIdAdminModelMetadata:
                                // Model metadata has no dedicated helper: the model named by
                                // currentModel is fetched, converted to Excel ranges and painted
                                // with the worksheet UI binding. The three statements must stay in
                                // this order, since each consumes the global written by the one
                                // before.
                                NeonGlobals.adminObject = ModelEditAPI.GetModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);
                                NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                                RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                                break;
                            case RibbonIdAdminModelFormula:
                                // Same fetch, convert and paint sequence as the metadata case, but
                                // the object is the formula list of the current model.
                                NeonGlobals.adminObject = FormulaEditorApi.GetFormulaList(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);
                                NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                                RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                                break;
                            case RibbonIdAdminUser:
                                // The user, task, token, group, navigation, report, CPM, schedule,
                                // status, statistics, audit, source and drill-through screens are
                                // likewise refreshed by named helpers.
                                AdminUser();
                                break;
                            case RibbonIdAdminTaskCancel:
                                AdminTaskRefresh();
                                break;
                            case RibbonIdAdminAccessToken:
                                GetAccessToken();
                                break;
                            case RibbonIdAdminAccessTokenGenerateRemove:
                                RefreshAccessTokenGenerateRemove();
                                break;
                            case RibbonIdAdminGroup:
                                AdminGroup();
                                break;
                            case RibbonIdAdminGroupAccess:
                                AdminGroupAccessRefresh();
                                break;
                            case RibbonIdAdminUserGroup:
                                AdminUserGroup();
                                break;
                            case RibbonIdNavigationAccess:
                                RefreshNavigationAccess();
                                break;
                            case RibbonIdReportManagement:
                                ReportManagementRefresh();
                                break;
                            case RibbonIdCPMSettings:
                                RefreshCPMSettings();
                                break;
                            case RibbonIdCPMFormula:
                                RefreshCPMFormula();
                                break;
                            case RibbonIdTenantAdmin:
                                RefreshTenantAdmin();
                                // Tenant admin is the only refresh target that also calls
                                // invalidateControls after its refresh.
                                invalidateControls();
                                break;
                            case RibbonIdScheduleManagement:
                                RefreshScheduleManagement();
                                break;
                            case RibbonIdRequestStatus:
                                RunRequestStatus();
                                break;
                            case RibbonIdDBStats:
                                RefreshDBStats();
                                break;
                            case RibbonIdAuditLog:
                                RefreshAuditLog();
                                break;
                            case RibbonIdSourceModelSetup:
                                RefreshSourceModelSetup();
                                break;
                            case RibbonIdSourceDataLoad:
                                RefreshSourceDataLoad();
                                break;
                            case RibbonIdSourceModelMap:
                                RefreshDataSourceMap();
                                break;
                            case RibbonIdRunAdhocDrillThrough:
                                RefreshDrillThrough();
                                break;
                        } // control id switch end
                        break;

                    case RibbonIdPressSignalForAllLines:
                    case RibbonIdContextPressSignalForAllLines:
                        // Each signal command has a ribbon id and a context-menu id stacked on one
                        // case, so both entries behave identically.
                        GetPredictSignalsForReport();
                        break;
                    case RibbonIdPressSignalsForSelectedLines:
                    case RibbonIdContextPressSignalsForSelectedLines:
                        GetSelectedLinesSignalsHandler();
                        break;

                    case RibbonIdPressHideSignals:
                    case RibbonIdContextPressHideSignals:
                        // Uses the cached report ranges and report object from the last formatted
                        // report, together with the active sheet of the active workbook at the
                        // moment of the press.
                        Ribbon.HidePredictSignalCells(NeonGlobals.reportExcelRanges, NeonGlobals.reportObject, NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet);
                        break;

                    case RibbonIdPressSignalContext:      // Switch signal mode - Long term Signals -> Context Signal
                    case RibbonIdContextPressSignalContext:
                        GetPredictSignalContext();
                        break;

                    case RibbonIdPressResolveSignals:
                    case RibbonIdContextPressResolveSignals:
                        UserNotification.ShowMessage("Signals Action to be implemented");
                        break;

                    case RibbonIdPressRefreshDropdown:
                        // Refresh dropdown: a formatted report is rerun with true, an ad hoc view
                        // uses the column-width-retaining refresh helper, and every other
                        // selection goes to RefreshNeonFormulas.
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case RibbonIdRunFormattedReport:
                                RunFormattedReport(true);
                                break;
                            case RibbonIdRunAdhocView:
                                AdhocRefreshRetainColumnWidth();
                                break;
                            default:
                                RefreshNeonFormulas();
                                break;
                        }
                        break;
                    case RibbonIdPressRefreshAll:
                        // Maps the sub-menu to the content type given to RefreshAll:
                        // FormattedReport, Adhoc, or NoNeonContent for every other selection,
                        // design and admin screens included.
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case RibbonIdRunFormattedReport:
                                RefreshAll(Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport);
                                break;
                            case RibbonIdRunAdhocView:
                                RefreshAll(Worksheet2ContentBinding.WorksheetContentTypes.Adhoc);
                                break;
                            default:
                                RefreshAll(Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent);
                                break;
                        }
                        break;

                    #region Zoom In Handler

                    // Zoom
                    case RibbonIdPressZoominDefault:
                    case RibbonIdPressZoominDefaultContextMenu:
                    case RibbonIdPressZoomin:
                    case RibbonIdPressZoominContextMenu:
                    case RibbonIdPressZoomin2Leaf:
                    case RibbonIdPressZoomin2LeafContextMenu:
                    case RibbonIdPressZoominAll:
                    case RibbonIdPressZoominAllContextMenu:
                    case RibbonIdPressZoominDataLeaf:
                    case RibbonIdPressZoominDataLeafContextMenu:

                        // All ten zoom-in ids share this block; the inner switch turns the id into
                        // a ZoomInOptions value so one ZoominView call serves them all.
                        using (var retainColumnsWidth = new RetainColumnsWidth())
                        {
                            // A -1 in either coordinate counts as no selection; the zoom is then
                            // skipped without any message and the block ends normally.
                            if (NeonGlobals.selectCellRow != -1 && NeonGlobals.selectCellColumn != -1)
                            {
                                // Initial value only, so the variable is definitely assigned;
                                // every case below overwrites it.
                                AdhocAnalysisApi.ZoomInOptions zoominOption = AdhocAnalysisApi.ZoomInOptions.ZoomInRegular;
                                switch (sControlID)
                                {
                                    // Default and plain zoom-in, from ribbon or context menu, all
                                    // map to the regular option.
                                    case RibbonIdPressZoominDefault:
                                    case RibbonIdPressZoominDefaultContextMenu:
                                    case RibbonIdPressZoomin:
                                    case RibbonIdPressZoominContextMenu:
                                        zoominOption = AdhocAnalysisApi.ZoomInOptions.ZoomInRegular;
                                        break;

                                    case RibbonIdPressZoomin2Leaf:
                                    case RibbonIdPressZoomin2LeafContextMenu:
                                        zoominOption = AdhocAnalysisApi.ZoomInOptions.ZoomInLeaf;
                                        break;

                                    case RibbonIdPressZoominAll:
                                    case RibbonIdPressZoominAllContextMenu:
                                        zoominOption = AdhocAnalysisApi.ZoomInOptions.ZoomInAll;
                                        break;

                                    // Zoom to data leaf is the only zoom option that asks for
                                    // confirmation first.
                                    case RibbonIdPressZoominDataLeaf:
                                    case RibbonIdPressZoominDataLeafContextMenu:

                                        // confirm warning message...
                                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.ZoominDataLeaf_Confirm))
                                        {
                                            // Declining returns from OnButtonActionEx entirely:
                                            // both using scopes are disposed, no zoom runs and the
                                            // closing notification is skipped.
                                            return;
                                        }

                                        zoominOption = AdhocAnalysisApi.ZoomInOptions.ZoomInDataLeaf;
                                        break;

                                    // Reached only if this label list drifts from the outer case
                                    // labels, which are the same ten ids; the exception then
                                    // leaves the method.
                                    default:
                                        throw new Exception("OnButtonActionEx() - unknown zoom option " + sControlID);
                                }

                                // Sends the selected cell coordinates and chosen option;
                                // IsViewDesignerMode is passed through unchanged, as in the
                                // zoom-out, keep-only and remove-only calls.
                                AdhocAnalysisApi.ZoominView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.selectCellRow, NeonGlobals.selectCellColumn, zoominOption, NeonGlobals.IsViewDesignerMode);
                            }
                        }
                        break;
                    #endregion

                    #region Zoom In Options 

                    case RibbonIdPressZoominOptions:
                    case RibbonIdPressZoominOptionsContextMenu:
                        // open the modal dialog
                        UI.Zoom_Options.ZoomOptionsModal.Display();
                        break;

                    // Seven zoom-out ids, an old variant among them, share this braced block and
                    // its RetainColumnsWidth scope.
                    case RibbonIdPressZoomoutOld:
                    case RibbonIdPressZoomout:
                    case RibbonIdPressZoomoutContextMenu:
                    case RibbonIdPressZoomOutDefault:
                    case RibbonIdPressZoomOutDefaultContextMenu:
                    case RibbonIdPressZoomoutRoot:
                    case RibbonIdPressZoomoutRootContextMenu:
                        {
                            using (var retainColumnsWidth = new RetainColumnsWidth())
                            {
                                // Same guard as zoom-in: a -1 row or column skips the zoom
                                // silently.
                                if (NeonGlobals.selectCellRow != -1 && NeonGlobals.selectCellColumn != -1)
                                {
                                    // The old, plain, context and default ids all perform a
                                    // one-step ZoomoutView; only the two root ids build an
                                    // explicit zoom request.
                                    switch (sControlID)
                                    {
                                        case RibbonIdPressZoomoutOld:
                                        case RibbonIdPressZoomout:
                                        case RibbonIdPressZoomoutContextMenu:
                                        case RibbonIdPressZoomOutDefault:
                                        case RibbonIdPressZoomOutDefaultContextMenu:
                                            AdhocAnalysisApi.ZoomoutView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.selectCellRow, NeonGlobals.selectCellColumn, NeonGlobals.IsViewDesignerMode);
                                            break;
                                        case RibbonIdPressZoomoutRoot:
                                        case RibbonIdPressZoomoutRootContextMenu:
                                            // Zoom to root is sent as a generic ZoomView with
                                            // fixed attributes from the zoom options constants:
                                            // direction zoom-out, type root, parent top and
                                            // symmetric true.
                                            AdhocAnalysisApi.ZoomView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.selectCellRow, NeonGlobals.selectCellColumn,
                                                                    UI.Zoom_Options.ZoomAttributes.Attributes.DIRECTION_ZOOMOUT,
                                                                    UI.Zoom_Options.ZoomAttributes.Attributes.TYPE_ROOT,
                                                                    UI.Zoom_Options.ZoomAttributes.Attributes.PARENT_TOP,
                                                                    UI.Zoom_Options.ZoomAttributes.Attributes.SYMMETRIC_TRUE, NeonGlobals.IsViewDesignerMode);
                                            break;
                                        default:
                                            // Unreachable while these labels match the seven outer
                                            // ids; in release builds Debug.Assert is compiled out
                                            // and the id is simply ignored.
                                            System.Diagnostics.Debug.Assert(false);
                                            break;
                                    }
                                }
                            }
                        }
                        break;

                    case RibbonIdPressPivotPage:
                        // HandlePivot receives the target axis as a string; the generic pivot ids
                        // pass null instead of an axis.
                        HandlePivot("Page");
                        break;

                    case RibbonIdPressPivotRow:
                        HandlePivot("Row");
                        break;

                    case RibbonIdPressPivotColumn:
                        HandlePivot("Column");
                        break;

                    case RibbonIdPressPivot:
                    case RibbonIdPressPivotContextMenu:
                        HandlePivot(null);
                        break;
                    #endregion

                    case RibbonIdPressDelete:
                    case RibbonIdPressDeleteSetupItem:
                        // Generic prompt, kept whenever the sub-menu has no specific text below,
                        // for example support user, schedule management and report management.
                        var deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_item_;
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            // In ad hoc modeling Delete means filtering a dimension out of the
                            // model, so the prompt matches the one used by the filter-out button.
                            case RibbonIdRunAdhocModeling:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_filter_out_the_selected_Dimension_from_the_Model_;
                                break;
                            case RibbonIdDesignModelSetup:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Model_;
                                break;
                            case RibbonIdDesignModelMap:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Map_;
                                break;
                            case RibbonIdDesignModelFormula:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Formula_;
                                break;
                            case RibbonIdDesignModelScope:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Scope_;
                                break;
                            case RibbonIdDesignModelCalculation:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Calculation_;

                                // The calculation prompt mentions linked views and reports only
                                // when the model object carries a non-empty params dictionary
                                // holding both counts.
                                if (NeonExtensions.NotNull(NeonGlobals.modelObject.@params) && NeonGlobals.modelObject.@params.Count > 0)
                                {
                                    var linkedViews = 0;
                                    var linkedReports = 0;
                                    object LVcount = null; ;
                                    object LRcount = null;
                                    // Both keys must be present. If linkedViews is missing, the
                                    // linkedReports lookup is not evaluated and the plain
                                    // calculation prompt stays.
                                    if (NeonGlobals.modelObject.@params.TryGetValue("linkedViews", out LVcount) &&
                                        NeonGlobals.modelObject.@params.TryGetValue("linkedReports", out LRcount))
                                    {
                                        // Convert.ToInt32 takes the boxed values in any
                                        // convertible numeric or string form; a null value becomes
                                        // 0, while non-numeric text throws FormatException out of
                                        // the method.
                                        linkedViews = Convert.ToInt32(LVcount);
                                        linkedReports = Convert.ToInt32(LRcount);
                                        // Example: 3 views and 2 reports give the combined message
                                        // with both counts; 0 views and 2 reports give the
                                        // report-only message with 2; 3 views and 0 reports give
                                        // the view-only one; both 0 keep the plain calculation
                                        // prompt.
                                        if (linkedViews > 0 && linkedReports > 0)
                                        {
                                            deleteMessage = String.Format(Properties.Resources.Ribbon_OnButtonAction_Are_you_sure_you_want_to_delete_the_selected_Calculation_when_view_and_report_are_mapped, linkedViews, linkedReports);
                                        }
                                        else if (linkedReports > 0)
                                        {
                                            deleteMessage = String.Format(Properties.Resources.Ribbon_OnButtonAction_Are_you_sure_you_want_to_delete_the_selected_Calculation_when_only_report_is_mapped, linkedReports);
                                        }
                                        else if (linkedViews > 0)
                                        {
                                            deleteMessage = String.Format(Properties.Resources.Ribbon_OnButtonAction_Are_you_sure_you_want_to_delete_the_selected_Calculation_when_only_view_is_mapped, linkedViews);
                                        }
                                    }
                                }

                                break;
                            case RibbonIdDesignModelDimension:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Dimension_;
                                break;
                            case RibbonIdDesignModelAttribute:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Attribute_;
                                break;
                            case RibbonIdDesignModelPermission:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Permission_;
                                break;
                            case RibbonIdDesignModelLookup:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Lookup_;
                                break;
                            case RibbonIdDesignModelVariables:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Variables_;
                                break;
                            case RibbonIdDesignFormattedReport:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Formatted_Analysis_;
                                break;
                            case RibbonIdDesignAdhocView:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_View_;
                                break;
                            case RibbonIdSourceModelSetup:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Source_Model_;
                                break;
                            case RibbonIdSourceModelMap:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Source_Model_Map_;
                                break;
                            case RibbonIdAdminAccessTokenGenerateRemove:
                                deleteMessage = Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_remove_the_access_token_for_the_selected_user_;
                                break;
                            default:
                                break;
                        }
                        // Declining leaves everything untouched: no delete branch runs and e keeps
                        // its initial value.
                        if (UserNotification.Confirm(deleteMessage))
                        {
                            switch (NeonGlobals.currentSubMenuSelection)
                            {
                                case RibbonIdRunAdhocModeling:
                                    // Checked after the confirmation, so with no selected cell the
                                    // user is still asked and then nothing is filtered; this break
                                    // leaves only the inner switch.
                                    if (NeonGlobals.selectCellRow == -1 || NeonGlobals.selectCellColumn == -1) break;
                                    // FilterModel returns the new analysis object, which replaces
                                    // the global before the ranges are rebuilt from it and
                                    // repainted with the view binding.
                                    NeonGlobals.analysisObject = AdhocModelingApi.FilterModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject, NeonGlobals.selectCellRow, NeonGlobals.selectCellColumn);
                                    NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
                                    RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false, true);
                                    break;

                                case RibbonIdDesignModelSetup:
                                    // snag all new or changed user inputs
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    // The delete call receives the object that now carries the
                                    // sheet's current edits, so the read and copy steps above must
                                    // run first.
                                    NeonGlobals.modelObject = ModelSetupDesign.DeleteModelSetup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    // Unlike the other model designers, the returned object is not
                                    // converted and painted here; the setup screen is rebuilt
                                    // through DesignModelSetup(true) and RefreshModels is called
                                    // afterwards.
                                    DesignModelSetup(true);
                                    RefreshModels();
                                    break;
                                case RibbonIdDesignModelMap:
                                    // Common model-designer delete: read the sheet into
                                    // modelExcelRanges, copy those values into modelObject, send
                                    // it, then replace both globals with the result and repaint.
                                    // Skipping the first two steps would send the state of the
                                    // last paint instead of the user's edits.
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelMapDesign.DeleteModelMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    // The map sheet is repainted only when the result has at least
                                    // one range; with zero ranges the sheet and modelExcelRanges
                                    // keep their pre-delete contents while modelObject already
                                    // holds the result.
                                    if (NeonGlobals.modelObject.ranges.Count > 0)
                                    {
                                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    }
                                    break;
                                case RibbonIdDesignModelFormula:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    // Formula, scope, calculation, dimension, attribute and lookup
                                    // deletes repaint unconditionally, even when the returned
                                    // object has no ranges, unlike the map and import/export
                                    // branches.
                                    NeonGlobals.modelObject = ModelFormulaDesigner.DeleteFormula(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdDesignModelScope:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelScopeDesigner.DeleteScope(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdDesignModelCalculation:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelCalculationDesigner.DeleteModelCalculation(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdDesignModelDimension:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelDimensionDesign.DeleteModelDimension(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdDesignModelAttribute:
                                    // Attribute sheets are read with fixed members only, as in
                                    // RefreshModelAttribute, unlike the other model designers.
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, bIncludeOnlyFixedMember: true);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    // Attribute deletes go through the dimension designer API
                                    // after the fixed-member read above.
                                    NeonGlobals.modelObject = ModelDimensionDesign.DeleteModelAttribute(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdDesignModelPermission:
                                    // Permissions live in the admin globals rather than the model
                                    // ones, so this branch reads, sends and repaints adminObject
                                    // and adminExcelRanges.
                                    RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                                    NeonGlobals.adminObject = ModelPermissionDesign.DeleteModelPermission(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                                    NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                                    break;
                                case RibbonIdDesignModelLookup:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelLookupDesign.DeleteModelLookup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    break;
                                case RibbonIdModelImportExportData:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                    NeonGlobals.modelObject = ModelImportExportDataManager.DeleteModelImportExportData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                    // As for maps, a result with an empty range list leaves the
                                    // sheet and modelExcelRanges as they were.
                                    if (NeonGlobals.modelObject.ranges.Count > 0)
                                    {
                                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                    }
                                    break;
                                case RibbonIdDesignFormattedReport:
                                    // Formatted report, view, source model and source map deletes
                                    // are delegated to helpers; this is the only delete branch
                                    // that assigns a completion message.
                                    DeleteFormattedReport();
                                    e = Properties.Resources.Ribbon_OnButtonAction_Formatted_Analysis_was_deleted;
                                    break;
                                case RibbonIdDesignAdhocView:
                                    DeleteView();
                                    break;
                                case RibbonIdSourceModelSetup:
                                    DeleteSourceModelSetup();
                                    break;
                                case RibbonIdSourceModelMap:
                                    DeleteDataSourceMap();
                                    break;
                                case RibbonIdAdminAccessTokenGenerateRemove:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                                    // Removing a token uses the admin read, copy, call and repaint
                                    // sequence; generating one is handled under Save for the same
                                    // sub-menu.
                                    NeonGlobals.adminObject = UserManager.RemoveAccessToken(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                                    NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                                    break;
                                case RibbonIdSupportUser:
                                    RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
                                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                                    // Support users have no dedicated prompt, so the generic
                                    // delete text was confirmed before this runs.
                                    NeonGlobals.adminObject = UserManager.DeleteSuportUser(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                                    NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                                    break;
                                //Schedule Management
                                case RibbonIdScheduleManagement:
                                    DeleteScheduleManagement();
                                    break;
                                default:

                                    // Report Management
                                    if (NeonGlobals.currentSubMenuSelection == RibbonIdReportManagement)
                                    {
                                        ReportManagementDelete();
                                    }

                                    break;
                            }
                        }
                        break;

                    case RibbonIdPressDeleteDimensionHierarchy:
                        // Cancelling does nothing and confirming calls OnDeleteDimensionHierarchy;
                        // publish, EBR repair and migration below use the same negated-confirm
                        // shape.
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_Hierarchy))
                        {
                            //do nothing
                        }
                        else
                        {
                            OnDeleteDimensionHierarchy();
                        }
                        break;

                    case RibbonIdPressFilterOutDimension:
                        // Same filter as Delete in ad hoc modeling but reachable from any
                        // sub-menu; the break inside the if leaves the outer switch when no cell
                        // is selected.
                        if (UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_filter_out_the_selected_Dimension_from_the_Model_))
                        {
                            if (NeonGlobals.selectCellRow == -1 || NeonGlobals.selectCellColumn == -1) break;
                            NeonGlobals.analysisObject = AdhocModelingApi.FilterModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject, NeonGlobals.selectCellRow, NeonGlobals.selectCellColumn);
                            NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
                            RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false, true);
                        }
                        break;

                    case RibbonIdPressKeepOnly:
                    case RibbonIdPressKeepOnlyContextMenu:
                        using (var retainColumnsWidth = new RetainColumnsWidth())
                        {
                            // Keep-only and remove-only act on the whole multi-cell selection
                            // rather than on selectCellRow and selectCellColumn; an empty
                            // selection sends nothing.
                            var selection = GetMultipleSelectedCells();
                            if (selection.Count > 0)
                            {
                                AdhocAnalysisApi.KeepOnlyView(NeonGlobals.serverUrl, NeonGlobals.authToken, selection, NeonGlobals.IsViewDesignerMode);
                            }
                        }
                        break;

                    case RibbonIdPressRemoveOnly:
                    case RibbonIdPressRemoveOnlyContextMenu:
                        using (var retainColumnsWidth = new RetainColumnsWidth())
                        {
                            var selection = GetMultipleSelectedCells();
                            if (selection.Count > 0)
                            {
                                AdhocAnalysisApi.RemoveOnlyView(NeonGlobals.serverUrl, NeonGlobals.authToken, selection, NeonGlobals.IsViewDesignerMode);
                            }
                        }
                        break;

                    case RibbonIdPressSave:
                        // Default success text for Save; branches that assign no message of their
                        // own, such as permission, lookup, variables, locking and the admin
                        // screens, report this one.
                        e = Properties.Resources.Ribbon_OnButtonAction_Save_operation_was_successful;

                        // see if neon formulas changed and save them
                        // regardless, always save data
                        SaveDataNeonFormulas();

                        if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView)
                        {
                            // Decided before the sheet is read. Static retention gives false;
                            // Dynamic gives true only when the sheet-change state flags a metadata
                            // change; any other mode gives true. Example: Dynamic with
                            // MetadataChanged false means no formatting capture and a repaint with
                            // false as the last argument.
                            var metadataChanged = (AdhocFormatting.GetRetentionMode() != AdhocFormatting.RetentionModes.Static) &&
                                (AdhocFormatting.GetRetentionMode() != AdhocFormatting.RetentionModes.Dynamic || NeonGlobals.m_oSheetChangedState.MetadataChanged);

                            // Reads the ad hoc grid with the flags false and true, then copies the
                            // values into analysisObject so both the capture and the save see the
                            // user's edits.
                            RangeProcessorExcel.getGridRange(NeonGlobals.analysisExcelRanges, false, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.analysisObject, NeonGlobals.analysisExcelRanges);

                            // if necessary, refresh formatting captured after cursorToLegacy() or the option to capture is on with no edits made by users
                            if (metadataChanged)
                            {
                                AdhocFormatting.Capture(NeonGlobals.analysisObject, AdhocFormatting.AdhocOps.Refresh, null);
                            }

                            // A null currentView goes to the ad hoc save; only a view reporting
                            // IsEsmView uses the ESM save API.
                            if (NeonGlobals.currentView != null && NeonGlobals.currentView.IsEsmView())
                            {
                                NeonGlobals.analysisObject = ESMViewApi.SavedataView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject);
                            }
                            else
                            {
                               NeonGlobals.analysisObject = AdhocAnalysisApi.SavedataView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject);
                            }

                            // The saved object replaces analysisObject and is repainted, with
                            // metadataChanged passed on as the last argument.
                            NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
                            RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false, metadataChanged);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Data_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport)
                        {
                            // need to refresh?
                            if (!IsValidExcelSession4SaveWithoutRefresh())
                            {
                                // Writeback is refused unless
                                // IsValidExcelSession4SaveWithoutRefresh allows it; the return
                                // skips the closing notification, and SaveDataNeonFormulas has
                                // already run by then.
                                UserNotification.ShowMessage(Properties.Resources.No_Data_Writeback_Without_Refresh_First);
                                return;
                            }

                            // Only ranges of type FIXED are re-read, each from the active sheet at
                            // its stored position and size; other ranges keep the values cached at
                            // the last paint. The comparison is exact and case-sensitive.
                            Excel.Worksheet sheet = (Excel.Worksheet)NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                            foreach (var range in NeonGlobals.reportExcelRanges.Members)
                            {
                                if (range.Type == "FIXED")
                                {
                                    // Example: a FIXED range starting at row 5, column 2 with 3
                                    // rows and 4 columns gets the 3 by 4 block from that corner of
                                    // the active sheet.
                                    range.Values = RangeProcessorExcel.getGridValues(sheet, range.StartRow, range.StartColumn, range.RowCount, range.ColumnCount);
                                }
                            }

                            // The refreshed ranges are copied into reportObject and sent with the
                            // current report's name; the returned object replaces reportObject.
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.reportObject, NeonGlobals.reportExcelRanges);
                            NeonGlobals.reportObject = ReportDesignMethodApi.WritebackFormattedReport(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport.name, NeonGlobals.reportObject);
                            // setExcelRange writes a new reportExcelRanges through its out
                            // parameter; populateGridRange paints it, and SetReportingBinding
                            // records the report id, name, content type, ranges and object.
                            ReportDesignProcessor.setExcelRange(out NeonGlobals.reportExcelRanges, NeonGlobals.reportObject);
                            RangeProcessorExcel.populateGridRange(NeonGlobals.reportExcelRanges);
                            Worksheet2ContentBinding.SetReportingBinding(NeonGlobals.reportObject.id,
                                NeonGlobals.currentReport.name,
                                Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport,
                                NeonGlobals.reportExcelRanges,
                                NeonGlobals.reportObject,
                                false
                                );
                            // Runs after the binding is reset, as it also does after the tenant
                            // admin refresh and app creation.
                            invalidateControls();
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Data_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup)
                        {
                            // Most design and admin save branches below follow one sequence: read
                            // the sheet with getGridRange(ranges, true), copy into the matching
                            // object, save through the screen's API, rebuild ranges from the
                            // returned object and repaint. Model screens use the model globals;
                            // admin screens and permissions use the admin globals.
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelSetupDesign.SaveModelSetup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Model_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelMap)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelMapDesign.SaveModelMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Map_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelFormula)
                        {
                            // Formula saves do not use getGridRange; the ranges are rescanned from
                            // the active sheet by table id with the flag true before conversion.
                            ReportDesignProcessor.ScanRangesWithTableID(NeonGlobals.excelApplication.ActiveSheet, NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelFormulaDesigner.SaveFormula(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Formula_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelScope)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelScopeDesigner.SaveScope(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Scope_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelCalculationDesigner.SaveModelCalculation(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Calculation_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelDimension)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelDimensionDesign.SaveModelDimension(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Dimension_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelAttribute)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            // Attribute saves go through the dimension designer API and report the
                            // dimension saved message.
                            NeonGlobals.modelObject = ModelDimensionDesign.SaveModelAttribute(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Dimension_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelPermission)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = ModelPermissionDesign.SaveModelPermission(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelLookup)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelLookupDesign.SaveModelLookup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignVariables)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            // Global variables and model variables have separate save APIs in
                            // NorvoNor.UiApi but share the model globals.
                            NeonGlobals.modelObject = NorvoNor.UiApi.VariableManagementApi.SaveVariables(
                                NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelVariables)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = NorvoNor.UiApi.VariableMembersApi.SaveModelVariables(
                                NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelLocking)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelLockingDesign.Save(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelData)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelDataDesign.SaveModelData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdModelImportExportData)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelImportExportDataManager.SaveModelImportExportData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Import_Export_definition_was_saved_);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelMetadata)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            // The value SaveModel returns is not used; the model is fetched again
                            // by currentModel and that copy is converted and painted.
                            ModelEditAPI.SaveModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel, NeonGlobals.adminObject);
                            //retrieve the newly saved view and paint it...
                            NeonGlobals.adminObject = ModelEditAPI.GetModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelMap)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            // The map save is followed by a fetch of the whole model, not the map,
                            // so the sheet shows what GetModel returns for currentModel.
                            ModelMapEditApi.SaveModelMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminObject = ModelEditAPI.GetModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelFormula)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = FormulaEditorApi.SaveFormulaList(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDownloadMetadata)
                        {
                            // Save on the metadata download screen sends no grid contents, only
                            // the server address and token.
                            ModelMapEditApi.PullHAModel(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminUser)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveUser(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminTaskCancel)
                        {
                            // Task cancellation reuses the Save button and is handled entirely by
                            // AdminTaskCancel.
                            AdminTaskCancel();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminAccessToken)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveAccessToken(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminAccessTokenGenerateRemove)
                        {
                            // Unlike the neighbouring admin saves, the grid is read without the
                            // second argument, as in the token remove branch under Delete.
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.GenerateAccessToken(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminGroup)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveGroup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminGroupAccess)
                        {
                            // Group access saving is delegated to AdminGroupAccessSave rather than
                            // the inline admin sequence.
                            AdminGroupAccessSave();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminUserGroup)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveUserGroup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdNavigationAccess)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = NavigationManager.SaveNavigationAccess(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdReportManagement)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            // Report management contents travel to ExcelReport.Save through
                            // adminObject.
                            NeonGlobals.adminObject = ExcelReport.Save(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdCPMSettings)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveCPMSettings(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdSupportUser)
                        {
                            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                            NeonGlobals.adminObject = UserManager.SaveSuportUser(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
                            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdScheduleManagement)
                        {
                            // Schedule management and source model saves are delegated to helpers
                            // that assign no message here, so the generic Save text is shown.
                            SaveScheduleManagement();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocModeling)
                        {
                            // In the ad hoc modeling and ad hoc formula screens Save opens the
                            // data form with false and sends nothing itself.
                            DataForm.Show(false);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocFormula)
                        {
                            DataForm.Show(false);
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup)
                        {
                            SaveSourceModelSetup();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelMap)
                        {
                            SaveDataSourceMap();
                        }
                        break;

                    case RibbonIdPressSaveSplitMain:
                        // Passes false to the save helpers where the Save As branch passes true;
                        // sub-menus other than these three do nothing.
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
                        {
                            SaveSourceDataLoad();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                        {
                            // With multi cascade blocks enabled, a failed validateCascadeName
                            // leaves the switch before saving, so no success message is set and
                            // isReportSheetChanged keeps its value.
                            if (NorvoNor.NeonGlobals.EnableMultiCascadeBlocks)
                            {
                                if (!validateCascadeName())
                                {
                                    break;
                                }
                            }
                            // The false argument here against true under Save As is the only
                            // difference between the two formatted report saves.
                            SaveFormattedReport(false);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Formatted_Analysis_definition_saved_);
                            // Cleared only after SaveFormattedReport returns, so a save that
                            // throws leaves the sheet marked as changed.
                            NorvoNor.NorvoNorCF.Get.isReportSheetChanged = false;
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        {
                            SaveViewDesign(false);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_View_definition_was_saved_);
                        }

                        break;

                    case RibbonIdPressSaveAs:
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
                        {
                            // Save As mirrors the split save button, using the file variant for
                            // source data load.
                            SaveSourceDataLoadFile();
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                        {
                            if (NorvoNor.NeonGlobals.EnableMultiCascadeBlocks)
                            {
                                if (!validateCascadeName())
                                {
                                    break;
                                }
                            }
                            SaveFormattedReport(true);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_Formatted_Analysis_definition_saved_);
                            NorvoNor.NorvoNorCF.Get.isReportSheetChanged = false;
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        {
                            SaveViewDesign(true);
                            e = string.Format(Properties.Resources.Ribbon_OnButtonAction_View_definition_was_saved_);
                        }
                        break;

                    case RibbonIdPressSaveApp:
                        // Reads the admin grid with true, creates the application from it and
                        // paints the returned object; no message is set.
                        RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true);
                        RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
                        NeonGlobals.adminObject = UserManager.SaveNewAppTenantAdmin(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);

                        //retrieve what we have newly create for the created app, and paint it...
                        NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        break;

                    case RibbonIdPressRun:
                        // Sub-menus with no Run action below match no branch and leave e as set
                        // here.
                        e = "";

                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation)
                        {
                            // Running a calculation reads the sheet without the second flag, sends
                            // modelObject to RunModelCalculation and paints the returned object.
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelCalculationDesigner.RunModelCalculation(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            e = Properties.Resources.Ribbon_OnButtonAction_Calculation_was_run_successfully;

                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDownloadMetadata)
                        {
                            // Both download requests send only the server address and token; the
                            // messages state that the request has been accepted.
                            ModelManager.MetadataDownload(NeonGlobals.serverUrl, NeonGlobals.authToken);
                            e = Properties.Resources.Ribbon_OnButtonAction_Metadata_Download_request_has_been_accepted__use_Request_Status_for_progress_status;
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDownloadData)
                        {
                            ModelManager.DataDownload(NeonGlobals.serverUrl, NeonGlobals.authToken);
                            e = Properties.Resources.Ribbon_OnButtonAction_Data_Download_request_has_been_accepted__use_Request_Status_for_progress_status;
                        }

                        break;

                    case RibbonIdPressCreateModel:
                        // Model creation needs the current sheet edits, so the grid is read and
                        // copied into modelObject before CreateModel; RefreshModels runs after the
                        // repaint.
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup)
                        {
                            // snag all new or changed user inputs
                            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                            NeonGlobals.modelObject = ModelSetupDesign.CreateModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                            //retrieve the newly saved view and paint it...
                            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                            RefreshModels();
                            e = Properties.Resources.Ribbon_OnButtonAction_Model_was_created_successfully;
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup)
                        {
                            // Source model creation is delegated to CreateSourceMapModel and sets
                            // no message.
                            CreateSourceMapModel();
                        }
                        break;

                    case RibbonIdPressDeleteModel:
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup)
                        {
                            // Clearing asks first in both setup screens; declining changes nothing
                            // and sets no message.
                            if (UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_clear_the_selected_model_))
                            {
                                RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
                                RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
                                NeonGlobals.modelObject = ModelSetupDesign.DeleteModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
                                NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                                RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                                RefreshModels();
                                e = Properties.Resources.Ribbon_OnButtonAction_Model_was_cleared_successfully;
                            }
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup)
                        {
                            if (UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_clear_the_selected_model_))
                            {
                                ClearSourceModel();
                                e = Properties.Resources.Ribbon_OnButtonAction_Model_was_cleared_successfully;
                            }
                        }
                        break;

                    case RibbonIdPressLabelAsCalculation:
                        OpenAttachedCalculation();
                        break;

                    case RibbonIdPressLabelAsComments:
                        // Comments and formulas both go through CaptureAdhocData with null,
                        // differing only in the flag: false for comments, true for formulas.
                        CaptureAdhocData(null, false);
                        break;

                    case RibbonIdPressLabelAsFormulas:
                        CaptureAdhocData(null, true);
                        break;

                    case RibbonIdPressCreateApp:
                        // Creating an app takes no sheet input: the admin object comes straight
                        // from NewAppTenantAdmin, is painted, and invalidateControls follows.
                        NeonGlobals.adminObject = UserManager.NewAppTenantAdmin(NeonGlobals.serverUrl, NeonGlobals.authToken);
                        NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
                        invalidateControls();
                        break;

                    case RibbonIdPressUpdateLicenses:
                        // Overwrites the id recorded at the top, so anything reading
                        // lastActionSelection from here on, including during SaveTenantAdmin, sees
                        // the refresh id.
                        NeonGlobals.lastActionSelection = RibbonIdPressRefresh;
                        SaveTenantAdmin();
                        // Set only after SaveTenantAdmin returns, so an exception there skips this
                        // message.
                        e = Properties.Resources.Ribbon_OnButtonAction_Update_Licenses_succeeded;
                        break;

                    case RibbonIdPressDeleteApp:
                        // No confirmation here; the confirm step belongs to the separate
                        // RibbonIdPressConfirmDeleteApp button.
                        DeleteApp();
                        break;

                    case RibbonIdPressConfirmDeleteApp:
                        if (UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_Application_))
                        {
                            // The success text is set only after ConfirmDeleteApp returns.
                            ConfirmDeleteApp();
                            e = Properties.Resources.Ribbon_OnButtonAction_Delete_App_succeeded;
                        }
                        break;

                    case RibbonIdCreateFormattedReport:
                        // The warning comes before a report is chosen. A -1 index leaves
                        // currentReportIndex unchanged and skips the refresh; any other index is
                        // stored and then RefreshReportDesign(true) runs.
                        WarnOnReportDesignChange();
                        int reportIndex = NeonGlobals.GetNewOrSelectReportIndex();
                        if (reportIndex != -1)
                        {
                            NeonGlobals.currentReportIndex = reportIndex;
                            RefreshReportDesign(true);
                        }
                        break;

                    case RibbonIdPressVariables:
                    case RibbonIdPressMetadataManager:  // This tag value will be RibbonIdPressMetadataManager when pressing "NeonFormulas" Option
                        // Constructed with false and not kept, so only the constructor's effects
                        // matter; this happens even when the cascade check below skips
                        // ShowNeonFormulaManager.
                        new NorvoNor.NeonFormulaManager(false);
                        // The cascade name is validated only when the formatted report designer is
                        // selected in Excel and multi cascade blocks are enabled; with && the
                        // validation is not called otherwise, and a false result skips the
                        // manager.
                        if (NorvoNor.NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel && NorvoNor.NeonGlobals.EnableMultiCascadeBlocks && !validateCascadeName())
                        {
                            break;
                        }
                        ShowNeonFormulaManager();
                        break;

                    case RibbonIdPressFormulaReferences:
                        // The manager, drill, import/export, formatting and dimension buttons from
                        // here on each call a single helper with no sub-menu check and no message.
                        ShowDimensionFormulaReferencesManager();
                        break;

                    case RibbonIdPressParameters:
                        ShowParametersManager();
                        break;
                    case RibbonIdPressScheduler:
                        ShowSchedulerManager();
                        break;
                    case RibbonIdPressAttributes:
                        ShowNeonFormulaAttributesManager();
                        break;
                    case RibbonIdPressBreakback:
                        ShowBreakbackManager();
                        break;
                    case RibbonIdModelImportExport:
                        ModelImportExport();
                        break;
                    case RibbonIdPressDrillThrough:
                        OnDrillThrough();
                        break;
                    case RibbonIdPressGoBack:
                        OnGoBack();
                        break;
                    case RibbonIdPressExportData:
                        OnExportData();
                        break;
                    case RibbonIdPressImportData:
                        OnImportData();
                        break;
                    case RibbonIdPressAdhocFormattingOptionClearHiddenFormats:
                        AdhocFormatting.ClearHiddenFormats();
                        break;
                    case RibbonIdPressManageDimensions:
                        OnManageDimensions();
                        break;
                    case RibbonIdPressPublishDimensionHierarchy:
                        // Publishing asks with its own caption; cancelling does nothing.
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.Publish_DimensionSetup_Confirmation, sCaption: "Publish Dimension Hierarchy"))
                        {
                            //do nothing
                        }
                        else
                        {
                            OnPublishDimensionHierarchy();
                        }
                        break;
                    case RibbonIdPressConvertReport2ExcelFormulas:
                        OnConvertReport2ExcelFormulas();
                        break;
                    case RibbonIdPressConvertWorkbook2ExcelFormulas:
                        OnConvertWorkbook2ExcelFormulas();
                        break;
                    case RibbonIdPressDocumentUpload:
                        // Upload and upload-as share OnDocumentUpload and differ only in the
                        // boolean; snapshots split likewise between TakeReportSnapshot(false) and
                        // (true), with file snapshots going to ReportSharing.
                        NorvoNor.Helpers.ReportSharing.OnDocumentUpload(false);
                        break;
                    case RibbonIdPressDocumentUploadAs:
                        NorvoNor.Helpers.ReportSharing.OnDocumentUpload(true);
                        break;
                    case RibbonIdPressTakeSnapshotPersistent:
                        TakeReportSnapshot(false);
                        break;
                    case RibbonIdPressTakeSnapshotEmail:
                        TakeReportSnapshot(true);
                        break;
                    case RibbonIdPressTakeSnapshotFile:
                        ReportSharing.OnDocumentSnapshot();
                        break;
                    case RibbonIdPressSubVarsRun:
                        OnSubVarRun();
                        break;
                    case RibbonIdPressCopyFormulas:
                        // Sub-var run, copy formulas and paste formulas each call one helper
                        // without confirmation.
                        CopyFormulas();
                        break;
                    case RibbonIdPressPasteFormulas:
                        PasteFormulas();
                        break;
                    case RibbonIdPressRepairEBRFormulas:
                        // EBR repair and the migration conversion each ask first and come in an
                        // active-sheet and an all-sheets form; the empty if body means cancelling
                        // does nothing.
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.EBR_Repair_Confirmation))
                        { }
                        else
                        {
                            RangeProcessorExcel.RepairEBRFormulasActiveSheet();
                        }
                        break;
                    case RibbonIdPressRepairEBRFormulasAllSheets:
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.EBR_Repair_Confirmation))
                        { }
                        else
                        {
                            RangeProcessorExcel.RepairEBRFormulasAllSheets();
                        }
                        break;
                    case RibbonIdPressEQAMigration:
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.EQA_Conversion_Confirmation))
                        { }
                        else
                        {
                            RangeProcessorExcel.MDXConversionActiveSheet();
                        }
                        break;
                    case RibbonIdPressEQAMigrationAllSheets:
                        if (!NorvoNor.UserNotification.Confirm(Properties.Resources.EQA_Conversion_Confirmation))
                        { }
                        else
                        {
                            RangeProcessorExcel.MDXConversionAllSheets();
                        }
                        break;
                    case RibbonIdPressInfoWarningMore:
                        // Opens a fixed help page through OpenURLInBrowser; no workbook state is
                        // touched.
                        NorvoNor.Ribbon.OpenURLInBrowser("https://help.vendor.example/Online_Help_Modeling/SpotlightXL_Install/Install.htm");
                        break;
                    //If a user moves from source transaction to destination model, we need to navigate to signal inspector
                    case RibbonIdPressGoToSourceSignalContext:
                        {
                            OnGoBackToReport();
                            break;
                        }
                }
                #endregion

                // Runs for every press that reaches the end of the using block, including ids no
                // case handled and branches that assign no message; the two early returns and any
                // exception bypass it.
                UserNotification.ShowNonModalMessage(e, 4000, 600);
            }

        } // OnButtonActionEx end
  }
}
