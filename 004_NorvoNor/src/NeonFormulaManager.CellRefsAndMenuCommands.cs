/*
 * Backs a WinForms editor for the members of Excel formulas: toggling attribute dimensions,
 * editing a member's new value as a cell reference in the grid, showing or selecting a member's
 * range in Excel, undo, POV exclusion, cascade subtotals, sub-variable expressions and member
 * filters. Most menu and grid handlers wrap one action in try/catch, report failures through
 * UserNotification, and then refresh the grid with UpdateMemberTable. Several methods share the
 * current row in m_oSelectedRow. The message filter sets m_bValidateCellEdit from raw key and
 * mouse messages, and the cell-edit handlers read it to tell a committed edit from one abandoned
 * by moving focus. m_bMemberSelectionDropdownShown is held true while a confirmation dialog or a
 * sub-variable dropdown is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// Reacts to the attribute checkbox. Changes made while DisableUIEvents is active are
        /// ignored. m_bShowAttributesChanged is set so that Check4UnsavedChages later treats the
        /// toggle as an unsaved change. In any mode not listed, only the two fields change.
        /// </summary>
        private void m_checkShowAttributes_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (DisableUIEvents.IsDisableUIEvents())
                    return;

                m_bShowAttributes        = m_checkShowAttributes.Checked;
                m_bShowAttributesChanged = true;

                switch (m_eMode)
                {
                    case Mode.CreateNewDataPoint:
                    case Mode.ModifySingleFormula:
                    case Mode.ModifyMultipleFormulas:
                    case Mode.FormControl:
                        // Recomputes the distinct members first, because UpdateMemberTable
                        // rebuilds the rows from m_mapDistinctDimensionMembers.
                        UpdateDistinctDimensionMembersOnShowAttributes();
                        UpdateMemberTable(true);
                        break;
                    case Mode.CreateNewMember:
                    case Mode.CreateNewPOV:
                        UpdateDimensions();
                        break; 
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }


        /// <summary>
        /// Returns the Range of the first selected formula whose Range is not null. It returns null
        /// when the list fails NotNull, and also when First finds no match: First throws, and the
        /// exception is logged rather than rethrown.
        /// </summary>
        object SelectedCell
        {
            get
            {
                object oCell = null;
                
                try
                {
                    if (m_arSelectedNeonFormulas.NotNull())
                        oCell = m_arSelectedNeonFormulas.First(oNeonFormula => oNeonFormula.Range != null).Range;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, LogLevel.Error);
                }
                return oCell;
            }
        }        

        /// <summary>
        /// Builds the list of cells whose formulas supply the attribute state, then hands it to the
        /// overload. It does nothing when the attributes checkbox is not enabled, or in
        /// ModifyFormulaReference mode.
        /// </summary>
        private void UpdateDistinctDimensionMembersOnShowAttributes()
        {  
            if (IsAttributesCheckboxEnabled() == false)
                return;

            switch (m_eMode)
            {
                case Mode.CreateNewDataPoint:
                case Mode.ModifySingleFormula:
                case Mode.FormControl:
                    // One cell is used in the single-formula modes. If SelectedCell returns null,
                    // the list holds a single null entry.
                    List<Object> listCellRange = new List<object> ();
                    listCellRange.Add(SelectedCell);
                    UpdateDistinctDimensionMembersOnShowAttributes(listCellRange);
                    break;
                case Mode.ModifyMultipleFormulas:
                    // In multi-formula mode, only data-point formulas of the current model
                    // contribute their ranges.
                    UpdateDistinctDimensionMembersOnShowAttributes(m_arSelectedNeonFormulas
                                                                    .Where(oNeonFormulaInfo => oNeonFormulaInfo.NeonFormula.GetFormulaType() == UiApi.UiDataPoint.Type.DataPoint && oNeonFormulaInfo.NeonFormula.model == m_sModel )
                                                                    .Select(oNeonFormulaInfo => oNeonFormulaInfo.Range).ToList());

                    break;

                case Mode.ModifyFormulaReference:
                    break;
            }
            
        }

        /// <summary>
        /// When attributes are shown, dimensions missing from the map are filled in for the given
        /// cells with skip set. When attributes are hidden, every member of a non-attribute
        /// dimension is un-skipped. Any of those members left with an empty current value gets the
        /// first member of the matching dimension from a default map built without attributes.
        /// </summary>
        private void UpdateDistinctDimensionMembersOnShowAttributes(List<Object> listCellRange)
        {
            if (m_bShowAttributes)
                m_mapDistinctDimensionMembers.FillMissingDimensionsWithSkip(m_sModel, m_sDisplayOption, UiApi.UiDataPoint.Type.DataPoint, listCellRange);
            else
            {
                DistinctDimensionMembersMap WithAttributes = null;

                foreach (DimensionInfo oDimension in m_mapDistinctDimensionMembers.Values)
                    foreach (MemberData oMember in oDimension.m_arMembers)
                        if (oDimension.m_bAttributeDim == false)
                        {
                            oMember.SkipDimension = false;
                            if (string.IsNullOrEmpty(oMember.GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString)))
                            {
                                // The default map is built at most once per call, and only when
                                // some member is empty, so the fill runs only when needed.
                                if (WithAttributes.IsNull())
                                {
                                    WithAttributes = new DistinctDimensionMembersMap(this);
                                    WithAttributes.FillAllDimensionsWithDefaults(m_sModel, m_sDisplayOption, m_eDataPointType, null, DistinctDimensionMembersMap.AttributesUsage.ExcludeAttributes, false);
                                }
                                if (WithAttributes.NotNull())
                                    oMember.SetNewValue(WithAttributes[oDimension.m_sName].m_arMembers[0].GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString), false);
                            }

                        }
            }
        }

        private void menuItem_ExcelFormulaMemberSelector_Click(object sender, EventArgs e)
        {
            try
            {
                ShowMemberSelector();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Releases the form from AppWndWrapper. A modal instance re-enables the Excel main window,
        /// which it had disabled; a modeless one just brings the main window forward.
        /// </summary>
        private void NeonFormulaManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            AppWndWrapper.DeactivateForm(this);
            if (IsModalForm())
                NorvoNorCF.Get.EnableMainWnd(true, true);
            else
                NorvoNorCF.Get.ActivateMainWnd();
        }

        /// <summary>
        /// The absolute and relative menu items differ only in the flag passed to
        /// ShowRangeSelector: true here, false in the relative handler.
        /// </summary>
        private void m_menuItemSelectAbsoluteCellRef_Click(object sender, EventArgs e)
        {
            try
            {
                ShowRangeSelector(true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_menuItemSelectRelativeCellRef_Click(object sender, EventArgs e)
        {
            try
            {
                ShowRangeSelector(false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_menuItemCustomCellRef_Click(object sender, EventArgs e)
        {
            try
            {
                ShowCustomRange();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Opens an in-place text edit of the selected row's new-value cell so that a cell
        /// reference can be typed. It requires exactly one selected row. It returns without editing
        /// when the dimension cannot be selected or unskipped while attributes are in use, or when
        /// the member is a cascade reference. The editor starts with sInitialValue if that is
        /// non-empty; otherwise it starts with the current new value, but only when that value is
        /// already a cell reference. For example, a member holding a plain name opens an empty
        /// editor.
        /// </summary>
        private void ShowCustomRange(string sInitialValue = "")
        {
            if (m_listMembers.SelectedRows.Count != 1)
                return;

            m_oSelectedRow                      = m_listMembers.SelectedRows[0];
            MemberData oPreviousSelectedMember  = (MemberData)m_oSelectedRow.Tag;

            if (IsAttributesCheckboxEnabled() && m_mapDistinctDimensionMembers.CanDimensionBeSelectedOrUnSkipped(oPreviousSelectedMember) == false)   
                return;

            if (oPreviousSelectedMember.IsCascadeReference())
                return;

            // Suppresses handlers that check DisableUIEvents while the current cell and edit mode
            // are changed programmatically.
            using (new DisableUIEvents())
            {
                // The new-value column is made writable and made the current cell, so that
                // BeginEdit opens that column and no other.
                m_listMembers.CurrentCell                                   = m_oSelectedRow.Cells[m_iNewValueColumnIndex];
                m_listMembers.Columns[m_iNewValueColumnIndex].ReadOnly = false;

                string sOriginalRef = oPreviousSelectedMember.GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.AsString);
                bool bNoop;
                if (oPreviousSelectedMember.IsNewValueCellRef(out bNoop) == false)
                    sOriginalRef = string.Empty;

                bool bCellEditValidated = false;

                // Both handlers are declared before either is assigned, so that each lambda can
                // refer to the other, and to itself, when unhooking.
                DataGridViewCellValidatingEventHandler OnCellValidating = null;
                DataGridViewCellEventHandler OnCellEndEdit              = null;

                // Validation handler for the one-shot edit. It restores the controls disabled at
                // the end of this method, and when the value is not validated it reopens the
                // custom editor with the typed text. Validation comes before the end of the edit,
                // so it unhooks itself and the end-edit handler; an edit that ends without
                // validating is unhooked by the end-edit handler. Each edit session thus leaves no
                // handlers attached.
                OnCellValidating = (sender, e) =>
                {
                    EnableDisableSecondaryControls(true);

                    m_oSelectedRow              = m_listMembers.SelectedRows[0];
                    MemberData oSelectedMember  = (MemberData)m_oSelectedRow.Tag;

                    // A member that is out of sync or flagged WrongType or ValueNotFound keeps its
                    // typed value without refreshing the table.
                    if (oSelectedMember.IsDimValueAndCatOutOfSync() ||
                        oSelectedMember.GetAlert().m_eType == MemberData.Alert.Type.WrongType ||
                        oSelectedMember.GetAlert().m_eType == MemberData.Alert.Type.ValueNotFound)
                        bCellEditValidated = false; // Keep the missing value and let the server report the error
                    else
                    {
                        // The edit counts as validated when it was not committed by a key or grid
                        // click, or when the formatted text is not a CellRef error message.
                        bCellEditValidated = (m_bValidateCellEdit == false || CellRef.IsErrorMessage(e.FormattedValue as string) == false);
                        UpdateMemberTable(false);

                        bool bValidatingNoop;
                        // When m_bValidateCellEdit is false, for example because focus left the
                        // grid, and the value is still a cell reference, the editor is reopened
                        // with the text typed so far.
                        if (m_bValidateCellEdit == false && oSelectedMember.IsNewValueCellRef(out bValidatingNoop))
                            ShowCustomRange(m_listMembers.EditingControl.Text);
                    }
                    m_listMembers.CellValidating -= OnCellValidating;
                    m_listMembers.CellEndEdit -= OnCellEndEdit;
                };

                // After unhooking validation, this handler continues only when
                // GetForm<NeonFormulaManager> finds a form and m_bSharedModelsChanged is true. In
                // that case, an uncommitted cell-reference value moves focus to the form that
                // GetForm returns.
                OnCellEndEdit = (sender, e) =>
                {
                    m_listMembers.CellValidating -= OnCellValidating;

                    // Is the Range Selector still open?
                    if (NeonFormulaManager.GetForm<NeonFormulaManager>().NotNull() == false || m_bSharedModelsChanged == false)
                        return;

                    bool bEndEditNoop;
                    if (m_bValidateCellEdit == false && ((MemberData)m_oSelectedRow.Tag).IsNewValueCellRef(out bEndEditNoop))
                        NeonFormulaManager.GetForm().Focus();
                };

                m_listMembers.CellEndEdit    += OnCellEndEdit;
                m_listMembers.CellValidating += OnCellValidating;

                // BeginEdit(false) does not select the text. The caret is then placed after the
                // last character, so typing appends to the reference.
                m_listMembers.BeginEdit(false);
                // The editor text is replaced by sInitialValue, or by the original reference when
                // none is given. A reopen from the validating handler passes the text typed so
                // far, so it is kept.
                m_listMembers.EditingControl.Text = string.IsNullOrEmpty(sInitialValue) ? sOriginalRef : sInitialValue;
                ((TextBoxBase)m_listMembers.EditingControl).Select(m_listMembers.EditingControl.Text.Length, 0);
                // Other controls are disabled only after the edit has started. OnCellValidating
                // re-enables them when the edit is validated.
                EnableDisableSecondaryControls(false);
            }
        }

        /// <summary>
        /// Disabling records each affected control's Enabled state, keyed by window handle, and
        /// then disables it. Enabling restores only the controls that have a recorded state, so a
        /// control that was already disabled stays disabled. Only the form's direct child controls
        /// are visited. The member grid, the cancel button and hidden controls are left alone.
        /// </summary>
        private void EnableDisableSecondaryControls(bool bEnable)
        {
            if(bEnable == false)
                m_mapSecondaryControlEnabledState.Clear();

            foreach (Control oControl in Controls)
                if (oControl != m_listMembers && oControl != btnCancel && oControl.Visible)
                {
                    if (bEnable)
                    {
                        if (m_mapSecondaryControlEnabledState.ContainsKey(oControl.Handle))
                            oControl.Enabled = m_mapSecondaryControlEnabledState[oControl.Handle];
                    }
                    else
                    {                        
                        m_mapSecondaryControlEnabledState[oControl.Handle] = oControl.Enabled;
                        oControl.Enabled = false;
                    }
                }
        }

        private void m_menuItemRangeView_Click(object sender, EventArgs e)
        {
            try
            {
                ShowMemberRange();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_menuItemSelectAndReopen_Click(object sender, EventArgs e)
        {
            try
            {
                SelectAndReopen();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Closes the form and then, in a later dispatcher turn, selects the member's range in
        /// Excel and reopens the manager. The display option is copied into a local first, so the
        /// queued lambda does not read a field of the closed form.
        /// </summary>
        private void SelectAndReopen()
        {
            using (new DisableUIEvents())
            {
                if (m_listMembers.SelectedRows.Count != 1)
                    return;

                m_oSelectedRow     = m_listMembers.SelectedRows[0];
                MemberData oMember = (MemberData)m_oSelectedRow.Tag;

                // GetRange returns an untyped object, so the result is kept dynamic for
                // SelectRange. A null result leaves the form open.
                dynamic   oCells2SelectRange = oMember.GetRange();
                if (oCells2SelectRange == null)
                    return;

                Close();
                string sDisplayOption = m_sDisplayOption;
                Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                {
                    NorvoNorCF.Get.SelectRange(oCells2SelectRange);
                    ShowFormulaManager(sDisplayOption);
                });
            }
        }

        /// <summary>
        /// Shows the member's range in Excel. It selects the range, hides this form and opens
        /// Excel's InputBox with type 8 (a range reference) and the range's A1 address as the
        /// default. The returned value is not used. The finally block restores the selection that
        /// was active before and makes the form visible again, even after the early returns, when
        /// oCell is still null.
        /// </summary>
        private void ShowMemberRange()
        {
            Microsoft.Office.Interop.Excel.Range oCell  = null;
            // The using statement covers the whole try/finally, so UI events stay suppressed until
            // the form has been shown again.
            using (new DisableUIEvents())
            try
            {
                if (m_listMembers.SelectedRows.Count != 1)
                    return;

                m_oSelectedRow = m_listMembers.SelectedRows[0];
                MemberData oMember = (MemberData)m_oSelectedRow.Tag;

                Microsoft.Office.Interop.Excel.Range oRange = oMember.GetRange() as Microsoft.Office.Interop.Excel.Range;
                if (oRange == null)
                    return;

                oCell = NeonGlobals.excelApplication.Selection;
                // Cell A1 is selected before the target range is selected.
                NeonGlobals.excelApplication.Cells[1, 1].Select();
                oRange.Select();
                NorvoNorCF.Get.ActivateMainWnd();
                Hide();
                
                ((_Application)NeonGlobals.excelApplication).InputBox(string.Format(Properties.Resources.Member_Name_Range_Selector_Caption_ViewRange, oMember.GetDimension().m_sName, oMember.GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString)),
                                                                                    Properties.Resources.Product_Name, oRange.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing], Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8);
                // In modal mode, the main window is disabled again once the input box closes,
                // matching the state that FormClosed undoes with EnableMainWnd(true, true).
                if (IsModalForm())
                    NorvoNorCF.Get.EnableMainWnd(false, false);
            }
            finally
            {
                if (oCell.NotNull())
                    oCell.Select();
                 Visible = true;
            }
        }

        /// <summary>
        /// Clicking the header of the exclude-from-POV column applies the exclusion to all
        /// dimensions in one action, and the table is then rebuilt.
        /// </summary>
        private void m_listMembers_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == m_iExcludeFromPOVColumn)
                    BulkExcludePOV();
            }
            catch(Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void BulkExcludePOV()
        {
            m_mapDistinctDimensionMembers.BulkExcludePOV();
            UpdateMemberTable(true);
        }

        /// <summary>
        /// RowIndex below zero means the header row, so only the exclude-from-POV header shows a
        /// hand cursor, which signals the bulk click.
        /// </summary>
        private void m_listMembers_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == m_iExcludeFromPOVColumn && e.RowIndex < 0)
                    m_listMembers.Cursor = Cursors.Hand;
                else
                    m_listMembers.Cursor = Cursors.Default;
            }
            catch(Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_menuItemUndo_Click(object sender, EventArgs e)
        {
            try
            {
                UndoMember();
            }
            catch(Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Undoes the currently selected member. When no member is selected, nothing happens.
        /// </summary>
        private void UndoMember()
        {
            MemberData oMemberData = GetSelectedMemberData();
            UndoMember(oMemberData);
        }

        private void UndoMember(MemberData oSelectedMember)
        {
            if (oSelectedMember.IsNull())
                return;
            // The member reverts its own value, and the grid is rebuilt to show the change.
            oSelectedMember.Undo();   
            UpdateMemberTable(true);
        }

        /// <summary>
        /// Sees messages before they are dispatched and always returns false, so every message
        /// still reaches its target. For WM_KEYDOWN, m_bValidateCellEdit becomes true for Enter and
        /// the arrow keys and false for any other key. For example, Tab clears it, so the edit is
        /// treated as not committed.
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x100: // WM_KEYDOWN:
                    m_bValidateCellEdit = m.WParam == (IntPtr)Keys.Enter || m.WParam == (IntPtr)Keys.Left || m.WParam == (IntPtr)Keys.Right || m.WParam == (IntPtr)Keys.Up || m.WParam == (IntPtr)Keys.Down;
                    // Delete in the grid queues an undo, so that it runs after the current key
                    // message has been handled.
                    if (m.WParam == (IntPtr)Keys.Delete && Control.FromHandle(m.HWnd) == m_listMembers)
                        Dispatcher.CurrentDispatcher.InvokeQueued(() => { UndoMember(); });
                    break;
                case 0x201: // WM_LBUTTONDOWN:
                    // During an edit, a click counts as a commit only when it lands on the grid's
                    // own window. A click in the editing text box or in another control has a
                    // different handle and clears the flag.
                    if (m_listMembers.IsCurrentCellInEditMode)
                        m_bValidateCellEdit = m.HWnd == m_listMembers.Handle;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation when the attribute or shared-model flags are set, or when any
        /// dimension or member reports an update. The dimension scan stops at the first update it
        /// finds. A declined confirmation throws from WarnUserAboutUnsavedChanges, which aborts the
        /// caller.
        /// </summary>
        private void Check4UnsavedChages()
        {    
            if(m_bShowAttributesChanged || m_bSharedModelsChanged)
                WarnUserAboutUnsavedChanges();
   
            foreach (DimensionInfo oDimension in m_mapDistinctDimensionMembers.Values)
            {
                if (oDimension.IsUpdated())
                {
                    WarnUserAboutUnsavedChanges();
                    return;
                }

                foreach (MemberData oMemberData in oDimension.m_arMembers)
                    if (oMemberData.IsUpdated())
                    {
                        WarnUserAboutUnsavedChanges();
                        return;
                    }
            }
        }

        /// <summary>
        /// m_bMemberSelectionDropdownShown stays true while the dialog is open and is reset in the
        /// finally block whatever the user answers. When the user declines, focus returns to the
        /// grid and a plain exception is thrown so that the calling operation stops.
        /// </summary>
        private void WarnUserAboutUnsavedChanges()
        {
            try
            {
                m_bMemberSelectionDropdownShown = true;
                if(UserNotification.Confirm(Properties.Resources.FormulaManager_UnsavedChanges, this) == false)
                {
                    m_listMembers.Focus();
                    throw new Exception("");
                }
            }
            finally
            {
                m_bMemberSelectionDropdownShown = false;
            }
        }

        private void m_menuItemInsertSubtotal_Click(object sender, EventArgs e)
        {
            try
            {
                InsertCascadeSubtotal();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex.Message, this, false);
            }
        }

        /// <summary>
        /// Turns on cascaded subtotals for the selected member's dimension. If there is no selected
        /// member, the call throws, and the click handler shows the exception message.
        /// </summary>
        private void InsertCascadeSubtotal()
        {
            GetSelectedMemberData().GetDimension().CascadedSubtotal = true;
            UpdateMemberTable(true);
        }

        private void m_menuManageSubtotal_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Expects the first selected row to be a subtotal row whose Tag is a CascadeSubtotalInfo,
        /// and clears the subtotal on that row's dimension. An empty selection or a row of another
        /// kind throws, and the error is shown in the catch.
        /// </summary>
        private void m_menuDeleteSubtotal_Click(object sender, EventArgs e)
        {
            try
            {
                ((CascadeSubtotalInfo)m_listMembers.SelectedRows[0].Tag).m_oDimensionInfo.CascadedSubtotal = false;
                UpdateMemberTable(true);

            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex.Message, this, false);
            }
        }

        private void m_menuItemSubVarExpression_Click(object sender, EventArgs e)
        {
            try
            {
                ShowSubVarExpression();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Opens the sub-variable expression dropdown for a single selected member that is a
        /// sub-variable. Nothing happens when updates are disabled. The dropdown is placed over the
        /// current-value cell, converted to screen coordinates. The chosen expression arrives
        /// through OnSubVarExpression. The dropdown-shown flag stays set until
        /// OnSubVarExpressionClosed runs.
        /// </summary>
        private void ShowSubVarExpression()
        {
            if (IsUpdateDisabled())
                return;

            if (m_listMembers.SelectedRows.Count != 1)
                return;

            m_oSelectedRow              = m_listMembers.SelectedRows[0];
            MemberData oPrevSelectedMember   = (MemberData)m_oSelectedRow.Tag;

            if (oPrevSelectedMember.IsSubVar() == SubVarExpressionDropdown.SubVarType.NotSubVar)
                return;

            System.Drawing.Rectangle oCellPosition = m_listMembers.RectangleToScreen(m_listMembers.GetCellDisplayRectangle(m_iCurrentValueColumnIndex, m_oSelectedRow.Index, false));

            SubVarExpressionDropdown.DisplayDropdown(m_sModel,
                                                     oPrevSelectedMember.GetDimension().m_sName,
                                                     oPrevSelectedMember.GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.AsString),
                                                     oPrevSelectedMember.GetDisplayOption(),
                                                     m_listOverrides,
                                                     oCellPosition,
                                                     OnSubVarExpression,
                                                     OnSubVarExpressionClosed);
            m_bMemberSelectionDropdownShown = true;
        }

        void OnSubVarExpressionClosed(bool bNewExpression)
        {
            // The flag is cleared whether or not a new expression was chosen.
            m_bMemberSelectionDropdownShown = false;
        }

        void OnSubVarExpression(string sNewExpression)
        {
            // Applies the chosen expression as the member's new selection.
            SetNewSelection(sNewExpression, false);
        }

        /// <summary>
        /// Only horizontal scrolling repaints the selected row, and any error during that repaint
        /// is ignored.
        /// </summary>
        private void m_listMembers_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                    RedrawSelectRow();
            }
            catch (Exception) { }
        }

        private void RedrawSelectRow()
        {
            if(m_listMembers.SelectedRows.Count > 0)
            {
                // InvalidateRow marks the row for repainting, and Update paints it at once instead
                // of waiting for the next paint cycle.
                m_listMembers.InvalidateRow(m_listMembers.SelectedRows[0].Index);
                m_listMembers.Update();
            }
        }

        /// <summary>
        /// The four filter menu handlers differ only in the MemberFilter type they pass to
        /// SetMemberFilter.
        /// </summary>
        private void m_MenuItemFilters_Descendents_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(UiApi.MemberFilter.Type.Descendents);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_MenuItemFilters_IDescendents_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(UiApi.MemberFilter.Type.IDescendents);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_MenuItemFilters_Leafs_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(UiApi.MemberFilter.Type.Leafs);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        private void m_MenuItemFilters_ILeafs_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(UiApi.MemberFilter.Type.ILeafs);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Flips the eclipsed-by-POV flag and mirrors it on the checkbox. If that changes Checked
        /// while UI events are enabled, checkShowPOVOverrides_CheckedChanged runs as well, copies
        /// the same value back and also refreshes the table.
        /// </summary>
        private void menuItemShowMetadataEclipsedByPOV_Click(object sender, EventArgs e)
        {
            try
            {
                m_bShowMetadataEclipsedByPOV = !m_bShowMetadataEclipsedByPOV;
                m_checkShowPOVOverrides.Checked = m_bShowMetadataEclipsedByPOV;

                UpdateMemberTable(true);
            }
            catch(Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }

        /// <summary>
        /// Takes the flag from the checkbox and refreshes the table, unless the change was made
        /// while UI events were disabled.
        /// </summary>
        private void checkShowPOVOverrides_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (DisableUIEvents.IsDisableUIEvents())
                    return;

                m_bShowMetadataEclipsedByPOV = m_checkShowPOVOverrides.Checked;

                UpdateMemberTable(true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this, false);
            }
        }
    }
}
