/*
 * Answers the Excel ribbon's questions about which actions are disabled or visible and which
 * supertip text to show. Most queries first classify a worksheet by the content binding attached
 * to it, using the active sheet when no sheet is passed. They then combine that classification
 * with the current menu and submenu selection to pick a UI state key and ask UiState whether that
 * key is disabled. The model lock toggle reads lock flags from the shared worksheetUIObject JSON
 * state and passes the grid ranges through that object both before and after the server call. The
 * supertip and label callbacks wrap their Ex counterparts in catch-all handlers, so a failure
 * returns an empty string to Office.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ZenroRa.UiApi;
using ZenroRa.ReportDesignApi;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;

using NorvoNor;


namespace ZenroRa
{
	public partial class Ribbon : IRibbonExtensibility
	{

		// Tag:Repository

		// Tag:Ribbon1_Task3

		// Tag:DimensionEditor (MenuItem)




		public static bool IsSaveDataDisabled(Worksheet oSheet = null)
		{
			// If no case below matches, the key stays empty and is still passed to
			// UiState.IsDisabled.
			String saveStateElement = "";

			WorksheetContentTypes eType = GetNeonSheetContentType(oSheet);
			switch (eType)
			{
				case WorksheetContentTypes.Adhoc:
					// Within an adhoc sheet, an ESM view uses its own save key, but only when a
					// current view exists.
					if (NeonGlobals.currentView.NotNull() && NeonGlobals.currentView.IsEsmView())
						saveStateElement = "ui/esmView/save";
					else
						saveStateElement = "ui/adhoc/save";
					break;

				case WorksheetContentTypes.FormattedReport:
					saveStateElement = "ui/report/saveData";
					break;

				case WorksheetContentTypes.WorksheetUI:
					// For UI worksheets the sheet ID comes from the current submenu, defaulting to
					// SheetIdRegularExcel. Only the variables and admin user sheets get a key; any
					// other sheet leaves it empty.
					var p = Ribbon.GetNeonSheetIdBySubtask(NeonGlobals.currentSubMenuSelection, Ribbon.NeonSheetIDs.SheetIdRegularExcel);
					if (p == Ribbon.NeonSheetIDs.SheetIdVariables)
						saveStateElement = "api/variableSetup/ui/save";
					else if (p == Ribbon.NeonSheetIDs.SheetIdAdminUser)
						saveStateElement = "/api/ui/user/save";
					break;
			}

			return UiState.IsDisabled(saveStateElement, oSheet);
		}

		public static bool IsDrillThroughDisabled(Worksheet oSheet = null)
		{
			// Uses the same pattern as IsSaveDataDisabled, but only formatted reports and adhoc
			// sheets have a drill-through key.
			String saveStateElement = "";

			WorksheetContentTypes eType = GetNeonSheetContentType(oSheet);
			switch (eType)
			{
				case WorksheetContentTypes.FormattedReport:
					saveStateElement = "ui/report/drillThrough";
					break;

				case WorksheetContentTypes.Adhoc:
					saveStateElement = "ui/adhoc/drillThrough";
					break;
			}

			return UiState.IsDisabled(saveStateElement, oSheet);
		}

		public static bool IsOpenAttachedCalculationDisabled(Worksheet oSheet = null)
		{
			// The key is fixed, whatever content type the sheet has.
			return UiState.IsDisabled("calculation", oSheet);
		}

		private static bool IsModelLockable()
		{
			// Reads a flag through a dotted JSON path in the shared worksheetUIObject state, so
			// that object must already be set.
			return NeonGlobals.worksheetUIObject.state.GetJsonValue<bool>("source.isLockable");
		}

		private static bool IsModelLocked()
		{
			return NeonGlobals.worksheetUIObject.state.GetJsonValue<bool>("source.isLocked");
		}

		private static void ToggleModelLockUnlock()
		{
			// The current grid is read into worksheetExcelRanges and copied into the UI object
			// first, so the object sent to the server carries the sheet's present contents.
			RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges, false, false, false);
			RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);

			// The target state is the inverse of the current flag, read before the assignment. For
			// example, isLocked true sends false and so unlocks the model. The server's result
			// replaces the global UI object.
			NeonGlobals.worksheetUIObject = ModelSetupDesign.LockUnlockModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject, !IsModelLocked());

			// The ranges are rebuilt from the returned object and written back to the grid, which
			// also refreshes the worksheet binding.
			NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
			RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
		}

		public static bool IsNeonExcelFormulasMode()
		{
			// All four conditions must hold: formula-based reporting is not disabled, the active
			// sheet has no content binding, and both the menu and the submenu selections equal the
			// EBR IDs.
			return NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() != NorvoNor.NeonGlobals.EBRAccess.Disabled
				&& Ribbon.GetNeonSheetContentType() == WorksheetContentTypes.NoNeonContent
				&& NeonGlobals.currentMenuSelection == RibbonIdEBRTask
				&& NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdEBRSubtask;
		}

		private bool IsAdminAccessTokenRemoveAvailable()
		{
			// Tag:Ast
			if (NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdAdminAccessTokenGenerateRemove &&
				!NeonGlobals.adminObject.IsNull() && NeonGlobals.adminObject.state.GetJsonValue<long>("remove") == 1)
			{
				return true;
			}

			return false;
		}

		private bool IsAdminAccessTokenGenerateAvailable()
		{
			// Tag:Ast
			if (NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdAdminAccessTokenGenerateRemove &&
				!NeonGlobals.adminObject.IsNull() && NeonGlobals.adminObject.state.GetJsonValue<long>("generate") == 1)
			{
				return true;
			}

			return false;
		}

		// Tag:NeonSheet
		public static NeonSheetIDs GetNeonSheetId(Worksheet oSheet = null)
		{
			// This default is returned when no worksheet can be resolved, for example when no
			// workbook is open or the active sheet is not a Worksheet, so that the cast yields
			// null.
			Ribbon.NeonSheetIDs neonSheetID = Ribbon.NeonSheetIDs.SheetIdChartExcelSheet;
			if (oSheet.IsNull() && !IsActiveWorkbookNull())
			{
				oSheet = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet as Worksheet;
			}

			if (!oSheet.IsNull())
			{
				// A resolved worksheet that oNeonSheets does not know by name counts as a regular
				// Excel sheet.
				neonSheetID = Ribbon.NeonSheetIDs.SheetIdRegularExcel;
				Ribbon.NeonSheets.NeonSheetInfo nsInfo = oNeonSheets.ByName(oSheet.Name);
				if (!nsInfo.IsNull())
				{
					neonSheetID = nsInfo.m_eID;
				}
			}
			return neonSheetID;
		}

		public static bool IsReportDesignInProgress(string sNewReportName) // Tag_ReportDesign 
		{
			Worksheet workSheetReport = getWorkSheet(Ribbon.NeonSheetIDs.SheetIdReport, false);
			if (workSheetReport.IsNull()) return false;

			WorksheetContent oCurrentContentBinding = Worksheet2ContentBinding.GetBinding<WorksheetContent>(workSheetReport);
			// Only a report sheet whose current binding is FormattedReportDesign can count as a
			// design in progress.
			if (!oCurrentContentBinding.IsNull() && oCurrentContentBinding.m_eType == WorksheetContentTypes.FormattedReportDesign)
			{
				ReportingContent rc = oCurrentContentBinding.GetReportingContent();
				// A new report that is still empty is not considered in progress
				if (!rc.IsNull() && rc.m_sReportName == ReportDesignMethodApi.GetDesignNewReportName()
					&& NeonGlobals.excelApplication.WorksheetFunction.CountA(workSheetReport.Cells) == 0 && workSheetReport.Comments.Count == 0)
					return false;
				// Asking for the same report ID that is already being designed is not treated as a
				// conflict. If there is no reporting content, the method falls through to true.
				if (rc.NotNull() && sNewReportName == rc.m_sReportId)
					return false;
				return true;
			}
			return false;
		}

		// Tag:NeonSheet
		public static WorksheetContent GetNeonSheetContent(Worksheet oSheet = null)
		{
			if (oSheet.IsNull() && !IsActiveWorkbookNull())
			{
				// Resolves the active sheet through the application rather than through
				// ActiveWorkbook, unlike GetNeonSheetId.
				oSheet = NeonGlobals.excelApplication.ActiveSheet as Worksheet;
			}
			if (!oSheet.IsNull())
			{
				return Worksheet2ContentBinding.GetBinding<WorksheetContent>(oSheet);
			}
			return null;
		}

		// Tag:NeonSheet
		public static WorksheetContentTypes GetNeonSheetContentType(Worksheet oSheet = null)
		{
			WorksheetContentTypes neonWorksheetContentID = WorksheetContentTypes.NoNeonContent;
			// Proceeds if a sheet was passed or a workbook is active. Otherwise, or when the sheet
			// has no WorksheetContentType binding, the result is NoNeonContent.
			if (!oSheet.IsNull() || !IsActiveWorkbookNull())
			{
				if (oSheet.IsNull())
				{
					oSheet = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet as Worksheet;
				}
				WorksheetContentType oCtype = Worksheet2ContentBinding.GetBinding<WorksheetContentType>(oSheet);
				if (!oCtype.IsNull())
				{
					neonWorksheetContentID = oCtype.m_eType;
				}
			}
			return neonWorksheetContentID;
		}

		// Tag:Ribbon
		public bool GetInfoVisible(IRibbonControl control)
		{
			return GetInfoVisibleEx(control.Id);
		}
		public bool GetInfoVisibleEx(string controlId)
		{
			// The info messages, the info separator and the selected tenant are shown only while
			// connected. The warning group follows the .NET Framework warning check, the tenant
			// dropdown is always hidden, and every other ID is visible.
			switch (controlId)
			{
				case RibbonIdInfoMsg1:
				case RibbonIdInfoMsg2:
				case RibbonIdInfoMsg3:
					return NorvoNor.ServerConnectivity.IsConnected(false);

				case RibbonIdBoxInfoWarning:
				case RibbonIdInfoWarningSeparator:
				case RibbonIdInfoWarning:
				case RibbonIdPressInfoWarningMore:
					return NorvoNor.DotNETVersion.IsShowNetFrameworkWarning();

				case RibbonIdSelectedTenant:
					return NorvoNor.ServerConnectivity.IsConnected(false);
				case RibbonIdTenantDropdown:
					return false;
				case RibbonIdInfoSeparator1:
					return NorvoNor.ServerConnectivity.IsConnected(false);
			}
			return true;
		}

		public string GetSupertip(IRibbonControl control)
		{
			try
			{
				// Any exception is swallowed and the tooltip falls back to an empty string instead
				// of surfacing inside Office.
				return GetSupertipEx(control.Id);
			}
			catch (Exception)
			{
				// catch all exception fail safe
			}

			return "";
		}

		public string GetSupertipEx(String sControlID)
		{
			String label = "";
			switch (sControlID)
			{
				case RibbonIdPressSaveSplitMain:
					// The save buttons have supertips only on the source data load submenu;
					// elsewhere they return an empty label.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
					{
						label = ZenroRa.Properties.Resources.Ribbon_GetSupertipEx_Paste_data_from_external_data_source__Select_Load_Data_to_save_the_data_to_the_Source_Model_;
					}
					break;

				case RibbonIdPressSaveAs:
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
					{
						label = ZenroRa.Properties.Resources.Ribbon_GetSupertipEx_Upload_the_data_file_to_the_Source_Model_;
					}
					break;

				// Tag:Repository
				case RibbonIdRepositoryCustomDropdown:
					label = GetCustomRepositoryDropdownLabel(false);
					break;

				// Tag:Advanced
				case RibbonIdPressAdhocFormattingSplitMain:
					var iFormattingRetentionMode = AdhocFormatting.GetRetentionMode();
					// The split button shows the tip of the option matching the active retention
					// mode. The dynamic and static modes reuse the option IDs' own cases, which
					// return directly, so the recursion is one level deep.
					switch (iFormattingRetentionMode)
					{
						case AdhocFormatting.RetentionModes.Disabled:
							label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingSplitMain_Enable;
							break;
						case AdhocFormatting.RetentionModes.Dynamic:
							label = GetSupertipEx(RibbonIdPressAdhocFormattingDynamic);
							break;
						case AdhocFormatting.RetentionModes.Static:
							label = GetSupertipEx(RibbonIdPressAdhocFormattingStaticRefreshOnly);
							break;
					}
					break;

				case RibbonIdPressAdhocFormattingDisabled:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingSplitMain_Enable;
					break;

				case RibbonIdPressAdhocFormattingStaticRefreshOnly:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingRefreshOnly;
					break;

				case RibbonIdPressAdhocFormattingDynamic:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingLimitedFormats;
					break;

				case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingOptionFillOnZoomIn;
					break;

				case RibbonIdPressAdhocFormattingOptionClearHiddenFormats:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_AdhocFormattingOptionClearHiddenFormats;
					break;

				// Tag:Ribbon1_Task3
				case RibbonIdComprehensiveZoomInDropdown:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_ComprehensiveZoomInDropdown;
					break;

				// Tag:Ribbon1_Task3
				case RibbonIdComprehensiveZoomOutDropdown:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_ComprehensiveZoomOutDropdown;
					break;

				// Tag:DimensionEditor (MenuItem)
				case RibbonIdPressDeleteDimensionHierarchy:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_DeleteDimensionHierarchy;
					break;

				case RibbonIdPressPublishDimensionHierarchy:
					label = ZenroRa.Properties.Resources.Ribbon_GetToolTipEx_PublishDimensionHierarchy;
					break;
			}

			return label;
		}

		public string GetLabel(IRibbonControl control)
		{
			try
			{
				// Exceptions from GetLabelEx are swallowed, and the control then gets an empty
				// label.
				return GetLabelEx(control.Id);
			}
			catch
			{
				// catch all exception fail safe
			}

			return "";
		}
	}
}
