/*
 * Holds the add-in's shared session state as static members: the Excel application, the ribbon
 * task and subtask selections, one UI design object and one ExcelRanges set per task, and the
 * loaded model, view and report lists, each with an index into it. ChangeCurrentView and
 * ChangeCurrentReport reload those lists from the server when connected, or build one-entry local
 * lists when not. They then set the index through the Get*Index lookups, which return -1 when
 * nothing matches. worksheetUIObject and worksheetExcelRanges route to the sheet that
 * Ribbon.oNeonSheets has registered for currentSubMenuSelection, so the subtask must be set before
 * they are used. ResetOnDisconnect returns most of this state to its starting values, and the Is*
 * methods expose feature switches read from NorvoNor.NeonGlobals or from registry options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Windows;
using ZenroRa;
using RestSharp;
using Newtonsoft.Json;
using ZenroRa.RangeProcessor;
using NorvoNor;
using ZenroRa.UiApi;
using NorvoNor.UiApi;
using System.Runtime.InteropServices.ComTypes;
using ZenroRa.ReportDesignApi;
using SpotlightXL;
using static ZenroRa.Ribbon;
using static NorvoNor.UiApi.ModelSetupDesign;
using UiObject = ZenroRa.UiApi.UiObject;
using UiDataPoint = ZenroRa.UiApi.UiDataPoint;
using ModelSetupDesign = ZenroRa.UiApi.ModelSetupDesign;

namespace ZenroRa
{
    public class NeonGlobals
    {
        /// <summary>
        /// Application set through SetApplicationInstance; while it is null, excelApplication falls
        /// back to the add-in's own Application.
        /// </summary>
        static private Excel.Application _XLApplicationInstance;

        public static ExcelRangeObject m_oLastDropdownEnum;
        public static Excel.Range m_oLastDropdownRange;

        public static string currentMenuSelection = null;
        /// <summary>
        /// Set to null by ResetOnDisconnect and to an empty string by ResetTaskAndSubtask;
        /// IsViewDesignerMode, the lookup helpers and the worksheet routing properties compare it
        /// with subtask names such as "DesignAdhocView", so after either reset it matches none of
        /// them.
        /// </summary>
        public static string currentSubMenuSelection = null;
        public static string lastActionSelection = null;

        /// <summary>
        /// Default subtask for each ribbon task, computed once when the type initializes and
        /// computed again by ResetOnDisconnect.
        /// </summary>
        public static string adminSubMenu = Ribbon.GetDefaultSubtask4Task("AdminApplication");
        public static string interactiveAnalysisSubMenu = Ribbon.GetDefaultSubtask4Task("AdhocAnalysis");
        public static string formattedReportSubMenu = Ribbon.GetDefaultSubtask4Task("FormattedReport");
        public static string designModelSubMenu = Ribbon.GetDefaultSubtask4Task("DesignModel");

        // this object is the UI Design Object used for serialization
        public static UiObject analysisObject = new UiObject();
        public static UiObject analysisObjectBackup = null;
        public static UiObject viewPropertiesDesignObject = new UiObject();  // Ui object for Adhoc Analysis Design
        public static UiObject reportObject = new UiObject();
        public static UiObject reportPropertiesObject = new UiObject();  // this object is used for the report properties in the design mode
        public static UiObject modelObject = new UiObject();
        public static UiObject adminObject = new UiApi.UiObject();
        public static UiObject drillThroughObject = new UiObject();
        
        // the job of the module is to parse, maintain and process the excel range content of the UI design object
        public static ExcelRanges analysisExcelRanges = null;
        public static ExcelRanges reportExcelRanges = null;
        public static ExcelRanges modelExcelRanges = null;
        public static ExcelRanges designExcelRanges = null;
        public static ExcelRanges drillThroughExcelRanges = null;
        public static Dictionary<string, FormulaAttachentCell> formulaAttachmentCells = null;

        public static ExcelRanges designPropertiesExcelRanges = null;
        public static bool bReportDesignPropertiesMode = false;  // used to determine that report properties dialog box is open for design mode
        public static string m_sNewReportDesignDisplayOption = "";
        public static string m_sNewReportDesignEnableComments = "";
        public static ExcelRanges designViewPropertiesExcelRanges = null;
        public static bool bViewDesignPropertiesMode = false;  // used to determine that there are no saved lines and reconstruction is not required

        public static ExcelRanges adminExcelRanges = null;

        public static UiObject viewPredictSignalContextObject = new UiObject();
        public static ExcelRanges predictSignalContextExcelRange;

        public static Dictionary<string, object> cascadeRangeValues = new Dictionary<string, object>();


        public static string sLastDesignedReport = "";

        public static string m_sLastFormulaModel { get; set; } = null;

        public static bool IsViewDesignerMode { get { return currentSubMenuSelection == "DesignAdhocView"; } }

        public static Excel.Application excelApplication
        {
            get
            {
                if (_XLApplicationInstance != null)
                    return _XLApplicationInstance;

                return Globals.ThisAddIn.Application;
            }
        }

        public static bool IsApplicationReady()
        {
            return !NeonExtensions.IsNull(excelApplication) && excelApplication.Ready;
        }

        public static string serverUrl { get { return NorvoNor.NeonGlobals.serverUrl; } }

        public static string SSOUrl { get { return NorvoNor.NeonGlobals.SSOUrl; } }

        public static string authToken { get { return NorvoNor.NeonGlobals.authToken; } }

        public static string userName { get { return NorvoNor.NeonGlobals.userName; } }

        public static string userRole { get { return NorvoNor.NeonGlobals.userRole; } }

        public static string userRoleDescription { get { return NorvoNor.NeonGlobals.userRoleDescription; } }

        public static string userGroups { get { return NorvoNor.NeonGlobals.userGroups; } }

        public static List<string> accessRestrictions { get { return NorvoNor.NeonGlobals.accessRestrictions; } }

        public static bool userTenantAdmin { get { return NorvoNor.NeonGlobals.userTenantAdmin; } }

        public static bool userAttributes { get { return NorvoNor.NeonGlobals.userAttributes; } }

        public static List<string> tenants { get { return NorvoNor.NeonGlobals.tenants; } }

        public static string selectedTenant { get { return NorvoNor.NeonGlobals.selectedTenant; } }

        /// <summary>
        /// Indices into currentModels, currentReports and currentViews. The current* properties
        /// bounds-check them and yield null when they are out of range, so the -1 a failed lookup
        /// stores is tolerated.
        /// </summary>
        public static int currentModelIndex = 0;
        public static int currentReportIndex = 0;
        public static int currentViewIndex = 0;
        public static List<ModelSetupDesign.ModelInfo> currentModels = null;
        public static List<NorvoNor.UiApi.ReportObject> currentViews = null;
        public static List<NorvoNor.UiApi.ReportObject> currentReports = null;

        /// <summary>
        /// Drag source and drop target cells start at -1, the same value selectCellRow and
        /// selectCellColumn report when no range is selected.
        /// </summary>
        public static int dragCellRow = -1;
        public static int dragCellColumn = -1;
        public static int dropCellRow = -1;
        public static int dropCellColumn = -1;

        public static Excel._Chart chart1 = null;
        public static string chartName = null;

        public class NeonFormulaRange
        {
            public List<UiDataPoint> m_arFormulas;
            public int m_iColumnCount;

            /// <summary>
            /// Starts with an empty formula list and a column count of zero.
            /// </summary>
            public NeonFormulaRange()
            {
                m_arFormulas = new List<UiDataPoint>();
                m_iColumnCount = 0;
            }
        }

        /// <summary>
        /// Null whenever currentModelInfo is null, so a comparison with a requested model name
        /// counts "no model selected" as a different model.
        /// </summary>
        public static string currentModel { get { return currentModelInfo?.m_sName; } }

        /// <summary>
        /// Returns the model only when the list exists and 0 &lt;= currentModelIndex &lt; Count;
        /// with 2 models and an index of 2 or -1 it yields null instead of throwing.
        /// </summary>
        public static ModelSetupDesign.ModelInfo currentModelInfo { get { return currentModels != null && (currentModels.Count > currentModelIndex) && (currentModelIndex >= 0) ? currentModels[currentModelIndex] : null; } }

        /// <summary>
        /// Overrides the instance that excelApplication returns; passing null restores the add-in's
        /// own Application.
        /// </summary>
        public static void SetApplicationInstance(Excel.Application applicationInstance)
        {
            _XLApplicationInstance = applicationInstance;
        }

        /// <summary>
        /// Selects a view by id, or by name when the id is empty, reloading models and views only
        /// when needed, and always ends by setting currentViewIndex from the resulting list.
        /// </summary>
        public static void ChangeCurrentView(string sViewId, string sViewName, string sModel, bool bForceGetViews = false, bool bEsmView = false)
        {
            if (ServerConnectivity.IsConnected(false))
            {
                // Reloads when forced, when no views are loaded, when the model differs, when the
                // view is missing, or when there is no unique new/default view. Example: views of
                // model "A" are loaded and the call asks for "B"; currentModel != sModel, so this
                // block runs.
                if (bForceGetViews || NeonExtensions.IsNull(currentViews) || currentModel != sModel || GetViewIndex(sViewId, sViewName) < 0 || GetNewOrDefaultViewIndex() == -1)
                {
                    // The model list is fetched only when the requested name and ESM flag have no
                    // unique match in the current list.
                    if (GetModelIndex(sModel, bEsmView) < 0)
                        currentModels = ModelSetupDesign.GetModels(serverUrl, authToken, false);

                    // Keeps the previous model name before the index moves, so the check below can
                    // see a model switch.
                    string sCurrentModel = currentModel;
                    // Can become -1 when the fetched list still has no unique match; then no views
                    // are fetched and currentModelInfo returns null.
                    currentModelIndex = GetModelIndex(sModel, bEsmView);
                    if ((currentModelIndex >= 0) && (bForceGetViews || (sCurrentModel != currentModel) || GetViewIndex(sViewId, sViewName) < 0))
                        currentViews = UiApi.AdhocAnalysisApi.GetViews(serverUrl, authToken, currentModelInfo.m_sName, (currentSubMenuSelection == "DesignAdhocView"), bEsmView);
                }
            }
            else
            {
                // Offline, a view that is not found replaces both lists with single local entries
                // built from the arguments; the placeholder view carries only a name, so it is
                // found again only when sViewId is empty.
                if (GetViewIndex(sViewId, sViewName) < 0)
                {
                    currentModels = new List<ModelSetupDesign.ModelInfo>();
                    currentModels.Add(new ModelSetupDesign.ModelInfo(sModel, bEsmView));

                    currentViews = new List<NorvoNor.UiApi.ReportObject>();
                    NorvoNor.UiApi.ReportObject oReport = new NorvoNor.UiApi.ReportObject();
                    oReport.name = sViewName;
                    currentViews.Add(oReport);
                }
            }
            // Can be -1 when the view is still not found; currentView then returns null.
            currentViewIndex = GetViewIndex(sViewId, sViewName);
        }

        /// <summary>
        ///     In the Adhoc Analysis Development, when you first get views, you might not have a default view 
        /// </summary>
        public static void AddAndSelectDummyView(string sViewId, string sViewName, string sModel, bool bEsmView, Dictionary<string, object> @params)
        {
            // A different model replaces the model list with one entry and empties the view list,
            // so the dummy view becomes the only view.
            if (currentModel != sModel)
            {
                currentModels = new List<ModelSetupDesign.ModelInfo>();
                currentModels.Add(new ModelSetupDesign.ModelInfo(sModel, bEsmView));
                currentModelIndex = 0;

                // reset views
                currentViews = new List<NorvoNor.UiApi.ReportObject>();
            }

            NorvoNor.UiApi.ReportObject oView = new NorvoNor.UiApi.ReportObject();
            oView.id = sViewId;
            oView.name = sViewName;
            oView.type = bEsmView ? "EsmView" : "Adhoc";
            oView.@params = @params;
            // With the model unchanged, the view is appended to the existing currentViews, which
            // must therefore be non-null.
            currentViews.Add(oView);
            // The lookup returns the first match, so an earlier view with the same id, or the same
            // name when the id is empty, is selected instead of the one just added.
            currentViewIndex = GetViewIndex(sViewId, sViewName);
        }

        /// <summary>
        /// Selects a report by id, or by name when the id is empty, fetching the report list when
        /// needed. When nothing matches, it adds and selects an "Executive" placeholder.
        /// </summary>
        public static void ChangeCurrentReport(string sId, string sName, bool bForceGetReports = false)
        {
            if (ServerConnectivity.IsConnected(false))
            {
                // The fetch condition mirrors the view case: forced, no list, report not found, or
                // no unique new/select report.
                if (bForceGetReports || NeonExtensions.IsNull(currentReports) || GetReportIndex(sId, sName) < 0 || GetNewOrSelectReportIndex() == -1)
                    currentReports = ReportDesignApi.ReportDesignMethodApi.GetReports(serverUrl, authToken, currentSubMenuSelection == "DesignFormattedReport");

            }
            else
            {
                // Offline, a missing report replaces the list with one "Executive" entry holding
                // the given id and name, which the lookup below can then find.
                if (GetReportIndex(sId, sName) < 0)
                {
                    currentReports = new List<NorvoNor.UiApi.ReportObject>();
                    currentReports.Add(new NorvoNor.UiApi.ReportObject() { id = sId, name = sName, type = "Executive" });
                }
            }
            
            currentReportIndex = GetReportIndex(sId, sName);
            // If the lookup still fails, a placeholder is appended. This needs currentReports to
            // be non-null at this point.
            if (currentReportIndex < 0)
                AddAndSelectDummyReport(sId, sName, "Executive", null);
        }

        /// <summary>
        ///     In the Formmatted Report Development, when you first get reports, you might not have a New report 
        /// </summary>
        public static void AddAndSelectDummyReport(string sId, string sName, string sType, Dictionary<string, object> @params)
        {
            // Appends to currentReports, so the list must already exist.
            NorvoNor.UiApi.ReportObject oReport = new NorvoNor.UiApi.ReportObject();
            oReport.id = sId;
            oReport.name = sName;
            oReport.type = sType;
            oReport.@params = @params;
            currentReports.Add(oReport);
            // With an empty sId the lookup matches only by name and type "Executive", so a
            // placeholder of another type with no id leaves currentReportIndex at -1.
            currentReportIndex = GetReportIndex(sId, sName);
        }

        public static void SelectNewReport()
        {
            // Leaves currentReportIndex unchanged unless exactly one report qualifies.
            int iNewOrSelectReportIndex = GetNewOrSelectReportIndex();
            if (iNewOrSelectReportIndex != -1)
                currentReportIndex = iNewOrSelectReportIndex;
        }

        public static int GetNewOrSelectReportIndex()
        {
            if (!NeonExtensions.IsNull(currentReports))
            {
                // In report design mode the wanted report is the one marked new; otherwise it is
                // the one marked select. Exactly one must qualify: zero or two matches give -1.
                IEnumerable<NorvoNor.UiApi.ReportObject> reports = currentReports.Where(oReport => currentSubMenuSelection == "DesignFormattedReport" ? oReport.IsNew() : oReport.IsSelect());
                if (reports.Count() == 1)
                    return currentReports.IndexOf(reports.ToArray()[0]);
            }
            return -1;
        }

        public static int GetReportIndex(string sId, string sName)
        {
            if (!NeonExtensions.IsNull(currentReports))
            {
                // With no id and no name, the special new/select report is used instead of a
                // search; an empty list skips this and falls through to -1.
                if (string.IsNullOrEmpty(sId) && string.IsNullOrEmpty(sName) && currentReports.Count > 0)
                    return GetNewOrSelectReportIndex();

                // An id takes priority over the name. A name-only search also requires type
                // "Executive", so name "Q1" matches a report named "Q1" of type "Executive" but
                // not one of another type. The first match wins.
                IEnumerable<NorvoNor.UiApi.ReportObject> reports = currentReports.Where(oReport => (string.IsNullOrEmpty(sId) ? (oReport.name == sName && oReport.type == "Executive") : oReport.id == sId));
                if (reports.Count() > 0)
                    return currentReports.IndexOf(reports.ToArray()[0]);
            }
            return -1;
        }

        public static int GetNewOrDefaultViewIndex()
        {
            if (!NeonExtensions.IsNull(currentViews))
            {
                // In the view designer the wanted view is the one marked new; otherwise it is the
                // default. A unique match is required, so two default views give -1.
                IEnumerable<NorvoNor.UiApi.ReportObject> views = currentViews.Where(oView => (currentSubMenuSelection == "DesignAdhocView" ? oView.IsNew()  : oView.IsDefault()));
                if (views.Count() == 1)
                    return currentViews.IndexOf(views.ToArray()[0]);
            }
            return -1;
        }

        public static int GetViewIndex(string sViewId, string sViewName)
        {
            if (!NeonExtensions.IsNull(currentViews))
            {
                // With no id and no name, the new/default view is used.
                if (string.IsNullOrEmpty(sViewId) && string.IsNullOrEmpty(sViewName) && currentViews.Count > 0)
                    return GetNewOrDefaultViewIndex();

                // Unlike reports, a name-only search here applies no type filter, and the first
                // match wins.
                IEnumerable<NorvoNor.UiApi.ReportObject> views = currentViews.Where(oView => (string.IsNullOrEmpty(sViewId) ? oView.name == sViewName : oView.id == sViewId));
                if (views.Count() > 0)
                    return currentViews.IndexOf(views.ToArray()[0]);
            }
            return -1;
        }

        public static int GetModelIndex(string sName, bool bEsm)
        {
            if (!NeonExtensions.IsNull(currentModels))
            {
                // A blank or whitespace name selects the first model, provided the list is
                // non-empty.
                if (string.IsNullOrWhiteSpace(sName) && currentModels.Count > 0)
                    return 0;

                // Both name and ESM flag must match, and exactly one model must qualify; a
                // duplicated entry gives -1 rather than its first position.
                IEnumerable<ModelSetupDesign.ModelInfo> models = currentModels.Where(oModel => oModel.m_sName == sName && oModel.m_bEsmModel == bEsm);
                if (models.Count() == 1)
                    return currentModels.IndexOf(models.ToArray()[0]);
            }
            return -1;
        }

        /// <summary>
        /// Both accessors bounds-check their index and return null for a missing list or an
        /// out-of-range index instead of throwing.
        /// </summary>
        public static NorvoNor.UiApi.ReportObject currentReport { get { return ((currentReports != null) && (currentReportIndex >= 0) && (currentReports.Count > currentReportIndex) ? currentReports[currentReportIndex] : null); } }
        public static NorvoNor.UiApi.ReportObject currentView { get { return ((currentViews != null) && (currentViewIndex >= 0) && (currentViews.Count > currentViewIndex) ? currentViews[currentViewIndex] : null); } }

        /// <summary>
        ///     retrieve parameters for aux sheets that would be required if user programmatically navigates.  
        /// </summary>
        public static Dictionary<string, object> currentWorksheetUIDescriptor
        {
            get
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                // Reads identifying fields from the state of the current worksheet's UI object
                // according to the subtask. For example, "DesignModelMap" yields "name" and
                // "targetModel"; any subtask not listed yields an empty dictionary.
                if (currentSubMenuSelection == "DesignModelCalculation")
                {
                    dictionary.Add("name", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.name"));
                    dictionary.Add("model", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.model"));
                }
                else if (currentSubMenuSelection == "DesignModelFormula")
                {
                    dictionary.Add("name", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.name"));
                    dictionary.Add("model", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.model"));
                }
                else if (currentSubMenuSelection == "DesignModelMap")
                {
                    dictionary.Add("name", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.name"));
                    dictionary.Add("targetModel", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.targetModel"));
                }
                else if (currentSubMenuSelection == "SourceModelMap")
                {
                    dictionary.Add("name", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.name"));
                    dictionary.Add("sourceModel", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.sourceModel"));
                }
                else if (currentSubMenuSelection == "DesignModelSetup")
                {
                    dictionary.Add("name", NeonExtensions.GetJsonValue<string>(worksheetUIObject.state, "source.name"));
                }

                return dictionary;
            }
        }

        /// <summary>
        /// -1 whenever the current selection is not a cell range.
        /// </summary>
        public static int selectCellRow { get { int row = -1; if (clickCells != null) row = clickCells.Row; return row; } }
        public static int selectCellColumn { get { int column = -1; if (clickCells != null) column = clickCells.Column; return column; } }

        public static Excel.Range clickCells
        {
            get
            {
                Excel.Range cellObj = null;
                object selection = excelApplication.Selection;
                // Selection can be a non-range object, such as a shape or chart; in that case
                // clickCells returns null instead of throwing on the cast.
                if (selection is Excel.Range)
                {
                    cellObj = (Excel.Range)selection;
                }
                return cellObj;
            }
        }

        public static void ResetOnDisconnect()
        {
            // Task and subtask become null here, unlike ResetTaskAndSubtask, which sets them to
            // empty strings.
            currentMenuSelection = null;  // null sub and currentSubMenuSelection
            currentSubMenuSelection = null;
            lastActionSelection = null;

            // Default subtasks are recomputed so each task reopens on its default subtask after
            // reconnecting.
            interactiveAnalysisSubMenu = Ribbon.GetDefaultSubtask4Task("AdhocAnalysis");
            adminSubMenu = Ribbon.GetDefaultSubtask4Task("AdminApplication");
            formattedReportSubMenu = Ribbon.GetDefaultSubtask4Task("FormattedReport");
            designModelSubMenu = Ribbon.GetDefaultSubtask4Task("DesignModel");

            // Indices go back to 0 with the lists cleared; the current* accessors return null
            // until new lists are loaded.
            currentModels = null;
            currentModelIndex = 0;

            currentReports = null;
            currentReportIndex = 0;

            currentViews = null;
            currentViewIndex = 0;

            // Fresh design objects are created so no design from the previous connection is
            // carried into the next one.
            analysisObject = new UiObject();
            analysisObjectBackup = null;

            viewPropertiesDesignObject = new UiObject();
            reportObject = new UiObject();
            modelObject = new UiObject();
            adminObject = new UiObject();

            // Every range set named here is dropped; range sets and objects not named here keep
            // their contents.
            analysisExcelRanges = null;
            reportExcelRanges = null;
            modelExcelRanges = null;
            designExcelRanges = null;
            designPropertiesExcelRanges = null;
            designViewPropertiesExcelRanges = null;
            adminExcelRanges = null;

            bReportDesignPropertiesMode = false;
            bViewDesignPropertiesMode = false;

            currentReports = null;
        }

        /// <summary>
        /// Character used to split and join tenant lists.
        /// </summary>
        public static char GetTenantListSeparator() { return ','; }

        /// <summary>
        /// Display version text comes from the NorvoNor resource file.
        /// </summary>
        public static string GetVersion4Display() { return NorvoNor.Properties.Resources.NeonGlobals_GetVersion4Display; }

        /// <summary>
        /// These switches forward to NorvoNor.NeonGlobals on each call, so they reflect its current
        /// values rather than a copy.
        /// </summary>
        public static bool IsNewPOVFilterEnabled() { return NorvoNor.NeonGlobals.NewPOVFilterEnabled; }

        public static bool IsVariableManagementEnabled() { return NorvoNor.NeonGlobals.EnableVariableManagement; }

        public static bool IsVersionedHierarchyManagementEnabled() { return NorvoNor.NeonGlobals.EnableVersionedHierarchyManagement; }

        public static bool IsChunkingOptimizationEnabled() { return NorvoNor.NeonGlobals.EnableChunkingOptimization; }

        public static bool IsAxisQueryApiForEbrEnabled() { return NorvoNor.NeonGlobals.EnableAxisQueryApiForEbr; }

        public static bool IsModelSeparateTabsEnabled() { return NorvoNor.NeonGlobals.modelSeparateTabsEnabled; }

        public static bool IsAppJsonLoggingEnabled() { return NorvoNor.NeonGlobals.AppJsonLogging; }

        public static bool IsSaveWithoutRefreshEnabled() { return NorvoNor.NeonGlobals.saveWithoutRefreshEnabled; }

        public static bool IsExcelFormulaBasedSaveEnabled() { return NorvoNor.NeonGlobals.excelReportingSaveData; }

        public static bool IsExcelReportingDisplayBlankCellsWithZerosEnabled() { return NorvoNor.NeonGlobals.excelReportingDisplayBlankCellsWithZeros; }
        /// <summary>
        /// These switches read the registry-backed options declared below.
        /// </summary>
        public static bool IsAdhocFormattingRetentionEnabled() { return m_oAdhocFormattingRetention.IsTrue; }
        public static bool IsEnableDoubleQuoteEncoding4EBR() { return m_oEnableDoubleQuoteEncoding4EBR.IsTrue; }
        public static bool IsEnableCubeValueConversion() { return m_oEnableCubeValueConversion.IsTrue; }
        public static bool IsEnableZoomOptions() { return true; }
        /// <summary>
        /// A positive stored value is used as is; zero or a negative value falls back to 40000. For
        /// example, 25000 returns 25000, and 0 returns 40000.
        /// </summary>
        public static int GetAdhocChunkingTreshold() { int iChunking = m_oAdhocChunkingTreshold.Int; return (iChunking > 0) ? iChunking : 40000; }

        public static UiObject worksheetUIObject
        {
            get
            {
                // Routes to the sheet registered for the current subtask in Ribbon.oNeonSheets.
                Ribbon.NeonSheets.NeonSheetInfo oSheetInfo = Ribbon.oNeonSheets.BySubtask(currentSubMenuSelection);
                if (!NeonExtensions.IsNull(oSheetInfo))
                    return oSheetInfo.GetUiObject();

                // When no sheet is registered for the subtask, the getter returns modelObject
                // whatever the separate-tabs setting.
                return modelObject;
            }

            set
            {
                Ribbon.NeonSheets.NeonSheetInfo oSheetInfo = Ribbon.oNeonSheets.BySubtask(currentSubMenuSelection);
                // The setter writes to the registered sheet; otherwise it writes to modelObject
                // only when separate model tabs are off, and throws when they are on.
                if (!NeonExtensions.IsNull(oSheetInfo))
                    oSheetInfo.SetUiObject(value);
                else if (!IsModelSeparateTabsEnabled())
                    modelObject = value;
                else
                    throw new Exception(string.Format("worksheetUIObject.set() - wrong subtask {0}", currentSubMenuSelection));
            }
        }

        public static ExcelRanges worksheetExcelRanges
        {
            get
            {
                Ribbon.NeonSheets.NeonSheetInfo oSheetInfo = Ribbon.oNeonSheets.BySubtask(currentSubMenuSelection);
                // The range getter, unlike the object getter, throws when no sheet is registered
                // and separate model tabs are on.
                if (!NeonExtensions.IsNull(oSheetInfo))
                    return oSheetInfo.GetExcelRanges();
                else if (!IsModelSeparateTabsEnabled())
                    return modelExcelRanges;

                throw new Exception(string.Format("worksheetExcelRanges.get() - wrong subtask {0}", currentSubMenuSelection));
            }

            set
            {
                Ribbon.NeonSheets.NeonSheetInfo oSheetInfo = Ribbon.oNeonSheets.BySubtask(currentSubMenuSelection);
                // Same routing as the getter: the registered sheet first, then modelExcelRanges
                // only when separate tabs are off, and an exception otherwise.
                if (!NeonExtensions.IsNull(oSheetInfo))
                    oSheetInfo.SetExcelRanges(value);
                else if (!IsModelSeparateTabsEnabled())
                    modelExcelRanges = value;
                else
                    throw new Exception(string.Format("worksheetExcelRanges.set() - wrong subtask {0}", currentSubMenuSelection));
            }
        }

        public static bool requestAutoRetry { get; set; } = false;

        /// <summary>
        /// Each option is bound to its OptionsPersistence key when the type initializes;
        /// IsAdhocFormattingRetentionEnabled, IsEnableDoubleQuoteEncoding4EBR,
        /// IsEnableCubeValueConversion and GetAdhocChunkingTreshold read from these.
        /// </summary>
        static BooleanRegistryOption m_oEnableNewPOVFilter = new BooleanRegistryOption(OptionsPersistence.OptionKeys.NewPOVFilterEnabled);
        static BooleanRegistryOption m_oEnableVariableManagement = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableVariableManagement);
        static BooleanRegistryOption m_oEnableVersionedHierarchyManagement = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableVersionedHierarchyManagement);
        static BooleanRegistryOption m_oEnableChunkingOptimization = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableChunkingOptimization);
        static BooleanRegistryOption m_oEnabledAxisQueryApiForEbr = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableAxisQueryApiForEbr);
        static BooleanRegistryOption m_oModelSeparateTabsEnabled = new BooleanRegistryOption(OptionsPersistence.OptionKeys.ModelSeparateTabsEnabled);
        static BooleanRegistryOption m_oAppJsonLogging = new BooleanRegistryOption(OptionsPersistence.OptionKeys.ApplicationJSONLogging);
        static BooleanRegistryOption m_oAdhocFormattingRetention = new BooleanRegistryOption(OptionsPersistence.OptionKeys.AdhocFormattingRetentionEnabled);
        static BooleanRegistryOption m_oEnableDoubleQuoteEncoding4EBR = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableDoubleQuoteEncoding4EBR);
        static BooleanRegistryOption m_oEnableCubeValueConversion = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableCubeValueConversion);
        static BooleanRegistryOption m_oEnableZoomOptions = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EnableZoomOptions);
        static BooleanRegistryOption m_oAdhocChunkingTreshold = new BooleanRegistryOption(OptionsPersistence.OptionKeys.AdhocChunkingTreshold);
        public static BooleanRegistryOption m_oAdhocPropertiesShowAlways = new BooleanRegistryOption(OptionsPersistence.OptionKeys.AdhocPropertiesShowAlways);
        public static string sCurrentExcelSessionID = "";
        /// <summary>
        /// Created with a null argument when the type initializes.
        /// </summary>
        public static SheetChangedState m_oSheetChangedState = new SheetChangedState(null);
        public static string SpotlightFormulaTxt = "SpotlightXL.ExcelFormulas";

        public static void ResetTaskAndSubtask()
        {
            // Empty strings, not null, so code that tests the selection with string.IsNullOrEmpty
            // treats both resets alike.
            currentMenuSelection = "";
            currentSubMenuSelection = "";
        }

        /// <summary>
        /// The comparison ignores case, so "ADMIN" matches a restriction entry "admin". A null
        /// restriction list returns false instead of throwing.
        /// </summary>
        public static bool CheckAccessRestriction(string sAccessID) { return !NeonExtensions.IsNull(accessRestrictions) && accessRestrictions.Any(sAccess => String.Compare(sAccess, sAccessID, true) == 0); }
    }
}
