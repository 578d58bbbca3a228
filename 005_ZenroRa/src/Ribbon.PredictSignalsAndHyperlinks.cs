/*
 * Fetches predicted signals for the active report sheet, shows the server's context for one signal
 * on its own sheet, and follows in-sheet hyperlinks to other tasks; it also hosts the ribbon's
 * load callbacks. GetPredictSignalsForReport first clears earlier signal colouring and data
 * through HidePredictSignalCells, syncs the UI object from the Excel ranges, sends a clone to the
 * server and repaints from the reply. GetPredictSignalContext builds a separate context sheet from
 * the signal at the active cell and keeps the report sheet in m_oLastReportSheet for
 * OnGoBackToReport. HandleHyperLink finds the HYPERLINK range under the clicked cell and hands its
 * maps to OpenSubTask and GetItem. Almost all state is shared through static NeonGlobals fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using NorvoNor;
using System.Reflection.Emit;
using ZenroRa.UiApi;
using Newtonsoft.Json.Linq;
using ZenroRa.RangeProcessor;
using ZenroRa.ReportDesignApi;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using RestSharp;
using System.Windows.Forms;
using ZenroRa.Properties;
using ExcelShared.RangeProcessor;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
// ReSharper disable InconsistentNaming
// ReSharper disable AssignNullToNotNullAttribute

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Reads the "enableSignalForAllLines" option from ExtractOptions, with false passed to
        /// GetOption as the fallback.
        /// </summary>
        internal static Boolean GetEnableSignalForAllLines()
        {
            var options = ExtractOptions();
            return options.GetOption<bool>("enableSignalForAllLines", false);
        }

        /// <summary>
        /// Delegates entirely to ChangeHideSignalState.
        /// </summary>
        internal static void HandleSignalsAction()
        {
            ChangeHideSignalState();
        }

        /// <summary>
        /// Only records the chosen state in the shared field m_StoredPredictSignalState; nothing is
        /// refreshed here.
        /// </summary>
        private static void OnSignalsSelected(PredictSignalsState predictState)
        {
            m_StoredPredictSignalState = predictState;
        }

        /// <summary>
        /// Builds the context view for one signal: the active cell must be the top-left cell of a
        /// Signals range whose supplemental info marks it as a signal, otherwise the user gets the
        /// no-signal message and nothing changes.
        /// </summary>
        private static void GetPredictSignalContext()
        {
            var activeCell = NeonGlobals.excelApplication.ActiveCell;
            if (activeCell == null)
            {
                return;
            }
            // Row and column come straight from Excel, so they are 1-based like the StartRow and
            // StartColumn they are compared with.
            ExcelShared.RangeProcessor.GridCell gridCell = new ExcelShared.RangeProcessor.GridCell
            {
                C = activeCell.Column,
                R = activeCell.Row
            };

            
            // Only a range starting exactly at the active cell matches; a cell inside a larger
            // signal range but not at its top-left finds nothing.
            ExcelRangeObject relevantSignalRange = NeonGlobals.reportExcelRanges.Signals.Where(x => x.StartRow == gridCell.R && x.StartColumn == gridCell.C).FirstOrDefault();
            
            // Two early exits share one message: no matching range, or a range whose supplemental
            // info was cleared, as RemoveSignalsFromExcelRange does.
            Boolean noSignal = (relevantSignalRange == null) || (relevantSignalRange.m_mapSupplementalInfo == null);
            if (noSignal)
            {
                UserNotification.ShowMessage(ZenroRa.Properties.Resources.No_Signal_Found_Msg);
                return;
            }
            // The signal info is stored as a JObject and turned into string pairs, so the signal
            // flag arrives as text and Convert.ToBoolean accepts only "true" or "false" in any
            // letter case.
            Dictionary<string, string> signalInfo = ((JObject)relevantSignalRange.m_mapSupplementalInfo[UiConstants.SignalInfoKey]).ToObject<Dictionary<string, string>>();
            if (signalInfo.IsNull() || !signalInfo.ContainsKey(UiConstants.IsSignalKey) || (!System.Convert.ToBoolean(signalInfo[UiConstants.IsSignalKey])))
            {
                UserNotification.ShowMessage(ZenroRa.Properties.Resources.No_Signal_Found_Msg);
                return;
            }
            
            try
            {
                using (new ProgressScope(false, ZenroRa.Properties.Resources.Progress_Title_GetSignalContext))
                {

                    // Any earlier context sheet is deleted and the context globals are reset
                    // before a new one is built.
                    Excel.Worksheet targetWorksheet = getWorkSheet(NeonSheetIDs.SheetIdPredictSignalContext, true);
                    targetWorksheet?.Delete();
                    NeonGlobals.viewPredictSignalContextObject = new UiObject();
                    NeonGlobals.predictSignalContextExcelRange = new ExcelRanges();

                    // The active sheet is still the report here, so the FIXED ranges below read
                    // their values from it.
                    targetWorksheet = (Excel.Worksheet)NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                    // Works on the result of Clone rather than on reportExcelRanges, and re-reads
                    // each FIXED range from the grid so the request carries what the cells
                    // currently show.
                    NeonGlobals.predictSignalContextExcelRange = NeonGlobals.reportExcelRanges.Clone();
                    foreach (var excelRange in NeonGlobals.predictSignalContextExcelRange.Members)
                    {
                        if (excelRange.Type == "FIXED")
                        {
                            excelRange.Values = RangeProcessorExcel.getGridValues(targetWorksheet, excelRange.StartRow, excelRange.StartColumn, excelRange.RowCount, excelRange.ColumnCount, false);
                        }
                    }

                    // The cloned ranges are copied into the fresh UI object, which is sent
                    // together with the cell and report id and name; the server reply replaces
                    // that object.
                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.viewPredictSignalContextObject, NeonGlobals.predictSignalContextExcelRange);
                    NeonGlobals.viewPredictSignalContextObject = ReportDesignMethodApi.GetPredictSignalContext(NeonGlobals.serverUrl, NeonGlobals.authToken, gridCell, NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, NeonGlobals.viewPredictSignalContextObject);

                    // Cleared and then rebuilt from the server reply through the out parameter.
                    NeonGlobals.predictSignalContextExcelRange = null;
                    ReportDesignProcessor.setExcelRange(out NeonGlobals.predictSignalContextExcelRange, NeonGlobals.viewPredictSignalContextObject);

                    // Saved before the context sheet is activated, so it still points at the
                    // report sheet that OnGoBackToReport returns to.
                    m_oLastReportSheet = NeonGlobals.excelApplication.ActiveSheet;

                    // The context sheet is looked up again after the server call, then activated,
                    // filled from the rebuilt ranges and bound under the "PredictSignalContext"
                    // name.
                    targetWorksheet = getWorkSheet(NeonSheetIDs.SheetIdPredictSignalContext, true);

                    ActivateSheetAndRestoreContext(targetWorksheet);
                    RangeProcessorExcel.populateGridRange(NeonGlobals.predictSignalContextExcelRange, false);
                    SetWorksheetUIBinding(NeonSheetIDs.SheetIdPredictSignalContext, NeonGlobals.predictSignalContextExcelRange, NeonGlobals.viewPredictSignalContextObject, true, "PredictSignalContext");
                }
            }
            catch (Exception ex2)
            {
                // Failures are only logged; the user sees no message and the context globals keep
                // whatever state they reached.
                Logger.Log(ex2, LogLevel.Error);
            }
        }

        /// <summary>
        /// Returns to the sheet saved by GetPredictSignalContext; a null value and a failed
        /// activation, such as for a sheet that has since been closed, both end in the same
        /// message.
        /// </summary>
        private static void OnGoBackToReport()
        {
            try
            {
                if(!m_oLastReportSheet.IsNull())
                {
                    ActivateSheetAndRestoreContext(m_oLastReportSheet);
                }
                else
                {
                    UserNotification.ShowMessage(ZenroRa.Properties.Resources.UnableToFindOriginalSourceReport);
                }
            }
            catch (Exception)
            {
                UserNotification.ShowMessage(ZenroRa.Properties.Resources.UnableToFindOriginalSourceReport);
            }            
        }

        /// <summary>
        /// A null selectionRange asks for signals across the whole report; a list is sent as
        /// "rangeSelection" with "signalSelectedLines" set to true.
        /// </summary>
        private static void GetPredictSignalsForReport(List<int> selectionRange = null)
        {
            // Does nothing, silently, when no report is open.
            if (NeonGlobals.currentReports.IsNull() || NeonGlobals.currentReports.Count == 0)
            {
                return;
            }
            // Old signals are cleared from cells, ranges and UI object before the request, so the
            // object sent below no longer holds SIGNAL or PREDICT_CHART ranges.
            HidePredictSignalCells(NeonGlobals.reportExcelRanges, NeonGlobals.reportObject, NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet);
            ProcessSheetChangedStateOnFormattedReportAction();
            try
            {
                using (new ProgressScope(false, ZenroRa.Properties.Resources.Progress_Title_GetSignals))
                {
                    var activeWorkSheet = (Excel.Worksheet)NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                    
                    // Syncs the report UI object from the current Excel ranges before cloning, so
                    // options are added only to the copy sent to the server.
                    RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.reportObject, NeonGlobals.reportExcelRanges);
                    var predictSignalInfoObject = NeonGlobals.reportObject.Clone();

                    if (selectionRange.NotNull())
                    {
                        predictSignalInfoObject.AddOption("rangeSelection", selectionRange);
                        predictSignalInfoObject.AddOption("signalSelectedLines", true);
                    }
                    else
                    {
                        predictSignalInfoObject.AddOption("signalSelectedLines", false);
                    }
                    
                    // The server reply replaces the global report object, and the Excel ranges are
                    // rebuilt from it and written back to the sheet.
                    NeonGlobals.reportObject = ReportDesignMethodApi.GetPredictSignals(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, predictSignalInfoObject);

                    ReportDesignProcessor.setExcelRange(out NeonGlobals.reportExcelRanges, NeonGlobals.reportObject);

                    RangeProcessorExcel.populateGridRange(NeonGlobals.reportExcelRanges, false);


                    // The last argument is false only when GetNeonSheetId(null) returns
                    // SheetIdReport.
                    SetReportingBinding(NeonGlobals.reportObject.id, NeonGlobals.currentReport.name, WorksheetContentTypes.FormattedReport, NeonGlobals.reportExcelRanges, NeonGlobals.reportObject, GetNeonSheetId(null) == Ribbon.NeonSheetIDs.SheetIdReport ? false : true);
                }

            }
            catch (Exception ex2)
            {
                Logger.Log(ex2, LogLevel.Error);
            }
        }

        /// <summary>
        /// The order matters: RemoveSignalsFromCells reads each signal's supplemental info to
        /// decide which cells to reset, and RemoveSignalsFromExcelRange then sets that info to
        /// null. Exceptions, including the one RemoveSignalsFromCells rethrows, are logged here and
        /// not passed on.
        /// </summary>
        public static void HidePredictSignalCells(ExcelRanges excelRanges, UiObject reportObject, Excel.Worksheet excelSheet)
        {
            try
            {
                if (excelRanges.IsNull() || reportObject.IsNull())
                {
                    return;
                }

                RemoveSignalsFromCells(excelSheet, excelRanges.Signals);
                RemoveSignalsFromExcelRange(excelRanges);
                RemoveSignalsFromUIObject(reportObject);
            }
            catch (Exception exception)
            {
                Logger.Log(exception.ToString(), LogLevel.Error);
            }
        }
        /// <summary>
        /// Drops every SIGNAL and PREDICT_CHART range; since Except yields distinct elements, any
        /// range listed twice remains only once.
        /// </summary>
        private static void RemoveSignalsFromUIObject(UiObject reportObject)
        {
            var signalAndChartRanges = reportObject.ranges.Where(x => (x.type == "PREDICT_CHART" || x.type == "SIGNAL")).ToList();
            reportObject.ranges = reportObject.ranges.Except(signalAndChartRanges).ToList();
        }

        /// <summary>
        /// The Signals entries stay in place; only their supplemental info is set to null.
        /// </summary>
        private static void RemoveSignalsFromExcelRange(ExcelRanges excelRanges)
        {
            var oSignalsInfo = excelRanges.Signals
                               .Where(excelRange => excelRange.m_mapSupplementalInfo != null)
                               .Select(excelRange => { excelRange.m_mapSupplementalInfo = null; return (Dictionary<string, object>)null; });
            // The Select is lazy, so this ToList is what actually runs the clearing; without it no
            // info would be removed.
            oSignalsInfo.ToList();
        }

        /// <summary>
        /// True only when the ignored-reason entry exactly matches "Exclude_GL" or
        /// "InSufficient_History", comparing case-sensitively.
        /// </summary>
        public static bool HasCellIgnoredReason(Dictionary<string, string> signalInfo)
        {
            if (signalInfo.ContainsKey(UiConstants.CellIgnoredReason))
            {
                if (signalInfo[UiConstants.CellIgnoredReason].Equals("Exclude_GL") || signalInfo[UiConstants.CellIgnoredReason].Equals("InSufficient_History"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the fill of each signal range; the end cell is start plus count minus one, so
        /// StartRow 5, RowCount 3, StartColumn 2, ColumnCount 1 covers rows 5 to 7 in column 2.
        /// </summary>
        private static void RemoveSignalsFromCells(Excel.Worksheet excelSheet, List<ExcelRangeObject> signalExcelRanges)
        {
            foreach (var signal in signalExcelRanges)
            {
                var startCell = RangeProcessorCommon.getCellLabel(signal.StartRow, signal.StartColumn);
                var endCell = RangeProcessorCommon.getCellLabel(signal.StartRow + signal.RowCount - 1, signal.StartColumn + signal.ColumnCount - 1);

                try
                {
                    Excel.Range signalRange = excelSheet.Range[startCell, endCell];
                    if (signal.m_mapSupplementalInfo.NotNull() && signal.m_mapSupplementalInfo.ContainsKey(UiConstants.SignalInfoKey))
                    {
                        var signalInfo = ((JObject)signal.m_mapSupplementalInfo[UiConstants.SignalInfoKey])?.ToObject<Dictionary<string, string>>();
                        if (signalInfo.NotNull() && signalInfo.ContainsKey(UiConstants.IsSignalKey))
                        {
                            // Only cells flagged as signals, or ignored for one of the two reasons
                            // in HasCellIgnoredReason, have their ColorIndex set to 0; ranges
                            // without info or without the flag are left as they are.
                            if (System.Convert.ToBoolean(signalInfo[UiConstants.IsSignalKey]) || HasCellIgnoredReason(signalInfo))
                            {
                                signalRange.Interior.ColorIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After showing the error the exception is rethrown, so the loop stops at the
                    // first failing range and HidePredictSignalCells logs it.
                    UserNotification.ShowMessage(ex);
                    throw;
                }
            }
            
        }

        /// <summary>
        /// This function handles the custom hyperlink here within the data cube.. The original function only handles absolute links but we need a delta to the existing url.
        /// </summary>
        /// <param name="currentSubMenuSelection"></param>
        /// <param name="oSrcWorksheet"></param>
        /// <param name="Target"></param>
        public static bool HandleHyperLink(string currentSubMenuSelection, Excel.Worksheet oSrcWorksheet , Microsoft.Office.Interop.Excel.Hyperlink Target)
        {
            // Returns false when the sheet has no UI ranges, no HYPERLINK range covers the clicked
            // cell, or the matched range has no maps.
            UiRange foundRangeObject = null;
            UiObject toHandleRangeObjects = GetUiObjectBySheet(oSrcWorksheet);
            if(toHandleRangeObjects.IsNull() || toHandleRangeObjects.ranges.IsNull())
            {
                return false;
            }
            // The text of the hyperlink's parent cell becomes the task name passed on in params.
            string taskName = Target.Parent.Text;
            // A range matches when it spans one column equal to the clicked column and the clicked
            // row lies between startRow and endRow; for a range on rows 4 to 9 of column 3, a
            // click on row 6 of column 3 matches. The loop never breaks, so the last match wins.
            foreach (var range in toHandleRangeObjects.ranges.Where(x => { return x.type == "HYPERLINK"; }).Select(x => { return x; }))
            {
                if (range.startRow == Target.Range.Row && range.endRow == Target.Range.Row && range.endColumn == Target.Range.Column && range.startColumn == Target.Range.Column) // single hyperlink
                {
                    foundRangeObject = range;
                }
                else if (Target.Range.Row >= range.startRow && Target.Range.Row <= range.endRow && range.endColumn == Target.Range.Column && range.startColumn == Target.Range.Column) // multiple hyperlink, aka sub task.
                {
                    foundRangeObject = range;
                }
            }
            if(foundRangeObject.IsNull() || foundRangeObject.maps.IsNull())
            {
                return false;
            }
            var eachTaskOptionMaps = foundRangeObject.maps;
            // Reads "params" from the maps, starting from an empty object when absent, adds the
            // cell text under a fixed key and writes the dictionary back into the maps before
            // navigating.
            var mapsParamObj = eachTaskOptionMaps.GetOption<JObject>("params", new JObject()).ToObject<Dictionary<string, dynamic>>();
            mapsParamObj["artifactName_9C7FA1BED05149DBAA3FDE364B7A1C75"] = taskName;
            eachTaskOptionMaps[@"params"] = mapsParamObj;

            return OpenSubTask(eachTaskOptionMaps);
        }

        /// <summary>
        /// Navigation needs an "id" entry naming a known sheet API; missing maps, an empty id or an
        /// unknown sheet each return false without any change.
        /// </summary>
        private static bool OpenSubTask(Dictionary<string, object> optionMaps)
        {
            //Handling navigation submittal created by support team who don't know the part of submit json
            if (optionMaps.IsNull()){
                return false;
            }
            var taskNameSubmit = optionMaps.GetOption<string>("id", "");
            if(string.IsNullOrEmpty(taskNameSubmit))
            {
                return false;
            }
            var neonSheetInfo = oNeonSheets.ByAPI(taskNameSubmit);
            if(neonSheetInfo.IsNull())
            {
                return false;
            }
            // Task and subtask globals are set, the target worksheet is activated, and then
            // GetItem is called, which sets the same globals again before OpenHyperLinkApi.
            NeonGlobals.currentMenuSelection = neonSheetInfo.m_sTaskID;
            NeonGlobals.currentSubMenuSelection = neonSheetInfo.m_sSubtaskID;
            SetActiveWorksheet(neonSheetInfo.m_sSubtaskID);
            GetItem(optionMaps, neonSheetInfo.m_sTaskID, neonSheetInfo.m_sSubtaskID);
            return true;
        }

        public static void GetItem(Dictionary<string, object> requestData, string menu, string submenu)
        {
            NeonGlobals.currentMenuSelection = menu;
            NeonGlobals.currentSubMenuSelection = submenu;
            // The whole maps dictionary, including the params added by HandleHyperLink, is passed
            // on as request data.
            OpenHyperLinkApi(requestData);
        }
        /// <summary>
        /// Picks the UI ranges belonging to the sheet's content type; returns null for a sheet
        /// without content, for any other type, or when that content part is missing.
        /// </summary>
        public static UiObject GetUiObjectBySheet(Excel.Worksheet xlWorkSheet)
        {
            UiObject toFilterRangeObjects = null;
            WorksheetContent targetSheetContent = GetNeonSheetContent(xlWorkSheet);
            if (targetSheetContent.IsNull())
            {
                return toFilterRangeObjects;
            }
            switch (targetSheetContent.m_eType)
            {
                case WorksheetContentTypes.Adhoc:
                case WorksheetContentTypes.AdhocDesignProperties:
                    if (targetSheetContent.GetViewContent().NotNull())
                    {
                        toFilterRangeObjects = targetSheetContent.GetViewContent().m_oUIRanges;
                    }

                    break;
                case WorksheetContentTypes.FormattedReport:
                case WorksheetContentTypes.FormattedReportDesignProperties:
                    if (targetSheetContent.GetReportingContent().NotNull())
                    {
                        toFilterRangeObjects = targetSheetContent.GetReportingContent().m_oUIRanges;
                    }
                    break;
                case WorksheetContentTypes.WorksheetUI:
                    if (targetSheetContent.GetWorksheetUIContent().NotNull())
                    {
                        toFilterRangeObjects = targetSheetContent.GetWorksheetUIContent().m_oUIRanges;
                    }

                    break;
            }

            return toFilterRangeObjects;
        }

        /// <summary>
        /// Uses the ribbon stored by Ribbon_Load, so it depends on that callback having run.
        /// </summary>
        internal static void ActivateSpotlightRibbonTab()
        {
            ribbon.ActivateTab(RibbonIdNeonTab);
        }

        /// <summary>
        /// Each new Ribbon starts with the shared task and subtask selection reset.
        /// </summary>
        public Ribbon()
        {
            NeonGlobals.ResetTaskAndSubtask();
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// ribbonID is not used; the same embedded XML is returned for every request, or null when
        /// the resource is not found.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("ZenroRa.Ribbon.xml");
        }

        #endregion

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, select the Ribbon XML item in Solution Explorer and then press F1

        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            // The ribbon is kept in the static field that ActivateSpotlightRibbonTab relies on,
            // and is also passed to NorvoNor.Ribbon.Init.
            ribbon = ribbonUI;
            NorvoNor.Ribbon.Init(ribbonUI);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Compares the name against every manifest resource name, ignoring case, reads the first
        /// match to its end and returns null when none matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion

    }
}
