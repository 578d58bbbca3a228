/*
 * Ribbon handlers and helpers that load report designs, formatted reports and ad hoc views into
 * Excel worksheets, and keep the selection state in NeonGlobals current. A ribbon selection first
 * passes an edit-mode check (toggling Excel's Interactive flag). It then dispatches on the active
 * sub-menu to refresh a report design, show a view, or run a report, each with redraws, events and
 * auto-calculation paused. Server results come back as range objects that are written to a sheet
 * by populateGridRange and recorded by a binding call, so a later refresh can read the same ranges
 * back. Shared state includes the current report and view indexes, the cached workbook, the last
 * designed report name and the design/properties mode flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using EXCELLIB = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using ExcelShared.RangeProcessor;
using ZenroRa.RangeProcessor;
using ZenroRa.ReportDesignApi;
using static ZenroRa.RangeProcessor.RangeProcessorUi;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using static ZenroRa.UiApi.AdhocAnalysisApi;
using static ZenroRa.UiApi.ESMViewApi;
using static ZenroRa.ReportDesignApi.ReportDesignProcessor;
using static ZenroRa.ReportDesignApi.ReportDesignMethodApi;
using static ZenroRa.RangeProcessor.RangeProcessorExcel;
using static NorvoNor.ModelApi;

namespace ZenroRa
{
    public partial class Ribbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Ribbon dropdown handler, where idx is the position of the clicked item. The meaning of
        /// idx depends on the sub-menu: it is a report index for the report menus and a view index
        /// for the ad hoc menus.
        /// </summary>
        public void OnReportSelection(Office.IRibbonControl control, string val, int idx)
        {
            try
            {
                // Nothing may be written to sheets while a cell is being edited, so the handler
                // stops after the edit-mode message.
                if (Check4EditMode())
                {
                    return;
                }
                // Redraws, events and auto-calculation stay off for the whole load and are
                // restored when the using block ends, even if an exception is thrown.
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: false, bDisableAutoCalculation: true))
                {
                    if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                    {
                        // If a design is in progress and the user declines the warning, this
                        // throws. The catch below then ends the handler before the report index
                        // changes.
                        WarnOnReportDesignChange();
                        NeonGlobals.currentReportIndex = idx;
                        RefreshReportDesign(true);
                    }
                    else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView || NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView)
                    {
                        // View design and view run share this path. GetDefaultView itself checks
                        // the sub-menu again to choose between design layout and data.
                        NeonGlobals.currentViewIndex = idx;
                        GetDefaultView(true);
                    }
                    else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport)
                    {
                        NeonGlobals.currentReportIndex = idx;
                        // false means a fresh run, not a refresh of the grid already on the sheet.
                        RunSelectedReport(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a declined design-change warning, ends here as a user
                // message, so no exception leaves the ribbon callback.
                NorvoNor.UserNotification.ShowMessage(ex);
            }
        }

        public static void ClearReportDesignSheet()
        {
            // Properties mode is left first, so the cleared sheet is the plain design sheet and
            // not the properties view.
            GetOutOfReportDesignPropertiesModeAndDeletePropertiesSheet();
            NeonGlobals.reportObject = new UiApi.UiObject();
            NeonGlobals.reportExcelRanges = null;
            // bCreateSheetIfNotFound is false, so a missing report sheet is not created just to be
            // cleared. In that case only the in-memory state above is reset.
            EXCELLIB.Worksheet? oWorkSheet = getWorkSheet(NeonSheetIDs.SheetIdReport, bCreateSheetIfNotFound: false);
            if (!oWorkSheet.IsNull()) oWorkSheet!.Cells.Clear();
        }

        /// <summary>
        /// Loads the current report's design or properties ranges from the server and writes them
        /// to the sheet. With bGetOutOfPropertiesMode true it first returns to plain design mode
        /// and stores the display and comment options for the next design request. With false, the
        /// option fields keep their earlier values.
        /// </summary>
        public static void RefreshReportDesign(bool bGetOutOfPropertiesMode, string sDisplayOption = "", string sEnableComments = "")
        {
            using (new NorvoNor.ProgressScope(false, Properties.Resources.Progress_Title_FormattedReportDesign_Refresh))
            {
                if (bGetOutOfPropertiesMode)
                {
                    GetOutOfReportDesignPropertiesModeAndDeletePropertiesSheet();
                    NeonGlobals.m_sNewReportDesignDisplayOption = sDisplayOption;
                    NeonGlobals.m_sNewReportDesignEnableComments = sEnableComments;
                }
                // With no report selected, the sheet and the report state are cleared instead of
                // fetched.
                if (NeonGlobals.currentReport.IsNull())
                {
                    ClearReportDesignSheet();
                    return;
                }
                // Only saved reports are remembered as last designed. RunFormattedReport later
                // uses this name to reselect the report after leaving the design sheet.
                if (!NeonGlobals.currentReport!.IsNew()) NeonGlobals.sLastDesignedReport = NeonGlobals.currentReport!.name;
                // The last argument picks whether the server returns the design grid or its
                // properties grid. The result is stored in the matching slot below.
                ExcelRanges oExcelRanges = ReportDesignProcessor.GetReport(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport!.id, NeonGlobals.currentReport!.name, NeonGlobals.bReportDesignPropertiesMode);
                populateGridRange(oExcelRanges);
                UiApi.UiObject? uiObject = null;
                // Only properties mode passes a UI object to the binding. Plain design mode binds
                // the ranges with a null object.
                if (NeonGlobals.bReportDesignPropertiesMode)
                {
                    NeonGlobals.designPropertiesExcelRanges = oExcelRanges;
                    uiObject = NeonGlobals.reportPropertiesObject;
                }
                else
                {
                    NeonGlobals.designExcelRanges = oExcelRanges;
                }
                invalidateControls();
                // The binding id, content type and UI object all follow the same properties-mode
                // flag, so design and properties sheets are never bound under the other's id.
                SetReportingBinding(NeonGlobals.bReportDesignPropertiesMode ? NeonGlobals.reportPropertiesObject.id : NeonGlobals.reportObject.id,
                                    NeonGlobals.currentReport!.name,
                                    NeonGlobals.bReportDesignPropertiesMode ? WorksheetContentTypes.FormattedReportDesignProperties : WorksheetContentTypes.FormattedReportDesign,
                                    oExcelRanges,
                                    uiObject,
                                    false);
            }
        }

        // Refreshes list of Views on Ribbon
        public static void RefreshViews(bool bTry2RetainCurrentViewSelection, bool bDesignReportMode)
        {
            // The previous view is identified by id, because the list is rebuilt below and index
            // positions may shift.
            string sPreviousViewId = "";
            if (!NeonGlobals.currentView.IsNull()) sPreviousViewId = NeonGlobals.currentView!.id;

            // The list is cleared before the fetch, so if there is no model, or GetViews fails, no
            // stale views stay selected.
            NeonGlobals.currentViews = null;
            NeonGlobals.currentViewIndex = 0;
            if (NeonGlobals.currentModel != null)
            {
                NeonGlobals.currentViews = GetViews(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModelInfo.m_sName, bDesignReportMode, NeonGlobals.currentModelInfo.m_bEsmModel);
                if (NeonGlobals.currentViews.Count > 0)
                {
                    // Index 0 is the fallback when neither lookup below finds a match. Example:
                    // views [Sales, Default]. With retention on and previous id missing from the
                    // list, index 0 is set first and then moved to 1 by the "Default" name match.
                    // If "Default" is missing too, it stays at 0.
                    SetCurrentView(0);
                    bool bFoundPrevious = false;
                    if (bTry2RetainCurrentViewSelection) bFoundPrevious = FindView(sPreviousViewId, true);
                    if (!bTry2RetainCurrentViewSelection || !bFoundPrevious)
                    {
                        FindView("Default", false);
                    }
                }
            }
            else
            {
                // Without a model the ad hoc sheet is cleared, because no view can be shown.
                ClearAdhocSheet();
            }
        }

        // Find view by 'view name' or 'view id'
        public static bool FindView(string sView, bool bId)
        {
            // Linear search that stops at the first match, comparing ordinally by id or by name.
            // On a miss it returns false and leaves currentViewIndex unchanged.
            for (int i = 0; i < NeonGlobals.currentViews.Count; i++)
            {
                if (sView == (bId ? NeonGlobals.currentViews[i].id : NeonGlobals.currentViews[i].name))
                {
                    SetCurrentView(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes sheet. Refreshes dropdown menu with views. Sets NeonGlobals.currentViews, currentViewIndex.
        /// </summary>
        public static void RefreshViewsAndRefreshSheet()
        {
            // Save sheet
            ProcessSheetChangedStateOnAdhocAction(NeonGlobals.analysisObject);
            // Unsaved sheet changes are handled first, because the view list and current index are
            // reset here and the sheet is then reloaded.
            RefreshViews(bTry2RetainCurrentViewSelection: false, IsViewDesign());
            invalidateControls();
            GetDefaultView(false);  // re-display current sheet view
        }

        public static bool IsViewDesign()
        {
            // Either sub-menu field set to view design counts, so design mode is recognised from
            // the interactive analysis menu as well.
            return NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView ||
                   NeonGlobals.interactiveAnalysisSubMenu == RibbonIdDesignAdhocView;
        }

        public static void SetCurrentView(int iViewIndex)
        {
            // A null or empty list throws instead of leaving an index that points at nothing.
            // Example: with 3 views, index 3 throws the message "View index 3 exceeds number of
            // views 3".
            if (NeonGlobals.currentViews is null || NeonGlobals.currentViews!.Count == 0)
            {
                throw new Exception("Selected Model doesn't have views.");
            }

            if (NeonGlobals.currentViews!.Count <= iViewIndex)
            {
                throw new Exception($"View index {iViewIndex} exceeds number of views {NeonGlobals.currentViews!.Count}");
            }

            NeonGlobals.currentViewIndex = iViewIndex;
        }

        public static void GetDefaultView(bool bViewSelected)
        {
            // In view design mode the layout is refreshed instead of data being fetched.
            if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
            {
                RefreshViewDesign(RefreshDesignViewModes.GetDefaultViewLayout, true);
                return;
            }

            if (!NeonGlobals.currentModel.IsNull())
            {
                // ESM views and ordinary ad hoc views come from different APIs. Both return an
                // analysis object that is converted to Excel ranges the same way.
                if (NeonGlobals.currentView!.IsEsmView())
                {
                    NeonGlobals.analysisObject = UiApi.ESMViewApi.GetView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentView!.id, NeonGlobals.currentModel, NeonGlobals.currentView.name);
                }
                else
                {
                    NeonGlobals.analysisObject = UiApi.AdhocAnalysisApi.GetView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentView!.id, NeonGlobals.currentModel, NeonGlobals.currentView.name);
                }
                NeonGlobals.analysisExcelRanges = UiRangesToExcelRanges(NeonGlobals.analysisObject);
                // bViewSelected is passed on here. OnReportSelection passes true, and
                // RefreshViewsAndRefreshSheet passes false.
                populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, bViewSelected);
            }
        }

        public static EXCELLIB.Worksheet? getWorkSheet(NeonSheetIDs eHostSheetID, bool bCreateSheetIfNotFound = true)
        {

            // Force re-acquiring Excel.Workbook
            if (!m_oNeonWorkbook.IsNull())
            {
                // Reading Sheets.Count probes whether the cached COM workbook is still usable. A
                // failure is logged at debug level and the cache is dropped.
                try
                {
                    _ = m_oNeonWorkbook.Sheets.Count;
                }
                catch (Exception e)
                {
                    NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Debug);
                    m_oNeonWorkbook = null;
                }
            }
            // The workbook is always taken again from ActiveWorkbook, so sheets are looked up in
            // whichever workbook is active now.
            m_oNeonWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;

            EXCELLIB.Sheets wsAux = m_oNeonWorkbook.Worksheets;
            // The sheet id maps to a fixed sheet name. An unmapped id throws instead of returning
            // null, so null from this method only ever means "not found and not created".
            NeonSheets.NeonSheetInfo? oSheetInfo = oNeonSheets.ById(eHostSheetID);
            if (oSheetInfo.IsNull())
            {
                throw new Exception($"getWorkSheet() - unknown eHostSheetID {eHostSheetID}");
            }
            String sSheetName = oSheetInfo!.m_sSheetName;

            EXCELLIB.Worksheet? oWorkSheet = null;
            // Excel sheet collections are 1-based. Names are compared case-insensitively in the
            // current culture, and the first match wins.
            for (int i = 1; i <= wsAux.Count; i++)
            {
                if (wsAux[i].Name.Equals(sSheetName, StringComparison.CurrentCultureIgnoreCase))
                {
                    oWorkSheet = (EXCELLIB.Worksheet)wsAux[i];
                    break;
                }
            }

            if (bCreateSheetIfNotFound && oWorkSheet is null)
            {
                // Sheets.Add inserts the new sheet with a default name, which is then renamed to
                // the mapped name.
                oWorkSheet = (EXCELLIB.Worksheet)wsAux.Add();
                oWorkSheet!.Name = sSheetName;
            }

            return oWorkSheet;
        }

        public static void WarnOnReportDesignChange(string sNewReportName = "")
        {
            // The confirmation appears only when a design is in progress. The exception is how a
            // cancel aborts callers such as OnReportSelection, whose catch reports it.
            if (IsReportDesignInProgress(sNewReportName) && !NorvoNor.UserNotification.Confirm(Properties.Resources.Warn_On_Report_Design_Change))
            {
                throw new Exception("");
            }
        }

        /// <summary>
        /// Runs previously selected Report Definition.  bKeepReportSelection flag indicates that we should run same Report Definition without changing Dimension pivoting.
        /// </summary>
        /// <param name="bKeepReportSelection">re-run same Report Definition.</param>
        private static void RunFormattedReport(bool bKeepReportSelection)
        {
            // Returns quietly when there are no reports to run.
            if (NeonGlobals.currentReports.IsNull() || NeonGlobals.currentReports.Count == 0) return;

            ProcessSheetChangedStateOnFormattedReportAction(null);

            // SpotlightXL-659 Delete Format Report
            // SpotlightXL-666 Return to previous tab (Run Report) after Design Report is deleted
            if (!bKeepReportSelection && !string.IsNullOrWhiteSpace(NeonGlobals.sLastDesignedReport) && GetNeonSheetId() == NeonSheetIDs.SheetIdReport)
            {
                // Find Designed Report Id
                IEnumerable<NorvoNor.UiApi.ReportObject> foundReports = NeonGlobals.currentReports!.Where(oReport => oReport.name == NeonGlobals.sLastDesignedReport);
                // The report index is replaced only when exactly one report has the remembered
                // name. Zero or several matches keep the current index. Either way the name is
                // cleared, so the lookup runs once, only when leaving the report design sheet.
                if (foundReports.Count() == 1) NeonGlobals.currentReportIndex = NeonGlobals.currentReports!.IndexOf(foundReports.ToArray()[0]);
                NeonGlobals.sLastDesignedReport = string.Empty;
            }

            RunSelectedReport(bKeepReportSelection);
        }

        /// <summary>
        /// Runs previously selected Report Definition.  bRefresh flag indicates that we should run same Report Definition without changing Dimension pivoting.
        /// </summary>
        /// <param name="bRefresh">re-run same Report Definition.</param>
        public static void RunSelectedReport(bool bRefresh)
        {
            // Three report kinds are handled: select reports bind an empty cleared sheet, snapshot
            // reports load stored content, and all others run on the server.
            try
            {
                using (new NorvoNor.ProgressScope(false, Properties.Resources.Progress_Title_FormattedReport))
                {
                    // A select report has no grid yet, so the active sheet is cleared and bound
                    // with no ranges or object. The return skips the server run below.
                    if (NeonGlobals.currentReport!.IsSelect())
                    {
                        // handle select report
                        RangeProcessorExcel.ClearSheet(NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet, true);
                        // The final flag is true only for a fresh run started from a sheet other
                        // than the report sheet. The snapshot and run branches compute it the same
                        // way.
                        SetReportingBinding(NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, WorksheetContentTypes.FormattedReport, null, null, GetNeonSheetId() != NeonSheetIDs.SheetIdReport && bRefresh == false);
                        return;
                    }

                    if (NeonGlobals.currentReport!.IsSnapshot())
                    {
                        // handle snapshot report definition
                        string? id = NeonGlobals.currentReport.id;
                        // A snapshot is loaded by id alone and written to the sheet without
                        // running the report on the server.
                        NeonGlobals.reportObject = ReportDesignMethodApi.GetSnapshot(id);
                        setExcelRange(out NeonGlobals.reportExcelRanges, NeonGlobals.reportObject);
                        populateGridRange(NeonGlobals.reportExcelRanges);
                        SetSnapshotBinding(NeonGlobals.currentReport.name, id, NeonGlobals.reportExcelRanges,  GetNeonSheetId() != NeonSheetIDs.SheetIdReport && bRefresh == false);
                    }
                    else
                    {
                        if (bRefresh)
                        {
                            EXCELLIB.Worksheet oWorkSheet = (EXCELLIB.Worksheet)NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                            // if refresh, get current report grids from worksheet
                            HidePredictSignalCells(NeonGlobals.reportExcelRanges, NeonGlobals.reportObject, NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet);
                            // On refresh, only FIXED ranges are read back from the sheet, at their
                            // stored start row, column and size, so user-entered values reach the
                            // server. Other range types are returned by the server run.
                            foreach (ExcelRangeObject excelRangeObject in NeonGlobals.reportExcelRanges.Members)
                            {
                                if (excelRangeObject.Type == "FIXED")
                                {
                                    excelRangeObject.Values = getGridValues(oWorkSheet, excelRangeObject.StartRow, excelRangeObject.StartColumn, excelRangeObject.RowCount, excelRangeObject.ColumnCount);
                                }
                            }

                            // The edited Excel values are copied into reportObject, which is then
                            // sent as the input object of the refresh run below.
                            ExcelRangesToUiRanges(NeonGlobals.reportObject, NeonGlobals.reportExcelRanges);

                            // This is a test to try and determine reportObject's used range once it has been refreshed. Send this information along to the next Run Report.
                            Rectangle usedRange = Rectangle.Empty;
                            // If the sheet has no used range, the option is sent as an empty
                            // rectangle with all four values zero.
                            EXCELLIB.Range? excelUsedRange = ExcelRangeHelper.GetTrueUsedRange(oWorkSheet);
                            if (excelUsedRange.NotNull())
                            {
                                usedRange = ExcelRangeHelper.Range2Rectangle(excelUsedRange!);
                            }

                            NeonGlobals.reportObject!.AddOption("usedRange", new Dictionary<string, int> { { "x", usedRange.X }, { "y", usedRange.Y }, { "width", usedRange.Width }, { "height", usedRange.Height } });
                        }
                        // A fresh run sends null, so the server builds the report from its
                        // definition. A refresh sends the edited object.
                        NeonGlobals.reportObject = ReportDesignMethodApi.RunReport(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, bRefresh ? NeonGlobals.reportObject : null);
                        setExcelRange(out NeonGlobals.reportExcelRanges, NeonGlobals.reportObject);
                        // The second argument is true only for a fresh run.
                        populateGridRange(NeonGlobals.reportExcelRanges, !bRefresh);
                        SetReportingBinding(NeonGlobals.reportObject.id, NeonGlobals.currentReport.name, WorksheetContentTypes.FormattedReport, NeonGlobals.reportExcelRanges, NeonGlobals.reportObject, GetNeonSheetId() != NeonSheetIDs.SheetIdReport && bRefresh == false);
                    }
                }
            }
            catch (Exception e)
            {
                // After a failed fresh run, the report selection state is reset through
                // SelectNewReport. A failed refresh keeps it. In both cases the exception is
                // logged and rethrown to the caller.
                if (!bRefresh) NeonGlobals.SelectNewReport();
                NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Debug);
                throw;
            }
        }

        public static bool IsActiveWorkbookNull()
        {
            return NeonGlobals.excelApplication.ActiveWorkbook.IsNull();
        }

        /// <summary>
        /// Reports whether Excel is in cell edit mode, returning true to block the current action.
        /// </summary>
        public static bool InEditMode()
        {
            // This resets the flags in functions to stop any bleeding over in between actions.
            NeonFormulaAttributes.OnExcelEventOtherThanSelectionChanged();

            // A missing workbook resets the menus and shows a message. The check below still runs
            // afterwards.
            if (IsActiveWorkbookNull())
            {
                NorvoNor.ServerConnectivity.ResetRibbonMenus();
                NorvoNor.UserNotification.ShowMessage(Properties.Resources.Ribbon_InEditMode_Current_operation_requires_active_workbook__Open_or_create_a_new_workbook_to_proceed);
            }

            bool bRet;
            // Attempts to access the Excel application and if an exception is thrown, it's in edit mode
            if (NeonGlobals.excelApplication.Ready)
            {
                // Setting Interactive throws while a cell is being edited, so a clean off/on
                // toggle means Excel is not in edit mode.
                try
                {
                    NeonGlobals.excelApplication.Interactive = false;
                    NeonGlobals.excelApplication.Interactive = true;
                    bRet = false;
                }
                catch
                {
                    bRet = true;
                }
            }
            else
            {
                // When Excel is not Ready, the user is told and false is returned, so this case is
                // not reported as edit mode.
                NorvoNor.UserNotification.ShowMessage(Properties.Resources.Ribbon_InEditMode_Excel_App_Is_Not_Ready);
                return false;
            }

            return bRet;
        }

        public static bool Check4EditMode()
        {
            // Returns true when the caller must stop. The edit-mode message is shown here, so
            // callers only need to return.
            if (InEditMode())
            {
                NorvoNor.UserNotification.ShowMessage(Properties.Resources.Ribbon_Check4EditMode_Please_Exit_Edit_Mode_Before_The_Selection);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requests for Model's data based on current sheet's rows and columns selection.
        /// Stores resulting Excel.Ranges object to specified Excel spreadsheet.
        /// </summary>
        /// <param name="oReportDesignSheet">
        /// Excel worksheet to place columns and rows selection into, prior to calling API.
        /// Otherwise, it defaults to current/active sheet.
        /// </param>
        /// 
        public static void CaptureAdhocData(EXCELLIB.Worksheet? oReportDesignSheet, bool bOutputExcelFormulas)
        {
            // Works only when the active sheet holds ad hoc content, and returns silently
            // otherwise.
            if (GetNeonSheetContentType() != WorksheetContentTypes.Adhoc)
            {
                return;
            }
            EnableUDF();

            string sProgressText = bOutputExcelFormulas ? Properties.Resources.Progress_Title_ConvertAdhoc2EBR : Properties.Resources.Progress_Title_CaptureAdhocData;

            using (new NorvoNor.ProgressScope(false, sProgressText))
            {
                EXCELLIB.Worksheet oSheet = (EXCELLIB.Worksheet)NeonGlobals.excelApplication.ActiveSheet;

                // If Report Design sheet is not null, we store copy of Adhoc selection, with Dimensions, into it, and call API to label Excel range objects.
                // Otherwise, it's Adhoc request.
                bool bSnapshotDesign = true;
                // With no target sheet the capture works in place on the active sheet. With a
                // target, the active sheet's used range is first copied into it starting at A1.
                if (oReportDesignSheet.IsNull())
                {
                    bSnapshotDesign = false;
                    oReportDesignSheet = oSheet;
                }

                if (NeonGlobals.m_oSheetChangedState.MetadataChanged)
                {
                    // If metadata changed, the ad hoc data is refreshed before capture so the
                    // labels match the sheet.
                    AdhocRefresh();
                }

                try
                {
                    if (bSnapshotDesign)
                    {
                        EXCELLIB.Range oUsedRange = ExcelRangeHelper.GetTrueUsedRange(oSheet);
                        oReportDesignSheet.Cells.Clear();
                        oUsedRange.Copy(oReportDesignSheet.Cells[1, 1]);
                    }
                    // Validation, formulas and comments are removed from the whole target sheet,
                    // so it keeps plain values only. Any failure in this block is logged and does
                    // not stop the labelling below.
                    oReportDesignSheet.Cells.Validation.Delete();
                    
                    // Paste formatted values only. Do not keep formulas.
                    oReportDesignSheet.Cells.Copy(System.Type.Missing);
                    // Copying the sheet onto itself and pasting values replaces every formula with
                    // its current result.
                    oReportDesignSheet.Cells.PasteSpecial(Excel.XlPasteType.xlPasteValues, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);

                    oReportDesignSheet.Cells.ClearComments();
                }
                catch (Exception e)
                {
                    NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Debug);
                }

                List<string> dimensionNames = getDimensionNames(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);

                for (int i = 0; i < NeonGlobals.analysisObject.ranges.Count; i++)
                {
                    UiApi.UiRange oRange = NeonGlobals.analysisObject.ranges[i];
                    // Note: Dynamic grid range excludes hierarchy label, so label only if it has non-empty 'dimension'.
                    if (oRange.type == "DYNAMIC_GRID" ||
                       (oRange.type == "FIXED" && (!string.IsNullOrWhiteSpace(oRange.dimension)) ||
                       (oRange.type == "DYNAMIC_COLUMN" || oRange.type == "DYNAMIC_ROW")))
                    {
                        // Dynamic grid, column and row ranges are always labelled. Fixed ranges
                        // are labelled only when they have a non-blank dimension, because the
                        // dynamic grid excludes the hierarchy label.
                        labelView(oReportDesignSheet, oRange, NeonGlobals.analysisObject, NeonGlobals.currentModel, dimensionNames, bOutputExcelFormulas);
                    }
                }

                if (bOutputExcelFormulas)
                {
                    // When formulas are produced, the target sheet becomes the context for the
                    // formula data store.
                    UiApi.NeonFormulaDataStorage.NeonFormulasData.SetContext(oReportDesignSheet);
                }
            }
        }

        // Dropdown list 'item click' handler
        public void OnTenantSelection(Office.IRibbonControl control, string val, int idx)
        {
            // Changing tenant changes the available servers and models, so the menus are reset and
            // the connection is opened again with the current token and server URL.
            try
            {
                if (Check4EditMode())
                {
                    return;
                }

                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: false, bDisableAutoCalculation: true))
                {
                    // Note: change server and model menus.
                    UiApi.UserManager.ChangeUserTenant(val);
                    NorvoNor.ServerConnectivity.ResetRibbonMenus();
                    NorvoNor.SSOLoginDlg.Connect(NeonGlobals.authToken, NeonGlobals.serverUrl);
                }
            }
            catch (Exception e)
            {
                // Errors from the tenant change or from reconnecting are shown to the user and not
                // rethrown from the ribbon callback.
                NorvoNor.UserNotification.ShowMessage(e);
            }
        }
    }
}
