/*
 * Reads worksheet cells one column at a time and turns them into ExcelRangeObject records. Plain
 * values become labels, NEON formulas come from cell comments, Excel formulas are read in R1C1
 * form, and runs of cells sharing a captured format each become one range. For every column, both
 * capture paths get parallel lists of format type, format value and per-row inclusion flags from
 * RangeProcessorCommon.CaptureRangeFormat, then collapse each run of included rows into one range.
 * captureFormatForESMView reads the first "t2" table range in NeonGlobals and passes its format
 * ranges to RangeProcessorExcel, which writes them into the analysis object's ranges.
 * CaptureReport returns its list to the caller and relies on SetCellValues, attachDataObject and
 * attachFormulaObject to read cells and merge vertically adjacent values into single range
 * objects.
 */
using ZenroRa.UiApi;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using ZenroRa.Properties;
using System.Linq;
using System.Windows;
using NorvoNor.UiApi;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa.RangeProcessor
{
    /// <summary>
    /// Holds no fields, so every method gets its data from NeonGlobals or from its arguments.
    /// </summary>
    public class RangeProcessorCapture
    {
        /// <summary>
        /// Reads from the active sheet of NeonGlobals.excelApplication's active workbook, so the
        /// sheet holding the "t2" table must be active when this is called.
        /// </summary>
        public static void captureFormatForESMView()
        {
            Excel.Application excelApplication = NeonGlobals.excelApplication;
            Excel.Worksheet excelSheet = (Excel.Worksheet)excelApplication.ActiveWorkbook.ActiveSheet;

            // Only members whose TableId is "t2" are used; if there are none, the method returns
            // without touching the analysis object's ranges.
            List<ExcelRangeObject> root = NeonGlobals.analysisExcelRanges.Members.Where(member => member.TableId == "t2").ToList();
            if (root.Count == 0)
            {
                return;
            }

            // Only the first matching member defines the scanned block, and any further "t2"
            // members are ignored. Copying its four bounds into a new object leaves that member
            // unchanged.
            ExcelRangeObject rootHeaderRange = new ExcelRangeObject();
            rootHeaderRange.StartRow = root[0].StartRow;
            rootHeaderRange.StartColumn = root[0].StartColumn;
            rootHeaderRange.RowCount = root[0].RowCount;
            rootHeaderRange.ColumnCount = root[0].ColumnCount;

            List<ExcelRangeObject> excelRanges = new List<ExcelRangeObject>();

            // Each pass scans one column of RowCount cells, and the progress text receives the
            // zero-based column index and the column total.
            for (int headerColCntr = 0; headerColCntr < rootHeaderRange.ColumnCount; headerColCntr++)
            {
                NorvoNor.ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_FormattedReportDesignSave_CaptureFormats_Column, headerColCntr, rootHeaderRange.ColumnCount));

                string headerRangeToScan = RangeProcessorCommon.getRange(rootHeaderRange.StartRow, rootHeaderRange.StartColumn + headerColCntr, rootHeaderRange.RowCount, 1);
                Excel.Range headerExcelRange = excelSheet.Range[headerRangeToScan, Type.Missing];

                List<string> formatType = new List<string>();
                List<string> formatValue = new List<string>();
                List<List<bool>> includeCells = new List<List<bool>>();

                // The three lists come back parallel: for format index k, formatType[k] and
                // formatValue[k] describe one format, and includeCells[k][i] is read below as the
                // flag for row StartRow + i.
                RangeProcessorCommon.CaptureRangeFormat(rootHeaderRange.StartColumn, rootHeaderRange.StartRow,
                    headerExcelRange, formatType, formatValue, includeCells);

                // Groups consecutive true flags into runs. Example: flags [true, true, false,
                // true] with StartRow 5 give a range at row 5 with RowCount 2 and a range at row 8
                // with RowCount 1.
                for (int colRangeCntr = 0; colRangeCntr < formatType.Count; colRangeCntr++)
                {
                    for (int compareCellCntr = 0; compareCellCntr < includeCells[colRangeCntr].Count(); compareCellCntr++)
                    {
                        if (includeCells[colRangeCntr][compareCellCntr] == true)
                        {
                            int tempSR = rootHeaderRange.StartRow + compareCellCntr;

                            int tempRC = 0;
                            // This loop moves the shared counter to the first false flag, or to
                            // the end, so the outer loop's own increment then steps past that
                            // false cell instead of re-reading the run.
                            for (; compareCellCntr < includeCells[colRangeCntr].Count() &&
                                includeCells[colRangeCntr][compareCellCntr] == true; compareCellCntr++)
                            {
                                tempRC++;
                            }

                            ExcelRangeObject tempRange = new ExcelRangeObject();
                            tempRange.StartRow = tempSR;
                            tempRange.RowCount = tempRC;
                            tempRange.StartColumn = rootHeaderRange.StartColumn + headerColCntr;
                            tempRange.ColumnCount = 1;
                            tempRange.Type = formatType[colRangeCntr];
                            // A run is stored as a one-column range holding the format value once,
                            // whatever its row count.
                            tempRange.Values = new List<string>() { formatValue[colRangeCntr] };

                            excelRanges.Add(tempRange);
                        } // if (bInclude)
                    } // for current range
                } // for each current range
            } // for header col cntr

            // The conversion is called even when no format runs were found.
            RangeProcessorExcel.ConvertExcelRangesToFormatUiRanges(excelRanges, NeonGlobals.analysisObject.ranges);
        }

        /// <summary>
        /// For each column from left to right, appends that column's labels, NEON formulas, Excel
        /// formulas and then format runs, all using absolute sheet rows. With bSkipValues true the
        /// three value lists stay empty, so only format runs are returned.
        /// </summary>
        public static List<ExcelRangeObject> CaptureReport(ExcelRangeObject reportRange, Worksheet excelSheet,
            bool bSkipValues = false)
        {
            List<ExcelRangeObject> excelRanges = new List<ExcelRangeObject>();

            for (int jColumnCntr = 0; jColumnCntr < reportRange.ColumnCount; jColumnCntr++)
            {
                // Report back progress
                NorvoNor.ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_FormattedReportDesignSave_CaptureFormats_Column, jColumnCntr, reportRange.ColumnCount));

                var textObjects = new List<ExcelRangeObject>();
                var formulaObjects = new List<ExcelRangeObject>();
                var dataObjects = new List<ExcelRangeObject>();
                // cellValues gets one entry per cell, top to bottom, so its index is the row
                // offset from reportRange.StartRow used below.
                var cellValues = new List<CellValues>();

                string sRangeToScan = RangeProcessorCommon.getRange(reportRange.StartRow, reportRange.StartColumn + jColumnCntr, reportRange.RowCount, 1);
                Excel.Range oRange = excelSheet.Range[sRangeToScan, Type.Missing];

                // Capture individual values
                if (bSkipValues == false)
                {
                    // A one-row report reads only its first cell. Otherwise a single-cell range is
                    // passed whole, and a larger range is enumerated cell by cell.
                    if (reportRange.RowCount == 1)
                    {
                        // One cell just use the excel cell
                        SetCellValues(cellValues, oRange.Cells[1]);
                    }
                    else if (oRange.Cells != null)
                    {
                        if (oRange.Cells.Count == 1)
                        {
                            SetCellValues(cellValues, oRange.Cells);
                        }
                        else
                        {
                            // Use the ienmerable cells
                            foreach (Excel.Range oCellRange in oRange.Cells)
                            {
                                SetCellValues(cellValues, oCellRange);
                            }
                        }
                    }

                    for (int rowCntr = 0; rowCntr < cellValues.Count(); rowCntr++)
                    {
                        CellValues cellValue = cellValues[rowCntr];

                        // NEON Formula: Mark as neon formula
                        bool bIncludeAsNeonFormula = false;

                        // Try to validate the NEON spotlight formula
                        try
                        {
                            // These cases are for THE SAKE OF backwards compatibility
                            //  Some users had removed comments which stored the Neon formula into the cell,
                            //  Were manually creating reports using the formulas and do not remove comments, will provide a 2 way story
                            //
                            //  CASE 1:
                            //      Comment and Cell Formula EXIST - Use the comment because it is Neon formula
                            //  CASE 2:
                            //      Comment DOES NOT exist, but the cell formula DOES exist and it is NEON formula (add-in created this)
                            if (!string.IsNullOrWhiteSpace(cellValue.m_sComment))
                            {
                                // This check parses the comment with the NorvoNor UiDataPoint. If
                                // parsing throws, the exception is logged as a warning and the
                                // cell is handled with the flag still false.
                                var dpObject = NorvoNor.UiApi.UiDataPoint.FromNeonFormula(cellValue.m_sComment);
                                if (dpObject.NotNull())
                                {
                                    // It validated the formula is in the correct format
                                    var dpType = dpObject.GetFormulaType();
                                    // Only these two formula types mark the cell. A comment that
                                    // parses to any other type leaves the flag false, but it is
                                    // still stored as a NEON formula below.
                                    if (dpType == NorvoNor.UiApi.UiDataPoint.Type.FormulaReference || dpType == NorvoNor.UiApi.UiDataPoint.Type.CascadeMember)
                                    {
                                        // >> CASE 1: Mark that the comment is formula and comment exists
                                        bIncludeAsNeonFormula = true;
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            NorvoNor.Logger.Log(ex, NorvoNor.LogLevel.Warning);
                        }

                        // Standard logic
                        bool bIncludeAsFormulaComment = !string.IsNullOrWhiteSpace(cellValue.m_sComment) || !string.IsNullOrWhiteSpace(cellValue.m_sFormula);
                        // A validated NEON comment is never blank, so this branch runs whenever
                        // the cell kept a comment or a formula. Each attach call ignores blank
                        // input, so a cell with only a formula adds no NEON entry, and a cell with
                        // only a comment adds no Excel formula.
                        if (bIncludeAsFormulaComment || bIncludeAsNeonFormula)
                        {
                            // NEON Excel Formula uses to create formatted reports, valid excel formula - will try to create excel formula for standard reports
                            // >> CASE 2: Include the cell formula 
                            attachFormulaObject(ref formulaObjects, reportRange.StartRow + rowCntr, reportRange.StartColumn + jColumnCntr,
                                cellValue.m_sFormula);

                            // NEON Formula uses to create formatted reports, just cell addresses only - also used to create standard reports
                            attachDataObject(ref dataObjects, reportRange.StartRow + rowCntr, reportRange.StartColumn + jColumnCntr,
                                cellValue.m_sComment);
                        }

                        // A cell that is only a value becomes a label. A cell validated as a NEON
                        // formula-reference or cascade-member formula is also kept as a label, so its
                        // displayed text is recorded next to the formula.
                        if (bIncludeAsFormulaComment == false || bIncludeAsNeonFormula)
                        {
                            // Just Text object
                            attachDataObject(ref textObjects, reportRange.StartRow + rowCntr, reportRange.StartColumn + jColumnCntr,
                                    cellValue.m_sValue);
                        }
                    }
                } // if bSkipValues == false

                // Formatting capture
                List<string> formatType = new List<string>();
                List<string> formatValue = new List<string>();
                List<List<bool>> includeCells = new List<List<bool>>();

                // Formats are captured for every column, whether or not values were skipped.
                RangeProcessorCommon.CaptureRangeFormat(reportRange.StartColumn, reportRange.StartRow, oRange,
                    formatType, formatValue, includeCells);

                // Text is first in the list
                for (int textCntr = 0; textCntr < textObjects.Count; textCntr++)
                {
                    // The type strings set in these loops are what callers receive. Within a
                    // column the append order is fixed: labels, NEON formulas, Excel formulas,
                    // then format runs.
                    textObjects[textCntr].Type = "LABEL";
                    excelRanges.Add(textObjects[textCntr]);
                }

                // NEON Spotlight formula - for plan/current year formatted reports
                for (int formulaCntr = 0; formulaCntr < dataObjects.Count; formulaCntr++)
                {
                    // These entries hold the stored comment text, already grouped into vertical
                    // runs by attachDataObject.
                    dataObjects[formulaCntr].Type = "NEON_FORMULA";
                    excelRanges.Add(dataObjects[formulaCntr]);
                }

                // Excel formula - for standard reports
                for (int formulaCntr = 0; formulaCntr < formulaObjects.Count; formulaCntr++)
                {
                    // These entries hold R1C1 formulas that passed the filter in
                    // attachFormulaObject.
                    formulaObjects[formulaCntr].Type = "EXCEL_FORMULA";
                    excelRanges.Add(formulaObjects[formulaCntr]);
                }

                // Uses the same run grouping as captureFormatForESMView. Example: flags [true,
                // false, true, true] with StartRow 10 give a one-row range at row 10 and a two-row
                // range starting at row 12.
                for (int colRangeCntr = 0; colRangeCntr < formatType.Count; colRangeCntr++)
                {
                    for (int compareCellCntr = 0; compareCellCntr < includeCells[colRangeCntr].Count(); compareCellCntr++)
                    {
                        if (includeCells[colRangeCntr][compareCellCntr] == true)
                        {
                            int tempSR = reportRange.StartRow + compareCellCntr;

                            int tempRC = 0;
                            for (; compareCellCntr < includeCells[colRangeCntr].Count() &&
                                includeCells[colRangeCntr][compareCellCntr] == true; compareCellCntr++)
                            {
                                tempRC++;
                            }

                            ExcelRangeObject tempRange = new ExcelRangeObject();
                            tempRange.StartRow = tempSR;
                            tempRange.RowCount = tempRC;
                            tempRange.StartColumn = reportRange.StartColumn + jColumnCntr;
                            tempRange.ColumnCount = 1;
                            tempRange.Type = formatType[colRangeCntr];
                            tempRange.Values = new List<string>() { formatValue[colRangeCntr] };

                            excelRanges.Add(tempRange);
                        } // if (bInclude)
                    } // for current range
                } // for each current range
            } // for j report caller column

            // The returned list contains new objects only; the reportRange argument is not
            // modified.
            return excelRanges;
        }

        /// <summary>
        /// Holds the three strings read from one cell. Each starts as an empty string, so the
        /// IsNullOrWhiteSpace checks never see null, and a field stays empty when SetCellValues
        /// rejects that part.
        /// </summary>
        private class CellValues
        {
            public string m_sValue = "";
            public string m_sFormula = "";
            public string m_sComment = "";
        };

        /// <summary>
        /// Always appends exactly one entry, even for an empty cell, which keeps cellValues aligned
        /// with row offsets.
        /// </summary>
        private static void SetCellValues(List<CellValues> cellValues, Excel.Range oCellRange)
        {
            string sComment = RangeProcessorExcel.GetRangeComment(oCellRange);
            // FormulaR1C1 returns references in R1C1 notation, which is the form stored in
            // m_sFormula. For a constant cell it returns the constant text itself.
            string sFormula = oCellRange.FormulaR1C1;
            // Value2 returns the raw value without Currency or Date conversion. An empty cell
            // gives null, which becomes an empty string here.
            string sValue = (oCellRange.Value2 != null ? oCellRange.Value2.ToString() : "");

            var newCellValues = new CellValues();

            // Store Comment: only if it parses as a NEON formula
            if (!string.IsNullOrWhiteSpace(sComment) && !ZenroRa.UiApi.UiDataPoint.FromNeonFormula(sComment).IsNull())
            {
                newCellValues.m_sComment = sComment;
            }

            // Store Excel formula: Standard logic - if formula exists add, unless it is the same as the value
            if (!string.IsNullOrWhiteSpace(sFormula) && sFormula != sValue)
            {
                // The comparison uses the untrimmed formula, but the stored one is trimmed. A
                // constant cell such as the text "Sales" has a FormulaR1C1 equal to its value, so
                // it keeps no formula and later becomes only a label.
                newCellValues.m_sFormula = sFormula.Trim();
            }

            // Store value: Standard logic - if we have a value, include it
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                newCellValues.m_sValue = sValue;
            }

            // The entry is added even when all three fields are empty.
            cellValues.Add(newCellValues);
        }

        /// <summary>
        /// Extends the range in column col that ends just above row, or starts a new one-row range
        /// at row. Example: a range at row 3 with RowCount 2 ends at 5, so a value at row 5 in that
        /// column raises RowCount to 3 and becomes its third value. A blank value is dropped, which
        /// ends the run, so the next value starts a new range. The loop has no break, so every
        /// matching range is extended.
        /// </summary>
        static void attachDataObject(ref List<ExcelRangeObject> dObjects, int row, int col, string sVal)
        {
            if (string.IsNullOrWhiteSpace(sVal))
            {
                return;
            }

            bool bIsFirst = true;
            string sTrim = sVal;
            for (int i = 0; i < dObjects.Count; i++)
            {
                ExcelRangeObject current = dObjects[i];
                int tempEndRow = current.StartRow + current.RowCount;
                if (current.StartColumn == col && tempEndRow == row)
                {
                    current.RowCount++;
                    current.Values.Add(sVal);
                    bIsFirst = false;
                }
            }

            if (bIsFirst)
            {
                ExcelRangeObject excelRange = new ExcelRangeObject();
                excelRange.ColumnCount = 1;
                excelRange.RowCount = 1;
                excelRange.StartRow = row;
                excelRange.StartColumn = col;
                excelRange.Values = new List<string>();
                excelRange.Values.Add(sTrim);
                dObjects.Add(excelRange);
            }
        }
        /// <summary>
        /// Merges the same way as attachDataObject but stops at the first matching range. A formula
        /// is skipped if it is blank, has no '=', or contains '!', as in a reference qualified by a
        /// sheet name.
        /// </summary>
        static void attachFormulaObject(ref List<ExcelRangeObject> formulaObjects, int row, int col, string fVal)
        {
            if (string.IsNullOrWhiteSpace(fVal) || fVal.IndexOf('=') == -1 || fVal.IndexOf('!') != -1)
            {
                return;
            }

            bool bIsFirst = true;
            for (int i = 0; i < formulaObjects.Count; i++)
            {
                ExcelRangeObject current = formulaObjects[i];
                int tempEndRow = current.StartRow + current.RowCount;
                if (current.StartColumn == col && tempEndRow == row)
                {
                    List<string> fObjectsSep = current.Values;

                    fObjectsSep.Add(fVal);

                    current.Values = fObjectsSep;
                    current.RowCount++;
                    bIsFirst = false;
                    break;
                }
            }

            if (bIsFirst)
            {
                ExcelRangeObject excelRange = new ExcelRangeObject();
                excelRange.ColumnCount = 1;
                excelRange.RowCount = 1;
                excelRange.StartRow = row;
                excelRange.StartColumn = col;
                excelRange.Values = new List<string>();
                excelRange.Values.Add(fVal);
                formulaObjects.Add(excelRange);
            }
        }

        // Common logic to clear the comments of each object's first cell
        public void clearInteriorColor(Worksheet excelSheet, List<ExcelRangeObject> uiObjects)
        {
            RangeProcessorCommon rpCommon = new RangeProcessorCommon();

            for (int i = 0; i < uiObjects.Count; i++)
            {
                // Builds a one-by-one range at each object's StartRow and StartColumn, so only
                // that top-left cell loses its comments and the rest of the object's area is left
                // alone.
                string sRangeToScan = RangeProcessorCommon.getRange(uiObjects[i].StartRow, uiObjects[i].StartColumn, 1, 1);
                Excel.Range oRange = excelSheet.Range[sRangeToScan, Type.Missing];
                oRange.ClearComments();
            }
        }
    }
}
