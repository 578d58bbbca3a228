/*
 * Writes the member selections edited in the formula manager back into the worksheet's formula
 * cells. UpdateSheetCells walks each non-cascaded dimension and its members and decides per member
 * whether its cells need rewriting. It then builds either a single value or a multiselect list,
 * normalized to codes in Excel formula mode, patches each formula cell's data point and hands it
 * to UpdateCell, which writes the formula and then a displayed value. NormalizeMember and
 * NormalizeMembers wrap one value or one list in a temporary single-dimension data point so
 * AdhocAnalysisApi.NormalizeMembers can convert it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Design;
using System.Windows.Forms;
using NorvoNor.UiApi;
using System.Linq.Expressions;
using System.Windows;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// True only when the attributes checkbox is enabled and show-attributes is off, so a
        /// disabled checkbox never causes attribute dimensions to be dropped.
        /// </summary>
        private bool IsAttributesCheckboxUnchecked()
        {
            return IsAttributesCheckboxEnabled() && !m_bShowAttributes;
        }

        private void UpdateSheetCells()
        {
            int iCount = 0;
            // The using declaration keeps the progress display open until the method returns, so
            // it spans all the loops below.
            using var progressScope = new ProgressScope(false, Properties.Resources.ProgressBar_FormulaManager_UpdatingCellsCaption, false);

            // Called before iterating; any dimension flagged Cascaded afterwards is left untouched
            // by this method.
            HandleCascadingDimensions();

            foreach (DimensionInfo dimInfo in m_mapDistinctDimensionMembers.Values)
            {
                if (dimInfo.Cascaded)
                {
                    continue;
                }

                // A hidden attribute dimension is treated like a skipped one, so its key is
                // removed from every formula cell of its members.
                bool bSkipAttrDim = dimInfo.m_bAttributeDim && IsAttributesCheckboxUnchecked();

                foreach (MemberData memberdata in dimInfo.m_arMembers)
                {
                    // When this is true the cell is still rewritten, but with this dimension's
                    // entry removed rather than set.
                    bool bUpdateCell = memberdata.SkipDimension || bSkipAttrDim;

                    // A member's cells are processed when shared models changed, when the
                    // save-data value changed while saving is enabled, when the member itself was
                    // updated, or when its dimension must be removed; otherwise they keep their
                    // current formulas.
                    if (m_bSharedModelsChanged || (IsSaveDataEnabled() && m_bSaveDataValueChanged) || memberdata.IsUpdated() || bUpdateCell)
                    {
                        string newValue = "";
                        List<MemberSelectorTreeDlg.SelectedMember> newValues = new();
                        bool bMultiselect = memberdata.IsMultiselect;
                        // A cell reference overrides any picked list: the value is read with
                        // MemberOnly display, the stored list is reset, and bMultiselect is read
                        // again so the branch below follows the member's state after the reset.
                        if (memberdata.IsNewValueCellRef(out _) == true)
                        {
                            newValue = memberdata.GetNewValue(true, MemberFilter.MemberDisplayOptions.MemberOnly);
                            memberdata.resetListCurrentValue();               /* since we don't need it (cell overrule this select),we reset it and to gain some memory? */
                            bMultiselect = memberdata.IsMultiselect;
                        }
                        else
                        {
                            if (bMultiselect)
                            {
                                newValues = memberdata.GetNewValues(true);
                            }
                            else
                            {
                                newValue = memberdata.GetNewValue(true, MemberFilter.MemberDisplayOptions.AsString);
                            }

                            // Only picked values are normalized to codes here; a cell-reference
                            // value is written exactly as read.
                            if (IsNeonExcelFormulaMode())
                            {
                                if (bMultiselect)
                                {
                                    newValues = NormalizeMembers(memberdata, newValues, AdhocAnalysisApi.NormalizationOptions.Code);
                                }
                                else
                                {
                                    newValue = NormalizeMember(memberdata, newValue, AdhocAnalysisApi.NormalizationOptions.Code);
                                }
                            }
                        }

                        foreach (MetadataLocation cellRange in memberdata.m_arCells)
                        {
                            dynamic oRg = cellRange.GetRange();
                            if (oRg != null)
                            {
                                UiDataPoint memberInfo = null;
                                // Ranges that do not resolve or are not formula cells are skipped
                                // and do not count toward the progress total.
                                if (NorvoNorCF.Get.IsFormulaCell(oRg, out memberInfo))
                                {
                                    if (bUpdateCell)
                                        memberInfo.members.Remove(dimInfo.m_sName);
                                    else
                                    {
                                        /* would like to move this to getNewValue or getNewValues, but I don't know all the logik, so I move it here */
                                        if (bMultiselect)
                                        {
                                            // An empty selection skips the whole cell, including
                                            // the shared models, the flags and the write, not just
                                            // the member entry.
                                            if (newValues.IsNull() || newValues.Count == 0)
                                                continue;
                                            // members keeps a string form of the list built with
                                            // the arguments true and 100, while selection keeps
                                            // the full list.
                                            memberInfo.members[dimInfo.m_sName] = MemberSelectorTreeDlg.SelectedMember.ToString(newValues, true, 100);
                                            memberInfo.selection = newValues;
                                        }
                                        else
                                        {
                                            if (String.IsNullOrEmpty(newValue))
                                                continue;
                                            // Clearing selection stops a single value from
                                            // carrying a previous multiselect list along with it.
                                            memberInfo.selection.Clear();
                                            memberInfo.members[dimInfo.m_sName] = newValue;
                                        }
                                    }

                                    // The cell's list is replaced only when shared models are
                                    // available; otherwise the list it already had is kept.
                                    GetSharedModels(ref memberInfo.sharedModels);
                                    // The POV exclusion flag is written only for ranges that allow
                                    // it, but the repeat, indent and inner-row flags are set on
                                    // every written cell.
                                    if (cellRange.IsExcludableFromPOVControl() == true)
                                    {
                                        memberInfo.SetExcludeFromPOV(dimInfo.m_sName, memberdata.GetExcludeFromPOV());
                                    }
                                    memberInfo.SetRepeatingDimension(dimInfo.RepeatDimension);
                                    memberInfo.SetIndentRow(dimInfo.IndentRowMembers);
                                    memberInfo.SetRemoveInnerBlockRows(dimInfo.RemoveInnerBlockRows);
                                    UpdateCell(oRg, memberInfo, m_textSaveDataValue.Text);
                                    // The counter rises once per written cell, so the summary text
                                    // changes at 100, 200 and so on.
                                    if (++iCount % 100 == 0)
                                    {
                                        ProgressScope.UpdateSummary(string.Format(Properties.Resources.ProgressBar_FormulaManager_UpdatingCellsProgress, iCount));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the formula first, then the shown value: Member and POV types show their current
        /// selection, and every other type shows the not-in-cache resource text.
        /// </summary>
        public static void UpdateCell(dynamic oFormulaCell, UiDataPoint oDataPoint, string sSaveData)
        {
            NorvoNorCF.Get.SetNeonFormula(oFormulaCell, oDataPoint, sSaveData);
            string newValue = Properties.Resources.NEON_Formula_Value_NotInCache;
            var formulaType = oDataPoint.GetFormulaType();
            if (formulaType == UiDataPoint.Type.Member || formulaType == UiDataPoint.Type.POV)
            {
                newValue = oDataPoint.GetSelection();
            }
            NorvoNorCF.Get.SetFormulaValue(oFormulaCell, newValue, oDataPoint.GetFormulaType());
        }

        string NormalizeMember(MemberData oMemberData, string sMember, AdhocAnalysisApi.NormalizationOptions eTargetDisplay)
        {
            // UseTarget is rejected because the check below reduces the target to a yes-or-no
            // choice of Code.
            if (eTargetDisplay == AdhocAnalysisApi.NormalizationOptions.UseTarget)
                throw new Exception("NeonFormulaManager.NormalizeMember() - eTargetDisplay is UseTarget");
            // If the member already uses the target display, the input comes back unchanged and no
            // API call is made.
            if (oMemberData.GetDisplayOption() == UiDataPoint.GetDisplayString(eTargetDisplay == AdhocAnalysisApi.NormalizationOptions.Code))
                return sMember;

            // Display and targetDisplay both carry the member's current option; the wanted display
            // is passed to the API separately.
            UiDataPoint oDataPoint = new()
            {
                model = m_sModel,
                display = oMemberData.GetDisplayOption(),
                targetDisplay = oMemberData.GetDisplayOption()
            };
            oDataPoint.SetType(UiDataPoint.Type.Member);
            string sDimName = oMemberData.GetDimension().m_sName;
            oDataPoint.members = new()
            {
                { sDimName, sMember }
            };

            List<UiDataPoint> OldListDataPoints = [oDataPoint];
            // The API can replace the list through ref; unless exactly one point comes back, the
            // original sMember is returned unnormalized.
            AdhocAnalysisApi.NormalizeMembers(ref OldListDataPoints, eTargetDisplay);
            // If we have one UiDataPoint, that means it is the same dimension and should have the normalized data.
            if (OldListDataPoints.Count() == 1)
            {
                oDataPoint = OldListDataPoints[0];
                sMember = oDataPoint.members[sDimName];
            }

            return sMember;
        }

        /// <summary>
        /// Works like NormalizeMember, but the list travels in selection and the members entry
        /// holds an empty string only to name the dimension.
        /// </summary>
        List<MemberSelectorTreeDlg.SelectedMember> NormalizeMembers(MemberData oMemberData, List<MemberSelectorTreeDlg.SelectedMember> listMembers, AdhocAnalysisApi.NormalizationOptions eTargetDisplay)
        {
            if (eTargetDisplay == AdhocAnalysisApi.NormalizationOptions.UseTarget)
                throw new Exception("NeonFormulaManager.NormalizeMember() - eTargetDisplay is UseTarget");
            if (oMemberData.GetDisplayOption() == UiDataPoint.GetDisplayString(eTargetDisplay == AdhocAnalysisApi.NormalizationOptions.Code))
                return listMembers;

            UiDataPoint oDataPoint = new()
            {
                model = m_sModel,
                display = oMemberData.GetDisplayOption(),
                targetDisplay = oMemberData.GetDisplayOption()
            };
            oDataPoint.SetType(UiDataPoint.Type.Member);
            string sDimName = oMemberData.GetDimension().m_sName;
            oDataPoint.members = new()
            {
                { sDimName, "" }
            };
            oDataPoint.selection = listMembers;

            List<UiDataPoint> OldListDataPoints = [oDataPoint];
            AdhocAnalysisApi.NormalizeMembers(ref OldListDataPoints, eTargetDisplay);
            // If we have one UiDataPoint, that means it is the same dimension and should have the normalized data.
            if (OldListDataPoints.Count() == 1)
            {
                oDataPoint = OldListDataPoints[0];
                // The normalized list is taken from selection; if the API returned any other
                // count, the caller's list is returned as given.
                listMembers = oDataPoint.selection;
            }

            return listMembers;
        }

        /// <summary>
        /// Normalizes the whole data point to codes before writing; if the API does not return
        /// exactly one point, the original point is written as it was.
        /// </summary>
        public static void Normalize2CodeAndSetRangeNeonFormula(dynamic oFormulaCell, UiDataPoint oDataPoint, string sSaveData)
        {
            List<UiDataPoint> OldListDataPoints = [oDataPoint];
            AdhocAnalysisApi.NormalizeMembers(ref OldListDataPoints, AdhocAnalysisApi.NormalizationOptions.Code);
            // If we have one UiDataPoint, that means it is the same dimension and should have the normalized data.
            if (OldListDataPoints.Count() == 1)
            {
                oDataPoint = OldListDataPoints[0];
            }

            UpdateCell(oFormulaCell, oDataPoint, sSaveData);
        }
        /// <summary>
        /// The ref lets this replace the caller's list with a new list of the checked model ids;
        /// each checked item is cast to string, and when shared models are unavailable the caller's
        /// list stays as it is.
        /// </summary>
        private void GetSharedModels(ref List<string> listSharedModels)
        {
            if (IsSharedModelsAvalable() == true)
            {
                listSharedModels = new();
                foreach (var model_id in m_listSharedModels.CheckedItems)
                    listSharedModels.Add((string)model_id);
            }
        }
    }
}
