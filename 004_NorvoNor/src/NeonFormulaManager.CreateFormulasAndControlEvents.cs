/*
 * Builds formula definitions from the dimension and member state in m_mapDistinctDimensionMembers
 * and writes them into Excel, and handles this form's key, click, model-combo, mode-radio and
 * member-grid events. Each Create method fills a UiDataPoint with m_sModel and member values, gets
 * a target through NorvoNorCF.Get.CreateNewFormula, then writes either through
 * Normalize2CodeAndSetRangeNeonFormula or UpdateCell, chosen by IsNeonExcelFormulaMode. The
 * handlers change shared fields such as m_eMode, m_sModel and each dimension's Cascaded flag, then
 * rebuild the view through UpdateDimensions or UpdateMemberTable. Most handlers catch exceptions
 * and report them through UserNotification instead of letting them escape the event.
 */
using RestSharp.Extensions;
using NorvoNor.UiApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using NorvoNor.Properties;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// The formula gets sDimension set to the cascade reference name and a copy of every
        /// attribute pair. When mapAttributes is null, no attributes are copied.
        /// </summary>
        private void InsertCascadeSubtotalFormula
        (
            UiDataPoint.Type eType,
            string sDimension,
            Range oSetRange,
            string sCellText,
            Dictionary<string, object> mapAttributes
        )
        {
            var oFormulaForCell = new UiDataPoint();
            oFormulaForCell.model = m_sModel;
            oFormulaForCell.SetType(eType);
            oFormulaForCell.members.Add(sDimension, MemberData.GetCascadeReferenceName());

            if (mapAttributes.NotNull())
            {
                foreach (var oPair in mapAttributes)
                {
                    oFormulaForCell.SetAttributeValue(oPair.Key, oPair.Value);
                }
            }

            // The formula text goes into the range comment rather than the cell value, so the cell
            // can show a plain label such as sCellText.
            RangeCommentProcessorExcel.SetRangeComment(oSetRange, oFormulaForCell.ToNeonFormula(true));
            if (!string.IsNullOrEmpty(sCellText))
            {
                // The leading apostrophe makes Excel keep the value as literal text instead of
                // parsing it as a number or formula. With null or empty sCellText, the current
                // cell value is left as it is.
                oSetRange.Value = "'" + sCellText;
            }
        }

        /// <summary>
        /// Only dimensions with exactly one member add to the reference; dimensions with none or
        /// several are left out. A member marked SkipDimension still counts if GetNewValue(false)
        /// is not blank. The value written comes from GetNewValue(true).
        /// </summary>
        private void CreateModifyFormulaReference()
        {
            var oFormulaForCell = new UiDataPoint();
            oFormulaForCell.model = m_sModel;
            oFormulaForCell.SetType(UiDataPoint.Type.FormulaReference);
            foreach (var oDimensionInfo in m_mapDistinctDimensionMembers.Values)
            {
                if (oDimensionInfo.m_arMembers.Count == 1)
                {
                    var oMember = oDimensionInfo.m_arMembers.First();
                    if (!oMember.SkipDimension || !string.IsNullOrWhiteSpace(oMember.GetNewValue(false)))
                    {
                        oFormulaForCell.members[oDimensionInfo.m_sName] = oMember.GetNewValue(true);
                    }
                }
            }

            dynamic oExistingCell = NorvoNorCF.Get.CreateNewFormula(SelectedCell, false, UiDataPoint.Type.FormulaReference);

            // The apostrophe keeps the reference text from being evaluated by Excel.
            oExistingCell.Value = "'" + oFormulaForCell.ToFormulaReference();
        }

        /// <summary>
        /// Builds a DataPoint formula from every dimension, leaving out attribute dimensions when
        /// the attributes checkbox is unchecked.
        /// </summary>
        private void CreateNewDataPoint()
        {
            var oFormulaForCell = new UiDataPoint();
            oFormulaForCell.model = m_sModel;
            oFormulaForCell.display = m_sDisplayOption;
            oFormulaForCell.SetType(UiDataPoint.Type.DataPoint);
            foreach (var oDimensionInfo in m_mapDistinctDimensionMembers.Values)
            {
                if (IsAttributesCheckboxUnchecked() && oDimensionInfo.m_bAttributeDim)
                    continue;
                // A dimension is left out when all of its members have POV cells, because
                // FirstOrDefault then returns null. It is also left out when the chosen member is
                // marked SkipDimension.
                var oMember = oDimensionInfo.m_arMembers.FirstOrDefault(oMember => !oMember.HasPOVCells);
                if (oMember != null && !oMember.SkipDimension)
                {
                    var sDimension = oDimensionInfo.m_sName;
                    oFormulaForCell.members[sDimension] = oMember.GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.MemberOnly);
                    oFormulaForCell.SetExcludeFromPOV(sDimension, oMember.GetExcludeFromPOV());
                    // These three setters take no dimension name and are called again for each
                    // dimension that is included.
                    oFormulaForCell.SetRepeatingDimension(oDimensionInfo.RepeatDimension);
                    oFormulaForCell.SetIndentRow(oDimensionInfo.IndentRowMembers);
                    oFormulaForCell.SetRemoveInnerBlockRows(oDimensionInfo.RemoveInnerBlockRows);
                }
            }

            var oExistingCell = NorvoNorCF.Get.CreateNewFormula(SelectedCell, false, UiDataPoint.Type.DataPoint);

            // The same formula object is written in either mode; only the way it reaches the cell
            // differs.
            if (IsNeonExcelFormulaMode())
            {
                Normalize2CodeAndSetRangeNeonFormula(oExistingCell, oFormulaForCell, "");

            }
            else
            {
                UpdateCell(oExistingCell, oFormulaForCell, "");

            }
        }

        /// <summary>
        /// The formula type follows m_eMode: Member for CreateNewMember and POV for any other mode.
        /// Only the dimension selected in the combo is used, together with the member flagged
        /// IsSelectedByUser.
        /// </summary>
        private void CreateNewMemberOrPOV()
        {
            var oFormulaForCell = new UiDataPoint();
            oFormulaForCell.model = m_sModel;
            GetSharedModels(ref oFormulaForCell.sharedModels);
            oFormulaForCell.display = m_sDisplayOption;


            oFormulaForCell.SetType(m_eMode == Mode.CreateNewMember ? UiDataPoint.Type.Member : UiDataPoint.Type.POV);


            var sDimension = GetSelectedComboDimension().m_sName;

            // The indexer throws if the combo's dimension is not a key of the map.
            var oMemberData = m_mapDistinctDimensionMembers[sDimension].m_arMembers.FirstOrDefault(oMember => oMember.IsSelectedByUser);

            if (oMemberData == null)
            {
                // If no member is selected, the method returns before anything is written to the
                // sheet.
                return;
            }

            if (oMemberData.IsMultiselect)
            {
                var arSelectedMembers = oMemberData.GetNewValues(true);
                // For a multiselect member, the display text is built from the new values, and the
                // full list is also stored in selection.
                oFormulaForCell.members[sDimension] = MemberSelectorTreeDlg.SelectedMember.ToString(arSelectedMembers, true, 100);
                oFormulaForCell.selection = arSelectedMembers;

            }
            else
            {
                oFormulaForCell.members[sDimension] = oMemberData.GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.MemberOnly);
            }
            if (m_eMode == Mode.CreateNewMember)
            {
                oFormulaForCell.SetExcludeFromPOV(sDimension, oMemberData.GetExcludeFromPOV());
            }
            var oExistingCell = NorvoNorCF.Get.CreateNewFormula(SelectedCell, true, oFormulaForCell.GetFormulaType());


            // This branch returns right after writing, so UpdateDataBlock further down runs only
            // on the UpdateCell path.
            if (IsNeonExcelFormulaMode())
            {

                Normalize2CodeAndSetRangeNeonFormula(oExistingCell, oFormulaForCell, "");
                return;

            }
            else
            {


                UpdateCell(oExistingCell, oFormulaForCell, "");
            }
            NorvoNorCF.Get.UpdateDataBlock(oFormulaForCell);
        }


        /// <summary>
        /// Only Escape is handled; it closes the dropdown.
        /// </summary>
        private void NeonFormulaManager_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Keys iChar = e.KeyCode;
                if (iChar == Keys.Escape)
                {
                    HideDropdown();
                }
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        private void NeonFormulaManager_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Typed characters start custom range entry only when cell references are allowed.
                if (AreCellReferencesAllowed())
                {
                    ShowCustomRangeOnTyping(e.KeyChar);
                }
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        /// <summary>
        /// Only letters, digits, space and '$' start custom range entry. These are the characters a
        /// cell reference such as $A$1 is typed with. The grid must also have focus, must not be
        /// editing, must not be on the exclude-from-POV column, and must have a selected member.
        /// </summary>
        private void ShowCustomRangeOnTyping(char cChar)
        {
            if (!char.IsLetterOrDigit(cChar) && cChar != ' ' && cChar != '$')
                return;
            if (!m_listMembers.Focused || m_listMembers.IsCurrentCellInEditMode
                || m_listMembers.CurrentCell.ColumnIndex == m_iExcludeFromPOVColumn)
            {
                return;
            }

            if (GetSelectedMemberData().IsNull())
                return;

            string sText = "";

            //***************
            // If cChar is a blank, then just display the custom range text without any character
            //***************
            if (cChar != ' ')
            {
                sText = cChar.ToString();
            }
            // The typed character becomes the starting text: typing 'B' opens the custom range
            // with "B", while a space opens it with "".
            ShowCustomRange(sText);
        }

        /// <summary>
        /// Closes the shared dropdown instance when a screen click lands outside its bounds.
        /// Nothing happens if it was not opened as a dropdown, or if the member selection dropdown
        /// or either context menu is showing.
        /// </summary>
        public static void OnClick(System.Drawing.Point ptClickScreen)
        {
            if (m_oFormulaManagerDropdown != null && m_oFormulaManagerDropdown.Visible
                && m_oFormulaManagerDropdown.m_bOpenAsDropdown
                && !m_oFormulaManagerDropdown.m_bMemberSelectionDropdownShown
                && !m_oFormulaManagerDropdown.m_contextMenu4Member.Visible
                && !m_oFormulaManagerDropdown.m_contextMenu4CascadedMember.Visible)
            {
                // click not in dropdown
                if (!m_oFormulaManagerDropdown.Bounds.Contains(ptClickScreen))
                {
                    m_oFormulaManagerDropdown.HideDropdown();
                    // Clearing the static reference means later clicks are ignored until a
                    // dropdown is assigned again.
                    m_oFormulaManagerDropdown = null;
                }
            }
        }

        private void NeonFormulaManager_SizeChanged(object sender, EventArgs e)
        {
            ResizeControls();
        }

        private void m_comboModels_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string sNewModel = (string)m_comboModels.SelectedItem;
                switch (m_eMode)
                {
                    case Mode.ModifySingleFormula:
                    case Mode.ModifyMultipleFormulas:
                        // In the modify modes, the model switches only when several models are
                        // selected and the new model differs from m_sModel.
                        if (AreMultipleModelsSelected())
                        {
                            if (sNewModel == m_sModel)
                                return;

                            try
                            {
                                Check4UnsavedChages();
                            }
                            catch (Exception oEx)
                            {
                                Logger.Log(oEx);
                                // If the unsaved-changes check throws, the combo goes back to the
                                // previous model and the exception is rethrown to the outer catch,
                                // which shows it.
                                m_comboModels.SelectedItem = m_sModel;

                                throw;
                            }
                            Cursor.Current = Cursors.WaitCursor;
                            // Pending window messages are processed so the wait cursor shows
                            // before the slower reload starts.
                            System.Windows.Forms.Application.DoEvents();

                            // InitSheetContext returns the mode that replaces m_eMode; the
                            // summary, shared models and members are then refreshed in that order.
                            m_eMode = InitSheetContext(m_sDisplayOption, sNewModel);
                            UpdateModelSummary();
                            UpdateSharedModels();
                            UpdateMembers();
                            m_listMembers.Focus();
                        }
                        break;
                    case Mode.CreateNewDataPoint:
                    case Mode.CreateNewMember:
                    case Mode.CreateNewPOV:
                    case Mode.FormControl:
                        // In the create modes only m_sModel changes, and the dimension list is
                        // rebuilt for it.
                        m_sModel = sNewModel; // update current model
                        UpdateDimensions();
                        break;
                }
                // This runs unless the modify branch returned early because the model did not
                // change.
                NotifyContained_ModelChanged();
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        /// <summary>
        /// Sends the callback, for form-control use only, a map from each dimension name to the
        /// current value of its first member.
        /// </summary>
        private void NotifyContained_ModelChanged()
        {
            if (m_bFormControl && m_OnModelChanged.NotNull())
            {
                var mapDimensions = new System.Collections.Generic.Dictionary<string, string>();
                foreach (var oDimensionInfo in m_mapDistinctDimensionMembers.Values)
                {
                    // First() throws on an empty member list, so the NotNull check below only
                    // covers a null entry.
                    var oMemberData = oDimensionInfo.m_arMembers.First();
                    if (oMemberData.NotNull())
                    {
                        mapDimensions.Add(oDimensionInfo.m_sName, oMemberData.GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString));
                    }
                }
                m_OnModelChanged(m_sModel, mapDimensions);
            }
        }
        private void m_radioBtnDatapoint_Click(object sender, EventArgs e)
        {
            try
            {
                SetCreateNewMode(Mode.CreateNewDataPoint);
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        /// <summary>
        /// This does nothing when the mode is already set, so clicking the radio button that is
        /// already selected does not rebuild the controls.
        /// </summary>
        private void SetCreateNewMode(Mode eMode)
        {
            if (m_eMode != eMode)
            {
                m_eMode = eMode;
                UpdateNewFormulaType();
                SetupDimensionsCombo();
                SetupSharedModels(IsSharedModelsAvalable());

                UpdateDimensions();
                Refresh();
            }
        }

        private void m_radioBtnMember_Click(object sender, EventArgs e)
        {
            try
            {
                SetCreateNewMode(Mode.CreateNewMember);
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        private void m_radioBtnPOV_Click(object sender, EventArgs e)
        {
            try
            {
                SetCreateNewMode(Mode.CreateNewPOV);
            }
            catch (Exception oEx)
            {
                UserNotification.ShowMessage(oEx, this);
            }
        }

        private void m_listMembers_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling this event stops the grid's default error dialog, and Cancel aborts the
            // operation that raised the error.
            e.Cancel = true;
        }

        private void m_listMembers_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Value changes made while UI events are disabled skip the cascade and exclude checks.
            if (DisableUIEvents.IsDisableUIEvents())
                return;
            CheckCascade(e);
            CheckExcludeFromPOV(e);
        }

        /// <summary>
        /// Applies the cascade rules when the cascade checkbox changes, in ModifyMultipleFormulas
        /// mode only. Cascadable dimensions with a different orientation are cleared. Within the
        /// same orientation, checking a dimension also checks every one with a smaller member
        /// offset, and unchecking it clears every one with a larger offset. Example: with row
        /// offsets 0, 1 and 2, checking 1 also checks 0, and unchecking 1 clears 2.
        /// </summary>
        private void CheckCascade(DataGridViewCellEventArgs e)
        {
            if (m_eMode != Mode.ModifyMultipleFormulas || e.ColumnIndex != m_iCascadeColumnIndex)
                return;

            var oRow = m_listMembers.Rows[e.RowIndex];
            // The cascade cell must hold a bool here, or the cast throws.
            var bCurrentCell = (bool)((DataGridViewCheckBoxCell)oRow.Cells[m_iCascadeColumnIndex]).Value;
            var oDimInfo = ((MemberData)oRow.Tag).GetDimension();

            if (!oDimInfo.IsCascadable())
                return;

            var bCascadeWarningNeeded = false;
            var
            arCascadableDimInfos = m_mapDistinctDimensionMembers.Values.Where(oDimInfo => oDimInfo.IsCascadable());
            foreach (var oDimensionInfo in arCascadableDimInfos)
            {
                if (oDimensionInfo.m_sName == oDimInfo.m_sName)
                    oDimensionInfo.Cascaded = bCurrentCell;
                else if (oDimensionInfo.m_eOrientation != oDimInfo.m_eOrientation)
                    oDimensionInfo.Cascaded = false;
                else
                {
                    if (bCurrentCell)
                    {
                        if (oDimensionInfo.m_iMemberOffset < oDimInfo.m_iMemberOffset)
                        {
                            if (!oDimensionInfo.Cascaded)
                            {
                                // The warning is raised only when a rule actually changes another
                                // dimension's state.
                                bCascadeWarningNeeded = true;
                            }
                            oDimensionInfo.Cascaded = true;
                        }
                    }
                    else
                    {
                        if (oDimensionInfo.m_iMemberOffset > oDimInfo.m_iMemberOffset)
                        {
                            if (oDimensionInfo.Cascaded)
                            {
                                bCascadeWarningNeeded = true;
                            }
                            oDimensionInfo.Cascaded = false;
                        }
                    }
                }
            }

            if (bCascadeWarningNeeded)
                UserNotification.ShowMessage(Resources.NeonFormulaManager_Outer_Dimension_Warning, this);
            // The multi-cascade block controls are used only for a design-formatted report with
            // the global flag set. They are shown when any dimension is cascaded.
            if (NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel && NeonGlobals.EnableMultiCascadeBlocks)
            {
                IEnumerable<DimensionInfo> cascadableItems = m_mapDistinctDimensionMembers.Values.Where(oDimInfo => oDimInfo.Cascaded);
                adjustMultiCascadeVisiblity(cascadableItems.Any());
            }

            UpdateMemberTable();
        }

        /// <summary>
        /// multiCascadeVisiblity keeps the last state, so multicascadeChanges runs only when the
        /// controls become visible, and MinimumSize is reset only when they become hidden.
        /// </summary>
        private void adjustMultiCascadeVisiblity(bool visible)
        {
            m_comboCascadeNames.Visible = visible;
            textBox1.Visible = visible;
            pictureBox1.Visible = visible;
            textBox2.Visible = visible;
            lable_ExistingBlock.Visible = visible;
            label_SelectedRange.Visible = visible;
            label_SelectedBlockName.Visible = visible;
            if (visible)
            {
                if (!multiCascadeVisiblity)
                {
                    multiCascadeVisiblity = true;
                    multicascadeChanges();
                }
            }
            else
            {
                if (multiCascadeVisiblity)
                {
                    this.MinimumSize = new System.Drawing.Size(20, 62);
                    multiCascadeVisiblity = false;
                }
            }
            ResizeControls();
            try
            {
                // The form is hidden after the main window is activated and shown again in
                // finally, so it ends up visible even if activation or EnableMainWnd throws. A
                // modal form calls EnableMainWnd(false, false) between these steps.
                NorvoNorCF.Get.ActivateMainWnd();
                Hide();
                if (IsModalForm())
                {
                    NorvoNorCF.Get.EnableMainWnd(false, false);
                }
            }
            finally
            {
                Visible = true;
            }
        }


        /// <summary>
        /// Reacts only to the exclude-from-POV column: it stores the flag on the row's MemberData
        /// and restyles just that row.
        /// </summary>
        private void CheckExcludeFromPOV(DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != m_iExcludeFromPOVColumn)
                return;

            var oRow = m_listMembers.Rows[e.RowIndex];
            var bExcludeFromPOV = (bool)((DataGridViewCheckBoxCell)oRow.Cells[m_iExcludeFromPOVColumn]).Value;
            var oMemberData = (MemberData)oRow.Tag;
            oMemberData.SetExcludeFromPOV(bExcludeFromPOV);
            ApplyRowCurrentValueFormatting(oRow, oMemberData);
            if (!m_bShowMetadataEclipsedByPOV) // repaint whole grid
                UpdateMemberTable();
        }

        private void m_listMembers_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Committing on content click sends a checkbox toggle to CellValueChanged at once,
            // instead of waiting until the cell loses focus.
            m_listMembers.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }
}
