/*
 * Records the results of a test run on a status worksheet, clears working sheets out of the
 * workbook, formats the add-in's version text and fills a Lookups sheet. updateStatusTable stops
 * the shared overallExecutionStopwatch and writes its elapsed time, so the run's duration is fixed
 * when that method is called. PopulateLookups runs its fill steps only when the active workbook
 * already has a Lookups sheet.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using RestSharp;
using NorvoNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        private void deleteWorksheet(Excel.Worksheet worksheet)
        {
            if (worksheet == null)
            {
                return;
            }

            // Alerts are turned off so Excel does not ask for confirmation when the sheet is
            // deleted, then turned back on.
            Globals.ThisAddIn.Application.DisplayAlerts = false;
            worksheet.Delete();
            Globals.ThisAddIn.Application.DisplayAlerts = true;
        }

        private void updateStatusTable(Excel.Worksheet worksheet, int totalTestCases, int passedTestCases, int failedTestCases)
        {
            overallExecutionStopwatch.Stop();
            double milliSeconds = overallExecutionStopwatch.ElapsedMilliseconds;
            // Results go down column 5 starting at row 6: total, passed and failed counts in rows
            // 6 to 8, status in row 9, Excel version in row 10, client version in row 11,
            // milliseconds in row 12 and seconds in row 13.
            int row = 6;

            worksheet.Cells[row, 5].Value2 = totalTestCases;
            row++;
            worksheet.Cells[row, 5].Value2 = passedTestCases;
            row++;
            worksheet.Cells[row, 5].Value2 = failedTestCases;
            // The run is marked FAILED if any test case failed or the server connectivity check
            // returns false, even when no test cases failed.
            if (failedTestCases > 0 || !ServerConnectivity.IsConnected(false))
            {
                row++;
                worksheet.Cells[row, 5].Value2 = "FAILED";
                worksheet.Cells[row, 5].Interior.Color = ColorTranslator.ToOle(Color.Red);
            }
            else
            {
                row++;
                worksheet.Cells[row, 5].Value2 = "SUCCESS";
                worksheet.Cells[row, 5].Interior.Color = ColorTranslator.ToOle(Color.Green);
            }
            row++;
            worksheet.Cells[row, 5].Value2 = Globals.ThisAddIn.Application.Version;
            row++;
            worksheet.Cells[row, 5].Value2 = string.Format("{0} - {1}", NorvoNor.NeonGlobals.clientVersion, getVersionWithRevison());
            row++;
            worksheet.Cells[row, 5].Value2 = string.Format("{0}", milliSeconds);
            row++;
            // Seconds to two decimals, for example 1234 ms gives "1.23".
            worksheet.Cells[row, 5].Value2 = string.Format("{0:0.00}", milliSeconds / 1000.0);
            // Connection details go in column 2, rows 6 to 9; the password cell always shows a
            // fixed mask rather than a stored value.
            worksheet.Cells[6, 2].Value2 = api;
            worksheet.Cells[7, 2].Value2 = username;
            worksheet.Cells[8, 2].Value2 = "********";
            worksheet.Cells[9, 2].Value2 = application;

            List<string> worksheetNames = new List<string>();
            worksheetNames.Add("Analyze");
            worksheetNames.Add("Manage");
            worksheetNames.Add("DrillThrough");
            worksheetNames.Add("Model");
            worksheetNames.Add("Report");
            worksheetNames.Add("ReportProperties");
            worksheetNames.Add("ViewProperties");

            foreach (string worksheetName in worksheetNames)
            {
                Excel.Worksheet currentWorksheet = getWorksheetByName(workingWorkbook, worksheetName);
                // A null lookup result is ignored by deleteWorksheet, so missing sheets are
                // skipped.
                deleteWorksheet(currentWorksheet);
            }
        }

        public string getVersionWithRevison()
        {
            // A network-deployed install shows its four-part deployment version; otherwise the
            // text comes from NeonGlobals.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                return string.Format("Version {0}", System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString(4));
            }
            else
            {
                return NeonGlobals.GetVersion4Display();
            }
        }

        //	Lookups worksheet should be pre-existing
        //	Populate it using actual lookup
        public void PopulateLookups()
        {
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Excel.Worksheet lookupsWorksheet = getWorksheetByName(workbook, "Lookups");

                // Without a Lookups sheet nothing is populated.
                if (lookupsWorksheet == null)
                {
                    return;
                }

                populateTasks(lookupsWorksheet);
                populateSubTasks(lookupsWorksheet);
                populateActions(lookupsWorksheet);
                populateWorksheets(workbook, lookupsWorksheet);
                populateAsserts(lookupsWorksheet);
                populateStatusTable();
                populateLinks();
            }
        }
    }
}
