/*
 * Checks the worksheet produced by a test step against an expected response sheet in the test-case
 * workbook. compareResponse reads optional comparison flags from JSON in step.objectName and
 * copies the working worksheet after the last sheet of the working workbook. It then compares the
 * used ranges and cell values, and, when the flags ask for it, also formats, column widths, row
 * heights, charts and sheet protection. Each difference is noted as a comment on the copied sheet
 * and added to step.info. When nothing differs, the copy is deleted. The compare flags are
 * instance fields that are reset on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelShared;
using Newtonsoft.Json;
using Microsoft.Office.Interop.Excel;
using RestSharp;
using Microsoft.Win32;
using System.Reflection;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        /// <summary>
        /// Sets step.result to "FAIL" and fills step.info only when a difference is found. On
        /// success it leaves both untouched and only removes the copied sheet.
        /// </summary>
        private TestStep compareResponse(TestStep step)
        {
            // The flags are reset before parsing so that settings from an earlier step never carry
            // into this one.
            compareCellFormats = false;
            compareColumnWidths = false;
            compareRowHeights = false;
            compareCharts = false;
            compareWorksheetProperties = false;

            if (!string.IsNullOrWhiteSpace(step.objectName))
            {
                try
                {
                    // An empty objectName keeps every flag false. A parse or conversion error is
                    // swallowed, but any flags assigned before the error stay set.
                    dynamic responseExpectation = JsonConvert.DeserializeObject(step.objectName);
                    // Each flag is applied only when its property is present in the JSON. Absent
                    // properties leave the false default in place.
                    if (responseExpectation.compareCellFormats != null)
                        compareCellFormats = responseExpectation.compareCellFormats;
                    if (responseExpectation.compareColumnWidths != null)
                        compareColumnWidths = responseExpectation.compareColumnWidths;
                    if (responseExpectation.compareRowHeights != null)
                        compareRowHeights = responseExpectation.compareRowHeights;
                    if (responseExpectation.compareCharts != null)
                        compareCharts = responseExpectation.compareCharts;
                    if (responseExpectation.compareWorksheetProperties != null)
                        compareWorksheetProperties = responseExpectation.compareWorksheetProperties;
                }
                catch (Exception)
                {
                }
            }

            // The current last sheet is captured so the copy can be placed after it. This makes
            // the copy the new last sheet, which is how it is found again below.
            Excel.Worksheet sourceWorksheet = workingWorkbook.Worksheets[workingWorkbook.Worksheets.Count];
            workingWorksheet.Copy(Missing.Value, sourceWorksheet);

            if (step.action.ToLower() == "refresh data" && Ribbon.IsNeonExcelFormulasMode())
            {
                doAction("refresh data ebr", "", "");
            }

            // The copy is taken from the end of the workbook, relying on the placement made by
            // Copy above.
            Excel.Worksheet targetWorksheet = workingWorkbook.Worksheets[workingWorkbook.Worksheets.Count];
            // Builds the name from the step row and up to 25 characters of the step name. For
            // example, row 12 with name "Check totals" gives "12 - Check totals".
            targetWorksheet.Name = string.Format("{0} - {1}", step.row, (step.name.Length > 25 ? step.name.Substring(0, 25) : step.name));

            Excel.Worksheet testCaseResponseWorksheet = getWorksheetByName(testCaseWorkbook, step.responseSheet);

            Excel.Range responseRange = getTrueUsedRange(targetWorksheet);
            Excel.Range expectedResponseRange = getTrueUsedRange(testCaseResponseWorksheet);

            // Compares the trimmed used ranges as A1 addresses such as "$A$1:$D$10". Any
            // difference in extent fails the step at once, without checking cells, and leaves the
            // copy in the workbook.
            if (!(
                expectedResponseRange.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value]
                .Equals
                (
                    responseRange.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value]
                )))
            {
                step.result = "FAIL";
                step.info = "Complete Response Range Mismatch";
                return step;
            }

            List<string> notes = new List<string>();

            foreach (Excel.Range r in responseRange)
            {
                // Looks up the cell at the same address on the expected sheet, so cells are
                // matched by position.
                Excel.Range expectedCell = testCaseResponseWorksheet.Range[r.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value]];
                // Expected cells that carry a comment skip the value check. They still go through
                // the format check below.
                if (expectedCell.Comment == null)
                {
                    object expectedCellValue = expectedCell.Value2;
                    object actualCellValue = r.Value2;

                    if (expectedCellValue == null && actualCellValue == null)
                        continue;
                    // Skips the cell when both values are non-null, of the same type and equal.
                    // Any other case falls through and is treated as a possible mismatch.
                    if (!((expectedCellValue == null && actualCellValue != null) || (expectedCellValue != null && actualCellValue == null) || (!expectedCellValue.GetType().Equals(actualCellValue.GetType())) || (!expectedCellValue.Equals(actualCellValue))))
                        continue;


                    // Doubles that differ exactly are compared again after rounding. With
                    // precision 2, 1.004 and 1.001 both round to 1.0 and pass. A string "5"
                    // against a double 5 fails, because the types differ.
                    if (compareDoublePrecision >= 0 && actualCellValue is double && expectedCellValue is double)
                    {
                        double expectedCellValueTmp = System.Math.Round((double)expectedCellValue, compareDoublePrecision);
                        double actualCellValueTmp = System.Math.Round((double)actualCellValue, compareDoublePrecision);
                        if (!expectedCellValueTmp.Equals(actualCellValueTmp))
                        {
                            // The comment on the copied cell shows the expected value first and
                            // the actual value second. The note records the cell address for
                            // step.info.
                            appendComment(r, string.Format("Source Cell Value: {1}{0}Target Cell Value: {2}", Environment.NewLine, expectedCellValue, actualCellValue));
                            notes.Add("Cell Value Mismatch : " + getRangeAddress(r));
                        }
                    }
                    else
                    {
                        appendComment(r, string.Format("Source Cell Value: {1}{0}Target Cell Value: {2}", Environment.NewLine, expectedCellValue, actualCellValue));
                        notes.Add("Cell Value Mismatch : " + getRangeAddress(r));
                    }
                }
                // Styles are compared as strings built by getRangeStyle, ignoring case.
                if (compareCellFormats)
                {
                    string expectedCellStyle = getRangeStyle(expectedCell);
                    string actualCellStyle = getRangeStyle(r);
                    if (!expectedCellStyle.Equals(actualCellStyle, StringComparison.InvariantCultureIgnoreCase))
                    {
                        appendComment(r, string.Format("Source Cell Format: {0}{1}{0}{0}Target Cell Format: {0}{2}", Environment.NewLine, expectedCellStyle, actualCellStyle));
                        notes.Add("Cell Format Mismatch : " + getRangeAddress(r));
                    }
                }
            }

            // SpecialCells(xlCellTypeLastCell) gives the sheet's last used cell. Its row and
            // column bound the width and height scans below.
            Excel.Range lastNonEmptyCell = responseRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell);

            if (compareColumnWidths)
            {
                // Walks the first row of the response range, one cell per column, from its first
                // column to the last used column.
                foreach (Excel.Range responseCol in (targetWorksheet.Range[targetWorksheet.Cells[responseRange.Row, responseRange.Column], targetWorksheet.Cells[responseRange.Row, lastNonEmptyCell.Column]]))
                {
                    Excel.Range expectedCell = testCaseResponseWorksheet.Range[responseCol.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value]];
                    // responseColSpecifics reads from the expected sheet and expectedColSpecifics
                    // from the copy. So the "Source" width in the comment is the expected one,
                    // while the note's address refers to the copy's column.
                    Excel.Range responseColSpecifics = testCaseResponseWorksheet.Columns[responseCol.Column];
                    Excel.Range expectedColSpecifics = targetWorksheet.Columns[responseCol.Column];
                    if (responseColSpecifics.ColumnWidth != expectedColSpecifics.ColumnWidth)
                    {
                        appendComment(responseCol, string.Format("Source Column Width: {1}{0}Target Column Width: {2}", Environment.NewLine, responseColSpecifics.ColumnWidth, expectedColSpecifics.ColumnWidth));
                        notes.Add("Column Width Mismatch : " + getRangeAddress(expectedColSpecifics));
                    }
                }
            }

            if (compareRowHeights)
            {
                // Walks the first column of the response range downward to the last used row, one
                // cell per row.
                foreach (Excel.Range responseRow in (targetWorksheet.Range[targetWorksheet.Cells[responseRange.Row, responseRange.Column], targetWorksheet.Cells[lastNonEmptyCell.Row, responseRange.Column]]))
                {
                    Excel.Range expectedCell = testCaseResponseWorksheet.Range[responseRow.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value]];
                    // As with columns, responseRowSpecifics comes from the expected sheet and
                    // expectedRowSpecifics from the copy.
                    Excel.Range responseRowSpecifics = testCaseResponseWorksheet.Rows[responseRow.Row];
                    Excel.Range expectedRowSpecifics = targetWorksheet.Rows[responseRow.Row];
                    if (responseRowSpecifics.RowHeight != expectedRowSpecifics.RowHeight)
                    {
                        appendComment(responseRow, string.Format("Source Row Height: {1}{0}Target Row Height: {2}", Environment.NewLine, responseRowSpecifics.RowHeight, expectedRowSpecifics.RowHeight));
                        notes.Add("Row Height Mismatch : " + getRangeAddress(expectedRowSpecifics));
                    }
                }
            }

            if (compareCharts)
            {
                Excel.ChartObjects testCaseResponseWorksheet_ChartObjects = testCaseResponseWorksheet.ChartObjects();
                Excel.ChartObjects actualResponseWorksheet_ChartObjects = targetWorksheet.ChartObjects();
                // A count difference is only noted; matching of the individual charts still goes
                // ahead.
                if (testCaseResponseWorksheet_ChartObjects.Count != actualResponseWorksheet_ChartObjects.Count)
                {
                    notes.Add("Charts Count Mismatch");
                }

                // Each expected chart needs at least one actual chart that agrees on title, type,
                // style, plot order, anchor cells, size and position, using exact numeric
                // equality. The same actual chart can satisfy several expected charts.
                foreach (Excel.ChartObject chartObject in testCaseResponseWorksheet_ChartObjects)
                {
                    bool chartMatched = false;
                    foreach (Excel.ChartObject co in actualResponseWorksheet_ChartObjects)
                    {

                        if (chartObject.Chart.HasTitle != co.Chart.HasTitle ||
                            ((chartObject.Chart.HasTitle && co.Chart.HasTitle) && !chartObject.Chart.ChartTitle.Text.Equals(co.Chart.ChartTitle.Text)) ||
                            chartObject.Chart.ChartType != co.Chart.ChartType ||
                            chartObject.Chart.ChartStyle != co.Chart.ChartStyle ||
                            chartObject.Chart.PlotBy != co.Chart.PlotBy ||
                            chartObject.TopLeftCell.Row != co.TopLeftCell.Row ||
                            chartObject.TopLeftCell.Column != co.TopLeftCell.Column ||
                            chartObject.BottomRightCell.Row != co.BottomRightCell.Row ||
                            chartObject.BottomRightCell.Column != co.BottomRightCell.Column ||
                            chartObject.Width != co.Width ||
                            chartObject.Height != co.Height ||
                            chartObject.Top != co.Top ||
                            chartObject.Left != co.Left)
                            continue;
                        else
                        {
                            chartMatched = true;
                            break;
                        }
                    }

                    if (!chartMatched)
                        notes.Add("Chart Mismatch : " + chartObject.Name);
                }
            }

            if (compareWorksheetProperties)
            {
                // When the working sheet is protected, the copy is protected with all default
                // arguments. The protection state then reflects the source sheet before the check
                // at the end of this block.
                if (workingWorksheet.ProtectContents)
                {
                    targetWorksheet.Protect
                    (
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value
                    );
                }
                // Only the ProtectContents flag is compared; other protection settings are not
                // checked.
                if (!testCaseResponseWorksheet.ProtectContents.Equals(targetWorksheet.ProtectContents))
                    notes.Add("Protection Mismatch");
            }

            // On failure the copy is kept with its comments so the differences can be inspected.
            // step.info lists one note per line.
            if (notes.Count > 0)
            {
                step.result = "FAIL";
                step.info = string.Join(Environment.NewLine, notes);
            }
            else
            {
                deleteWorksheet(targetWorksheet);
            }

            // Returns focus to the working sheet, since copying and comparing may have left
            // another sheet active.
            workingWorksheet.Activate();
            return step;
        }
    }
}
