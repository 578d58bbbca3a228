/*
 * Declares part of the Ribbon class that holds only shared type definitions: an enum of fixed
 * integer sheet-kind identifiers, an enum of design-view refresh modes, and a private delegate
 * type for visibility checks. No logic or state lives here. Other parts of the class use these
 * types.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Windows.Forms;


using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using RestSharp;
using Range = Microsoft.Office.Interop.Excel.Range;


//----------------------------------------------------------------------------------------------------------------------
namespace ZenroRa {
//----------------------------------------------------------------------------------------------------------------------


public partial class Ribbon : IRibbonExtensibility {

	/// <summary>
	/// Every member has an explicit value, contiguous from -1 to 42: -1 is the chart sheet, 0 a
	/// regular Excel sheet, and the positive values are the other sheet kinds. Casting an int
	/// outside that range gives an unnamed enum value, not an exception. A new member needs its own
	/// unused number.
	/// </summary>
	public enum NeonSheetIDs {
		SheetIdChartExcelSheet = -1,
		SheetIdRegularExcel = 0,
		SheetIdAdhoc = 1,
		SheetIdViewProperties = 2,
		SheetIdReport = 3,
		SheetIdReportProperties = 4,
		SheetIdModel = 5,
		SheetIdModelSetup = 6,
		SheetIdModelDimension = 7,
		SheetIdModelMap = 8,
		SheetIdModelScope = 9,
		SheetIdModelAttribute = 10,
		SheetIdModelFormula = 11,
		SheetIdModelCalculation = 12,
		SheetIdModelValidation = 13,
		SheetIdModelLookup = 14,
		SheetIdModelVariables = 15,
		SheetIdVariables = 16,
		SheetIdModelLocking = 17,
		SheetIdModelSourceDataLoad = 18,
		SheetIdModelSourceModelMap = 19,
		SheetIdModelSourceModelSetup = 20,
		SheetIdModelData = 21,
		SheetIdModelImportExportData = 22,
		SheetIdAdminApplication = 23,
		SheetIdDrillThrough = 24,
		SheetIdAdminUser = 25,
		SheetIdManageUserManagement = 26,
		SheetIdManageGroup = 27,
		SheetIdManageUserGroup = 28,
		SheetIdManageGroupAccess = 29,
		SheetIdManageNavigationAccess = 30,
		SheetIdManageSetup = 31,
		SheetIdManageMetaDownload = 32,
		SheetIdManageApplicationSettings = 33,
		SheetIdManageApplicationStats = 34,
		SheetIdManageAuditLog = 35,
		SheetIdManageProcess = 36,
		SheetIdManageSchedule = 37,
		SheetIdManageModelPermission = 38,
		SheetIdManageRequestStatus = 39,
		SheetIdManageAccessToken = 40,
		SheetIdManageViewAccessToken = 41,
		SheetIdPredictSignalContext = 42
	}

	/// <summary>
	/// With no explicit values, the members take 0, 1 and 2 in declaration order, so reordering
	/// them changes their integer values.
	/// </summary>
	public enum RefreshDesignViewModes {
		ReuseCurrentAdhocGrid,
		RefreshCurrentViewLayout,
		GetDefaultViewLayout
	}

	/// <summary>
	/// Signature for a check that takes a string ID and returns true or false for a group control's
	/// visibility.
	/// </summary>
	private delegate bool _IsGroupControlVisible(string sID);
}

//----------------------------------------------------------------------------------------------------------------------
} // ZenroRa
//----------------------------------------------------------------------------------------------------------------------
