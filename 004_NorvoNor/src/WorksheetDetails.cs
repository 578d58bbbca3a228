using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using static NorvoNor.WorksheetStatus;

namespace NorvoNor
{
	/// <summary>
	/// Each entry is expected to have a unique sheet and workbook name pair; Find returns only the
	/// first match.
	/// </summary>
	public class WorksheetDetails : List<WorksheetStatus>
	{
		// Update the status of the worksheet
		public void SetStatus(object oSheet, StatusEnum eStatus)
		{
			WorksheetStatus oWorksheetStatus = GetSheetStatus(oSheet);
			// A sheet with no entry is ignored and the progress display is not refreshed.
			if ( NeonExtensions.NotNull(oWorksheetStatus))
			{
				// Update the status
				oWorksheetStatus.Status = eStatus;

				// Update the progrss scope
				ProgressScope.UpdateDetails();
			}	
		}

		// Capture errors against the s[ecified worksheet
		public void SetErrorsStatus(object oSheet, List<string> listErrors)
		{
			WorksheetStatus oWorksheetStatus = GetSheetStatus(oSheet);
			if ( NeonExtensions.NotNull(oWorksheetStatus))
			{
				// Update the status
				oWorksheetStatus.Status = StatusEnum.Error;
				// Replaces the whole list rather than appending, so only the latest errors are
				// kept.
				oWorksheetStatus.Errors = listErrors;

				// Update the progrss scope
				ProgressScope.UpdateDetails();
			}	
		}

		/// <summary>
		/// Matches on both sheet and workbook name, so same-named sheets in different workbooks
		/// stay separate. Returns null when no entry matches; callers then do nothing.
		/// </summary>
		WorksheetStatus GetSheetStatus(dynamic oSheet)
		{
			// Get the sheet and workbook name from the sheet
			string sSheetName;
			string sWorkBookName;
			WorksheetStatus.ExtractInfo(oSheet, out sSheetName, out sWorkBookName);

			// Find the corresponding status item
			return Find((oStatus) => 
			{ 
				if (oStatus.SheetName==sSheetName && oStatus.WorkbookName==sWorkBookName)
					return true;

				return false;
			});
		}
	}
}
