namespace NorvoNor.Properties
{
	using System.Drawing;

	/// <summary>
	/// Strongly-typed access to the strings of Resources.resx. The images are blank placeholders
	/// of the size their names say, made by Blank() rather than stored.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new global::System.Resources.ResourceManager("NorvoNor.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		private static string Get(string sName)
		{
			return ResourceManager.GetString(sName, resourceCulture);
		}

		private static Bitmap Blank(int iWidth, int iHeight)
		{
			return new Bitmap(iWidth, iHeight);
		}

		public static string ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state => Get("ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state");
		public static string Cascade_Intersection__Error_Message => Get("Cascade_Intersection__Error_Message");
		public static string Cascade_Range_Selector_Caption => Get("Cascade_Range_Selector_Caption");
		public static string Comment_Summary => Get("Comment_Summary");
		public static string Debug_Info => Get("Debug_Info");
		public static string Document_Download_File_Save => Get("Document_Download_File_Save");
		public static string Document_Upload_Success => Get("Document_Upload_Success");
		public static string DocumentUpload_Confirm => Get("DocumentUpload_Confirm");
		public static string EBR_Dropdown_Open_Report => Get("EBR_Dropdown_Open_Report");
		public static string Enable_API_Logging => Get("Enable_API_Logging");
		public static string Enable_Debug_Logging => Get("Enable_Debug_Logging");
		public static string EnterName_AddFolder_Caption => Get("EnterName_AddFolder_Caption");
		public static string EnterName_AddFolder_Title => Get("EnterName_AddFolder_Title");
		public static string EnterName_AddFolder_Value => Get("EnterName_AddFolder_Value");
		public static string EnterName_RenameCalculation_Title => Get("EnterName_RenameCalculation_Title");
		public static string EnterName_RenameFolder_Title => Get("EnterName_RenameFolder_Title");
		public static string EnterName_RenameReport_Title => Get("EnterName_RenameReport_Title");
		public static string EnterName_RenameView_Title => Get("EnterName_RenameView_Title");
		public static string Error_Message_When_IE_Control_Is_Enabled => Get("Error_Message_When_IE_Control_Is_Enabled");
		public static string ExcelCellReference_Invalid => Get("ExcelCellReference_Invalid");
		public static string Export_Model_Not_Generated => Get("Export_Model_Not_Generated");
		public static string FindSpotlightObject_AddinNotAvailable => Get("FindSpotlightObject_AddinNotAvailable");
		public static string Formula_Manager_Delete_Member => Get("Formula_Manager_Delete_Member");
		public static string Formula_Manager_POV => Get("Formula_Manager_POV");
		public static string Formula_Reference_Skip_Dimension_Caption => Get("Formula_Reference_Skip_Dimension_Caption");
		public static string FormulaManager_UnsavedChanges => Get("FormulaManager_UnsavedChanges");
		public static string GetVersion4Display_Connected => Get("GetVersion4Display_Connected");
		public static string GetVersion4Display_Disconnected => Get("GetVersion4Display_Disconnected");
		public static string Logoff_Confirm => Get("Logoff_Confirm");
		public static string Member_Name_Range_Selector_Caption_Absolute => Get("Member_Name_Range_Selector_Caption_Absolute");
		public static string Member_Name_Range_Selector_Caption_Relative => Get("Member_Name_Range_Selector_Caption_Relative");
		public static string Member_Name_Range_Selector_Caption_ViewRange => Get("Member_Name_Range_Selector_Caption_ViewRange");
		public static string Member_Name_Range_Selector_Invalid_Selection_Warning => Get("Member_Name_Range_Selector_Invalid_Selection_Warning");
		public static string MemberSelectorDlg_m_sSearchCueBanner_Search => Get("MemberSelectorDlg_m_sSearchCueBanner_Search");
		public static string MemberSelectorTreeDlg_ConfigureSearchBox_Clear_Search => Get("MemberSelectorTreeDlg_ConfigureSearchBox_Clear_Search");
		public static string MemberSelectorTreeDlg_ConfigureSearchBox_Next_result__DOWN_button_ => Get("MemberSelectorTreeDlg_ConfigureSearchBox_Next_result__DOWN_button_");
		public static string MemberSelectorTreeDlg_ConfigureSearchBox_Previous_result__UP_button_ => Get("MemberSelectorTreeDlg_ConfigureSearchBox_Previous_result__UP_button_");
		public static string MemberSelectorTreeDlg_m_sSearchCueBanner_Search => Get("MemberSelectorTreeDlg_m_sSearchCueBanner_Search");
		public static string MemberSelectorTreeDlg_PopulateSubstitutionVariables_Substitution_Variables => Get("MemberSelectorTreeDlg_PopulateSubstitutionVariables_Substitution_Variables");
		public static string MemberSelectorTreeDlg_PopulateTree_Loading___ => Get("MemberSelectorTreeDlg_PopulateTree_Loading___");
		public static string MemberSelectorTreeDlg_ResetData_Search__0__dimension => Get("MemberSelectorTreeDlg_ResetData_Search__0__dimension");
		public static string MemberSelectorTreeDlg_UpdateSearchStats_not_found => Get("MemberSelectorTreeDlg_UpdateSearchStats_not_found");
		public static string MemberSelectorTreeDlg_UpdateSearchStats_searching___ => Get("MemberSelectorTreeDlg_UpdateSearchStats_searching___");
		public static string MetadataManager_ShowAttributesCheckbox_Tooltip => Get("MetadataManager_ShowAttributesCheckbox_Tooltip");
		public static string MetadataManager_ShowPOVOverridesCheckbox_Tooltip => Get("MetadataManager_ShowPOVOverridesCheckbox_Tooltip");
		public static string NEON_Formula_Value_NotInCache => Get("NEON_Formula_Value_NotInCache");
		public static string NeonFormulaManager_Attribute_Dimension_Cannot_Skip => Get("NeonFormulaManager_Attribute_Dimension_Cannot_Skip");
		public static string NeonFormulaManager_Attribute_Dimension_Limit => Get("NeonFormulaManager_Attribute_Dimension_Limit");
		public static string NeonFormulaManager_Base_Dimension_Cannot_Skip => Get("NeonFormulaManager_Base_Dimension_Cannot_Skip");
		public static string NeonFormulaManager_Cascaded_Dimension_Cell_Label => Get("NeonFormulaManager_Cascaded_Dimension_Cell_Label");
		public static string NeonFormulaManager_CascadeDimension_CheckBox_Cascade => Get("NeonFormulaManager_CascadeDimension_CheckBox_Cascade");
		public static string NeonFormulaManager_CascadeDimension_CheckBox_Cascaded => Get("NeonFormulaManager_CascadeDimension_CheckBox_Cascaded");
		public static string NeonFormulaManager_CascadeDimension_Column_Caption => Get("NeonFormulaManager_CascadeDimension_Column_Caption");
		public static string NeonFormulaManager_Close_Button => Get("NeonFormulaManager_Close_Button");
		public static string NeonFormulaManager_Dimension_NotFound => Get("NeonFormulaManager_Dimension_NotFound");
		public static string NeonFormulaManager_m_sModelsCueBanner_Select_a_Model => Get("NeonFormulaManager_m_sModelsCueBanner_Select_a_Model");
		public static string NeonFormulaManager_MemberFilter_CHILDREN_Format => Get("NeonFormulaManager_MemberFilter_CHILDREN_Format");
		public static string NeonFormulaManager_MemberFilter_DESCENDENTS_Format => Get("NeonFormulaManager_MemberFilter_DESCENDENTS_Format");
		public static string NeonFormulaManager_MemberFilter_ICHILDREN_Format => Get("NeonFormulaManager_MemberFilter_ICHILDREN_Format");
		public static string NeonFormulaManager_MemberFilter_IDESCENDENTS_Format => Get("NeonFormulaManager_MemberFilter_IDESCENDENTS_Format");
		public static string NeonFormulaManager_MemberFilter_ILEAFS_Format => Get("NeonFormulaManager_MemberFilter_ILEAFS_Format");
		public static string NeonFormulaManager_MemberFilter_LEAFS_Format => Get("NeonFormulaManager_MemberFilter_LEAFS_Format");
		public static string NeonFormulaManager_NeonFormulaManager_0____1__cell => Get("NeonFormulaManager_NeonFormulaManager_0____1__cell");
		public static string NeonFormulaManager_NeonFormulaManager_0____1__cells => Get("NeonFormulaManager_NeonFormulaManager_0____1__cells");
		public static string NeonFormulaManager_NeonFormulaManager_Load_CascadedDimension => Get("NeonFormulaManager_NeonFormulaManager_Load_CascadedDimension");
		public static string NeonFormulaManager_NeonFormulaManager_Load_Data => Get("NeonFormulaManager_NeonFormulaManager_Load_Data");
		public static string NeonFormulaManager_NeonFormulaManager_Load_Member => Get("NeonFormulaManager_NeonFormulaManager_Load_Member");
		public static string NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cell => Get("NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cell");
		public static string NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cells => Get("NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cells");
		public static string NeonFormulaManager_NeonFormulaManager_Load_POV => Get("NeonFormulaManager_NeonFormulaManager_Load_POV");
		public static string NeonFormulaManager_NeonFormulaManager_Model_Caption => Get("NeonFormulaManager_NeonFormulaManager_Model_Caption");
		public static string NeonFormulaManager_NeonFormulaManager_Title_Formula_Reference => Get("NeonFormulaManager_NeonFormulaManager_Title_Formula_Reference");
		public static string NeonFormulaManager_Outer_Dimension_Warning => Get("NeonFormulaManager_Outer_Dimension_Warning");
		public static string NeonFormulaManager_ProcessExcelCell_All_selected_Spotlight_formula_cells_must_share_the_same_model => Get("NeonFormulaManager_ProcessExcelCell_All_selected_Spotlight_formula_cells_must_share_the_same_model");
		public static string NeonFormulaManager_ProgressUpdate_DetectingBackgroundPOV => Get("NeonFormulaManager_ProgressUpdate_DetectingBackgroundPOV");
		public static string NeonFormulaManager_Reference_Manager_Single_Cell_Selection => Get("NeonFormulaManager_Reference_Manager_Single_Cell_Selection");
		public static string NeonFormulaManager_SaveData_Cuebanner => Get("NeonFormulaManager_SaveData_Cuebanner");
		public static string NeonFormulaManager_SaveDataInfo => Get("NeonFormulaManager_SaveDataInfo");
		public static string NeonFormulaManager_SetupTable_Default_Selection => Get("NeonFormulaManager_SetupTable_Default_Selection");
		public static string NeonFormulaManager_SetupTable_Dimension => Get("NeonFormulaManager_SetupTable_Dimension");
		public static string NeonFormulaManager_SetupTable_ExcludeFromPOVColumn => Get("NeonFormulaManager_SetupTable_ExcludeFromPOVColumn");
		public static string NeonFormulaManager_SetupTable_ExcludeFromPOVColumn_Tooltip => Get("NeonFormulaManager_SetupTable_ExcludeFromPOVColumn_Tooltip");
		public static string NeonFormulaManager_SetupTable_Member => Get("NeonFormulaManager_SetupTable_Member");
		public static string NeonFormulaManager_SetupTable_New_Value => Get("NeonFormulaManager_SetupTable_New_Value");
		public static string NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid => Get("NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid");
		public static string NeonFormulaManager_ShowFormulaManager_New_Spotlight_Cell_can_only_be_created_for_a_single_Excel_selection => Get("NeonFormulaManager_ShowFormulaManager_New_Spotlight_Cell_can_only_be_created_for_a_single_Excel_selection");
		public static string NeonFormulaManager_Subtotal_Caption_Cell_Label => Get("NeonFormulaManager_Subtotal_Caption_Cell_Label");
		public static string NeonGlobals_GetVersion4Display => Get("NeonGlobals_GetVersion4Display");
		public static string NetFrameworkWarningPressMore => Get("NetFrameworkWarningPressMore");
		public static string NetFrameworkWarningShort => Get("NetFrameworkWarningShort");
		public static string OpenInExcel_SelectFormulaCell => Get("OpenInExcel_SelectFormulaCell");
		public static string Product_Name => Get("Product_Name");
		public static string Progress_Button_Cancel => Get("Progress_Button_Cancel");
		public static string Progress_Button_Cancelling => Get("Progress_Button_Cancelling");
		public static string Progress_Cancel_Operation_Confirmation => Get("Progress_Cancel_Operation_Confirmation");
		public static string Progress_Label_Details => Get("Progress_Label_Details");
		public static string Progress_Summary_Default => Get("Progress_Summary_Default");
		public static string Progress_Summary_FormulaManager_ProcessFormula => Get("Progress_Summary_FormulaManager_ProcessFormula");
		public static string Progress_Summary_NormalizeMemberNames_Total => Get("Progress_Summary_NormalizeMemberNames_Total");
		public static string Progress_Summary_Report_Upload_Copying => Get("Progress_Summary_Report_Upload_Copying");
		public static string Progress_Summary_Report_Upload_Opening_Temp => Get("Progress_Summary_Report_Upload_Opening_Temp");
		public static string Progress_Summary_Report_Upload_Uploading => Get("Progress_Summary_Report_Upload_Uploading");
		public static string Progress_Title_CopyFormulas => Get("Progress_Title_CopyFormulas");
		public static string Progress_Title_FormulaManager_CollectingFormulas => Get("Progress_Title_FormulaManager_CollectingFormulas");
		public static string Progress_Title_Opening_Repository_Item => Get("Progress_Title_Opening_Repository_Item");
		public static string Progress_Title_Report_Upload => Get("Progress_Title_Report_Upload");
		public static string ProgressBar_FormulaManager_UpdatingCellsCaption => Get("ProgressBar_FormulaManager_UpdatingCellsCaption");
		public static string ProgressBar_FormulaManager_UpdatingCellsProgress => Get("ProgressBar_FormulaManager_UpdatingCellsProgress");
		public static string ProgressDetails_Button_LessDetails => Get("ProgressDetails_Button_LessDetails");
		public static string ProgressDetails_Button_MoreDetails => Get("ProgressDetails_Button_MoreDetails");
		public static string ProgressDetails_TableCaption_Status => Get("ProgressDetails_TableCaption_Status");
		public static string ProgressDetails_TableCaption_Workbook => Get("ProgressDetails_TableCaption_Workbook");
		public static string ProgressDetails_TableCaption_Worksheet => Get("ProgressDetails_TableCaption_Worksheet");
		public static string Repository_Confirm_Delete_Item => Get("Repository_Confirm_Delete_Item");
		public static string RepositoryBrowser_ChooseFolder => Get("RepositoryBrowser_ChooseFolder");
		public static string RepositoryBrowser_Download_Button => Get("RepositoryBrowser_Download_Button");
		public static string RepositoryBrowser_HideFolders => Get("RepositoryBrowser_HideFolders");
		public static string RepositoryBrowser_Save_Button => Get("RepositoryBrowser_Save_Button");
		public static string RepositoryBrowser_ShowFolders => Get("RepositoryBrowser_ShowFolders");
		public static string RepositoryBrowser_Title_SaveReport => Get("RepositoryBrowser_Title_SaveReport");
		public static string RepositoryBrowser_Title_SaveView => Get("RepositoryBrowser_Title_SaveView");
		public static string RepositoryBrowser_Title_UploadReport => Get("RepositoryBrowser_Title_UploadReport");
		public static string RepositoryBrowser_Upload_Button => Get("RepositoryBrowser_Upload_Button");
		public static string RepositoryDlg_Model_Tooltip => Get("RepositoryDlg_Model_Tooltip");
		public static string Ribbon_GetLabelEx_Account => Get("Ribbon_GetLabelEx_Account");
		public static string Ribbon_GetLabelEx_AddComment => Get("Ribbon_GetLabelEx_AddComment");
		public static string Ribbon_GetLabelEx_CommentExtraction => Get("Ribbon_GetLabelEx_CommentExtraction");
		public static string Ribbon_GetLabelEx_CommentSettingOff => Get("Ribbon_GetLabelEx_CommentSettingOff");
		public static string Ribbon_GetLabelEx_CommentSettingOn => Get("Ribbon_GetLabelEx_CommentSettingOn");
		public static string Ribbon_GetLabelEx_Community => Get("Ribbon_GetLabelEx_Community");
		public static string Ribbon_GetLabelEx_CopyFormulas => Get("Ribbon_GetLabelEx_CopyFormulas");
		public static string Ribbon_GetLabelEx_DataHistory => Get("Ribbon_GetLabelEx_DataHistory");
		public static string Ribbon_GetLabelEx_DeleteComment => Get("Ribbon_GetLabelEx_DeleteComment");
		public static string Ribbon_GetLabelEx_EnableIEControl => Get("Ribbon_GetLabelEx_EnableIEControl");
		public static string Ribbon_GetLabelEx_GroupComments => Get("Ribbon_GetLabelEx_GroupComments");
		public static string Ribbon_GetLabelEx_Help => Get("Ribbon_GetLabelEx_Help");
		public static string Ribbon_GetLabelEx_Info => Get("Ribbon_GetLabelEx_Info");
		public static string Ribbon_GetLabelEx_Login => Get("Ribbon_GetLabelEx_Login");
		public static string Ribbon_GetLabelEx_Logoff => Get("Ribbon_GetLabelEx_Logoff");
		public static string Ribbon_GetLabelEx_Metadata_Manager => Get("Ribbon_GetLabelEx_Metadata_Manager");
		public static string Ribbon_GetLabelEx_PasteFormulas => Get("Ribbon_GetLabelEx_PasteFormulas");
		public static string Ribbon_GetLabelEx_ShowMembers => Get("Ribbon_GetLabelEx_ShowMembers");
		public static string Ribbon_GetLabelEx_Solutions => Get("Ribbon_GetLabelEx_Solutions");
		public static string Ribbon_GetLabelEx_Support => Get("Ribbon_GetLabelEx_Support");
		public static string Ribbon_GetLabelEx_ToggleComments => Get("Ribbon_GetLabelEx_ToggleComments");
		public static string Ribbon_GetSupertipEx_Try_this_in_case_of_an_issue_while_logging_in_via_Login_button => Get("Ribbon_GetSupertipEx_Try_this_in_case_of_an_issue_while_logging_in_via_Login_button");
		public static string Ribbon_GetText_App___0_ => Get("Ribbon_GetText_App___0_");
		public static string Ribbon_GetText_Group___0 => Get("Ribbon_GetText_Group___0");
		public static string Ribbon_GetText_Role___0 => Get("Ribbon_GetText_Role___0");
		public static string Ribbon_GetText_Role___0___Group___1_ => Get("Ribbon_GetText_Role___0___Group___1_");
		public static string Ribbon_GetText_User___0_ => Get("Ribbon_GetText_User___0_");
		public static string Ribbon_GetText_Version__ => Get("Ribbon_GetText_Version__");
		public static string Ribbon_GetText_Version___0 => Get("Ribbon_GetText_Version___0");
		public static string ServerConnectivity_HandleWebException4Execute_Please_contact_administrator___0_ => Get("ServerConnectivity_HandleWebException4Execute_Please_contact_administrator___0_");
		public static string ServerConnectivity_HandleWebException4Execute_Session_expired__Login_is_required_ => Get("ServerConnectivity_HandleWebException4Execute_Session_expired__Login_is_required_");
		public static string SubVarExpession_Invalid => Get("SubVarExpession_Invalid");
		public static string SubVarRun_SetupTable_Dimension => Get("SubVarRun_SetupTable_Dimension");
		public static string SubVarRun_SetupTable_Model => Get("SubVarRun_SetupTable_Model");
		public static string SubVarRun_SetupTable_Value => Get("SubVarRun_SetupTable_Value");
		public static string SubVarRun_SetupTable_Variable => Get("SubVarRun_SetupTable_Variable");
		public static string SubVarsRun_NoSubVars => Get("SubVarsRun_NoSubVars");
		public static string Upload_Document => Get("Upload_Document");
		public static string Upload_Document_As => Get("Upload_Document_As");
		public static string Webview2InstalledWarning => Get("Webview2InstalledWarning");
		public static string Webview2NotInstalledWarning => Get("Webview2NotInstalledWarning");
		public static string Webview2WarningPressMore => Get("Webview2WarningPressMore");
		public static string WorksheetRefreshStatus_Cancelled => Get("WorksheetRefreshStatus_Cancelled");
		public static string WorksheetRefreshStatus_Refreshed => Get("WorksheetRefreshStatus_Refreshed");
		public static string WorksheetRefreshStatus_Refreshing => Get("WorksheetRefreshStatus_Refreshing");
		public static string WorksheetRefreshStatus_Skipped => Get("WorksheetRefreshStatus_Skipped");

