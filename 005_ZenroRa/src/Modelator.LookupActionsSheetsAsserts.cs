using System;
using System.Windows.Forms;

namespace ZenroRa
{
	public partial class Modelator : IModelator
	{
		private void populateActions(Microsoft.Office.Interop.Excel.Worksheet worksheet)
		{
			//List of actions
			var actions = new System.Collections.Generic.List<String> { "----View/Report----", "Open Design", "Properties", "Save Design", "Delete Design", "Open Run", "Refresh Data", "Refresh All Data", "Drill Through", "Refresh Drill Through",
				"Breakback", "----View----", "Drag Drop", "Zoom In Next", "Zoom In Leaf", "Zoom In All", "Zoom Out", "Pivot", "Keep Only", "Remove Only", "Capture Data", "----General----", "Refresh", "Save", "Delete", 
				"----Model----", "Generate", "Clear", "Run", "Lock", "Unlock",
				"----SAManage----", "New App", "Save New App", "Copy App", "Confirm Copy App", "Delete App", "Confirm Delete App", "----Misc----", "Timer Start", "Timer Stop", "Wait", "Insert Sheet", "Copy Sheet", "Convert to EBR", "Login"
			};
			// The counter starts at the header row and is advanced before each write, so it ends
			// on the last row that was filled.
			var next_row = 1;
			for ( int i = 1; i <= actions.Count; i++ )
			{
				next_row = next_row + 1;
				worksheet.Cells[next_row, "E"].Value2 = actions[i-1];
			}

			if ( next_row > 1 )
			{
				worksheet.ListObjects["lookup_action"].Resize(worksheet.Range[worksheet.Cells[1, "E"], worksheet.Cells[next_row, "E"]]);
			}
			else 
			{
				worksheet.ListObjects["lookup_action"].Resize(worksheet.Range[worksheet.Cells[1, "E"], worksheet.Cells[2, "E"]]);
			}
		}

		private void populateWorksheets(Microsoft.Office.Interop.Excel.Workbook workbook, Microsoft.Office.Interop.Excel.Worksheet worksheet)
		{
			//List of worksheets
			var sheets = new System.Collections.Generic.List<String>();

            // Builds the list from the workbook's sheet names, leaving out the test case sheet and
            // the Lookups sheet. Both names are compared without regard to case.
            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in workbook.Worksheets)
            {
                if (!sheet.Name.Equals(TESTCASE_NAME, StringComparison.InvariantCultureIgnoreCase) && !sheet.Name.Equals("Lookups", StringComparison.InvariantCultureIgnoreCase))
                {
                    sheets.Add(sheet.Name);
                }
            }

			var next_row = 1;
			for ( int i = 1; i <= sheets.Count; i++ )
			{
				next_row = next_row + 1;
				worksheet.Cells[next_row, "G"].Value2 = sheets[i-1];
			}

			if ( next_row > 1 )
			{
				worksheet.ListObjects["lookup_sheet"].Resize(worksheet.Range[worksheet.Cells[1, "G"], worksheet.Cells[next_row, "G"]]);
			}
			else 
			{
				// When no sheets qualify, the table is kept at the header plus one data row rather
				// than shrunk to the header alone.
				worksheet.ListObjects["lookup_sheet"].Resize(worksheet.Range[worksheet.Cells[1, "G"], worksheet.Cells[2, "G"]]);
			}
		}

		private void populateAsserts(Microsoft.Office.Interop.Excel.Worksheet worksheet)
		{
			//List of asserts
			var asserts = new System.Collections.Generic.List<String> { "FAIL", "IGNORE", "SKIP"
			};

			// For example, the three asserts land in I2 to I4, the counter ends at 4, and the
			// table is resized to I1:I4.
			var next_row = 1;
			for ( int i = 1; i <= asserts.Count; i++ )
			{
				next_row = next_row + 1;
				worksheet.Cells[next_row, "I"].Value2 = asserts[i-1];
			}
			if ( next_row > 1 )
			{
				worksheet.ListObjects["lookup_assert"].Resize(worksheet.Range[worksheet.Cells[1, "I"], worksheet.Cells[next_row, "I"]]);
			}
			else 
			{
				worksheet.ListObjects["lookup_assert"].Resize(worksheet.Range[worksheet.Cells[1, "I"], worksheet.Cells[2, "I"]]);
			}
		}
	}
}
