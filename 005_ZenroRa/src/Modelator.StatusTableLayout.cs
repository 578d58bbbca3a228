/*
 * Writes a fixed status layout into the active worksheet: setting labels in column A and result
 * labels in column D, rows 5 to 13. It then regroups rows 6 to 21 and columns J to K, and freezes
 * the panes above row 24.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        private void populateStatusTable()
        {
            Worksheet activeSheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;


            activeSheet.Cells[5, 1].Value2 = "Connection";
            activeSheet.Cells[6, 1].Value2 = "API";
            activeSheet.Cells[7, 1].Value2 = "Username";
            activeSheet.Cells[8, 1].Value2 = "Password";
            activeSheet.Cells[9, 1].Value2 = "Application";
            activeSheet.Cells[10, 1].Value2 = "Start";
            activeSheet.Cells[11, 1].Value2 = "End";
            activeSheet.Cells[12, 1].Value2 = "Use Outside Credentials";        
            // When B12 is blank it gets the placeholder, and an existing value is kept;
            // Convert.ToString turns a null Value2 into an empty string, so an untouched cell
            // counts as blank.
            if (String.IsNullOrEmpty(Convert.ToString((object)activeSheet.Cells[12, 2].Value2)))
            {
                activeSheet.Cells[12, 2].Value2 = "True/False";
            }
            activeSheet.Cells[13, 1].Value2 = "Double Precision";
            activeSheet.Cells[5, 4].Value2 = "Status";
            activeSheet.Cells[6, 4].Value2 = "Total Test Cases";
            activeSheet.Cells[7, 4].Value2 = "Passed Test Cases";
            activeSheet.Cells[8, 4].Value2 = "Failed Test Cases";
            activeSheet.Cells[9, 4].Value2 = "Test Case Result";
            activeSheet.Cells[10, 4].Value2 = "Excel Version";
            activeSheet.Cells[11, 4].Value2 = "SpotlightXL Version";
            activeSheet.Cells[12, 4].Value2 = "Total Elapsed Time (MS)";
            activeSheet.Cells[13, 4].Value2 = "Total Elapsed Time (SEC)";
            
            // Ungrouping first, with the error ignored when nothing is grouped, keeps repeated
            // calls from stacking outline levels, and Group in finally runs either way.
            try
            {
                activeSheet.Range["A6:A21"].Rows.Ungroup();
            }
            catch (Exception e) { }
            finally
            {
                activeSheet.Range["A6:A21"].Rows.Group();
            }

            try
            {
                activeSheet.Range["J1:K1"].Columns.Ungroup();
            }
            catch (Exception e) { }
            finally
            {
               activeSheet.Range["J1:K1"].Columns.Group();
            }

            // FreezePanes splits at the selected cell, so selecting A24 freezes rows 1 to 23.
            activeSheet.Range["A24"].Select();
            Globals.ThisAddIn.Application.ActiveWindow.FreezePanes = true;
        }
    }
}
