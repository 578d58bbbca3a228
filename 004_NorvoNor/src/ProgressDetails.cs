/*
 * A user control that shows a list of worksheet status entries in a read-only grid with three
 * columns: workbook, worksheet and status. The parent calls OnParentLoad first, which builds the
 * columns and then fills the rows; later calls to UpdateDetails replace the stored list and
 * rebuild every row. InitTable stores the column indexes in fields and PopulateDetails reads them,
 * so the columns must exist before any rows are filled. Rows are grouped by workbook, and
 * SetSummaryMode changes how unfinished and failed entries are labelled and scrolled to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    public partial class ProgressDetails : UserControl
    {
        /// <summary>
        /// Only the designer grid is created here; it has no columns until OnParentLoad runs
        /// InitTable.
        /// </summary>
        public ProgressDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by SetSummaryMode and never cleared. PopulateDetails reads it on every rebuild
        /// to choose the label for NotCompeleted rows and whether an Error row becomes the current
        /// cell.
        /// </summary>
        private bool m_bSummaryMode = false;

        private void ProgressDetails_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The designer gives the grid a fixed 113x90 size at (4,4); from here on the grid fills
        /// the whole client area, starting at the top-left corner.
        /// </summary>
        private void ProgressDetails_Resize(object sender, EventArgs e)
        {
            // let the grid occupy the full panel area
            m_gridDetails.SetBounds(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
        }

        /// <summary>
        /// This does not repopulate the grid, so rows already shown keep their old labels until the
        /// next UpdateDetails.
        /// </summary>
        internal void SetSummaryMode() => m_bSummaryMode = true;

        /// <summary>
        /// The order matters: PopulateDetails indexes cells by m_iStatusColumn, which is still -1
        /// until InitTable has run.
        /// </summary>
        internal void OnParentLoad(WorksheetDetails listLatestDetails)
        {
            InitTable();
            UpdateDetails(listLatestDetails);
        }

        /// <summary>
        /// Passes false, so the prior selection and scroll position are not restored, and a
        /// BeginCompleted row may become the current cell.
        /// </summary>
        internal void UpdateDetails(WorksheetDetails listDetails)
        {
            m_listDetails = listDetails;
            PopulateDetails(false);
        }
        #region Table Population

        /// <summary>
        /// The list that PopulateDetails renders. If m_listDetails.IsNull() holds, the grid is left
        /// with no rows.
        /// </summary>
        private WorksheetDetails m_listDetails;
        /// <summary>
        /// These stay -1 until InitTable stores the indexes returned by Columns.Add, which are 0, 1
        /// and 2 in the order the columns are added.
        /// </summary>
        int m_iWorkbookNameColumn = -1;
        int m_iWorksheetColumn = -1;
        int m_iStatusColumn = -1;

        private void InitTable()
        {
            // Clearing the columns and resetting the indexes lets InitTable run again without
            // leaving old columns or stale indexes behind.
            m_gridDetails.Columns.Clear();

            m_iWorkbookNameColumn = -1;
            m_iWorksheetColumn = -1;
            m_iStatusColumn = -1;

            // all properties that are normally set in the designer, have to be repeated here
            // there seems to a be a bug in the grid control which ignores any later modifications
            m_gridDetails.MultiSelect = false;
            m_gridDetails.CellBorderStyle = DataGridViewCellBorderStyle.None;
            m_gridDetails.BorderStyle = BorderStyle.FixedSingle;
            m_gridDetails.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // The grid background matches the cell background, so the empty area below the last
            // row looks the same as the rows.
            m_gridDetails.BackgroundColor = m_gridDetails.DefaultCellStyle.BackColor;
            m_gridDetails.DefaultCellStyle.Padding = new Padding(1);
            // Selected rows get a light gray background but keep the normal text color, so the
            // colored status text stays readable.
            m_gridDetails.DefaultCellStyle.SelectionBackColor = Color.FromArgb(240, 240, 240);
            m_gridDetails.DefaultCellStyle.SelectionForeColor = m_gridDetails.DefaultCellStyle.ForeColor;
            m_gridDetails.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
            m_gridDetails.AllowUserToResizeColumns = false;
            m_gridDetails.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_gridDetails.ColumnHeadersVisible = false;
            m_gridDetails.RowHeadersVisible = false;
            m_gridDetails.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            m_gridDetails.AllowUserToResizeRows = false;
            m_gridDetails.AllowUserToAddRows = false;

            // After the worksheet column is sized to its contents, the two Fill columns share the
            // remaining width by their weights, 70 and 100. The workbook column gets about 41% and
            // the status column about 59%.
            m_iWorkbookNameColumn = AddColumn(Properties.Resources.ProgressDetails_TableCaption_Workbook, DataGridViewAutoSizeColumnMode.Fill);
            m_gridDetails.Columns[m_iWorkbookNameColumn].FillWeight = 70;
            m_iWorksheetColumn = AddColumn(Properties.Resources.ProgressDetails_TableCaption_Worksheet, DataGridViewAutoSizeColumnMode.AllCellsExceptHeader);
            m_iStatusColumn = AddColumn(Properties.Resources.ProgressDetails_TableCaption_Status, DataGridViewAutoSizeColumnMode.Fill, true);
            m_gridDetails.Columns[m_iStatusColumn].FillWeight = 100;
        }

        /// <summary>
        /// The returned index comes straight from Columns.Add and is the value the caller stores.
        /// When bBoldCells is set, the column's cells use a bold copy of the control font.
        /// </summary>
        private int AddColumn(string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells = false)
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = sCaption;
            col.ReadOnly = true;
            col.AutoSizeMode = eAutoSizeMode;
            col.SortMode = DataGridViewColumnSortMode.Automatic;
            if (bBoldCells)
            {
                col.DefaultCellStyle.Font = new Font(this.Font, FontStyle.Bold);
            }

            return m_gridDetails.Columns.Add(col);
        }
        /// <summary>
        /// Rebuilds every row from m_listDetails. When bRetainVerticalScrollOffset is true, the
        /// earlier selected row and first displayed row are restored afterwards, as long as they
        /// still exist.
        /// </summary>
        private void PopulateDetails(bool bRetainVerticalScrollOffset)
        {
            using (new DisableUIEvents())
            {
                try
                {
                    m_gridDetails.SuspendDrawing();

                    // The selection and scroll position are read before Rows.Clear, because
                    // clearing the rows discards both.
                    int iPriorSelectionRow = (m_gridDetails.SelectedRows.Count > 0) ? m_gridDetails.SelectedRows[0].Index : -1;
                    int iPriorFirstDisplayedRow = m_gridDetails.FirstDisplayedScrollingRowIndex;

                    m_gridDetails.Rows.Clear();

                    // Returning here still runs the finally block, so drawing is resumed even when
                    // the list is empty.
                    if (m_listDetails.IsNull())
                        return;

                    // Each item's workbook name is compared with the previous item's. For items
                    // from workbooks A, A and B, the first column shows "A", blank and "B".
                    string sPriorCaseWorkbook = "";
                    foreach (WorksheetStatus item in m_listDetails)
                    {
                        // Rows are cloned from RowTemplate so each new row keeps the grid's
                        // template settings.
                        DataGridViewRow newRow = (DataGridViewRow)m_gridDetails.RowTemplate.Clone();

                        bool bIsNewCase = sPriorCaseWorkbook != item.WorkbookName;
                        sPriorCaseWorkbook = item.WorkbookName;

                        List<object> arrValues = new List<object> {
                            bIsNewCase ? item.WorkbookName : "",
                            item.SheetName
                        };

                        WorksheetStatus.StatusEnum eStatus = item.Status;
                        // In summary mode a status that was never updated (NotCompeleted) shows in
                        // red as Cancelled.
                        if (m_bSummaryMode && eStatus == WorksheetStatus.StatusEnum.NotCompeleted)
                        {
                            // a refresh has been cancelled so the worksheet status has not been updated
                            // and shows as inactive
                            eStatus = WorksheetStatus.StatusEnum.NotCompeleted;
                        }

                        // If a status matches no case below, the row shows empty status text in
                        // the default color.
                        Color clrForeColor = m_gridDetails.DefaultCellStyle.ForeColor;
                        string sStatus = "";
                        switch (eStatus)
                        {
                            case WorksheetStatus.StatusEnum.BeginCompleted:
                                sStatus = Properties.Resources.WorksheetRefreshStatus_Refreshing;
                                clrForeColor = Color.Black;
                                break;
                            case WorksheetStatus.StatusEnum.Completed:
                                sStatus = Properties.Resources.WorksheetRefreshStatus_Refreshed;
                                clrForeColor = Color.Green;
                                break;
                            case WorksheetStatus.StatusEnum.NotApplicable:
                                sStatus = Properties.Resources.WorksheetRefreshStatus_Skipped;
                                clrForeColor = Color.Gray;
                                break;
                            case WorksheetStatus.StatusEnum.NotCompeleted:
                                // Outside summary mode this row is colored red but shows no status
                                // text.
                                sStatus = m_bSummaryMode ? Properties.Resources.WorksheetRefreshStatus_Cancelled : "";
                                clrForeColor = Color.Red;
                                break;
                            case WorksheetStatus.StatusEnum.Error:
                                // All error messages are joined with CRLF, so ["x","y"] becomes
                                // "x\r\ny". The status cell wraps and rows auto-size, which lets
                                // every line show.
                                string sErrors = "";
                                item.Errors.ForEach(sError =>
                                {
                                    if (!string.IsNullOrEmpty(sErrors))
                                        sErrors += "\r\n";
                                    sErrors += sError;
                                });
                                sStatus = sErrors;
                                clrForeColor = Color.Red;
                                break;
                        }
                        arrValues.Add(sStatus);

                        // The values are given in the order workbook, worksheet, status, which
                        // must match the order InitTable adds the columns.
                        newRow.CreateCells(m_gridDetails, arrValues.ToArray());
                        newRow.Tag = item;
                        newRow.Cells[m_iStatusColumn].Style.WrapMode = DataGridViewTriState.True;

                        m_gridDetails.Rows.Add(newRow);

                        DataGridViewCell statusCell = newRow.Cells[m_iStatusColumn];
                        NeonFormulaManager.SetCellTextForeColor(statusCell, clrForeColor);

                        // add a divider if new workbook starts
                        if (bIsNewCase && newRow.Index > 0)
                        {
                            // Each time a new workbook group starts, the divider under the
                            // previous row grows by one pixel. The rows were just cleared and
                            // cloned, so each divider starts from the template value.
                            m_gridDetails.Rows[newRow.Index - 1].DividerHeight = m_gridDetails.Rows[newRow.Index - 1].DividerHeight + 1;
                        }

                        switch (eStatus)
                        {
                            case WorksheetStatus.StatusEnum.BeginCompleted:
                                // A refreshing row is bold in every cell. When several rows match,
                                // the last one set as CurrentCell decides where the grid scrolls.
                                newRow.DefaultCellStyle.Font = new Font(this.Font, FontStyle.Bold);
                                // make sure row is visible
                                if (!bRetainVerticalScrollOffset)
                                    m_gridDetails.CurrentCell = newRow.Cells[0];
                                break;

                            case WorksheetStatus.StatusEnum.Error:
                                // make sure row is visible
                                if (m_bSummaryMode)
                                    m_gridDetails.CurrentCell = newRow.Cells[0];
                                // In summary mode, Error rows also become the current cell, and
                                // since rows are added in list order, the last of these rows wins.
                                break;
                        }
                    }

                    // restore prior view
                    if (bRetainVerticalScrollOffset)
                    {
                        // restore prior selection
                        if (iPriorSelectionRow >= 0 && m_gridDetails.RowCount > iPriorSelectionRow)
                            m_gridDetails.Rows[iPriorSelectionRow].Selected = true;

                        // retrieve prior scroll position
                        if (iPriorFirstDisplayedRow >= 0)
                            m_gridDetails.FirstDisplayedScrollingRowIndex = iPriorFirstDisplayedRow;
                    }
                }
                finally
                {
                    // Drawing is resumed on every path, including the early return and any
                    // exception.
                    m_gridDetails.ResumeDrawing();
                }
            }
        }
        #endregion Table Population
    }
}
