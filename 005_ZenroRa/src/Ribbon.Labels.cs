/*
 * Turns a ribbon or context-menu control id into the caption text shown for it, inside the partial
 * Ribbon class that implements IRibbonExtensibility. Most ids map to one fixed resource string.
 * Several captions are worked out at call time from shared state in NeonGlobals (the current menu
 * and sub-menu selection, the current view and the active Excel sheet) or from mode checks such as
 * formula mode, model locking and comment settings. Some cases call GetLabelEx again with another
 * id, so one control mirrors another's caption. Every result has its ampersands doubled before it
 * is returned.
 */
namespace ZenroRa
{
	using System;
	using System.Net.Http;
	using System.Security.Cryptography;
	using Microsoft.Office.Core;
	using Microsoft.Office.Interop.Excel;
	using Microsoft.Win32;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Newtonsoft.Json.Linq;
	using RestSharp;
	using NorvoNor;
	using static NorvoNor.Helpers.Document2ContentBinding;
	using static NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent;
	using Form = System.Windows.Forms.Form;
	using MessageBox = System.Windows.Forms.MessageBox;
	using TreeView = System.Windows.Forms.TreeView;

	public partial class Ribbon : IRibbonExtensibility
	{
		/// <summary>
		/// Looks the id up in one string switch and returns the matching caption. Nothing is
		/// cached: each call rereads NeonGlobals and the mode checks. A caption that depends on the
		/// selection, the view or the sheet therefore only changes when this method is asked again.
		/// </summary>
		public string GetLabelEx(string sControlID)
		{
			// This empty start value is what comes back for the blank selection group, for an enum
			// value that none of the inner switches list, and for an unmatched id once the default
			// branch returns.
			string sResult = "";
			// C# only accepts compile-time constants as string case labels, so every RibbonId
			// value here is a constant. Giving a new id the same value as an existing one is a
			// compile error, so each id reaches exactly one case.
			switch (sControlID)
			{
				case RibbonIdTasks:
					// IsNullOrWhiteSpace treats null, empty and blank selections alike, so any of
					// them shows the select-a-task prompt instead of recursing.
					if (string.IsNullOrWhiteSpace(NeonGlobals.currentMenuSelection))
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Select_Task;
					}
					else
					{
						// Recurses with the selected task's own id so the Tasks control shows that
						// task's caption; for example, a selection equal to RibbonIdDesignModel
						// goes through that case and yields Ribbon_GetLabelEx_Model.
						sResult = GetLabelEx(NeonGlobals.currentMenuSelection);
					}

					break;

				case RibbonIdSubTasks:
					if (string.IsNullOrWhiteSpace(NeonGlobals.currentSubMenuSelection))
					{
						// Same rule for the sub-task control: with no sub-task selected, it shows
						// the select-a-subtask prompt.
						sResult = Properties.Resources.Ribbon_GetLabelEx_Select_Subtask;
					}
					else
					{
						// With a sub-task chosen, for example RibbonIdDesignModelMap, the
						// recursive call returns Ribbon_GetLabelEx_Map, so the control reads as
						// the chosen sub-task.
						sResult = GetLabelEx(NeonGlobals.currentSubMenuSelection);
					}

					break;

				case RibbonIdAdhocAnalysis:
					// From here most task and sub-task ids map directly to one resource string,
					// with no state involved.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Analyze;
					break;

				case RibbonIdFormattedReport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Report;
					break;

				case RibbonIdEBRTask:
					// The EBR task and the EBR sub-task each have their own resource text.
					sResult = Properties.Resources.Ribbon_GetLabelEx_EBR_Task;
					break;

				case RibbonIdDesignModel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Model;
					break;

				case RibbonIdAdminApplication:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Manage;
					break;

				case RibbonIdRunAdhocView:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Data;
					break;

				case RibbonIdRunAdhocDrillThrough:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Drill_Through;
					break;

				case RibbonIdDesignAdhocView:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_View;
					break;

				case RibbonIdRunAdhocModeling:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_Model;
					break;

				case RibbonIdRunAdhocFormula:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_Formula;
					break;

				case RibbonIdRunAdhocReport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_Report;
					break;

				case RibbonIdRunAdhocEBR:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_EBR;
					break;

				case RibbonIdRunAdhocPPT:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_PPT;
					break;

				case RibbonIdRunAdhocWORD:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design_WORD;
					break;
				case RibbonIdRunFormattedReport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Run;
					break;

				case RibbonIdDesignFormattedReport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Design;
					break;

				case RibbonIdEBRSubtask:
					sResult = Properties.Resources.Ribbon_GetLabelEx_EBR_Subtask;
					break;

				
				case RibbonIdDesignModelMap:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Map;
					break;

				case RibbonIdDesignModelDimension:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Dimension;
					break;

				case RibbonIdDesignModelAttribute:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Attribute;
					break;

				case RibbonIdDesignModelSetup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Setup;
					break;

				case RibbonIdDesignModelFormula:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Formula;
					break;

				case RibbonIdDesignModelScope:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Scope;
					break;

				case RibbonIdDesignModelCalculation:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Calculation;
					break;

				case RibbonIdDesignModelValidation:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Validation;
					break;

				case RibbonIdDesignModelPermission:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Permission;
					break;

				case RibbonIdDesignModelLookup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Lookup;
					break;

				case RibbonIdDesignModelVariables:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Variables;
					break;

				case RibbonIdDesignVariables:
					// RibbonIdDesignVariables has its own Variables Management text, separate from
					// the model-level Variables caption just above.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Variables_Management;
					break;

				case RibbonIdDesignModelLocking:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ModelLocking;
					break;

				case RibbonIdDesignModelData:
					// RibbonIdDesignModelData shares the Data resource with RibbonIdRunAdhocView,
					// so changing that resource text renames both controls.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Data;
					break;

				case RibbonIdModelImportExportData:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ModelExportData;
					break;

				case RibbonIdAdminModelMetadata:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Metadata;
					break;

				case RibbonIdAdminModelFormula:
					// Shares Ribbon_GetLabelEx_Formula with RibbonIdDesignModelFormula.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Formula;
					break;

				case RibbonIdAdminUser:
					sResult = Properties.Resources.Ribbon_GetLabelEx_User;
					break;

				case RibbonIdAdminTaskCancel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_TaskCancel;
					break;

				case RibbonIdAdminAccessToken:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Access_Token;
					break;

				case RibbonIdAdminAccessTokenGenerateRemove:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Generate_Remove_Access_Token;
					break;

				case RibbonIdAdminGroup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Group;
					break;

				case RibbonIdAdminGroupAccess:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupAccess;
					break;

				case RibbonIdDownloadMetadata:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Metadata_Download;
					break;


				case RibbonIdDownloadData:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Data_Download;
					break;

				case RibbonIdAdminModelData:
					// RibbonIdAdminModelData uses the Map resource, the same text as
					// RibbonIdDesignModelMap, not a Data string.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Map;
					break;

				case RibbonIdAdminUserGroup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_User_Group;
					break;

				case RibbonIdNavigationAccess:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Navigation_Access;
					break;

				case RibbonIdReportManagementGroup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Report_Management_Group;
					break;
				case RibbonIdReportManagement:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Report_Management_Setup;
					break;


				case RibbonIdRequestStatus:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Request_Status;
					break;


				case RibbonIdDBStats:
					sResult = Properties.Resources.Ribbon_GetLabelEx_DB_Stats;
					break;

				case RibbonIdAuditLog:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AuditLog;
					break;
				case RibbonIdCPMSettings:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Settings;
					break;


				case RibbonIdCPMFormula:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Member_Formulas;
					break;

				case RibbonIdTenantAdmin:
					// The tenant administration sub-task uses the Apps caption, which the refresh
					// button also shows while that sub-task is open.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Apps;
					break;

				case RibbonIdScheduleManagement:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ScheduleManagement;
					break;

				case RibbonIdSupportUser:
					sResult = Properties.Resources.Ribbon_GetLabelEx_SupportUser;
					break;


				case RibbonIdGroupSubTask:
					// The sub-task group caption follows the main menu selection, not the sub-menu
					// one. Unlike the Tasks case there is no blank check, so a null selection
					// matches no case label and takes the default branch.
					sResult = GetLabelEx(NeonGlobals.currentMenuSelection);
					break;

				case RibbonIdGroupMainTask:
					// The main task group has a fixed Tasks caption, while the sub-task group
					// follows the current selection.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Tasks;
					break;

				case RibbonIdGroupSelection:
					// This group always gets an empty caption, and the ampersand escape leaves it
					// empty.
					sResult = "";
					break;


				case RibbonIdGroupAction:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Actions;
					break;


				case RibbonIdPressUpdateVariable:
					sResult = Properties.Resources.Ribbon_GetLabelEx_UpdateVariable;
					break;


				case RibbonIdPressRefresh:
					// The branches are checked in order and the first match wins. The NotNull test
					// comes before IsEsmView so the view is only queried when one exists. An ESM
					// view open in view design gets the Reset caption.
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView) && NeonGlobals.currentView.NotNull() && NeonGlobals.currentView.IsEsmView())
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Reset;
					}
					else if ((NeonGlobals.currentMenuSelection == RibbonIdAdminApplication) && (NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin))
					{
						// In tenant administration the refresh button shows the Apps caption, the
						// same text as the RibbonIdTenantAdmin sub-task.
						sResult = Properties.Resources.Ribbon_GetLabelEx_Apps;
					}
					else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView)
					{
						// Running an ad hoc view labels refresh as Get Data; every other state
						// falls back to Refresh.
						sResult = Properties.Resources.Ribbon_GetLabelEx_GetData;
					}
					else
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Refresh;
					}

					break;
				case RibbonIdPressRefreshDropdown:
					// The refresh dropdown depends only on the sub-menu selection. Anything other
					// than running a view or a formatted report gets the refresh-formulas caption.
					switch (NeonGlobals.currentSubMenuSelection)
					{
						case RibbonIdRunAdhocView:
							sResult = Properties.Resources.Ribbon_GetLabelEx_GetData;
							break;
						case RibbonIdRunFormattedReport:
							sResult = Properties.Resources.Ribbon_GetLabelEx_Refresh;
							break;
						default:
							sResult = Properties.Resources.Ribbon_GetLabelEx_RefreshFormulas;
							break;
					}

					break;
				case RibbonIdPressRefreshAll:
					// Same three-way split as the dropdown, but with refresh-all captions. The
					// default covers getting data and refreshing all formulas with one resource
					// string.
					switch (NeonGlobals.currentSubMenuSelection)
					{
						case RibbonIdRunAdhocView:
							sResult = Properties.Resources.Ribbon_GetLabelEx_RefreshAll_Views;
							break;
						case RibbonIdRunFormattedReport:
							sResult = Properties.Resources.Ribbon_GetLabelEx_RefreshAll;
							break;
						default:
							sResult = Properties.Resources.Ribbon_GetLabelEx_GetData_RefreshAllFormulas;
							break;
					}

					break;
				case RibbonIdPressSave:
					// Task cancel and token generation use the save button for their own action,
					// so its caption names that action.
					switch (NeonGlobals.currentSubMenuSelection)
					{
						case RibbonIdAdminTaskCancel:
							sResult = Properties.Resources.Ribbon_GetLabelEx_TaskCancel_Cancel;
							break;
						case RibbonIdAdminAccessTokenGenerateRemove:
							sResult = Properties.Resources.Ribbon_GetLabelEx_Generate;
							break;
						default:
							// In every other sub-task the caption reads Save Data when IsDataSave
							// holds, or when formula mode is on and
							// IsExcelNeonFormulasPresentInSheet finds formulas on the active
							// sheet; otherwise it is plain Save.
							if (IsDataSave())
							{
								sResult = Properties.Resources.Ribbon_GetLabelEx_Save_Data;
							}
							else if
							  (IsNeonExcelFormulasMode() &&
							  RangeProcessor.RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet))
							{
								// The && short-circuits, so the active sheet is only inspected
								// while formula mode is on.
								sResult = Properties.Resources.Ribbon_GetLabelEx_Save_Data;
							}
							else
							{
								sResult = Properties.Resources.Ribbon_GetLabelEx_Save;
							}

							break;
					}

					break;

				case RibbonIdPressSaveSplitMain:
					// During source data load the main part of the split button reads Load Data
					// instead of Save.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
					{

						sResult = Properties.Resources.Ribbon_GetLabelEx_Load_Data;
					}
					else
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Save;
					}
					break;

				case RibbonIdPressSaveAs:
					// Likewise, Save As becomes Load File during source data load.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad)
					{

						sResult = Properties.Resources.Ribbon_GetLabelEx_Load_File;
					}
					else
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_SaveAs;
					}

					break;

				case RibbonIdPressDelete:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Delete;
					break;
				case RibbonIdPressDeleteSetupItem:
					// On the token generate/remove screen this button removes a token, hence
					// Remove; elsewhere it stays Delete.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdAdminAccessTokenGenerateRemove)
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Remove;
					}
					else
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Delete;
					}

					break;

				case RibbonIdPressDeleteDimensionHierarchy:
					sResult = Properties.Resources.Ribbon_GetLabelEx_DeleteDimensionHierarchy;
					break;
				case RibbonIdPressFilterOutDimension:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Filter;
					break;

				case RibbonIdSelectReport:
					// Running and designing an ad hoc view both label the picker View; every other
					// sub-task labels it Report.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView || NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_View;
					}
					else
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Report;
					}

					break;
				case RibbonIdSelectModel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Model;
					break;

				case RibbonIdTenantDropdown:
					sResult = Properties.Resources.Ribbon_GetLabelEx_App_;
					break;
				case RibbonIdCreateFormattedReport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_New_Report;
					break;

				//region Zoom
				case RibbonIdPressZoominDefaultContextMenu:
				// Stacked case labels fall through to one assignment, so each zoom ribbon button
				// and its context-menu twin always share the same caption.
				case RibbonIdPressZoominDefault:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_In_Default;
					break;
				case RibbonIdPressZoominContextMenu:
				case RibbonIdPressZoomin:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_In;
					break;
				case RibbonIdPressZoomin2LeafContextMenu:
				case RibbonIdPressZoomin2Leaf:
					sResult = Properties.Resources.Ribbon_GetLabelEx_To_Leaf;
					break;

				case RibbonIdPressZoominAllContextMenu:
				case RibbonIdPressZoominAll:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_All;
					break;

				case RibbonIdPressZoominDataLeafContextMenu:
				case RibbonIdPressZoominDataLeaf:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_DataLeaf;
					break;
				case RibbonIdPressZoominOptionsContextMenu:
				case RibbonIdPressZoominOptions:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ZoomIn_Options;
					break;

				case RibbonIdPressZoomOutDefaultContextMenu:
				case RibbonIdPressZoomOutDefault:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_Out_Default;
					break;
				case RibbonIdPressZoomoutContextMenu:
				case RibbonIdPressZoomout:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_Out;
					break;

				case RibbonIdPressZoomoutOld:
					// The old zoom-out id has its own caption and no context-menu twin.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_OutOld;
					break;

				case RibbonIdPressZoomoutRootContextMenu:
				case RibbonIdPressZoomoutRoot:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Zoom_Out_Root;
					break;
				//end region

				case RibbonIdPressPivotPage:
					sResult = Properties.Resources.Ribbon_GetLabelEx_PivotPage;
					break;

				case RibbonIdPressPivotRow:
					sResult = Properties.Resources.Ribbon_GetLabelEx_PivotRow;
					break;

				case RibbonIdPressPivotColumn:
					sResult = Properties.Resources.Ribbon_GetLabelEx_PivotColumn;
					break;
				case RibbonIdPressPivotDropdown:
				case RibbonIdPressPivotContextMenu:
				case RibbonIdPressPivot:
					// The pivot dropdown, the context-menu entry and the button all show the same
					// Pivot caption.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Pivot;
					break;
				case RibbonIdPressKeepOnlyContextMenu:
				case RibbonIdPressKeepOnly:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Keep_Only;
					break;
				case RibbonIdPressRun:
					// Run shares its resource with RibbonIdRunFormattedReport.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Run;
					break;

				case RibbonIdPressRemoveOnlyContextMenu:
				case RibbonIdPressRemoveOnly:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Remove_Only;
					break;
				case RibbonIdPressCreateModel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Generate_Model;
					break;

				case RibbonIdPressDeleteModel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Clear_Model;
					break;

				case RibbonIdPressCreateApp:
					sResult = Properties.Resources.Ribbon_GetLabelEx_New_App;
					break;

				case RibbonIdPressDeleteApp:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Delete_App;
					break;

				case RibbonIdPressSaveApp:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Save_New_App;
					break;
				case RibbonIdPressUpdateLicenses:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Update_Licenses;
					break;

				case RibbonIdPressConfirmDeleteApp:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Confirm_Delete_App;
					break;
				case RibbonIdDesignReportProperties:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Properties;
					break;
				case RibbonIdPressMoreActionsDropdown:
					sResult = Properties.Resources.Ribbon_GetLabelEx_More_Actions;
					break;

				case RibbonIdPressLabelAsComments:
					// The label-as-comments id shows the Capture Data text, the same resource used
					// later for report conversion.
					sResult = Properties.Resources.Ribbon_GetLabelEx_Capture_Data;
					break;

				case RibbonIdPressLabelAsCalculation:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Open_Calculation;
					break;

				case RibbonIdPressLabelAsFormulas:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Capture_Data_As_Excel_Formulas;
					break;

				case RibbonIdNeonTab:
				case RibbonIdNeonContext:
					// The tab and the context-menu group share one product caption.
					sResult = Properties.Resources.Ribbon_GetLabelEx_SpotlightXL;
					break;

				case RibbonIdPressMetadataManager:
				case RibbonIdPressVariables:
					// Three outcomes, tried in order. Formula mode with updates enabled and no
					// formulas yet on the active sheet gives the create-formula caption.
					// Otherwise, updates disabled gives Metadata Manager, and anything else gives
					// Design Manager. For example, formula mode on, updates enabled and formulas
					// already on the sheet fails both tests, so the caption is Design Manager.
					// Both ids share this logic.
					sResult = IsNeonExcelFormulasMode() && !NorvoNor.NeonFormulaManager.IsUpdateDisabled()
						&& !RangeProcessor.RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet)
						? Properties.Resources.Ribbon_GetLabelEx_Design_Manager_Create_Neon_Excel_Formula
						: NorvoNor.NeonFormulaManager.IsUpdateDisabled()
							? Properties.Resources.Ribbon_GetLabelEx_Metadata_Manager
							: Properties.Resources.Ribbon_GetLabelEx_Design_Manager;
					break;

				case RibbonIdPressEBRAutorefreshMenu:
					// The autorefresh menu caption names the current POV autorefresh setting,
					// which is read on each call.
					POVAutoRefresh autorefresh = GetPOVAutorefresh();

					// Only Sheet, Document and Off are handled; a value outside these three leaves
					// the caption empty.
					switch (autorefresh)
					{
						case POVAutoRefresh.Sheet:
							{
								sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshMenuSheet;
								break;
							}
						case POVAutoRefresh.Document:
							{
								sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshMenuDocument;
								break;
							}
						case POVAutoRefresh.Off:
							{
								sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshMenuOff;
								break;
							}
					}

					break;

				case RibbonIdPressEBRAutorefreshOff:
					// The individual menu items have fixed captions; only the parent menu reflects
					// the active setting.
					sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshOff;
					break;

				case RibbonIdPressEBRAutorefreshSheet:
					sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshSheet;
					break;

				case RibbonIdPressEBRAutorefreshDocument:
					sResult = Properties.Resources.Ribbon_GetLabelEx_EBRAutorefreshDocument;
					break;


				case RibbonIdPressFormulaReferences:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Formula_References;
					break;

				case RibbonIdPressParameters:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Parameters_Manager;
					break;

				case RibbonIdPressScheduler:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Scheduler_Manager;
					break;

				case RibbonIdPressAttributes:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Attributes_Manager;
					break;

				case RibbonIdPressBreakback:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Breakback_Manager;
					break;

				case RibbonIdPressDrillThrough:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Drill_Through;
					break;

				case RibbonIdPressGoBack:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Go_Back;
					break;

				case RibbonIdPressGoToSourceSignalContext:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Go_To_Source;
					break;

				case RibbonIdPressExportData:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ExportToFile;
					break;

				case RibbonIdPressImportData:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ImportFromFile;
					break;

				case RibbonIdSourceDataLoad:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Source_Data;
					break;

				case RibbonIdSourceModelMap:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Source_Map;
					break;

				case RibbonIdSourceModelSetup:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Source_Model;
					break;

				case RibbonIdModelImportExport:
					sResult = Properties.Resources.Ribbon_GetLabelEx_Model_Backup_Restore;
					break;

				case RibbonIdRepositoryCustomDropdown:
					// The repository dropdown caption is built by
					// GetCustomRepositoryDropdownLabel, called with true, so its text depends
					// entirely on that helper.
					sResult = GetCustomRepositoryDropdownLabel(true);
					break;

				case RibbonIdComprehensiveZoomInDropdown:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ComprehensiveZoomInDropdown;
					break;

				case RibbonIdComprehensiveZoomOutDropdown:
					sResult = Properties.Resources.Ribbon_GetLabelEx_ComprehensiveZoomOutDropdown;
					break;

				case RibbonIdGroupApplicationAdministration:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupApplicationAdministration;
					break;

				case RibbonIdGroupRunAdhoc:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupRunAdhoc;
					break;

				case RibbonIdGroupExternalSourceModel:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupExternalSourceModel;
					break;

				case RibbonIdGroupModelAdministration:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupModelAdministration;
					break;

				case RibbonIdGroupTokenManagement:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupTokenManagement;
					break;

				case RibbonIdGroupAdminGroupManagement:
					sResult = Properties.Resources.Ribbon_GetLabelEx_GroupAdminGroupManagement;
					break;


				case RibbonIdPressAdhocFormattingSplitMain:
					// The main part of the split button reflects the current retention mode.
					// Disabled offers Enable, while Dynamic and Static borrow the caption of the
					// matching menu item through a recursive call.
					switch (UiApi.AdhocFormatting.GetRetentionMode())
					{
						case UiApi.AdhocFormatting.RetentionModes.Disabled:
							sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingSplitMain_Enable;
							break;
						case UiApi.AdhocFormatting.RetentionModes.Dynamic:
							// Returns Ribbon_GetLabelEx_AdhocFormattingLimitedFormats through the
							// Dynamic item's case, so the main button and the item stay in step if
							// that case changes.
							sResult = GetLabelEx(RibbonIdPressAdhocFormattingDynamic);
							break;
						case UiApi.AdhocFormatting.RetentionModes.Static:
							// Static maps to the refresh-only item, giving
							// Ribbon_GetLabelEx_AdhocFormattingRefreshOnly; a mode not listed here
							// leaves the caption empty.
							sResult = GetLabelEx(RibbonIdPressAdhocFormattingStaticRefreshOnly);
							break;
					}
					break;

				case RibbonIdPressAdhocFormattingDisabled:
					// The Disabled menu item uses the same Enable text as the split button shows
					// in Disabled mode.
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingSplitMain_Enable;
					break;

				case RibbonIdPressAdhocFormattingStaticRefreshOnly:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingRefreshOnly;
					break;

				case RibbonIdPressAdhocFormattingDynamic:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingLimitedFormats;
					break;

				case RibbonIdPressAdhocFormattingOptionsMenu:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingOptions;
					break;

				case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingOptionFillOnZoomIn;
					break;

				case RibbonIdPressAdhocFormattingOptionClearHiddenFormats:
					sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocFormattingOptionClearHiddenFormats;
					break;


				case RibbonIdPressManageDimensions:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_ManageDimensions;
						break;
					}
				case RibbonIdPressPublishDimensionHierarchy:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Publish_Hierarchies;
						break;
					}

				case RibbonIdPressConvertReport2ExcelFormulas:
					{
						// Report conversion reuses the Capture Data caption of
						// RibbonIdPressLabelAsComments; the workbook version has its own text.
						sResult = Properties.Resources.Ribbon_GetLabelEx_Capture_Data;
						break;
					}

				case RibbonIdPressConvertWorkbook2ExcelFormulas:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_Capture_Data_As_Excel_Formulas_Workbook;
						break;
					}
				case RibbonIdPressDocumentUpload:
					{
						sResult = Properties.Resources.Upload_Document;
						break;
					}

				case RibbonIdPressDocumentUploadAs:
					{
						sResult = Properties.Resources.Upload_Document_As;
						break;
					}

				case RibbonIdPressModelLockUnlock:
					{
						// The caption names the action the button will take, the opposite of the
						// current state: a locked model shows Unlock and an unlocked one shows
						// Lock. IsModelLocked is evaluated on every call.
						sResult = IsModelLocked() ? Properties.Resources.Model_Unlock : Properties.Resources.Model_Lock;


						break;
					}

				case RibbonIdPressPredictSignalsMenu:
				case RibbonIdContextPressPredictSignalsMenu:
					{
						// Each signal command has a ribbon id and a context-menu id stacked on one
						// case, so both show identical text.
						sResult = Properties.Resources.PredictSignalsMenuTxt;

						break;
					}

				case RibbonIdPressSignalForAllLines:
				case RibbonIdContextPressSignalForAllLines:
					{
						sResult = Properties.Resources.SignalForAllLinesTxt;

						break;
					}

				case RibbonIdPressSignalsForSelectedLines:
				case RibbonIdContextPressSignalsForSelectedLines:
					{
						sResult = Properties.Resources.SignalsForSelectedLinesTxt;

						break;
					}
				case RibbonIdPressHideSignals:
				case RibbonIdContextPressHideSignals:
					{
						sResult = Properties.Resources.HideSignalsTxt;

						break;
					}
				case RibbonIdPressResolveSignals:
				case RibbonIdContextPressResolveSignals:
					{
						sResult = Properties.Resources.ResolveSignalsTxt;

						break;
					}
				case RibbonIdPressSignalContext:
				case RibbonIdContextPressSignalContext:
					{
						sResult = Properties.Resources.SignalContext;

						break;
					}


				case RibbonIdPressTakeSnapshotDropdown:
					{
						sResult = Properties.Resources.Snapshot_Dropdown;
						break;
					}

				case RibbonIdPressTakeSnapshotEmail:
					{
						sResult = Properties.Resources.Snapshot_Email;
						break;
					}

				case RibbonIdPressTakeSnapshotPersistent:
					{
						sResult = Properties.Resources.Snapshot_Persistent;
						break;
					}

				case RibbonIdPressTakeSnapshotFile:
					{
						sResult = Properties.Resources.Snapshot_File;
						break;
					}

				case RibbonIdPressSubVarsRun:
					{
						sResult = Properties.Resources.Substitution_Variables_Run;
						break;
					}


				// begin CTP
				case RibbonIdCTP:
					{
						// Returns the value of the RibbonIdTasks constant itself rather than a
						// resource string, so this caption is whatever text that id constant
						// holds.
						sResult = RibbonIdTasks;
						break;
					}
				// end CTP
				//begin Copy / Paste Formulas
				case RibbonIdPressCopyFormulas:
					{
						// These copy and paste captions come from the NorvoNor project's resource
						// class rather than this project's Properties.Resources.
						sResult = NorvoNor.Properties.Resources.Ribbon_GetLabelEx_CopyFormulas;
						break;
					}

				case RibbonIdPressPasteFormulas:
					{
						sResult = NorvoNor.Properties.Resources.Ribbon_GetLabelEx_PasteFormulas;
						break;
					}
				//end Copy / Paste Formulas
				case RibbonIdPressCommentSetting: //comment settings
					// Like the lock button, this shows the action. Comments enabled gives the Off
					// caption and comments disabled gives the On caption. The setting is read
					// through NorvoNorCF.Get each time.
					sResult = NorvoNor.NorvoNorCF.Get.Comments.Enabled
						? NorvoNor.Properties.Resources.Ribbon_GetLabelEx_CommentSettingOff
						: NorvoNor.Properties.Resources.Ribbon_GetLabelEx_CommentSettingOn;
					break;

				case RibbonIdPressRepairEBRFormulasDropdown:
					{
						// Repair and migration each have a dropdown plus single-sheet and
						// all-sheets items, each with its own resource text.
						sResult = Properties.Resources.Ribbon_GetLabelEx_RepairEBRFormulasDropdown;
						break;
					}

				case RibbonIdPressRepairEBRFormulas:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_RepairEBRFormulas;
						break;
					}

				case RibbonIdPressRepairEBRFormulasAllSheets:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_RepairEBRFormulasAllSheets;
						break;
					}

				case RibbonIdPressEQAMigrationDropdown:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_EQAMigrationDropdown;
						break;
					}

				case RibbonIdPressEQAMigration:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_EQAMigration;
						break;
					}

				case RibbonIdPressEQAMigrationAllSheets:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_EQAMigrationAllSheets;
						break;
					}

				case RibbonIdGroupAdhocOptions:
				case RibbonIdAdhocOptionsDropdownMenu:
					{
						// From here the ad hoc option ids come in pairs, a group or item id plus
						// its menu or toggle id, and each pair shares one caption.
						sResult = Properties.Resources.Ribbon_GetLabelEx_GroupAdhocOptions;
						break;
					}

				case RibbonIdAdhocOptionDisplay:
				case RibbonIdAdhocOptionDisplayMenu:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionDisplay;
						break;
					}


				case RibbonIdAdhocOptionDisplayCode:
				case RibbonIdAdhocOptionDisplayCodeToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionDisplayCode;
						break;
					}

				case RibbonIdAdhocOptionDisplayLabel:
				case RibbonIdAdhocOptionDisplayLabelToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionDisplayLabel;
						break;
					}



				case RibbonIdAdhocOptionSuppressRows:
				case RibbonIdAdhocOptionSuppressRowsMenu:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRows;
						break;
					}

				case RibbonIdAdhocOptionSuppressRowsBlanks:
				case RibbonIdAdhocOptionSuppressRowsBlanksToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsBlanks;
						break;
					}

				case RibbonIdAdhocOptionSuppressRowsBoth:
				case RibbonIdAdhocOptionSuppressRowsBothToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsBoth;
						break;
					}

				case RibbonIdAdhocOptionSuppressRowsNone:
				case RibbonIdAdhocOptionSuppressRowsNoneToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsNone;
						break;
					}

				case RibbonIdAdhocOptionSuppressRowsZeros:
				case RibbonIdAdhocOptionSuppressRowsZerosToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsZeros;
						break;
					}

				case RibbonIdAdhocOptionSuppressCols:
				case RibbonIdAdhocOptionSuppressColsMenu:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressCols;
						break;
					}

				case RibbonIdAdhocOptionSuppressColsBlanks:
				case RibbonIdAdhocOptionSuppressColsBlanksToggle:
					{
						// The column suppression items reuse the row suppression resource strings,
						// so rows and columns show identical option text; only the parent Suppress
						// Columns entry has its own resource.
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsBlanks;
						break;
					}

				case RibbonIdAdhocOptionSuppressColsBoth:
				case RibbonIdAdhocOptionSuppressColsBothToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsBoth;
						break;
					}

				case RibbonIdAdhocOptionSuppressColsNone:
				case RibbonIdAdhocOptionSuppressColsNoneToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsNone;
						break;
					}

				case RibbonIdAdhocOptionSuppressColsZeros:
				case RibbonIdAdhocOptionSuppressColsZerosToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionSuppressRowsZeros;
						break;
					}

				case RibbonIdAdhocOptionIndent:
				case RibbonIdAdhocOptionIndentMenu:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionIndent;
						break;
					}

				case RibbonIdAdhocOptionIndentOff:
				case RibbonIdAdhocOptionIndentOffToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionIndentOff;
						break;
					}

				case RibbonIdAdhocOptionIndentOn:
				case RibbonIdAdhocOptionIndentOnToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionIndentOn;
						break;
					}





				case RibbonIdAdhocOptionNumberFormat:
				case RibbonIdAdhocOptionNumberFormatMenu:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionNumberFormat;
						break;
					}


				case RibbonIdAdhocOptionNumberFormatCurrency:
				case RibbonIdAdhocOptionNumberFormatCurrencyToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionNumberFormatCurrency;
						break;
					}

				case RibbonIdAdhocOptionNumberFormatNumeric:
				case RibbonIdAdhocOptionNumberFormatNumericToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionNumberFormatNumeric;
						break;
					}

				case RibbonIdAdhocOptionNumberFormatPercentage:
				case RibbonIdAdhocOptionNumberFormatPercentageToggle:
					{
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionNumberFormatPercentage;
						break;
					}


				case RibbonIdAdhocOptionColumnWidth:
					{
						// Column width has a single id, with no menu or toggle twin.
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionColumnWidth;
						break;
					}


				case RibbonIdAdhocOptionShowAlwaysToggle:
					{
						// The show-always toggle likewise has one id.
						sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionShowAlways;
						break;
					}

				default:
					// Unmatched ids land here. The call's return value is discarded and sResult is
					// left unchanged, so once the call returns the caption is empty.
					NeonExtensions.IsNull(sControlID);
					break;
			}

			// Ribbon captions treat a single ampersand as an accelerator-key marker, so each one
			// is doubled to show literally. For example, a resource reading Save & Close becomes
			// Save && Close and displays as Save & Close.
			sResult = sResult.Replace("&", "&&");

			return sResult;
		}

	}

}
