/*
 * Lets the user choose a value for the single selected row of the member grid, either by picking a
 * worksheet cell through Excel's InputBox or from a member tree dropdown, and commits the form
 * when OK is clicked. Both picking paths store the row in m_oSelectedRow first, because the later
 * callbacks and the SetNewSelection overloads read their target row from it. Those overloads check
 * whether attributes block the dimension, clear the skip flag, and write the value as a current or
 * new value depending on m_eMode. Each then refreshes the table with UpdateMemberTable. OK runs
 * the commit for the active mode inside Office automation and then closes the dropdown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Windows;
using System.Drawing.Drawing2D;
using NorvoNor.UiApi;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// Hides the form while Excel's InputBox is open so the user can click a cell in the
        /// workbook, then stores the chosen cell as a cell reference on the row, in absolute or
        /// relative form according to bAbsoluteRef.
        /// </summary>
        void ShowRangeSelector(bool bAbsoluteRef)
        {
            if (!NeonGlobals.IsExcel()) return;

            NeonGlobals.AssertExcel();
            // With zero or several rows selected there is no single target row, so nothing
            // happens.
            if (m_listMembers.SelectedRows.Count != 1) return;

            m_oSelectedRow = m_listMembers.SelectedRows[0];
            var oMemberData = (MemberData)m_oSelectedRow.Tag;

            // When the attributes checkbox is on, a dimension the distinct-member map rejects
            // cannot take a value.
            if (IsAttributesCheckboxEnabled() && (!m_mapDistinctDimensionMembers.CanDimensionBeSelectedOrUnSkipped(oMemberData)))
            {
                return;
            }

            // Rows that are cascade references never get a range picked for them.
            if (oMemberData.IsCascadeReference()) return;

            using (new DisableUIEvents())
            {
                try
                {
                    var excelApplication = NeonGlobals.excelApplication;

                    var sCellRef = "";
                    bool bAbsoluteCurRef = false;

                    // A row that already holds a cell reference prefills the InputBox with it. The
                    // reference is converted only when its style differs from the one requested;
                    // for example, "$B$3" with a relative request becomes "B3".
                    if (oMemberData.IsNewValueCellRef(out bAbsoluteCurRef))
                    {
                        sCellRef = oMemberData.GetNewValue(true, MemberFilter.MemberDisplayOptions.AsString);
                        if (bAbsoluteCurRef != bAbsoluteRef)
                        {
                            sCellRef = ConvertCellReference(sCellRef, bAbsoluteRef);
                        }
                    }

                    NorvoNorCF.Get.ActivateMainWnd(); //This is to ensure that the selected cell will be in the report within Excel's view when the EnableMainWnd is called later, otherwise Excel's view is overridden to be showing default cell A1
                    // The form is hidden here and shown again in the finally block, so it comes
                    // back even when the InputBox or a later step throws.
                    Hide();
                    var caption = string.Format(bAbsoluteRef ? Properties.Resources.Member_Name_Range_Selector_Caption_Absolute : Properties.Resources.Member_Name_Range_Selector_Caption_Relative, oMemberData.GetDimension().GetDisplayName());
                    // With Type 8 the InputBox returns a Range object; on cancel it returns a
                    // Boolean, so the cast below yields null and the row is left unchanged.
                    object oSelection = excelApplication.InputBox(caption, Properties.Resources.Product_Name, sCellRef, Type: 8);
                    //We do not want context menu in POV CHooser window
                    if(IsModalForm())
                    {
                        NorvoNorCF.Get.EnableMainWnd(false);
                    }    

                    var oRangeSelection = oSelection as Microsoft.Office.Interop.Excel.Range;
                    if (oRangeSelection != null)
                    {
                        if (oRangeSelection.Count != 1)
                        {
                            UserNotification.ShowMessage(Properties.Resources.Member_Name_Range_Selector_Invalid_Selection_Warning);
                        }

                        // get_Address returns an absolute address by default, so it is converted
                        // to the style the caller asked for.
                        var sSelectedCellRef = ConvertCellReference(oRangeSelection.get_Address(), bAbsoluteRef);

                        // A cell on another sheet is qualified with its quoted sheet name; for
                        // example, B3 on a sheet named Data becomes 'Data'!B3.
                        if (excelApplication.ActiveSheet.Name != oRangeSelection.Parent.Name)
                        {
                            sSelectedCellRef = string.Format("'{0}'!{1}", oRangeSelection.Parent.Name, sSelectedCellRef);
                        }

                        // Passing true marks the stored value as a cell reference rather than a
                        // member name.
                        SetNewSelection(sSelectedCellRef, true);
                    }
                }
                finally
                {
                    Visible = true;
                }
            }
        }

        //This works only in Excel 2010 and after
        public static string ConvertCellReference(string sCellRange, bool bConvert2AbsoluteRef)
        {
            // Converting from A1 style to A1 style leaves the notation alone and only switches the
            // reference between absolute and relative.
            return NeonGlobals.excelApplication.ConvertFormula(sCellRange, XlReferenceStyle.xlA1, XlReferenceStyle.xlA1, bConvert2AbsoluteRef ? XlReferenceType.xlAbsolute : XlReferenceType.xlRelative);
        }

        /// <summary>
        /// Opens the menu just below the row's actions cell. It also records the row as the
        /// selection, so the menu's handlers act on that row.
        /// </summary>
        void ShowContextMenu4Row(DataGridViewRow oSelectedRow, ContextMenuStrip oContextMenu)
        {
            m_oSelectedRow = oSelectedRow;

            var rcDropLocation = m_listMembers.GetCellDisplayRectangle(m_iActionsColumn, oSelectedRow.Index, false);
            var p = new System.Drawing.Point(rcDropLocation.Left, rcDropLocation.Bottom);
            // GetCellDisplayRectangle gives grid client coordinates, while ContextMenuStrip.Show
            // needs screen coordinates.
            p = m_listMembers.PointToScreen(p);

            oContextMenu.Show(p);
        }

        void ShowMemberSelector()
        {
            if (IsUpdateDisabled()) return;

            if (m_listMembers.SelectedRows.Count != 1) return;

            m_oSelectedRow = m_listMembers.SelectedRows[0];
            var oMemberData = (MemberData)m_oSelectedRow.Tag;

            // The pending new value is reset before the attribute and cascade checks, so it is
            // cleared even when the method then returns early.
            oMemberData.resetNewValue();

            if (IsAttributesCheckboxEnabled() && (!m_mapDistinctDimensionMembers.CanDimensionBeSelectedOrUnSkipped(oMemberData)))
            {
                return;
            }

            if (oMemberData.IsCascadeReference()) return;

            // The dropdown is anchored over the row's current-value cell, in screen coordinates.
            System.Drawing.Rectangle oDropdownPosition = m_listMembers.RectangleToScreen(m_listMembers.GetCellDisplayRectangle(m_iCurrentValueColumnIndex, m_oSelectedRow.Index, false));

            bool bAllowSubVars = true;

            // Formula reference modes never offer substitution variables. Form control mode
            // follows m_bAllowSubVars, and every other mode allows them.
            switch (m_eMode)
            {
                case Mode.CreateNewFormulaReference:
                case Mode.ModifyFormulaReference:
                    bAllowSubVars = false;
                    break;

                case Mode.FormControl:
                    bAllowSubVars = m_bAllowSubVars;
                    break;

                default:
                    bAllowSubVars = true;
                    break;
            }

            var sOrigMemberName = "";
            var bAbsoluteCurRef = false;

            // A value that is a cell reference does not preselect anything, so the original member
            // name stays empty.
            if (!oMemberData.IsNewValueCellRef(out bAbsoluteCurRef))
            {
                sOrigMemberName = oMemberData.GetNewValue(true, MemberFilter.MemberDisplayOptions.MemberOnly);
            }
            var sDimension = oMemberData.GetDimension().m_sName;
            // For a substitution variable expression, the parser extracts the variable name so the
            // tree can preselect it. Parse errors are suppressed and ignored, which leaves the raw
            // expression as the preselection.
            if (oMemberData.IsSubVar() == SubVarExpressionDropdown.SubVarType.SubVarExpression)
            {
                var input = new SubVarExpressionAPI.ParseExpressionInput();
                input.model = m_sModel;
                input.dimension = sDimension;
                input.expression = sOrigMemberName;

                using (var errorSuppressor = new ErrorSuppressor())
                {
                    try
                    {
                        var output = SubVarExpressionAPI.Parse(input);

                        if ((output.NotNull()) && (output.substVariable.NotNull()))
                        {
                            sOrigMemberName = output.substVariable;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // CreateNewPOV always allows several members. Other modes allow it only when the row
            // itself is multiselect.
            var multiSelect = ((m_eMode == Mode.CreateNewPOV) || (oMemberData.IsMultiselect));

            // Single picks come back through OnMemberSelected and multiple picks through
            // OnMembersSelected. Closing the dropdown calls OnMemberSelectorClosed, which clears
            // the shown flag set below.
            MemberSelectorTreeDlg.DisplayDropdown(m_sModel, sDimension, sOrigMemberName, oMemberData.GetDisplayOption(), oDropdownPosition, (bAllowSubVars) ? MemberSelectorTreeDlg.SubVarDisplay.MembersAndSubVars : MemberSelectorTreeDlg.SubVarDisplay.Members, OnMemberSelected, OnMemberSelectorClosed, "", false, multiSelect, oMemberData.GetNewValues(true), OnMembersSelected, null, null, false);
            m_bMemberSelectionDropdownShown = true;
        }

        void OnMembersSelected(List<MemberSelectorTreeDlg.SelectedMember> listSelectedMembers)
        {
            SetNewSelection(listSelectedMembers);
        }

        void OnMemberSelected(string sSelectedMember)
        {
            // Stores the member as a name (bCellRef false), then tells any m_OnMembersChanged
            // subscriber the row's dimension name and the chosen member.
            SetNewSelection(sSelectedMember, false);

            if ((m_OnMembersChanged.NotNull()) && (m_oSelectedRow.NotNull()))
            {
                var oMemberData = (MemberData)m_oSelectedRow.Tag;
                m_OnMembersChanged(oMemberData.GetDimension().m_sName, sSelectedMember);
            }
        }

        /// <summary>
        /// Cascaded dimensions bypass the attribute and skip checks: the value goes straight into
        /// the new filter as a Member-type filter, and DeleteIfNotSet is cleared so closing the
        /// dropdown does not remove the row.
        /// </summary>
        void SetNewSelection(string sSelectedMember, bool bCellRef)
        {
            if (m_oSelectedRow.IsNull()) return;

            var oMemberData = (MemberData)m_oSelectedRow.Tag;
            var sDimension = oMemberData.GetDimension();

            if (sDimension.Cascaded)
            {
                oMemberData.DeleteIfNotSet = false;
                var oMemberFilter = oMemberData.GetNewFilter();
                oMemberFilter.SetType(MemberFilter.Type.Member);
                oMemberFilter.member = sSelectedMember;
                UpdateMemberTable();

                return;
            }


            // Blank input is ignored. A value equal to the current one is applied only when the
            // dimension is skipped, so re-picking the same member un-skips the dimension.
            if (!string.IsNullOrWhiteSpace(sSelectedMember))
            {
                if ((sSelectedMember != oMemberData.GetCurrentValue(MemberFilter.MemberDisplayOptions.AsString)) || oMemberData.SkipDimension)
                {
                    if (IsAttributesCheckboxEnabled() && (!m_mapDistinctDimensionMembers.CanDimensionBeSelectedOrUnSkipped(oMemberData)))
                    {
                        return;
                    }

                    oMemberData.SkipDimension = false;

                    SetNewSelection(oMemberData, sSelectedMember, bCellRef);
                    UpdateMemberTable();
                }
            }
        }

        void SetNewSelection(List<MemberSelectorTreeDlg.SelectedMember> listSelectedMembers)
        {
            if (m_oSelectedRow.IsNull()) return;

            var oMemberData = (MemberData)m_oSelectedRow.Tag;

            // A null list leaves the row unchanged. Otherwise the attribute check and un-skip
            // match the single-value path.
            if (listSelectedMembers.NotNull())
            {
                if (IsAttributesCheckboxEnabled() && (!m_mapDistinctDimensionMembers.CanDimensionBeSelectedOrUnSkipped(oMemberData)))
                {
                    return;
                }

                oMemberData.SkipDimension = false;

                SetNewSelection(oMemberData, listSelectedMembers);
                UpdateMemberTable();
            }
        }

        /// <summary>
        /// Create modes write the current value directly, while modify modes record a new value
        /// beside the current one. A value equal to the current value, or a mode not listed, leaves
        /// the row unchanged.
        /// </summary>
        void SetNewSelection(MemberData oMemberData, string sSelectedMember, bool bCellRef)
        {
            if (sSelectedMember != oMemberData.GetCurrentValue(MemberFilter.MemberDisplayOptions.AsString))
            {
                switch (m_eMode)
                {
                    case Mode.CreateNewFormulaReference:
                        oMemberData.SetCurrentValue(sSelectedMember, bCellRef);
                        break;

                    case Mode.ModifyFormulaReference:
                        oMemberData.SetNewValue(sSelectedMember, bCellRef);
                        break;

                    case Mode.CreateNewMember:
                    case Mode.CreateNewPOV:
                        oMemberData.SetCurrentValue(sSelectedMember, bCellRef);
                        break;

                    case Mode.CreateNewDataPoint:
                    case Mode.FormControl:
                        oMemberData.SetCurrentValue(sSelectedMember, bCellRef);
                        break;

                    case Mode.ModifySingleFormula:
                    case Mode.ModifyMultipleFormulas:
                        oMemberData.SetNewValue(sSelectedMember, bCellRef);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the single-value overload, this one has no equality check.
        /// CreateNewFormulaReference, CreateNewDataPoint and FormControl are not handled, so in
        /// those modes a multi-member pick is dropped.
        /// </summary>
        void SetNewSelection(MemberData oMemberData, List<MemberSelectorTreeDlg.SelectedMember> listSelectedMembers)
        {
            switch (m_eMode)
            {
                case Mode.CreateNewMember:
                case Mode.CreateNewPOV:
                    oMemberData.SetCurrentValues(listSelectedMembers);
                    break;

                case Mode.ModifyFormulaReference:
                case Mode.ModifySingleFormula:
                case Mode.ModifyMultipleFormulas:
                    oMemberData.SetNewValues(listSelectedMembers);
                    break;
            }
        }

        /// <summary>
        /// When the dropdown closes without a pick, a row flagged DeleteIfNotSet is removed from
        /// its dimension and the table is rebuilt.
        /// </summary>
        void OnMemberSelectorClosed(bool bMemberSelected)
        {
            m_bMemberSelectionDropdownShown = false;

            if (!bMemberSelected)
            {
                var oMemberData = GetSelectedMemberData();

                if (oMemberData.DeleteIfNotSet)
                {
                    oMemberData.GetDimension().DeleteMember(oMemberData);
                    UpdateMemberTable();
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (!IsUpdateDisabled())
                {
                    // Each mode's commit runs inside ExecuteOfficeAutomation. The report-changed
                    // flag is set afterwards for every mode, including modes with no case here.
                    NorvoNorCF.Get.ExecuteOfficeAutomation(() =>
                    {
                        switch (m_eMode)
                        {
                            case Mode.ModifySingleFormula:
                            case Mode.ModifyMultipleFormulas:
                                UpdateSheetCells();
                                updateCascadeValues();
                                break;

                            case Mode.CreateNewDataPoint:
                                CreateNewDataPoint();
                                break;

                            case Mode.CreateNewMember:
                            case Mode.CreateNewPOV:
                                CreateNewMemberOrPOV();
                                break;

                            case Mode.CreateNewFormulaReference:
                            case Mode.ModifyFormulaReference:
                                CreateModifyFormulaReference();
                                break;
                        }

                        NorvoNorCF.Get.isReportSheetChanged = true;
                    });
                }

                // The dropdown is hidden even when updates are disabled and no commit ran.
                HideDropdown();
            }
            catch (Exception oException)
            {
                // Any exception from the commit is shown to the user instead of propagating out of
                // the click handler.
                UserNotification.ShowMessage(oException, this);
            }
        }

        private void updateCascadeValues()
        {
            // Runs only when a design-formatted report is selected and multi-cascade blocks are
            // enabled; both text boxes must be non-blank.
            if (NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel  && NeonGlobals.EnableMultiCascadeBlocks)
            {
                var rangeName = textBox1.Text;

                var excelWorksheet = ((Microsoft.Office.Interop.Excel.Worksheet)NeonGlobals.excelApplication.ActiveSheet);
                if (!String.IsNullOrWhiteSpace(textBox2.Text) && !String.IsNullOrWhiteSpace(rangeName))
                {
                    var selectedRange = excelWorksheet.Range[textBox2.Text];
                    if (selectedRange != null)
                    {
                        try
                        {
                            // Records the row and column of the address in m_cascadeRangeValues,
                            // keyed by the range name, then adds a worksheet-level Excel name for
                            // the same range. Failures here are only logged.
                            var rowCol = convert_A1toRC(selectedRange);
                            m_cascadeRangeValues[rangeName] = rowCol;
                            excelWorksheet.Names.Add(rangeName, selectedRange);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                }


            }
        }
    }
}
