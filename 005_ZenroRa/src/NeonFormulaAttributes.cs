/*
 * Shows a dialog that lists the read-only and scaling attribute values carried by the data point
 * formulas in the current Excel selection. The user can pick a new value for each group or
 * reassign a group to other cells, and the changes are written back into each cell's range comment
 * on Update. ShowAttributesManager fills the static m_arAttributes model (Attributes, Attribute,
 * AttributeValues, AttributeValue) before the form exists, so the form and the nested classes
 * share that one model. UpdateTable turns each AttributeValue into one grid row tagged with it.
 * Dropdown picks and edit-ref reselections change only the model until btnOK_Click calls
 * Save2Sheet. Excel windows stay disabled while the dialog is open and are enabled only in
 * edit-ref mode, when Excel selections arrive through the static OnExcelSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;


using ExcelShared.RangeProcessor;
using ExcelShared;

using NorvoNor;
using NorvoNor.Hooks;
using static NorvoNor.NeonFormulaManager;
using NorvoNor.UiApi;

namespace ZenroRa
{
    public class NeonFormulaAttributes : Form
    {
        /// <summary>
        /// Index of the row whose actions cell SetupActionsButton works on; -1 means none.
        /// UpdateTable and m_listAttributes_SelectionChanged point it first at the old row, then at
        /// the new one.
        /// </summary>
        private int m_iLastSelectedRow = -1;

        /// <summary>
        /// Static model shared with the nested classes. AttributeValue.GetAttribute reads it, so
        /// SetupAttributes must have replaced it before any cell is added or any value is queried.
        /// It holds one Attribute per SupportedAttributes member, Readonly first.
        /// </summary>
        private static Attributes m_arAttributes;
        /// <summary>
        /// Column indexes returned by AddColumn in SetupTable: name 0, value 1, applies-to 2,
        /// actions 3. The value index and the dropdown index name the same column.
        /// </summary>
        private int m_iAttributeNameColIndex;
        private int m_iNewValueColumnIndex;
        private int m_iValueDropdownColumn;
        private int m_iActionsColumn;
        private int m_iAppliesToRangeColumn;

        /// <summary>
        /// The single open dialog. ShowAttributesManager returns early while it is visible and
        /// CloseForm sets it back to null, so the static Excel hooks act only on this instance.
        /// </summary>
        private static NeonFormulaAttributes m_formAttributes;
        /// <summary>
        /// Range chosen in Excel during edit-ref mode; it starts as the edited value's cells and is
        /// replaced on each Excel selection change.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range m_oEditRefRange = null;
        private bool m_bEditRefMode = false;
        private Microsoft.Office.Interop.Excel.Range m_oInitialSelectionRange = null; // save original selection to restore without Excel EnableWindow() and SetForegroundWindow()
        /// <summary>
        /// The row value being re-pointed in edit-ref mode, taken from the current row when the
        /// mode starts.
        /// </summary>
        private AttributeValue m_oEditRefValue = null;
        /// <summary>
        /// Set once the edit box text differs from its previous text after an Excel selection
        /// change. Only when it is set does VerifyNewRangeSelection check the range and
        /// SetEditRefMode(false) commit it.
        /// </summary>
        private bool m_bEditRefSelectionChanged = false;
        /// <summary>
        /// Form height before ResizeControls shrank the form for edit-ref mode; it is restored when
        /// the mode ends.
        /// </summary>
        private int m_iNormalHeight;

        /// <summary>
        /// Buttons placed inside m_textRefEdit by ConfigureRefEditBox. Commit leaves edit-ref mode
        /// and keeps the new range; cancel leaves it and discards the range.
        /// </summary>
        private FlatPopupButton m_btnRefEditCommit;
        private FlatPopupButton m_btnRefEditCancel;

        private System.ComponentModel.IContainer components = null;
        private Button btnCancel;
        private Button btnOK;
        private DataGridView m_listAttributes;
        private TextBox m_textRefEdit;

        /// <summary>
        /// Builds the designer controls and centres the form on screen; the grid and the model view
        /// are filled later in the Load handler.
        /// </summary>
        public NeonFormulaAttributes()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Writes every pending value and range change from the static model to the sheet's range
        /// comments, then flags the report sheet as changed and closes. Saving runs inside a
        /// PauseExcelWindowRedrawsAndEvents scope, which is disposed before the flag is set.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            using (new PauseExcelWindowRedrawsAndEvents())
            {
                m_arAttributes.Save2Sheet();
            }
            NorvoNorCF.Get.isReportSheetChanged = true;
            CloseForm();
        }

        /// <summary>
        /// Runs once the form loads. It disables the Excel windows so the dialog behaves modally,
        /// forces list mode, then sizes the form, wires the edit box buttons and fills the grid.
        /// SetEditRefMode(false) passes its check here because m_bEditRefSelectionChanged starts
        /// false and no saved selection exists to restore.
        /// </summary>
        private void NeonFormulaAttributes_Load(object sender, EventArgs e)
        {
            EnableExcel(false);
            SetEditRefMode(false);

            // KeyPreview lets NeonFormulaAttributes_KeyDown see Escape even while the grid has
            // focus.
            KeyPreview = true;
            ShowIcon = false;
            SizeGripStyle = SizeGripStyle.Show;
            Width = 500;
            Height = 250;
            ConfigureRefEditBox();
            SetupTable();
            UpdateTable(false);
        }
        /// <summary>
        /// Rebuilds the grid's columns and look from scratch. AddColumn makes every column
        /// read-only and only the value column is opened again, so that is the only column the user
        /// can edit.
        /// </summary>
        private void SetupTable()
        {
            m_listAttributes.Rows.Clear();
            m_listAttributes.Columns.Clear();

            m_listAttributes.ShowCellToolTips = false;
            m_listAttributes.ReadOnly = false;

            m_listAttributes.CellBorderStyle = DataGridViewCellBorderStyle.None; // neater inner border
            m_listAttributes.BorderStyle = BorderStyle.FixedSingle;
            m_listAttributes.SelectionMode = DataGridViewSelectionMode.FullRowSelect; // full row selection like filter list
            m_listAttributes.BackgroundColor = m_listAttributes.DefaultCellStyle.BackColor;
            m_listAttributes.DefaultCellStyle.Padding = new Padding(1);
            m_listAttributes.DefaultCellStyle.SelectionBackColor = Color.FromArgb(240, 240, 240);
            m_listAttributes.DefaultCellStyle.SelectionForeColor = m_listAttributes.DefaultCellStyle.ForeColor;

            m_listAttributes.AllowUserToResizeColumns = false;
            m_listAttributes.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill; // resize columns when dlg is resized
            m_listAttributes.RowHeadersVisible = false; // no left margin
            m_listAttributes.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None; // no auto-resizing of rows
            m_listAttributes.AllowUserToResizeRows = false;
            m_listAttributes.AllowUserToAddRows = false;

            // The column order set here fixes the cell order UpdateTable passes to CreateCells:
            // name, value, applies-to, actions.
            m_iAttributeNameColIndex = AddColumn(Properties.Resources.Attribute_Manager_Column_Property, DataGridViewAutoSizeColumnMode.AllCells, true);
            m_iNewValueColumnIndex = AddColumn(Properties.Resources.Attribute_Manager_Column_Value, DataGridViewAutoSizeColumnMode.AllCells, false);
            m_iValueDropdownColumn = m_iNewValueColumnIndex;
            m_listAttributes.Columns[m_iValueDropdownColumn].ReadOnly = false;
            m_iAppliesToRangeColumn = AddColumn(Properties.Resources.Attribute_Manager_Column_Range, DataGridViewAutoSizeColumnMode.Fill, false);
            // The actions column has no caption and sizes to its cells only; on the selected row
            // it holds the edit-ref button.
            m_iActionsColumn = AddColumn("", DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, false);
            m_listAttributes.Columns[m_iActionsColumn].ToolTipText = "";

            m_listAttributes.MultiSelect = false;
        }

        /// <summary>
        /// Appends a read-only, unsortable text column and returns the index Columns.Add gives it.
        /// With bBoldCells the column gets a bold copy of the grid font.
        /// </summary>
        private int AddColumn(string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells)
        {
            DataGridViewTextBoxColumn oColumn = new DataGridViewTextBoxColumn();
            oColumn.HeaderText = sCaption;
            oColumn.ReadOnly = true;
            oColumn.AutoSizeMode = eAutoSizeMode;
            oColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (bBoldCells)
            {
                DataGridViewCellStyle oCellStyle = new DataGridViewCellStyle();
                oCellStyle.Font = new Font(m_listAttributes.Font, FontStyle.Bold);
                oColumn.DefaultCellStyle = oCellStyle;
            }
            return m_listAttributes.Columns.Add(oColumn);
        }

        /// <summary>
        /// Entry point. It does nothing while a dialog is visible. Otherwise it collects the data
        /// point formulas of the Excel selection into a fresh static model and shows a new dialog
        /// owned by the Excel window. The same message appears when there is no selection and when
        /// the selection holds no such formulas, and in both cases no dialog is created.
        /// </summary>
        public static void ShowAttributesManager()
        {
            if (!m_formAttributes.IsNull() && m_formAttributes.Visible)
            {
                return;
            }

            Microsoft.Office.Interop.Excel.Range oSelection = Ribbon.GetSelectedRange(false);
            if (oSelection.IsNull())
            {
                UserNotification.ShowMessage(Properties.Resources.Current_selection_doesnt_contain_NEON_formulas);
                return;
            }
            // The model must exist before the loop below adds cells to it, and it replaces any
            // model left by an earlier dialog.
            SetupAttributes();

            foreach (NeonFormulaInfo oNeonFormula in CommonImplHelper.FindNeonFormulasInFormattedReportDesign(oSelection, UiDataPoint.Type.DataPoint))
            {
                m_arAttributes.AddExcelCell(oNeonFormula.Range, oNeonFormula.NeonFormula);
            }
            // GetCellCount counts each formula cell added. For example, 4 found cells give 4 even
            // though each cell is filed under both attributes.
            if (m_arAttributes.GetCellCount() == 0)
            {
                UserNotification.ShowMessage(Properties.Resources.Current_selection_doesnt_contain_NEON_formulas);
                return;
            }
            m_formAttributes = new NeonFormulaAttributes();
            m_formAttributes.Show(new ExcelWndWrapper());
        }

        private static void SetupAttributes()
        {
            m_arAttributes = new Attributes();
        }

        /// <summary>
        /// Builds the text shown for a range. With a non-negative count it gives the count and the
        /// cells label, then the reselected label when bChanged and the address when bShowAddress;
        /// for example, 3 changed cells give "3 &lt;cells&gt; &lt;reselected&gt; - A1:A3". With a
        /// negative count it gives only " = " and the address, the form used by the edit box.
        /// get_AddressLocal(false, false) yields the address without $ signs.
        /// </summary>
        public static string GetAppliesToRangeDisplay(Microsoft.Office.Interop.Excel.Range oRange, int iCellCount, bool bChanged, bool bShowAddress)
        {
            string sRange = oRange.get_AddressLocal(false, false);
            if (iCellCount >= 0)
            {
                return $"{iCellCount} {Properties.Resources.Attribute_Manager_AppliesTo_Cells}{(bChanged ? " " + Properties.Resources.Attribute_Manager_AppliesTo_Reselected : "")}{(bShowAddress ? $" - {sRange}" : "")}";
            }
            else
            {
                return $" = {sRange}";
            }
        }

        /// <summary>
        /// Refills the grid with one row per AttributeValue, grouped by attribute in model order.
        /// DisableUIEvents keeps the selection and dirty handlers out while rows are replaced. With
        /// bRetainVerticalScrollOffset the old selected row index and scroll position are put back,
        /// provided that row still exists.
        /// </summary>
        private void UpdateTable(bool bRetainVerticalScrollOffset)
        {
            using (new DisableUIEvents())
            {
                // Selection and scroll position are read before Rows.Clear drops them.
                int iSelectedRow = (m_listAttributes.SelectedRows.Count > 0 ? m_listAttributes.SelectedRows[0].Index : -1);
                int iFirstDisplayedRow = m_listAttributes.FirstDisplayedScrollingRowIndex;

                m_iLastSelectedRow = -1;
                m_listAttributes.Rows.Clear();

                foreach (Attribute oAttribute in m_arAttributes)
                {
                    int iCount = 0;
                    foreach (AttributeValue oValue in oAttribute.m_arActualValues)
                    {
                        iCount++;
                        DataGridViewRow oRow = (DataGridViewRow)m_listAttributes.RowTemplate.Clone();

                        // Only the first row of each attribute shows the attribute name; further
                        // values of the same attribute leave the name cell empty.
                        string sAttribute = iCount > 1 ? "" : oAttribute.m_sName;
                        string sAppliesTo = oValue.GetAppliesTo4Display();

                        // Values follow the column order from SetupTable. The value cell is left
                        // empty here because SetupValueDropdown replaces it with a combo box cell.
                        oRow.CreateCells(m_listAttributes, sAttribute, "", sAppliesTo, "");
                        // The row's Tag is how every handler finds the AttributeValue behind a
                        // row.
                        oRow.Tag = oValue;

                        int iRow = m_listAttributes.Rows.Add(oRow);
                        // From here on the code works on the row as stored in the grid at the
                        // index Rows.Add returned.
                        oRow = m_listAttributes.Rows[iRow];
                        SetupValueDropdown(oRow);
                        // The first value of each attribute after the first one adds a pixel to
                        // the divider under the row above, drawing a line between attribute
                        // groups.
                        if (iCount == 1 && oRow.Index > 0)
                        {
                            m_listAttributes.Rows[oRow.Index - 1].DividerHeight += 1;
                        }
                    }
                }
                // Points the actions logic at the current row so that SetupActionsButton gives it
                // the button when it is selected.
                m_iLastSelectedRow = m_listAttributes.CurrentRow.Index;
                SetupActionsButton();
                if (bRetainVerticalScrollOffset)
                {
                    if (iSelectedRow >= 0 && m_listAttributes.RowCount > iSelectedRow)
                    {
                        m_listAttributes.Rows[iSelectedRow].Selected = true;
                    }
                    m_listAttributes.FirstDisplayedScrollingRowIndex = iFirstDisplayedRow;
                }
            }
        }

        /// <summary>
        /// Moves the edit-ref button and the visible dropdown from the previously selected row to
        /// the newly selected one. SetupActionsButton acts on m_iLastSelectedRow, so it is called
        /// first while that field still names the old, now unselected row, which blanks its actions
        /// cell and hides its combo. It is called again after the field is set to the new row.
        /// </summary>
        private void m_listAttributes_SelectionChanged(object sender, EventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
            if (m_iLastSelectedRow >= 0 && m_listAttributes.RowCount > m_iLastSelectedRow)
            {
                SetupActionsButton();

                m_iLastSelectedRow = -1;
            }
            if (m_listAttributes.SelectedRows.Count > 0)
            {
                DataGridViewRow oSelectedRow = m_listAttributes.SelectedRows[0];
                m_iLastSelectedRow = oSelectedRow.Index;

                SetupActionsButton();
            }
        }

        /// <summary>
        /// For the row named by m_iLastSelectedRow: if the row is selected, the actions cell gets
        /// the image button and the value combo gets its drop-down look. Otherwise the actions cell
        /// becomes a blank read-only text cell and the combo is drawn as plain text. A button cell
        /// already in place is kept, so repeated calls do not recreate it.
        /// </summary>
        private void SetupActionsButton()
        {
            DataGridViewRow oRow = m_listAttributes.Rows[m_iLastSelectedRow];
            if (oRow.Selected)
            {
                if (!(oRow.Cells[m_iActionsColumn] is ButtonCellWithImage))
                {
                    oRow.Cells[m_iActionsColumn] = new ButtonCellWithImage(Properties.Resources.EditRefBeginGrayedOut, Properties.Resources.EditRefBegin);
                    ((ButtonCellWithImage)oRow.Cells[m_iActionsColumn]).ToolTipText = Properties.Resources.Attribute_Manager_EditRef_Start_Tooltip;
                }

                ((DataGridViewComboBoxCell)oRow.Cells[m_iValueDropdownColumn]).DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            }
            else
            {
                SetBlankCell(oRow, m_iActionsColumn);

                ((DataGridViewComboBoxCell)oRow.Cells[m_iValueDropdownColumn]).DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            }
        }

        /// <summary>
        /// Makes the row's value cell a combo box that lists the attribute's value definitions; the
        /// combo is created only on the first call for a row. It then selects the definition of the
        /// pending new value, or of the original value when none is pending. Items and Value are
        /// the same AttributeValueDefinition objects from m_arValueDefinitions, and ToString
        /// supplies their display text.
        /// </summary>
        private void SetupValueDropdown(DataGridViewRow oRow)
        {
            AttributeValue oValue = (AttributeValue)oRow.Tag;
            DataGridViewComboBoxCell oValueCell = null;
            if (!(oRow.Cells[m_iValueDropdownColumn] is DataGridViewComboBoxCell))
            {
                oRow.Cells[m_iValueDropdownColumn] = new DataGridViewComboBoxCell();
                oValueCell = (DataGridViewComboBoxCell)oRow.Cells[m_iValueDropdownColumn];
                // The combo starts with no drop-down look; SetupActionsButton switches it to a
                // combo once the row is selected.
                oValueCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                oValueCell.ReadOnly = false; // otherwise the list will not open on click but ; by default cells are readonly
                foreach (var oDefinition in oValue.GetAttribute().m_arValueDefinitions)
                {
                    oValueCell.Items.Add(oDefinition);
                }
            }
            else
            {
                oValueCell = (DataGridViewComboBoxCell)oRow.Cells[m_iValueDropdownColumn];
            }
            // GetDefinition(true) returns null when no new value is pending, which makes the code
            // fall back to the original value's definition.
            AttributeValueDefinition oDefinition4NewValue = oValue.GetDefinition(true);
            if (oDefinition4NewValue.IsNull())
            {
                oValueCell.Value = oValue.GetDefinition(false);
            }
            else
            {
                oValueCell.Value = oDefinition4NewValue;
            }
            oValueCell.ToolTipText = "";
        }

        /// <summary>
        /// Replaces a cell with a read-only text cell. Its value is cleared unless the column is
        /// the value dropdown column.
        /// </summary>
        private void SetBlankCell(DataGridViewRow oRow, int iColumn)
        {
            oRow.Cells[iColumn] = new DataGridViewTextBoxCell();
            DataGridViewTextBoxCell oTextBoxCell = (DataGridViewTextBoxCell)oRow.Cells[iColumn];
            if (iColumn != m_iValueDropdownColumn)
            {
                oTextBoxCell.Value = "";
            }
            oTextBoxCell.ReadOnly = true;
        }

        private void m_listAttributes_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
        }

        private void m_listAttributes_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
        }

        /// <summary>
        /// Handling DataError, even with an empty body, keeps the DataGridView from showing its
        /// default error dialog for cell value errors.
        /// </summary>
        private void m_listAttributes_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Called from outside with each new Excel selection. It is ignored unless the dialog is in
        /// edit-ref mode; in that mode the selection becomes the candidate range and the edit box
        /// text is refreshed, which may mark the selection as changed.
        /// </summary>
        public static void OnExcelSelectionChanged(Microsoft.Office.Interop.Excel.Range oNewSelection)
        {
            if (!IsEditRefMode())
            {
                return;
            }
            m_formAttributes.m_oEditRefRange = oNewSelection;
            m_formAttributes.UpdateRefEditText(true);
        }

        /// <summary>
        /// Called for Excel events other than selection changes. In edit-ref mode it closes the
        /// dialog without saving.
        /// </summary>
        public static void OnExcelEventOtherThanSelectionChanged()
        {
            if (!IsEditRefMode())
            {
                return;
            }
            // our dialog should not be a modal dialog but it is... close it to avoid showing a closed Excel wnd
            m_formAttributes.CloseForm();
        }

        /// <summary>
        /// True only while a dialog instance exists, is visible and is in edit-ref mode. The static
        /// Excel hooks use this to decide whether to act.
        /// </summary>
        public static bool IsEditRefMode()
        {
            return !m_formAttributes.IsNull() && m_formAttributes.Visible && m_formAttributes.m_bEditRefMode;
        }
        /// <summary>
        /// Leaves edit-ref mode before closing so that IsEditRefMode is false while the form
        /// closes. It then drops the static instance so the next ShowAttributesManager builds a new
        /// dialog. The FormClosed handler re-enables Excel.
        /// </summary>
        private void CloseForm()
        {
            m_bEditRefMode = false;
            Close();
            m_formAttributes = null;
        }

        private void OnActionsButton(DataGridViewRow oSelectedRow)
        {
            EditRef(true);
        }

        /// <summary>
        /// Switches edit-ref mode on or off. Only when SetEditRefMode accepts the switch does the
        /// form change size, and Excel then gets enabled and focused (mode on) or disabled again
        /// (mode off).
        /// </summary>
        private void EditRef(bool bEdit)
        {
            if (SetEditRefMode(bEdit))
            {
                ResizeControls(true);
                // bSetFocus matters only when enabling, so leaving the mode disables Excel without
                // activating it.
                EnableExcel(bEdit, true);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when leaving edit-ref mode with a rejected range.
        /// Otherwise it swaps between the edit box on its own and the grid with its buttons.
        /// </summary>
        private bool SetEditRefMode(bool bSet)
        {
            if (bSet)
            {
                m_bEditRefMode = true;
                // Entering the mode works on the grid's current row, which the actions button
                // click has just made current.
                m_oEditRefValue = (AttributeValue)m_listAttributes.CurrentRow.Tag;
                m_oEditRefRange = m_oEditRefValue.GetRange();
                // Kept so that leaving the mode can restore the user's selection from before the
                // dialog moved it.
                m_oInitialSelectionRange = NeonGlobals.excelApplication.Selection;

                // Selecting the value's cells in Excel shows the user which cells the row covers.
                m_oEditRefRange.Select();
                // The default value row gets no commit button, so its cells can only be viewed and
                // the mode can only be left by cancel.
                m_btnRefEditCommit.Visible = !m_oEditRefValue.IsDefault();
                // With false, the change flag is reset so that each new edit starts unchanged.
                UpdateRefEditText(false);

                m_textRefEdit.Show();
                m_listAttributes.Hide();
                btnOK.Hide();
                btnCancel.Hide();
            }
            else
            {
                if (!VerifyNewRangeSelection())
                {
                    return false;
                }

                m_bEditRefMode = false;
                m_textRefEdit.Hide();
                m_listAttributes.Show();
                btnOK.Show();
                btnCancel.Show();

                // At load no selection has been saved, so nothing is selected then.
                if (!m_oInitialSelectionRange.IsNull())
                {
                    m_oInitialSelectionRange.Select();

                }

                // Only a changed, non-null range is written to the model. The applies-to cell is
                // updated in place, without rebuilding the table.
                if (m_bEditRefSelectionChanged && !m_oEditRefRange.IsNull())
                {
                    AttributeValue oValue = (AttributeValue)m_listAttributes.CurrentRow.Tag;
                    oValue.SetNewRange(m_oEditRefRange);
                    m_listAttributes.CurrentRow.Cells[m_iAppliesToRangeColumn].Value = oValue.GetAppliesTo4Display();
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts the range when nothing changed. Otherwise it rejects a null range without a
        /// message, a range without data point formulas, and a range that shares a formula cell
        /// with another non-default value of the same attribute. For example, if the 1000 scaling
        /// row covers A1:A3 and the 1000000 row is being moved to A3:A5, A3 makes the check fail.
        /// Default values are left out of the check, so cells can be taken from the default group.
        /// </summary>
        private bool VerifyNewRangeSelection()
        {
            if (m_bEditRefSelectionChanged)
            {
                if (m_oEditRefRange.IsNull())
                {
                    return false; // do not allow commit if range is empty
                }
                if (CommonImplHelper.FindNeonFormulasInFormattedReportDesign(m_oEditRefRange, UiDataPoint.Type.DataPoint).Count == 0)
                {
                    UserNotification.ShowMessage(Properties.Resources.Current_selection_doesnt_contain_NEON_formulas, null, false);
                    return false;
                }

                AttributeValue oThisValue = (AttributeValue)m_listAttributes.CurrentRow.Tag;
                foreach (AttributeValue oValue in oThisValue.GetAttribute().m_arActualValues)
                {
                    if (!oValue.IsDefault() && oValue != oThisValue && oValue.CheckRange4Intersection(m_oEditRefRange))
                    {
                        UserNotification.ShowMessage(Properties.Resources.Attribute_Manager_EditRef_Validation, null, false);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the edit box. A default value shows a fixed resource text and leaves the change
        /// flag alone; any other value shows " = " and the range address. With bSelectionChanged,
        /// the flag is set when that text differs from the previous text, for example " = A1:A3"
        /// becoming " = A1:A4"; reselecting the same address leaves the flag unchanged. Without
        /// bSelectionChanged the flag is cleared.
        /// </summary>
        private void UpdateRefEditText(bool bSelectionChanged)
        {
            if (!m_oEditRefValue.IsNull() && m_oEditRefValue.IsDefault())
            {
                m_textRefEdit.Text = ZenroRa.Properties.Resources.Attribute_Manager_EditRef_Default_Value;
            }
            else
            {
                string sPrevResRange = m_textRefEdit.Text;
                string sNewRange = GetAppliesToRangeDisplay(m_oEditRefRange, -1, false, false);
                m_textRefEdit.Text = sNewRange;
                if (bSelectionChanged)
                {
                    if (sPrevResRange != sNewRange)
                    {
                        m_bEditRefSelectionChanged = true;
                    }
                }
                else
                {
                    m_bEditRefSelectionChanged = false;
                }
            }
        }

        /// <summary>
        /// Lays out the controls of the current mode with 16 pixel margins. Entering edit-ref mode
        /// with bResizeForm stores the height and shrinks the form to fit the edit box. For
        /// example, with a 250 pixel form whose frame takes 39 pixels, a 20 pixel box at top 16
        /// ends at 36, giving 39 + 36 + 16 = 91. Leaving the mode with bResizeForm restores the
        /// stored height.
        /// </summary>
        private void ResizeControls(bool bResizeForm = false)
        {
            if (m_bEditRefMode)
            {
                m_textRefEdit.Top = 16;
                m_textRefEdit.Left = 16;
                m_textRefEdit.Width = ClientRectangle.Width - 32;
                if (bResizeForm)
                {
                    m_iNormalHeight = Height;
                    int iBoundarySize = Height - ClientRectangle.Height;
                    Height = iBoundarySize + m_textRefEdit.Bottom + 16;
                }
            }
            else
            {
                m_listAttributes.Top = 16;
                m_listAttributes.Left = 16;
                m_listAttributes.Width = ClientRectangle.Width - 32;
                // The grid fills the space down to 16 pixels above the OK button, which is
                // anchored to the bottom, so resizing the form grows or shrinks the grid.
                m_listAttributes.Height = btnOK.Top - 16 - m_listAttributes.Top;
                if (bResizeForm)
                {
                    Height = m_iNormalHeight;
                }
            }
        }

        private void ConfigureRefEditBox()
        {
            // A read-only TextBox would otherwise be drawn with the read-only back color, so the
            // color is read first and set back explicitly afterwards.
            Color oFaceColor = m_textRefEdit.BackColor;
            m_textRefEdit.ReadOnly = true;
            m_textRefEdit.BackColor = oFaceColor;

            // Adds the commit and cancel buttons inside the edit box. Both are made visible here;
            // SetEditRefMode later hides commit for default values.
            MemberSelectorTreeDlg.AddTextBoxButton(out m_btnRefEditCommit, m_textRefEdit, ZenroRa.Properties.Resources.EditRefCommit, ZenroRa.Properties.Resources.Attribute_Manager_EditRef_Commit_Tooltip, OnRefEditCommitClick, OnRefEditBoxButtonsVisibleChanged);
            m_btnRefEditCommit.Visible = true;
            MemberSelectorTreeDlg.AddTextBoxButton(out m_btnRefEditCancel, m_textRefEdit, ZenroRa.Properties.Resources.ClearSearchButton, ZenroRa.Properties.Resources.Attribute_Manager_EditRef_Cancel_Tooltip, OnRefEditCancelClick, OnRefEditBoxButtonsVisibleChanged);
            m_btnRefEditCancel.Visible = true;
        }

        private void OnRefEditBoxButtonsVisibleChanged(object sender, EventArgs e)
        {
        }

        private void OnRefEditCommitClick(object sender, EventArgs e)
        {
            EditRef(false);
        }

        /// <summary>
        /// Leaves edit-ref mode without taking the new range. Clearing the flag also makes
        /// VerifyNewRangeSelection accept, so cancel always succeeds.
        /// </summary>
        private void OnRefEditCancelClick(object sender, EventArgs e)
        {
            m_bEditRefSelectionChanged = false; // otherwise it will be committed
            EditRef(false);
        }

        /// <summary>
        /// Enables or disables the Excel windows by calling NativeMethods.EnableWindow on their
        /// handles. When NeonGlobals.IsExcelSDI2013AndAbove() is true, this covers each window in
        /// excelApplication.Windows; otherwise only the application's main handle. When both
        /// bEnable and bSetFocus are set, Excel is also brought to the foreground.
        /// </summary>
        public static void EnableExcel(bool bEnable, bool bSetFocus = false)
        {
            if (NorvoNor.NeonGlobals.IsExcelSDI2013AndAbove())
            {
                foreach (Microsoft.Office.Interop.Excel.Window oExcelWindow in NeonGlobals.excelApplication.Windows)
                {
                    NativeMethods.EnableWindow(new IntPtr(oExcelWindow.Hwnd), bEnable);
                }
            }
            else
            {
                NativeMethods.EnableWindow(new IntPtr(NeonGlobals.excelApplication.Hwnd), bEnable);
            }
            if (bEnable & bSetFocus)
            {
                ActivateExcelWnd();
            }
        }

        /// <summary>
        /// Brings the Excel application's main window to the foreground by its handle.
        /// </summary>
        public static void ActivateExcelWnd()
        {
            NativeMethods.SetForegroundWindow(new IntPtr(NeonGlobals.excelApplication.Hwnd));
        }

        /// <summary>
        /// Ignores header clicks, where the row or column index is negative. A click on a button
        /// cell starts edit-ref mode for the row. Any other click goes to OpenValueDropdown, which
        /// acts only in the value column.
        /// </summary>
        private void m_listAttributes_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            DataGridViewRow oClickedRow = m_listAttributes.Rows[e.RowIndex];
            if (oClickedRow.Cells[e.ColumnIndex] is DataGridViewButtonCell)
            {
                OnActionsButton(oClickedRow);
            }
            else
            {
                OpenValueDropdown(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Makes the clicked value cell current and starts editing so the grid's ComboBox editing
        /// control exists. It then hooks that control's commit event and opens its list, so a
        /// single click shows the choices.
        /// </summary>
        private void OpenValueDropdown(int iClickRow, int iClickCol)
        {
            if (iClickCol != m_iValueDropdownColumn)
            {
                return;
            }
            DataGridViewComboBoxCell oValueCell = (DataGridViewComboBoxCell)m_listAttributes.Rows[iClickRow].Cells[m_iValueDropdownColumn];
            if (m_listAttributes.CurrentCell != oValueCell)
            {
                m_listAttributes.CurrentCell = oValueCell;
            }
            m_listAttributes.BeginEdit(true);
            // A grid that raises no CurrentCellDirtyStateChanged gets the pick from the list's
            // commit, after the message in which the grid would have raised it.
            ((ComboBox)m_listAttributes.EditingControl).SelectionChangeCommitted += (oSender, oArgs) => BeginInvoke(new EventHandler(m_listAttributes_CurrentCellDirtyStateChanged), oSender, oArgs);
            ((ComboBox)m_listAttributes.EditingControl).DroppedDown = true;
        }

        /// <summary>
        /// Takes a value picked in the current row's combo into the model. The edit is committed,
        /// the selected definition's m_oValue becomes the AttributeValue's new value, and the combo
        /// is refreshed from the model. Picking the original value clears the pending change
        /// through SetNewValue.
        /// </summary>
        private void m_listAttributes_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
            // From the list's commit the pick counts while the cell still holds another value.
            if ((m_listAttributes.IsCurrentCellDirty || sender is ComboBox && ((ComboBox)sender).SelectedItem != m_listAttributes.CurrentCell.Value) && m_listAttributes.CurrentCell.ColumnIndex == m_iValueDropdownColumn)
            {
                m_listAttributes.CommitEdit(DataGridViewDataErrorContexts.Commit);
                ComboBox oCboBox = (ComboBox)m_listAttributes.EditingControl;
                AttributeValue oAttributeValue = (AttributeValue)m_listAttributes.CurrentRow.Tag;
                oAttributeValue.SetNewValue(((AttributeValueDefinition)oCboBox.SelectedItem).m_oValue);
                SetupValueDropdown(m_listAttributes.CurrentRow);
            }
        }

        private void m_listAttributes_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
        }

        /// <summary>
        /// Runs for every way of closing, so Excel is re-enabled after Update, Cancel, Escape or a
        /// close forced by an Excel event.
        /// </summary>
        private void NeonFormulaAttributes_FormClosed(object sender, FormClosedEventArgs e)
        {
            EnableExcel(true);
        }

        /// <summary>
        /// Keeps the controls laid out for the current mode as the user resizes, without touching
        /// the stored height.
        /// </summary>
        private void NeonFormulaAttributes_SizeChanged(object sender, EventArgs e)
        {
            ResizeControls(false);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        /// <summary>
        /// Escape closes without saving, like Cancel, in either mode.
        /// </summary>
        private void NeonFormulaAttributes_KeyDown(object sender, KeyEventArgs e)
        {
            Keys eKey = e.KeyCode;
            if (eKey == Keys.Escape)
            {
                CloseForm();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the four controls. The Load handler later sets the size to 500 by 250
        /// and ResizeControls places the grid and edit box, so the locations here are only starting
        /// values.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.m_listAttributes = new System.Windows.Forms.DataGridView();
            this.m_textRefEdit = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_listAttributes)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(174, 261);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(255, 261);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(102, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Update";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // m_listAttributes
            // 
            this.m_listAttributes.AllowUserToAddRows = false;
            this.m_listAttributes.AllowUserToDeleteRows = false;
            this.m_listAttributes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_listAttributes.Location = new System.Drawing.Point(13, 157);
            this.m_listAttributes.Name = "m_listAttributes";
            this.m_listAttributes.ReadOnly = true;
            this.m_listAttributes.Size = new System.Drawing.Size(344, 88);
            this.m_listAttributes.TabIndex = 7;
            this.m_listAttributes.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_listAttributes_CellClick);
            this.m_listAttributes.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_listAttributes_CellContentClick);
            this.m_listAttributes.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_listAttributes_CellMouseClick);
            this.m_listAttributes.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_listAttributes_CellMouseDoubleClick);
            this.m_listAttributes.CurrentCellDirtyStateChanged += new System.EventHandler(this.m_listAttributes_CurrentCellDirtyStateChanged);
            this.m_listAttributes.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.m_listAttributes_DataError);
            this.m_listAttributes.SelectionChanged += new System.EventHandler(this.m_listAttributes_SelectionChanged);
            // 
            // m_textRefEdit
            // 
            this.m_textRefEdit.Location = new System.Drawing.Point(13, 13);
            this.m_textRefEdit.Name = "m_textRefEdit";
            this.m_textRefEdit.Size = new System.Drawing.Size(306, 20);
            this.m_textRefEdit.TabIndex = 8;
            // 
            // NeonFormulaAttributes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(369, 296);
            this.Controls.Add(this.m_textRefEdit);
            this.Controls.Add(this.m_listAttributes);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "NeonFormulaAttributes";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Format Manager";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NeonFormulaAttributes_FormClosed);
            this.Load += new System.EventHandler(this.NeonFormulaAttributes_Load);
            this.SizeChanged += new System.EventHandler(this.NeonFormulaAttributes_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NeonFormulaAttributes_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.m_listAttributes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // ------------------------------------------------------------------

        private class Attributes: List<Attribute>
        {
            /// <summary>
            /// Counts the formula cells added through AddExcelCell; each cell is counted once even
            /// though it is filed under every attribute.
            /// </summary>
            private int m_iCellCount;
            /// <summary>
            /// Defines the two supported attributes and their value choices: Readonly with NO
            /// (false, the default) and YES (true), and Scaling with one power of ten for each
            /// listed label.
            /// </summary>
            public Attributes()
            {
                m_iCellCount = 0;
                SetupAttribute(SupportedAttributes.Readonly, ZenroRa.Properties.Resources.Attribute_Locked_Name,
                    new AttributeValueDefinition(false, ZenroRa.Properties.Resources.Attribute_Locked_Value_NO, true),
                    new AttributeValueDefinition(true, ZenroRa.Properties.Resources.Attribute_Locked_Value_YES)
                    );
                List<AttributeValueDefinition> arScalingOptions = new List<AttributeValueDefinition>();

                // Builds scaling choices for exponents 0 to 12. Exponents without a label, 10 and
                // 11, are skipped by continue, leaving 11 choices.
                for (long i = 0; i <= 12; i++)
                {
                    string sTagValue = "";
                    switch (i)
                    {
                        case 0:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_NO_SCALING;
                            break;
                        case 1:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Tens;
                            break;
                        case 2:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Hundreds;
                            break;
                        case 3:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Thousands;
                            break;
                        case 4:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Ten_Thousands;
                            break;
                        case 5:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Hundred_Thousands;
                            break;
                        case 6:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Millions;
                            break;
                        case 7:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Ten_Million;
                            break;
                        case 8:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Hundred_Million;
                            break;
                        case 9:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Billion;
                            break;
                        case 12:
                            sTagValue = ZenroRa.Properties.Resources.Attribute_Scaling_Value_Trillion;
                            break;
                        default:
                            continue;
                    }
                    // The value is 10 to the power i as a double; for example, i = 3 gives 1000
                    // with the thousands label. Only i = 0, the value 1, is the default.
                    arScalingOptions.Add(new AttributeValueDefinition(Math.Pow(10, i), sTagValue, i == 0));
                }

                SetupAttribute(SupportedAttributes.Scaling, ZenroRa.Properties.Resources.Attribute_Scaling_Name,
                    arScalingOptions.ToArray()
                    );
            }

            /// <summary>
            /// Members appear in the order SetupAttribute adds them in the constructor.
            /// </summary>
            public enum SupportedAttributes { Readonly, Scaling };
            /// <summary>
            /// Maps an attribute type to the key used in the data point's attributes, "readOnly" or
            /// "scale"; any other value throws.
            /// </summary>
            public static string AttributeType2Name(SupportedAttributes eType)
            {
                string sName = "";
                switch (eType)
                {
                    case SupportedAttributes.Readonly:
                        sName = "readOnly";
                        break;
                    case SupportedAttributes.Scaling:
                        sName = "scale";
                        break;
                    default:
                        throw new Exception("AddExcelCell() - unknown attribute type");
                }
                return sName;
            }
            private void SetupAttribute(SupportedAttributes eType, String sName, params AttributeValueDefinition[] arValues)
            {
                Add(new Attribute(eType, sName, new List<AttributeValueDefinition>(arValues)));
            }
            /// <summary>
            /// Returns the first Attribute of the given type, or null from List.Find when none
            /// exists.
            /// </summary>
            public Attribute GetAttribute(SupportedAttributes eType)
            {
                return Find(oAttribute => oAttribute.m_eType == eType);
            }
            public int GetCellCount()
            {
                return m_iCellCount;
            }
            /// <summary>
            /// Files one formula cell under both attributes, grouping it with the other cells that
            /// hold the same value for each attribute.
            /// </summary>
            public void AddExcelCell(Microsoft.Office.Interop.Excel.Range oCell, UiDataPoint oDataPoint)
            {
                m_iCellCount++;
                GetAttribute(SupportedAttributes.Readonly).AddExcelCell(oCell, oDataPoint);
                GetAttribute(SupportedAttributes.Scaling).AddExcelCell(oCell, oDataPoint);
            }

            /// <summary>
            /// Saves every attribute in list order; values that have not changed write nothing.
            /// </summary>
            public void Save2Sheet()
            {
                ForEach(oAttribute => oAttribute.Save2Sheet());
            }
        }

        /// <summary>
        /// One selectable value of an attribute. m_oValue is what gets stored in the cell,
        /// m_sValue4Display is the combo text returned by ToString, and m_bDefault marks the value
        /// assumed when a cell has none.
        /// </summary>
        private class AttributeValueDefinition
        {
            public object m_oValue;
            public string m_sValue4Display;
            public bool m_bDefault;
            public AttributeValueDefinition(object oValue, string sValue4Display, bool bDefault = false)
            {
                m_oValue = oValue;
                m_sValue4Display = sValue4Display;
                m_bDefault = bDefault;
            }

            public override string ToString()
            {
                return m_sValue4Display;
            }
        }

        /// <summary>
        /// An attribute with its allowed values and the groups of cells found with each actual
        /// value; the grid's rows come from m_arActualValues.
        /// </summary>
        private class Attribute
        {
            public Attributes.SupportedAttributes m_eType;
            public string m_sName;
            public AttributeValues m_arActualValues;
            public List<AttributeValueDefinition> m_arValueDefinitions;
            public Attribute(Attributes.SupportedAttributes eType, string sName, List<AttributeValueDefinition> arValues)
            {
                m_eType = eType;
                m_sName = sName;
                m_arValueDefinitions = arValues;
                m_arActualValues = new AttributeValues(eType);
            }

            /// <summary>
            /// Returns the first definition marked default and throws if none is marked; each
            /// attribute built in Attributes has one.
            /// </summary>
            public AttributeValueDefinition GetDefaultValue()
            {
                AttributeValueDefinition oDefault = m_arValueDefinitions.Find(oValueDefinition => oValueDefinition.m_bDefault);
                if (oDefault.IsNull())
                {
                    throw new Exception("AddExcelCell() - can not find default value");
                }
                return oDefault;
            }

            /// <summary>
            /// Reads this attribute's value from the cell's data point by key. A null value counts
            /// as the default, so such cells join the default group. GetValue then finds or creates
            /// the group for the value. For example, two cells without scale and one with 1000 give
            /// a group of two under 1 and a group of one under 1000.
            /// </summary>
            public void AddExcelCell(Microsoft.Office.Interop.Excel.Range oCell, UiDataPoint oDataPoint)
            {
                object oValue = oDataPoint.GetAttributeValue(Attributes.AttributeType2Name(m_eType));
                if (oValue.IsNull())
                {
                    oValue = GetDefaultValue().m_oValue;
                }
                AttributeValue oActualValue = m_arActualValues.GetValue(oValue);
                oActualValue.AddCell(oCell);
            }
            /// <summary>
            /// Finds the definition whose value matches by CompareAsStrings; returns null when none
            /// matches.
            /// </summary>
            public AttributeValueDefinition GetValueDefinition(object oValue)
            {
                return m_arValueDefinitions.Find(oValueDefinition => oValueDefinition.m_oValue.CompareAsStrings(oValue));
            }

            public void Save2Sheet()
            {
                m_arActualValues.ForEach(oValue => oValue.Save2Sheet());
            }
        }

        /// <summary>
        /// The groups of one attribute: one AttributeValue per distinct original value, in order of
        /// first appearance.
        /// </summary>
        private class AttributeValues : List<AttributeValue>
        {
            public Attributes.SupportedAttributes m_eAttributeType;
            public AttributeValues(Attributes.SupportedAttributes eAttributeType)
            {
                m_eAttributeType = eAttributeType;
            }

            /// <summary>
            /// Returns the group whose original value matches oValue by CompareAsStrings, appending
            /// a new empty group when none does.
            /// </summary>
            public AttributeValue GetValue(object oValue)
            {
                AttributeValue oValueStruct = Find(oActualValue => oActualValue.GetValue(false).CompareAsStrings(oValue));
                if (oValueStruct.IsNull())
                {
                    oValueStruct = new AttributeValue(m_eAttributeType, oValue);
                    Add(oValueStruct);
                }
                return oValueStruct;
            }
        }

        /// <summary>
        /// One group of cells that share an original attribute value, together with the pending new
        /// value and any pending new set of cells. Cells are kept as rectangles and turned back
        /// into ranges on the active sheet when needed.
        /// </summary>
        private class AttributeValue
        {
            private Attributes.SupportedAttributes m_eAttributeType;
            private object m_oValue;
            private object m_oNewValue;
            /// <summary>
            /// m_arCells holds the current cells. m_arOriginalCells stays null until the first
            /// SetNewRange and from then on keeps the cells loaded from the sheet.
            /// </summary>
            private List<Rectangle> m_arCells;
            private List<Rectangle> m_arOriginalCells;
            private bool m_bCellsChanged;

            public AttributeValue(Attributes.SupportedAttributes eAttributeType, object oValue)
            {
                m_eAttributeType = eAttributeType;
                m_oValue = oValue;
                m_oNewValue = null;
                m_bCellsChanged = false;
                m_arCells = new List<Rectangle>(); ;
                m_arOriginalCells = null;
            }

            /// <summary>
            /// True when the original value is the attribute's default and no new value is pending.
            /// Such a row hides its address, gets no commit button and is left out of overlap
            /// checks.
            /// </summary>
            public bool IsDefault()
            {
                if (m_oValue.CompareAsStrings(GetAttribute().GetDefaultValue().m_oValue) && m_oNewValue.IsNull())
                {
                    return true;
                }
                return false;
            }
            public void AddCell(Microsoft.Office.Interop.Excel.Range oCellRange)
            {
                m_arCells.Add(ExcelRangeHelper.Range2Rectangle(oCellRange));
            }

            public Attributes.SupportedAttributes GetAttributeType()
            {
                return m_eAttributeType;
            }
            public Attribute GetAttribute()
            {
                return m_arAttributes.GetAttribute(m_eAttributeType);
            }
            public AttributeValueDefinition GetDefinition(bool bNewValue)
            {
                if (bNewValue)
                {
                    if (m_oNewValue.IsNull())
                    {
                        return null;
                    }
                    return GetAttribute().GetValueDefinition(m_oNewValue);

                }
                else
                {
                    return GetAttribute().GetValueDefinition(m_oValue);
                }
            }

            /// <summary>
            /// Stores the pick as pending, but a pick equal to the original value clears it, so
            /// HasChanged then depends only on the cells.
            /// </summary>
            public void SetNewValue(object oNewValue)
            {
                m_oNewValue = oNewValue;
                if (oNewValue.CompareAsStrings(m_oValue))
                {
                    m_oNewValue = null;
                }
            }

            public object GetValue(bool bNewValue)
            {
                if (bNewValue)
                {
                    return m_oNewValue;
                }
                else
                {
                    return m_oValue;
                }
            }

            public bool HasChanged()
            {
                return !m_oNewValue.IsNull() || m_bCellsChanged;
            }
            /// <summary>
            /// Writes nothing when unchanged. When the cells were reselected, the original cells
            /// are first reset to the default value; then the current cells get the new value, or
            /// the original value if none is pending. This order makes cells in both sets end with
            /// the value: originals A1:A3 and new cells A2:A4 at 1000 leave A1 at the default and
            /// A2 to A4 at 1000.
            /// </summary>
            public void Save2Sheet()
            {
                if (!HasChanged())
                {
                    return;
                }
                if (m_bCellsChanged && !m_arOriginalCells.IsNull())
                {
                    SetCellsValue(m_arOriginalCells, GetAttribute().GetDefaultValue().m_oValue);
                }
                if (m_bCellsChanged || !m_oNewValue.IsNull())
                {
                    SetCellsValue(m_arCells, m_oNewValue.IsNull() ? m_oValue : m_oNewValue);
                }
            }
            /// <summary>
            /// For each rectangle on the active sheet, reads the cell's range comment, parses it as
            /// a data point, sets the attribute under its key and writes the formula back. Cells
            /// whose comment parses to null are skipped.
            /// </summary>
            private void SetCellsValue(List<Rectangle> arCells, object oNewValue)
            {
                string sAttribute = Attributes.AttributeType2Name(m_eAttributeType);
                foreach (Rectangle oCellRange in arCells)
                {
                    // convert rectangle into Range object
                    Microsoft.Office.Interop.Excel.Range oCell = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, oCellRange);

                    // get comment from rectangle
                    UiDataPoint oDataPoint = UiDataPoint.FromNeonFormula(RangeCommentProcessorExcel.GetRangeComment(oCell));
                    if (!oDataPoint.IsNull())
                    {
                        oDataPoint.SetAttributeValue(sAttribute, oNewValue);
                        // store comment from range
                        RangeCommentProcessorExcel.SetRangeComment(oCell, oDataPoint.ToNeonFormula(), true);
                    }
                }
            }
            /// <summary>
            /// Combines all current cell rectangles into one range on the active sheet; the range
            /// is used for selecting and for the address shown.
            /// </summary>
            public Microsoft.Office.Interop.Excel.Range GetRange()
            {
                ExcelRangeHelper allCells = new ExcelRangeHelper();
                m_arCells.ForEach(oCellRange => allCells.AddRange(new RangeRect(oCellRange)));
                return allCells.GetEntireRange(NeonGlobals.excelApplication.ActiveSheet);
            }

            /// <summary>
            /// Replaces the cells with the data point formula cells found in the new range. The
            /// original cells are copied only on the first call, so later reselections still know
            /// which cells to reset on save.
            /// </summary>
            public void SetNewRange(Microsoft.Office.Interop.Excel.Range oEditRefRange)
            {
                m_bCellsChanged = true;
                if (m_arOriginalCells.IsNull())
                {
                    m_arOriginalCells = m_arCells.Clone<List<Rectangle>>();
                }
                m_arCells.Clear();
                foreach (NeonFormulaInfo oNeonFormula in CommonImplHelper.FindNeonFormulasInFormattedReportDesign(oEditRefRange, UiDataPoint.Type.DataPoint))
                {
                    AddNewEditRefCell(oNeonFormula.Range);
                }
            }
            /// <summary>
            /// Adds the cell only if it holds a comment formula whose type is DataPoint.
            /// </summary>
            private void AddNewEditRefCell(Microsoft.Office.Interop.Excel.Range oCell)
            {
                UiDataPoint oDataPoint = null;
                if (CommonImplHelper.IsCommentFormulaCell(oCell, out oDataPoint) && oDataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint)
                {
                    AddCell(oCell);
                }
            }

            /// <summary>
            /// Shows the cell count, a reselected mark after SetNewRange, and the address for
            /// non-default values only.
            /// </summary>
            public string GetAppliesTo4Display()
            {
                return GetAppliesToRangeDisplay(GetRange(), m_arCells.Count, m_bCellsChanged, !IsDefault());
            }

            /// <summary>
            /// True when any data point formula cell in the range is already one of this group's
            /// cells.
            /// </summary>
            internal bool CheckRange4Intersection(Microsoft.Office.Interop.Excel.Range oEditRefRange)
            {
                foreach (NeonFormulaInfo oNeonFormula in CommonImplHelper.FindNeonFormulasInFormattedReportDesign(oEditRefRange, UiDataPoint.Type.DataPoint))
                {
                    if (CheckCell4Intersection(oNeonFormula.Range))
                    {
                        return true;
                    }
                }
                return false;
            }

            private bool CheckCell4Intersection(Microsoft.Office.Interop.Excel.Range oCellRange)
            {
                UiDataPoint oDataPoint = null;
                if (!CommonImplHelper.IsCommentFormulaCell(oCellRange, out oDataPoint) || oDataPoint.GetFormulaType() != UiDataPoint.Type.DataPoint)
                {
                    return false;
                }
                Rectangle rcSelectedCell = ExcelRangeHelper.Range2Rectangle(oCellRange);
                // Cells are matched by exact rectangle equality with the stored rectangles.
                return m_arCells.Any(rcCell => rcCell == rcSelectedCell);
            }
        }
    }
}
