/*
 * Runs one test step against the working workbook inside two using scopes. It optionally opens a
 * task sheet, then replaces that sheet's contents with a request sheet from the test case
 * workbook. After that it performs the step's action. The step is then filled in from the first
 * reported error, from the stopwatch timing, or from comparing a response sheet. copyRequest
 * clears the sheet, pastes the cells, copies column and row sizing, and then copies the charts.
 */
using System;
using NorvoNor;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        private TestStep executeTestStep(TestStep step)
        {
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                using (new ErrorSuppressor())
                {
                    workingWorkbook.Activate();

                    if (!string.IsNullOrWhiteSpace(step.task))
                    {
                        openTask(step.task, step.subTask);
                        // This updates workingWorksheet to the sheet openTask left active, so
                        // copyRequest writes into that sheet.
                        workingWorksheet = workingWorkbook.ActiveSheet;
                    }

                    if (!string.IsNullOrWhiteSpace(step.requestSheet))
                    {
                        copyRequest(step.requestSheet);
                    }

                    // With no action, the step comes back without result or info being set, even
                    // if a task was opened or a request copied.
                    if (string.IsNullOrWhiteSpace(step.action))
                    {
                        return step;
                    }

                    doAction(step.action, step.objectModel, step.objectName);

                    // The match ignores case, so "Refresh Data" with no response sheet also runs
                    // "refresh data ebr".
                    if (step.action.ToLower() == "refresh data" && string.IsNullOrWhiteSpace(step.responseSheet))
                    {
                        doAction("refresh data ebr", "", "");
                    }

                    var errors = getErrors();
                    // Only the first error goes into info, and the step returns before timing and
                    // comparison.
                    if (errors.Length > 0)
                    {
                        step.result = "FAIL";
                        step.info = errors[0];
                        return step;
                    }
                   
                    // Timing is read only from a stopped stopwatch. For example, 1234 ms gives
                    // "Seconds: 1.23 | Milliseconds: 1234", and the reset keeps the next step from
                    // reusing it.
                    if (!stopwatch.IsRunning && stopwatch.ElapsedMilliseconds > 0)
                    {
                        var runTimeMilliseconds = stopwatch.ElapsedMilliseconds;
                        var runTimeSeconds = runTimeMilliseconds/1000.0;
                        step.info = $"Seconds: {runTimeSeconds:0.00} | Milliseconds: {runTimeMilliseconds}";
                        stopwatch.Reset();
                    }

                    if (!string.IsNullOrWhiteSpace(step.responseSheet))
                    {
                        step = compareResponse(step);
                    }
                }
            }

            return step;
        }

        private void copyRequest(string requestSheetName)
        {
            
            var usedRange = getTrueUsedRange(workingWorksheet);

            // Clearing first stops cells from an earlier, larger request from surviving past the
            // new one.
            usedRange.Delete();
            var copiedWorksheet = getWorksheetByName(testCaseWorkbook, requestSheetName);
            var copiedRange = getTrueUsedRange(copiedWorksheet);

            // The used range is pasted with its top-left corner at A1.
            copiedWorksheet.Range[copiedRange.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]].Copy
            (workingWorksheet.Range["A1"]);

            try
            {
                // The last cell bounds the loops over row 1 and column 1, which copy width, height
                // and hidden state for each index.
                var lastCellOfCopied = copiedRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell);
                
                foreach (Excel.Range column in copiedWorksheet.Range[copiedWorksheet.Cells[1, 
                    copiedRange.Column], copiedWorksheet.Cells[1, lastCellOfCopied.Column]].Columns)
                {
                    workingWorksheet.Columns[column.Column].ColumnWidth = 
                        copiedWorksheet.Columns[column.Column].ColumnWidth;
                    workingWorksheet.Columns[column.Column].Hidden = copiedWorksheet.Columns[column.Column].Hidden;
                }

                foreach (Excel.Range row in copiedWorksheet.Range[copiedWorksheet.Cells[copiedRange.Row, 
                    1], copiedWorksheet.Cells[lastCellOfCopied.Row, 1]].Rows)
                {
                    workingWorksheet.Rows[row.Row].RowHeight = copiedWorksheet.Rows[row.Row].RowHeight;
                    workingWorksheet.Rows[row.Row].Hidden = copiedWorksheet.Rows[row.Row].Hidden;
                }
            }
            catch (Exception e)
            {
                // Do nothing.
            }

            // ChartObjects is indexed from 1, so the nth pasted chart is fetched with counter n.
            var counter = 1;

            foreach (Excel.ChartObject chartObject in copiedWorksheet.ChartObjects())
            {
                chartObject.Copy();

                workingWorksheet.Paste();
                var newChartObject = workingWorksheet.ChartObjects(counter);

                newChartObject.Top = chartObject.Top;
                newChartObject.Left = chartObject.Left;

                counter++;
            }
        }
    }
}