		public static Bitmap ClearSearchButton => Blank(16, 16);
		public static Bitmap commentExtraction_32 => Blank(32, 32);
		public static Bitmap cpmFormulaIcon16 => Blank(16, 16);
		public static Bitmap DataHistory => Blank(16, 16);
		public static Bitmap deleteComment_32 => Blank(32, 32);
		public static Bitmap DropDown_32 => Blank(32, 32);
		public static Bitmap esmModel16 => Blank(16, 16);
		public static Bitmap Formula_Icon_16 => Blank(16, 16);
		public static Bitmap getSatisfaction => Blank(16, 16);
		public static Bitmap Help_Icon_16 => Blank(16, 16);
		public static Bitmap helpIcon16 => Blank(16, 16);
		public static Bitmap icn_SolutionHub => Blank(16, 16);
		public static Bitmap Info_Icon_16 => Blank(16, 16);
		public static Bitmap Login_Icon_32 => Blank(32, 32);
		public static Bitmap Logout_Icon_32 => Blank(32, 32);
		public static Bitmap mapIcon16 => Blank(16, 16);
		public static Bitmap Nav_error1 => Blank(16, 16);
		public static Bitmap naviconBlack => Blank(16, 16);
		public static Bitmap naviconGray => Blank(16, 16);
		public static Bitmap newComment_32 => Blank(32, 32);
		public static Bitmap NextSearchButton => Blank(16, 16);
		public static Bitmap Open_Folder_Icon_32 => Blank(32, 32);
		public static Bitmap PrevSearchButton => Blank(16, 16);
		public static Bitmap progressDetailsOff => Blank(16, 16);
		public static Bitmap progressDetailsOffHover => Blank(16, 16);
		public static Bitmap progressDetailsOn => Blank(16, 16);
		public static Bitmap progressDetailsOnHover => Blank(16, 16);
		public static Bitmap publishAsIcon => Blank(16, 16);
		public static Bitmap publishIcon => Blank(16, 16);
		public static Bitmap Range_Selector_16 => Blank(16, 16);
		public static Bitmap RepositoryItemFavorits => Blank(16, 16);
		public static Bitmap RepositoryItemFolder => Blank(16, 16);
		public static Bitmap RepositoryItemLoading => Blank(16, 16);
		public static Bitmap RepositoryItemModel => Blank(16, 16);
		public static Bitmap repositoryItemNoImage => Blank(16, 16);
		public static Bitmap RepositoryItemRecent => Blank(16, 16);
		public static Bitmap RepositoryItemReport => Blank(16, 16);
		public static Bitmap RepositoryItemReportFavorite => Blank(16, 16);
		public static Bitmap RepositoryItemSnapshot => Blank(16, 16);
		public static Bitmap RepositoryItemView => Blank(16, 16);
		public static Bitmap RepositoryItemViewFavorite => Blank(16, 16);
		public static Bitmap showComments_32 => Blank(32, 32);
		public static Bitmap spinner => Blank(16, 16);
		public static Bitmap zendeskIcon => Blank(16, 16);
		public static Bitmap Analyze_Data_Icon_32 => Blank(32, 32);
		public static Bitmap Analyze_Design_Icon_32 => Blank(32, 32);
		public static Bitmap Analyze_Icon_32 => Blank(32, 32);
		public static Bitmap BreakBack_Icon_16 => Blank(16, 16);
		public static Bitmap calculationScriptIcon16 => Blank(16, 16);
		public static Bitmap Capture_Data_Icon_16 => Blank(16, 16);
		public static Bitmap Capture_Data_XL_16 => Blank(16, 16);
		public static Bitmap copyFormulas => Blank(16, 16);
		public static Bitmap Delete_Icon_16 => Blank(16, 16);
		public static Bitmap deleteIcon => Blank(16, 16);
		public static Bitmap Drill_Through_Icon_32 => Blank(32, 32);
		public static Bitmap Email_Icon_16 => Blank(16, 16);
		public static Bitmap Excel_Icon_16 => Blank(16, 16);
		public static Bitmap Excel_Report_Icon_32 => Blank(32, 32);
		public static Bitmap Get_Data_Icon_32 => Blank(32, 32);
		public static Bitmap Home_Icon_32 => Blank(32, 32);
		public static Bitmap Keep_Only_Icon_16 => Blank(16, 16);
		public static Bitmap Manage_Icon_32 => Blank(32, 32);
		public static Bitmap Model_Icon_32 => Blank(32, 32);
		public static Bitmap More_Icon_16 => Blank(16, 16);
		public static Bitmap pasteFormulas => Blank(16, 16);
		public static Bitmap Pivot_Icon_16 => Blank(16, 16);
		public static Bitmap PPT_Icon_16 => Blank(16, 16);
		public static Bitmap Refresh_Icon_32 => Blank(32, 32);
		public static Bitmap Remove_Only_Icon_16 => Blank(16, 16);
		public static Bitmap Report_Add_Icon_32 => Blank(32, 32);
		public static Bitmap Report_Design_Icon_32 => Blank(32, 32);
		public static Bitmap Report_Icon_16 => Blank(16, 16);
		public static Bitmap Report_Icon_32 => Blank(32, 32);
		public static Bitmap Report_Run_Icon_32 => Blank(32, 32);
		public static Bitmap Save_Data_Icon_32 => Blank(32, 32);
		public static Bitmap Settings_Icon_16 => Blank(16, 16);
		public static Bitmap settingsIcon2 => Blank(16, 16);
		public static Bitmap settingsIcon3 => Blank(16, 16);
		public static Bitmap SnapShot_Icon_32 => Blank(32, 32);
		public static Bitmap Word_Icon_16 => Blank(16, 16);
		public static Bitmap ZoomIn_Icon_32 => Blank(32, 32);
		public static Bitmap ZoomOut_Icon_32 => Blank(32, 32);
		public static Bitmap zoomOutIcon => Blank(16, 16);
		public static Bitmap ZoonIn_All_Child_Icon_16 => Blank(16, 16);
		public static Bitmap ZoonIn_Child_Icon_16 => Blank(16, 16);
		public static Bitmap ZoonIn_Leaves_Icon_16 => Blank(16, 16);
		public static Bitmap ZoonOut_Parent_Icon_16 => Blank(16, 16);
		public static Bitmap ZoonOut_TopLevel_Icon_16 => Blank(16, 16);
	}
}
