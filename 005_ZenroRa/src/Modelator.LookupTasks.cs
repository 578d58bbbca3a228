/*
 * Writes fixed lists of task and subtask labels down a worksheet column, one per row from row 2,
 * then resizes the named tables "lookup_task" (column A) and "lookup_subtask" (column C) to span
 * row 1 through the last label written. The two methods use separate columns, so their call order
 * does not matter; both expect those tables to exist on the worksheet.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        public void populateTasks(Worksheet worksheet) {
            var tasks = new List<string> {
                "Analyze",
                "Report",
                "Model",
                "Manage"
            };

            // i holds the last row written; starting at 1 leaves row 1 untouched and puts the
            // first label in row 2.
            int i = 1;

            for(int j = 1; j <= tasks.Count ; j++) {
                i++;
                worksheet.Cells[i, 1].Value2 = tasks[j-1];
            }

            // resize table if greater than 1
            if(i > 1) {
                // With four labels, i ends at 5, so the table spans A1:A5.
                worksheet.ListObjects["lookup_task"].Resize(worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[i, 1]]);
            } else {
                // Reached only if the list is empty; the table then still keeps rows 1 to 2.
                worksheet.ListObjects["lookup_task"].Resize(worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[2, 1]]);
            }
        }

        private void populateSubTasks(Worksheet worksheet) {
            var tasks = new List<string> {
                "----View----",
                "Data",
                "Design View",
                "----Report----",
                "Run",
                "Design",
                "----Model----",
                "Setup",
                "Dimension",
                "Attribute",
                "Map",
                "Scope",
                "Formula",
                "Calculation",
                "Data",
                "Export Data",
                "Source Model",
                "Source Map",
                "Source Data",
                "Validation",
                "Lookup",
                "Substitution Variables",
                "----Manage----",
                "User",
                "Group",
                "User Group",
                "Group Access",
                "Navigation Access",
                "Metadata Download",
                "Application Settings",
                "Application Statistics",
                "Audit Log",
                "Process Management",
                "Model Permissions",
                "Request Status",
                "Manage Access Token",
                "Access Token",
                "----SAManage----",
                "Applications"
            };

            int i = 1;

            // Each label, including the dashed ones, takes its own row, and the repeated "Data" is
            // written twice.
            for(int j = 1; j <= tasks.Count ; j++) {
                i++;
                worksheet.Cells[i, 3].Value2 = tasks[j-1];
            }

            // resize table if greater than 1
            if(i > 1) {
                // With 39 labels, i ends at 40, so the table spans C1:C40.
                worksheet.ListObjects["lookup_subtask"].Resize(worksheet.Range[worksheet.Cells[1, 3], worksheet.Cells[i, 3]]);
            } else {
                worksheet.ListObjects["lookup_subtask"].Resize(worksheet.Range[worksheet.Cells[1, 3], worksheet.Cells[2, 3]]);
            }
        }
    }
}
