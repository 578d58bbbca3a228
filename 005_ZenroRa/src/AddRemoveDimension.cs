/*
 * Shows a resizable dialog that lists the non-attribute dimensions of one named model in a
 * read-only grid, and lets the user add, modify or delete them. The constructor only stores the
 * model name. Load captions the form, builds three columns and fills one row per dimension, with
 * each row's Tag holding its Dimension. Selection changes move an image button into the actions
 * column of the selected row, and clicking that button opens a context menu whose Modify and
 * Delete items act on the selected row's Dimension. Every successful add, modify or delete
 * rebuilds the grid from the model and sets a flag that callers read through
 * WereDimensionsAddedRemoved.
 */
using ZenroRa.Properties;
using Newtonsoft.Json;
using RestSharp;
using NorvoNor;
using NorvoNor.UiApi;
using static NorvoNor.NeonFormulaManager;
using static NorvoNor.ModelApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZenroRa
{
    public class AddRemoveDimension : Form
    {
        private string m_sModelName;
        /// <summary>
        /// Re-initialised for m_sModelName on every PopulateDimensions call; the grid rows' Tags
        /// hold Dimension objects enumerated from it.
        /// </summary>
        private ModelDimensions m_listDimensions;
        /// <summary>
        /// Each index is reset to -1 by InitTable and then set to the position Columns.Add returns;
        /// with the three AddColumn calls in their current order they become 0 (name), 1 (type) and
        /// 2 (actions).
        /// </summary>
        private int m_iDimensionNameColumnIndex, 
                    m_iDimensionTypeColumnIndex,
                    m_iActionsColumn;
        /// <summary>
        /// Index of the row that last received the actions button, or -1 when none;
        /// UpdateActionsButtonPosition uses it to blank that row before marking the new selection.
        /// </summary>
        private int m_iLastSelectedRow = -1;
        /// <summary>
        /// Only ever set to true, after a successful add, modify or delete; it is not reset while
        /// the form is open.
        /// </summary>
        private bool m_bDimensionsAddedRemoved;
        private IContainer components;
        private Button m_btnAdd;
        private Button m_btnClose;
        private DataGridView m_gridDimensions;
        private ContextMenuStrip m_contextMenu;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem menuItemModify;

        /// <summary>
        /// The model is not read here; the columns and rows are built in the Load handler.
        /// </summary>
        public AddRemoveDimension(string sModelName)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            KeyPreview = true;
            ShowIcon = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.Sizable;
            SizeGripStyle = SizeGripStyle.Show;

            // With CancelButton set, pressing Escape clicks m_btnClose, whose handler closes the
            // form.
            CancelButton = m_btnClose;

            m_sModelName = sModelName;
            m_listDimensions = new ModelDimensions();
            m_bDimensionsAddedRemoved = false;
        }

        /// <summary>
        /// ApiError is caught before the general Exception so that it gets its own Handle call; in
        /// either case the form closes instead of staying open with an incomplete grid.
        /// </summary>
        private void AddRemoveDimension_Load(object sender, EventArgs e)
        {
            try
            {
                CenterToParent();
                Width = 300;
                Height = 300;

                // The model name fills the first placeholder of the resource caption format
                // string.
                Text = String.Format(Resources.AddRemoveDimensions_Caption, m_sModelName);

                // InitTable must run first, because PopulateDimensions creates cells against the
                // grid's columns and SetupActionsButton needs m_iActionsColumn.
                InitTable();
                PopulateDimensions();
            }
            catch (ApiError exc)
            {
                exc.Handle();
                Close();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc);
                Close();
            }
        }

        public bool WereDimensionsAddedRemoved()
        {
            return m_bDimensionsAddedRemoved;
        }
        /// <summary>
        /// Rebuilds the columns from scratch and sets single, full-row selection, so at most one
        /// row is ever selected.
        /// </summary>
        private void InitTable()
        {
            m_gridDimensions.Columns.Clear();
            m_iDimensionNameColumnIndex = -1;
            m_iDimensionTypeColumnIndex = -1;
            m_iActionsColumn = -1;

            m_gridDimensions.MultiSelect = false;
            m_gridDimensions.CellBorderStyle = DataGridViewCellBorderStyle.None;
            m_gridDimensions.BorderStyle = BorderStyle.FixedSingle;
            m_gridDimensions.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // The empty area below the last row takes the cell colour, so it does not show as a
            // different block.
            m_gridDimensions.BackgroundColor = m_gridDimensions.DefaultCellStyle.BackColor;

            m_gridDimensions.DefaultCellStyle.Padding = new Padding(1);
            // Selected rows get a light grey background but keep the normal text colour, so
            // selection is marked mainly by the actions button.
            m_gridDimensions.DefaultCellStyle.SelectionBackColor = Color.FromArgb(240, 240, 240);
            m_gridDimensions.DefaultCellStyle.SelectionForeColor = m_gridDimensions.DefaultCellStyle.ForeColor;

            m_gridDimensions.AllowUserToResizeColumns = false;
            m_gridDimensions.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_gridDimensions.RowHeadersVisible = false;
            m_gridDimensions.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            m_gridDimensions.AllowUserToResizeRows = false;

            m_gridDimensions.AllowUserToAddRows = false;

            m_iDimensionNameColumnIndex = AddColumn(Resources.AddRemoveDimension_SetupTable_DimensionName, DataGridViewAutoSizeColumnMode.Fill, true);
            m_iDimensionTypeColumnIndex = AddColumn(Resources.AddRemoveDimension_SetupTable_DimensionType, DataGridViewAutoSizeColumnMode.AllCells, false);

            // The actions column has no header text; its cells stay plain text until
            // SetupActionsButton swaps in a button for the selected row.
            m_iActionsColumn = AddColumn("", DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, false);
            m_gridDimensions.Columns[m_iActionsColumn].ToolTipText = "";
        }
        /// <summary>
        /// Adds a read-only text column that sorts automatically and returns the index Columns.Add
        /// assigns. When bBoldCells is set, the column gets its own style with a bold copy of the
        /// grid font.
        /// </summary>
        private int AddColumn(string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells)
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = sCaption;
            col.ReadOnly = true;
            col.AutoSizeMode = eAutoSizeMode;
            col.SortMode = DataGridViewColumnSortMode.Automatic;
            if (bBoldCells)
            {
                DataGridViewCellStyle gridCellStyle = new DataGridViewCellStyle();
                gridCellStyle.Font = new Font(m_gridDimensions.Font, FontStyle.Bold);
                col.DefaultCellStyle = gridCellStyle;
            }
            return m_gridDimensions.Columns.Add(col);
        }
        /// <summary>
        /// Clears all rows and reloads the model's dimensions, skipping those marked as attribute.
        /// Each row gets the name and a Value or Key label, chosen by isDataType, and leaves the
        /// actions cell empty.
        /// </summary>
        private void PopulateDimensions()
        {
            using (new DisableUIEvents()) //to avoid trigger of clicked event
            {
                m_gridDimensions.Rows.Clear();

                m_listDimensions.Init(m_sModelName);
                foreach (Dimension dim in m_listDimensions)
                {
                    if (!dim.attribute)
                    {
                        // Cloning RowTemplate gives each row the grid's default row settings.
                        // CreateCells assigns the values in column order, so the list must stay
                        // name first, then type.
                        DataGridViewRow row = (DataGridViewRow)m_gridDimensions.RowTemplate.Clone();

                        List<object> cellValues = new List<object>();
                        cellValues.Add(dim.dimension);
                        cellValues.Add(dim.isDataType() ? Resources.DimensionProperties_Type_Value : Resources.DimensionProperties_Type_Key);

                        row.CreateCells(m_gridDimensions, cellValues.ToArray());
                        // The Dimension is kept on the row so GetSelectedDimension can return it
                        // directly instead of looking it up by name.
                        row.Tag = dim;

                        m_gridDimensions.Rows.Add(row);
                    }
                }
            }

            // This runs after the using scope has ended, so SelectionChanged is handled. Clearing
            // the selection first makes setting it to true a real change even when row 0 was
            // already selected, which places the actions button.
            if (m_gridDimensions.Rows.Count > 0)
            {
                m_gridDimensions.Rows[0].Selected = false; //invoke event
                m_gridDimensions.Rows[0].Selected = true; //invoke event
            }
        }
        /// <summary>
        /// A selected row gets a ButtonCellWithImage in the actions column, created only if that
        /// cell is not one already. Any other row has the cell blanked with drawing suspended, and
        /// the finally block always resumes drawing.
        /// </summary>
        private void SetupActionsButton(int iRow)
        {
            DataGridViewRow row = m_gridDimensions.Rows[iRow];
            if (row.Selected)
            {
                if ((row.Cells[m_iActionsColumn] is ButtonCellWithImage) == false)
                {
                    row.Cells[m_iActionsColumn] = new ButtonCellWithImage(Resources.naviconGray, Resources.naviconBlack);
                    ((ButtonCellWithImage)row.Cells[m_iActionsColumn]).ToolTipText = Resources.NeonFormulaManager_Select_Members_Action;
                }
            }
            else
            {
                try
                {
                    m_gridDimensions.SuspendDrawing();

                    NeonFormulaManager.MakeCellBlank(row, m_iActionsColumn);
                }
                finally
                {
                    m_gridDimensions.ResumeDrawing();
                }
            }
        }
        private void m_listItems_SelectionChanged(object sender, EventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents()) return;

            UpdateActionsButtonPosition();
        }
        /// <summary>
        /// First restores the previously marked row, then marks the current one. For example, when
        /// selection moves from row 2 to row 5, row 2 is no longer selected, so its button is
        /// blanked; then m_iLastSelectedRow becomes 5 and row 5 gets the button.
        /// </summary>
        private void UpdateActionsButtonPosition()
        {
            // The bounds check matters because the rows may have been cleared and rebuilt with
            // fewer rows since the index was stored.
            if (m_iLastSelectedRow >= 0 && m_gridDimensions.RowCount > m_iLastSelectedRow)
            {
                SetupActionsButton(m_iLastSelectedRow);
                m_iLastSelectedRow = -1;
            }

            if (GetSelectedParameterRow().IsNull() == false)
            {
                m_iLastSelectedRow = GetSelectedParameterRow().Index;
                SetupActionsButton(m_iLastSelectedRow);
            }
        }
        /// <summary>
        /// Returns null when nothing is selected; because MultiSelect is off, index 0 is the only
        /// selected row.
        /// </summary>
        private DataGridViewRow GetSelectedParameterRow()
        {
            if (m_gridDimensions.SelectedRows.Count > 0)
            {
                return m_gridDimensions.SelectedRows[0];
            }
            return null;
        }
        private void m_gridDimensions_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents()) return;

            // Clicks on column headers report negative indices and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            DataGridViewRow row = m_gridDimensions.Rows[e.RowIndex];

            // Only DataGridViewButtonCell instances open the menu; clicks on the name and type
            // text cells do nothing.
            if (row.Cells[e.ColumnIndex] is DataGridViewButtonCell)
            {
                OnActionsButton(row);
            }
        }
        /// <summary>
        /// Opens the context menu just below the left edge of the row's actions cell, converting
        /// grid coordinates to screen coordinates.
        /// </summary>
        private void OnActionsButton(DataGridViewRow oSelectedRow)
        {
            Rectangle rect = m_gridDimensions.GetCellDisplayRectangle(m_iActionsColumn, oSelectedRow.Index, false);
            Point pt = new Point(rect.Left, rect.Bottom);
            pt = m_gridDimensions.PointToScreen(pt);
            m_contextMenu.Show(pt);
        }
        private void m_btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Passing false together with the model name opens the properties dialog for a new
                // dimension; Modify passes true and the selected Dimension instead.
                DimensionProperties dialog = new DimensionProperties(false, m_sModelName);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    PopulateDimensions();
                    m_bDimensionsAddedRemoved = true;
                }
            }
            catch (Exception exc)
            {
                // A failure is only logged, so the user sees no message and the flag stays
                // unchanged.
                Logger.Log(exc, LogLevel.Error);
            }
        }
        /// <summary>
        /// Throws when no row is selected; each caller catches the exception and logs it.
        /// </summary>
        private Dimension GetSelectedDimension()
        {
            if (m_gridDimensions.SelectedRows.Count == 0)
            {
                throw new Exception("No dimension selected");
            }
            return (Dimension)m_gridDimensions.SelectedRows[0].Tag;
        }
        private void m_btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // If the user declines, the method returns before any server call and nothing
                // changes.
                if (UserNotification.Confirm(Properties.Resources.Ribbon_OnButtonAction_Do_you_want_to_delete_the_selected_item_) == false) return;

                // The delete request sends the server URL, auth token, model name and the selected
                // dimension's name from the global session.
                ModelApi.DeleteDimension(NeonGlobals.serverUrl, NeonGlobals.authToken, m_sModelName, GetSelectedDimension().dimension);
                PopulateDimensions();
                m_bDimensionsAddedRemoved = true;
            }
            catch (Exception exc)
            {
                Logger.Log(exc, LogLevel.Error);
            }
        }

        private void  menuItemModify_Click(object sender, EventArgs e)
        {
            try
            {
                DimensionProperties dialog = new DimensionProperties(true, m_sModelName, GetSelectedDimension());
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The index is captured before PopulateDimensions, because clearing the rows
                    // drops the selection and repopulating selects row 0. The index is selected
                    // again afterwards only if that row still exists; for example, row 3 of 5 is
                    // reselected as long as the reload returns at least 4 rows.
                    int iPrevSel = -1;
                    DataGridViewRow prevRow = GetSelectedParameterRow();
                    if (prevRow.IsNull() == false) iPrevSel = prevRow.Index;
                    PopulateDimensions();
                    m_bDimensionsAddedRemoved = true;
                    if (iPrevSel >= 0 && m_gridDimensions.Rows.Count > iPrevSel) m_gridDimensions.Rows[iPrevSel].Selected = true;
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc, LogLevel.Error);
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
        /// Builds the controls and wires CellClick, SelectionChanged, the button clicks, the Modify
        /// and Delete menu items and Load. The Rename item is hidden and has no click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_gridDimensions = new DataGridView();
            this.m_btnAdd = new Button();
            this.m_btnClose = new Button();
            this.m_contextMenu = new ContextMenuStrip(this.components);
            this.renameToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.menuItemModify = new ToolStripMenuItem();
            ((ISupportInitialize)(this.m_gridDimensions)).BeginInit();
            this.m_contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_gridDimensions
            // 
            this.m_gridDimensions.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.m_gridDimensions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_gridDimensions.Location = new Point(12, 12);
            this.m_gridDimensions.Name = "m_gridDimensions";
            this.m_gridDimensions.Size = new Size(265, 144);
            this.m_gridDimensions.TabIndex = 0;
            this.m_gridDimensions.CellClick += new DataGridViewCellEventHandler(this.m_gridDimensions_CellClick);
            this.m_gridDimensions.SelectionChanged += new EventHandler(this.m_listItems_SelectionChanged);
            // 
            // m_btnAdd
            // 
            this.m_btnAdd.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.m_btnAdd.AutoSize = true;
            this.m_btnAdd.Location = new Point(12, 162);
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.Size = new Size(97, 23);
            this.m_btnAdd.TabIndex = 1;
            this.m_btnAdd.Text = "Add Dimension...";
            this.m_btnAdd.UseVisualStyleBackColor = true;
            this.m_btnAdd.Click += new EventHandler(this.m_btnAdd_Click);
            // 
            // m_btnClose
            // 
            this.m_btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_btnClose.Location = new Point(202, 162);
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.Size = new Size(75, 23);
            this.m_btnClose.TabIndex = 4;
            this.m_btnClose.Text = "Close";
            this.m_btnClose.UseVisualStyleBackColor = true;
            this.m_btnClose.Click += new EventHandler(this.m_btnClose_Click);
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.menuItemModify});
            this.m_contextMenu.Name = "m_contextMenu";
            this.m_contextMenu.Size = new Size(153, 92);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new Size(152, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Visible = false;
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new Size(152, 22);
            this.deleteToolStripMenuItem.Text = "Delete...";
            this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // menuItemModify
            // 
            this.menuItemModify.Name = "menuItemModify";
            this.menuItemModify.Size = new Size(152, 22);
            this.menuItemModify.Text = "Modify...";
            this.menuItemModify.Click += new EventHandler(this.menuItemModify_Click);
            // 
            // AddRemoveDimension
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(289, 195);
            this.Controls.Add(this.m_btnClose);
            this.Controls.Add(this.m_btnAdd);
            this.Controls.Add(this.m_gridDimensions);
            this.Name = "AddRemoveDimension";
            this.Text = "Model Dimensions";
            this.Load += new EventHandler(this.AddRemoveDimension_Load);
            ((ISupportInitialize)(this.m_gridDimensions)).EndInit();
            this.m_contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
