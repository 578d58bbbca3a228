/*
 * Holds the string ids of the add-in's Office ribbon and context-menu controls, together with
 * static helpers behind the predictive-signals menu. ExtractOptions looks up a worksheet's content
 * and hands back the report's options dictionary only when that content is a formatted report with
 * UI ranges. ReadPredictOptions reads the enablePredict and enableSignalForAllLines flags from
 * those options, and GetVisiblityForSignalsMenu turns the first flag into menu visibility.
 * GetVisiblityForSignalsContext instead tests whether the current report's Excel ranges hold any
 * signals. ChangeHideSignalState flips the all-lines flag in the options, and
 * GetSelectedLinesSignalsHandler turns the Excel selection into a list of row numbers for
 * GetPredictSignalsForReport.
 */
using Microsoft.Office.Interop.Excel;
using RestSharp;
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using ZenroRa;

namespace ZenroRa
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Tab and contextual-tab ids. Every constant in this class is a const string, so any
        /// assembly that references one has its value compiled in. Such an assembly must be rebuilt
        /// if a value here changes.
        /// </summary>
        public const string RibbonIdNeonTab = "NeonTab";
        public const string RibbonIdNeonContext = "NeonContext";

        /// <summary>
        /// Group ids for the ribbon sections. Some values end in "Group" while others, such as
        /// "MainTask" and "AdminGroupManagement", do not, so find a group by its exact string
        /// rather than by a naming pattern.
        /// </summary>
        public const string RibbonIdGroupMainTask = "MainTask";
        public const string RibbonIdGroupSubTask = "SubTask";
        public const string RibbonIdGroupSelection = "Selection";
        public const string RibbonIdGroupAction = "Action";
        public const string RibbonIdGroupAdhocOptions = "AdhocOptionsGroup";
        public const string RibbonIdTasks = "Tasks";
        public const string RibbonIdAdhocAnalysis = "AdhocAnalysis";
        public const string RibbonIdFormattedReport = "FormattedReport";
        public const string RibbonIdEBRTask = "EBRTask";
        public const string RibbonIdDesignModel = "DesignModel";
        public const string RibbonIdAdminApplication = "AdminApplication";
        public const string RibbonIdGroupRunAdhoc = "RunAdhocEBRGroup";
        public const string RibbonIdGroupExternalSourceModel = "ExternalSourceModelGroup";
        public const string RibbonIdGroupModelAdministration = "ModelAdministrationGroup";
        public const string RibbonIdGroupApplicationAdministration = "ApplicationAdministrationGroup";
        public const string RibbonIdGroupTokenManagement = "TokenManagementGroup";
        public const string RibbonIdGroupAdminGroupManagement = "AdminGroupManagement";

        /// <summary>
        /// Sub-task ids. Only the string value is the control id: renaming a constant leaves the id
        /// unchanged, while editing a value changes the id itself.
        /// </summary>
        public const string RibbonIdSubTasks = "SubTasks";
        public const string RibbonIdRunAdhocView = "RunAdhocView";
        public const string RibbonIdRunAdhocDrillThrough = "RunAdhocDrillThrough";
        public const string RibbonIdRunAdhocModeling = "RunAdhocModeling";
        public const string RibbonIdRunAdhocFormula = "RunAdhocFormula";
        /// <summary>
        /// The value is "RunAdhocFormat", not the "RunAdhocReport" the constant name suggests, so
        /// search by the value when tracing where this id is used.
        /// </summary>
        public const string RibbonIdRunAdhocReport = "RunAdhocFormat";
        public const string RibbonIdRunAdhocEBR = "RunAdhocEBR";
        public const string RibbonIdRunAdhocPPT = "RunAdhocPPT";
        public const string RibbonIdRunAdhocWORD = "RunAdhocWORD";
        public const string RibbonIdRunFormattedReport = "RunFormattedReport";
        public const string RibbonIdDesignAdhocView = "DesignAdhocView";
        public const string RibbonIdDesignFormattedReport = "DesignFormattedReport";
        public const string RibbonIdDesignModelSetup = "DesignModelSetup";
        public const string RibbonIdDesignModelMap = "DesignModelMap";
        public const string RibbonIdDesignModelScope = "DesignModelScope";
        public const string RibbonIdDesignModelFormula = "DesignModelFormula";
        public const string RibbonIdDesignModelCalculation = "DesignModelCalculation";
        public const string RibbonIdDesignModelValidation = "DesignModelValidation";
        public const string RibbonIdDesignModelPermission = "DesignModelPermission";
        public const string RibbonIdDesignModelLookup = "DesignModelLookup";
        public const string RibbonIdDesignModelVariables = "DesignModelVariables";
        /// <summary>
        /// This is distinct from RibbonIdDesignModelVariables. The two values differ by the word
        /// Model, so they name two separate controls.
        /// </summary>
        public const string RibbonIdDesignVariables = "DesignVariables";
        public const string RibbonIdDesignModelLocking = "DesignModelLocking";
        public const string RibbonIdDesignModelDimension= "DesignModelDimension";
        public const string RibbonIdDesignModelAttribute = "DesignModelAttribute";
        public const string RibbonIdDesignModelData = "DesignModelData";
        public const string RibbonIdDownloadMetadata = "DownloadMetadata";
        public const string RibbonIdDownloadData = "DownloadData";
        public const string RibbonIdRunModelCalc = "RunModelCalc";
        public const string RibbonIdAdminModelMetadata = "AdminModelMetadata";
        public const string RibbonIdAdminModelData = "AdminModelData";
        public const string RibbonIdAdminModelMap = "AdminModelMap";
        public const string RibbonIdAdminModelFormula = "AdminModelFormula";
        public const string RibbonIdAdminUser = "AdminUser";
        public const string RibbonIdAdminTaskCancel = "AdminTaskCancel";
        public const string RibbonIdAdminAccessToken = "AdminAccessToken"; 
        public const string RibbonIdAdminAccessTokenGenerateRemove= "AdminAccessTokenGenerateRemove";
        public const string RibbonIdAdminGroup = "AdminGroup";
        public const string RibbonIdAdminGroupAccess = "AdminGroupAccess";
        public const string RibbonIdAdminUserGroup = "AdminUserGroup";
        public const string RibbonIdRequestStatus = "RequestStatus";
        public const string RibbonIdDBStats = "DBStats";
        public const string RibbonIdAuditLog = "AuditLog";
        public const string RibbonIdCPMSettings = "CPMSettings";
        /// <summary>
        /// The value carries an "Admin" prefix ("AdminCPMFormula") that the constant name lacks.
        /// </summary>
        public const string RibbonIdCPMFormula = "AdminCPMFormula";
        public const string RibbonIdTenantAdmin = "TenantAdmin";
        public const string RibbonIdScheduleManagement = "ScheduleManagement";
        public const string RibbonIdSupportUser = "SupportUser";
        public const string RibbonIdSourceModelSetup = "SourceModelSetup";//External Source Setup
        public const string RibbonIdSourceDataLoad = "SourceDataLoad";
        public const string RibbonIdSourceModelMap = "SourceModelMap";
        public const string RibbonIdModelImportExport = "ModelImportExport";
        public const string RibbonIdModelImportExportData = "ModelImportExportData";
        public const string RibbonIdNavigationAccess = "NavigationAccess";

        public const string RibbonIdReportManagementGroup = "ReportManagementGroup";
        public const string RibbonIdReportManagement = "ReportManagement";
        public const string RibbonIdEBRSubtask = "EBRSubtask";
        public const string RibbonIdSelectModel = "SelectModel";
        /// <summary>
        /// The value is "RepositoryDropdown"; the word Custom in the constant name is not part of
        /// the id.
        /// </summary>
        public const string RibbonIdRepositoryCustomDropdown = "RepositoryDropdown";
        public const string RibbonIdSelectReport = "SelectReport";

        public const string RibbonIdDesignReportProperties = "DesignReportProperties";
        /// <summary>
        /// The value is "DesignReportPropertiesSeparator". It is separate from
        /// RibbonIdDesignPropertiesSeparator further down, whose value is
        /// "DesignPropertiesSeparator".
        /// </summary>
        public const string RibbonIdDesignReportSeparator = "DesignReportPropertiesSeparator";

        public const string RibbonIdCTP = "CTP";

        public const string RibbonIdPressRefresh = "PressRefresh";
        public const string RibbonIdPressUpdateVariable = "PressUpdateVariable";
        public const string RibbonIdPressRefreshSplitDropdown = "PressRefreshSplitDropdown";
        public const string RibbonIdPressRefreshDropdown = "PressRefreshDropdown";
        public const string RibbonIdPressRefreshAll = "PressRefreshAll";

        /// <summary>
        /// Most zoom ids come in pairs: a ribbon id plus a ...ContextMenu twin with its own value,
        /// so the same action in two places is told apart by id. The constant names spell Zoomin,
        /// while the values use ZoomIn with a capital I, which is the casing to keep when editing
        /// them.
        /// </summary>
        public const string RibbonIdPressZoominDefault = "PressZoomInDefault";
        public const string RibbonIdPressZoominDefaultContextMenu = "PressZoomInDefaultContextMenu";
        public const string RibbonIdPressZoomin = "PressZoomIn";
        public const string RibbonIdPressZoominContextMenu = "PressZoomInContextMenu";
        public const string RibbonIdPressZoominSplit = "PressZoomInSplit";
        public const string RibbonIdPressZoominSplitContextMenu = "PressZoomInSplitContextMenu";
        public const string RibbonIdPressZoomin2Leaf = "PressZoomIn2Leaf";
        public const string RibbonIdPressZoomin2LeafContextMenu = "PressZoomIn2LeafContextMenu";
        public const string RibbonIdPressZoominAll = "PressZoomInAll";
        public const string RibbonIdPressZoominAllContextMenu = "PressZoomInAllContextMenu";
        public const string RibbonIdPressZoominDataLeaf = "PressZoomInDataLeaf";
        public const string RibbonIdPressZoominDataLeafContextMenu = "PressZoomInDataLeafContextMenu";
        public const string RibbonIdPressZoominOptions = "PressZoomInOptions";
        public const string RibbonIdPressZoominOptionsContextMenu = "PressZoomInOptionsContextMenu";

        /// <summary>
        /// Zoom-out ids. RibbonIdPressZoomoutOld has no context-menu twin, unlike the other four
        /// zoom-out actions here.
        /// </summary>
        public const string RibbonIdPressZoomOutSplit = "PressZoomOutSplit";
        public const string RibbonIdPressZoomOutSplitContextMenu = "PressZoomOutSplitContextMenu";
        public const string RibbonIdPressZoomOutDefault = "PressZoomOutDefault";
        public const string RibbonIdPressZoomOutDefaultContextMenu = "PressZoomOutDefaultContextMenu";
        public const string RibbonIdPressZoomoutOld = "PressZoomOutOld";
        public const string RibbonIdPressZoomout = "PressZoomOut";
        public const string RibbonIdPressZoomoutContextMenu = "PressZoomOutContextMenu";
        public const string RibbonIdPressZoomoutRoot = "PressZoomOutRoot";
        public const string RibbonIdPressZoomoutRootContextMenu = "PressZoomOutRootContextMenu";

        public const string RibbonIdComprehensiveZoomInDropdown = "ComprehensiveZoomInDropdown";
        public const string RibbonIdComprehensiveZoomOutDropdown = "ComprehensiveZoomOutDropdown";

        public const string RibbonIdPressPivot = "PressPivot";
        public const string RibbonIdPressPivotPage = "PressPivotPage";
        public const string RibbonIdPressPivotRow = "PressPivotRow";
        public const string RibbonIdPressPivotColumn = "PressPivotColumn";
        public const string RibbonIdPressPivotDropdown = "PressPivotDropdown";
        public const string RibbonIdPressPivotContextMenu = "PressPivotContextMenu";

        public const string RibbonIdPressKeepOnly = "PressKeepOnly";
        public const string RibbonIdPressKeepOnlyContextMenu = "PressKeepOnlyContextMenu";
        public const string RibbonIdPressRemoveOnly = "PressRemoveOnly";
        public const string RibbonIdPressRemoveOnlyContextMenu = "PressRemoveOnlyContextMenu";

        public const string RibbonIdPressDelete = "PressDelete";
        public const string RibbonIdPressDeleteSetupItem = "PressDeleteSetupItem";
        public const string RibbonIdPressDeleteDimensionHierarchy = "PressDeleteDimensionHierarchy";

        /// <summary>
        /// The value is "PressFilterDimension", without the Out found in the constant name.
        /// </summary>
        public const string RibbonIdPressFilterOutDimension = "PressFilterDimension";
        public const string RibbonIdPressFormulaReferences = "PressFormulaReferences";
        public const string RibbonIdPressParameters = "PressParameters";
        public const string RibbonIdPressScheduler = "PressScheduler";

        public const string RibbonIdPressVariables = "PressVariables";
        public const string RibbonIdPressMetadataManager = "PressMetadataManager";
        public const string RibbonIdPressEBRAutorefreshMenu = "PressEBRAutorefreshMenu";
        public const string RibbonIdPressEBRAutorefreshOff = "PressEBRAutorefreshOff";
        public const string RibbonIdPressEBRAutorefreshSheet = "PressEBRAutorefreshSheet";
        public const string RibbonIdPressEBRAutorefreshDocument = "PressEBRAutorefreshDocument";
        public const string RibbonIdEBRAutorefreshSeparator = "EBRAutorefreshSeparator";
        public const string RibbonIdPressAttributes = "PressAttributes";
        public const string RibbonIdPressBreakback = "PressBreakback";
        public const string RibbonIdPressSave = "PressSave";
        public const string RibbonIdPressSaveSplitDropdown = "PressSaveSplitDropdown";
        public const string RibbonIdPressSaveSplitMain = "PressSaveSplitMain";
        public const string RibbonIdPressSaveAs = "PressSaveAs";
        public const string RibbonIdPressRename = "PressRename";

        public const string RibbonIdPressLabelAsCalculation = "PressLabelAsCalculation";
        public const string RibbonIdPressLabelAsComments = "PressLabelAsComments";
        public const string RibbonIdPressLabelAsFormulas = "PressLabelAsFormulas";

        public const string RibbonIdPressRun = "PressRun";

        public const string RibbonIdPressCreateModel = "PressCreateModel";
        public const string RibbonIdPressDeleteModel = "PressDeleteModel";
        public const string RibbonIdPressCreateApp = "PressCreateApp";
        public const string RibbonIdPressSaveApp = "PressSaveApp";
        public const string RibbonIdPressUpdateLicenses = "PressUpdateLicenses";
        public const string RibbonIdPressDeleteApp = "PressDeleteApp";
        public const string RibbonIdPressConfirmDeleteApp = "PressConfirmDeleteApp";

        public const string RibbonIdCreateFormattedReport = "CreateFormattedReport";

        public const string RibbonIdCommonActionsSeparator = "CommonActionsSeparator";
        public const string RibbonIdSaveActionsSeparator = "SaveActionsSeparator";
        public const string RibbonIdVerionedHierarchyActionsSeparator = "VerionedHierarchyActionsSeparator";
        public const string RibbonIdDesignPropertiesSeparator = "DesignPropertiesSeparator";
        public const string RibbonIdPressDrillThrough = "PressDrillThrough";
        public const string RibbonIdPressGoBack = "PressGoBack";
        public const string RibbonIdPressExportData = "PressExportData";
        public const string RibbonIdPressImportData = "PressImportData";
        public const string RibbonIdAdhocFormattingSeparator = "AdhocFormattingSeparator";

        public const string RibbonIdPressAdhocFormattingSplitDropdown = "PressAdhocFormattingSplitDropdown";
        public const string RibbonIdPressAdhocFormattingSplitMain = "PressAdhocFormattingSplitMain";
        public const string RibbonIdPressAdhocFormattingDisabled = "PressAdhocFormattingDisabled";
        public const string RibbonIdPressAdhocFormattingStaticRefreshOnly = "PressAdhocFormattingStaticRefreshOnly";
        public const string RibbonIdPressAdhocFormattingDynamic = "PressAdhocFormattingDynamic";
        public const string RibbonIdPressAdhocFormattingOptionsMenu = "PressAdhocFormattingOptionsMenu";
        public const string RibbonIdPressAdhocFormattingOptionFillOnZoomIn = "PressAdhocFormattingOptionFillOnZoomIn";
        public const string RibbonIdPressAdhocFormattingOptionClearHiddenFormats = "PressAdhocFormattingOptionClearHiddenFormats";

        public const string RibbonIdPressManageDimensions = "PressManageDimensions";
        public const string RibbonIdManageDimensionsSeparator = "ManageDimensionsSeparator";

        public const string RibbonIdPressConvertReport2ExcelFormulas = "PressConvertReport2ExcelFormulas";
        public const string RibbonIdPressMoreActionsDropdown = "PressMoreActionsDropdown";
        public const string RibbonIdPressConvertWorkbook2ExcelFormulas = "PressConvertWorkbook2ExcelFormulas";
        public const string RibbonIdMoreActionsSeparator = "MoreActionsSeparator";
        public const string RibbonIdUpdateVariableSeparator = "UpdateVariableSeparator";
        public const string RibbonIdPressDocumentUpload = "PressDocumentUpload";
        public const string RibbonIdPressDocumentUploadDropdown = "PressDocumentUploadDropdown";
        public const string RibbonIdPressDocumentUploadAs = "PressDocumentUploadAs";
        public const string RibbonIdPressModelLockUnlock = "PressModelLockUnlock";
        public const string RibbonIdPressTakeSnapshotDropdown = "PressTakeSnapshotDropdown";
        public const string RibbonIdPressTakeSnapshotPersistent = "PressTakeSnapshotPersistent";
        public const string RibbonIdPressTakeSnapshotEmail = "PressTakeSnapshotEmail";
        public const string RibbonIdPressTakeSnapshotFile = "PressTakeSnapshotFile";
        public const string RibbonIdPressSubVarsRun = "PressSubVarsRun";
        public const string RibbonIdPressCopyFormulas = "PressCopyFormulas";
        public const string RibbonIdPressPasteFormulas = "PressPasteFormulas";
        public const string RibbonIdPressCommentSetting = "PressCommentSetting";
        public const string RibbonIdMoreActionsRepairDropdownSeparator = "MoreActionsRepairDropdownSeparator";
        /// <summary>
        /// The value is the shorter "PressRepairDropdown", while the two repair ids below keep the
        /// EBRFormulas wording in their values.
        /// </summary>
        public const string RibbonIdPressRepairEBRFormulasDropdown = "PressRepairDropdown";
        public const string RibbonIdPressRepairEBRFormulas = "PressRepairEBRFormulas";
        public const string RibbonIdPressRepairEBRFormulasAllSheets = "PressRepairEBRFormulasAllSheets";
        public const string RibbonIdMoreActionsEQAMigrationDropdownSeparator = "MoreActionsEQAMigrationDropdownSeparator";
        public const string RibbonIdPressEQAMigrationDropdown = "PressEQAMigrationDropdown";
        public const string RibbonIdPressEQAMigration = "PressEQAMigration";
        public const string RibbonIdPressEQAMigrationAllSheets = "PressEQAMigrationAllSheets";
        public const string RibbonIdRefreshSeparator = "RefreshSeparator";
        public const string RibbonIdDrillThroughSeparator = "DrillThroughSeparator";
        public const string RibbonIdPressPublishDimensionHierarchy = "PressPublishDimensionHierarchy";

        /// <summary>
        /// Ad hoc option ids come in two sets: the plain ones here, and a ...Menu/...Toggle set
        /// further down whose values append Menu or Toggle to the same base text.
        /// </summary>
        public const string RibbonIdAdhocOptionDisplay = "AdhocOptionDisplay";
        public const string RibbonIdAdhocOptionDisplayCode = "AdhocOptionDisplayCode";
        public const string RibbonIdAdhocOptionDisplayLabel = "AdhocOptionDisplayLabel";

        /// <summary>
        /// There are four row-suppression choices: None, Zeros, Blanks and Both. The column set
        /// below mirrors them with Cols in place of Rows.
        /// </summary>
        public const string RibbonIdAdhocOptionSuppressRows = "AdhocOptionSuppressRows";
        public const string RibbonIdAdhocOptionSuppressRowsNone = "AdhocOptionSuppressRowsNone";
        public const string RibbonIdAdhocOptionSuppressRowsZeros = "AdhocOptionSuppressRowsZeros";
        public const string RibbonIdAdhocOptionSuppressRowsBlanks = "AdhocOptionSuppressRowsBlanks";
        public const string RibbonIdAdhocOptionSuppressRowsBoth = "AdhocOptionSuppressRowsBoth";

        public const string RibbonIdAdhocOptionSuppressCols = "AdhocOptionSuppressCols";
        public const string RibbonIdAdhocOptionSuppressColsNone = "AdhocOptionSuppressColsNone";
        public const string RibbonIdAdhocOptionSuppressColsZeros = "AdhocOptionSuppressColsZeros";
        public const string RibbonIdAdhocOptionSuppressColsBlanks = "AdhocOptionSuppressColsBlanks";
        public const string RibbonIdAdhocOptionSuppressColsBoth = "AdhocOptionSuppressColsBoth";

        public const string RibbonIdAdhocOptionIndent = "AdhocOptionIndent";
        public const string RibbonIdAdhocOptionIndentOn = "AdhocOptionIndentOn";
        public const string RibbonIdAdhocOptionIndentOff = "AdhocOptionIndentOff";

        public const string RibbonIdAdhocOptionNumberFormat = "AdhocOptionNumberFormat";
        public const string RibbonIdAdhocOptionNumberFormatCurrency = "AdhocOptionNumberFormatCurrency";
        /// <summary>
        /// The value ends in Percent rather than Percentage. The matching toggle id further down
        /// uses the same shortened form, "AdhocOptionNumberFormatPercentToggle".
        /// </summary>
        public const string RibbonIdAdhocOptionNumberFormatPercentage = "AdhocOptionNumberFormatPercent";
        public const string RibbonIdAdhocOptionNumberFormatNumeric = "AdhocOptionNumberFormatNumeric";

        public const string RibbonIdAdhocOptionColumnWidth = "AdhocOptionColumnWidth";
        public const string RibbonIdAdhocOptionColumnWidthAutofit = "AdhocOptionColumnWidthAutofit";

        public const string RibbonIdAdhocOptionsDropdownMenu = "AdhocOptionsDropdownMenu";

        public const string RibbonIdAdhocOptionDisplayMenu = "AdhocOptionDisplayMenu";
        public const string RibbonIdAdhocOptionDisplayCodeToggle = "AdhocOptionDisplayCodeToggle";
        public const string RibbonIdAdhocOptionDisplayLabelToggle = "AdhocOptionDisplayLabelToggle";

        public const string RibbonIdAdhocOptionSuppressRowsMenu = "AdhocOptionSuppressRowsMenu";
        public const string RibbonIdAdhocOptionSuppressRowsNoneToggle = "AdhocOptionSuppressRowsNoneToggle";
        public const string RibbonIdAdhocOptionSuppressRowsZerosToggle = "AdhocOptionSuppressRowsZerosToggle";
        public const string RibbonIdAdhocOptionSuppressRowsBlanksToggle = "AdhocOptionSuppressRowsBlanksToggle";
        public const string RibbonIdAdhocOptionSuppressRowsBothToggle = "AdhocOptionSuppressRowsBothToggle";

        public const string RibbonIdAdhocOptionSuppressColsMenu = "AdhocOptionSuppressColsMenu";
        public const string RibbonIdAdhocOptionSuppressColsNoneToggle = "AdhocOptionSuppressColsNoneToggle";
        public const string RibbonIdAdhocOptionSuppressColsZerosToggle = "AdhocOptionSuppressColsZerosToggle";
        public const string RibbonIdAdhocOptionSuppressColsBlanksToggle = "AdhocOptionSuppressColsBlanksToggle";
        public const string RibbonIdAdhocOptionSuppressColsBothToggle = "AdhocOptionSuppressColsBothToggle";

        public const string RibbonIdAdhocOptionIndentMenu = "AdhocOptionIndentMenu";
        public const string RibbonIdAdhocOptionIndentOnToggle = "AdhocOptionIndentOnToggle";
        public const string RibbonIdAdhocOptionIndentOffToggle = "AdhocOptionIndentOffToggle";

        public const string RibbonIdAdhocOptionNumberFormatMenu = "AdhocOptionNumberFormatMenu";
        public const string RibbonIdAdhocOptionNumberFormatCurrencyToggle = "AdhocOptionNumberFormatCurrencyToggle";
        public const string RibbonIdAdhocOptionNumberFormatPercentageToggle = "AdhocOptionNumberFormatPercentToggle";
        public const string RibbonIdAdhocOptionNumberFormatNumericToggle = "AdhocOptionNumberFormatNumericToggle";

        public const string RibbonIdAdhocOptionShowAlwaysToggle = "AdhocOptionShowAlwaysToggle";
        /// <summary>
        /// Most signal ids exist twice: this Press... set, and a Context... set whose values put
        /// Context in front of the same text. This keeps the controls of the two menus distinct.
        /// </summary>
        public const string RibbonIdPressPredictSignalsMenu = "PressPredictSignalsMenu";
        public const string RibbonIdPressSignalForAllLines = "PressSignalForAllLines";
        public const string RibbonIdPressSignalsForSelectedLines = "PressSignalsForSelectedLines";
        public const string RibbonIdPressHideSignals = "PressHideSignals";
        public const string RibbonIdPressResolveSignals = "PressResolveSignals";
        public const string RibbonIdPressSignalContext = "PressSignalContext";
        public const string RibbonIdPressHideSignalsSeparator = "PressHideSignalsSeparator";
        public const string RibbonIdPressResolveSignalsSeparator = "PressResolveSignalsSeparator";
        public const string RibbonIdContextPredictSignals = "ContextPredictSignals";
        public const string RibbonIdContextPressPredictSignalsMenu = "ContextPressPredictSignalsMenu";
        public const string RibbonIdContextPressSignalForAllLines = "ContextPressSignalForAllLines";
        public const string RibbonIdContextPressSignalsForSelectedLines = "ContextPressSignalsForSelectedLines";
        public const string RibbonIdContextPressHideSignals = "ContextPressHideSignals";
        public const string RibbonIdContextPressResolveSignals = "ContextPressResolveSignals";
        public const string RibbonIdContextPressSignalContext = "ContextPressSignalContext";
        public const string RibbonIdContextPressHideSignalsSeparator = "ContextPressHideSignalsSeparator";
        public const string RibbonIdContextPressResolveSignalsSeparator = "ContextPressResolveSignalsSeparator";
        public const string RibbonIdPressDataHistoryContextMenu = "PressDataHistoryContextMenu";

        /// <summary>
        /// The enable and disable ids each come at three scopes: workbook, worksheet and selection.
        /// </summary>
        public const string RibbonIdPressInCellDropDownGroup = "PressInCellDropDownGroup";
        public const string RibbonIdPressInCellDropDownBox = "PressInCellDropDownBox";
        public const string RibbonIdPressEnableInCellDropDownDataCellWorkbook = "PressEnableInCellDropDownDataCellWorkbook";
        public const string RibbonIdPressEnableInCellDropDownDataCellWorksheet = "PressEnableInCellDropDownDataCellWorksheet";
        public const string RibbonIdPressEnableInCellDropDownDataCellSelection = "PressEnableInCellDropDownDataCellSelection";
        public const string RibbonIdPressDisableInCellDropDownDataCellWorkbook = "PressDisableInCellDropDownDataCellWorkbook";
        public const string RibbonIdPressDisableInCellDropDownDataCellWorksheet = "PressDisableInCellDropDownDataCellWorksheet";
        public const string RibbonIdPressDisableInCellDropDownDataCellSelection = "PressDisableInCellDropDownDataCellSelection";
        public const string RibbonIdPressAssignmentsFilter = "PressAssignmentsFilter";
        public const string RibbonIdPressAllFilter = "PressAllFilter";
        public const string RibbonIdPressUnassignedFilter = "PressUnassignedFilter";
        public const string RibbonIdPressManageCommentsHighlightColour = "PressManageCommentsHighlightColour";

        //Information Warning group 
        public const string RibbonIdInfoMsg1 = "InfoMsg1";
        public const string RibbonIdInfoMsg2 = "InfoMsg2";
        public const string RibbonIdInfoMsg3 = "InfoMsg3";

        public const string RibbonIdSelectedTenant = "SelectedTenant";
        public const string RibbonIdTenantDropdown = "TenantDropdown";

        public const string RibbonIdInfoSeparator1 = "InfoSeparator1";

        /// <summary>
        /// The value starts with a lowercase b ("boxInfoWarning"), unlike the other values in this
        /// class.
        /// </summary>
        public const string RibbonIdBoxInfoWarning = "boxInfoWarning";
        public const string RibbonIdInfoWarning = "InfoWarning";
        public const string RibbonIdPressInfoWarningMore = "PressInfoWarningMore";
        public const string RibbonIdInfoWarningSeparator = "InfoWarningSeparator";

        public const string RibbonIdPressInfoEnableApiLoggingDropdown = "PressInfoEnableApiLoggingDropdown";
        public const string RibbonIdPressInfoEnableDebugLoggingDropdown = "PressInfoEnableDebugLoggingDropdown";
        public const string RibbonIdPressGoToSourceSignalContext = "PressGoToSourceSignalContext";

        /// <summary>
        /// These are per-instance flags, so each Ribbon object keeps its own pair, unlike the
        /// static signal state below.
        /// </summary>
        private bool m_EnableHideSignalsOption;
        private bool m_EnableResolveSignalsOption;
        /// <summary>
        /// This field is static, so a single stored value is shared by all Ribbon instances rather
        /// than held per object.
        /// </summary>
        private static PredictSignalsState m_StoredPredictSignalState;

        #region "Helpers"

        /// <summary>
        /// Walks from the sheet's content to its formatted-report UI ranges and returns their
        /// options. The result is null when no content is found, when the content is of any other
        /// type, or when the report has no UI ranges, so callers must allow for null. The default
        /// null sheet is passed on unchanged to GetNeonSheetContent.
        /// </summary>
        public static Dictionary<string, object> ExtractOptions(Worksheet oSheet = null)
        {
            // Starts as null, so each path that does not reach the assignment below returns null.
            Dictionary<string, object> dicOptions = null;
            WorksheetContent oContent = GetNeonSheetContent(oSheet);

            if (oContent.IsNull())
            {
                return dicOptions;
            }
            // Both the content type and the UI ranges are checked. GetReportingContent is reached
            // only after the type test succeeds, because && stops at the first false operand.
            if (oContent.m_eType == WorksheetContentTypes.FormattedReport && oContent.GetReportingContent().m_oUIRanges.NotNull())
            {
                dicOptions = oContent.GetReportingContent().m_oUIRanges.options;
            }
            return dicOptions;
        }

        /// <summary>
        /// Gives visibility only for a formatted report whose current report is present and is
        /// neither a select nor a snapshot, and then only when the enablePredict option is true.
        /// ReadPredictOptions is given a null sheet, so the options come from whatever content
        /// ExtractOptions resolves for null.
        /// </summary>
        internal static bool GetVisiblityForSignalsMenu(WorksheetContentTypes eSheetContentType)
        {
            
            bool bEnablePredictFromReportOptions = false;
            bool bEnableAllLinesFromReportOptions = false;
            bool bMenuVisibility = false;

            // The sheet type comes from the caller, while the report checks use the global current
            // report. The chain short-circuits, so IsSelect and IsSnapshot run only after the null
            // test passes.
            if (eSheetContentType == WorksheetContentTypes.FormattedReport &&
            !NeonGlobals.currentReport.IsNull() && !NeonGlobals.currentReport.IsSelect() && !NeonGlobals.currentReport.IsSnapshot())
            {
                // Both flags are filled, but only the predict flag decides the result. For
                // example, with enablePredict true and enableSignalForAllLines false, the menu is
                // shown.
                ReadPredictOptions(null, ref bEnablePredictFromReportOptions, ref bEnableAllLinesFromReportOptions);
                bMenuVisibility = bEnablePredictFromReportOptions;
            }
            return bMenuVisibility;
        }

        /// <summary>
        /// Uses the same report conditions as the menu but decides by data rather than options. It
        /// returns true only when the global report ranges already hold at least one signal.
        /// </summary>
        internal static bool GetVisiblityForSignalsContext(WorksheetContentTypes eSheetContentType)
        {
            bool bSignalContextMenuVisibility = false;
            if (eSheetContentType == WorksheetContentTypes.FormattedReport &&
           !NeonGlobals.currentReport.IsNull() && !NeonGlobals.currentReport.IsSelect()
           && !NeonGlobals.currentReport.IsSnapshot())
            {
                // For example, three stored signals give true, while an empty Signals collection
                // gives false even when prediction is enabled.
                bSignalContextMenuVisibility = (NeonGlobals.reportExcelRanges.Signals.Count > 0);
            }
            return bSignalContextMenuVisibility;
        }

        /// <summary>
        /// Fills two flags from the sheet's report options through ref parameters, so one call
        /// yields both values. Each key is read with false as the fallback value.
        /// </summary>
        private static void ReadPredictOptions(Worksheet oSheet, ref bool bEnablePredict, ref bool bEnableAllLines)
        {
            // This is null for sheets that are not formatted reports with UI ranges, and the two
            // GetOption calls below are then made on that null.
            Dictionary<string, object> options = ExtractOptions(oSheet);
            bEnablePredict = options.GetOption("enablePredict", false);
            bEnableAllLines = options.GetOption("enableSignalForAllLines", false);
        }

        /// <summary>
        /// Toggles the enableSignalForAllLines entry in the options resolved for a null sheet. It
        /// requires a formatted report with UI ranges; otherwise ExtractOptions returns null and
        /// the indexer assignment throws NullReferenceException.
        /// </summary>
        internal static void ChangeHideSignalState()
        {
            Dictionary<string, object> options = ExtractOptions(null);
            // Reads with a false fallback and stores the negation, so a missing key becomes true,
            // true becomes false, and false becomes true. Two calls restore a stored value, but a
            // key that was missing ends up stored as false.
            options["enableSignalForAllLines"] = !(options.GetOption("enableSignalForAllLines", false));
        }

        /// <summary>
        /// Collects the sheet row number of every row in the current selection, across all of its
        /// areas, and passes that list to GetPredictSignalsForReport.
        /// </summary>
        internal static void GetSelectedLinesSignalsHandler()
        {
            // The as cast gives null when the selection is not a cell range, such as a chart or
            // shape, and the address call below needs a range.
            Excel.Range selectedCells = NeonGlobals.excelApplication.Selection as Excel.Range;
            // Rows are appended as found with no duplicate check. For "$A$2:$B$3,$D$3" the list
            // becomes 2, 3, 3.
            List<int> distinctRows = new List<int>();
            // With the optional arguments left as Type.Missing, Excel's defaults give absolute A1
            // references such as "$A$1:$B$3,$D$5". Splitting on commas yields one string per
            // selected area, two in that example.
            string[] rangeAddress = selectedCells.get_AddressLocal(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Split(',');

            // Each area string is resolved again against the active sheet rather than read from
            // the selection object.
            for (int i = 0; i < rangeAddress.Length; i++)
            {
                // Rows enumerates one Range per row of the area, so "$B$4:$C$6" yields three items
                // even though it spans two columns.
                foreach (Excel.Range selectedCell in NeonGlobals.excelApplication.ActiveSheet.Range[rangeAddress[i]].Rows)
                {
                    // Row is the absolute sheet row of that row range: 4, 5 and 6 in the example
                    // above.
                    int rowNumber = selectedCell.Row;
                    distinctRows.Add(rowNumber);
                }
            }
            // The list keeps selection order, area by area, and may hold repeated rows.
            GetPredictSignalsForReport(distinctRows);
        }

        #endregion
    }
}
