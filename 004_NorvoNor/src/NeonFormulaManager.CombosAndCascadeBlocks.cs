/*
 * Supports the formula manager form's pickers and its multi-cascade block panel. The model,
 * dimension and radio-button helpers fill combos and set the formula type for the current mode.
 * UpdateDimensions refills m_mapDistinctDimensionMembers, then derives the background POV and
 * rebuilds the members, and UpdateMembers may widen the form. The block panel keeps named Excel
 * ranges in m_cascadeRangeValues as "row, column, endRow, endColumn" strings, converting
 * selections to and from that form to find exact or overlapping blocks, propose new names and let
 * the user pick a range. The isSelectedByUser flag separates programmatic combo selections, which
 * only select the block, from user selections, which close and reopen the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using Excel = Microsoft.Office.Interop.Excel;
using Spotlight = NorvoNor.UiApi;
using NorvoNor.Properties;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        /// <summary>
        /// Lazily collects the distinct model names of the workbook's Neon formulas into mapModels,
        /// a dictionary used as a set in which the value 1 is only a placeholder. The cache is
        /// built once, so bSkipNonDataCells only affects the call that builds it. Later calls
        /// return the cached keys whatever flag they pass, until mapModels is null again.
        /// </summary>
        private List<string> GetAllReportModels(bool bSkipNonDataCells)
        {
            if (mapModels.IsNull())
            {
                mapModels = new Dictionary<string, int>();
                bool bIncludeAllTypes;
                // The type filter is passed to ListNeonFormulas and the type is checked again
                // below, so when non-data cells are skipped only formulas whose own type is
                // DataPoint contribute a model.
                List<NeonFormulaInfo> arNeonFormulasInfo = NorvoNorCF.Get.ListNeonFormulas(null, bSkipNonDataCells ? Spotlight.UiDataPoint.Type.DataPoint : Spotlight.UiDataPoint.Type.Any, out bIncludeAllTypes);
                foreach (NeonFormulaInfo oNFI in arNeonFormulasInfo)
                {
                    Spotlight.UiDataPoint oUDP = oNFI.NeonFormula;
                    if (oUDP.IsNotNull() &&
                        (!bSkipNonDataCells || (oUDP.GetFormulaType() == Spotlight.UiDataPoint.Type.DataPoint)))
                    {
                        // Assigning through the indexer keeps each model once, however many
                        // formulas use it.
                        mapModels[oUDP.model] = 1;
                    }
                }
            }

            return mapModels.Keys.ToList<string>();
        }

        #region Operations

        /// <summary>
        /// Shows the dimension picker only for member and POV creation and hides it for new data
        /// points. Every other mode leaves it as it was. ResizeControls then runs so the layout
        /// reflects the new visibility.
        /// </summary>
        private void SetupDimensionsCombo()
        {
            switch (m_eMode)
            {
                case Mode.ModifySingleFormula:
                    break;
                case Mode.CreateNewDataPoint:
                    m_comboDimensions.Visible = false;
                    m_labelDimension.Visible = false;
                    break;
                case Mode.CreateNewMember:
                case Mode.CreateNewPOV:
                    m_comboDimensions.Visible = true;
                    m_labelDimension.Visible = true;
                    break;
                default:
                    break;
            }

            ResizeControls();
        }

        private void UpdateDimensionsCombo()
        {
            // Rebuilds the list from m_mapDistinctDimensionMembers. Attribute dimensions are never
            // added on their own; when attributes are shown, each is listed directly after its
            // base dimension through GetAttributes, so it appears only under its parent.
            m_comboDimensions.Items.Clear();
            foreach (DimensionInfo di in m_mapDistinctDimensionMembers.Values)
            {
                if (!di.m_bAttributeDim)
                {
                    m_comboDimensions.Items.Add(di);
                    if (m_bShowAttributes)
                    {
                        foreach (DimensionInfo da in m_mapDistinctDimensionMembers.GetAttributes(di.m_sName))
                        {
                            m_comboDimensions.Items.Add(da);
                        }
                    }
                }
            }

            // The first entry is selected only when the list is not empty, which also raises the
            // combo's selection handling.
            if (m_comboDimensions.Items.Count > 0)
            {
                m_comboDimensions.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Checks the radio button that matches the creation mode, then sets the matching
        /// data-point type. Modes without a radio button keep their previous check state.
        /// </summary>
        private void SetupCreateNewRadioButtons()
        {
            switch (m_eMode)
            {
                case Mode.CreateNewDataPoint:
                    m_radioBtnDatapoint.Checked = true;
                    break;
                case Mode.CreateNewMember:
                    m_radioBtnMember.Checked = true;
                    break;
                case Mode.CreateNewPOV:
                    m_radioBtnPOV.Checked = true;
                    break;
            }

            UpdateNewFormulaType();
        }

        /// <summary>
        /// Maps the creation mode to the formula type used when dimension defaults are filled;
        /// other modes leave m_eDataPointType unchanged.
        /// </summary>
        private void UpdateNewFormulaType()
        {
            switch (m_eMode)
            {
                default:
                    break;
                case Mode.CreateNewDataPoint:
                    m_eDataPointType = Spotlight.UiDataPoint.Type.DataPoint;
                    break;
                case Mode.CreateNewMember:
                    m_eDataPointType = Spotlight.UiDataPoint.Type.Member;
                    break;
                case Mode.CreateNewPOV:
                    m_eDataPointType = Spotlight.UiDataPoint.Type.POV;
                    break;
            }
        }

        /// <summary>
        /// Fills the model combo. An explicit multi-model selection takes priority over the server
        /// list fetched with the global URL and token. An empty or null list throws before the
        /// combo is touched, so the combo keeps its previous items. When no model is chosen yet,
        /// the first one becomes m_sModel before the combo is filled and selected.
        /// </summary>
        private void UpdateModels()
        {
            if (AreMultipleModelsSelected())
            {
                // ToList gives m_arModels a list of its own, so later changes to it do not alter
                // m_arSelectedModels.
                m_arModels = m_arSelectedModels.ToList();
            }
            else
            {
                m_arModels = Spotlight.ModelSetupDesign.GetModels(NeonGlobals.serverUrl, NeonGlobals.authToken);
            }

            if (m_arModels.IsNull() || m_arModels.Count == 0)
            {
                throw new Exception("Model list is empty");
            }

            if (string.IsNullOrWhiteSpace(m_sModel))
            {
                m_sModel = m_arModels[0];
            }

            m_comboModels.Items.Clear();
            foreach (string sModel in m_arModels)
            {
                m_comboModels.Items.Add(sModel);
            }

            m_comboModels.SelectedItem = m_sModel;
        }

        /// <summary>
        /// Refreshes all dimension defaults for the current model, display option, formula type and
        /// selected cell. It then derives the background POV and rebuilds the member view. Both
        /// later steps read m_mapDistinctDimensionMembers, so the fill must come first.
        /// </summary>
        private void UpdateDimensions()
        {
            Cursor.Current = Cursors.WaitCursor;

            DistinctDimensionMembersMap.AttributesUsage eAttributesUsage = DistinctDimensionMembersMap.AttributesUsage.ExcludeAttributes;
            // Attributes are excluded unless shown. When they are shown, data-point creation and
            // single-formula editing use IncludeAttributesAndSkip, while member and POV creation
            // use IncludeAttributes. Any other mode keeps ExcludeAttributes.
            if (m_bShowAttributes)
            {
                switch (m_eMode)
                {
                    case Mode.CreateNewDataPoint:
                    case Mode.ModifySingleFormula:
                        eAttributesUsage = DistinctDimensionMembersMap.AttributesUsage.IncludeAttributesAndSkip;
                        break;
                    case Mode.CreateNewMember:
                    case Mode.CreateNewPOV:
                        eAttributesUsage = DistinctDimensionMembersMap.AttributesUsage.IncludeAttributes;
                        break;
                }
            }

            m_mapDistinctDimensionMembers.FillAllDimensionsWithDefaults(
                m_sModel,
                m_sDisplayOption,
                m_eDataPointType,
                SelectedCell,
                eAttributesUsage, isBreakback
                );

            UpdateBackgroundPOVs();
            UpdateMembers();
        }

        /// <summary>
        /// Builds one DataPoint from every dimension that resolves to exactly one member and passes
        /// it to DetectBackgroundPOV, which updates m_oBPOVI by reference. Each resulting entry is
        /// then processed. Form-control mode returns at once.
        /// </summary>
        private void UpdateBackgroundPOVs()
        {
            if (m_eMode == Mode.FormControl)
            {
                return;
            }

            List<NeonFormulaInfo> arBPOV = new List<NeonFormulaInfo>();

            Spotlight.UiDataPoint oPOV = new Spotlight.UiDataPoint();
            oPOV.model = m_sModel;
            oPOV.display = m_sDisplayOption;
            oPOV.SetType(Spotlight.UiDataPoint.Type.DataPoint);

            foreach (DimensionInfo dim in m_mapDistinctDimensionMembers.Values)
            {
                // Dimensions with several members or none are left out; only a single fixed member
                // goes into the background point.
                if (dim.m_arMembers.Count == 1)
                {
                    // Base dimensions always pass; attribute dimensions pass only while the
                    // attributes checkbox is not unchecked.
                    if (!IsAttributesCheckboxUnchecked() || !dim.m_bAttributeDim)
                    {
                        MemberData md = dim.m_arMembers.First();
                        if (!md.SkipDimension)
                        {
                            // Stores the member in MemberOnly display form, keyed by dimension
                            // name, together with its exclude-from-POV flag.
                            oPOV.members[dim.m_sName] = md.GetCurrentValue(Spotlight.MemberFilter.MemberDisplayOptions.MemberOnly);
                            oPOV.SetExcludeFromPOV(dim.m_sName, md.GetExcludeFromPOV());
                        }
                    }
                }
            }

            arBPOV.Add(new NeonFormulaInfo(oPOV, SelectedCell));

            NeonFormulaInfo.DetectBackgroundPOV(arBPOV, ref m_oBPOVI);
            foreach (NeonFormulaInfo oBPOV in arBPOV)
            {
                ProcessNeonFormula(oBPOV, false);
            }
        }

        /// <summary>
        /// Rebuilds the attributes checkbox and the table first. Member and POV creation then
        /// refresh the dimension combo; other modes refresh the member table. Only in that second
        /// branch, with bAdjustSize set and outside form-control mode, does the form widen to
        /// CalcPreferredWidth and recentre when modal.
        /// </summary>
        private void UpdateMembers(bool bAdjustSize = false)
        {
            SetupAttributesCheckbox();
            SetupTable();

            if (m_eMode == Mode.CreateNewMember
                || m_eMode == Mode.CreateNewPOV)
            {
                UpdateDimensionsCombo();
            }
            else
            {
                UpdateMemberTable();
                if (!m_bFormControl & bAdjustSize)
                {
                    int iPreferredWidth = CalcPreferredWidth();
                    // A result of -1 means the grid already fits, so the width is left alone.
                    if (iPreferredWidth > 0)
                    {
                        Width = iPreferredWidth;
                        if (IsModalForm())
                        {
                            CenterToParent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 unless the grid wants more than its client width plus one scrollbar.
        /// Otherwise it keeps the form's non-grid margin and adds two scrollbar widths of slack.
        /// Example: preferred 700, client 500 and scrollbar 17 give 700 &gt; 517; a form 800 wide
        /// with a grid 520 wide gives a margin of 280 and a result of 700 + 280 + 34 = 1014.
        /// </summary>
        private int CalcPreferredWidth()
        {
            int iPreferredWidth = -1;

            int iDesiredGridWidth = m_listMembers.PreferredSize.Width;
            int iGridClientWidth = m_listMembers.ClientSize.Width;
            int iGridWidth = m_listMembers.Width;

            if (iDesiredGridWidth > iGridClientWidth + SystemInformation.VerticalScrollBarWidth)
            {
                int iExcessWidth = Width - iGridWidth;
                iPreferredWidth = iDesiredGridWidth + iExcessWidth + 2 * SystemInformation.VerticalScrollBarWidth;
            }

            return iPreferredWidth;
        }

        /// <summary>
        /// Creates the block panel controls in code. Labels sit on row y=45 above three columns at
        /// x=16, 320 and 621, which hold the block-name combo, the read-only name box and the
        /// read-only range box. A small picker icon sits inside the right end of the range box. All
        /// controls start hidden until multicascadeChanges shows them.
        /// </summary>
        private void InitializeComponentForMultiCascade()
        {
            m_comboCascadeNames = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.lable_ExistingBlock = new System.Windows.Forms.Label();
            this.label_SelectedRange = new System.Windows.Forms.Label();
            this.label_SelectedBlockName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // lable_ExistingBlock
            // 
            this.lable_ExistingBlock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lable_ExistingBlock.Location = new System.Drawing.Point(16, 45);
            this.lable_ExistingBlock.Name = "lable_ExistingBlock";
            this.lable_ExistingBlock.Size = new System.Drawing.Size(124, 20);
            this.lable_ExistingBlock.TabIndex = 11;
            this.lable_ExistingBlock.Text = "Existing Blocks";
            this.lable_ExistingBlock.Visible = false;
            //
            // label_SelectedRange
            //
            this.label_SelectedRange.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.label_SelectedRange.Location = new System.Drawing.Point(621, 45);
            this.label_SelectedRange.Name = "label_SelectedRange";
            this.label_SelectedRange.Size = new System.Drawing.Size(127, 20);
            this.label_SelectedRange.TabIndex = 11;
            this.label_SelectedRange.Text = "Selected Range";
            this.label_SelectedRange.Visible = false;
            //
            // label_SelectedBlockName
            //
            this.label_SelectedBlockName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.label_SelectedBlockName.Location = new System.Drawing.Point(320, 45);
            this.label_SelectedBlockName.Name = "label_SelectedBlockName";
            this.label_SelectedBlockName.Size = new System.Drawing.Size(170, 20);
            this.label_SelectedBlockName.TabIndex = 11;
            this.label_SelectedBlockName.Text = "Selected Block Name";
            this.label_SelectedBlockName.Visible = false;
            // 
            // m_comboCascadeNames
            // 
            this.m_comboCascadeNames.FormattingEnabled = true;
            this.m_comboCascadeNames.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.m_comboCascadeNames.Location = new System.Drawing.Point(16, 65);
            this.m_comboCascadeNames.Name = "m_comboCascadeNames";
            this.m_comboCascadeNames.Size = new System.Drawing.Size(237, 28);
            this.m_comboCascadeNames.TabIndex = 0;
            // Choosing a name selects its block in Excel and, for a user choice, reopens the form.
            this.m_comboCascadeNames.SelectedIndexChanged += new System.EventHandler(comboBox_SelectedIndexChanged);
            this.m_comboCascadeNames.Visible = false;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(320, 65);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // The name box is display only; its text is set from code.
            this.textBox1.Enabled = false;
            this.textBox1.Size = new System.Drawing.Size(237, 28);
            this.textBox1.TabIndex = 6;
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.textBox1.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.Range_Selector_16;
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Location = new System.Drawing.Point(835, 71);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(15, 15);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // Clicking the icon lets the user pick a new range for the block through Excel.
            this.pictureBox1.Click += new System.EventHandler(showRangeSelectors);
            this.pictureBox1.Visible = false;
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.textBox2.Location = new System.Drawing.Point(621, 65);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(237, 28);
            this.textBox2.TabIndex = 8;
            this.textBox2.Text = "";
            this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.textBox2.Visible = false;
            //
            this.Controls.Add(lable_ExistingBlock);
            this.Controls.Add(label_SelectedBlockName);
            this.Controls.Add(label_SelectedRange);
            this.Controls.Add(m_comboCascadeNames);
            this.Controls.Add(pictureBox1);
            this.Controls.Add(textBox1);
            this.Controls.Add(textBox2);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Shows the block panel and matches the current Excel selection against the stored blocks.
        /// </summary>
        private void multicascadeChanges()
        {
            m_comboCascadeNames.Visible = true;
            textBox1.Visible = true;
            textBox2.Visible = true;
            lable_ExistingBlock.Visible = true;
            label_SelectedRange.Visible = true;
            label_SelectedBlockName.Visible = true;
            Excel.Range oRange = NeonGlobals.excelApplication.Selection as Excel.Range;


            // When the selection is not a cell range, such as a shape, the panel stays visible but
            // nothing is filled.
            if (oRange.IsNull()) return;

            m_comboCascadeNames.Items.Clear();
            m_comboCascadeNames.Items.AddRange(m_cascadeRangeValues.Keys.ToArray<string>());

            // The comparison is textual, so stored values must use exactly this "r, c, r2, c2"
            // format, comma-space separators included.
            string selectedBlockRange = convert_A1toRC(oRange);

            // An exact position match wins. Otherwise a new name is proposed only when
            // checkIfIntersects, given no block name, returns empty, meaning the selection
            // overlaps no existing block.
            if (m_cascadeRangeValues.Values.Contains(selectedBlockRange))
            {
                checkIfCascadeRangeIsExisting(oRange);
            }
            else if (string.IsNullOrEmpty(checkIfIntersects(oRange.get_Address(), "")))
            {
                // The next name is "Cascade" plus one more than the largest numeric suffix; names
                // whose text after the first seven characters is not an integer are ignored.
                // Example: Cascade1 and Cascade3 give Cascade4, and with no numbered blocks the
                // result is Cascade1.
                int iMaxNoOfCascades = 0;
                foreach (string cascadeName in m_cascadeRangeValues.Keys)
                {
                   int iNoOfCascades;
                     if (int.TryParse(cascadeName.Substring(7), out iNoOfCascades))
                     {
                         iMaxNoOfCascades = Math.Max(iMaxNoOfCascades, iNoOfCascades);
                     }
                }
                string sAutoCascadeName = string.Format("Cascade{0}", iMaxNoOfCascades + 1);
                m_comboCascadeNames.Items.Clear();
                m_comboCascadeNames.Items.AddRange(m_cascadeRangeValues.Keys.ToArray<string>());
                // The proposed name is not yet a key of m_cascadeRangeValues, so selecting it
                // finds no range in the change handler and does nothing there.
                if (!m_comboCascadeNames.Items.Contains(sAutoCascadeName))
                {
                    m_comboCascadeNames.Items.Add(sAutoCascadeName);
                }
                // The flag is lowered around the programmatic selection so the change handler
                // selects the range without closing and reopening the form.
                isSelectedByUser = false;
                m_comboCascadeNames.SelectedItem = sAutoCascadeName;
                isSelectedByUser = true;
                textBox1.Text = sAutoCascadeName;
                textBox2.Text = oRange.get_Address();
            }

                // Runs for matched and unmatched selections alike, including an overlapping
                // selection that the branches above leave untouched.
                hideRangeSelector();
        }

        /// <summary>
        /// Hides the form and asks for a range through Excel's InputBox with Type 8, which returns
        /// a Range, offering the current selection as the default. A cancel yields no Range, so
        /// nothing changes. The finally block makes the form visible again even when the prompt
        /// throws.
        /// </summary>
        private void showRangeSelectors(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                NorvoNorCF.Get.ActivateMainWnd();
                this.Hide();
                Excel.Range oBlockRange = NeonGlobals.excelApplication.Selection as Excel.Range;
                Excel.Range range = NeonGlobals.excelApplication.InputBox(
                        Resources.Cascade_Range_Selector_Caption,
                        Resources.Product_Name,
                        oBlockRange == null ? "" : oBlockRange.get_Address(),
                        Type: 8
                        ) as Excel.Range;

                // For a modal form, EnableMainWnd(false, false) is called once the prompt has
                // returned.
                if (IsModalForm())
                {
                    NorvoNorCF.Get.EnableMainWnd(false, false);
                }
                if (range != null && range.Count > 0)
                {
                    // Here the name in the name box is passed instead of an empty string. An empty
                    // result accepts the range, selects it and shows its address; any other result
                    // shows the intersection error and keeps the old address.
                    if (string.IsNullOrEmpty(checkIfIntersects(range.get_Address(), textBox1.Text)))
                    {
                        range.Select();
                        textBox2.Text = range.get_Address();
                    }
                    else
                    {
                        UserNotification.ShowMessage(Resources.Cascade_Intersection__Error_Message,null,false);
                    }
                }
            }
            finally
            {
                Visible = true;
            }
        }

        /// <summary>
        /// Finds the first stored block whose position string equals the selection's. It fills the
        /// name and address boxes from that block, adds the name to the combo if missing, and
        /// selects it with isSelectedByUser lowered so the form is not reopened. Without a match
        /// nothing changes.
        /// </summary>
        private void checkIfCascadeRangeIsExisting(Excel.Range oRange)
        {
            string selectedBlockRange = convert_A1toRC(oRange);

            foreach (KeyValuePair<string, object> rangevalue in m_cascadeRangeValues)
            {
                if (selectedBlockRange.Equals(rangevalue.Value.ToString()))
                {
                    textBox2.Text = oRange.get_Address();
                    textBox1.Text = rangevalue.Key;
                    if (m_comboCascadeNames.Items.Count == 0 || !m_comboCascadeNames.Items.Contains(rangevalue.Key))
                    {
                        m_comboCascadeNames.Items.Add(rangevalue.Key);
                    }
                    isSelectedByUser = false;
                    m_comboCascadeNames.SelectedItem = rangevalue.Key;
                    isSelectedByUser = true;
                    break;
                }
            }

        }

        /// <summary>
        /// Sets the picker icon from the current selection. The icon shows when the selection is
        /// exactly a stored block or overlaps none. When the selection overlaps a block whose
        /// stored position equals the checkIfIntersects result, the icon is hidden and that block's
        /// address and name are shown. The selection is used without a null check, so a non-range
        /// selection must be ruled out before calling, as multicascadeChanges does.
        /// </summary>
        private void hideRangeSelector()
        {
            Excel.Range oRange = NeonGlobals.excelApplication.Selection as Excel.Range;
            string selectedBlockRange = convert_A1toRC(oRange);

            string res = checkIfIntersects(oRange.get_Address(), "");

            if (m_cascadeRangeValues.Values.Contains(selectedBlockRange) || string.IsNullOrWhiteSpace(res))
            {
                 pictureBox1.Visible = true; 
            }
            else if (!string.IsNullOrWhiteSpace(res))
            {
                foreach (KeyValuePair<string, object> rangevalue in m_cascadeRangeValues)
                {
                    if (rangevalue.Value.Equals(res))
                    {
                        // Passing false makes res be parsed directly as a position string rather
                        // than looked up as a name.
                        Excel.Range cascaderange = convert_RCtoRange(res, false);
                        if (cascaderange == null)
                        {
                            // If the position cannot be turned into a range, the icon and boxes
                            // stay as they were.
                            break;
                        }
                        pictureBox1.Visible = false;                        
                        textBox2.Text = cascaderange.get_Address(); 
                        textBox1.Text = rangevalue.Key;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Maps the chosen item to its stored block and selects it in Excel. Only when
        /// isSelectedByUser is true does the form close and a new formula manager get queued on the
        /// dispatcher, with the display option copied to a local before Close. Names with no stored
        /// block, such as a newly proposed name, do nothing.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedCascadeValues = m_comboCascadeNames.Items[m_comboCascadeNames.SelectedIndex].ToString();

            Excel.Range oRange = convert_RCtoRange(selectedCascadeValues, true);

            if (oRange != null)
            {
                oRange.Select();
                if (isSelectedByUser)
                {
                    Close();

                    string sDisplayOption = m_sDisplayOption;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                    {
                        ShowFormulaManager(sDisplayOption);
                    });
                }
            }
        }

        /// <summary>
        /// Turns a block position into a range on the active sheet of the active workbook. With
        /// isCascadeName true, a known block name is first replaced by its stored position. Text
        /// that does not split into exactly four comma parts returns null. Example: "2, 3, 10, 5"
        /// passes rows 2 and 10 and columns 3 and 5 to Cells as the two corners.
        /// </summary>
        private Excel.Range convert_RCtoRange(string selectedCascadeValues, bool isCascadeName)
        {
                if (isCascadeName && m_cascadeRangeValues.ContainsKey(selectedCascadeValues))
                {
                    selectedCascadeValues = m_cascadeRangeValues[selectedCascadeValues] as string;
                }
                string[] selectedCascadeValuesRC = selectedCascadeValues.Split(',');
                if (selectedCascadeValuesRC.Count() == 4)
                {
                    Excel.Worksheet ws = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet as Excel.Worksheet;
                    return ws.Range[ws.Cells[selectedCascadeValuesRC[0], selectedCascadeValuesRC[1]], ws.Cells[selectedCascadeValuesRC[2], selectedCascadeValuesRC[3]]];
                }
            return null;
        }

        /// <summary>
        /// Encodes a range as its top-left row and column plus bottom-right ones derived from its
        /// row and column counts. Example: B2:D5 starts at row 2, column 2 with 4 rows and 3
        /// columns, giving "2, 2, 5, 4". The block lookups compare this exact text, separators
        /// included, with the stored values.
        /// </summary>
        private string convert_A1toRC(Excel.Range oRange)
        {
            int startRow = oRange.Row;
            int startColumn = oRange.Column;
            int endRow = startRow + oRange.Rows.Count - 1;
            int endColumn = startColumn + oRange.Columns.Count - 1;
            return String.Format("{0}, {1}, {2}, {3}", startRow, startColumn, endRow, endColumn);
        }

    }
    #endregion
}
