/*
 * Supplies the Office ribbon's image, dropdown-item and dynamic-content callbacks for this
 * add-in's Ribbon class. getImageEx maps a control ID to a bitmap. The task and subtask buttons
 * and the adhoc-formatting split button recurse into it with another ID, so their icon follows the
 * current menu selection or retention mode. GetItemCount, GetItemLabel and GetSelectedItemIndex
 * read the same shared NeonGlobals lists (models, views, reports, tenants). For the report
 * dropdown they choose the list by currentSubMenuSelection, so the count, labels and selected
 * index stay consistent. GetContent marks dynamic dropdowns as open, and OnModelSelection stores
 * the chosen model index and then refreshes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Newtonsoft.Json;
using RestSharp;

using Office = Microsoft.Office.Core;

using NorvoNor;
using ZenroRa.UiApi;


namespace ZenroRa
{
    public partial class Ribbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Resolves an image by control ID. Most cases wrap a resource in new Bitmap, so each call
        /// hands the ribbon its own copy, while some later cases return the resource property
        /// directly. IDs with no case, the zoom-in options entries and an unmatched retention mode
        /// all end in null, which leaves the control without an image.
        /// </summary>
        public Bitmap getImageEx(string sControlID)
        {
            switch (sControlID)
            {
				// TOP LEVEL
                case RibbonIdTasks:
                    // The Tasks button shows the icon of whichever top-level task is selected by
                    // calling this method again with that ID. It shows the home icon when nothing,
                    // or only whitespace, is selected. A selection that has no case here gives
                    // null.
                    if (String.IsNullOrWhiteSpace(NeonGlobals.currentMenuSelection))
                        return new Bitmap(NorvoNor.Properties.Resources.Home_Icon_32);
                    else
                        return getImageEx(NeonGlobals.currentMenuSelection);

                case RibbonIdSubTasks:
                    // Same scheme as Tasks but driven by the subtask selection. For example, with
                    // currentSubMenuSelection equal to RibbonIdRunAdhocView, the recursive call
                    // returns the Analyze_Data icon.
                    if (String.IsNullOrWhiteSpace(NeonGlobals.currentSubMenuSelection))
                        return new Bitmap(NorvoNor.Properties.Resources.Home_Icon_32);
                    else
                        return getImageEx(NeonGlobals.currentSubMenuSelection);

                case RibbonIdAdhocAnalysis:
                    return new Bitmap(NorvoNor.Properties.Resources.Analyze_Icon_32);

			    case RibbonIdRunAdhocView:
                    return new Bitmap(NorvoNor.Properties.Resources.Analyze_Data_Icon_32);

                case RibbonIdRunAdhocDrillThrough:
                    return new Bitmap(NorvoNor.Properties.Resources.Drill_Through_Icon_32);

                case RibbonIdRunFormattedReport:
                    return new Bitmap(NorvoNor.Properties.Resources.Report_Run_Icon_32);

                // From here on, images come from two resource sets, NorvoNor.Properties and
                // ZenroRa.Properties, chosen case by case, so a renamed icon must be changed in
                // the right set.
                case RibbonIdRunAdhocModeling:
                    return new Bitmap(ZenroRa.Properties.Resources.modelDesignIcon4);

                case RibbonIdRunAdhocFormula:
                    return new Bitmap(ZenroRa.Properties.Resources.formulaDesignIcon);

                case RibbonIdRunAdhocReport:
                    return new Bitmap(NorvoNor.Properties.Resources.Report_Icon_16);

                case RibbonIdRunAdhocEBR:
                    return new Bitmap(NorvoNor.Properties.Resources.Excel_Icon_16);

                case RibbonIdRunAdhocPPT:
                    return new Bitmap(NorvoNor.Properties.Resources.PPT_Icon_16);
                    
                case RibbonIdRunAdhocWORD:
                    return new Bitmap(NorvoNor.Properties.Resources.Word_Icon_16);

                // DESIGN
			    case RibbonIdFormattedReport:
                    return new Bitmap(NorvoNor.Properties.Resources.Report_Icon_32);

                case RibbonIdDesignAdhocView:
			    	return new Bitmap(NorvoNor.Properties.Resources.Analyze_Design_Icon_32);

			    case RibbonIdDesignFormattedReport:
			    	return new Bitmap(NorvoNor.Properties.Resources.Report_Design_Icon_32);

			    case RibbonIdDesignModel:
                    return new Bitmap(NorvoNor.Properties.Resources.Model_Icon_32);

			    case RibbonIdDesignModelSetup:
			    	return new Bitmap(NorvoNor.Properties.Resources.settingsIcon2);

			    case RibbonIdDesignModelMap:
			    	return new Bitmap(ZenroRa.Properties.Resources.mapIcon3);

			    case RibbonIdDesignModelFormula:
			    	return new Bitmap(ZenroRa.Properties.Resources.formulaIcon);

			    case RibbonIdDesignModelScope:
			    	return new Bitmap(ZenroRa.Properties.Resources.scopeIcon);

			    case RibbonIdDesignModelCalculation:
			    	return new Bitmap(ZenroRa.Properties.Resources.calculationIcon2);

			    case RibbonIdDesignModelValidation:
			    	return new Bitmap(ZenroRa.Properties.Resources.modelValidationIcon2);

			    case RibbonIdModelImportExportData:
			    	return new Bitmap(ZenroRa.Properties.Resources.exportModelData);

			    case RibbonIdDownloadMetadata:
			    	return new Bitmap(ZenroRa.Properties.Resources.downLoadMetaDataIcon2);

			    case RibbonIdDownloadData:
			    	return new Bitmap(ZenroRa.Properties.Resources.downLoadIcon2);

			    case RibbonIdRequestStatus:
			    	return new Bitmap(ZenroRa.Properties.Resources.processStatusIcon);

			    case RibbonIdDBStats:
			    	return new Bitmap(ZenroRa.Properties.Resources.dbStatsIcon);

			    case RibbonIdAuditLog:
			    	return new Bitmap(ZenroRa.Properties.Resources.auditLogIcon);

			    case RibbonIdDesignModelPermission:
			    	return new Bitmap(ZenroRa.Properties.Resources.permissionIcon3);

			    case RibbonIdDesignModelLookup:
			    	return new Bitmap(ZenroRa.Properties.Resources.lookUpIcon);

			    case RibbonIdDesignModelVariables:
			    	return new Bitmap(ZenroRa.Properties.Resources.substitionVariableIcon3);

                case RibbonIdDesignVariables:
                    return new Bitmap(ZenroRa.Properties.Resources.VariableMangementIcon);

                case RibbonIdDesignModelLocking:
                    return new Bitmap(ZenroRa.Properties.Resources.modelLock32);

			    case RibbonIdDesignModelDimension:
			    	return new Bitmap(ZenroRa.Properties.Resources.dimensionIcon2);

			    case RibbonIdDesignModelAttribute:
			    	return new Bitmap(ZenroRa.Properties.Resources.attributeIcon2);

			    case RibbonIdDesignModelData:
			    	return new Bitmap(ZenroRa.Properties.Resources.dataIcon);

			    // ADMINISTRATION
			    case RibbonIdAdminApplication:
                    // Administration entries follow; several of them share one image with another
                    // control.
                    return new Bitmap(NorvoNor.Properties.Resources.Manage_Icon_32);

			    case RibbonIdAdminUser:
			    	return new Bitmap(ZenroRa.Properties.Resources.userManagmentIcon);

                case RibbonIdAdminTaskCancel:
                    return new Bitmap(ZenroRa.Properties.Resources.processManagement);

                case RibbonIdAdminAccessToken:
				    return new Bitmap(ZenroRa.Properties.Resources.userTokenIcon2);

                case RibbonIdAdminAccessTokenGenerateRemove:
                    // Generate/remove token uses the same image as the access-token button.
                    return new Bitmap(ZenroRa.Properties.Resources.userTokenIcon2);

                case RibbonIdAdminGroup:
				    return new Bitmap(ZenroRa.Properties.Resources.revisedGroupIcon);

			    case RibbonIdAdminGroupAccess:
			    	return new Bitmap(ZenroRa.Properties.Resources.groupAccessIcon);

			    case RibbonIdAdminUserGroup:
		    		return new Bitmap(ZenroRa.Properties.Resources.usersIcon);

			    case RibbonIdNavigationAccess:
			    	return new Bitmap(ZenroRa.Properties.Resources.navigationAccess);

                case RibbonIdReportManagementGroup:
                    return new Bitmap(NorvoNor.Properties.Resources.Open_Folder_Icon_32);

                case RibbonIdReportManagement:
                    return new Bitmap(ZenroRa.Properties.Resources.reportIcon2);

                case RibbonIdCPMSettings:
                    return new Bitmap(ZenroRa.Properties.Resources.administrationApplicaonIcon2);

                case RibbonIdCPMFormula:
                    return new Bitmap(ZenroRa.Properties.Resources.calculationIcon);

                case RibbonIdTenantAdmin:
                    // Tenant admin and support user share the same data image.
                    return new Bitmap(ZenroRa.Properties.Resources.data);

                case RibbonIdSupportUser:
                    return new Bitmap(ZenroRa.Properties.Resources.data);

                case RibbonIdScheduleManagement:
                    return new Bitmap(ZenroRa.Properties.Resources.scheduleManager);

                // PRESS
                case RibbonIdPressRefresh:
					// The refresh image depends on the active subtask; see GetRefreshIcon.
					return GetRefreshIcon();

                case RibbonIdPressRefreshDropdown:
                    return GetRefreshIcon();

                case RibbonIdPressUpdateVariable:
					return new Bitmap(ZenroRa.Properties.Resources.BulkValueUpdateIcon);

                case RibbonIdPressRefreshAll:
                    return new Bitmap(ZenroRa.Properties.Resources.refreshAll);

                // Each zoom/pivot/keep/remove action appears as a ribbon button and as a
                // context-menu entry, and both IDs of a pair fall through to one image.
                case RibbonIdPressZoominDefault:
                case RibbonIdPressZoominDefaultContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoomIn_Icon_32);

                case RibbonIdPressZoomin:
                case RibbonIdPressZoominContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonIn_Child_Icon_16);

                case RibbonIdPressZoomin2Leaf:
                case RibbonIdPressZoomin2LeafContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonIn_Leaves_Icon_16);

                case RibbonIdPressZoominAll:
                case RibbonIdPressZoominAllContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonIn_All_Child_Icon_16);

                case RibbonIdPressZoominDataLeaf:
                case RibbonIdPressZoominDataLeafContextMenu:
                    // Zoom-in-to-data-leaf reuses the zoom-in-to-leaves image.
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonIn_Leaves_Icon_16);

                case RibbonIdPressZoominOptions:
                case RibbonIdPressZoominOptionsContextMenu:
                    // The zoom-in options entries deliberately get no image.
                    return null;

                case RibbonIdPressZoomout:
                case RibbonIdPressZoomoutContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonOut_Parent_Icon_16);

                case RibbonIdPressZoomoutOld:
					return new Bitmap(NorvoNor.Properties.Resources.zoomOutIcon);

                case RibbonIdPressZoomOutDefault:
                case RibbonIdPressZoomOutDefaultContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoomOut_Icon_32);

                case RibbonIdPressZoomoutRoot:
                case RibbonIdPressZoomoutRootContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.ZoonOut_TopLevel_Icon_16);

                case RibbonIdPressPivotDropdown:
                case RibbonIdPressPivotContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.Pivot_Icon_16);

                case RibbonIdPressKeepOnly:
                case RibbonIdPressKeepOnlyContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.Keep_Only_Icon_16);

                case RibbonIdPressRemoveOnly:
                case RibbonIdPressRemoveOnlyContextMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.Remove_Only_Icon_16);

                case RibbonIdPressDelete:
					return new Bitmap(NorvoNor.Properties.Resources.Delete_Icon_16);

                case RibbonIdPressDeleteSetupItem:
                case RibbonIdPressDeleteDimensionHierarchy:
                    return new Bitmap(NorvoNor.Properties.Resources.deleteIcon); 

                case RibbonIdPressFilterOutDimension:
                    return new Bitmap(ZenroRa.Properties.Resources.filterDimension3);

                case RibbonIdPressSave:
                    // The Save button shows a cancel image whenever IsAdminTaskCancel() returns
                    // true, and the save-data image otherwise. The split-button main part below
                    // always shows the save image.
                    if (IsAdminTaskCancel())
                        return new Bitmap(ZenroRa.Properties.Resources.cancelIcon); 
                    else
                        return new Bitmap(NorvoNor.Properties.Resources.Save_Data_Icon_32);

                case RibbonIdPressSaveSplitMain:
                    return new Bitmap(NorvoNor.Properties.Resources.Save_Data_Icon_32);

                case RibbonIdPressSaveAs:
                    return new Bitmap(ZenroRa.Properties.Resources.saveAs4);

                case RibbonIdPressRun:
                    return new Bitmap(ZenroRa.Properties.Resources.runIcon);

                case RibbonIdPressLabelAsCalculation:
                    return new Bitmap(NorvoNor.Properties.Resources.calculationScriptIcon16);

                case RibbonIdPressLabelAsFormulas:
                    return new Bitmap(NorvoNor.Properties.Resources.Capture_Data_Icon_16);

                case RibbonIdPressLabelAsComments:
                    return new Bitmap(NorvoNor.Properties.Resources.Capture_Data_Icon_16);

                case RibbonIdPressCreateModel:
                    return new Bitmap(ZenroRa.Properties.Resources.modelGenerateIcon);

                case RibbonIdPressDeleteModel:
                    return new Bitmap(ZenroRa.Properties.Resources.clearModelIcon3);

                case RibbonIdPressSaveApp:
                    return new Bitmap(ZenroRa.Properties.Resources.saveMetadata);

                case RibbonIdPressCreateApp:
                    return new Bitmap(ZenroRa.Properties.Resources.newIcon2);

                case RibbonIdPressUpdateLicenses:
                    // Update-licenses shares the save-metadata image with save-app.
                    return new Bitmap(ZenroRa.Properties.Resources.saveMetadata);

                case RibbonIdPressDeleteApp:
                case RibbonIdPressConfirmDeleteApp:
                    return new Bitmap(NorvoNor.Properties.Resources.Delete_Icon_16);

                // FORMATTED REPORT
                case RibbonIdDesignReportProperties:
                    return new Bitmap(NorvoNor.Properties.Resources.Settings_Icon_16);

                case RibbonIdCreateFormattedReport:
                    return new Bitmap(NorvoNor.Properties.Resources.Report_Add_Icon_32);

                case RibbonIdPressParameters:
				    // Parameters, variables and metadata manager all use the designManager image.
				    return new Bitmap(ZenroRa.Properties.Resources.designManager);

                case RibbonIdPressScheduler:
                    return new Bitmap(ZenroRa.Properties.Resources.scheduleManager);

                case RibbonIdPressVariables:
				    return new Bitmap(ZenroRa.Properties.Resources.designManager);

                case RibbonIdPressMetadataManager:
                    return new Bitmap(ZenroRa.Properties.Resources.designManager);

                case RibbonIdPressEBRAutorefreshMenu:
                    return new Bitmap(NorvoNor.Properties.Resources.Settings_Icon_16);

                // ADHOC ANALYSIS
                case RibbonIdPressFormulaReferences:
                    return new Bitmap(ZenroRa.Properties.Resources.formulaIcon2);

                case RibbonIdPressAttributes:
                    return new Bitmap(ZenroRa.Properties.Resources.formatManagerIcon);

                case RibbonIdPressBreakback:
                    return new Bitmap(NorvoNor.Properties.Resources.BreakBack_Icon_16);

                case RibbonIdPressDrillThrough:
                    return new Bitmap(NorvoNor.Properties.Resources.Drill_Through_Icon_32);

                case RibbonIdPressGoBack:
                case RibbonIdPressGoToSourceSignalContext:
                    // Go-back and go-to-source-signal-context share the back image.
                    return new Bitmap(ZenroRa.Properties.Resources.backIcon);

                case RibbonIdPressExportData:
                    return new Bitmap(ZenroRa.Properties.Resources.exportModelData);

                case RibbonIdPressImportData:
                    return new Bitmap(ZenroRa.Properties.Resources.importDataIcon);

                // DESIGN MODEL
                case RibbonIdSourceDataLoad:
                    return new Bitmap(ZenroRa.Properties.Resources.dataIcon);

                case RibbonIdSourceModelMap:
                    return new Bitmap(ZenroRa.Properties.Resources.mapIcon3);

                case RibbonIdSourceModelSetup:
                    return new Bitmap(ZenroRa.Properties.Resources.modelSetup);

                case RibbonIdModelImportExport:
                    return new Bitmap(ZenroRa.Properties.Resources.ModelBackupIcon6);

                // GROUPS //
                case RibbonIdGroupRunAdhoc:
                    // Returned without wrapping in new Bitmap, unlike most cases above; the EBR
                    // and later cases do the same.
                    return NorvoNor.Properties.Resources.Report_Design_Icon_32;

                // All of these group-level IDs show the same open-folder image.
                case RibbonIdGroupExternalSourceModel:
                case RibbonIdGroupModelAdministration:
                case RibbonIdGroupApplicationAdministration:
                case RibbonIdGroupTokenManagement:
                case RibbonIdGroupAdminGroupManagement:
                    return new Bitmap(NorvoNor.Properties.Resources.Open_Folder_Icon_32);

                case RibbonIdRepositoryCustomDropdown:
                    return new Bitmap(NorvoNor.Properties.Resources.Open_Folder_Icon_32);

                case RibbonIdComprehensiveZoomInDropdown:
                    // The zoom-in dropdown image comes from ZenroRa resources, while the zoom-out
                    // one comes from NorvoNor resources.
                    return new Bitmap(ZenroRa.Properties.Resources.zoomInIcon);

                case RibbonIdComprehensiveZoomOutDropdown:
                    return new Bitmap(NorvoNor.Properties.Resources.zoomOutIcon);

                case RibbonIdPressAdhocFormattingSplitMain:
                    // The split button's image mirrors the current retention mode by recursing
                    // into one of the three mode IDs below. All three currently resolve to the
                    // same cellFormatting image, so a distinct image per mode only needs those
                    // three cases changed.
                    switch (AdhocFormatting.GetRetentionMode())
                    {
                        case AdhocFormatting.RetentionModes.Disabled:
                            return getImageEx(RibbonIdPressAdhocFormattingDisabled);
                        case AdhocFormatting.RetentionModes.Dynamic:
                            return getImageEx(RibbonIdPressAdhocFormattingDynamic);
                        case AdhocFormatting.RetentionModes.Static:
                            return getImageEx(RibbonIdPressAdhocFormattingStaticRefreshOnly);
                    }
                    // Reached only when the mode matches none of the three cases; control then
                    // falls to the final return null.
                    break;

                case RibbonIdPressAdhocFormattingDisabled:
                    return new Bitmap(ZenroRa.Properties.Resources.cellFormatting);

                case RibbonIdPressAdhocFormattingStaticRefreshOnly:
                    return new Bitmap(ZenroRa.Properties.Resources.cellFormatting);

                case RibbonIdPressAdhocFormattingDynamic:
                    return new Bitmap(ZenroRa.Properties.Resources.cellFormatting);

                case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
                    return new Bitmap(ZenroRa.Properties.Resources.cellFormattingFill);

                case RibbonIdPressAdhocFormattingOptionClearHiddenFormats:
                    return new Bitmap(ZenroRa.Properties.Resources.cellFormattingReset);

                case RibbonIdPressManageDimensions:
                    return new Bitmap(ZenroRa.Properties.Resources.modifyModel);

                case RibbonIdPressPublishDimensionHierarchy:
                    return new Bitmap(ZenroRa.Properties.Resources.PublishHierarchy);

                case RibbonIdPressConvertReport2ExcelFormulas:
                    return new Bitmap(NorvoNor.Properties.Resources.Capture_Data_XL_16);

                case RibbonIdPressConvertWorkbook2ExcelFormulas:
                    return new Bitmap(NorvoNor.Properties.Resources.Capture_Data_XL_16);

                case RibbonIdPressDocumentUpload:
                    return new Bitmap(NorvoNor.Properties.Resources.publishIcon);

                case RibbonIdPressDocumentUploadAs:
                    return new Bitmap(NorvoNor.Properties.Resources.publishAsIcon);

                case RibbonIdPressModelLockUnlock:
                    // The image is chosen by the current lock state: modelUnlock32 when
                    // IsModelLocked() is true, modelLock32 otherwise.
                    if(IsModelLocked())
                        return new Bitmap(ZenroRa.Properties.Resources.modelUnlock32);
                    else
                        return new Bitmap(ZenroRa.Properties.Resources.modelLock32);

                // EBR //
                case RibbonIdEBRTask:
                    return NorvoNor.Properties.Resources.Excel_Report_Icon_32;

                case RibbonIdEBRSubtask:
                    // Unqualified Properties resolves to ZenroRa.Properties here because the code
                    // sits in namespace ZenroRa.
                    return Properties.Resources.ebrSubtaskIcon;

                case RibbonIdPressTakeSnapshotDropdown:
                    return NorvoNor.Properties.Resources.SnapShot_Icon_32;

                case RibbonIdPressTakeSnapshotEmail:
                    return NorvoNor.Properties.Resources.Email_Icon_16;

                case RibbonIdPressTakeSnapshotPersistent:
                    return Properties.Resources.snapshotSave;

                case RibbonIdPressTakeSnapshotFile:
                    // File snapshot shares the dropdown's snapshot image.
                    return NorvoNor.Properties.Resources.SnapShot_Icon_32;

                case RibbonIdPressCopyFormulas:
                    return NorvoNor.Properties.Resources.copyFormulas;

                case RibbonIdPressPasteFormulas:
                    return NorvoNor.Properties.Resources.pasteFormulas;

                case RibbonIdPressRepairEBRFormulasDropdown:
                    // Both repair and migration dropdowns use the open-folder image. Their
                    // single-sheet and all-sheets entries use settingsIcon3 and settingsIcon2
                    // respectively.
                    return NorvoNor.Properties.Resources.Open_Folder_Icon_32;

                case RibbonIdPressRepairEBRFormulas:
                    return NorvoNor.Properties.Resources.settingsIcon3;

                case RibbonIdPressRepairEBRFormulasAllSheets:
                    return NorvoNor.Properties.Resources.settingsIcon2;

                case RibbonIdPressEQAMigrationDropdown:
                    return NorvoNor.Properties.Resources.Open_Folder_Icon_32;

                case RibbonIdPressEQAMigration:
                    return NorvoNor.Properties.Resources.settingsIcon3;

                case RibbonIdPressEQAMigrationAllSheets:
                    return NorvoNor.Properties.Resources.settingsIcon2;
                // SVw //
                case RibbonIdPressSubVarsRun:
                    return Properties.Resources.substitionVariableIcon3;

                // CTP //
                case RibbonIdCTP:
                    return Properties.Resources.iconCTP;

                case RibbonIdPressMoreActionsDropdown:
                    return NorvoNor.Properties.Resources.More_Icon_16;

                case RibbonIdPressInfoWarningMore:
                    return NorvoNor.Properties.Resources.Nav_error1;

                // dropdown menu icon
                case RibbonIdAdhocOptionsDropdownMenu:
                    return NorvoNor.Properties.Resources.More_Icon_16;

                case RibbonIdPressCommentSetting:
                    return NorvoNor.Properties.Resources.showComments_32;

                // Predict Signals
                case RibbonIdPressPredictSignalsMenu:
                    return new Bitmap(ZenroRa.Properties.Resources.predict_signals_icon);

                // InCell Dropdown
                case RibbonIdPressInCellDropDownBox:
                    return new Bitmap(ZenroRa.Properties.Resources.table);
            }

            // Fallback for every control ID without a case above.
            return null;
        }

        /// <summary>
        /// Static helper shared by the refresh button and the refresh dropdown. It gives the
        /// Get_Data image while the Run Adhoc View subtask is selected, and the standard refresh
        /// image in every other state, including no selection.
        /// </summary>
        static Bitmap GetRefreshIcon()
        {
            if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView) return NorvoNor.Properties.Resources.Get_Data_Icon_32;
            return NorvoNor.Properties.Resources.Refresh_Icon_32;
        }

        /// <summary>
        /// Reports how many items a dropdown has. Office then asks GetItemLabel for each index from
        /// 0 to count minus 1. The default of 1 means the model and report lists show one entry
        /// even when their source list is null or empty. GetItemLabel leaves that entry's label
        /// empty, because index 0 fails its bound check.
        /// </summary>
        public int GetItemCount(Office.IRibbonControl control)
        {
            int iCount = 1;

            switch (control.Id)
            {
                case RibbonIdSelectModel:
                    // With no models loaded (null or zero), the count stays 1, giving a single
                    // blank entry.
                    if (NeonGlobals.currentModels != null && NeonGlobals.currentModels.Count > 0)
                        iCount = NeonGlobals.currentModels.Count;

                    break;

                case RibbonIdSelectReport:
                    // Only the subtask selection decides which list backs the report dropdown. Any
                    // other subtask, or none, keeps the count at 1.
                    if (NeonGlobals.currentSubMenuSelection != null)
                    {
                        // Run and design adhoc view both list NeonGlobals.currentViews.
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView || NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        {
                            if (NeonGlobals.currentViews != null && NeonGlobals.currentViews.Count > 0)
                                iCount = NeonGlobals.currentViews.Count;
                        }

                        // Run and design formatted report, here and just below, both count
                        // NeonGlobals.currentReports.
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport)
                        {
                            if (NeonGlobals.currentReports != null && NeonGlobals.currentReports.Count > 0)
                                iCount = NeonGlobals.currentReports.Count;
                        }

                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                        {
                            if (NeonGlobals.currentReports != null && NeonGlobals.currentReports.Count > 0)
                                iCount = NeonGlobals.currentReports.Count;
                        }
                    }

                    break;

                case RibbonIdTenantDropdown:
                    // Unlike models and reports, an empty tenant list is not replaced by 1: a
                    // non-null list with zero tenants yields a count of 0, and only a null list
                    // keeps the default 1.
                    if (NeonGlobals.tenants != null)
                        iCount = NeonGlobals.tenants.Count;

                    break;

                case RibbonIdAdhocOptionColumnWidth:
                    // The column-width dropdown always has exactly one item.
                    iCount = 1;
                    break;
            }

            return iCount;
        }

        /// <summary>
        /// Returns the label for one dropdown entry, or an empty string when the ID is not handled
        /// or the index is outside the backing list. It chooses the same list as GetItemCount, so
        /// labels line up with the count.
        /// </summary>
        public string GetItemLabel(Office.IRibbonControl control, int index)
        {
            string sItemLabel = "";

            switch (control.Id)
            {
                case RibbonIdSelectModel:
                    // The index is bound-checked, so the padded single entry from GetItemCount
                    // gets "" rather than an exception.
                    if (NeonGlobals.currentModels != null && index < NeonGlobals.currentModels.Count)
                        sItemLabel = NeonGlobals.currentModels[index].m_sName;

                    break;

                case RibbonIdSelectReport:

                    // No separate null check on the selection is needed here: string == with null
                    // simply returns false for each comparison.
                    if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView || NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                    {
                        if (!NeonExtensions.IsNull(NeonGlobals.currentViews) && NeonGlobals.currentViews.Count > index)
                            sItemLabel = NeonGlobals.currentViews[index].name;
                    }

                    if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport || NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                    {
                        if (!NeonExtensions.IsNull(NeonGlobals.currentReports) && NeonGlobals.currentReports.Count > index)
                            sItemLabel = NeonGlobals.currentReports[index].name;
                    }

                    break;

                case RibbonIdTenantDropdown:

                    // No bound check on tenants. The index stays in range only because
                    // GetItemCount returned tenants.Count for the same list.
                    if (NeonGlobals.tenants != null)
                        sItemLabel = NeonGlobals.tenants[index];

                    break;
            }

            return sItemLabel;
        }

        /// <summary>
        /// Forwards to NorvoNor.Ribbon.GetContent. Any exception it throws is caught and turned
        /// into an empty string, so the callback itself never throws back to Office.
        /// </summary>
        public string GetCommonContent(Office.IRibbonControl control)
        {
            try { return NorvoNor.Ribbon.GetContent(control); }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// For the three dynamic dropdowns, records on the shared m_oRibbonDynamicDropdown which
        /// one is being opened. Every control, handled or not, gets an empty string back.
        /// </summary>
        public string GetContent(Office.IRibbonControl control)
        {
            switch (control.Id)
            {
                case RibbonIdRepositoryCustomDropdown:
                case RibbonIdComprehensiveZoomInDropdown:
                case RibbonIdComprehensiveZoomOutDropdown:
                    NorvoNor.NeonGlobals.m_oRibbonDynamicDropdown.SetOpen(control.Id);
                    break;
            }

            return "";
        }

        
        /// <summary>
        /// Tells Office which dropdown entry to show as selected, defaulting to 0. The report case
        /// uses the same subtask split as GetItemCount and GetItemLabel, choosing the view index or
        /// the report index.
        /// </summary>
        public int GetSelectedItemIndex(Office.IRibbonControl control)
        {
            int iSelectedIndex = 0;
            
            switch (control.Id)
            {
                case RibbonIdSelectModel:
                    // The stored model index is returned as is, with no check against the model
                    // count.
                    iSelectedIndex = NeonGlobals.currentModelIndex;
                    break;

                case RibbonIdSelectReport:
                    if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView || NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        iSelectedIndex = NeonGlobals.currentViewIndex;
                    else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport || NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                        iSelectedIndex = NeonGlobals.currentReportIndex;
                    else
                        iSelectedIndex = 0;

                    break;

                case RibbonIdTenantDropdown:
                    // Finds the first tenant equal to selectedTenant by string comparison. For
                    // example, tenants ["a","b","c"] with selectedTenant "b" gives 1. With no
                    // match, or a null list, the result stays 0. The null check sits in the loop
                    // condition, so a null list skips the loop entirely.
                    for (int idx = 0; !NeonExtensions.IsNull(NeonGlobals.tenants) && idx < NeonGlobals.tenants.Count; idx++)
                    {
                        if (NeonGlobals.tenants[idx] == NeonGlobals.selectedTenant)
                        {
                            iSelectedIndex = idx;
                            break;
                        }
                    }
                    break;
            }
            return iSelectedIndex;
        }

        /// <summary>
        /// Handler for picking a model in the model dropdown. Office passes the item's id text and
        /// its index, and only the index is used.
        /// </summary>
        public void OnModelSelection(Office.IRibbonControl control, string val, int idx)
        {
            try
            {
                // Returns without changing the selection when Check4EditMode() reports true.
                if (Check4EditMode())
                    return;
                // The using block disposes PauseExcelWindowRedrawsAndEvents when it ends, even if
                // the refresh throws.
                using (new PauseExcelWindowRedrawsAndEvents(false, true))
                {
                    // The new index is stored before RefreshViewsAndRefreshSheet runs, so the
                    // refresh reads the newly chosen model from NeonGlobals.
                    NeonGlobals.currentModelIndex = idx;
                    RefreshViewsAndRefreshSheet();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the edit-mode check, the refresh or the pause object's
                // disposal is shown to the user through UserNotification instead of propagating
                // into the Office callback.
                UserNotification.ShowMessage(ex, null, false);
            }
        }
    }
}
