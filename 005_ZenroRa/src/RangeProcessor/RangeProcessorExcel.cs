/*
 * Fills the active Excel worksheet from an ExcelRanges object (cell values, formulas, dropdowns,
 * formats, charts, images, comments and signal colors) and records which view or sheet content the
 * worksheet now holds. Both populate...Binding entry points call populateGridRange when ranges are
 * given, then register the content with Worksheet2ContentBinding, using the shared static
 * currentSubMenuSelection to choose the content type. populateGridRange runs inside
 * PauseExcelWindowRedrawsAndEvents and reports progress through ProgressScope. It clears the sheet
 * first, then writes members, dropdowns, formats, merges, charts, images and comments, and ends
 * with window, page and protection settings. Multiselect cells are populated both before and after
 * the common formats, so user selections land on top of the formatting.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor;
using RestSharp;
using ZenroRa.Properties;
using ExcelShared.RangeProcessor;
using ZenroRa.UiApi;
using static ZenroRa.NeonGlobals;
using static ExcelShared.NeonExtensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Microsoft.VisualBasic;
using ZenroRa.ReportDesignApi;
using static ZenroRa.Ribbon;

namespace ZenroRa.RangeProcessor
{
    /// <summary>
    /// This class handles the excel range population.
    /// The ranges are populated depending upon various subtask which are run on client machine.
    /// </summary>
    public partial class RangeProcessorExcel
    {
        /// <summary>
        /// Processes the ranges based on current subtask.
        /// populate grids for the respective subtask.
        /// </summary>
        /// <param name="excelRanges">Target objects</param>
        public static void populateGridRangeAndSetWorksheetUIBinding(ExcelRanges excelRanges)
        {
            //Populate the grids based upon the current subtask.
            if (!excelRanges.IsNull())
            {
                // Called with the default bClearUserCustomizations of true, so this path always
                // clears user customizations when it writes ranges.
                populateGridRange(excelRanges);
            }

            // The sheet info is looked up from the current subtask even when excelRanges is null,
            // so the binding is refreshed or reset whether or not anything was written.
            NeonSheets.NeonSheetInfo sheetInfo = Ribbon.oNeonSheets.BySubtask(currentSubMenuSelection);
            //Update the windows based upon the current subtask.
            if (!sheetInfo.IsNull())
            {
                // Binds the worksheet to the subtask's sheet id, UI object and sheet name,
                // together with the ranges passed in, which may be null.
                Worksheet2ContentBinding.SetWorksheetUIBinding(sheetInfo.m_eID, excelRanges, sheetInfo.GetUiObject(), true, sheetInfo.m_sSheetName);
            }
            else
            {
                // A subtask with no registered sheet info resets the binding, so the worksheet
                // does not stay bound to earlier content.
                Worksheet2ContentBinding.ResetBinding(false);
            }
        }

        /// <summary>
        /// Processes the ranges and identifies the grid context to populate grid range and
        /// new view selection context to populate current view.
        /// </summary>
        /// <param name="excelRanges">Target objects</param>
        /// <param name="bNewViewSelected">Should the view selection be processed?</param>
        /// <param name="bClearUserCustomizations">Should the adhoc formattings be cleared?</param>
        public static void populateGridRangeAndSetViewBinding(ExcelRanges excelRanges, bool bNewViewSelected = false,
            bool bClearUserCustomizations = true)
        {
            //Populate the formattings if it's about to new view selection.
            if (bNewViewSelected)
            {
                // The reset runs before populateGridRange, so any AdhocFormatting.Restore done
                // there starts from a cleared state.
                AdhocFormatting.Reset();
            }

            //populate the grids.
            if (!excelRanges.IsNull())
            {
                populateGridRange(excelRanges, bClearUserCustomizations);
            }

            // Every case of the switch below either assigns a type or throws, so this initial
            // Adhoc value is always replaced.
            Worksheet2ContentBinding.WorksheetContentTypes enumWorksheetContentType = Worksheet2ContentBinding.WorksheetContentTypes.Adhoc;

            // Example: "DesignAdhocView" with bViewDesignPropertiesMode true gives
            // AdhocDesignProperties, and gives AdhocDesign when that flag is false.
            switch (currentSubMenuSelection)
            {
                case "RunAdhocView":
                    {
                        enumWorksheetContentType = Worksheet2ContentBinding.WorksheetContentTypes.Adhoc;
                        break;
                    }
                case "DesignAdhocView":
                    {
                        if (bViewDesignPropertiesMode)
                        {
                            enumWorksheetContentType =
                                Worksheet2ContentBinding.WorksheetContentTypes.AdhocDesignProperties;
                        }
                        else
                        {
                            enumWorksheetContentType = Worksheet2ContentBinding.WorksheetContentTypes.AdhocDesign;
                        }

                        break;
                    }
                case "RunAdhocModeling":
                    {
                        enumWorksheetContentType = Worksheet2ContentBinding.WorksheetContentTypes.AdhocModel;
                        break;
                    }
                case "RunAdhocFormula":
                    {
                        enumWorksheetContentType = Worksheet2ContentBinding.WorksheetContentTypes.AdhocFormula;
                        break;
                    }
                default:
                    {
                        // Any other subtask throws, including the formatted report subtasks, so
                        // callers must use this method only from the four adhoc subtasks listed
                        // above.
                        throw new Exception(
                            $"populateGridRangeAndSetViewBinding() - wrong subtask '{currentSubMenuSelection}'");
                    }
            }

            // These defaults come from the global current view and model, and they are used as-is
            // when ranges were supplied.
            string sViewName = currentView.name;
            string sModelName = currentModel;
            bool bEsmView = currentModelInfo.m_bEsmModel;

            ExcelRanges oViewContentExcelRanges = excelRanges;
            // analysisObject is the UI object for ordinary adhoc content; properties-design mode
            // swaps in viewPropertiesDesignObject below.
            UiObject oViewContentUiRanges = analysisObject;

            if (Worksheet2ContentBinding.WorksheetContentTypes.AdhocDesignProperties == enumWorksheetContentType)
            {
                oViewContentUiRanges = viewPropertiesDesignObject;
            }

            //Use the saved ranges against grid id for view bindings, otherwise use the member or new created ranges.
            if (excelRanges.IsNull())
            {
                // With no ranges passed, the binding reuses the content saved for the active Neon
                // sheet, keeping that sheet's own view, model, ESM flag and ranges rather than the
                // globals. If nothing is saved, the global defaults and the null ranges are kept.
                Worksheet2ContentBinding.WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

                if (!oWorksheetContent.IsNull())
                {
                    Worksheet2ContentBinding.ViewContent oViewContent = oWorksheetContent.GetViewContent();

                    if (!oViewContent.IsNull())
                    {
                        sViewName = oViewContent.m_sViewName;
                        sModelName = oViewContent.m_sModelName;
                        bEsmView = oViewContent.m_bEsmView;

                        oViewContentExcelRanges = oViewContent.m_oExcelRanges;
                        oViewContentUiRanges = oViewContent.m_oUIRanges.Clone();
                    }
                }
            }

            // The id is the UI object's id, or an empty string when there is none. The last
            // argument is true only when a new view was selected on a sheet other than the adhoc
            // sheet; for example, a new view selected on the adhoc sheet passes false.
            Worksheet2ContentBinding.SetViewBinding(
                oViewContentUiRanges.IsNull() ? "" : oViewContentUiRanges.id,
                sViewName,
                sModelName,
                bEsmView,
                enumWorksheetContentType,
                oViewContentExcelRanges,
                oViewContentUiRanges,
                Ribbon.GetNeonSheetId() != Ribbon.NeonSheetIDs.SheetIdAdhoc &&
                    bNewViewSelected
            );
        }

        /// <summary>
        /// Sets the sheet tab color
        /// </summary>
        /// <param name="oSheet">The sheet</param>
        /// <param name="sTabColor">New tab color as hex. Pass null or '' to reset the tab color of a sheet without NEON content</param>
        public static void SetSheetTabColor(Microsoft.Office.Interop.Excel.Worksheet oSheet, string sTabColor)
        {
            //Update Neon sheet tab colors
            Microsoft.Office.Interop.Excel.Tab oTab = oSheet.Tab;

            // A null or empty color means reset, but the reset is skipped while the sheet still
            // has Neon content, so Neon sheets keep their tab color.
            if (String.IsNullOrEmpty(sTabColor))
            {
                //Empty tab color specified. Reset tab color only if the sheet has no Neon content
                if (Ribbon.GetNeonSheetContentType(oSheet) == Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent)
                {
                    // xlColorIndexNone removes the tab color and TintAndShade 0 clears any tint.
                    // The early return ends the method after the reset.
                    oTab.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
                    oTab.TintAndShade = 0;
                    return;
                }
            }
            else
            {
                // A non-empty color is applied only to a tab that has no color yet, so a color set
                // earlier is not overwritten. The string goes through ColorConverter, so forms
                // like "#FF0000" or a known color name work, and an unparseable string raises an
                // exception here.
                if(oTab.ColorIndex == Excel.XlColorIndex.xlColorIndexNone)
                {
                    //Change color only if current sheet doesn't have a tab color
                    Color oTabColor = (Color)new ColorConverter().ConvertFromString(sTabColor);
                    oTab.Color = oTabColor;
                    oTab.TintAndShade = 0;
                }
            }
        }

        /// <summary>
        /// Populate the excel ranges on worksheet
        /// </summary>
        /// <param name="excelRanges">Target objects</param>
        /// <param name="bClearUserCustomizations">Should the adhoc formattings be cleared?</param>
        public static void populateGridRange(ExcelRanges excelRanges, bool bClearUserCustomizations = true)
        {
            // Every sheet write happens inside this scope, and the scope is disposed when the
            // block exits, including when an exception below is rethrown.
            using (new PauseExcelWindowRedrawsAndEvents())
            {
                ProgressScope.UpdateSummary(Resources.Progress_Summary_DisplayGrid_Start);

                // Filling excel range values in excel cell.
                Excel.Worksheet oWorkSheet;

                // The target is whichever workbook and sheet are active when this is called, not a
                // sheet named in excelRanges.
                var oWorkBook = excelApplication.ActiveWorkbook;
                oWorkSheet = oWorkBook.ActiveSheet;

                // Formatting is applied when the retention mode is Disabled, or when it is Static
                // and customizations are being cleared. Example: Static with
                // bClearUserCustomizations false gives false, and the user's widths, heights,
                // borders and number formats are left alone.
                bool bApplyFormattingsIfViewHasControl = AdhocFormatting.RetentionModes.Disabled == AdhocFormatting.GetRetentionMode() ||
                   (AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Static && bClearUserCustomizations);

                //If apply formattings even if view has the control isn't selected,
                // check for clear sheet on refresh option for views that doesn't have PFR control
                bool bClearSheetOnRefresh = excelRanges.m_Options.GetOption<bool>("clearSheetOnRefresh", false);

                // The second argument is true when customizations are being cleared or when the
                // ranges' clearSheetOnRefresh option is set (it defaults to false).
                ClearSheet(oWorkSheet, bClearUserCustomizations || bClearSheetOnRefresh);

                //Format any Excel formats meant to be applied to whole column
                foreach (ExcelRangeObject oFormatRange in excelRanges.Formats.Where(formatRange => formatRange.m_mapSupplementalInfo.GetOption<bool>("apply_to_column", false)))
                {
                    // Column-wide formats are applied right after clearing and before any values
                    // are written. Only formats whose supplemental info has apply_to_column set to
                    // true are taken, and Values[0] must exist because it holds the format value.
                    RangeProcessorCommon.setExcelFormat(oFormatRange.Type, ExcelRangeHelper.Rectangle2Range(oWorkSheet, oFormatRange.GetRectangle()), oFormatRange.Values[0], true);
                }

                // Saved adhoc formatting for analysisObject is restored only when customizations
                // are being cleared.
                if (bClearUserCustomizations == true)
                    AdhocFormatting.Restore(analysisObject);

                // nIndex counts members from 1 and progress is reported on every 10th member; for
                // example, 25 members give updates at 10 and 20.
                int nIndex = 0;
                int nTotalMembersCount = excelRanges.Members.Count;

                foreach (ExcelRangeObject oExcelRangeObject in excelRanges.Members)
                {
                    if (++nIndex % 10 == 0)
                    {
                        ProgressScope.UpdateSummary(
                            string.Format(
                                Resources.Progress_Summary_DisplayGrid_Members,
                                nIndex,
                                nTotalMembersCount
                            ));
                    }

                    // These five types are written as a single row or a single column of values in
                    // one range assignment.
                    if (oExcelRangeObject.Type == "FIXED" ||
                        oExcelRangeObject.Type == "EXCEL_FORMULA" ||
                        oExcelRangeObject.Type == "DYNAMIC_ROW" ||
                        oExcelRangeObject.Type == "FLOATING_ROW" ||
                        oExcelRangeObject.Type == "DYNAMIC_COLUMN")
                    {
                        // More than one column means the values lie across one row; otherwise they
                        // run down one column. Example: ColumnCount 3 with 3 values gives a 1x3
                        // array, and RowCount 4 with ColumnCount 1 gives a 4x1 array.
                        bool bSpillAcrossWidth = oExcelRangeObject.ColumnCount > 1;
                        // Values that are neither formulas nor data cells get a leading
                        // apostrophe, so Excel keeps them as literal text instead of reading them
                        // as formulas or numbers.
                        bool bCheckForDataCellR1C1Formulas =
                            oExcelRangeObject.Type != "EXCEL_FORMULA" &&
                            !oExcelRangeObject.IsDataCellRange;

                        object[,] arrayData =
                            bSpillAcrossWidth ?
                            new object[1, oExcelRangeObject.Values.Count] :
                            new object[oExcelRangeObject.Values.Count, 1];

                        for (int i = 0; i < oExcelRangeObject.Values.Count; i++)
                        {
                            string sValue = oExcelRangeObject.Values[i];

                            // A null or empty value leaves its array slot null, so that cell is
                            // written empty.
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                //Convert UTC timestamps into date strings
                                if (!string.IsNullOrWhiteSpace(sValue)
                                    && oExcelRangeObject.Type != "FORMAT"
                                    && oExcelRangeObject.Type != "DROPDOWN"
                                    && currentSubMenuSelection != "RunAdhocView"
                                    && currentSubMenuSelection != "RunFormattedReport")
                                {
                                    // Only exact yyyy-MM-ddTHH:mm:ss.fffZ strings, or strings
                                    // starting with that form plus +0000, are converted, and only
                                    // outside RunAdhocView and RunFormattedReport. The parsed
                                    // value is marked UTC and rendered with DateTime.ToString in
                                    // the current culture. If parsing throws, the error is logged
                                    // and the raw string is kept.
                                    if (Regex.IsMatch(sValue, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}Z$")
                                        || Regex.IsMatch(sValue, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}\+0000"))
                                    {
                                        try
                                        {
                                            sValue = DateTime.SpecifyKind(DateTime.Parse(sValue),
                                                    DateTimeKind.Utc).ToString();
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.Log(e);
                                        }
                                    }
                                }

                                //Escape the value so Excel stores it as text
                                if (bCheckForDataCellR1C1Formulas)
                                {
                                    // Example: "=A1" becomes "'=A1", which Excel shows as the text
                                    // =A1.
                                    sValue = $"'{sValue}";
                                }

                                if (bSpillAcrossWidth)
                                {
                                    arrayData[0, i] = sValue;
                                }
                                else
                                {
                                    arrayData[i, 0] = sValue;
                                }
                            }
                        }

                        // The range runs from the start cell to row StartRow+RowCount-1 and column
                        // StartColumn+ColumnCount-1. Example: a start of (5,2) with 3 rows and 1
                        // column covers rows 5 to 7 in column 2.
                        string LowerRightLabel = getCellLabel(oExcelRangeObject.StartRow, oExcelRangeObject.StartColumn);
                        string upperLeftLabel = getCellLabel(oExcelRangeObject.StartRow + oExcelRangeObject.RowCount - 1,
                             oExcelRangeObject.StartColumn + oExcelRangeObject.ColumnCount - 1);

                        // In the formatted report subtasks, EXCEL_FORMULA ranges are written as
                        // formulas. The first array element decides between R1C1 and A1 notation
                        // for the whole range.
                        if (NeonGlobals.currentSubMenuSelection == "DesignFormattedReport" ||
                            NeonGlobals.currentSubMenuSelection == "RunFormattedReport")
                        {
                            if (oExcelRangeObject.Type == "EXCEL_FORMULA")
                            {
                                try
                                {
                                    Excel.Range rSet = oWorkSheet.Range[LowerRightLabel, upperLeftLabel];
                                    if (IsR1C1Notation((string)arrayData[0, 0]))
                                    {
                                        rSet.FormulaR1C1 = arrayData;
                                    }
                                    else
                                    {
                                        rSet.Formula = arrayData;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // A failed formula write is logged and that range is skipped.
                                    // The continue also bypasses the Value2 write below, which
                                    // would otherwise put the formulas in as plain values.
                                    NorvoNor.Logger.Log(ex);
                                }
                                continue;
                            }
                        }

                        // All other cases, including EXCEL_FORMULA outside the formatted report
                        // subtasks, are written as raw values with one Value2 assignment.
                        oWorkSheet.Range[LowerRightLabel, upperLeftLabel].Value2 = arrayData;
                    }
                    else if (oExcelRangeObject.Type == "DYNAMIC_GRID")
                    {
                        // DYNAMIC_GRID values are read row-major, so Values[iCount] goes to cell
                        // (i, j) with iCount = i*ColumnCount + j. Example: 2 rows by 3 columns put
                        // Values[0..2] in row 0 and Values[3..5] in row 1, so Values must hold at
                        // least RowCount*ColumnCount items.
                        object[,] arrayData = new object[oExcelRangeObject.RowCount, oExcelRangeObject.ColumnCount];

                        int iCount = 0;

                        for (int i = 0; i < oExcelRangeObject.RowCount; i++)
                        {
                            for (int j = 0; j < oExcelRangeObject.ColumnCount; j++)
                            {
                                arrayData.SetValue(oExcelRangeObject.Values[iCount], i, j);
                                iCount++;
                            }
                        }

                        string LowerRightLabel = getCellLabel(oExcelRangeObject.StartRow, oExcelRangeObject.StartColumn);
                        string upperLeftLabel = getCellLabel(oExcelRangeObject.StartRow + oExcelRangeObject.RowCount - 1,
                            oExcelRangeObject.StartColumn + oExcelRangeObject.ColumnCount - 1);

                        Excel.Range rDynamicRange = oWorkSheet.Range[LowerRightLabel, upperLeftLabel];
                        if (rDynamicRange != null)
                        {
                            rDynamicRange.Value2 = arrayData;
                            // The number format follows the same formatting flag, so grids keep
                            // the user's number format when formatting is retained.
                            if (bApplyFormattingsIfViewHasControl)
                            {
                                // 2 decimal places with thousands separator, negatives in parentheses
                                rDynamicRange.NumberFormat = "#,##0.00_);(#,##0.00)";
                            }
                        }
                    }
                }

                // Update Multi Dropdown cells
                int dropdownCounter = 0;
                // Dropdown progress is also reported on every 10th item.
                int totalDropdownCount = excelRanges.DropDowns.Count;

                foreach (ExcelRangeObject dropDown in excelRanges.DropDowns)
                {
                    if (++dropdownCounter % 10 == 0)
                    {
                        ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_DisplayGrid_Dropdowns, dropdownCounter, totalDropdownCount));
                    }

                    string DropdownId = null;
                    DropdownId = dropDown.Id;

                    string LowerRightLabel = getCellLabel(dropDown.StartRow, dropDown.StartColumn);
                    string upperLeftLabel = getCellLabel(dropDown.StartRow + dropDown.RowCount - 1, dropDown.StartColumn + dropDown.ColumnCount - 1);

                    try
                    {
                        Excel.Range DropdownRange = oWorkSheet.Range[LowerRightLabel, upperLeftLabel];
                        // On failure the user sees a message about editing a cell and the
                        // exception is rethrown, which stops the rest of the population.
                        SetCellDropdown(DropdownRange, DropdownId);
                    }
                    catch (Exception)
                    {
                        UserNotification.ShowMessage(Resources.RangeProcessorExcel_populateGridRange_Invalid_operation_while_editing_a_cell___Please_unselect_the_cell_and_try_again);
                        throw;
                    }
                }

                // Update multi-select ranges
                PopulateMultiselectCells(excelRanges, oWorkSheet, true);

                // Column widths, row heights and borders are reset on every cell of the sheet
                // before the common formats are applied, so sizes and borders from earlier content
                // do not carry over.
                Excel.Range rFormatRange = oWorkSheet.Cells;
                if (rFormatRange != null && bApplyFormattingsIfViewHasControl)
                {
                    RangeProcessorCommon.SetColumnsWidth(rFormatRange, RangeProcessorCommon.FORMATCELL_COLUMNWIDTH_NONE);
                    rFormatRange.RowHeight = RangeProcessorCommon.FORMATCELL_HEIGHT_NONE;
                    rFormatRange.Borders.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
                }

                //Format the range
                if (bApplyFormattingsIfViewHasControl)
                {
                    // Common formats are applied after the sheet-wide reset and before the second
                    // multiselect pass.
                    ApplyCommonFormats(excelRanges.Formats, oWorkSheet);
                }

                //Reapply user selections on multiselect dropdowns
                PopulateMultiselectCells(excelRanges, oWorkSheet, false);

                // Merges are applied after the common formats and whatever the formatting flag
                // says, with false as the last argument where the column-wide formats passed true.
                foreach (ExcelRangeObject oMergeRange in excelRanges.Formats.Where(oMergeRange => oMergeRange.Type == "mergecell"))
                {
                    RangeProcessorCommon.setExcelFormat(oMergeRange.Type, ExcelRangeHelper.Rectangle2Range(oWorkSheet, oMergeRange.GetRectangle()), oMergeRange.Values[0], false);
                }

                int chartsProcessedCount = 0;

                foreach (ExcelRangeObject format in excelRanges.Formats)
                {
                    // Only chartcell formats with more than one value produce a chart, and
                    // progress is reported for each chart.
                    if (format.Type == "chartcell" && format.Values.Count > 1)
                    {
                        if (++chartsProcessedCount % 1 == 0)
                        {
                            ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_DisplayGrid_Charts, chartsProcessedCount));
                        }
                        // Need to create chart only one time
                        UpdateChart(oWorkSheet, format);
                    }
                }

                int totalImages = 0;

                // Each IMAGE format is handed to UpdateImage, with progress reported for each
                // image.
                foreach (ExcelRangeObject rangeObj in excelRanges.Formats.Where(format => format.Type == "IMAGE"))
                {
                    if (++totalImages % 1 == 0)
                    {
                        ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_DisplayGrid_Images, totalImages));
                    }

                    UpdateImage(oWorkSheet, rangeObj);
                }

                int insertedCommentsCounter = 0;

                // Each comment range is one column: value cnt goes to row StartRow+cnt in
                // StartColumn. Null values are skipped and are not counted, and progress updates
                // every 1000 comments. A failure shows the editing message and is rethrown.
                foreach (ExcelRangeObject rangeObj in excelRanges.Comments)
                {
                    try
                    {
                        for (int cnt = 0; cnt < rangeObj.Values.Count; cnt++)
                        {
                            if (rangeObj.Values[cnt] != null)
                            {
                                if (++insertedCommentsCounter % 1000 == 0)
                                {
                                    ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_DisplayGrid_Comments, insertedCommentsCounter));
                                }

                                string cellLabel = getCellLabel(rangeObj.StartRow + cnt, rangeObj.StartColumn);
                                SetRangeComment(oWorkSheet.Range[cellLabel, Type.Missing], rangeObj.Values[cnt], false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        UserNotification.ShowMessage(Resources.RangeProcessorExcel_populateGridRange_Invalid_operation_while_editing_a_cell___Please_unselect_the_cell_and_try_again);
                        throw;
                    }
                }

                // Signal colors, calculation formula attachments and cascade names are applied
                // only after all values, formats and comments are in place.
                UpdateSignalCells(excelRanges, oWorkSheet);
                UpdateCalculationFormulaAttachment(excelRanges, oWorkSheet);
                updateCascadeRanges();

                ProgressScope.UpdateSummary(Resources.Progress_Summary_DisplayGrid_Finalizing);

                // Display gridlines and headers based on the design properties.
                Excel.Window currentWindow = oWorkBook.Windows[1];
                
                // Gridlines and headings follow the ranges' hide flags only in RunFormattedReport;
                // every other subtask shows both. Windows[1] is the workbook's first window.
                if (NeonGlobals.currentSubMenuSelection == "RunFormattedReport")
                {
                    currentWindow.DisplayGridlines = !excelRanges.HideGridlines;
                    currentWindow.DisplayHeadings = !excelRanges.HideHeaders;
                }
                else
                {
                    currentWindow.DisplayGridlines = true;
                    currentWindow.DisplayHeadings = true;
                }

                var globalFormatRanges = excelRanges.Formats.Where(range => range.Type == "GLOBAL");
                // Page settings are taken from a GLOBAL format only when exactly one exists; zero
                // or several leave the page settings unchanged.
                if (!globalFormatRanges.IsNull() && globalFormatRanges.Count() == 1)
                {
                    ReportDesignProcessor.UpdatePageSettings(oWorkSheet, globalFormatRanges.First());
                }

                //Check if the worksheet should be protected
                if (excelRanges.Formats.Any(oFormat => oFormat.Type == "read_only"))
                {
                    // A single read_only format anywhere is enough to protect the whole sheet.
                    ProtectSheet(oWorkSheet, true);
                }

                // The ranges are stamped with the current Excel session id once population has
                // finished.
                excelRanges.m_sLastExcelSessionID = NeonGlobals.sCurrentExcelSessionID;

                object messageValue = null;
                // An optional "message" option is shown to the user after the grid has been
                // written.
                if (excelRanges.m_Options.TryGetValue("message", out messageValue) && messageValue != null)
                {
                    UserNotification.ShowMessage(messageValue.ToString());
                }
            }

        }

        /// <summary>
        /// Adds worksheet names for cascade blocks, only when multi-cascade blocks are enabled and
        /// the subtask is DesignFormattedReport outside report design properties mode. Any
        /// exception is logged and swallowed, so a bad entry stops the remaining names without
        /// failing the population.
        /// </summary>
        private static void updateCascadeRanges()
        {
            try
            {
                if (NorvoNor.NeonGlobals.EnableMultiCascadeBlocks)
                {
                    Excel.Worksheet oWorkSheet = excelApplication.ActiveSheet;

                    if (NeonGlobals.currentSubMenuSelection == "DesignFormattedReport"
                        && !NeonGlobals.bReportDesignPropertiesMode)
                    {
                        foreach (var item in NeonGlobals.cascadeRangeValues)
                        {
                            string name = item.Key;
                            // Each value is a comma-separated "row1, col1, row2, col2" string, and
                            // entries with any other number of parts are skipped. Example: "2, 3,
                            // 10, 5" names the block from row 2, column 3 to row 10, column 5. The
                            // trimmed strings are passed straight to Cells as indices.
                            var coordinates = item.Value.ToString().Split(',').Select(s => s.Trim()).ToArray();

                            if (coordinates.Count() == 4)
                            {
                                Excel.Range cascadeRange = oWorkSheet.Range[oWorkSheet.Cells[coordinates[0], coordinates[1]],
                                    oWorkSheet.Cells[coordinates[2], coordinates[3]]];
                                if (cascadeRange != null)
                                {
                                    // The dictionary key becomes the name in the worksheet's Names
                                    // collection, referring to the cascade range.
                                    oWorkSheet.Names.Add(name, cascadeRange, Type.Missing, Type.Missing, Type.Missing,
                                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Updates the color of specified signal cells depending upon the corresponding signal severity or ignored reason
        /// </summary>
        private static void UpdateSignalCells(ExcelRanges excelRanges, Excel.Worksheet excelSheet)
        {
            // Each signal range is colored from its supplemental signal info. If IsSignalKey is
            // true and the risk severity is in RiskColorCodeMap, the range is filled with that
            // severity's HTML color. Otherwise, if Ribbon.HasCellIgnoredReason holds, the ignored
            // reason selects the color from the same map. Ranges without this info keep their
            // fill.
            foreach (ExcelRangeObject signalObj in excelRanges.Signals)
            {
                string LowerRightLabel = getCellLabel(signalObj.StartRow, signalObj.StartColumn);
                string UpperLeftLabel = getCellLabel(
                    signalObj.StartRow + signalObj.RowCount - 1,
                    signalObj.StartColumn + signalObj.ColumnCount - 1
                    );

                try
                {
                    // formatting colors of Signals cells
                    Excel.Range oRange = excelSheet.Range[LowerRightLabel, UpperLeftLabel];

                    if (signalObj.m_mapSupplementalInfo.NotNull() &&
                        signalObj.m_mapSupplementalInfo.ContainsKey(UiConstants.SignalInfoKey))
                    {
                        // The info is stored as a JObject and converted to a string dictionary, so
                        // IsSignalKey holds text that Convert.ToBoolean must parse as "true" or
                        // "false" in any letter case; any other text throws.
                        Dictionary<string, string> signalInfo = ((JObject)signalObj.m_mapSupplementalInfo[UiConstants.SignalInfoKey])
                            .ToObject<Dictionary<string, string>>();

                        if (signalInfo.NotNull() && signalInfo.ContainsKey(UiConstants.IsSignalKey))
                        {
                            if (Convert.ToBoolean(signalInfo[UiConstants.IsSignalKey]) &&
                                signalInfo.ContainsKey(UiConstants.RiskSeverityKey))
                            {
                                if (UiConstants.RiskColorCodeMap.ContainsKey(signalInfo[UiConstants.RiskSeverityKey]))
                                {
                                    oRange.Interior.Color = ColorTranslator.FromHtml(UiConstants.RiskColorCodeMap[signalInfo[UiConstants.RiskSeverityKey]]);
                                }
                            }
                            else if (Ribbon.HasCellIgnoredReason(signalInfo))
                            {
                                oRange.Interior.Color = ColorTranslator.FromHtml(UiConstants.RiskColorCodeMap[signalInfo[UiConstants.CellIgnoredReason]]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is shown to the user and rethrown, so later signals and the
                    // predict chart update are skipped.
                    UserNotification.ShowMessage(ex);
                    throw;
                }
            }

            //Update predict chart if any
            UpdatePredictChart(excelRanges, excelSheet);
        }
    }
}
