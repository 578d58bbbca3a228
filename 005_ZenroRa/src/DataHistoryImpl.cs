/*
 * Works out data history for the one cell selected in Excel, based on what kind of content the
 * active sheet holds. Each member reads the sheet content and its type from Ribbon and then
 * branches three ways: ad hoc views, formatted reports, and sheets with no such content, where
 * worksheet formulas are used instead. IsDataCellTrackable decides whether the selected cell lies
 * in a data range. Enabled combines the "enableDataCellTracking" option with the current menu and
 * submenu. GetCellInfo builds the history object for the cell. The class has no fields, so every
 * value is read again from globals on each access.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using NorvoNor;
using NorvoNor.UI.Substitution_Variables.Run;
using ZenroRa.ReportDesignApi;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using static ZenroRa.UiApi.NeonFormulaDataStorage;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using System.Collections.Generic;
using static NorvoNor.NorvoNorCF;
using static ZenroRa.UiApi.UiDataPoint;
using static NorvoNor.UI.Substitution_Variables.Run.SubVarRun;

namespace ZenroRa
{
    /// <summary>
    /// The members are implemented explicitly, so they can only be reached through an
    /// IDataHistoryCommon reference and not through a DataHistoryImpl variable.
    /// </summary>
    class DataHistoryImpl : NorvoNor.IDataHistoryCommon
    {
        /// <summary>
        /// Returns true as soon as one matching range or formula is found; match stays false, so
        /// any branch that finds nothing ends up returning false.
        /// </summary>
        bool NorvoNor.IDataHistoryCommon.IsDataCellTrackable
        {
            get
            {
                bool match = false;
                
                //We require that no more than a single cell is selected.
                Microsoft.Office.Interop.Excel.Range rangeSelected = NeonGlobals.excelApplication.Selection as Microsoft.Office.Interop.Excel.Range;
                // A selection that is not a Range (the "as" cast gives null) or that covers more
                // than one cell is rejected at once, so the later lookups only ever see a single
                // cell.
                if (rangeSelected == null || rangeSelected.Count != 1)
                {
                    return false;
                }

                // Excel row and column numbers are 1-based, and Contains below takes them as
                // column first, then row.
                int snRow = rangeSelected.Row;
                int snCol = rangeSelected.Column;
                

                WorksheetContent neonSheetContent = Ribbon.GetNeonSheetContent(null);
                WorksheetContentTypes excelMenuSelection = Ribbon.GetNeonSheetContentType(null);
                switch (excelMenuSelection)
                {
                    case WorksheetContentTypes.Adhoc:
                        if (neonSheetContent.NotNull())
                        {
                            // In ad hoc views a cell counts only when a covering range has the
                            // Type string "DYNAMIC_GRID"; any other range type that covers the
                            // cell is skipped.
                            foreach (ExcelRangeObject range in neonSheetContent.GetViewContent().m_oExcelRanges.Members)
                            {
                                //Is this a dynamic grid range?
                                if (range.GetRectangle().Contains(snCol, snRow) && range.Type == "DYNAMIC_GRID")
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    case WorksheetContentTypes.FormattedReport:
                        if (neonSheetContent.NotNull())
                        {
                            // Report content can have no range collection at all, and breaking out
                            // here makes that case return false.
                            ExcelRanges excelRanges = neonSheetContent.GetReportingContent().m_oExcelRanges;
                            if (excelRanges.IsNull())
                            {
                                break;
                            }
                            foreach (ExcelRangeObject range in excelRanges.Members)
                            {
                                // Reports mark data ranges with the IsDataCellRange flag rather
                                // than with a type string.
                                if (range.GetRectangle().Contains(snCol, snRow) && range.IsDataCellRange)
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    case WorksheetContentTypes.NoNeonContent:
                        //We need to worry about EBR view tasks that have active formulas.
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            UiDataPoint dataPoint = UiDataPoint.GetSelectedCellDataPoint(rangeSelected);
                            if (dataPoint.NotNull() && dataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint)
                            {
                                return true;
                            }
                        }
                        break;
                }
                return match;
            }
        }
        /// <summary>
        /// Enabled is true only when the sheet's "enableDataCellTracking" option is on and the
        /// current menu state is one of the run modes checked below.
        /// </summary>
        bool NorvoNor.IDataHistoryCommon.Enabled
        {
            get
            {
                bool enableDataCellTracking = false;
                WorksheetContent neonSheetContent = Ribbon.GetNeonSheetContent(null);
                WorksheetContentTypes excelMenuSelection = Ribbon.GetNeonSheetContentType(null);
                switch (excelMenuSelection)
                {
                    case WorksheetContentTypes.Adhoc:
                        if (neonSheetContent.NotNull() && neonSheetContent.GetViewContent().m_oUIRanges.NotNull())
                        {
                            // GetOption falls back to false when the key is absent, so sheets
                            // without the option keep tracking off.
                            enableDataCellTracking = neonSheetContent.GetViewContent().m_oUIRanges.options.GetOption<bool>("enableDataCellTracking", false);
                        }
                        break;
                    case WorksheetContentTypes.FormattedReport:
                        if (neonSheetContent.NotNull() && neonSheetContent.GetReportingContent().m_oUIRanges.NotNull())
                        {
                            enableDataCellTracking = neonSheetContent.GetReportingContent().m_oUIRanges.options.GetOption<bool>("enableDataCellTracking", false);
                        }
                        break;
                    case WorksheetContentTypes.NoNeonContent:
                        // For sheets without content, the options come from the formula data
                        // stored for the active worksheet.
                        NeonFormulasData neonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage((Worksheet)NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet);
                        if (neonFormulasData.NotNull() && neonFormulasData.m_mapOptions.NotNull())
                        {
                            enableDataCellTracking = neonFormulasData.m_mapOptions.GetOption<bool>("enableDataCellTracking", false);
                        }
                        break;
                }

                //We only need the menu to be enabled in certain circumstances.
                if (enableDataCellTracking)
                {
                    // The menu test and the submenu test are checked separately. For example, menu
                    // "AdhocAnalysis" with submenu "RunFormattedReport" passes, because any of the
                    // three menus pairs with any of the three submenus.
                    if (NeonGlobals.currentMenuSelection == "EBRTask"
                    || NeonGlobals.currentMenuSelection == "AdhocAnalysis"
                    || NeonGlobals.currentMenuSelection == "FormattedReport")
                    {
                        return NeonGlobals.currentSubMenuSelection == "RunAdhocView"
                        || NeonGlobals.currentSubMenuSelection == "RunFormattedReport"
                        || NeonGlobals.currentSubMenuSelection == "EBRSubtask";
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns null for a multi-cell or non-range selection and for any content type not
        /// listed; otherwise it returns whatever the history builder for that content type
        /// produces.
        /// </summary>
        object NorvoNor.IDataHistoryCommon.GetCellInfo
        {
            get
            {
                Microsoft.Office.Interop.Excel.Application excelApplication = NeonGlobals.excelApplication;
                Worksheet sheet = (Worksheet)excelApplication.ActiveWorkbook.ActiveSheet;
                Microsoft.Office.Interop.Excel.Range rangeSelected = excelApplication.Selection as Microsoft.Office.Interop.Excel.Range;
                if (rangeSelected == null || rangeSelected.Count != 1)
                {
                    return null;
                }

                int snRow = rangeSelected.Row;
                int snCol = rangeSelected.Column;
                WorksheetContent neonSheetContent = Ribbon.GetNeonSheetContent(null);
                object dataHistory = null;
                WorksheetContentTypes excelMenuSelection = Ribbon.GetNeonSheetContentType(null);
                switch (excelMenuSelection)
                {
                    case WorksheetContentTypes.Adhoc:
                        {
                            ViewContent viewContent = neonSheetContent.GetViewContent();
                            // Ad hoc views pass the model name and true as the last argument,
                            // while formatted reports pass the report name and false.
                            dataHistory = ReportDesignApi.ReportDesignMethodApi.GetDataHistory(viewContent.m_oUIRanges, viewContent.m_sModelName, snRow, snCol, true);
                            break;
                        }
                    case WorksheetContentTypes.FormattedReport:
                        {
                            ReportingContent reportingContent = neonSheetContent.GetReportingContent();
                            dataHistory = ReportDesignApi.ReportDesignMethodApi.GetDataHistory(reportingContent.m_oUIRanges, reportingContent.m_sReportName, snRow, snCol, false);
                            break;
                        }
                    case WorksheetContentTypes.NoNeonContent:
                        {
                            //So if there is no NEON content then we can only be in EBR view task mode - with data cell check on and we 
                            //have an active formula cell selected.
                            //First we get all of our formula point info so we can gather our POVs for the task.
                            ExcelRangeObject excelRangeObject = new ExcelRangeObject();
                            // Because the selection was checked to hold exactly one cell, this
                            // range object describes a 1 by 1 area at the selected cell.
                            excelRangeObject.StartRow = rangeSelected.Row;
                            excelRangeObject.StartColumn = rangeSelected.Column;
                            excelRangeObject.RowCount = rangeSelected.Rows.Count;
                            excelRangeObject.ColumnCount = rangeSelected.Columns.Count;
                            List<UiApi.UiRange> uiRangeList = new List<UiApi.UiRange>();
                            // The capture is taken from that single cell, and the converter fills
                            // uiRangeList, which holds the formula point information used to
                            // gather the POVs.
                            RangeProcessorExcel.ConvertExcelRangesToFormatUiRanges(RangeProcessorCapture.CaptureReport(excelRangeObject, sheet, false), uiRangeList);
                            //Here we get the substitution variables and POV details stored for the task.
                            NeonFormulasData neonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);
                            // Substitution variable info is stored as a JToken under the key from
                            // GetOptionsKey() and is turned back into a list here; a missing key
                            // or missing storage gives null, which is then replaced by an empty
                            // list.
                            List<SubVarRunInfo> subVarInfos = neonFormulasData.NotNull() && neonFormulasData.m_mapOptions.ContainsKey(GetOptionsKey()) ? ((JToken)neonFormulasData.m_mapOptions[GetOptionsKey()]).ToObject<List<SubVarRunInfo>>() : null;
                            if (subVarInfos.IsNull())
                            {
                                subVarInfos = new List<SubVarRunInfo>();
                            }
                            // When the "povDetails" option is missing, an empty JObject is used,
                            // so the history builder always receives an object rather than null.
                            JObject povDetailsJson = neonFormulasData.m_mapOptions.GetOption<JObject>("povDetails", new JObject());
                            // The selected cell's data point, the POV details, the substitution
                            // variables and the captured ranges are combined into the history
                            // result for the task.
                            dataHistory = NeonFormulaDataStorage.GetEBRdataHistory(UiDataPoint.GetSelectedCellDataPoint(rangeSelected), povDetailsJson, subVarInfos, uiRangeList);
                            break;
                        }
                    default:
                        break;
                }
                return dataHistory;
            }
        }
    }
}
