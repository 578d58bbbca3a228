/*
 * Runs the regression test cases of the active workbook's test sheet in a new results workbook. It
 * clears the stored credentials, reads two settings from the test sheet and may load credentials
 * from a JSON file. It then closes any earlier results workbook and builds a new one. The order of
 * calls is connect, copying the test sheet, then timing executeTestCases. The results sheet is
 * then sized and protected. In offline mode the workbook and a JSON summary are saved to the
 * success or failure path, and the workbook is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using NorvoNor;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using RestSharp;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        /// <summary>
        /// A non-blank successOutputPath makes the run offline; failureOutputPath is used only when
        /// an offline run fails.
        /// </summary>
        public void RunTestCases(string successOutputPath, string failureOutputPath)
        {
            // These shared fields are cleared on each run, so values from an earlier run never
            // persist when the flag is off or no credentials file is found.
            api = null;
            username = null;
            password = null;
            application = null;
            NeonGlobals.bViewDesignPropertiesMode = false;    // Force this off during regression testing
            NeonGlobals.bReportDesignPropertiesMode = false;  // Force this off during regression testing
            // Test cases come from the active workbook, while the credentials file is searched
            // relative to ThisWorkbook's folder.
            testCaseWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            testCaseWorksheet = getWorksheetByName(testCaseWorkbook, TESTCASE_NAME);

            // This flag also gates credential loading. Only FALSE, as text in any letter case or
            // as a boolean, turns it off, so a blank or missing cell leaves it on.
            bool createEvaluationResultWorkbook = testCaseWorksheet != null && !"FALSE".Equals(Convert.ToString((object)testCaseWorksheet.Cells[12, 2].Value2), StringComparison.InvariantCultureIgnoreCase);

            // Cell B13 sets the comparison precision; a numeric 3 converts to "3" and parses to 3,
            // while a blank cell or 2.5 fails to parse and falls back to -1.
            if (testCaseWorksheet == null || !int.TryParse(Convert.ToString((object)testCaseWorksheet.Cells[13, 2].Value2), out compareDoublePrecision))
            {
                compareDoublePrecision = -1;// default to -1
            }

            if (createEvaluationResultWorkbook)
            {
                string workBookPath = null;
                string credentialFilePath = null;
                string credentialData = null;

                // The file is looked for first in the add-in workbook's folder, then in that
                // folder's parent; if neither has it, no credentials are loaded.
                workBookPath = Globals.ThisAddIn.Application.ThisWorkbook.Path;
                if (File.Exists(Path.Combine(workBookPath, CREDENTIALS_FILENAME)))
                {
                    credentialFilePath = Path.Combine(workBookPath, CREDENTIALS_FILENAME);
                }
                else
                {
                    workBookPath = Path.GetDirectoryName(workBookPath);
                    if (File.Exists(Path.Combine(workBookPath, CREDENTIALS_FILENAME)))
                    {
                        credentialFilePath = Path.Combine(workBookPath, CREDENTIALS_FILENAME);
                    }
                }

                if (!String.IsNullOrWhiteSpace(credentialFilePath))
                {
                    // The file is read in 1024-byte chunks, and each chunk is decoded as UTF-8 and
                    // appended.
                    using (FileStream fs = File.Open(credentialFilePath, FileMode.Open))
                    {
                        StringBuilder sb = new StringBuilder();
                        byte[] b = new byte[1024];
                        UTF8Encoding oEncoding = new UTF8Encoding(true);
                        int bytesRead;

                        while ((bytesRead = fs.Read(b, 0, b.Length)) > 0)
                        {
                            sb.Append(oEncoding.GetString(b, 0, bytesRead));
                        }

                        credentialData = sb.ToString();
                    }

                    if (!String.IsNullOrWhiteSpace(credentialData))
                    {
                        // Each property is copied only when present, so a key missing from the
                        // JSON leaves its field null.
                        dynamic oCredentials = JsonConvert.DeserializeObject(credentialData);

                        if (oCredentials.api != null)
                        {
                            api = oCredentials.api;
                        }

                        if (oCredentials.username != null)
                        {
                            username = oCredentials.username;
                        }

                        if (oCredentials.password != null)
                        {
                            password = oCredentials.password;
                        }

                        if (oCredentials.application != null)
                        {
                            application = oCredentials.application;
                        }
                    }
                }
            }

            // Screen updating is turned back on before each return shown here.
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            // Offline mode decides below whether the results are saved to disk and closed or left
            // open for the user.
            isOffline = (!String.IsNullOrWhiteSpace(successOutputPath));

            // The previous results workbook is closed with alerts off, so no save prompt appears;
            // any exception while reaching or closing it is swallowed so a stale reference does
            // not stop the run.
            if (workingWorkbook != null)
            {
                try
                {
                    if (!String.IsNullOrWhiteSpace(workingWorkbook.Name))
                    {
                        Globals.ThisAddIn.Application.DisplayAlerts = false;
                        workingWorkbook.Close();
                        Globals.ThisAddIn.Application.DisplayAlerts = true;
                    }
                }
                catch (Exception) { }
            }

            // This check comes after the old results workbook is closed, so that workbook is
            // closed even when the test sheet is missing.
            if (testCaseWorksheet == null)
            {
                UserNotification.ShowMessage("Cannot find Worksheet: Test");
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                return;

            }
            workingWorkbook = Globals.ThisAddIn.Application.Workbooks.Add();
            Excel.Worksheet worksheet = null;
            Excel.Range usedRange = null;

            connect();
            copyTestCases();
            // Reset then Start right before executeTestCases keeps connect and the sheet copy out
            // of the measured time.
            overallExecutionStopwatch.Reset();
            overallExecutionStopwatch.Start();
            bool isTestPassed = executeTestCases();
            // The results are found again by the copied sheet's name in the new workbook.
            worksheet = getWorksheetByName(workingWorkbook, TESTCASE_NAME);
            usedRange = getTrueUsedRange(worksheet);
            worksheet.Activate();
            worksheet.Columns.AutoFit();
            // Locking the used range only takes effect once Protect is called on the next line.
            worksheet.Range[usedRange.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]].Locked = true;
            worksheet.Protect();
            if (isOffline)
            {
                //Note: using old "worksheet" just for getting the cell values of Test Case Summaries.
                Globals.ThisAddIn.Application.DisplayAlerts = false;
                // The summary is read from column E, rows 6 through 13, in a fixed order, from
                // total test cases down to execution time in seconds; "{0}" turns an empty cell
                // into an empty string.
                Dictionary<string, string> eval = new Dictionary<string, string>();

                int row = 6;

                eval.Add("totalTestCases", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("passedTestCases", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("failedTestCases", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("result", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("excelVersion", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("spotlightXLVersion", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("executionTimeMS", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                row++;
                eval.Add("executionTimeSEC", String.Format("{0}", worksheet.Cells[row, 5].Value2));
                // application comes only from the credentials file, so it is null here when no
                // file was loaded.
                eval.Add("application", application);

                string json = JsonConvert.SerializeObject(eval, Newtonsoft.Json.Formatting.Indented);

                // The JSON is written beside the saved workbook with only the extension changed,
                // so results.xlsx gets results.json.
                if (isTestPassed)
                {
                    workingWorkbook.SaveAs(successOutputPath, Excel.XlFileFormat.xlOpenXMLWorkbook);

                    File.WriteAllText(Path.ChangeExtension(successOutputPath, ".json"), json);
                }
                else
                {
                    workingWorkbook.SaveAs(failureOutputPath, Excel.XlFileFormat.xlOpenXMLWorkbook);

                    File.WriteAllText(Path.ChangeExtension(failureOutputPath, ".json"), json);
                }
                // The workbook was just saved, so it is closed without saving again.
                workingWorkbook.Close(false);
                Globals.ThisAddIn.Application.DisplayAlerts = true;
            }
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }

        /// <summary>
        /// The results workbook gets its own copy of the test-case sheet, placed first because
        /// executeTestCases reads the cases from the first worksheet and the results are looked up
        /// by the copy's name; the source workbook is left unchanged.
        /// </summary>
        private void copyTestCases()
        {
            testCaseWorksheet.Copy(Before: workingWorkbook.Worksheets[1]);
        }
    }
}
