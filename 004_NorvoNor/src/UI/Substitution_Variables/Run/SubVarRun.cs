/*
 * Shows the substitution variables in a grid, grouped by model and dimension, and lets the user
 * change each value or reset it before the whole set is passed to NorvoNorCF.Get.SetSubstVarRun.
 * ShowSubstVarsRun fills the static list and display option before the form is built, so it must
 * run first. Each grid row's Tag points at a list entry, so picking a member or resetting changes
 * that entry in place, and UpdateMemberTable then rebuilds every row from the list. m_oSelectedRow
 * carries the target row from ShowMemberSelector or OnActionsButton to the selector callback and
 * the context-menu handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor.UI.Substitution_Variables.Run
{

    public partial class SubVarRun : Form
    {
        /// <summary>
        /// Column indices stay -1 until SetupTable adds the columns; in the wide layout the order
        /// is Model 0, Dimension 1, Variable 2, Value 3, Actions 4.
        /// </summary>
        private int m_iSubVarColumn = -1;
        private int m_iValueColumn = -1;
        private int m_iActionsColumn = -1;
        private int m_iModelColumn = -1;
        private int m_iDimensionColumn = -1;
        /// <summary>
        /// The row whose Actions cell was last given a button, so SelectionChanged can blank it
        /// again once that row is no longer selected.
        /// </summary>
        private int m_iLastSelectedRow = -1;
        /// <summary>
        /// The row the member selector and context menu act on; the menu handlers cast its Tag
        /// without a null check, so they rely on OnActionsButton having set it first.
        /// </summary>
        private DataGridViewRow m_oSelectedRow = null;
        /// <summary>
        /// Static, filled by IsSubstVarsRun in ShowSubstVarsRun and passed as-is to the member
        /// selector dropdown.
        /// </summary>
        private static string m_sDisplayOption = null;
        /// <summary>
        /// Set to true when the dropdown opens and back to false in its closed callback.
        /// </summary>
        private static bool m_bMemberSelectionDropdownShown = false;

        /// <summary>
        /// Shared by every instance and filled before the form exists; Cancel does not undo values
        /// already changed in these entries, it only skips SetSubstVarRun.
        /// </summary>
        private static List<SubVarRunInfo> m_oSubVars = new List<SubVarRunInfo>();

        public class SubVarRunInfo
        {
            public string model;
            public string dimension;
            public string variable;
            public string defaultValue;

            // May be "", meaning, fall back on the default value...
            public string currentValue;
            public string defaultValueStatus;

            /// <summary>
            /// Returns the value in effect, e.g. currentValue "" with defaultValue "Q1" gives "Q1",
            /// while currentValue "Q2" gives "Q2".
            /// </summary>
            public string GetCurrentValue()
            {
                if (string.IsNullOrEmpty(currentValue))
                    return defaultValue;
                else
                    return currentValue;
            }

            /// <summary>
            /// Passing "" returns the entry to its default, which is how the reset menu item uses
            /// it.
            /// </summary>
            public void SetCurrentValue(string sSelectedMember)
            {
                currentValue = sSelectedMember;
            }

            /// <summary>
            /// An explicit value equal to the default also counts as default, e.g. currentValue
            /// "Q1" with default "Q1", so the value is greyed and the reset item is hidden.
            /// </summary>
            public bool IsDefaultValue()
            {
                return string.IsNullOrEmpty(currentValue) || (currentValue == defaultValue);
            }
        }

        public SubVarRun()
        {
            // KeyPreview lets the form see Escape before the grid does, for SubVarRun_KeyDown.
            InitializeComponent();

            ShowInTaskbar = false;
            KeyPreview = true;
            ShowIcon = false;
            MinimizeBox = false;
            MaximizeBox = false;

            FormBorderStyle = FormBorderStyle.Sizable;
            SizeGripStyle = SizeGripStyle.Show;

            // IsCompactFormat returns false, so the form opens 500 wide.
            this.Width = IsCompactFormat() ? 400 : 500;
            this.Height = 300;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The designer labels this button "Refresh"; every entry, changed or not, is handed over,
        /// and if that throws the message is shown and the form stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                NorvoNorCF.Get.SetSubstVarRun(m_oSubVars);
              
                Close();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Closes without handing the list back.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void SubVarRun_Load(object sender, EventArgs e)
        {
            try
            {
                // SetupTable must come first because AddRow indexes cells by the column fields it
                // assigns.
                SetupTable();
                UpdateMemberTable(false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        /// <summary>
        /// Switches between a two-column compact layout and the wide one; as it stands the wide
        /// layout is used everywhere.
        /// </summary>
        private bool IsCompactFormat()
        {
            return false;
        }

        private void SetupTable()
        {
            // Clears rows and columns and resets every index, so a repeat call rebuilds the grid
            // from scratch.
            m_listSubVars.Rows.Clear();
            m_listSubVars.Columns.Clear();

            m_iSubVarColumn = -1;
            m_iValueColumn = -1;
            m_iActionsColumn = -1;
            m_iModelColumn = -1;
            m_iDimensionColumn = -1;

            // The grid allows editing, but AddColumn makes every column read-only, so values
            // change only through the member selector.
            m_listSubVars.ReadOnly = false;
            m_listSubVars.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            m_listSubVars.MultiSelect = false;

            m_listSubVars.CellBorderStyle = DataGridViewCellBorderStyle.None;
            m_listSubVars.BorderStyle = BorderStyle.FixedSingle;

            m_listSubVars.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // The empty area below the rows takes the cell colour, so it blends with the rows.
            m_listSubVars.BackgroundColor = m_listSubVars.DefaultCellStyle.BackColor;

            m_listSubVars.DefaultCellStyle.Padding = new Padding(1);
            // The selection only gets a light grey fill with unchanged text colour; the visible
            // frame comes from DrawSelectedRowBorder in RowPostPaint.
            m_listSubVars.DefaultCellStyle.SelectionBackColor = Color.FromArgb(240, 240, 240);
            m_listSubVars.DefaultCellStyle.SelectionForeColor = m_listSubVars.DefaultCellStyle.ForeColor;

            m_listSubVars.AllowUserToResizeColumns = false;
            m_listSubVars.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            m_listSubVars.RowTemplate.Height += IsCompactFormat() ? 15 : 5;

            m_listSubVars.RowHeadersVisible = false;
            m_listSubVars.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            m_listSubVars.AllowUserToResizeRows = false;

            m_listSubVars.AllowUserToAddRows = false;
            m_listSubVars.AllowUserToDeleteRows = false;

            // "Model"
            if (!IsCompactFormat())
            {
                m_iModelColumn = AddColumn(Properties.Resources.SubVarRun_SetupTable_Model, DataGridViewAutoSizeColumnMode.Fill, false);

                // "Dimension"
                m_iDimensionColumn = AddColumn(Properties.Resources.SubVarRun_SetupTable_Dimension, DataGridViewAutoSizeColumnMode.Fill, false);
            }

            // "Variable"
            m_iSubVarColumn = AddColumn(Properties.Resources.SubVarRun_SetupTable_Variable, IsCompactFormat() ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.Fill, false);
            if (IsCompactFormat())
            {
                m_listSubVars.Columns[m_iSubVarColumn].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            }

            // "Value"
            m_iValueColumn = AddColumn(Properties.Resources.SubVarRun_SetupTable_Value, IsCompactFormat() ? DataGridViewAutoSizeColumnMode.AllCells : DataGridViewAutoSizeColumnMode.AllCells, false);
            m_listSubVars.Columns[m_iValueColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;

            // Actions
            m_iActionsColumn = AddColumn("", DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, false);
            m_listSubVars.Columns[m_iActionsColumn].ToolTipText = "";
        }

        /// <summary>
        /// Returns the index from Columns.Add, which the column fields store; every call here
        /// passes bBoldCells as false.
        /// </summary>
        private int AddColumn(string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells)
        {
            DataGridViewTextBoxColumn oCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            oCol.HeaderText = sCaption;
            oCol.ReadOnly = true;
            oCol.AutoSizeMode = eAutoSizeMode;
            oCol.Resizable = DataGridViewTriState.True;
            oCol.ToolTipText = "";
            if (sCaption != string.Empty)
            {
                oCol.MinimumWidth = 100;
            }
            oCol.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (bBoldCells)
            {
                DataGridViewCellStyle oBoldStyle = new DataGridViewCellStyle();
                Font oBoldFont = new Font(m_listSubVars.Font, FontStyle.Bold);
                oBoldStyle.Font = oBoldFont;
                oCol.DefaultCellStyle = oBoldStyle;
            }
            return m_listSubVars.Columns.Add(oCol);
        }

        private void UpdateMemberTable(bool bRetainVerticalScrollOffset)
        {
            // Rebuilds all rows from m_oSubVars with drawing suspended; the finally block resumes
            // drawing and resizes the columns even if a row fails.
            using (DisableUIEvents block = new DisableUIEvents(null, null))
            {
                try
                {
                    m_listSubVars.SuspendDrawing();

                    // Retain row offset...
                    int iVertOffset = m_listSubVars.SelectedRows.Count > 0 ? m_listSubVars.SelectedRows[0].Index : -1;
                    int iScrolledTopRow = m_listSubVars.FirstDisplayedScrollingRowIndex;

                    // The old row indices are gone after clearing, so the Actions tracking starts
                    // over.
                    m_iLastSelectedRow = -1;
                    m_listSubVars.Rows.Clear();

                    foreach (SubVarRunInfo oSubVar in m_oSubVars)
                    {
                        DataGridViewRow oNewRow = AddRow(oSubVar);
                    }

                    // Restore the selected row...
                    if (bRetainVerticalScrollOffset)
                    {
                        // E.g. row 3 selected and 5 rows rebuilt: row 3 becomes current again,
                        // which selects the full row; with only 3 rows no selection is restored.
                        if (iVertOffset >= 0 && m_listSubVars.RowCount > iVertOffset)
                        {
                            m_listSubVars.CurrentCell = m_listSubVars.Rows[iVertOffset].Cells[0];
                            m_iLastSelectedRow = iVertOffset;
                        }
                        m_listSubVars.FirstDisplayedScrollingRowIndex = iScrolledTopRow;
                    }
                }
                finally
                {
                    m_listSubVars.ResumeDrawing();
                    m_listSubVars.AutoResizeColumns();
                }
            }
        }

        private DataGridViewRow AddRow(SubVarRunInfo oSubVar)
        {
            // Cloning the template keeps the row height added in SetupTable.
            DataGridViewRow dgvRowTemplate = (DataGridViewRow)m_listSubVars.RowTemplate.Clone();

            bool bAddModelDim = true;
            if (IsCompactFormat())
            {
            }
            else
            {
                // Compares with the last row already added, which only groups correctly when
                // entries sharing a model and dimension are adjacent in m_oSubVars.
                int iRowCount = m_listSubVars.Rows.GetRowCount(DataGridViewElementStates.None);
                if (iRowCount - 1 >= 0)
                {
                    // E.g. (M1,D1,a), (M1,D1,b), (M1,D2,c): row b shows blank model and dimension,
                    // and adding c gives b a divider of 1, drawing a line between the groups.
                    DataGridViewRow oPrevRow = m_listSubVars.Rows[iRowCount - 1];

                    SubVarRunInfo oPrevSubVar = (SubVarRunInfo)oPrevRow.Tag;
                    if (oPrevSubVar.model == oSubVar.model && oPrevSubVar.dimension == oSubVar.dimension)
                    {
                        // Clear out the duplicates...
                        bAddModelDim = false;
                    }
                    else
                    {
                        // setting the divider height to non-zero, effectively hides the default border...
                        oPrevRow.DividerHeight += 1;
                    }
                }
            }

            List<object> oCols = new List<object>();
            if (IsCompactFormat())
            {
                // Compact layout puts variable, then dimension and model, into one cell;
                // CellPainting draws them as two lines.
                string sText = string.Format("{0}\r\n{1}, {2}", oSubVar.variable, oSubVar.dimension, oSubVar.model);
                oCols.Add(sText);
                oCols.Add(oSubVar.GetCurrentValue());
            }
            else
            {
                string sModel = "";
                string sDim = "";
                if (bAddModelDim)
                {
                    sModel = oSubVar.model;
                    sDim = oSubVar.dimension;
                }

                oCols.Add(sModel);
                oCols.Add(sDim);
                oCols.Add(oSubVar.variable);
                oCols.Add(oSubVar.GetCurrentValue());
            }

            // Values fill the cells in column order, so the Actions cell gets none and stays blank
            // until the row is selected.
            dgvRowTemplate.CreateCells(m_listSubVars, oCols.ToArray());
            // The Tag holds the list entry itself, so later changes through the row update the
            // shared list.
            dgvRowTemplate.Tag = oSubVar;

            m_listSubVars.Rows.Add(dgvRowTemplate);

            // Mark the default value.
            if (oSubVar.IsDefaultValue())
            {
                // Greying marks values that fall back on or equal the default.
                NeonFormulaManager.SetCellTextForeColor(dgvRowTemplate.Cells[m_iValueColumn], Color.Gray);
            }

            if (IsCompactFormat())
            {
                // Separate the variables on the cell level...
                dgvRowTemplate.DividerHeight += 1;
            }

            return dgvRowTemplate;
        }

        private void m_listSubVars_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Only the Variable and Value columns open the selector on double-click.
                if (e.ColumnIndex == m_iSubVarColumn || e.ColumnIndex == m_iValueColumn)
                {
                    ShowMemberSelector();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void ShowMemberSelector()
        {
            // no header...
            if (m_listSubVars.SelectedRows.Count != 1)
                return;

            // Stored so OnMemberSelected can find the entry after the dropdown returns.
            m_oSelectedRow = m_listSubVars.SelectedRows[0];
            SubVarRunInfo oSubVar = (SubVarRunInfo)m_oSelectedRow.Tag;

            // The dropdown is placed over the Value cell, converted to screen coordinates.
            Rectangle oManualBounds = m_listSubVars.RectangleToScreen(m_listSubVars.GetCellDisplayRectangle(m_iValueColumn, m_oSelectedRow.Index, false));

            string sSelection = "";
            // The dropdown starts on the value in effect, which is the default when none was
            // chosen.
            sSelection = oSubVar.GetCurrentValue();

            MemberSelectorTreeDlg.DisplayDropdown(oSubVar.model, oSubVar.dimension, sSelection, m_sDisplayOption, oManualBounds, MemberSelectorTreeDlg.SubVarDisplay.Members, new MemberSelectorTreeDlg.OnMemberSelected(OnMemberSelected), new MemberSelectorTreeDlg.OnClosed(OnMemberSelectorClosed), "", false, false, null, null, null, null, false);

            m_bMemberSelectionDropdownShown = true;
        }

        private void OnMemberSelected(string sSelectedMember)
        {
            // Neon doesn't do this for us, as it does with the Excel cellrefs...
            SetNewSelection(sSelectedMember, false);
        }

        /// <summary>
        /// Ignores blank picks and the value already in effect, e.g. default "Q1" and pick "Q1"
        /// does nothing, while pick "Q2" stores "Q2" and rebuilds with the scroll position kept,
        /// ungreying the value.
        /// </summary>
        private void SetNewSelection(string sSelectedMember, bool bCellRef)
        {
            if (NeonExtensions.IsNull(m_oSelectedRow))
                return;

            SubVarRunInfo oSubVar = (SubVarRunInfo)m_oSelectedRow.Tag;

            if (!string.IsNullOrWhiteSpace(sSelectedMember) && sSelectedMember != oSubVar.GetCurrentValue())
            {
                oSubVar.SetCurrentValue(sSelectedMember);
                UpdateMemberTable(true);
            }
        }

        private void OnMemberSelectorClosed(bool bMemberSelected)
        {
            m_bMemberSelectionDropdownShown = false;
        }

        private void m_listSubVars_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // The previously tracked row is now deselected, so SetupActionsButton blanks its
                // Actions cell before the new row gets its button; only the selected row shows
                // one.
                if (m_iLastSelectedRow >= 0 && m_listSubVars.RowCount > m_iLastSelectedRow)
                {
                    SetupActionsButton(m_iLastSelectedRow);
                    m_iLastSelectedRow = -1;
                }

                if (m_listSubVars.SelectedRows.Count > 0)
                {
                    m_iLastSelectedRow = m_listSubVars.SelectedRows[0].Index;
                    SetupActionsButton(m_iLastSelectedRow);
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        // PERF: Grab any data we need, when the user changes the selection.
        private void SetupActionsButton(int iRow)
        {
            // A selected row gets an image button, added only once, with grey and black icons; any
            // other row has the cell blanked with drawing suspended.
            DataGridViewRow dgvRow = m_listSubVars.Rows[iRow];
            if (dgvRow.Selected)
            {
                if (!(dgvRow.Cells[m_iActionsColumn] is NeonFormulaManager.ButtonCellWithImage))
                {
                    dgvRow.Cells[m_iActionsColumn] = new NeonFormulaManager.ButtonCellWithImage(global::NorvoNor.Properties.Resources.naviconGray, global::NorvoNor.Properties.Resources.naviconBlack);
                    DataGridViewButtonCell dgvButton = (NeonFormulaManager.ButtonCellWithImage)dgvRow.Cells[m_iActionsColumn];
                }
            }
            else
            {
                try
                {
                    m_listSubVars.SuspendDrawing();
                    NeonFormulaManager.MakeCellBlank(dgvRow, m_iActionsColumn);
                }
                finally
                {
                    m_listSubVars.ResumeDrawing();
                }

            }
        }

        private void m_listSubVars_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            try
            {
                // The compact format is too narrow to draw the bounding box around the selected row...
                if (!IsCompactFormat())
                {
                    // Painting errors are swallowed so a failed border draw cannot raise a message
                    // during every repaint.
                    NeonFormulaManager.DrawSelectedRowBorder(e, m_listSubVars);
                }
            }
            catch
            {
            }
        }

        private void m_listSubVars_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Header clicks have a negative row or column index and are ignored.
                if (e.RowIndex < 0 || e.ColumnIndex < 0)
                    return;
                DataGridViewRow dgvRow = m_listSubVars.Rows[e.RowIndex];

                // Button cells exist only in the Actions column of the selected row, so this opens
                // the actions menu.
                if (dgvRow.Cells[e.ColumnIndex] is DataGridViewButtonCell)
                {
                    OnActionsButton(dgvRow);
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void OnActionsButton(DataGridViewRow oSelectedRow)
        {
            // The target row comes from the grid's selection rather than the argument; the menu
            // then opens below the Actions cell's lower-left corner.
            m_oSelectedRow = m_listSubVars.SelectedRows[0];
            Rectangle oBounds = m_listSubVars.GetCellDisplayRectangle(m_iActionsColumn, oSelectedRow.Index, false);
            Point ptMap = new Point(oBounds.Left, oBounds.Bottom);
            ptMap = m_listSubVars.PointToScreen(ptMap);
            m_menuContext.Show(ptMap);
        }

        // From Excel's right-click/Substitution variable
        public static void ShowSubstVarsRun()
        {
            // Loads the list and display option through the ref parameters; with no variables a
            // message is shown and no form is built.
            if (!IsSubstVarsRun(ref m_oSubVars, ref m_sDisplayOption))
            {
                UserNotification.ShowMessage(Properties.Resources.SubVarsRun_NoSubVars);
                return;
            }

            SubVarRun subVarRun = new SubVarRun();
            // Modal, so the call returns only after the form closes.
            subVarRun.ShowDialog();
        }

        private void m_listSubVars_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                // Only horizontal scrolling triggers a redraw of the selected row.
                if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                {
                    RedrawSelectRow();
                }
            }
            catch (Exception )
            {
            }
        }

        private void RedrawSelectRow()
        {
            if (m_listSubVars.SelectedRows.Count > 0)
            {
                // Fixes unfocused row border clipping...
                m_listSubVars.InvalidateRow(m_listSubVars.SelectedRows[0].Index);
                m_listSubVars.Update();
            }
        }

        private void m_listSubVars_Resize(object sender, EventArgs e)
        {
            try
            {
                // Resizing also redraws the selected row so its border follows the new width.
                RedrawSelectRow();
            }
            catch (Exception)
            {
            }
        }

        // Any global run subvars exist?
        public static bool IsSubstVarsRun()
        {
            // Throwaway locals are passed so the check leaves the form's static list and display
            // option untouched.
            List<SubVarRunInfo> oSubVars = null;
            string dummy = "";
            return IsSubstVarsRun(ref oSubVars, ref dummy);
        }

        private void SubVarRun_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Keys key = e.KeyCode;
                // Escape closes the form without handing the list back, like Cancel.
                if (key == Keys.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, this);
            }
        }

        private void m_menuMemberSelector_Click(object sender, EventArgs e)
        {
            ShowMemberSelector();
        }

        private void m_menuResetToDefault_Click(object sender, EventArgs e)
        {
            SubVarRunInfo oSubVar = (SubVarRunInfo)m_oSelectedRow.Tag;
            // "" makes GetCurrentValue fall back on the default, and the rebuild greys the value
            // again.
            oSubVar.SetCurrentValue("");

            UpdateMemberTable(true);
        }

        private void m_menuContext_Opening(object sender, CancelEventArgs e)
        {
            SubVarRunInfo info = (SubVarRunInfo)m_oSelectedRow.Tag;

            m_menuMemberSelector.Available = true;
            // Reset is offered only when a non-default value is in effect.
            m_menuResetToDefault.Available = !info.IsDefaultValue();
        }

        /// <summary>
        /// Paints the multiple strings withing a single cell like so:
        ///    str1
        ///    str2
        /// </summary>
        private void m_listSubVars_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Custom painting runs only in the compact layout; otherwise the grid paints normally.
            if (!IsCompactFormat())
                return;

            // Paint the variables...
            if(e.ColumnIndex == m_iSubVarColumn && e.RowIndex >= 0)
            {
                DataGridViewRow oRow = m_listSubVars.Rows[e.RowIndex];
                SubVarRunInfo subVar = oRow.Tag as SubVarRunInfo;
                if (NeonExtensions.NotNull(subVar))
                {
                    DrawStringsInCell(e, oRow, subVar.variable, subVar.dimension + ", " + subVar.model, oRow.Selected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor, e.CellStyle.ForeColor);
                }
            }
        }

        private static void DrawStringsInCell(DataGridViewCellPaintingEventArgs e, DataGridViewRow oRow, string sStr1, string sStr2, Color clrBack, Color clrText)
        {
            // Fills the cell minus the divider so the group line stays visible, then splits the
            // height in two, e.g. a 32-pixel cell with divider 1 fills 31 and draws each line in a
            // 15-pixel half.
            using(Brush brBack = new SolidBrush(clrBack))
            {
                Font ftCell = e.CellStyle.Font;

                Rectangle rtCell = e.CellBounds;
                e.PaintBackground(e.ClipBounds, false);
                rtCell.Height -= oRow.DividerHeight;
                e.Graphics.FillRectangle(brBack, rtCell);
                
                TextFormatFlags vertFlag = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
                rtCell.X = rtCell.X + 3;
                rtCell.Height = rtCell.Height / 2;
                int iStrWidth = TextRenderer.MeasureText(e.Graphics, sStr1, ftCell, new Size(0, 0), vertFlag).Width;
                TextRenderer.DrawText(e.Graphics, sStr1, ftCell, rtCell, clrText, vertFlag | TextFormatFlags.EndEllipsis);
                // Second part of the cell...
                rtCell.Offset(0, rtCell.Height);
                // The second line is drawn in dark grey, and both lines end in an ellipsis when
                // too long.
                TextRenderer.DrawText(e.Graphics, sStr2, ftCell, rtCell, Color.DarkGray, vertFlag | TextFormatFlags.EndEllipsis);

                // Handled stops the grid from painting the cell's own text over these lines.
                e.Handled = true;
            }
        }

        public static bool IsSubstVarsRun(ref List<SubVarRunInfo> oSubVars, ref string sDisplayOption)
        {
            // Hands both ref parameters to NorvoNorCF.Get, which fills them.
            return NorvoNorCF.Get.IsSubstVarsRun(ref oSubVars, ref sDisplayOption);           
        }

        public static string GetOptionsKey()
        {
            return "subVarInfo";
        }
    }
}
