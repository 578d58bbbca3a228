/*
 * Runs the test steps listed on the first worksheet of the working workbook, one row per step,
 * through executeTestStep. Each step's result and info are written back into columns J and K, and
 * the result cell is coloured. Rows run from TESTCASE_STARTROW to the last used row unless two
 * cells in column 2 of the used range override that span. Execution stops at the first failing
 * step, and updateStatusTable receives the total, passing and failing counts on every return path.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using RestSharp;
using NorvoNor;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;

#pragma warning disable CS3003


namespace ZenroRa
{
    //CLASS
    public partial class Modelator : IModelator

    {        
        private bool executeTestCases()
        {
            bool result = true;
            Worksheet testSheet = workingWorkbook.Worksheets[1];
            Range sheetRange = getTrueUsedRange(testSheet);
            
            int totalCases = 0;
            int passingCases = 0;
            int failingCases = 0;
            
            // If the server check fails, no row is run and the status table is written with all
            // counts at zero before returning false.
            if (!ServerConnectivity.IsConnected(false))
            {
                updateStatusTable(testSheet, totalCases, passingCases, failingCases);
                return false;
            }

            int firstRow = TESTCASE_STARTROW;
            // This is the sheet row number of the used range's final row, so it stays correct when
            // the used range does not begin at row 1.
            int lastRow = sheetRange.Rows[sheetRange.Rows.Count].Row;            
            string startRow = Convert.ToString((object)sheetRange.Cells[10, 2].Value2);
            string endRow = Convert.ToString((object)sheetRange.Cells[11, 2].Value2);
            // Both override cells must parse as integers; if either is blank or not numeric, the
            // default span stays. For example, 20 and 25 run only rows 20 to 25.
            if (!string.IsNullOrWhiteSpace(startRow) && !string.IsNullOrWhiteSpace(endRow)&& int.TryParse(startRow,out var firstRowverify)&& int.TryParse(endRow, out var lastRowverify))
            {
                firstRow = firstRowverify;
                lastRow = lastRowverify;
            }

            for (int j = firstRow; j <= lastRow; j++)
            {
                // Blank text cells become empty strings, while columns 4 and 8 go through
                // Convert.ToString so numeric sheet names arrive as text.
                TestStep testStep = new TestStep
                {
                    name = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 1].Value2) ? testSheet.Cells[j, 1].Value2 : "",
                    task = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 2].Value2) ? testSheet.Cells[j, 2].Value2 : "",
                    subTask = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 3].Value2) ? testSheet.Cells[j, 3].Value2 : "",
                    requestSheet = Convert.ToString((object)testSheet.Cells[j, 4].Value2),
                    objectModel = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 5].Value2) ? testSheet.Cells[j, 5].Value2 : "",
                    objectName = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 6].Value2) ? testSheet.Cells[j, 6].Value2 : "",
                    action = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 7].Value2) ? testSheet.Cells[j, 7].Value2 : "",
                    responseSheet = Convert.ToString((object)testSheet.Cells[j, 8].Value2),
                    assert = !string.IsNullOrWhiteSpace(testSheet.Cells[j, 9].Value2) ? testSheet.Cells[j, 9].Value2 : "",
                    result = "",
                    info = "",
                    row = j
                };

                // SKIP rows are neither executed nor counted.
                if (!testStep.assert.Equals("SKIP", StringComparison.InvariantCultureIgnoreCase))
                {
                    testStep = executeTestStep(testStep);
                    // An IGNORE step is still executed, but its result cell is cleared and
                    // uncoloured, and it counts as a pass.
                    if (testStep.assert.Equals("IGNORE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        testSheet.Range["J" + j].Value2 = "";
                        testSheet.Range["J" + j].Interior.ColorIndex = 0;
                        totalCases++;
                        passingCases++;
                    }
                    else
                    {
                        testSheet.Range["J" + j].Value2 = testStep.result;
                        testSheet.Range["K" + j].Value2 = testStep.info;
                        testSheet.Range["K" + j].WrapText = false;

                        // A step passes only when its result equals the assert text, ignoring
                        // case. For example, assert "OK" with result "ok" passes.
                        if (!testStep.assert.Equals(testStep.result, StringComparison.InvariantCultureIgnoreCase))
                        {
                            testSheet.Range["J" + j].Interior.Color = ColorTranslator.ToOle(Color.Red);
                            totalCases++;
                            failingCases++;

                            updateStatusTable(testSheet, totalCases, passingCases, failingCases);
                            // Rows after the failing one are not run and not counted.
                            return false; //return immediately to terminate further test execution
                        }
                        else//PASSED
                        {
                            testSheet.Range["J" + j].Interior.Color = ColorTranslator.ToOle(Color.Green);
                            totalCases++;
                            passingCases++;
                        }
                    }
                }
            }

            // Reaching this point means no step failed, and result is still true.
            updateStatusTable(testSheet, totalCases, passingCases, failingCases);

            return result;
        }



  
    }
}
