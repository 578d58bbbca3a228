/*
 * Gathers the formula cells of a worksheet selection, each paired with its cell and a flag telling
 * whether the user picked it, and widens that set with related cells found elsewhere.
 * FindNeonFormulas is the entry point: it lists the selection's formulas, then appends cascade
 * cells whose model and dimension match cascade cells already chosen, then, when asked, appends
 * background POV data points whose dimension appears among a chosen formula's members, and last
 * normalizes members when reports were detected. Background POVs are looked up once per
 * BackgroundPOVInfo and reused, so a caller can pass the same instance to several calls. POV
 * entries added this way have no cell and are marked as not chosen by the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorvoNor.UiApi;
using Microsoft.Office.Interop.Excel;

namespace NorvoNor
{
    public class NeonFormulaInfo
    {
        /// <summary>
        /// Lazily holds the POV data points, so that repeated FindNeonFormulas calls sharing one
        /// instance scan for them only once.
        /// </summary>
        public class BackgroundPOVInfo
        {
            /// <summary>
            /// Set after the first lookup. An empty result also counts, so an empty list is not
            /// looked up again.
            /// </summary>
            private bool m_bInitialized;
            private List<UiDataPoint> m_listPOVs;
            private dynamic m_oSheet;

            public BackgroundPOVInfo(dynamic oSheet)
            {
                m_bInitialized = false;
                m_listPOVs = new List<UiDataPoint>();
                m_oSheet = oSheet;
            }

            /// <summary>
            /// The first call runs FindPOVCells and caches the list. Every later call returns that
            /// same list instance, so a change a caller makes to it is seen by every later caller.
            /// </summary>
            public List<UiDataPoint> GetPOVs()
            {
                if (!m_bInitialized)
                {
                    m_listPOVs = FindPOVCells(m_oSheet);
                    m_bInitialized = true;
                }

                return m_listPOVs;
            }
        }
        private UiDataPoint m_oNeonFormula;
        dynamic m_oCell;
        private bool m_bSelectedByUser = true;
        // Can't use Microsoft.Office.Interop.Excel.Range type because it locks the Excel app and interferes with tests

        public NeonFormulaInfo(UiDataPoint oNeonFormula, dynamic oCell, bool bSelectedByUser = true)
        {
            m_oNeonFormula = oNeonFormula;
            m_oCell = oCell;
            m_bSelectedByUser = bSelectedByUser;
        }

        public UiDataPoint NeonFormula
        {
            get
            {
                return m_oNeonFormula;
            }
        }

        /// <summary>
        /// Null for the background POV entries that AddBackgroundPOVCell adds, since those have no
        /// cell.
        /// </summary>
        public dynamic Range
        {
            get
            {
                return m_oCell;
            }
        }

        public string Value
        {
            get
            {
                // Background POV entries have no cell, so they read as an empty string instead of
                // calling GetFormulaValue.
                if (m_oCell != null)
                {
                    return NorvoNorCF.Get.GetFormulaValue(m_oCell);
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsSelectedByUser
        {
            get
            {
                return m_bSelectedByUser;
            }
        }

        /// <summary>
        /// Collects the POV data points from formula cells and from charts, inside its own progress
        /// scope.
        /// </summary>
        static private List<UiDataPoint> FindPOVCells(dynamic oSheet)
        {
            using (new ProgressScope(false, Properties.Resources.Progress_Title_FormulaManager_CollectingFormulas, false))
            {
                ProgressScope.UpdateSummary(Properties.Resources.NeonFormulaManager_ProgressUpdate_DetectingBackgroundPOV);

                List<UiDataPoint> arBackgroundPOVs = new List<UiDataPoint>();
                bool bDetectedReports = false;

                // The listing is asked for POV type, but each result is still checked with
                // GetFormulaType, so only POV entries are kept.
                foreach (NeonFormulaInfo oNeonFormula in NorvoNorCF.Get.ListNeonFormulas(null, UiDataPoint.Type.POV, out bDetectedReports))
                {
                    if (oNeonFormula.NeonFormula.GetFormulaType() == UiDataPoint.Type.POV)
                    {
                        arBackgroundPOVs.Add(oNeonFormula.NeonFormula);
                    }
                }

                // Chart POVs go after the cell POVs. The NotNull guard lets a missing chart list
                // leave the cell POVs unchanged.
                List<UiDataPoint> arChartBackgroundPOVs = ChartDataPOV.GetChartDataPOV();
                if (arChartBackgroundPOVs.NotNull())
                {
                    arBackgroundPOVs.AddRange(arChartBackgroundPOVs);
                }

                return arBackgroundPOVs;
            }
        }
        
        /// <summary>
        /// Returns the selection's formulas, widened by cascade cells and optionally by background
        /// POVs. The ref BackgroundPOVInfo carries the cached POV list in from the caller.
        /// </summary>
        public static List<NeonFormulaInfo> FindNeonFormulas(dynamic oSelection, UiDataPoint.Type eDataPointType, bool bDetectPOV, ref BackgroundPOVInfo oBPOVI)
        {
            List<NeonFormulaInfo> arNeonFormulas = new List<NeonFormulaInfo>();
            bool bDetectedReports = false;
            try
            {
                arNeonFormulas = NorvoNorCF.Get.ListNeonFormulas(oSelection, eDataPointType, out bDetectedReports);
            }
            catch (Exception ex)
            {
                // If listing fails, the error is logged and the empty list made above is returned,
                // so no cascade, POV or normalization step runs.
                Logger.Log(ex, LogLevel.Error);
                return arNeonFormulas;
            }
            
            // Find any cascaded cells which are within the currently selected dimension(s)
            DetectCascadingCells(arNeonFormulas, NorvoNorCF.Get.CellParent(oSelection));

            // oBPOVI must be non-null when bDetectPOV is true and the list holds a DataPoint or
            // Member formula, because DetectBackgroundPOV then calls GetPOVs on it.
            if (bDetectPOV)
            {
                // This runs after cascade detection, so the member keys of any added cascade cells
                // also feed the POV dimension map.
                DetectBackgroundPOV(arNeonFormulas, ref oBPOVI);
            }

            // Except in the scoreboard and Data Explorer grid scenario, we don't want to pull the
            // members from the UiDataPoint schema (used by EnumerateCellAddresses) because we don't support
            // partial members. Rather, we update/delete members based on the select cells alone. For example,
            // if someone makes a selection which would have added 100-999 to CostCenter but instead chose to
            // only modify 100-111, only 100-111 should be updated. If XL is refactored in the future to modalize
            // the Move Dimension capability, we definitely want to reexamine this.
            if (bDetectedReports)
            {
                // The data points are copied in list order, so index i here matches index i of
                // arNeonFormulas.
                List<UiDataPoint> listFormulas = new List<UiDataPoint>();
                arNeonFormulas.ForEach((oNeonFormula) =>
                {
                    listFormulas.Add(oNeonFormula.NeonFormula);
                });

                // NormalizeMembers takes the list by ref and may replace or resize it.
                AdhocAnalysisApi.NormalizeMembers(ref listFormulas, AdhocAnalysisApi.NormalizationOptions.UseTarget);
                
                // The results are paired back only when the count is unchanged, because the
                // pairing is done by index. If the count differs, the unnormalized list is
                // returned as it is.
                if (listFormulas.Count() == arNeonFormulas.Count())
                {
                    List<NeonFormulaInfo> newList = new List<NeonFormulaInfo>();
                    for (int i = 0; i < listFormulas.Count(); i++)
                    {
                        // Each normalized data point keeps the cell and the user-selected flag of
                        // the entry at the same index.
                        newList.Add(new NeonFormulaInfo(listFormulas[i], arNeonFormulas[i].Range, arNeonFormulas[i].IsSelectedByUser));
                    }

                    arNeonFormulas = newList;
                }
            }

            return arNeonFormulas;
        }

        /// <summary>
        /// Adds cascade cells that share a model and a selected dimension with a cascade cell
        /// already in the list. The new entries are appended to arNeonFormulas in place.
        /// </summary>
        static private void DetectCascadingCells(List<NeonFormulaInfo> arNeonFormulas, dynamic oSheet)
        {
            // When the cascading feature is off, the list is left unchanged.
            if (!NeonGlobals.IsNewCascadingEnabled())
            {
                return;
            }

            // Nothing is added unless the list already holds at least one cascade-type formula.
            if (arNeonFormulas.Any((oNeonFormula) =>
            {
                switch (oNeonFormula.NeonFormula.GetFormulaType())
                {
                    case UiDataPoint.Type.CascadeMember:
                    case UiDataPoint.Type.CascadeSubtotal:
                    case UiDataPoint.Type.CascadeSubtotalCaption:
                        return true;
                    default:
                        return false;
                }
            }))
            {
                // Map from model to the dimensions chosen through cascade cells. Only the three
                // cascade types add to it.
                Dictionary<string, HashSet<string>> mapCascadedModelDimensions = new Dictionary<string, HashSet<string>>();
                arNeonFormulas.ForEach((oNeonFormula) =>
                {
                    switch (oNeonFormula.NeonFormula.GetFormulaType())
                    {                    
                        case UiDataPoint.Type.CascadeMember:
                        case UiDataPoint.Type.CascadeSubtotal:
                        case UiDataPoint.Type.CascadeSubtotalCaption:
                            string sModel = oNeonFormula.NeonFormula.model;
                            HashSet<string> arSelectedDimensions = null;
                            if (mapCascadedModelDimensions.ContainsKey(sModel))
                            {
                                arSelectedDimensions = mapCascadedModelDimensions[sModel];
                            }
                            else
                            {
                                arSelectedDimensions = new HashSet<string>();
                                mapCascadedModelDimensions.Add(sModel, arSelectedDimensions);
                            }
                            // A cascade member contributes its own dimension. A subtotal or
                            // caption contributes every key of its members. For example, a
                            // subtotal whose members are keyed Entity and Account adds both.
                            if (oNeonFormula.NeonFormula.GetFormulaType() == UiDataPoint.Type.CascadeMember)
                            {
                                arSelectedDimensions.Add(oNeonFormula.NeonFormula.dimension);
                            }
                            else
                            {
                                oNeonFormula.NeonFormula.members.Keys.ToList().ForEach((sDimension) =>
                                {
                                    arSelectedDimensions.Add(sDimension);
                                });
                            }
                            break;
                    }
                });

                // Get any cascaded cells on the background
                List<NeonFormulaInfo> arCascadedCells = FindCascadeCells(oSheet);
                if (arCascadedCells != null)
                {
                    arCascadedCells.ForEach((oCascadedDimensionCell) =>
                    {
                        HashSet<string> listSelectedDimensions = null;
                        if (mapCascadedModelDimensions.ContainsKey(oCascadedDimensionCell.NeonFormula.model))
                        {
                            listSelectedDimensions = mapCascadedModelDimensions[oCascadedDimensionCell.NeonFormula.model];
                        }

                        if (listSelectedDimensions != null)
                        {
                            // A cascade cell matches by its dimension or, failing that, by its
                            // first member key. An empty members dictionary only gets the
                            // dimension test.
                            bool bDimensionMatches = listSelectedDimensions.Contains(oCascadedDimensionCell.NeonFormula.dimension);
                            if (!bDimensionMatches)
                            {
                                if (oCascadedDimensionCell.NeonFormula.members.Count > 0)
                                {
                                    bDimensionMatches = listSelectedDimensions.Contains(oCascadedDimensionCell.NeonFormula.members.First().Key);
                                }
                            }

                            if (bDimensionMatches)
                            {
                                // No duplicates
                                if (!arNeonFormulas.Any((oNeonFormula) =>
                                {
                                    // An entry counts as a duplicate only when its data point is
                                    // equal and its cell has the same A1 address. Entries appended
                                    // earlier in this loop also count.
                                    if (oNeonFormula.NeonFormula.Equals(oCascadedDimensionCell.NeonFormula))
                                    {
                                        // Address with missing optional arguments and A1 style
                                        // gives the absolute form, such as $B$4, on both sides of
                                        // the comparison.
                                        string sFormula = ((Range)oNeonFormula.Range).Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                                        if (sFormula == ((Range)oCascadedDimensionCell.Range).Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
                                        {
                                            return true;
                                        }
                                    }
                                    return false;
                                }))
                                {
                                    // Added with the constructor's default flag, so these cascade
                                    // cells count as chosen by the user.
                                    arNeonFormulas.Add(new NeonFormulaInfo(oCascadedDimensionCell.NeonFormula, oCascadedDimensionCell.Range));
                                }
                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Lists formulas of every type and keeps only the cascade-type entries, together with
        /// their cells.
        /// </summary>
        static private List<NeonFormulaInfo> FindCascadeCells(dynamic oSheet)
        {
            ProgressScope.UpdateSummary(Properties.Resources.NeonFormulaManager_ProgressUpdate_DetectingBackgroundPOV);

            List<NeonFormulaInfo> arBackgroundPOVs = new List<NeonFormulaInfo>();
            bool bDetectedReports = false;

            // The listing uses a null selection with Type.Any, and the type filter is done below.
            foreach (NeonFormulaInfo oNeonFormula in NorvoNorCF.Get.ListNeonFormulas(null, UiDataPoint.Type.Any, out bDetectedReports))
            {
                switch (oNeonFormula.NeonFormula.GetFormulaType())
                {
                    case UiDataPoint.Type.CascadeMember:
                    case UiDataPoint.Type.CascadeSubtotal:
                    case UiDataPoint.Type.CascadeSubtotalCaption:
                        arBackgroundPOVs.Add(oNeonFormula);
                        break;
                }
            }

            return arBackgroundPOVs;
        }

        /// <summary>
        /// Adds background POV entries whose model and dimension match the chosen formulas. The
        /// cached POV list is fetched only when the list has a DataPoint or Member formula.
        /// </summary>
        static public void DetectBackgroundPOV(List<NeonFormulaInfo> arNeonFormulas, ref BackgroundPOVInfo oBackgroundPOVInfo)
        {
            if (arNeonFormulas.Any((oNeonFormula) =>
            {
                UiDataPoint.Type eFormulaType = oNeonFormula.NeonFormula.GetFormulaType();
                if (eFormulaType == UiDataPoint.Type.DataPoint || eFormulaType == UiDataPoint.Type.Member)
                {
                    return true;
                }

                return false;
            }))
            {
                // Prepare a map of Model->SelectedDimensions
                Dictionary<string, HashSet<string>> mapSelectedModelDimensions = new Dictionary<string, HashSet<string>>();
                // The map takes the member keys of every entry of any type, not only the data
                // points and members that passed the check above.
                arNeonFormulas.ForEach((oNeonFormula) =>
                {
                    string sModel = oNeonFormula.NeonFormula.model;
                    HashSet<string> arSelectedDimensions = null;
                    if (mapSelectedModelDimensions.ContainsKey(sModel))
                    {
                        arSelectedDimensions = mapSelectedModelDimensions[sModel];
                    }
                    else
                    {
                        arSelectedDimensions = new HashSet<string>();
                        mapSelectedModelDimensions.Add(sModel, arSelectedDimensions);
                    }

                    oNeonFormula.NeonFormula.members.Keys.ToList().ForEach((sDimension) =>
                    {
                        arSelectedDimensions.Add(sDimension);
                    });
                });

                // Find any POVs which match the selected NeonFormulas
                List<UiDataPoint> arBackgroundPOVs = oBackgroundPOVInfo.GetPOVs();
                // Each POV is tried under its own model and then under each of its shared models,
                // so one POV can add several entries.
                if (arBackgroundPOVs != null)
                {
                    arBackgroundPOVs.ForEach((oPOVCell) =>
                    {
                        if (mapSelectedModelDimensions.ContainsKey(oPOVCell.model))
                        {
                            AddBackgroundPOVCell(arNeonFormulas, oPOVCell, mapSelectedModelDimensions[oPOVCell.model]);
                        }

                        if (oPOVCell.sharedModels.NotNull())
                        {
                            foreach (string sModel in oPOVCell.sharedModels)
                            {
                                if (mapSelectedModelDimensions.ContainsKey(sModel))
                                {
                                    // The model is set on a clone, not on oPOVCell, so the cached
                                    // POV in BackgroundPOVInfo keeps its own model for later
                                    // calls.
                                    UiDataPoint oPOVSharedCell = oPOVCell.Clone();
                                    oPOVSharedCell.model = sModel;
                                    AddBackgroundPOVCell(arNeonFormulas, oPOVSharedCell, mapSelectedModelDimensions[sModel]);
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The first member key of a POV is taken as its dimension. oPOVCell and every POV entry
        /// already in the list need at least one member, because First throws on an empty key
        /// collection.
        /// </summary>
        static private void AddBackgroundPOVCell(List<NeonFormulaInfo> arNeonFormulas, UiDataPoint oPOVCell, HashSet<string> arSelectedDimensions)
        {
            // For example, if a selected Plan data point has members keyed Account and Entity, a
            // Plan POV whose first key is Entity passes this test.
            if (arSelectedDimensions != null && arSelectedDimensions.Contains(oPOVCell.members.Keys.First()))
            {
                // No duplicates
                if (!arNeonFormulas.Any((oNeonFormula) =>
                {
                    // A POV entry already in the list with the same model and the same first key
                    // blocks the new one. This includes one the user selected, and one added
                    // earlier in this call.
                    return oNeonFormula.NeonFormula.model == oPOVCell.model
                        && oNeonFormula.NeonFormula.GetFormulaType() == UiDataPoint.Type.POV
                        && oNeonFormula.NeonFormula.members.Keys.First() == oPOVCell.members.Keys.First();
                }))
                {
                    // Added with no cell and marked as not chosen by the user, so Value returns an
                    // empty string for it.
                    arNeonFormulas.Add(new NeonFormulaInfo(oPOVCell, null, false));
                }
            }
        }

        /// <summary>
        /// Reports whether a cell's value parses as a formula reference, and passes out the parsed
        /// data point.
        /// </summary>
        public static bool IsFormulaReferenceCell(Range oCell, out UiDataPoint oFormulaReference)
        {
            // Cleared first, so an empty cell returns false with a null reference.
            oFormulaReference = null;

            if (oCell.Value2 == null)
            {
                return false;
            }

            // The raw Value2 is parsed as text. When the result fails IsNull, the out value still
            // holds what FromFormulaReference returned.
            oFormulaReference = UiDataPoint.FromFormulaReference(oCell.Value2.ToString());

            if (oFormulaReference.IsNull())
            {
                return false;
            }

            return true; 
        }
    }
}
