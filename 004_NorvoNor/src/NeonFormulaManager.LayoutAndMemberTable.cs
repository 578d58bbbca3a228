/*
 * Checks whether a new Excel range overlaps any stored cascade range, lays out the form's controls
 * for the current mode, and builds and fills the member grid. SetupTable rebuilds the grid's
 * columns and records each optional column's index, or -1 when that column is absent. The row
 * builders read those same index fields to decide which values to pass and which cells to style,
 * so SetupTable must have run for the current mode before UpdateMemberTable adds rows.
 * UpdateMemberTable clears the rows and, based on m_eMode (and the data point type for a single
 * formula), calls one of the insert methods. Each insert method tags every row with its
 * MemberData, and the formatting helpers later read that tag to grey out members that are skipped,
 * cascade references or overwritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using NorvoNor.Properties;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// returnss newAddress if it does not intersect
        /// </summary>
        /// <param name="newAddress"></param>
        /// <returns></returns>
        private string checkIfIntersects( string newAddress, string cascadeName = "")
        {
            // Resolves newAddress on the active sheet of the active workbook. The loop then
            // compares it with every stored cascade range except the entry whose key equals
            // cascadeName, so a cascade is not reported as overlapping with itself.
            Excel.Range newAddRange = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet.Range[ newAddress ];
            foreach(KeyValuePair<string, object> entry in m_cascadeRangeValues)
            {
                if (!cascadeName.Equals(entry.Key))
                {
                    // Each stored value is turned into a Range by convert_RCtoRange. Entries for
                    // which it returns null are skipped rather than treated as overlapping.
                    Excel.Range currentAddress = convert_RCtoRange(entry.Value.ToString(), false);

                    if (currentAddress != null)
                    {
                        // Application.Intersect returns null when the two ranges share no cell.
                        // The first overlapping entry ends the search, so when several overlap,
                        // the dictionary's enumeration order decides which one is reported.
                        if (NeonGlobals.excelApplication.Intersect(newAddRange, currentAddress) != null)
                        {
                            return entry.Value.ToString();
                        }
                    }
                }
            }

            // The result is either the stored address of the first overlapping cascade range or an
            // empty string when nothing overlaps.
            return "";
        }
        /// <summary>
        /// Stacks the controls from the top down. iTop holds the bottom edge of the last control
        /// placed, and each following block is placed 8 pixels below it. The member list comes last
        /// and fills the space left above the OK button or the options panel.
        /// </summary>
        private void ResizeControls()
        {
            try
            {
                // Layout is resumed in the finally block, so the form is not left with layout
                // suspended if a positioning step throws.
                this.SuspendLayout();
                
                int iTop = 8;

                switch (m_eMode)
                {
                    case Mode.CreateNewFormulaReference:
                    case Mode.ModifySingleFormula:
                    case Mode.ModifyMultipleFormulas:
                    case Mode.ModifyFormulaReference:
                        // With several models, the model label and combo are placed by hand in one
                        // row at the top. The combo is made as wide as its widest item plus 20
                        // pixels; for example, a widest item of 140 gives 160.
                        if (AreMultipleModelsSelected())
                        {
                            m_labelModel.Anchor = AnchorStyles.None;
                            m_labelModel.AutoSize = true;
                            m_labelModel.Top = 8;
                            m_labelModel.Left = 8;

                            m_comboModels.Anchor = AnchorStyles.None;
                            // Centres the combo vertically on the label. For example, a 21-pixel
                            // combo next to a 13-pixel label gets Top = 8 - (21 - 13) / 2 = 4.
                            m_comboModels.Top = 8 - (m_comboModels.Height - m_labelModel.Height) / 2;
                            m_comboModels.Left = m_labelModel.Right + 8;
                            int iMaxWidth = 0;
                            foreach (Object oItem in m_comboModels.Items)
                            {
                                int iItemWidth = System.Windows.Forms.TextRenderer.MeasureText(oItem.ToString(), m_comboModels.Font).Width;
                                if (iItemWidth > iMaxWidth)
                                {
                                    iMaxWidth = iItemWidth;
                                }
                            }
                            m_comboModels.Width = iMaxWidth + 20;

                            // The summary label follows the combo only when the model row is
                            // shown; otherwise it keeps its existing horizontal position.
                            m_labelSummary.Left = m_comboModels.Right + 2;
                        }
                        m_labelSummary.Top = 8;
                        iTop = m_labelSummary.Bottom;

                        // Places the save-data box between the summary label and the info picture,
                        // which is right-aligned with the member list. Only an upper bound of 100
                        // is applied to the width. For example, iMinLeft 200 and iMaxRight 400
                        // give a width of 200, which is clamped to Left 300 and Width 100, so the
                        // box hugs the picture.
                        if (IsSaveDataEnabled())
                        {
                            m_pictureSaveDataInfo.Top = m_labelSummary.Top + 1;
                            m_pictureSaveDataInfo.Left = m_listMembers.Right - m_pictureSaveDataInfo.Width;

                            m_textSaveDataValue.Top = m_labelSummary.Top;
                            int iMinLeft = m_labelSummary.Right + 8;
                            int iMaxRight = m_pictureSaveDataInfo.Left - 8;
                            int iWidth = iMaxRight - iMinLeft;
                            if (iWidth > 100)
                            {
                                iMinLeft = iMaxRight - 100;
                                iWidth = 100;
                            }
                            m_textSaveDataValue.Left = iMinLeft;
                            m_textSaveDataValue.Width = iWidth;

                            iTop = m_textSaveDataValue.Bottom;
                        }

                        // Reserves 80 extra pixels below the summary row, but only for a design
                        // formatted report with multi-cascade blocks enabled, outside the two
                        // formula-reference modes, and when multiCascadeVisiblity is set.
                        if (NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel
                            && NeonGlobals.EnableMultiCascadeBlocks 
                            && m_eMode != Mode.CreateNewFormulaReference
                            && m_eMode != Mode.ModifyFormulaReference
                            && multiCascadeVisiblity)
                        {
                            iTop += 80;
                        }

                        break;
                    // In create modes the create-new group box sits at the top, and the model row
                    // sits 8 pixels below it.
                    case Mode.CreateNewDataPoint:
                        m_groupCreateNew.Top = 8;
                        m_labelModel.Top = m_groupCreateNew.Bottom + 8;
                        m_comboModels.Top = m_groupCreateNew.Bottom + 8;
                        iTop = m_comboModels.Bottom;
                        break;
                    // Creating a member or POV also needs a dimension choice, so the dimension row
                    // is added below the model row.
                    case Mode.CreateNewMember:
                    case Mode.CreateNewPOV:
                        m_groupCreateNew.Top = 8;
                        m_labelModel.Top = m_groupCreateNew.Bottom + 8;
                        m_comboModels.Top = m_groupCreateNew.Bottom + 8;

                        m_labelDimension.Top = m_comboModels.Bottom + 8;
                        m_comboDimensions.Top = m_comboModels.Bottom + 8;
                        iTop = m_comboDimensions.Bottom;
                        break;
                    // The form-control layout starts at Top 0, and the combo and list stretch to
                    // the form width, keeping an 8-pixel margin on each side.
                    case Mode.FormControl:
                        // In the Form Control case the Group has been removed
                        m_labelModel.Top = 0;
                        m_labelModel.Left = 8;

                        m_comboModels.Top = 0;
                        m_comboModels.Left = m_labelModel.Right + 8;
                        m_comboModels.Width = this.Width - m_comboModels.Left - 8;

                        m_listMembers.Left = 8;
                        m_listMembers.Width = this.Width - m_listMembers.Left - 8;

                        iTop = m_comboModels.Bottom;
                        break;
                }

                // The shared-control group takes up vertical space only while it is visible.
                if (m_groupSharedControl.Visible)
                {
                    m_groupSharedControl.Top = iTop + 8;
                    iTop = m_groupSharedControl.Bottom;
                }

                // By default the list ends as far above the client bottom as it is from the left
                // edge, giving equal margins. When the OK button or the attributes checkbox is
                // visible, the form-control layout leaves room for the options panel plus 8
                // pixels; otherwise the list ends 8 pixels above the OK button.
                int iListMembersBottom = ClientRectangle.Bottom - m_listMembers.Left;
                if ((btnOK.Visible || m_checkShowAttributes.Visible))
                {
                    if (m_bFormControl)
                    {
                        iListMembersBottom -= m_flowOptions.Height + 8;
                    }
                    else
                    {
                        iListMembersBottom = btnOK.Top - 8;
                    }
                }

                // Suspend the list updates to prevent flashing on screen
                if (!m_bFormControl)
                    m_listMembers.SuspendDrawing();

                // The list starts 8 pixels below the last stacked control and takes the height
                // down to the bottom computed above.
                m_listMembers.Top = iTop + 8;
                m_listMembers.Height = iListMembersBottom - m_listMembers.Top;

                // The options panel is aligned under the list, using the list's left edge.
                if (m_flowOptions.Visible)
                {
                    m_flowOptions.Top = iListMembersBottom + 8;
                    m_flowOptions.Left = m_listMembers.Left;
                }
            }
            finally
            {
                // Resume the list updates to let the list decide how it should look at this point and resize the columns
                if (!m_bFormControl)
                    m_listMembers.ResumeDrawing();
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// WinForms reads CreateParams when the window handle is created. A change to
        /// m_bOpenAsDropdown after that point therefore only takes effect if the handle is
        /// recreated.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                if (m_bOpenAsDropdown)
                {
                    createParams.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                }

                return createParams;
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch. The columns are added in this order: Dimension,
        /// Exclude-from-POV, Cascade, Current value, New value, Actions. The first three and New
        /// value are optional, and each column's index comes from the value Columns.Add returns.
        /// </summary>
        private void SetupTable()
        {
            m_listMembers.Rows.Clear();
            m_listMembers.Columns.Clear();

            // An index of -1 marks a column as absent; the row builders and formatters test for
            // this before touching it. m_iCurrentValueColumnIndex is not reset here because it is
            // always assigned further down.
            m_iDimensionColumnIndex = -1;
            m_iCascadeColumnIndex = -1;
            m_iExcludeFromPOVColumn = -1;
            m_iNewValueColumnIndex = -1;
            m_iActionsColumn = -1;

            // The grid itself allows editing on a keystroke or F2, but AddColumn makes every text
            // column read-only. Only checkbox cells can be edited, and only when updates are not
            // disabled.
            m_listMembers.ReadOnly = false;
            m_listMembers.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            m_listMembers.CellBorderStyle = DataGridViewCellBorderStyle.None;
            m_listMembers.BorderStyle = BorderStyle.FixedSingle;
            m_listMembers.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_listMembers.BackgroundColor = m_listMembers.DefaultCellStyle.BackColor;
            m_listMembers.DefaultCellStyle.Padding = new Padding(1);
            // A selected row only gets a light grey background and keeps its normal text colour.
            // SetCellTextForeColor relies on this by setting both colours to the same value.
            m_listMembers.DefaultCellStyle.SelectionBackColor = Color.FromArgb(240, 240, 240);
            m_listMembers.DefaultCellStyle.SelectionForeColor = m_listMembers.DefaultCellStyle.ForeColor;
            m_listMembers.DefaultCellStyle.WrapMode = DataGridViewTriState.False;

            m_listMembers.AllowUserToResizeColumns = false;
            m_listMembers.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_listMembers.RowHeadersVisible = false;
            m_listMembers.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            m_listMembers.AllowUserToResizeRows = false;
            m_listMembers.AllowUserToAddRows = false;
            m_listMembers.AllowUserToDeleteRows = false;

            // Only these six modes get the bold Dimension column. CreateNewMember and CreateNewPOV
            // rows start directly with the member values.
            if ((m_eMode == Mode.ModifySingleFormula || m_eMode == Mode.ModifyMultipleFormulas || m_eMode == Mode.CreateNewDataPoint
                || m_eMode == Mode.ModifyFormulaReference || m_eMode == Mode.FormControl || m_eMode == Mode.CreateNewFormulaReference))
            {
                m_iDimensionColumnIndex = AddColumn(Resources.NeonFormulaManager_SetupTable_Dimension, DataGridViewAutoSizeColumnMode.AllCells, true);
            }

            // NeoWorks UI should not be able to create formatted report, so there is no need for
            // the Exclude from POV column
            if (!IsFormattedReportRun())
            {
                // The Exclude-from-POV column appears only if at least one member can be excluded.
                // For CreateNewMember that member must belong to the selected dimension, and a
                // null selection hides the column. In every mode not listed in the switch the
                // column stays hidden.
                bool bShowColumn = false;
                switch (m_eMode)
                {
                    case Mode.CreateNewDataPoint:
                    case Mode.ModifySingleFormula:
                    case Mode.ModifyMultipleFormulas:
                        // OK, if at least one cell allows this metadatamember to be overwritten
                        bShowColumn = m_mapDistinctDimensionMembers.Values.Any(oDimension =>
                                oDimension.m_arMembers.Any(oMember => oMember.IsExcludableFromPOVControl()));
                        break;
                    case Mode.CreateNewMember:
                        // OK, if the specified dimension is allowed to be provided in HOAP
                        DimensionInfo oSelectedDimension = GetSelectedComboDimension();
                        if (NeonExtensions.NotNull(oSelectedDimension))
                        {
                            bShowColumn = m_mapDistinctDimensionMembers.Values.Any(oDimension =>
                                oDimension.m_sName == oSelectedDimension.m_sName &&
                                oDimension.m_arMembers.Any(oMember => oMember.IsExcludableFromPOVControl()));
                        }
                        break;
                }

                if (bShowColumn)
                {
                    m_iExcludeFromPOVColumn = AddColumn(Resources.NeonFormulaManager_SetupTable_ExcludeFromPOVColumn, DataGridViewAutoSizeColumnMode.AllCells, false);
                    m_listMembers.Columns[m_iExcludeFromPOVColumn].ToolTipText = Resources.NeonFormulaManager_SetupTable_ExcludeFromPOVColumn_Tooltip;
                }
            }

            // The cascade checkbox column is added only when updates are allowed and some
            // dimension can cascade or is referenced by a cascade.
            if (IsCascadingColumnAvailable())
            {
                m_iCascadeColumnIndex = AddCheckBoxColumn(Resources.NeonFormulaManager_CascadeDimension_Column_Caption, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewContentAlignment.MiddleLeft);
            }

            // Only the three modify modes, with updates enabled, get a separate New value column.
            // In that case Current value sizes to its content and New value takes the remaining
            // width, never less than 50 pixels. Otherwise Current value fills the width.
            bool bAllowUpdates = !IsUpdateDisabled() && (m_eMode == Mode.ModifySingleFormula || m_eMode == Mode.ModifyMultipleFormulas || m_eMode == Mode.ModifyFormulaReference);
            m_iCurrentValueColumnIndex = AddColumn(m_eMode == Mode.CreateNewPOV ? Resources.NeonFormulaManager_SetupTable_Default_Selection : Resources.NeonFormulaManager_SetupTable_Member, bAllowUpdates ? DataGridViewAutoSizeColumnMode.AllCells : DataGridViewAutoSizeColumnMode.Fill, false);
            if (bAllowUpdates)
            {
                m_iNewValueColumnIndex = AddColumn(Resources.NeonFormulaManager_SetupTable_New_Value, DataGridViewAutoSizeColumnMode.Fill, false);
                m_listMembers.Columns[m_iNewValueColumnIndex].FillWeight = 100f;
                m_listMembers.Columns[m_iNewValueColumnIndex].MinimumWidth = 50;
            }
            else
            {
                // Without a separate New value column, the index is aliased to Current value.
                // Comparing the two indices is then how the row builders know to add only one
                // member value.
                m_iNewValueColumnIndex = m_iCurrentValueColumnIndex;
            }

            // The Actions column has an empty caption and is sized to its cells only. The row
            // builders put an empty string in it.
            m_iActionsColumn = AddColumn("", DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, false);
            m_listMembers.Columns[m_iActionsColumn].ToolTipText = "";

            // With multi-select off, at most one row is selected, so UpdateMemberTable can read
            // SelectedRows[0] as the sole selection.
            m_listMembers.MultiSelect = false;
        }

        /// <summary>
        /// Builds a one-character string from the code point on every call.
        /// </summary>
        public static string GetNavicon()
        {
            return char.ConvertFromUtf32(0x2630);
        }

        /// <summary>
        /// Every text column is read-only. Sorting is turned off when there is more than one
        /// formula or in the create-member and create-POV modes; otherwise the grid sorts on header
        /// click. Bold text is used for the Dimension column, and the new column's index is
        /// returned.
        /// </summary>
        private int AddColumn(String sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells)
        {
            DataGridViewTextBoxColumn newColumn = new DataGridViewTextBoxColumn();
            newColumn.HeaderText = sCaption;
            newColumn.ReadOnly = true;
            newColumn.AutoSizeMode = eAutoSizeMode;
            newColumn.ToolTipText = "";
            newColumn.SortMode = m_iFormulaCount > 1 || m_eMode == Mode.CreateNewMember || m_eMode == Mode.CreateNewPOV
                               ? DataGridViewColumnSortMode.NotSortable // Since we are not handling the sorting event
                               : DataGridViewColumnSortMode.Automatic;
            if (bBoldCells)
            {
                DataGridViewCellStyle boldStyle = new DataGridViewCellStyle();
                boldStyle.Font = new Font(m_listMembers.Font, FontStyle.Bold);
                newColumn.DefaultCellStyle = boldStyle;
            }
            return m_listMembers.Columns.Add(newColumn);
        }

        /// <summary>
        /// The cascade checkbox column is three-state and cannot be resized. It becomes read-only
        /// when updates are disabled, and its index is returned to be stored in
        /// m_iCascadeColumnIndex.
        /// </summary>
        private int AddCheckBoxColumn(String sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, DataGridViewContentAlignment eAlignment)
        {
            var checkBoxColumn = new CheckBoxColumnWithCaption();

            checkBoxColumn.HeaderText = sCaption;
            checkBoxColumn.AutoSizeMode = eAutoSizeMode;
            checkBoxColumn.Resizable = DataGridViewTriState.False;
            checkBoxColumn.FlatStyle = FlatStyle.Standard;
            checkBoxColumn.ThreeState = true;
            checkBoxColumn.CellTemplate = new DataGridViewCheckBoxCell();
            checkBoxColumn.DefaultCellStyle.Alignment = eAlignment;

            if (IsUpdateDisabled())
            {
                checkBoxColumn.ReadOnly = true;
            }


                return m_listMembers.Columns.Add(checkBoxColumn);
        }

        /// <summary>
        /// Returns true only when updates are enabled and at least one dimension is cascadable or
        /// has cascade references; an empty dimension map gives false.
        /// </summary>
        private bool IsCascadingColumnAvailable()
        {
            return !IsUpdateDisabled()
                && m_mapDistinctDimensionMembers.Values.Count(oDimensionInfo => oDimensionInfo.IsCascadable() || oDimensionInfo.HasCascadeReferences()) > 0;
        }

        /// <summary>
        /// Refills the grid rows for the current mode, using the columns SetupTable created. When
        /// bRetainVerticalScrollOffset is true, the previous selected row and scroll position are
        /// restored if they still fit. UI events stay disabled by the DisableUIEvents scope while
        /// rows change.
        /// </summary>
        private void UpdateMemberTable(bool bRetainVerticalScrollOffset = false)
        {
            using (var disabled = new DisableUIEvents())
            {
            try
            {
                // Runs before any row is built, so the display values the insert methods request
                // have already been prefetched.
                PrefetchSubVarResolution();

                m_listMembers.SuspendDrawing();

                // The selection and scroll position must be captured before Rows.Clear, which
                // discards both.
                int iSelectedRow = m_listMembers.SelectedRows.Count > 0 ? m_listMembers.SelectedRows[0].Index : -1;
                int iVerticalScroll = m_listMembers.FirstDisplayedScrollingRowIndex;

                // m_iLastSelectedRow stays -1 unless the previous selection is restored below.
                m_iLastSelectedRow = -1;
                m_listMembers.Rows.Clear();

                switch (m_eMode)
                {
                    case Mode.ModifySingleFormula:
                        // For a single formula, member, POV and cascade data points are listed
                        // like a multi-cell selection. Formula references and any other type use
                        // the single-cell listing.
                        switch (m_eDataPointType)
                        {
                            case UiApi.UiDataPoint.Type.Member:
                            case UiApi.UiDataPoint.Type.POV:
                            case UiApi.UiDataPoint.Type.CascadeMember:
                            case UiApi.UiDataPoint.Type.CascadeSubtotal:
                            case UiApi.UiDataPoint.Type.CascadeSubtotalCaption:
                                InsertMultiCellDimensionMembers();
                                break;
                            case UiApi.UiDataPoint.Type.FormulaReference:
                            default:
                                InsertSingleDataCellDimensionMembers();
                                break;
                        }
                        break;

                    case Mode.ModifyMultipleFormulas:
                    case Mode.ModifyFormulaReference:
                        InsertMultiCellDimensionMembers();
                        break;
                    case Mode.CreateNewDataPoint:
                    case Mode.FormControl:
                        InsertSingleDataCellDimensionMembers();
                        break;
                    // A new formula reference gets one row per dimension, in key order, built from
                    // that dimension's first member. Dimensions without members add no row.
                    case Mode.CreateNewFormulaReference:
                        foreach (string sDimension in m_mapDistinctDimensionMembers.Keys)
                        {
                            AddDimensionMemberRow(sDimension);
                        }
                        break;
                    case Mode.CreateNewMember:
                        InsertCreateNewMember();
                        break;
                    case Mode.CreateNewPOV:
                        InsertCreateNewPOV();
                        break;
                }

                if (bRetainVerticalScrollOffset)
                {
                    // The saved row is restored only if it still exists in the rebuilt list, and
                    // it is then also remembered as m_iLastSelectedRow. The scroll restore runs
                    // inside TRY_CATCH_EAT together with the selection.
                    NeonExtensions.TRY_CATCH_EAT(() => {
                        if (iSelectedRow >= 0 && m_listMembers.RowCount > iSelectedRow)
                        {
                            m_listMembers.CurrentCell = m_listMembers.Rows[iSelectedRow].Cells[0];
                            m_iLastSelectedRow = iSelectedRow;
                        }
                        m_listMembers.FirstDisplayedScrollingRowIndex = iVerticalScroll;
                    });
                }
            }
            finally
            {
                // Runs even if inserting rows throws, so the column widths are recomputed and
                // drawing is always resumed.
                m_listMembers.AutoResizeColumns();
                m_listMembers.ResumeDrawing();
            }
}
        }

        /// <summary>
        /// Asks GetValues4Display for the display values of every member of every dimension, inside
        /// the callback handed to m_oSubVarResolution.PrefetchSubVarResolution. The returned
        /// strings are thrown away; only the effect of making those calls inside the prefetch
        /// matters.
        /// </summary>
        private void PrefetchSubVarResolution()
        {
            m_oSubVarResolution.PrefetchSubVarResolution(() => {
                foreach (DimensionInfo oDimensionInfo in m_mapDistinctDimensionMembers.Values)
                {
                    foreach (MemberData oMemberInfo in oDimensionInfo.m_arMembers)
                    {
                        string sMemberCaption, sMemberName;
                        oMemberInfo.GetValues4Display(out sMemberCaption, out sMemberName, true);
                    }
                }
                });
        }

        /// <summary>
        /// Lists the members of the dimension chosen in the dimension combo. There is no Dimension
        /// column in this mode, so each row holds an optional empty Exclude-from-POV value followed
        /// by the caption, and the remaining cells stay empty.
        /// </summary>
        private void InsertCreateNewMember()
        {
            DimensionInfo oSelectedDimension = GetSelectedComboDimension();

            // if the selected dimension is excludable from the POV then check whether at least one
            // member provides all cells adressed by the dimension
            bool bExcludeColumnExists = oSelectedDimension.m_arMembers.All(oMemberInfo => 
                !oMemberInfo.IsExcludableFromPOVControl() || oMemberInfo.IsExcludableFromPOVControl() && oMemberInfo.GetExcludeFromPOV());

            foreach (MemberData oMemberInfo in oSelectedDimension.m_arMembers)
            {
                bool bShowExcludeFromPOVCell = oMemberInfo.IsExcludableFromPOVControl() && !oMemberInfo.GetExcludeFromPOV();
                // A member is hidden unless m_bShowMetadataEclipsedByPOV is set, when either of
                // two things holds. It may be excludable but not yet excluded. Or the dimension is
                // fully excluded and the member has POV cells it was not selected for by the user.
                // For example, a member with POV cells that the user did not select is hidden when
                // bExcludeColumnExists is true.
                bool bShowEclipsedByPOV = bExcludeColumnExists && oMemberInfo.HasPOVCells && !oMemberInfo.IsSelectedByUser;
                // Hide members already covered by one of the POV handling switches
                if (m_bShowMetadataEclipsedByPOV || !(bShowExcludeFromPOVCell || bShowEclipsedByPOV))
                {
                    DataGridViewRow oNewRow = (DataGridViewRow)m_listMembers.RowTemplate.Clone();
                    List<object> oRowValues = new List<object>();

                    if (m_iExcludeFromPOVColumn >= 0)
                    {
                        oRowValues.Add("");
                    }

                    string sCaption, sMemberName;
                    oMemberInfo.GetValues4Display(out sCaption, out sMemberName, true);
                    oRowValues.Add(sCaption);

                    oNewRow.CreateCells(m_listMembers, oRowValues.ToArray());

                    oNewRow.Tag = oMemberInfo;
                    m_listMembers.Rows.Add(oNewRow);

                    // The row must already be in the grid before its cells are styled, so Rows.Add
                    // comes first.
                    SetupExcludeFromPOVColumnCell (oMemberInfo, oNewRow);
                    ApplyRowCurrentValueFormatting(oNewRow, oMemberInfo);
                }
            }
        }

        private void InsertCreateNewPOV()
        {
            // A new POV shows a single row built from the first member of the selected dimension.
            // This assumes a dimension is selected and has at least one member. Unlike
            // InsertCreateNewMember, the Exclude-from-POV cell gets the member's boolean flag.
            MemberData oSelectedDimensionMember = GetSelectedComboDimension().m_arMembers[0];

            DataGridViewRow oNewRow = (DataGridViewRow)m_listMembers.RowTemplate.Clone();
            List<object> oRowValues = new List<object>();

            if (m_iExcludeFromPOVColumn >= 0)
            {
                oRowValues.Add(oSelectedDimensionMember.GetExcludeFromPOV());
            }

            string sCaption, sMemberName;
            oSelectedDimensionMember.GetValues4Display(out sCaption, out sMemberName, true);
            oRowValues.Add(sCaption);

            oNewRow.CreateCells(m_listMembers, oRowValues.ToArray());

            oNewRow.Tag = oSelectedDimensionMember;
            m_listMembers.Rows.Add(oNewRow);
        }

        private DimensionInfo GetSelectedComboDimension()
        {
            // Returns null when nothing is selected in the combo; callers differ in whether they
            // check for this.
            DimensionInfo oSelectedDim = (DimensionInfo)m_comboDimensions.SelectedItem;
            return oSelectedDim;
        }

        /// <summary>
        /// When the attributes checkbox is enabled, attribute dimensions are skipped at the top
        /// level. Each one appears right after its base dimension, and only while m_bShowAttributes
        /// is set. Otherwise every dimension is inserted in map order, with attribute names
        /// prefixed by their base dimension.
        /// </summary>
        private void InsertMultiCellDimensionMembers()
        {
            foreach (DimensionInfo oDimensionInfo in m_mapDistinctDimensionMembers.Values)
            {
                if (IsAttributesCheckboxEnabled())
                {
                    if (!oDimensionInfo.m_bAttributeDim)
                    {
                        InsertDimensionMembers(oDimensionInfo, false);
                        // Insert attributes belonging to the base dimension
                        if (m_bShowAttributes)
                        {
                            foreach (DimensionInfo oAttributeInfo in m_mapDistinctDimensionMembers.GetAttributes(oDimensionInfo.m_sName))
                            {
                                InsertDimensionMembers(oAttributeInfo, false);
                            }
                        }
                    }
                }
                else
                {
                    InsertDimensionMembers(oDimensionInfo, true);
                }
            }
        }

        private void InsertDimensionMembers(DimensionInfo oDimensionInfo, bool bPrependAttributeWithBaseDimension)
        {
            // A vertical dimension always shows its cascade checkbox; bTransposed is passed on as
            // the show-checkbox flag.
            bool bTransposed = false;
            if (oDimensionInfo.m_eOrientation == DimensionOrientation.Vertical)
            {
                bTransposed = true;
            }

            int iMemberCount = 0;
            // Same rule as in InsertCreateNewMember: true when no excludable member of this
            // dimension is still included.
            bool bExcludeColumnExists = oDimensionInfo.m_arMembers.All(oMemberInfo => 
                    !oMemberInfo.IsExcludableFromPOVControl() || oMemberInfo.IsExcludableFromPOVControl() && oMemberInfo.GetExcludeFromPOV());

            foreach (MemberData oMemberInfo in oDimensionInfo.m_arMembers)
            {
                // In a formatted report run, no member is hidden for POV reasons.
                if (!IsFormattedReportRun())
                {
                    bool bShowExcludeFromPOVCell = oMemberInfo.IsExcludableFromPOVControl() && !oMemberInfo.GetExcludeFromPOV();
                    bool bShowEclipsedByPOV = bExcludeColumnExists && oMemberInfo.HasPOVCells && !oMemberInfo.IsSelectedByUser;
                    if (!m_bShowMetadataEclipsedByPOV && (bShowExcludeFromPOVCell || bShowEclipsedByPOV))
                        continue;
                }

                // iMemberCount counts only the rows actually shown. That way, the first visible
                // member gets the dimension caption, and the row above it gets a 1-pixel thicker
                // divider to separate dimension groups. The very first row of the grid is left
                // alone because it has no row above it.
                ++iMemberCount;
                DataGridViewRow oNewRow = AddDimensionMemberRow(oMemberInfo, bTransposed, iMemberCount, bPrependAttributeWithBaseDimension);
                if ((iMemberCount == 1) && (oNewRow.Index > 0))
                {
                    m_listMembers.Rows[oNewRow.Index - 1].DividerHeight += 1;
                }
            }
            
            // A cascaded subtotal dimension gets one extra subtotal row after its members.
            if (oDimensionInfo.CascadedSubtotal)
            {
                AddCascadedSubtotalRow(oDimensionInfo);
            }
        }

        private DataGridViewRow AddDimensionMemberRow(MemberData oMemberInfo, bool bShowCascadeCheckBox, int iMemberCount, bool bPrependAttributeWithBaseDimension)
        {
            // Only the first row of a dimension shows the dimension name; later rows leave that
            // cell empty so the group reads as one block.
            DimensionInfo oDimensionInfo = oMemberInfo.GetDimension();
            string sAttribite = iMemberCount > 1 ? "" : oDimensionInfo.GetDisplayName(bPrependAttributeWithBaseDimension, false);
            string sCaption, sMemberName;
            oMemberInfo.GetValues4Display(out sCaption, out sMemberName, true);

            // The values must be added in the same order SetupTable creates the columns:
            // Dimension, the optional Exclude-from-POV, the optional Cascade, Current value, New
            // value, Actions. The optional values are added only when their column index is 0 or
            // more, and the New value only when it has a column of its own, so every later value
            // still lands in the right cell.
            List<object> oRowValues = new List<object>();
            oRowValues.Add(sAttribite);
            if (m_iExcludeFromPOVColumn >= 0)
            {
                oRowValues.Add("");
            }

            // The cascade value is the same for every row of a dimension. A dimension counts as
            // cascaded if it cascades or is referenced by a cascade.
            bool bCascade = oDimensionInfo.Cascaded || oDimensionInfo.HasCascadeReferences();
            if (m_iCascadeColumnIndex >= 0)
            {
                oRowValues.Add(bCascade);
            }

            oRowValues.Add(sCaption);
            // The member name goes into a New value cell only when that column is separate from
            // Current value.
            if (m_iNewValueColumnIndex != m_iCurrentValueColumnIndex)
            {
                oRowValues.Add(sMemberName);
            }
            // Empty value for the Actions column.
            oRowValues.Add("");

            DataGridViewRow oNewRow = (DataGridViewRow)m_listMembers.RowTemplate.Clone();
            oNewRow.CreateCells(m_listMembers, oRowValues.ToArray());

            oNewRow.Tag = oMemberInfo;
            m_listMembers.Rows.Add(oNewRow);

            // The cascade cell is set up as visible when the caller asked for it (a vertical
            // dimension) or when the dimension is cascaded.
            SetupCascadedColumnCell(oDimensionInfo, bShowCascadeCheckBox || bCascade, iMemberCount, oNewRow);
            SetupExcludeFromPOVColumnCell(oMemberInfo, oNewRow);
            ApplyRowFormatting(oNewRow);
            return oNewRow;
        }

        /// <summary>
        /// Falls back to the multi-cell listing as soon as any dimension has cells the user did not
        /// select. Otherwise it adds one row per base dimension from its first member, each
        /// followed by its attribute dimensions when m_bShowAttributes is set, whether or not the
        /// attributes checkbox is enabled.
        /// </summary>
        private void InsertSingleDataCellDimensionMembers()
        {
            // This code malfunctions when there are formulas available. Showing them is better than their being removed

            if (m_mapDistinctDimensionMembers.Values.Any(oDim => oDim.HasNonUserSelectedCells))
                InsertMultiCellDimensionMembers();  // Any anomaly should be shown
            else
            {
                foreach (DimensionInfo oDimensionInfo in m_mapDistinctDimensionMembers.Values)
                {
                    if (!oDimensionInfo.m_bAttributeDim)
                    {
                        AddDimensionMemberRow(oDimensionInfo.m_sName);
                        if (m_bShowAttributes)
                        {
                            foreach (DimensionInfo oAttributeInfo in m_mapDistinctDimensionMembers.GetAttributes(oDimensionInfo.m_sName))
                            {
                                AddDimensionMemberRow(oAttributeInfo.m_sName);
                            }
                        }
                    }
                }
            }

            
        }

        private void ApplyRowFormatting(DataGridViewRow oNewRow)
        {
            // Reads the member from the row's Tag and uses the Dimension column without checking
            // for -1. Every mode whose rows reach this method gets that column in SetupTable.
            MemberData oMember = (MemberData) oNewRow.Tag;
            DataGridViewCell oDimCell = oNewRow.Cells[m_iDimensionColumnIndex];

            // An attribute row is indented by 16 pixels only when it is shown under its base
            // dimension, meaning the base dimension is in the map and attributes are on.
            if (oMember.GetDimension().m_bAttributeDim && m_bShowAttributes && m_mapDistinctDimensionMembers.ContainsKey(oMember.GetDimension().m_sAttributeBaseDim))
            {
                Padding oOriginalPadding = oDimCell.Style.Padding;
                oDimCell.Style.Padding = new Padding(16, oOriginalPadding.Top, oOriginalPadding.Right, oOriginalPadding.Bottom);
            }

            // A skipped dimension has its name and current value shown in grey.
            if (oMember.SkipDimension)
            {
                SetCellTextForeColor(oDimCell, Color.Gray);

                if (m_iCurrentValueColumnIndex >= 0)
                {
                    SetCellTextForeColor(oNewRow.Cells[m_iCurrentValueColumnIndex], Color.Gray);
                }
            }

            // A cascade reference has its name and cascade checkbox cell shown in grey.
            if (oMember.IsCascadeReference())
            {
                SetCellTextForeColor(oDimCell, Color.Gray);

                if (m_iCascadeColumnIndex >= 0)
                {
                    SetCellTextForeColor(oNewRow.Cells[m_iCascadeColumnIndex], Color.Gray);
                }
            }

            ApplyRowCurrentValueFormatting(oNewRow, oMember);
        }

        /// <summary>
        /// Greys out the current value when the member will be overwritten. That is the case when
        /// it is excludable but not excluded, not selected by the user, or a skipped dimension. In
        /// a formatted report run or a form control, nothing counts as overwritten, and the cell
        /// keeps the row's default colour.
        /// </summary>
        private void ApplyRowCurrentValueFormatting(DataGridViewRow oRow, MemberData oMemberInfo)
        {
            bool bIsMemberOverwritten = false;

            // Form Control does not overwrite anything
            if (!IsFormattedReportRun() && !m_bFormControl)
            {
                if ((oMemberInfo.IsExcludableFromPOVControl() && !oMemberInfo.GetExcludeFromPOV()) ||
                    (!oMemberInfo.IsSelectedByUser || oMemberInfo.SkipDimension))
                    bIsMemberOverwritten = true;
            }

            if (m_iCurrentValueColumnIndex >= 0)
            {
                SetCellTextForeColor(oRow.Cells[m_iCurrentValueColumnIndex],
                    bIsMemberOverwritten ? Color.Gray : oRow.DefaultCellStyle.ForeColor);
            }
        }

        /// <summary>
        /// Setting the selection colour as well keeps the text colour unchanged when the row is
        /// selected.
        /// </summary>
        public static void SetCellTextForeColor(DataGridViewCell oCell, Color eColor)
        {
            oCell.Style.ForeColor = eColor;
            oCell.Style.SelectionForeColor = eColor;
        }

        /// <summary>
        /// Builds a single row for a whole dimension from its first member and returns null, adding
        /// no row, when the dimension has no members. Unlike the MemberData overload, the
        /// Exclude-from-POV cell holds the member's boolean flag, and no value is passed for the
        /// Actions column.
        /// </summary>
        private DataGridViewRow AddDimensionMemberRow(string sDimension)
        {
            DimensionInfo oDimensionInfo = m_mapDistinctDimensionMembers[sDimension];

            if (oDimensionInfo.m_arMembers.Count == 0)
            {
                return null;
            }

            // Function is only figured to be used with create reference see GetData. This means that only 1 member defines the dimension.
            // No need to work with a loop
            MemberData oMemberInfo = oDimensionInfo.m_arMembers[0];
            string sCaption, sMemberName;
            oMemberInfo.GetValues4Display(out sCaption, out sMemberName, true);

            DataGridViewRow oNewRow = (DataGridViewRow)m_listMembers.RowTemplate.Clone();
            List<object> oRowValues = new List<object>();

            // Add the Dimension Name
            oRowValues.Add(oDimensionInfo.GetDisplayName(false, false));

            if (m_iExcludeFromPOVColumn >= 0)
            {
                oRowValues.Add(oMemberInfo.GetExcludeFromPOV());
            }

            bool bShowCascadeCheckBox = oDimensionInfo.Cascaded || oDimensionInfo.HasCascadeReferences();
            if (m_iCascadeColumnIndex >= 0)
            {
                oRowValues.Add(bShowCascadeCheckBox);
            }

            // With a separate New value column, the caption and the member name each get their own
            // cell. Otherwise the one value cell shows the member name, falling back to the
            // caption when the name is empty.
            if (m_iNewValueColumnIndex >= 0 && m_iNewValueColumnIndex != m_iCurrentValueColumnIndex)
            {
                oRowValues.Add(sCaption);
                oRowValues.Add(sMemberName);
            }
            else
            {
                oRowValues.Add(string.IsNullOrEmpty(sMemberName) ? sCaption : sMemberName);
            }
            oNewRow.CreateCells(m_listMembers, oRowValues.ToArray());

            oNewRow.Tag = oMemberInfo;
            m_listMembers.Rows.Add(oNewRow);
            // Here the row formatting runs before the cascade and exclude cells are set up, which
            // is the reverse of the order in the MemberData overload.
            ApplyRowFormatting(oNewRow);
            SetupCascadedColumnCell(oDimensionInfo, bShowCascadeCheckBox, 1, oNewRow);
            SetupExcludeFromPOVColumnCell(oMemberInfo, oNewRow);

            return oNewRow;
        }
    }
}
