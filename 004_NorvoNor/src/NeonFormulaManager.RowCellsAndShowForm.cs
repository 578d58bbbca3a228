/*
 * Builds rows and cells for the member grid m_listMembers and opens this form either as a dropdown
 * under a sheet range or as a standalone window. A cascade subtotal row is created from a value
 * array laid out in column order. The cascade, exclude-from-POV and actions cells are then
 * adjusted by swapping in other cell types depending on the row's Tag. InitSheetContext resets the
 * per-form state, collects formulas from the current selection and picks a Mode from the formula
 * count; callers store that mode and call InitForm before showing the form. Static fields hold the
 * single dropdown instance and a cached formatted-report flag that stays set until
 * ResetFormattedReportRun clears it.
 */
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// Creates a row tagged with CascadeSubtotalInfo and labelled "Subtotal", appends it to the
        /// grid, then lets the setup helpers rework its cascade and exclude-from-POV cells and
        /// bolds its current value cell.
        /// </summary>
        private DataGridViewRow AddCascadedSubtotalRow(DimensionInfo oDimension)
        {

            // Cloning the grid's RowTemplate gives the new row the grid's template settings before
            // CreateCells fills it.
            DataGridViewRow oNewRow = (DataGridViewRow)m_listMembers.RowTemplate.Clone();


            CascadeSubtotalInfo oInfo = new CascadeSubtotalInfo(oDimension);
            string sNewValue = "Subtotal";

            List<object> arValues = new List<object>();
            arValues.Add("");

            // Each optional column adds a value only when its index is not negative, so the array
            // stays aligned with the columns actually present; with both optional columns and a
            // separate new value column the array is "", false, bCascaded, "Subtotal", "".
            if (m_iExcludeFromPOVColumn >= 0) arValues.Add(false);

            // Don't allow cascading a sub-total that's used as a member of an r-convention aggregation
            bool bCascaded = oDimension.Cascaded || oDimension.HasCascadeReferences();

            if (m_iCascadeColumnIndex >= 0) arValues.Add(bCascaded);

            // When the new value column is its own column, "Subtotal" fills the first of two value
            // slots and the second stays empty; when the two indexes coincide, only one slot is
            // added.
            if (m_iNewValueColumnIndex >= 0 && m_iNewValueColumnIndex != m_iCurrentValueColumnIndex)
            {
                arValues.Add(sNewValue);
                arValues.Add("");
            }
            else
            {
                arValues.Add(sNewValue);
            }

            oNewRow.CreateCells(m_listMembers, arValues.ToArray());
            // The Tag marks this as a subtotal row; SetupActionsButton picks the subtotal context
            // menu by testing the Tag's type.
            oNewRow.Tag = oInfo;

            m_listMembers.Rows.Add(oNewRow);

            //
            // Note that this is a cascade subtotal,
            // so clear checkbox and diable it indefinitely.
            //
            const bool bShowCheckBox = false;
            // Because bShowCheckBox is false, SetupCascadedColumnCell always takes its blank
            // branch, so the cascade cell becomes a read-only empty text cell whatever bCascaded
            // was placed in it above; the member count then has no effect.
            const int iMemberCount = 1;
            SetupCascadedColumnCell(oDimension, bShowCheckBox, iMemberCount, oNewRow);
            // The subtotal info is passed as the row info; the helper only changes the cell when
            // that info is a MemberData, otherwise it leaves the value created above.
            SetupExcludeFromPOVColumnCell(oInfo, oNewRow);


            // A new bold Font derived from the grid font marks the subtotal label in the current
            // value column.
            oNewRow.Cells[m_iCurrentValueColumnIndex].Style.Font = new Font(m_listMembers.Font, FontStyle.Bold);

            return oNewRow;
        }

        /// <summary>
        /// Blanks the cascade cell when no checkbox is wanted or the dimension has more than one
        /// member; otherwise it relabels the existing cell, which must already be a
        /// CheckBoxCellWithCaption or the cast throws.
        /// </summary>
        private void SetupCascadedColumnCell(DimensionInfo oDimensionInfo, bool bShowCheckBox, int iMemberCount, DataGridViewRow oNewRow)
        {
            if (m_iCascadeColumnIndex >= 0)
            {

                // For example, bShowCheckBox true with iMemberCount 2 still gives a blank cell;
                // only true with a count of 0 or 1 keeps the checkbox.
                if (!bShowCheckBox || iMemberCount > 1)
                {
                    NeonFormulaManager.MakeCellBlank(oNewRow, m_iCascadeColumnIndex);
                }
                else
                {
                    CheckBoxCellWithCaption oCell = (CheckBoxCellWithCaption)oNewRow.Cells[m_iCascadeColumnIndex];
                    string sText = "";

                    if (oDimensionInfo.Cascaded || oDimensionInfo.HasCascadeReferences())
                    {
                        sText = Properties.Resources.NeonFormulaManager_CascadeDimension_CheckBox_Cascaded;

                        //
                        // When opening existing formula, lock checkbox if there is another
                        // dimension in the r-convention stack cascaded with a different value
                        //
                        if (oDimensionInfo.CascadedOriginalVal || oDimensionInfo.HasCascadeReferences())
                        {
                            oCell.ReadOnly = true;
                            oCell.FlatStyle = FlatStyle.Flat;
                        }

                    }
                    else
                    {
                        sText = Properties.Resources.NeonFormulaManager_CascadeDimension_CheckBox_Cascade;
                    }

                    oCell.Label = sText;
                }
            }
        }

        /// <summary>
        /// Derives one of three states for the exclude-from-POV cell: a checkbox when the member is
        /// excludable, the POV label when it has POV cells, otherwise blank; the checkbox test wins
        /// when both hold.
        /// </summary>
        private void SetupExcludeFromPOVColumnCell(object oRowInfo, DataGridViewRow oNewRow)
        {

            ExcludePOVState eExcludePOVState = ExcludePOVState.Blank;

            MemberData oMemberData = oRowInfo as MemberData;
            // Row info that is not a MemberData, such as a subtotal info, keeps the Blank state,
            // and for Blank nothing is written, so the cell keeps the value it was created with.
            if (oMemberData.NotNull())
            {
                DimensionInfo oDimension = oMemberData.GetDimension();

                // No UI cell controls for cascade related sub-total rows 
                // and those that below to r-convention stacks.  
                if (oDimension.Cascaded || oDimension.HasCascadeReferences()) { /* Do nothing */ }
                else
                {
                    if (oMemberData.IsExcludableFromPOVControl())
                    {
                        eExcludePOVState = ExcludePOVState.Checkbox;
                    }
                    else if (oMemberData.HasPOVCells)
                    {
                        eExcludePOVState = ExcludePOVState.POV;
                    }
                }
            }

            if (m_iExcludeFromPOVColumn >= 0)
            {

                if (eExcludePOVState == ExcludePOVState.Checkbox)
                {
                    // The cell is replaced by an editable checkbox before the bool is stored, so
                    // the value always lands in a checkbox cell.
                    NeonFormulaManager.MakeCellCheckbox(oNewRow, m_iExcludeFromPOVColumn);

                    bool bExclude = false;
                    if (oMemberData.GetExcludeFromPOV())
                    {
                        bExclude = true;
                    }

                    oNewRow.Cells[m_iExcludeFromPOVColumn].Value = (object)bExclude;
                }
                else if (eExcludePOVState == ExcludePOVState.POV)
                {
                    // The POV state shows a resource text instead of a checkbox, so the user
                    // cannot toggle exclusion for that member.
                    oNewRow.Cells[m_iExcludeFromPOVColumn].Value = Properties.Resources.Formula_Manager_POV;
                }
            }

        }

        /// <summary>
        /// Replaces the cell at iColumn with a read-only text cell holding an empty string; the old
        /// cell's value is set to false before it is swapped out. iColumn must be a valid column
        /// index.
        /// </summary>
        public static void MakeCellBlank(DataGridViewRow oNewRow, int iColumn)
        {
            oNewRow.Cells[iColumn].Value = false;
            oNewRow.Cells[iColumn] = new DataGridViewTextBoxCell();
            DataGridViewTextBoxCell oCell = (DataGridViewTextBoxCell)oNewRow.Cells[iColumn];
            oCell.Value = "";
            oCell.ReadOnly = true;
        }

        /// <summary>
        /// Counterpart of MakeCellBlank: replaces the cell at iColumn with an editable checkbox
        /// cell that starts unchecked.
        /// </summary>
        public static void MakeCellCheckbox(DataGridViewRow oNewRow, int iColumn)
        {
            oNewRow.Cells[iColumn].Value = "";
            oNewRow.Cells[iColumn] = new DataGridViewCheckBoxCell();
            DataGridViewCheckBoxCell oCell = (DataGridViewCheckBoxCell)oNewRow.Cells[iColumn];
            oCell.Value = false;
            oCell.ReadOnly = false;
        }

        /// <summary>
        /// Gives a selected row an image button in the actions column and gives an unselected row a
        /// blank read-only cell. For selected rows the matching context menu is first passed to
        /// OnContextMenuOpening, and a handler that sets Cancel stops the button from being
        /// created.
        /// </summary>
        private void SetupActionsButton(int iRow)
        {
            DataGridViewRow oRow = m_listMembers.Rows[iRow];

            if (oRow.Selected)
            {
                // An existing button cell is kept, so calling this again for an already selected
                // row does not rebuild the button or raise the opening check again.
                if (!(oRow.Cells[m_iActionsColumn] is ButtonCellWithImage))
                {

                    //
                    // Check if context menu needs to be displayed or not
                    //
                    CancelEventArgs oEventArgs = new CancelEventArgs(false);

                    ContextMenuStrip oContextMenu = null;
                    if (oRow.Tag is CascadeSubtotalInfo)
                    {
                        oContextMenu = m_contextMenu4Subtotal;
                    }
                    else if (oRow.Tag is MemberData)
                    {
                        MemberData oMemberData = (MemberData)oRow.Tag;
                        DimensionInfo oDimension = oMemberData.GetDimension();

                        // The cascaded test comes first, so any member of a cascaded dimension
                        // gets the cascaded-member menu; a cascade reference in a non-cascaded
                        // dimension gets no menu, the opening check is skipped, and the button is
                        // still created.
                        if (oDimension.Cascaded) oContextMenu = m_contextMenu4CascadedMember;
                        else if (!oMemberData.IsCascadeReference()) oContextMenu = m_contextMenu4Member;
                    }


                    if (oContextMenu.NotNull()) OnContextMenuOpening(oContextMenu, oEventArgs);

                    if (oEventArgs.Cancel) return;


                    //
                    //  Create Actions button
                    //

                    oRow.Cells[m_iActionsColumn] = new ButtonCellWithImage(Properties.Resources.naviconGray, Properties.Resources.naviconBlack);
                }
            }
            else
            {
                // Drawing is resumed in finally, so the grid repaints again even if swapping the
                // cell throws.
                try
                {
                    m_listMembers.SuspendDrawing();
                    NeonFormulaManager.MakeCellBlank(oRow, m_iActionsColumn);
                }
                finally
                {
                    m_listMembers.ResumeDrawing();
                }
            }
        }

        /// <summary>
        /// Centres a rectangle of the given size inside rcSource using integer halves; for source
        /// (10,20,100,50) and size 30x10 the result is (45,40,30,10), and a larger size gives a
        /// negative offset.
        /// </summary>
        public static Rectangle GetCentered(Rectangle rcSource, Size sizeCenter)
        {
            return new Rectangle(
                rcSource.X + (rcSource.Width - sizeCenter.Width) / 2,
                rcSource.Y + (rcSource.Height - sizeCenter.Height) / 2,
                sizeCenter.Width, sizeCenter.Height);
        }

        private bool IsNeonExcelFormulaMode()
        {
            return m_bNeonExcelFormulaMode;
        }

        /// <summary>
        /// Asks the metadata manager on every call; unlike IsFormattedReportRun, the answer is not
        /// cached.
        /// </summary>
        public static bool IsUpdateDisabled()
        {
            return NorvoNorCF.Get.MetadataManager_IsUpdateDisabled();
        }

        /// <summary>
        /// Queries the metadata manager only while the static nullable is empty, then returns the
        /// cached value to every instance until ResetFormattedReportRun clears it; HideDropdown,
        /// CreateFormControl and InitSheetContext all reset it.
        /// </summary>
        private static bool IsFormattedReportRun()
        {

            if (m_bIsFormattedReportRun.IsNull())
            {
                m_bIsFormattedReportRun = NorvoNorCF.Get.MetadataManager_IsFormattedReportRun();
            }

            return m_bIsFormattedReportRun.Value;
        }
        private static void ResetFormattedReportRun()
        {
            m_bIsFormattedReportRun = null;
        }



        /// <summary>
        /// Cell references are allowed only in Excel, in Neon Excel formula mode, with updates
        /// enabled, and in one of the two create modes or the two modify modes; CreateNewPOV and
        /// every other mode return false.
        /// </summary>
        private bool AreCellReferencesAllowed()
        {

            if (NorvoNorCF.Get.OfficeAppType == OfficeApp.Excel && IsNeonExcelFormulaMode())
            {
                if (IsUpdateDisabled())
                {
                    return false;
                }

                if (m_eMode == Mode.CreateNewDataPoint ||
                    m_eMode == Mode.CreateNewMember ||
                    m_eMode == Mode.ModifySingleFormula ||
                    m_eMode == Mode.ModifyMultipleFormulas)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Reports only the static dropdown instance; forms opened through ShowFormulaManager are
        /// not tracked here.
        /// </summary>
        public static bool IsOpen()
        {
            return m_oFormulaManagerDropdown != null && m_oFormulaManagerDropdown.Created;
        }

        /// <summary>
        /// The first open form of the given type, or null when none is open.
        /// </summary>
        public static T GetForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        public static NeonFormulaManager GetForm()
        {
            return GetForm<NeonFormulaManager>();
        }

        /// <summary>
        /// The order matters: the dropdown flag and the range rectangle are set before
        /// InitSheetContext, the mode before InitForm, and PositionAndSize, which reads m_rcRange
        /// and shows the form, runs last. A new instance replaces the static reference each time
        /// the early checks pass.
        /// </summary>
        public static void ShowFormulaManagerDropdown(Rectangle rcRange)
        {
            //
            // First check if a dropdown is already being displayed
            //
            if (m_oFormulaManagerDropdown != null && m_oFormulaManagerDropdown.Visible) { return; }

            //
            // Nothing to show without a server connection
            //
            if (!ServerConnectivity.IsConnected(false)) return;


            m_oFormulaManagerDropdown = new NeonFormulaManager(false);

            m_oFormulaManagerDropdown.m_bOpenAsDropdown = true;
            m_oFormulaManagerDropdown.m_rcRange = rcRange;
            Mode eMode = m_oFormulaManagerDropdown.InitSheetContext("", "");
            m_oFormulaManagerDropdown.m_eMode = eMode;
            m_oFormulaManagerDropdown.InitForm();

           
            m_oFormulaManagerDropdown.PositionAndSize();

            AppWndWrapper.ActivateForm(m_oFormulaManagerDropdown);
        }

        private void PositionAndSize()
        {
            // The box starts 3 pixels left of the range and 1 pixel below its bottom edge.
            Point ptTop = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);
            this.StartPosition = FormStartPosition.Manual;

            const int iDefaultWidth = 400;
            int iCalc = CalcPreferredWidth();
            int iWidth = (iCalc > 0) ? iCalc : iDefaultWidth;
            const int iHeight = 300;
            Rectangle rcBox = new Rectangle(ptTop.X, ptTop.Y, iWidth, iHeight);


            Rectangle rcScreenUsableArea = Screen.FromPoint(ptTop).WorkingArea;

            // If the box overflows the bottom of the screen it flips above the range, ending 2
            // pixels above its top; with range top 900, bottom 920 and working area bottom 1040,
            // the top 921 gives bottom 1221, so the box moves to 598–898.
            if (rcBox.Bottom > rcScreenUsableArea.Bottom) { 
                rcBox.Offset(0, m_rcRange.Top - iHeight - 2 - rcBox.Top); 
            }
            // If the box overflows on the right it is shifted left so that its right edge sits 16
            // pixels right of the range; with width 400 and range right 1900 the right edge
            // becomes 1916.
            if (rcBox.Right > rcScreenUsableArea.Right) { 
                rcBox.Offset(m_rcRange.Right + 16 - rcBox.Right, 0); 
            }

            this.Bounds = rcBox;

            // Scaling is applied after the bounds are set and before the form is shown;
            // ResizeControls then runs on the shown form.
            NeonGlobals.GetControlScaling(this, true, false, false);

            this.Show(new AppWndWrapper(0L));

            ResizeControls();

        }

        /// <summary>
        /// A fade-in is awaited; a fade-out runs to its end, where FadeOut closes the form, before
        /// Fade returns.
        /// </summary>
        private static async Task Fade(Form oForm, bool bIn)
        {
            if (bIn) {await FadeIn(oForm); } else { Task.WaitAll(FadeOut(oForm));  }
        }

        /// <summary>
        /// Lowers opacity by 0.05 per pass, about 20 passes, then sets it to exactly 0 and closes
        /// the form.
        /// </summary>
        private static async Task FadeOut(Form oForm)
        {
            while (oForm.Opacity > 0)
            {
                Task.WaitAll(Task.Delay(1));
                oForm.Opacity -= 0.05;
            }

            oForm.Opacity = 0;
            oForm.Close();
        }

        /// <summary>
        /// Shows the form fully transparent and raises opacity by 0.02 per pass, about 50 passes,
        /// then sets exactly 1 in case the float steps stop short.
        /// </summary>
        private static async Task FadeIn(Form oForm)
        {
            oForm.Opacity = 0;
            oForm.Show(new AppWndWrapper(0L));

            while (oForm.Opacity < 1)
            {
                await Task.Delay(1);
                oForm.Opacity += 0.02;
            }

            oForm.Opacity = 1;
        }


        /// <summary>
        /// A blank display option is replaced by the default from
        /// UiDataPoint.GetDisplayString(false); the form starts with no initial model and is
        /// returned once shown.
        /// </summary>
        public static NeonFormulaManager ShowFormulaManager(string sDisplayOption)
        {
            if (string.IsNullOrWhiteSpace(sDisplayOption)) sDisplayOption = UiDataPoint.GetDisplayString(false);

            NeonFormulaManager oForm = new NeonFormulaManager(false);
            Mode eMode = oForm.InitSheetContext(sDisplayOption, "");
            oForm.ShowModal(eMode);

            return oForm;
        }

        /// <summary>
        /// Shows the form without blocking and disables the main window through EnableMainWnd, so
        /// the form acts modally while the caller continues.
        /// </summary>
        private void ShowModal(Mode eMode)
        {
            m_bOpenAsDropdown = false;
            m_eMode = eMode;
            InitForm();

            NeonGlobals.GetControlScaling(this, true, true, false);

            if (NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel && NeonGlobals.EnableMultiCascadeBlocks)
            {
                if (m_eMode == Mode.ModifySingleFormula || m_eMode == Mode.ModifyMultipleFormulas)
                {
                    // This larger minimum size applies only when designing a formatted report with
                    // multiple cascade blocks in a modify mode.
                    this.MinimumSize = new Size(920, 562);
                }
            }

            this.Show(new AppWndWrapper(0L));

            NorvoNorCF.Get.EnableMainWnd(false, false);
            AppWndWrapper.ActivateForm(this);
        }

        /// <summary>
        /// Does nothing while UI events are disabled; otherwise it closes the form and clears the
        /// cached formatted-report flag.
        /// </summary>
        private void HideDropdown()
        {
            if (!DisableUIEvents.IsDisableUIEvents())
            {
                Close();
                NeonFormulaManager.ResetFormattedReportRun();
            }
        }

        /// <summary>
        /// Builds a form with the same empty state that InitSheetContext sets up, but without
        /// reading the selection or choosing a mode.
        /// </summary>
        public static NeonFormulaManager CreateFormControl()
        {
            ResetFormattedReportRun();

            NeonFormulaManager oFormulaManager = new NeonFormulaManager(true)
            {
                m_bOpenAsDropdown = false,
                m_sDisplayOption = "",
            };

            oFormulaManager.m_mapDistinctDimensionMembers = new DistinctDimensionMembersMap(oFormulaManager);
            oFormulaManager.m_arModels = new List<string>();
            oFormulaManager.m_arSelectedModels = new HashSet<string>();
            oFormulaManager.m_sModel = "";
            oFormulaManager.m_sSaveDataValue = "";
            oFormulaManager.m_arSharedModels = new List<string>();
            oFormulaManager.m_iFormulaCount = 0;
            return oFormulaManager;
        }

        /// <summary>
        /// Runs inside a progress scope: it resets all per-form collections, finds formulas in the
        /// current selection, processes each one, then orders the dimensions and maps the formula
        /// count to a mode.
        /// </summary>
        private Mode InitSheetContext(string sDisplayOption, string sInitialModel)
        {
            using (new ProgressScope(false, Properties.Resources.Progress_Title_FormulaManager_CollectingFormulas, false))
            {
                ResetFormattedReportRun();
                dynamic oSelection = NorvoNorCF.Get.Selection;
                if (oSelection == null)
                {
                    UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid, null, true);
                }

                m_sDisplayOption = sDisplayOption;
                m_mapDistinctDimensionMembers = new DistinctDimensionMembersMap(this);
                m_arModels = new List<string>();
                m_arSelectedModels = new HashSet<string>();
                m_sModel = sInitialModel;
                m_sSaveDataValue = "";
                m_arSharedModels = new List<string>();
                m_iFormulaCount = 0;

                m_arSelectedNeonFormulas = NeonFormulaInfo.FindNeonFormulas(oSelection, UiDataPoint.Type.Any, true, ref m_oBPOVI);

                //
                // Without selected formulas a new cell can only be
                // created for a single Excel cell
                //
                if (m_arSelectedNeonFormulas.Count == 0 && NorvoNorCF.Get.OfficeAppType == OfficeApp.Excel)
                {
                    Microsoft.Office.Interop.Excel.Range rng = oSelection as Microsoft.Office.Interop.Excel.Range;
                    if (rng.Cells.CountLarge > 1)
                    {
                        UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_ShowFormulaManager_New_Spotlight_Cell_can_only_be_created_for_a_single_Excel_selection, null, true);
                    }
                }

                //
                // Process Selected NEON formulas and build member lists
                //
                int i = 0, iTotal = m_arSelectedNeonFormulas.Count;
                foreach (NeonFormulaInfo oFormula in m_arSelectedNeonFormulas)
                {
                    // The progress summary is updated only every 1000 formulas, at 1000, 2000 and
                    // so on, to limit how often the progress UI is touched.
                    if (++i % 1000 == 0)
                    {
                        string sMessage = string.Format(Properties.Resources.Progress_Summary_FormulaManager_ProcessFormula, i, iTotal);
                        ProgressScope.UpdateSummary(sMessage);
                    }

                    ProcessNeonFormula(oFormula, false);

                }

                m_mapDistinctDimensionMembers.DetectDimensionOrientation();
                m_mapDistinctDimensionMembers.SortDimensions();

                // Formula counts map to modes: 0 to CreateNewDataPoint, 1 to ModifySingleFormula,
                // more than 1 to ModifyMultipleFormulas.
                Mode eNewMode = Mode.CreateNewPOV;
                if (m_iFormulaCount == 0)
                {
                    eNewMode = Mode.CreateNewDataPoint;
                }
                else if (m_iFormulaCount == 1)
                {
                    eNewMode = Mode.ModifySingleFormula;
                }
                else if (m_iFormulaCount > 1)
                {
                    eNewMode = Mode.ModifyMultipleFormulas;
                }
                else
                {
                    UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_ShowFormulaManager_New_Spotlight_Cell_can_only_be_created_for_a_single_Excel_selection);
                }

                //
                // Set model with last selected global value unless
                // the formula has a clear set, checked later.
                // 
                if (string.IsNullOrWhiteSpace(m_sModel) && !string.IsNullOrWhiteSpace(NeonGlobals.m_sLastFormulaModel))
                {
                    m_sModel = NeonGlobals.m_sLastFormulaModel;
                }

                //
                // Catch the case where the upgrade has removed Saved Data from the formula and the selection is
                // invalid because Save Data is disabled. Note that if the formula has chosen a specific clear the
                // user should see the UI for the formula block.
                //
                if (IsUpdateDisabled())
                {
                    switch (eNewMode)
                    {
                        case Mode.CreateNewDataPoint:
                        case Mode.CreateNewMember:
                        case Mode.CreateNewPOV:
                            UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid);
                            break;
                    }
                }

                return eNewMode;
            }
        }

        /// <summary>
        /// Returns true as soon as m_arSelectedModels holds one or more entries.
        /// </summary>
        private bool AreMultipleModelsSelected()
        {
            return (m_arSelectedModels.Count() > 0);
        }

    }
}
