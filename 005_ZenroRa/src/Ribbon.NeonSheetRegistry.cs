/*
 * Keeps a registry of the add-in's Excel worksheets and answers the ribbon's enable, tooltip and
 * task queries. Each worksheet record can carry four getter and setter delegates that read and
 * write its ranges and UI object in shared NeonGlobals fields, so the record holds no sheet state
 * itself. Lookups scan the list in insertion order and return the first match. RefreshModels and
 * the Open methods write the same globals: the server model list and selected index, and the model
 * UI object with its Excel ranges. The Open methods fill those in a fixed order: fetch the object,
 * convert it to ranges, then populate the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using Newtonsoft.Json;
using RestSharp.Extensions;
using NorvoNor;
using NorvoNor.UiApi;
using TreeNode = System.Windows.Forms.TreeNode;
using Label = System.Windows.Forms.Label;

using NeonFormula = NorvoNor.NeonFormula;
using NumericUpDown = System.Windows.Forms.NumericUpDown;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using Button = System.Windows.Forms.Button;
using UiObject = ZenroRa.UiApi.UiObject;
using ModelSetupDesign = ZenroRa.UiApi.ModelSetupDesign;
using UiConstants = ZenroRa.UiApi.UiConstants;

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {
        #region refresh models and views
        /// <summary>
        /// Reloads the model list from the server and picks the model whose m_sName equals
        /// sModel2Select exactly. For example, with models [A, B, C], asking for "B" sets index 1
        /// and passes modelFound true. Asking for "D" falls back to index 0, clears the ad hoc
        /// sheet and passes false. With no name given, index 0 is chosen and the ad hoc sheet is
        /// left alone.
        /// </summary>
        public static void RefreshModels(string sModel2Select = null)
        {
            NeonGlobals.currentModels = ModelSetupDesign.GetModels( 
                NeonGlobals.serverUrl, NeonGlobals.authToken, false) ;
            bool modelFound = false;
            // The search is skipped for a null or empty name, so modelFound stays false and the
            // fallback below applies.
            if (!string.IsNullOrEmpty(sModel2Select))
            {
                for (int i = 0; i < NeonGlobals.currentModels.Count; i++)
                {
                    if (NeonGlobals.currentModels[i].m_sName == sModel2Select)
                    {
                        modelFound = true;
                        NeonGlobals.currentModelIndex = i;
                        break;
                    }
                }
            }
            if (!modelFound)
            {
                // Index 0 is set even when the fetched list is empty, so readers of
                // currentModelIndex must check the list count themselves.
                NeonGlobals.currentModelIndex = 0;
                if (!string.IsNullOrEmpty(sModel2Select))
                {
                    // The ad hoc sheet is cleared only when a named model was requested but is no
                    // longer in the list.
                    Ribbon.ClearAdhocSheet();
                }
            }
            // RefreshViews runs on both paths and is told whether the requested model was kept,
            // along with the current view-design state.
            RefreshViews(modelFound, IsViewDesign());
        }

        /// <summary>
        /// Resets the shared ad hoc analysis state (sub-menu, UI object, ranges) before touching
        /// Excel, so it is reset even when no ad hoc worksheet exists.
        /// </summary>
        public static void ClearAdhocSheet()
        {
            NeonGlobals.interactiveAnalysisSubMenu = "";
            NeonGlobals.analysisObject = new UiObject();
            NeonGlobals.analysisExcelRanges = null;
            // getWorkSheet is first called with false, and the cells are cleared through a call
            // with true only when that first call returns a sheet.
            if (getWorkSheet(Ribbon.NeonSheetIDs.SheetIdAdhoc, false) != null)
            {
                getWorkSheet(Ribbon.NeonSheetIDs.SheetIdAdhoc, true).Cells.Clear();
            }
        }
        #endregion refresh models and views

        #region helper functions
        /// <summary>
        /// Every path returns an empty string: the three listed dropdowns set it explicitly, and
        /// other controls keep the initial value. An exception while reading the control id also
        /// yields an empty string rather than reaching Office.
        /// </summary>
        public string GetScreentip(IRibbonControl control)
        {

            try
            {
                var controlId = control.Id ;
                var toolTip = "" ;
                switch (controlId)
                {
                    case RibbonIdRepositoryCustomDropdown:
                    case RibbonIdComprehensiveZoomInDropdown:
                    case RibbonIdComprehensiveZoomOutDropdown:
                        toolTip = "" ;
                        break;
                }

                return toolTip ;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetSupertipDisabled(IRibbonControl control, int iDummyParameter)
        {
            return "";
        }

        /// <summary>
        /// Public getter with an internal setter: any caller can read the stored context, but only
        /// this assembly can assign it.
        /// </summary>
        public static SynchronizationContext SyncContext { get; internal set; }

        #region signals ribbons

        public bool GetSignalsEnable(IRibbonControl control)
        {
        
            bool enabled =true;
            string controlId = control.Id;
            if (controlId == RibbonIdPressSignalForAllLines ||
                controlId == RibbonIdPressSignalsForSelectedLines ||
                controlId == RibbonIdPressHideSignals ||
                controlId == RibbonIdPressResolveSignals  ||
                controlId == RibbonIdPressSignalContext
                    )
                return enabled;

            return enabled;
        }
        #endregion signals ribbons




        /// <summary>
        /// Ribbon callback that forwards the control id, so the same rule can be queried from code
        /// that has only an id string.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            return GetEnabledEx(control.Id);
        }

        /// <summary>
        /// Every control is enabled except one case. The model selector is disabled while the ad
        /// hoc view design sub-menu is the current selection.
        /// </summary>
        public bool GetEnabledEx(string controlId)
        {
            bool bEnabled = true;
            if (controlId == RibbonIdSelectModel && NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
            {
                bEnabled = false;
            }
            return bEnabled;
        }

        /// <summary>
        /// Both the ribbon signal buttons and their context-menu twins trigger the same
        /// invalidation. Any other control id falls through the switch with no effect.
        /// </summary>
        public void SetEnabledControls(String controlId)
        {
            switch (controlId)
            {
                case RibbonIdPressSignalForAllLines:
                case RibbonIdPressSignalsForSelectedLines:
                case RibbonIdPressHideSignals:
                case RibbonIdPressResolveSignals:
                case RibbonIdPressSignalContext:
                case RibbonIdContextPressSignalForAllLines:
                case RibbonIdContextPressSignalsForSelectedLines:
                case RibbonIdContextPressHideSignals:
                case RibbonIdContextPressResolveSignals:
                case RibbonIdContextPressSignalContext:
                    InvalidateSignalsControl();
                    break;
            }
        }
        #endregion helper functions

        #region package sheet

        /// <summary>
        /// Maps a main task id to the subtask opened by default. The two analysis tasks map to
        /// their run subtasks, design-model and admin map to an empty string, and any other id
        /// throws, so callers passing free text must catch the exception.
        /// </summary>
        public static String GetDefaultSubtask4Task(String sMainTask)
        {
             switch (sMainTask)
             {
                 case RibbonIdAdhocAnalysis:
                    return RibbonIdRunAdhocView;

                case RibbonIdFormattedReport:
                    return RibbonIdRunFormattedReport;

                case RibbonIdDesignModel:
                    return "";

                case RibbonIdAdminApplication:
                    return "";

                default:
                    throw new Exception("GetDefaultSubtask4Task() - unknown task " + sMainTask);
             }
        }
        #endregion package sheet

        #region ribbon

        /// <summary>
        /// Static, so the single ribbon UI reference is shared by all Ribbon instances. It stays
        /// null until something assigns it.
        /// </summary>
        public static IRibbonUI ribbon = null;

        #endregion

        #region neon sheets

        /// <summary>
        /// Built once when the Ribbon type is initialised, so the registry below exists before any
        /// lookup method is reached.
        /// </summary>
        public static NeonSheets oNeonSheets = new NeonSheets();

        public class NeonSheets
        {
            /// <summary>
            /// Holds the base entries followed by the model-specific ones. Order matters because
            /// Lookup returns the first match.
            /// </summary>
            private List<NeonSheetInfo> m_listSheetInfo;

            public class NeonSheetInfo
            {
                public NeonSheetIDs m_eID;
                public String m_sSheetName;
                public String m_sTaskID;
                public String m_sSubtaskID;
                public String m_sApiId;

                public bool m_bSpecificSheet;

                /// <summary>
                /// These four delegate types let a sheet record read and write its Excel ranges and
                /// UI object without storing them.
                /// </summary>
                public delegate void SetExcelRangesEx(ExcelRanges oExcelRanges);

                public delegate ExcelRanges GetExcelRangesEx();

                public delegate void SetUiObjectEx(UiObject oUiObject);

                public delegate UiObject GetUiObjectEx();

                /// <summary>
                /// Stay null unless the constructor receives an accessor bundle, so callers must
                /// null-check before invoking them.
                /// </summary>
                public SetExcelRangesEx SetExcelRanges;
                public GetExcelRangesEx GetExcelRanges;
                public SetUiObjectEx SetUiObject;
                public GetUiObjectEx GetUiObject;


                public NeonSheetInfo(NeonSheetIDs eID, String sSheetName, String sTaskID, String sSubtaskID,
                    RangesAccessors oRangeAccessors, bool bSpecificSheet = false, String sApiId = "")
                {
                    m_eID = eID;
                    m_sSheetName = sSheetName;
                    m_sTaskID = sTaskID;
                    m_sSubtaskID = sSubtaskID;
                    m_bSpecificSheet = bSpecificSheet;
                    m_sApiId = sApiId;

                    // Only when IsNull reports a bundle are its four delegates copied across.
                    // Otherwise the fields keep their default null.
                    if (!oRangeAccessors.IsNull())
                    {
                        SetExcelRanges = oRangeAccessors.SetExcelRanges;
                        GetExcelRanges = oRangeAccessors.GetExcelRanges;
                        SetUiObject = oRangeAccessors.SetUiObject;
                        GetUiObject = oRangeAccessors.GetUiObject;
                    }
                }

                /// <summary>
                /// Groups the four accessors so a set of entries can share one bundle and the same
                /// backing globals.
                /// </summary>
                public class RangesAccessors
                {
                    public SetExcelRangesEx SetExcelRanges;
                    public GetExcelRangesEx GetExcelRanges;
                    public SetUiObjectEx SetUiObject;
                    public GetUiObjectEx GetUiObject;

                    public RangesAccessors()
                    {
                    }
                }
            }

            /// <summary>
            /// Every model-specific entry receives this one bundle, so all design sheets read and
            /// write the same NeonGlobals.modelExcelRanges and modelObject. Opening one design
            /// sheet replaces the data seen through the others.
            /// </summary>
            private NeonSheetInfo.RangesAccessors oModelRanges;
            private NeonSheetInfo.RangesAccessors oAdminRanges;
            private NeonSheetInfo.RangesAccessors oPredictSignalContextRange;
            private List<NeonSheetInfo> arModelSpecificTasks;



            /// <summary>
            /// Builds the three accessor bundles first, because the list entries capture them. The
            /// model-specific entries are then appended after the base list.
            /// </summary>
            public NeonSheets()
            {
                // designer ranges accessors
                oModelRanges = new NeonSheetInfo.RangesAccessors();
                oModelRanges.SetExcelRanges = (ExcelRanges oExcelRanges) => NeonGlobals.modelExcelRanges = oExcelRanges;
                oModelRanges.GetExcelRanges = () => NeonGlobals.modelExcelRanges;
                oModelRanges.SetUiObject = (UiObject oUiObject) => NeonGlobals.modelObject = oUiObject;
                oModelRanges.GetUiObject = () => NeonGlobals.modelObject;

                // admin ranges
                oAdminRanges = new NeonSheetInfo.RangesAccessors();
                oAdminRanges.SetExcelRanges = (ExcelRanges oExcelRanges) => NeonGlobals.adminExcelRanges = oExcelRanges;
                oAdminRanges.GetExcelRanges = () => NeonGlobals.adminExcelRanges;
                oAdminRanges.SetUiObject = (UiObject oUiObject) => NeonGlobals.adminObject = oUiObject;
                oAdminRanges.GetUiObject = () => NeonGlobals.adminObject;

                // predict signal context ranges
                oPredictSignalContextRange = new NeonSheetInfo.RangesAccessors() ;
                oPredictSignalContextRange.SetExcelRanges = (ExcelRanges oExcelRanges) =>
                    NeonGlobals.predictSignalContextExcelRange = oExcelRanges;
                oPredictSignalContextRange.GetExcelRanges = () => NeonGlobals.predictSignalContextExcelRange;
                oPredictSignalContextRange.SetUiObject = (UiObject oUiObject) =>
                    NeonGlobals.viewPredictSignalContextObject = oUiObject;
                oPredictSignalContextRange.GetUiObject = () => NeonGlobals.viewPredictSignalContextObject;
  
                // Seven base entries pass null accessors, and only the admin-user and
                // predict-signal-context entries carry bundles. "Manage" is registered twice, so
                // ByName("Manage") returns the SheetIdAdminApplication entry, which has no
                // accessors.
                m_listSheetInfo = new List<NeonSheetInfo>()
                {
                    new NeonSheetInfo(NeonSheetIDs.SheetIdAdhoc, "Analyze", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdAdminApplication, "Manage", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdDrillThrough, "DrillThrough", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdModel, "Model", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdReport, "Report", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdReportProperties, "ReportProperties", "", "", null),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdViewProperties, "ViewProperties", "", "", null),
                   
                    new NeonSheetInfo(NeonSheetIDs.SheetIdAdminUser, "Manage", RibbonIdAdminApplication, RibbonIdAdminUser, oAdminRanges),
                    new NeonSheetInfo(NeonSheetIDs.SheetIdPredictSignalContext, "PredictSignalContext", "", "", 
                        oPredictSignalContextRange),
                };


                // Must run after m_listSheetInfo is assigned. The method appends to that list and
                // adds nothing if it is null.
                AddModelSpecificSheetInfo(oModelRanges);
            }

            /// <summary>
            /// Creates the design-model entries, each flagged as a specific sheet. They are kept
            /// separately in arModelSpecificTasks for BySubtask and also appended to the main list.
            /// </summary>
            private void AddModelSpecificSheetInfo(NeonSheetInfo.RangesAccessors oModelRanges)
            {
                if (!m_listSheetInfo.IsNull())
                {
                    bool bSpecificSheet = true;
                    arModelSpecificTasks = new List<NeonSheetInfo>()
                    {
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelSetup, "Setup", RibbonIdDesignModel, RibbonIdDesignModelSetup,
                        oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelMap, "Map",
                        RibbonIdDesignModel, RibbonIdDesignModelMap, oModelRanges, bSpecificSheet, "Map"),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelDimension, "Dimension",
                        RibbonIdDesignModel, RibbonIdDesignModelDimension,  oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelAttribute, "Attribute", RibbonIdDesignModel, 
                        RibbonIdDesignModelAttribute, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelFormula, "Formula", RibbonIdDesignModel, 
                        RibbonIdDesignModelFormula, oModelRanges, bSpecificSheet, "Formula"),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelImportExportData, "ImportExportData", 
                        RibbonIdDesignModel, RibbonIdModelImportExportData, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelScope, "Scope", RibbonIdDesignModel, RibbonIdDesignModelScope,
                            oModelRanges, bSpecificSheet, "Scope"),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelCalculation, "Calculation", RibbonIdDesignModel, 
                        RibbonIdDesignModelCalculation, oModelRanges, bSpecificSheet, UiConstants.UISHEET_CALCULATION),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelValidation, "Validation", RibbonIdDesignModel, 
                        RibbonIdDesignModelValidation, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelLookup, "Lookup", RibbonIdDesignModel, 
                        RibbonIdDesignModelLookup, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelVariables, "Variables", RibbonIdDesignModel, 
                        RibbonIdDesignModelVariables, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdVariables, "VariablesManagement", 
                        RibbonIdDesignModel, RibbonIdDesignVariables, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelLocking, "Locking",  
                        RibbonIdDesignModel, RibbonIdDesignModelLocking, oModelRanges, bSpecificSheet),


                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelSourceDataLoad, RibbonIdSourceDataLoad,
                            RibbonIdDesignModel, RibbonIdSourceDataLoad, oModelRanges, bSpecificSheet),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelSourceModelMap, "SourceMap",
                            RibbonIdDesignModel, RibbonIdSourceModelMap, oModelRanges, bSpecificSheet, "SourceMap"),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelSourceModelSetup, "SourceModel",
                            RibbonIdDesignModel, RibbonIdSourceModelSetup, oModelRanges, bSpecificSheet, "SourceModel"),
                        new NeonSheetInfo(NeonSheetIDs.SheetIdModelData, "Data",
                            RibbonIdDesignModel, RibbonIdDesignModelData, oModelRanges, bSpecificSheet),

                    };


                    // Appending places these entries after the base ones, so a name or id shared
                    // with a base entry would resolve to the base entry.
                    m_listSheetInfo.AddRange(arModelSpecificTasks);
                }
            }

            /// <summary>
            /// Exact string match on the API id, returning the first match in list order or null.
            /// </summary>
            public NeonSheetInfo ByAPI(String sApiId)
            {
                return Lookup(item => item.m_sApiId == sApiId);
            }

            public NeonSheetInfo ById(NeonSheetIDs eSheetId)
            {
                return Lookup(item => item.m_eID == eSheetId);
            }

            public NeonSheetInfo ByName(String sSheetName)
            {
                return Lookup(item => item.m_sSheetName == sSheetName);
            }

            /// <summary>
            /// Blank or whitespace subtasks return null at once, so the base entries with empty
            /// subtask ids are never returned here.
            /// </summary>
            public NeonSheetInfo BySubtask(String sSubtask)
            {
                if (string.IsNullOrWhiteSpace(sSubtask))
                    return null;
                else
                {
                    // The specific-sheet branch is taken only when the subtask belongs to a
                    // design-model entry and separate model tabs are enabled. Otherwise only
                    // non-specific entries are searched.
                    if (arModelSpecificTasks.Where(x => x.m_sSubtaskID == sSubtask).Count() > 0
                        && NeonGlobals.IsModelSeparateTabsEnabled()
                        )
                    {
                        return Lookup(item =>
                            item.m_sSubtaskID == sSubtask && item.m_bSpecificSheet);

                    }
                    else
                        return Lookup(item =>
                            item.m_sSubtaskID == sSubtask && !item.m_bSpecificSheet);
                }
            }

            /// <summary>
            /// Returns the first entry satisfying the predicate, or null. Where never yields null,
            /// and Count walks the sequence before First takes the head.
            /// </summary>
            private NeonSheetInfo Lookup(Func<NeonSheetInfo, bool> funcBy)
            {
                var filter = m_listSheetInfo.Where(funcBy);
                return ((filter != null) && (filter.Count() > 0)) ? filter.First() : null;

            }
        }

        #endregion


     

    /// <summary>
    /// Static, so one sheet reference is shared by every Ribbon instance. It starts null.
    /// </summary>
    private static Worksheet m_oLastReportSheet = null;

        #region Open object
        /// <summary>
        /// Loads a named formula of a model from the server into the shared model globals. It
        /// converts the object to Excel ranges, then writes them to the grid and binds the
        /// worksheet. Each step reads the previous step's result, so the order cannot change.
        /// </summary>
        internal static void OpenModelFormula(String sName, String sModel)
        {
            NeonGlobals.modelObject = ModelFormulaDesigner.OpenModelFormula(NeonGlobals.serverUrl, NeonGlobals.authToken,
                    sName, sModel);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);

        }

        /// <summary>
        /// Same three-step load as OpenModelFormula, but for a model map. It overwrites the model
        /// globals that all design sheets share through oModelRanges.
        /// </summary>
        internal static void OpenModelMap(String sName, String sModel)
        {
            NeonGlobals.modelObject = ModelMapDesign.OpenModelMap(NeonGlobals.serverUrl, NeonGlobals.authToken,
                    sName, sModel);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);

        }

        /// <summary>
        /// Takes an arbitrary request dictionary instead of a name and model, then follows the same
        /// fetch, convert and populate sequence into the shared model globals.
        /// </summary>
        internal static void OpenHyperLinkApi(Dictionary<string, object> oRequestObject)
        {
            NeonGlobals.modelObject = HyperLinkApi.GetUiObjectByParams(NeonGlobals.serverUrl, NeonGlobals.authToken, oRequestObject);
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);

        }

        #endregion



        #region drill through worksheet
        /// <summary>
        /// Static and null until assigned, so its value persists across calls and Ribbon instances.
        /// </summary>
        private static Worksheet m_oDrillThroughOriginSheet = null;

        #endregion

        /// <summary>
        /// Static workbook reference shared by all Ribbon instances. It starts null.
        /// </summary>
        private static Workbook m_oNeonWorkbook = null;


    }

}
