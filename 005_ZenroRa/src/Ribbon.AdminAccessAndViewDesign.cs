/*
 * Connects ribbon actions to server round-trips that show admin, model and view-design data on
 * Excel sheets. A load method asks a UiApi service for an object, converts it to Excel range
 * descriptions and writes them to the sheet with bindings. A refresh, save or delete method first
 * reads the grid back into those ranges, copies them into the held object, sends it to the server
 * and redraws from the reply. State lives in NeonGlobals pairs (adminObject/adminExcelRanges,
 * modelObject/modelExcelRanges, analysis and view-properties pairs), so a round-trip method needs
 * an earlier load of its pair. View design chooses between properties mode, reuse of the loaded
 * analysis and a fresh fetch, and a guard asks before unsaved cell edits are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorvoNor;
using ZenroRa.RangeProcessor;
using ZenroRa.ReportDesignApi;

namespace ZenroRa
{
    /// <summary>
    /// Class Ribbon.
    /// </summary>
    /// <seealso cref="Microsoft.Office.Core.IRibbonExtensibility" />
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Returns the current selection, optionally clipped to the sheet's used range as computed
        /// by GetTrueUsedRange. For example, selecting whole columns A:Z on a sheet whose used
        /// range is A1:D20 yields A1:D20 when bWithinUsedRange is true.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Range GetSelectedRange(bool bWithinUsedRange)
        {
            // The "as" cast yields null when the selection is not a cell range, such as a selected
            // shape or chart; callers must handle a null result.
            Microsoft.Office.Interop.Excel.Range res = NeonGlobals.excelApplication.Selection as Microsoft.Office.Interop.Excel.Range;

            if (res != null)
            {
                if (bWithinUsedRange)
                {
                    // Excel's Intersect returns null when the two ranges do not overlap, so a
                    // selection lying wholly outside the used range also gives null.
                    res = NeonGlobals.excelApplication.Intersect(
                        res,
                        (Microsoft.Office.Interop.Excel.Range)ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(res.Parent));
                }
            }

            return res;
        }

        /// <summary>
        /// Loads the navigation setup from the server and replaces the shared admin pair outright,
        /// discarding whatever admin screen was shown before.
        /// </summary>
        private static void NavigationAccess()
        {
            NeonGlobals.adminObject = UiApi.NavigationManager.GetNavigationSetup(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// The order matters: the sheet is read into the existing ranges and object before the
        /// server call, so user edits travel with the request; rebuilding the ranges first would
        /// drop them. Needs adminObject from an earlier NavigationAccess call.
        /// </summary>
        private static void RefreshNavigationAccess()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // The server reply replaces the held object, and the ranges are rebuilt from it so the
            // sheet shows exactly what the server returned.
            NeonGlobals.adminObject = UiApi.NavigationManager.RefreshNavigationSetup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Starts the report-management screen; ReportManagementRefresh and ReportManagementDelete
        /// work on the object loaded here.
        /// </summary>
        private static void ReportManagementGet()
        {
            NeonGlobals.adminObject = UiApi.ExcelReport.Get(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Same read, send, redraw sequence as RefreshNavigationAccess, against the report service.
        /// </summary>
        private static void ReportManagementRefresh()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            NeonGlobals.adminObject = UiApi.ExcelReport.Refresh(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Sends the whole edited object rather than a selected row; what remains on the sheet
        /// afterwards is whatever the server's reply contains.
        /// </summary>
        private static void ReportManagementDelete()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            NeonGlobals.adminObject = UiApi.ExcelReport.Delete(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Plain load into the shared admin pair, with no read-back of the sheet beforehand.
        /// </summary>
        private static void AdminUserGroup()
        {
            NeonGlobals.adminObject = UiApi.UserManager.GetUserGroup(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Replaces the admin pair with group data, so a later round-trip method sends this object;
        /// for example, AdminGroup followed by AdminGroupAccessRefresh sends the group object to
        /// the group-access service.
        /// </summary>
        private static void AdminGroup()
        {
            NeonGlobals.adminObject = UiApi.UserManager.GetGroup(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Loads the object that AdminGroupAccessRefresh and AdminGroupAccessSave later read into
        /// and send back.
        /// </summary>
        private static void AdminGroupAccessGet()
        {
            NeonGlobals.adminObject = UiApi.GroupAccess.GetGroupAccess(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        private static void AdminGroupAccessRefresh()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            NeonGlobals.adminObject = UiApi.GroupAccess.RefreshGroupAccess(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Differs from AdminGroupAccessRefresh only in passing true as the first getGridRange flag
        /// before sending to the save endpoint.
        /// </summary>
        private static void AdminGroupAccessSave()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            NeonGlobals.adminObject = UiApi.GroupAccess.SaveGroupAccess(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        private static void AdminUser()
        {
            // Plain load of user data into the shared admin pair; nothing is read back from the
            // sheet first.
            NeonGlobals.adminObject = UiApi.UserManager.GetUser(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Plain load of access-token data into the shared admin pair.
        /// </summary>
        private static void GetAccessToken()
        {
            NeonGlobals.adminObject = UiApi.UserManager.GetAccessToken(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Loads the object that RefreshAccessTokenGenerateRemove later sends back.
        /// </summary>
        private static void GetAccessTokenGenerateRemove()
        {
            NeonGlobals.adminObject = UiApi.UserManager.GetAccessTokenGenerateRemove(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Public, unlike the other admin round-trips, so it can be called from outside this class;
        /// it still depends on GetAccessTokenGenerateRemove having filled the admin pair.
        /// </summary>
        public static void RefreshAccessTokenGenerateRemove()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            NeonGlobals.adminObject = UiApi.UserManager.RefreshAccessTokenGenerateRemove(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        #region ViewDesign
        
        // When the user clicks Get Out button
        public static void ClearViewDesignSheet()
        {
            // Leaves properties mode before the analysis state is dropped, so the properties sheet
            // is handled while the view state still exists.
            GetOutOfViewPropertiesModeAndDeletePropertiesSheet();
            // Get Out also clears out any current state of view (ESM or Adhoc)
            NeonGlobals.analysisObject = null;
            // Both halves of the analysis pair are cleared together; AdhocRefresh checks
            // analysisExcelRanges for null to decide whether a view is loaded.
            NeonGlobals.analysisExcelRanges = null;

            // Find the adhoc sheet and clear things out
            var sheet = getWorkSheet(NeonSheetIDs.SheetIdAdhoc, false);
            // getWorkSheet is called with false and may return nothing, so the clear is skipped
            // when the adhoc sheet is absent.
            if (!sheet.IsNull())
            {
                sheet.Cells.Clear();
            }
        }
        
        /// <summary>
        /// Chooses one of four paths: properties mode always wins over eRefreshMode; otherwise a
        /// layout refresh or a current-view refresh reuses the existing analysis via
        /// AdhocRefreshEx; anything else, including RefreshCurrentViewLayout with no analysis loaded,
        /// fetches a fresh view design.
        /// </summary>
        public static void RefreshViewDesign(RefreshDesignViewModes eRefreshMode, bool bGetOutOfPropertiesMode)
        {
            // Read before leaving properties mode or clearing anything, since ClearViewDesignSheet
            // nulls the analysis state; with no current view this is simply false.
            bool bEsmMode = !NeonGlobals.currentView.IsNull() && NeonGlobals.currentView.IsEsmView();

            // Runs before the null-view check; if there is no view, ClearViewDesignSheet calls the
            // same method again.
            if (bGetOutOfPropertiesMode)
            {
                GetOutOfViewPropertiesModeAndDeletePropertiesSheet();
            }

            // With no view selected, the sheet is cleared and the method returns early, so
            // invalidateControls is not reached on this path.
            if (NeonGlobals.currentView.IsNull())
            {
                ClearViewDesignSheet();
                return;
            }

            // Check if the user asked to Browse ViewProperties or Output Layout
            if (NeonGlobals.bViewDesignPropertiesMode)
            {
                if (bEsmMode)
                {
                    // The ESM properties request takes no analysis options, unlike the adhoc
                    // request below.
                    NeonGlobals.viewPropertiesDesignObject = UiApi.ESMViewApi.GetViewDesign(
                        NeonGlobals.serverUrl,
                        NeonGlobals.authToken,
                        NeonGlobals.currentView.id,
                        NeonGlobals.currentModel,
                        NeonGlobals.currentView.name,
                        true);
                }
                else
                {
                    // Passes the loaded analysis options when one exists, so the properties sheet
                    // reflects them; with no analysis loaded, null is sent.
                    NeonGlobals.viewPropertiesDesignObject = UiApi.AdhocAnalysisApi.GetViewDesign(
                        NeonGlobals.serverUrl,
                        NeonGlobals.authToken,
                        NeonGlobals.currentView.id,
                        NeonGlobals.currentModel,
                        NeonGlobals.currentView.name,
                        true, // propertiesMode,
                        NeonGlobals.analysisObject.IsNull() ? null : NeonGlobals.analysisObject.options);
                }

                // Properties results go into their own pair, leaving analysisObject and
                // analysisExcelRanges untouched so the output layout survives a visit to
                // properties mode.
                NeonGlobals.designViewPropertiesExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.viewPropertiesDesignObject);

                // Actually Apply the Ranges stuff to the worksheet
                // Don't use the current sheet. Find the properties sheet that needs to be displayed
                RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.designViewPropertiesExcelRanges, false, true);
            }
            else if (eRefreshMode == RefreshDesignViewModes.RefreshCurrentViewLayout)
            {
                //refresh current view on existing properties sheet, if current view name is different than the options set
                AdhocRefreshEx(true, eRefreshMode);
            }
            else if (eRefreshMode == RefreshDesignViewModes.RefreshCurrentViewLayout && !NeonGlobals.analysisObject.IsNull())
            {
                //refresh currently selected view in the dropdown
                NeonGlobals.analysisObject.id = NeonGlobals.currentView.id;
                AdhocRefreshEx(true, eRefreshMode);
            }
            else
            {
                // A fresh fetch replaces the whole analysis pair; the adhoc call passes null
                // options, so options from an earlier analysis are not carried over.
                if (bEsmMode)
                {
                    NeonGlobals.analysisObject = UiApi.ESMViewApi.GetViewDesign(
                        NeonGlobals.serverUrl,
                        NeonGlobals.authToken,
                        NeonGlobals.currentView.id,
                        NeonGlobals.currentModel,
                        NeonGlobals.currentView.name,
                        false);
                }
                else
                {
                    NeonGlobals.analysisObject = UiApi.AdhocAnalysisApi.GetViewDesign(
                        NeonGlobals.serverUrl,
                        NeonGlobals.authToken,
                        NeonGlobals.currentView.id,
                        NeonGlobals.currentModel,
                        NeonGlobals.currentView.name,
                        false,
                        null);
                }

                // The ranges are rebuilt from the new object before drawing, so the sheet and the
                // held object describe the same view.
                NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);

                // Actually Apply the Ranges stuff to the worksheet
                RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false, true);
            }

            // Lets the ribbon re-query control states after any of the branches has changed the
            // view state.
            invalidateControls();
        }
        #endregion

        /// <summary>
        /// Reads the sheet with ScanRangesWithTableID on the active sheet rather than getGridRange,
        /// so the formula sheet must be active when this runs.
        /// </summary>
        public static void RefreshModelFormula()
        {
            ReportDesignProcessor.ScanRangesWithTableID(NeonGlobals.excelApplication.ActiveSheet, NeonGlobals.modelExcelRanges);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
            NeonGlobals.modelObject = UiApi.ModelFormulaDesigner.GetFormula(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Same read, send, redraw sequence over the shared model pair; needs modelObject loaded
        /// beforehand.
        /// </summary>
        public static void RefreshModelScope()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
            NeonGlobals.modelObject = UiApi.ModelScopeDesigner.GetScope(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Passes true as the third getGridRange flag, as RefreshModelAttribute does; the other
        /// model refreshes pass false.
        /// </summary>
        public static void RefreshModelDimension()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, true);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
            NeonGlobals.modelObject = UiApi.ModelDimensionDesign.GetModelDimension(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Shares the dimension service class with RefreshModelDimension but calls its attribute
        /// endpoint.
        /// </summary>
        public static void RefreshModelAttribute()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, true);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
            NeonGlobals.modelObject = UiApi.ModelDimensionDesign.GetModelAttribute(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Same pattern as RefreshModelScope, against the model setup service.
        /// </summary>
        public static void RefreshModelSetup()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
            NeonGlobals.modelObject = UiApi.ModelSetupDesign.GetModelSetup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Works on the view-properties pair that the properties branch of RefreshViewDesign fills,
        /// and draws with the same view-binding flags; the first getGridRange flag is true, as in
        /// AdminGroupAccessSave.
        /// </summary>
        public static void RefreshEsmViewProperties()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.designViewPropertiesExcelRanges, true, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.viewPropertiesDesignObject, NeonGlobals.designViewPropertiesExcelRanges);
            NeonGlobals.viewPropertiesDesignObject = UiApi.ESMViewApi.RefreshProperties(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.viewPropertiesDesignObject);
            NeonGlobals.designViewPropertiesExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.viewPropertiesDesignObject);
            RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.designViewPropertiesExcelRanges, false, true);
        }

        private static void AdhocRefresh()
        {
            // The using block disposes the progress scope on every exit, including the early
            // return below.
            using (new ProgressScope(false, Properties.Resources.Progress_Title_Adhoc_Refresh, false))
            {
                // No analysis ranges means no view is loaded; views are refreshed only when at
                // least one model exists, and the method returns in either case.
                if (NeonGlobals.analysisExcelRanges == null)
                {
                    if (NeonGlobals.currentModels.Count > 0)
                    {
                        RefreshViewsAndRefreshSheet();
                    }

                    return;
                }

                // Reuses the loaded analysis and passes the designer-mode flag through to
                // AdhocRefreshEx.
                AdhocRefreshEx(NeonGlobals.IsViewDesignerMode, RefreshDesignViewModes.RefreshCurrentViewLayout);
            }
        }

        /// <summary>
        /// Guards an action that would overwrite the sheet: unsaved changed cells require
        /// confirmation, and refusing aborts the caller by throwing.
        /// </summary>
        public static void ProcessSheetChangedStateOnFormattedReportAction(Microsoft.Office.Interop.Excel.Worksheet oSheet = null)
        {
            // IsSaveDataDisabled receives the argument exactly as passed, before the active-sheet
            // default below is applied.
            if (IsSaveDataDisabled(oSheet))
            {
                return;
            }
            
            bool bSheetParameterGiven = true;
            // Without an explicit sheet the active sheet is used, and the generic prompt is shown
            // instead of one naming the sheet.
            if (oSheet.IsNull())
            {
                oSheet = NeonGlobals.excelApplication.ActiveSheet;
                bSheetParameterGiven = false;
            }

            //evaluate if remaining value changes were not Saved, and prompt the need to discard before continue
            SheetChangedState ssOldSheetState = new SheetChangedState(oSheet);

            // Only cells that SheetChangedState reports as changed trigger the prompt; a null or
            // empty list lets the action continue silently.
            List<ExcelShared.RangeProcessor.GridCell> lstChangedValues = ssOldSheetState.GetChangedDataCells();
            if (lstChangedValues.NotNull() && lstChangedValues.Count() > 0)
            {
                string formatString = Properties.Resources.Ribbon_ProcessSheetChangedStateOnAdhocAction_Adhoc_Analysis_data_changes_were_not_saved__Do_you_want_discard_the_unsaved_changes_;
                if (bSheetParameterGiven)
                {
                    // The workbook name (the sheet's Parent) and the sheet name fill the message,
                    // so the user knows which sheet holds the edits.
                    formatString = string.Format(Properties.Resources.Do_you_want_discard_the_unsaved_changes_SheetName, oSheet.Parent.Name, oSheet.Name);
                }

                // Declining throws a plain Exception with an empty message to stop the caller's
                // action; callers must catch it.
                if (!UserNotification.Confirm(formatString, null, false, ""))
                {
                    throw new Exception("");
                }

                // Only after the user agrees to discard are the tracked changes reset, so the next
                // check starts clean.
                ssOldSheetState.Reset(true);
            }
        }
    }
}
