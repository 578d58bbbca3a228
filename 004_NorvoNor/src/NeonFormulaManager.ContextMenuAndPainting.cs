/*
 * Drives the formula manager's member grid: it prepares the three context menus as they open,
 * applies the member commands chosen from them, and paints the grid cells and the dropdown-style
 * form. Each command reads the member from the first selected grid row's Tag, changes it or its
 * dimension, then calls UpdateMemberTable to rebuild the grid. Move and insert commands find the
 * member's row again by ID after that rebuild, because the rebuild replaces the rows.
 * ShowDimensionFormulaReferencesManager is a static entry point that builds a fresh manager from
 * the current single-cell Excel selection and picks a create or modify mode. When the form is
 * opened as a dropdown, WndProc answers hit tests so the borderless form can be dragged and
 * resized, and Paint draws the matching grip and frame.
 */
using NorvoNor.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using static NorvoNor.NeonFormulaInfo;
using NorvoNor.UiApi;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {

        /// <summary>
        /// One handler serves three context menus, told apart by sender; each branch sets the
        /// items' state just before the menu shows, so the state always matches the row selected at
        /// that moment.
        /// </summary>
        void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            var m = sender;
            var t = NorvoNorCF.Get.OfficeAppType;
            if (m == m_contextMenu4CascadedMember)
            {
                // A null row Tag ends the handler with the menu left as it was last set up.
                var oMemberData = GetSelectedMemberData();
                if (oMemberData.IsNull()) return;
                var oDimension = oMemberData.GetDimension();
                var oFilter = oMemberData.GetNewFilter();
                SetBold(m_MenuItemMember_Select, true);
                // All filter items are cleared before one is checked, so a check left from a
                // member opened earlier cannot remain; a filter type outside the seven cases
                // leaves none checked.
                m_MenuItemFilters_None.Checked = false;
                m_MenuItemFilters_Children.Checked = false;
                m_MenuItemFilters_IChildren.Checked = false;
                m_MenuItemFilters_Descendents.Checked = false;
                m_MenuItemFilters_IDescendents.Checked = false;
                m_MenuItemFilters_Leafs.Checked = false;
                m_MenuItemFilters_ILeafs.Checked = false;
                switch (oFilter.GetType())
                {
                    case MemberFilter.Type.Member:
                        m_MenuItemFilters_None.Checked = true;
                        break;
                    case MemberFilter.Type.Children:
                        m_MenuItemFilters_Children.Checked = true;
                        break;
                    case MemberFilter.Type.IChildren:
                        m_MenuItemFilters_IChildren.Checked = true;
                        break;
                    case MemberFilter.Type.Descendents:
                        m_MenuItemFilters_Descendents.Checked = true;
                        break;
                    case MemberFilter.Type.IDescendents:
                        m_MenuItemFilters_IDescendents.Checked = true;
                        break;
                    case MemberFilter.Type.Leafs:
                        m_MenuItemFilters_Leafs.Checked = true;
                        break;
                    case MemberFilter.Type.ILeafs:
                        m_MenuItemFilters_ILeafs.Checked = true;
                        break;
                }
                // Captions are rebuilt for each opening from the member's own filter member, so
                // they name the member in use; the plain Member item keeps its designer text.
                m_MenuItemFilters_Children.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.Children);
                m_MenuItemFilters_IChildren.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.IChildren);
                m_MenuItemFilters_Descendents.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.Descendents);
                m_MenuItemFilters_IDescendents.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.IDescendents);
                m_MenuItemFilters_Leafs.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.Leafs);
                m_MenuItemFilters_ILeafs.Text =
                    MemberFilter.ToDisplayString(oFilter.member, MemberFilter.Type.ILeafs);
                // The last member of a dimension can't be deleted; the Delete click handler
                // enforces the same rule.
                m_MenuItemMember_Delete.Enabled = 1 < oDimension.m_arMembers.Count;

                // Each move direction asks the dimension whether the move is possible, e.g. Top
                // and Up are expected to be disabled for the first member.
                bottomToolStripMenuItem.Enabled =
                    oDimension.CheckMoveMember(oMemberData, DimensionInfo.MoveMemberDirection.Bottom);

                topToolStripMenuItem.Enabled =
                    oDimension.CheckMoveMember(oMemberData, DimensionInfo.MoveMemberDirection.Top);

                upToolStripMenuItem.Enabled =
                    oDimension.CheckMoveMember(oMemberData, DimensionInfo.MoveMemberDirection.Up);

                downToolStripMenuItem.Enabled =
                    oDimension.CheckMoveMember(oMemberData, DimensionInfo.MoveMemberDirection.Down);

                // The three layout options can only be changed on a cascaded dimension, but their
                // check marks always show the stored flags.
                if (oDimension.Cascaded)
                {
                    repeatToolStripMenuItem.Enabled = true;
                    indentMembersToolStripMenuItem.Enabled = true;
                    suppressInnerBlocksToolStripMenuItem.Enabled = true;
                }
                else
                {
                    repeatToolStripMenuItem.Enabled = false;
                    indentMembersToolStripMenuItem.Enabled = false;
                    suppressInnerBlocksToolStripMenuItem.Enabled = false;
                }
                repeatToolStripMenuItem.Checked = oDimension.RepeatDimension;
                indentMembersToolStripMenuItem.Checked = oDimension.IndentRowMembers;
                suppressInnerBlocksToolStripMenuItem.Checked = oDimension.RemoveInnerBlockRows;

                // Insert subtotal is offered only with new cascading on and only when the
                // dimension has no cascaded subtotal yet.
                m_menuItemInsertSubtotal.Visible = NeonGlobals.IsNewCascadingEnabled() && !oDimension.CascadedSubtotal;

                // The descendant and leaf filters are shown only with new cascading on; Member,
                // Children and IChildren stay visible.
                m_MenuItemFilters_Descendents.Visible = NeonGlobals.IsNewCascadingEnabled();
                m_MenuItemFilters_IDescendents.Visible = NeonGlobals.IsNewCascadingEnabled();
                m_MenuItemFilters_Leafs.Visible = NeonGlobals.IsNewCascadingEnabled();
                m_MenuItemFilters_ILeafs.Visible = NeonGlobals.IsNewCascadingEnabled();

                return;

            }
            if (m == m_contextMenu4Member)
            {
                var oMemberData = GetSelectedMemberData();
                if (oMemberData.IsNull()) return;
                bool bAnyAvailable = true;
                // A subvar result of SubVarExpression makes the expression item bold; any other
                // subvar kind only makes the item available.
                bool bSubVarExpressionAvailable = oMemberData.IsSubVar() != SubVarExpressionDropdown.SubVarType.NotSubVar;
                bool bSubVarExpression = bSubVarExpressionAvailable && oMemberData.IsSubVar() == SubVarExpressionDropdown.SubVarType.SubVarExpression;
                bool bRefAccess = m_eMode == Mode.CreateNewFormulaReference || m_eMode == Mode.ModifyFormulaReference;
                // && binds tighter than ||, so this is (attributes shown and skippable) or
                // reference mode; in the reference modes skipping is always offered.
                bool bSkipDimensionAvailable = m_bShowAttributes && m_mapDistinctDimensionMembers.CanDimensionBeSkipped(oMemberData, true) || bRefAccess;
                // Cell references are never offered while creating or modifying a formula
                // reference.
                bool bCellRefAvailable = AreCellReferencesAllowed() && !bRefAccess;

                bool bActiveAbsolute = false;
                // bActiveAbsolute is only meaningful when this returns true, i.e. when the new
                // value is a cell reference.
                bool bActiveCustomRef = oMemberData.IsNewValueCellRef(out bActiveAbsolute);
                bool bM2MExcel = false;
                bool bM2MOther = false;
                // The range view and select-and-reopen items only appear when several formulas or
                // models are in play and the user picked this member; Excel gets range view,
                // Unknown or PPT gets select-and-reopen, any other app gets neither.
                if (m_eMode == Mode.ModifyMultipleFormulas || AreMultipleModelsSelected())
                {
                    if (oMemberData.IsSelectedByUser)
                    {
                        bM2MExcel = t == OfficeApp.Excel;
                        bM2MOther = t == OfficeApp.Unknown || t == OfficeApp.PPT;
                    }
                }

                // Undo needs a changed member that isn't skipped and has a non-empty current value
                // to go back to.
                var bUndoAvailable = oMemberData.IsUpdated() && !oMemberData.SkipDimension && !string.IsNullOrEmpty(oMemberData.GetCurrentValue());
                var bSubVarMetadataEclipsedByPOVAvailable = false;

                // A read-only member or disabled updates turns off every editing item, overriding
                // the flags computed above.
                if (IsUpdateDisabled() || !oMemberData.ValueIsChangeable)
                {
                    bAnyAvailable = false;
                    bCellRefAvailable = false;
                    bSkipDimensionAvailable = false;
                    bUndoAvailable = false;

                    bSubVarExpressionAvailable = false;
                    bSubVarExpression = false;
                }

                // Select member
                m_menuItemSelectMember.Available = bAnyAvailable;
                // Bold marks how the value is set now: plain member selection is bold only when it
                // is neither a cell reference nor a subvar expression.
                SetBold(m_menuItemSelectMember, !bActiveCustomRef && !bSubVarExpression);

                // SubVar Expression
                m_menuItemSubVarExpression.Available = bSubVarExpressionAvailable;
                SetBold(m_menuItemSubVarExpression, bSubVarExpression);

                // Cell References
                m_menuItemSelectCellRefPopup.Available = bCellRefAvailable;
                m_menuItemSelectAbsoluteCellRef.Available = bCellRefAvailable;
                m_menuItemSelectRelativeCellRef.Available = bCellRefAvailable;
                m_menuItemCustomCellRef.Available = bCellRefAvailable;

                if (bCellRefAvailable)
                {
                    // With cell references active, bold marks whether the reference is absolute or
                    // relative; the custom item is never bold.
                    SetBold(m_menuItemSelectCellRefPopup, bActiveCustomRef);
                    SetBold(m_menuItemSelectAbsoluteCellRef, bActiveCustomRef && bActiveAbsolute);
                    SetBold(m_menuItemSelectRelativeCellRef, bActiveCustomRef && !bActiveAbsolute);
                    SetBold(m_menuItemCustomCellRef, false);
                }

                // Range view
                m_separatorRange.Available = (bM2MExcel || bM2MOther) && (bAnyAvailable || bCellRefAvailable);
                m_menuItemRangeView.Available = bM2MExcel;
                m_menuItemSelectAndReopen.Available = bM2MOther;

                // Skip dimension
                m_separatorSkipDimension.Available = bSkipDimensionAvailable;
                m_menuItemSkipDimension.Available = bSkipDimensionAvailable;

                // Undo
                m_menuItemUndo.Available = bUndoAvailable;
                m_separatorUndo.Available = bUndoAvailable || bSubVarMetadataEclipsedByPOVAvailable;
                m_menuItemShowMetadataEclipsedByPOV.Available = bSubVarMetadataEclipsedByPOVAvailable;
                m_menuItemShowMetadataEclipsedByPOV.Checked = m_bShowMetadataEclipsedByPOV;

                // Hide the menu!
                bool bAnyVisible = false;
                // Available is tested rather than Visible, because Visible reports false while the
                // menu isn't shown yet.
                foreach (var ii in m_contextMenu4Member.Items)
                {
                    if ((ii as ToolStripItem).Available)
                    {
                        bAnyVisible = true;
                        break;
                    }
                }
                // Cancelling when nothing is available stops an empty menu from opening.
                e.Cancel = !bAnyVisible;
                return;
            }
            if (m == m_contextMenu4Subtotal)
            {
                var tag = m_listMembers.SelectedRows[0].Tag;
                // Manage subtotal is kept hidden whenever the subtotal menu opens.
                m_menuManageSubtotal.Available = false;
            }
        }

        /// <summary>
        /// Builds a new Font from the item's own font with only the Bold flag changed, e.g. Italic
        /// with bBold true becomes Bold|Italic, and Bold|Italic with false becomes Italic.
        /// </summary>
        public static void SetBold(ToolStripMenuItem oMenuItem, bool bBold)
        {
            oMenuItem.Font = new Font(oMenuItem.Font, bBold ? oMenuItem.Font.Style | FontStyle.Bold : oMenuItem.Font.Style & ~FontStyle.Bold);
        }

        /// <summary>
        /// Callers must make sure a row is selected; the cast also assumes that row's Tag holds a
        /// MemberData or null.
        /// </summary>
        private MemberData GetSelectedMemberData()
        {
            return (MemberData)m_listMembers.SelectedRows[0].Tag;
        }

        /// <summary>
        /// Each click handler below wraps its work so that any exception is shown to the user in a
        /// message owned by this form instead of escaping the event.
        /// </summary>
        private void m_MenuItemMember_Select_Click(object sender, EventArgs e)
        {
            try
            {
                ShowMemberSelector();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void m_MenuItemFilters_None_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(MemberFilter.Type.Member);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }
        /// <summary>
        /// The grid is rebuilt only when the filter type really changes; choosing the type already
        /// in use does nothing.
        /// </summary>
        private void SetMemberFilter(MemberFilter.Type eFilterType)
        {
            var oMemberData = GetSelectedMemberData();
            var oMemberFilter = oMemberData.GetNewFilter();
            if (oMemberFilter.GetType() != eFilterType)
            {
                oMemberFilter.SetType(eFilterType);
                UpdateMemberTable();
            }
        }
        private void m_MenuItemFilters_Children_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(MemberFilter.Type.Children);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void m_MenuItemFilters_IChildren_Click(object sender, EventArgs e)
        {
            try
            {
                SetMemberFilter(MemberFilter.Type.IChildren);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void m_MenuItemMember_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                var oMemberData = GetSelectedMemberData();
                var oDimension = oMemberData.GetDimension();
                // The second count check keeps the one-member rule even if the menu item was
                // enabled under an older state.
                if (oDimension.m_arMembers.Count <= 1) return;
                // The confirmation names the member's new value and the dimension; declining
                // leaves everything untouched.
                if (!UserNotification.Confirm(String.Format(Properties.Resources.Formula_Manager_Delete_Member, oMemberData.GetNewValue(true), oDimension.m_sName), this)) return;
                oDimension.DeleteMember(oMemberData);
                UpdateMemberTable();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// m_iLastSelectedRow holds the index of the row whose actions button was last set up, or
        /// -1 for none.
        /// </summary>
        private void m_listMembers_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // The previous row is set up again first so its button reflects that it is no
                // longer selected; the RowCount check covers a grid rebuilt with fewer rows.
                if (m_iLastSelectedRow >= 0 && m_listMembers.RowCount > m_iLastSelectedRow)
                {
                    SetupActionsButton(m_iLastSelectedRow);
                    m_iLastSelectedRow = -1;
                }
                if (m_listMembers.SelectedRows.Count > 0)
                {
                    // Only the first selected row is tracked; the grid is used with one selected
                    // row at a time.
                    m_iLastSelectedRow = m_listMembers.SelectedRows[0].Index;
                    SetupActionsButton(m_iLastSelectedRow);
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void topToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MoveMember(DimensionInfo.MoveMemberDirection.Top);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void upToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MoveMember(DimensionInfo.MoveMemberDirection.Up);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void downToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MoveMember(DimensionInfo.MoveMemberDirection.Down);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void bottomToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MoveMember(DimensionInfo.MoveMemberDirection.Bottom);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }
        /// <summary>
        /// After the move the grid is rebuilt, so the member is found again by ID; if found, its
        /// actions are reopened with the Move submenu dropped down, so the user can keep moving the
        /// same member.
        /// </summary>
        private void MoveMember(DimensionInfo.MoveMemberDirection eDirection)
        {
            var oMemberData = GetSelectedMemberData();
            var oDimension = oMemberData.GetDimension();
            oDimension.MoveMember(oMemberData, eDirection);
            UpdateMemberTable();

            if (SelectRow(oMemberData.ID))
            {
                OnActionsButton(m_listMembers.SelectedRows[0]);
                moveToolStripMenuItem.ShowDropDown();
            }
        }

        private void aboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                InsertNewMember(true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }

        }

        /// <summary>
        /// AddMember places the new member above or below the selected one; if it returns null
        /// nothing is rebuilt, and otherwise the new row is selected and the member selector opens
        /// for it.
        /// </summary>
        private void InsertNewMember(bool bAboveSelected)
        {
            var oMemberData = GetSelectedMemberData();
            var oNewMember = oMemberData.GetDimension().AddMember(oMemberData, bAboveSelected);
            if (oNewMember.IsNull()) return;
            UpdateMemberTable();
            if (SelectRow(oNewMember.ID))
            {
                ShowMemberSelector();
            }
        }
        /// <summary>
        /// Selects the first row whose Tag is exactly a MemberData with this ID and returns true;
        /// rows with other tags or no tag are passed over, and false means no row matched.
        /// </summary>
        private bool SelectRow(string sID)
        {
            foreach (DataGridViewRow ii in m_listMembers.Rows)
            {
                if (ii.Tag == null) continue;
                // An exact type comparison, so a Tag of a type derived from MemberData is skipped
                // too.
                if (ii.Tag.GetType() != typeof(MemberData)) continue;
                if (((MemberData)ii.Tag).ID == sID)
                {
                    ii.Selected = true;
                    return true;
                }
            }
            return false;
        }

        private void belowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                InsertNewMember(false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }

        }

        /// <summary>
        /// Only the new-value and current-value columns get custom painting; every other cell, and
        /// any of these two that yields no first string, falls back to the grid's default painting.
        /// </summary>
        private void m_listMembers_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == m_iNewValueColumnIndex ||
                    e.ColumnIndex == m_iCurrentValueColumnIndex)
                {
                    // A row index of -1 is the column header row.
                    if (e.RowIndex < 0) return;
                    var oRow = m_listMembers.Rows[e.RowIndex];
                    var oMem = oRow.Tag as MemberData;
                    if (oMem.IsNull()) return;
                    var clrText = e.CellStyle.ForeColor;
                    string sMember, sUpdate;
                    string sFirst = "";
                    string sSecond = "";
                    oMem.GetValues4Display(out sMember, out sUpdate, true);
                    // For subvars the cell shows the displayed value followed by the resolved
                    // subvar value, taken from the current or new side to match the column.
                    if (oMem.IsSubVar() != SubVarExpressionDropdown.SubVarType.NotSubVar || oMem.IsSubVarCurrent() != SubVarExpressionDropdown.SubVarType.NotSubVar)
                    {
                        if (e.ColumnIndex == m_iCurrentValueColumnIndex)
                        {
                            sFirst = sMember;
                            sSecond = oMem.m_sCurrentSubVarValue;
                        }
                        else
                        {
                            sFirst = sUpdate;
                            sSecond = oMem.m_sNewSubVarValue;
                        }
                    }
                    // A cell reference on the matching side replaces any subvar text and shows the
                    // value followed by the referenced value, with the main text in a fixed RGB
                    // color.
                    if (oMem.IsCurrentValueCellRef(out _) && e.ColumnIndex == m_iCurrentValueColumnIndex)
                    {
                        sFirst = sMember;
                        sSecond = oMem.m_sCurrentRefValue;
                        clrText = Color.FromArgb(50, 106, 199);
                    }
                    else if (oMem.IsNewValueCellRef(out _) && e.ColumnIndex == m_iNewValueColumnIndex)
                    {
                        sFirst = sUpdate;
                        sSecond = oMem.m_sNewRefValue;
                        clrText = Color.FromArgb(50, 106, 199);
                    }
                    // With no first string the handler returns before Handled is set, so the grid
                    // paints the cell itself.
                    if (string.IsNullOrWhiteSpace(sFirst)) return;

                    // The fill color follows the row's selection state so the custom text sits on
                    // the same background the grid would use.
                    var clrBack = oRow.Selected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor;

                    DrawStringsInCell(e, oRow, sFirst, sSecond, clrBack, clrText);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws sStr1 in clrText and then " " + sStr2 in dark gray right after it on one line,
        /// both cut with an ellipsis if too long, and marks the cell handled so the grid draws no
        /// text of its own.
        /// </summary>
        public static void DrawStringsInCell(DataGridViewCellPaintingEventArgs e, DataGridViewRow oRow, string sStr1, string sStr2, Color clrBack, Color clrText)
        {
            using (var brBack = new SolidBrush(clrBack))
            {
                var oFont = e.CellStyle.Font;
                var oBounds = e.CellBounds;

                e.PaintBackground(e.ClipBounds, false);
                // The divider strip at the bottom of the row is left out of the fill so the row
                // separator stays visible.
                oBounds.Height -= oRow.DividerHeight;
                e.Graphics.FillRectangle(brBack, oBounds);
                var tff = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
                // Text starts 3 pixels in from the cell's left edge; the width is not reduced for
                // this indent.
                oBounds.X += 3;
                // The first string's width is measured with the same flags used to draw it, so the
                // second string starts right where the first one ends.
                int iWidth1st = TextRenderer.MeasureText(e.Graphics, sStr1, oFont, new Size(0, 0), tff).Width;

                // Text 1
                TextRenderer.DrawText(e.Graphics, sStr1, oFont, oBounds, clrText, tff | TextFormatFlags.EndEllipsis);
                // Text 2
                oBounds.X += iWidth1st;
                // Example: a cell at X 100 and width 200 with a 60-pixel first string draws it
                // from X 103 and the second from X 163 with width 140.
                oBounds.Width -= iWidth1st;
                TextRenderer.DrawText(e.Graphics, " " + sStr2, oFont, oBounds, Color.DarkGray, tff | TextFormatFlags.EndEllipsis);

                e.Handled = true;
            }
        }
        /// <summary>
        /// Runs after the grid paints a row, so the border is drawn on top of the cell contents.
        /// </summary>
        private void m_listMembers_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            DrawSelectedRowBorder(e, m_listMembers);
        }

        /// <summary>
        /// Only selected rows get the dark gray frame; other rows are left as painted.
        /// </summary>
        public static void DrawSelectedRowBorder(DataGridViewRowPostPaintEventArgs e, DataGridView oGrid)
        {
            if (oGrid.Rows[e.RowIndex].Selected)
            {
                using (var oPen = new Pen(Color.DarkGray))
                {
                    int iWidth = 1;

                    oPen.Width = iWidth;

                    // With a 1-pixel pen the offset iWidth / 2 is 0 in integer division.
                    int iX1 = e.RowBounds.Left + iWidth / 2;
                    int iY1 = e.RowBounds.Top;
                    // One pixel is taken off width and height because DrawRectangle covers width+1
                    // by height+1 pixels; a 400 by 22 row gets a 399 by 21 rectangle that ends on
                    // its last pixel.
                    int iWidth1 = e.RowBounds.Width - iWidth;
                    int iHeight1 = e.RowBounds.Height - iWidth;

                    e.Graphics.DrawRectangle(oPen, iX1, iY1, iWidth1, iHeight1);
                }
            }
        }

        /// <summary>
        /// Needs a single-cell Excel range selection; anything else ends with a message and no
        /// form.
        /// </summary>
        public static void ShowDimensionFormulaReferencesManager(string sModel)
        {
            ResetFormattedReportRun();

            // A selection that isn't a Range, such as a shape, gives null here.
            Excel.Range rngResult = NorvoNorCF.Get.Selection as Excel.Range;
            if (rngResult.IsNull())
            {
                UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid, null, true);
                return;
            }
            if (rngResult.Count > 1)
            {
                UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_Reference_Manager_Single_Cell_Selection, null, true);
                return;
            }

            // Every collection and the formula count are set before processing so
            // ProcessNeonFormula starts from an empty state.
            var oFormulaManager = new NeonFormulaManager(false);
            oFormulaManager.m_sDisplayOption = "";
            oFormulaManager.m_mapDistinctDimensionMembers = new DistinctDimensionMembersMap(oFormulaManager);
            oFormulaManager.m_arModels = new List<string>();
            oFormulaManager.m_arSelectedModels = new HashSet<string>();
            oFormulaManager.m_sModel = sModel;
            oFormulaManager.m_iFormulaCount = 0;
            oFormulaManager.m_arSelectedNeonFormulas = new List<NeonFormulaInfo>();
            // Having passed the count check, the loop sees at most one cell; only formula
            // reference cells are added, with the model forced to sModel and an empty display.
            foreach (Excel.Range ii in rngResult)
            {
                UiDataPoint oUiData;
                if (IsFormulaReferenceCell(ii, out oUiData))
                {
                    oUiData.model = oFormulaManager.m_sModel;
                    oUiData.display = "";
                    oFormulaManager.m_arSelectedNeonFormulas.Add(new NeonFormulaInfo(oUiData, ii, true));
                }
            }

            foreach (var ii in oFormulaManager.m_arSelectedNeonFormulas)
            {
                oFormulaManager.ProcessNeonFormula(ii, true);
            }

            // Must run after all formulas are processed so that only the dimensions still missing
            // get filled.
            oFormulaManager.PostProcessFormulaReferences();

            var eMode = Mode.CreateNewFormulaReference;
            // An empty cell (count 0) opens in create mode and a cell holding one reference (count
            // 1) opens in modify mode; any other count shows the single-cell message and opens
            // nothing.
            if (oFormulaManager.m_iFormulaCount == 0 && rngResult.Cells.CountLarge == 1)
            {
                eMode = Mode.CreateNewFormulaReference;
            }
            else if (oFormulaManager.m_iFormulaCount == 1)
            {
                eMode = Mode.ModifyFormulaReference;
            }
            else
            {
                UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_Reference_Manager_Single_Cell_Selection, null, true);
                return;
            }
            // With no model given, the model last used for a formula is taken when one is known.
            if (String.IsNullOrWhiteSpace(oFormulaManager.m_sModel) && !String.IsNullOrWhiteSpace(NeonGlobals.m_sLastFormulaModel))
            {
                oFormulaManager.m_sModel = NeonGlobals.m_sLastFormulaModel;
            }

            oFormulaManager.ShowModal(eMode);
        }
        /// <summary>
        /// Asks the member map to fill the model's dimensions that have no member with skip entries
        /// of formula-reference type, passing an empty display string and a one-element list
        /// holding null.
        /// </summary>
        void PostProcessFormulaReferences()
        {
            m_mapDistinctDimensionMembers.FillMissingDimensionsWithSkip(m_sModel, "", UiDataPoint.Type.FormulaReference, new List<object> { null });
        }

        private void m_MenuItemMemberSelectFormulaReference_Click(object sender, EventArgs e)
        {
            try
            {
                ShowMemberSelector();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Skipping sets the SkipDimension flag and clears the new value; in the reference modes
        /// this happens unconditionally.
        /// </summary>
        private void OnSkipDimensionMenuItem(object sender, EventArgs e)
        {
            try
            {
                var oMemberData = GetSelectedMemberData();
                
                switch (m_eMode)
                {
                    case Mode.CreateNewFormulaReference:
                    case Mode.ModifyFormulaReference:
                        {
                            oMemberData.SkipDimension = true;
                            oMemberData.SetNewValue("", false);
                            UpdateMemberTable();
                        }
                        break;
                }

                // Outside those modes the attributes checkbox must be enabled and the map must
                // allow the skip; in a reference mode this block may also run and just repeats the
                // same assignments.
                if (IsAttributesCheckboxEnabled() && m_mapDistinctDimensionMembers.CanDimensionBeSkipped(oMemberData, false))
                {
                    oMemberData.SkipDimension = true;
                    oMemberData.SetNewValue("", false);
                    UpdateMemberTable();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Any check change in the shared models list marks it as changed; the flag is never
        /// cleared here.
        /// </summary>
        private void m_listSharedModels_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            m_bSharedModelsChanged = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                HideDropdown();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Decoration is drawn only in dropdown mode: the size grip in the bottom-right square of
        /// side cGrip and a 1-pixel frame inside the display rectangle.
        /// </summary>
        private void NeonFormulaManager_Paint(object sender, PaintEventArgs e)
        {
            if (m_bOpenAsDropdown)
            {
                Rectangle c = new Rectangle(this.ClientSize.Width - cGrip,
                                            this.ClientSize.Height - cGrip,
                                            cGrip, cGrip);
                ControlPaint.DrawSizeGrip(e.Graphics, this.BackColor, c);

                Rectangle rcRsize = new Rectangle(0, 0, this.ClientSize.Width, 0);
                e.Graphics.FillRectangle(Brushes.DarkBlue, rcRsize);

                Rectangle rc = this.DisplayRectangle;
                rc.Inflate(-1, -1);
                e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), rc);
            }
        }
        /// <summary>
        /// In dropdown mode WM_NCHITTEST (0x84) is answered here so the form can be dragged and
        /// resized; any other message, or a point in none of the zones, goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m_bOpenAsDropdown && m.Msg == 0x84)
            {
                // The low and high words of lParam are screen coordinates; the short cast and the
                // arithmetic shift keep them signed for monitors left of or above the primary one.
                var p = new Point((short)(m.LParam.ToInt32() & 0xffff), m.LParam.ToInt32() >> 16);
                p = this.PointToClient(p);
                // Points above the client area answer HTCAPTION (2), so dragging there moves the
                // window.
                if (p.Y < 0)
                {
                    m.Result = (IntPtr)2;
                    return;
                }
                // The corner is tested before the edges, since a corner point also meets both edge
                // tests; with a 300 by 200 client and cGrip 16, (290,190) gives HTBOTTOMRIGHT
                // (17).
                if (p.X >= this.ClientSize.Width - cGrip && p.Y >= this.ClientSize.Height - cGrip)
                {
                    m.Result = (IntPtr)17;
                    return;
                }
                // A point in the right strip, e.g. (290,50) in that example, gives HTRIGHT (11).
                if (p.X >= this.ClientSize.Width - cGrip)
                {
                    m.Result = (IntPtr)11;
                    return;
                }
                // A point in the bottom strip, e.g. (50,190), gives HTBOTTOM (15).
                if (p.Y >= this.ClientSize.Height - cGrip)
                {
                    m.Result = (IntPtr)15;
                    return;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Any edit of the save data value text marks it as changed; the flag is not cleared here.
        /// </summary>
        private void m_textSaveDataValue_TextChanged(object sender, System.EventArgs e)
        {
            m_bSaveDataValueChanged = true;
        }
    }
}
