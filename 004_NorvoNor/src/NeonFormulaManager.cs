/*
 * Builds and drives a metadata editing form for formula cells. The form can run as a modal dialog,
 * as a borderless dropdown, or as a child control embedded in another window. The constructor sets
 * defaults, registers the form as an application message filter, and builds the controls. It also
 * decides between embedded mode and a hidden pre-sized window, and in the hidden case reads any
 * substitution-variable overrides. InitForm may run only after m_mapDistinctDimensionMembers has
 * been assigned. It styles the window for its hosting kind, then branches on m_eMode to show or
 * hide controls and fill the model, member and shared-model lists. Shared models are found by
 * fetching the other models from the server in parallel and keeping those that contain the
 * selected dimension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using NorvoNor;
using NorvoNor.UI.Substitution_Variables;
using NorvoNor.UI.Substitution_Variables.Run;
using System.Reflection;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        #region START: Fields

        private bool m_bFormControl;
        private string m_sModelsCueBanner;
        private bool m_bFormInitialized;
        private bool m_bSharedModelsChanged;
        private Dictionary<string, int> mapModels;
        /// <summary>
        /// Built in the constructor from the parent of the current selection, before
        /// InitializeComponent runs.
        /// </summary>
        private NeonFormulaInfo.BackgroundPOVInfo m_oBPOVI;
        private ComboBox m_comboCascadeNames;
        private TextBox textBox1;
        private PictureBox pictureBox1;
        private TextBox textBox2;
        private Label lable_ExistingBlock;
        private Label label_SelectedRange;
        private Label label_SelectedBlockName;
        /// <summary>
        /// Starts as an empty dictionary and is replaced in InitForm by the values held on
        /// NorvoNorCF.Get when multi-cascade blocks are enabled for a design-formatted report.
        /// </summary>
        private Dictionary<string, object> m_cascadeRangeValues;
        private bool isSelectedByUser;
        private const int m_ciGap = 8;
        private SubVarResolution m_oSubVarResolution;
        private ExcelRefResolution m_oExcelRefResolution;
        private DistinctDimensionMembersMap m_mapDistinctDimensionMembers;
        private List<string> m_arModels;
        /// <summary>
        /// Name of the current model: it fills the summary label and is skipped when shared models
        /// are listed.
        /// </summary>
        private string m_sModel;
        /// <summary>
        /// Created empty in the constructor; as a HashSet it holds each model name at most once.
        /// </summary>
        private HashSet<string> m_arSelectedModels;
        /// <summary>
        /// Copied into the save-data text box by SetupSaveData when that box is shown.
        /// </summary>
        private string m_sSaveDataValue;
        /// <summary>
        /// Models that start checked in the shared-models list; may be null, and UpdateSharedModels
        /// checks for that before calling Contains.
        /// </summary>
        private List<string> m_arSharedModels;
        private string m_sDisplayOption;
        /// <summary>
        /// Passed as the second format argument of the summary text in ModifyMultipleFormulas mode.
        /// </summary>
        private int m_iFormulaCount;
        private NorvoNor.UiApi.UiDataPoint.Type m_eDataPointType;
        private List<SubVarRun.SubVarRunInfo> m_listOverrides;
        private bool isBreakback;
        /// <summary>
        /// Defaults to ModifyMultipleFormulas in the constructor and is switched to FormControl
        /// when the form is embedded; InitForm throws for any value its switch does not handle.
        /// </summary>
        private Mode m_eMode;
        /// <summary>
        /// This and the following column and row indexes start at -1 in the constructor, meaning no
        /// column or row has been assigned yet.
        /// </summary>
        private int m_iDimensionColumnIndex;
        private int m_iCascadeColumnIndex;
        private int m_iNewValueColumnIndex;
        private int m_iCurrentValueColumnIndex;
        private int m_iExcludeFromPOVColumn;
        private int m_iActionsColumn;
        private int m_iLastSelectedRow;
        private bool m_bNeonExcelFormulaMode;
        /// <summary>
        /// Together with m_bFormControl, this decides the hosting kind: IsModalForm is true only
        /// when both are false.
        /// </summary>
        private bool m_bOpenAsDropdown;
        private Rectangle m_rcRange;
        private static NeonFormulaManager m_oFormulaManagerDropdown;
        private List<NeonFormulaInfo> m_arSelectedNeonFormulas;
        private DataGridViewRow m_oSelectedRow;
        private bool m_bMemberSelectionDropdownShown;
        private bool multiCascadeVisiblity;
        private const int cGrip = 16;
        private const int cCaption = 0;
        /// <summary>
        /// Both save-data and attribute flags are reset or read by the setup methods below;
        /// m_bShowAttributes is forced false before SetupAttributesCheckbox decides whether
        /// attributes start shown.
        /// </summary>
        private bool m_bSaveDataValueChanged;
        private bool m_bShowAttributes;
        private bool m_bShowAttributesChanged;
        private Dictionary<IntPtr, bool> m_mapSecondaryControlEnabledState;
        private bool m_bValidateCellEdit;
        private bool m_bShowMetadataEclipsedByPOV;
        private fnMembersChanged m_OnMembersChanged;
        private fnModelChanged m_OnModelChanged;
        /// <summary>
        /// The constructor sets the sub-var and model-change flags to true; m_bAllowAttributes
        /// keeps its default false unless set elsewhere, and it alone decides the attributes
        /// checkbox in FormControl mode.
        /// </summary>
        private bool m_bAllowSubVars;
        private bool m_bAllowModelChange;
        private bool m_bAllowAttributes;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox m_comboDimensions;
        private System.Windows.Forms.DataGridView m_listMembers;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label m_labelSummary;
        private System.Windows.Forms.Label m_labelDimension;
        private System.Windows.Forms.GroupBox m_groupCreateNew;
        private System.Windows.Forms.RadioButton m_radioBtnPOV;
        private System.Windows.Forms.RadioButton m_radioBtnMember;
        private System.Windows.Forms.RadioButton m_radioBtnDatapoint;
        private System.Windows.Forms.ComboBox m_comboModels;
        private System.Windows.Forms.Label m_labelModel;
        private System.Windows.Forms.ContextMenuStrip m_contextMenu4CascadedMember;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemMember_Select;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemMember_Filters;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_None;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_Children;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_IChildren;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemMember_Delete;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem belowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem moveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem topToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem downToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip m_contextMenu4Member;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectMember;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSkipDimension;
        private System.Windows.Forms.ToolStripSeparator m_separatorSkipDimension;
        private System.Windows.Forms.GroupBox m_groupSharedControl;
        private System.Windows.Forms.CheckedListBox m_listSharedModels;
        private System.Windows.Forms.TextBox m_textSaveDataValue;
        private System.Windows.Forms.PictureBox m_pictureSaveDataInfo;
        private System.Windows.Forms.CheckBox m_checkShowAttributes;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectCellRefPopup;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectAbsoluteCellRef;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectRelativeCellRef;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemCustomCellRef;
        private System.Windows.Forms.ToolStripSeparator m_separatorRange;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemUndo;
        private System.Windows.Forms.ToolStripSeparator m_separatorUndo;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectAndReopen;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemRangeView;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSubVarExpression;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemShowMetadataEclipsedByPOV;
        private System.Windows.Forms.FlowLayoutPanel m_flowOptions;
        private System.Windows.Forms.CheckBox m_checkShowPOVOverrides;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemInsertSubtotal;
        private System.Windows.Forms.ContextMenuStrip m_contextMenu4Subtotal;
        private System.Windows.Forms.ToolStripMenuItem m_menuManageSubtotal;
        private System.Windows.Forms.ToolStripMenuItem m_menuDeleteSubtotal;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_Descendents;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_IDescendents;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_Leafs;
        private System.Windows.Forms.ToolStripMenuItem m_MenuItemFilters_ILeafs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem repeatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem indentMembersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem suppressInnerBlocksToolStripMenuItem;

        #endregion END: Fields

        #region START: Constructors and Form events handlers



        /// <summary>
        /// Every default is set before InitializeComponent, so the designer code and later setup
        /// see initialized collections and -1 indexes instead of nulls and zeros. bFormControl true
        /// embeds the form inside another control; false makes it a hidden window that InitForm
        /// later styles as a modal dialog or a dropdown.
        /// </summary>
        public NeonFormulaManager(bool bFormControl)
        {
            m_sModelsCueBanner = Properties.Resources.NeonFormulaManager_m_sModelsCueBanner_Select_a_Model;
            m_oBPOVI = new NeonFormulaInfo.BackgroundPOVInfo(NorvoNorCF.Get.CellParent(NorvoNorCF.Get.Selection));
            m_cascadeRangeValues = new Dictionary<string, object>();
            isSelectedByUser = true;
            m_oSubVarResolution = new SubVarResolution(null);
            m_oExcelRefResolution = new ExcelRefResolution();
            m_arSelectedModels = new System.Collections.Generic.HashSet<string>();
            m_listOverrides = new List<SubVarRun.SubVarRunInfo>();
            m_eMode = Mode.ModifyMultipleFormulas;
            m_iDimensionColumnIndex = -1;
            m_iCascadeColumnIndex = -1;
            m_iNewValueColumnIndex = -1;
            m_iCurrentValueColumnIndex = -1;
            m_iExcludeFromPOVColumn = -1;
            m_iActionsColumn = -1;
            m_iLastSelectedRow = -1;
            m_mapSecondaryControlEnabledState = new Dictionary<IntPtr, bool>();
            m_bAllowSubVars = true;
            m_bAllowModelChange = true;
            m_bFormControl = bFormControl;
            // Registers this instance as an IMessageFilter, so the application passes messages to
            // it before they are dispatched to their target controls.
            Application.AddMessageFilter(this);

            this.InitializeComponent();

            if (m_bFormControl)
            {
                // Embedded mode: TopLevel false lets the form be parented inside another control;
                // it loses its border and margin and always treats the edited cell as a data
                // point.
                m_eMode = Mode.FormControl;
                m_eDataPointType = NorvoNor.UiApi.UiDataPoint.Type.DataPoint;
                this.TopLevel = false;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                this.Margin = new System.Windows.Forms.Padding();
            }
            else
            {
                // The stand-alone window stays invisible and 1x1 until it is set up; modal forms
                // get their real size from SetOriginalSize in InitForm and are laid out again on
                // Load.
                this.Visible = false;
                m_bNeonExcelFormulaMode = NorvoNorCF.Get.IsNeonExcelFormulasMode();
                this.Width = this.Height = 1;
            

                // Check if substitution variables being run
                m_oSubVarResolution = new SubVarResolution(null);
                string sMemberAlt = "";
                // IsSubstVarsRun fills m_listOverrides and sMemberAlt through ref parameters. Only
                // when it returns true is the resolver rebuilt with those overrides; otherwise it
                // keeps the null-override resolver made just above.
                if (SubVarRun.IsSubstVarsRun(ref m_listOverrides, ref sMemberAlt))
                {
                    m_oSubVarResolution = new SubVarResolution(m_listOverrides);
                }
            }
        }

        private void NeonFormulaManager_Load(object sender, EventArgs e)
        {
            // Only a modal dialog is resized and centered over its parent here; dropdown and
            // embedded forms keep whatever position and size their host gives them.
            if (IsModalForm())
            {
                ResizeControls();
                this.CenterToParent();
            }
        }

        private bool IsModalForm()
        {
            // Example: a dropdown has m_bOpenAsDropdown true, so the result is false; an embedded
            // form has m_bFormControl true, so the result is also false.
            return !m_bOpenAsDropdown && !m_bFormControl;
        }


        /// <summary>
        /// The distinct-dimension map must be assigned before this is called, or it throws at once.
        /// m_bFormInitialized is set before any control setup, so code running during setup sees
        /// the form as initialized.
        /// </summary>
        private void InitForm()
        {
            if (m_mapDistinctDimensionMembers.IsNull())
            {
                throw new System.Exception("m_mapDistinctDimensionMembers is null");
            }

            m_bFormInitialized = true;

            if (IsModalForm())
            {
                // When updates are disabled, the modal window's title is changed to the
                // metadata-manager text; SetupUpdateCancelButtons then turns OK into a Close
                // button.
                if (IsUpdateDisabled())
                {
                    this.Text = Properties.Resources.Ribbon_GetLabelEx_Metadata_Manager;
                }
                this.ShowInTaskbar = false;
                this.KeyPreview = true;
                this.ShowIcon = false;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;

                this.SetOriginalSize();
            }
            else if (!m_bFormControl)
            {
                // Dropdown mode, meaning neither modal nor embedded. It has no frame or title and
                // is double buffered. ResizeRedraw makes it repaint completely on every resize.
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                this.ControlBox = false;
                this.ShowInTaskbar = false;
                this.Text = "";
                this.DoubleBuffered = true;
                this.SetStyle(ControlStyles.ResizeRedraw, true);
                this.KeyPreview = true;
            }
            SetupUpdateCancelButtons();


            m_labelSummary.TextAlign = ContentAlignment.MiddleLeft;
            m_labelSummary.AutoSize = true;

            m_labelDimension.TextAlign = ContentAlignment.MiddleLeft;

            m_comboDimensions.DropDownStyle = ComboBoxStyle.DropDownList;

            m_labelModel.TextAlign = ContentAlignment.MiddleLeft;
            m_comboModels.DropDownStyle = ComboBoxStyle.DropDownList;
            // CB_SETCUEBANNER shows m_sModelsCueBanner as grey placeholder text in the models
            // combo while no model is selected.
            Hooks.NativeMethods.SendMessage(m_comboModels.Handle, Hooks.NativeMethods.WindowsMessagesEnum.CB_SETCUEBANNER, new IntPtr(1), m_sModelsCueBanner);

            // The shared-models list is drawn without a border and with the form's background, so
            // it blends into its group box. CheckOnClick lets a single click toggle an item, and
            // MultiColumn lays the models out across columns.
            m_listSharedModels.BorderStyle = BorderStyle.None;
            m_listSharedModels.IntegralHeight = false;
            m_listSharedModels.HorizontalScrollbar = false;
            m_listSharedModels.BackColor = this.BackColor;
            m_listSharedModels.MultiColumn = true;
            m_listSharedModels.CheckOnClick = true;
            m_listSharedModels.ThreeDCheckBoxes = true;

            // Save data and shared-model visibility are decided before the mode switch, so the
            // switch can fill lists whose containers are already shown or hidden.
            SetupSaveData();

            SetupSharedModels(IsSharedModelsAvalable());


            switch (m_eMode)
            {
                case Mode.ModifySingleFormula:
                case Mode.ModifyMultipleFormulas:
                    if (NorvoNorCF.Get.isDesignFormattedReportSelectedInExcel && NeonGlobals.EnableMultiCascadeBlocks)
                    {
                        // Multi-cascade controls are created only when a design-formatted report
                        // is selected in Excel and the global multi-cascade flag is on.
                        InitializeComponentForMultiCascade();
                        // This takes the range values held by
                        // NorvoNorCF.Get.saveCascadeRangeValues, in place of the empty
                        // dictionary created in the constructor.
                        m_cascadeRangeValues = NorvoNorCF.Get.saveCascadeRangeValues;
                        if (multiCascadeVisiblity)
                        {
                            multicascadeChanges();
                        }
                    }
                    m_comboDimensions.Visible = false;
                    m_labelDimension.Visible = false;

                    // The model combo and its label appear only when more than one model is
                    // selected, and UpdateModels is called only in that case.
                    m_comboModels.Visible = AreMultipleModelsSelected();
                    m_labelModel.Visible = AreMultipleModelsSelected();

                    m_groupCreateNew.Visible = false;
                    m_radioBtnDatapoint.Visible = false;
                    m_radioBtnMember.Visible = false;
                    m_radioBtnPOV.Visible = false;

                    this.UpdateModelSummary();
                    if (AreMultipleModelsSelected())
                    {
                        this.UpdateModels();
                    }
                    this.UpdateSharedModels();
                    // Modify modes load the members with true, while FormControl mode below passes
                    // false.
                    this.UpdateMembers(true);

                    break;

                // Data-point creation runs the same steps as member and POV creation, with no
                // summary shown and with the radio buttons and dimension combo set up before the
                // models are loaded.
                case Mode.CreateNewDataPoint:
                    m_labelSummary.Visible = false;
                    SetupCreateNewRadioButtons();
                    SetupDimensionsCombo();
                    UpdateModels();
                    break;

                case Mode.CreateNewMember:
                case Mode.CreateNewPOV:
                    m_labelSummary.Visible = false;
                    SetupCreateNewRadioButtons();
                    SetupDimensionsCombo();
                    UpdateModels();
                    break;

                case Mode.CreateNewFormulaReference:
                case Mode.ModifyFormulaReference:
                    // Formula-reference modes hide the dimension, model, create-new and option
                    // controls, keeping the summary and the member table; SetupTable must run
                    // before UpdateMemberTable fills it.
                    this.Text = Properties.Resources.NeonFormulaManager_NeonFormulaManager_Title_Formula_Reference;

                    m_comboDimensions.Visible = false;
                    m_labelDimension.Visible = false;

                    m_comboModels.Visible = false;
                    m_labelModel.Visible = false;

                    m_groupCreateNew.Visible = false;
                    m_radioBtnDatapoint.Visible = false;
                    m_radioBtnMember.Visible = false;
                    m_radioBtnPOV.Visible = false;

                    m_checkShowAttributes.Visible = false;
                    m_checkShowPOVOverrides.Visible = false;
                    m_flowOptions.Visible = false;

                    this.UpdateModelSummary();
                    this.SetupTable();
                    this.UpdateMemberTable(false);

                    break;

                // In embedded mode the summary, create-new group and dimension combo are hidden,
                // while the model list and members are still loaded.
                case Mode.FormControl:
                    m_labelSummary.Visible = false;
                    m_groupCreateNew.Visible = false;

                    m_radioBtnDatapoint.Visible = false;
                    m_radioBtnMember.Visible = false;
                    m_radioBtnPOV.Visible = false;

                    m_comboDimensions.Visible = false;
                    UpdateModels();
                    UpdateMembers(false);
                    break;

                default:
                    // Any Mode value without a case here stops initialization, so a new mode needs
                    // its own branch.
                    throw new System.Exception("unknown m_eMode");
            }
        }

        /// <summary>
        /// Embedded: both buttons hidden. Updates disabled: a modal form shows only OK relabelled
        /// as Close, and a dropdown shows neither button. Otherwise OK is shown, and Cancel only in
        /// a modal form.
        /// </summary>
        private void SetupUpdateCancelButtons()
        {
            
            if (m_bFormControl)
            {
                this.btnOK.Visible = false;
                this.btnCancel.Visible = false;
            }
            else if (IsUpdateDisabled())
            {
                if (IsModalForm())
                {
                    this.btnOK.Visible = true;
                    this.btnOK.Text = Properties.Resources.NeonFormulaManager_Close_Button;
                }
                else
                {
                    this.btnOK.Visible = false;
                }

                this.btnCancel.Visible = false;
            }
            else
            {
                this.btnOK.Visible = true;
                this.btnCancel.Visible = IsModalForm();
            }
        }


        /// <summary>
        /// Picks a format string by mode and by whether several models are selected. m_sModel is
        /// always the first argument. Example: ModifyMultipleFormulas with m_iFormulaCount 3 passes
        /// 3 as the second argument. Modes without a case leave the label empty.
        /// </summary>
        private void UpdateModelSummary()
        {
            string s = "";

            Mode eMode = m_eMode;

            switch (eMode)
            {
                case Mode.ModifyMultipleFormulas:
                    s = string.Format(AreMultipleModelsSelected() ? Properties.Resources.NeonFormulaManager_NeonFormulaManager_0____1__cells : Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cells, m_sModel, m_iFormulaCount);
                    break;

                case Mode.ModifySingleFormula:

                    string sDataType = "";
                    // A data-point type outside these four cases leaves sDataType empty, so the
                    // summary gets an empty second argument.
                    switch (m_eDataPointType)
                    {
                        case NorvoNor.UiApi.UiDataPoint.Type.DataPoint:
                            sDataType = Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_Data;
                            break;
                        case NorvoNor.UiApi.UiDataPoint.Type.Member:
                            sDataType = Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_Member;
                            break;
                        case NorvoNor.UiApi.UiDataPoint.Type.CascadeMember:
                            sDataType = Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_CascadedDimension;
                            break;
                        case NorvoNor.UiApi.UiDataPoint.Type.POV:
                            sDataType = Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_POV;
                            break;
                    }

                    s = string.Format(AreMultipleModelsSelected() ? Properties.Resources.NeonFormulaManager_NeonFormulaManager_0____1__cell : Properties.Resources.NeonFormulaManager_NeonFormulaManager_Load_Model___0____1__cell, m_sModel, sDataType);
                    break;

                case Mode.CreateNewFormulaReference:
                case Mode.ModifyFormulaReference:
                    s = string.Format(Properties.Resources.NeonFormulaManager_NeonFormulaManager_Model_Caption, m_sModel);
                    break;
            }

            m_labelSummary.Text = s;
        }

        /// <summary>
        /// Decides visibility and the starting state of the attributes and POV-overrides
        /// checkboxes, then lays the form out again. Attributes start shown only when the checkbox
        /// is visible and the map reports that attributes are already used.
        /// </summary>
        private void SetupAttributesCheckbox()
        {
            bool bVisible = IsAttributesCheckboxEnabled();
            m_checkShowAttributes.Visible = bVisible;

            // refresh dimensions map to show/not show attributes
            m_bShowAttributes = false;
            m_bShowAttributesChanged = false;

            if (bVisible)
            {
                if (m_mapDistinctDimensionMembers.AttributesUsed())
                {
                    m_bShowAttributes = true;
                    UpdateDistinctDimensionMembersOnShowAttributes();
                }

                // The Checked assignment happens inside a DisableUIEvents scope that is disposed
                // right after, setting the initial state from code rather than through the user
                // toggle path.
                using (var dummy = new DisableUIEvents())
                {
                    m_checkShowAttributes.Checked = m_bShowAttributes;
                }


                // With updates disabled, the attributes checkbox is hidden again, but
                // m_bShowAttributes and the map update above still take effect.
                if (IsUpdateDisabled())
                {
                    m_checkShowAttributes.Visible = false;
                }
                SetupControlToolTip(m_checkShowAttributes, Properties.Resources.MetadataManager_ShowAttributesCheckbox_Tooltip);
            }

            bool bPOVOverridesCheckVisible = IsPOVOverridesCheckboxVisible();

            m_checkShowPOVOverrides.Visible = bPOVOverridesCheckVisible;
            if (bPOVOverridesCheckVisible)
            {
                m_checkShowPOVOverrides.Checked = m_bShowMetadataEclipsedByPOV;
                SetupControlToolTip(m_checkShowPOVOverrides, Properties.Resources.MetadataManager_ShowPOVOverridesCheckbox_Tooltip);
            }

            m_flowOptions.AutoSize = true;
            m_flowOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The options panel sizes to its visible checkboxes and is hidden when neither
            // checkbox is shown.
            m_flowOptions.Visible = bVisible || bPOVOverridesCheckVisible;

            if (m_bFormControl)
            {
                m_flowOptions.Margin = new Padding();
                m_checkShowAttributes.Margin = new Padding();
                m_checkShowPOVOverrides.Margin = new Padding();
            }
            

            // Runs last so the layout takes in every visibility change made above.
            ResizeControls();
        }

        /// <summary>
        /// Creates a new ToolTip on each call. The delays are in milliseconds: 1000 before the tip
        /// appears, 5000 while it stays up, and 500 when moving between controls. ShowAlways shows
        /// it even when the form is not active.
        /// </summary>
        private void SetupControlToolTip(Control oCtrl, string sToolTip)
        {
            ToolTip hint = new ToolTip();
            hint.AutoPopDelay = 5000;
            hint.InitialDelay = 1000;
            hint.ReshowDelay = 500;
            hint.ShowAlways = true;

            hint.SetToolTip(oCtrl, sToolTip);
        }

        private bool IsPOVOverridesCheckboxVisible()
        {
            // Operator precedence makes this: updates enabled AND (some selected formula is a data
            // point OR the mode is ModifySingleFormula, ModifyMultipleFormulas or
            // CreateNewMember). Example: CreateNewPOV with no data-point formula selected returns
            // false without checking the map.
            if (!IsUpdateDisabled() &&
                (m_arSelectedNeonFormulas.NotNull() && m_arSelectedNeonFormulas.Any(oSelectedFormula => oSelectedFormula.NeonFormula.GetFormulaType() == NorvoNor.UiApi.UiDataPoint.Type.DataPoint) ||
                m_eMode == Mode.ModifySingleFormula || m_eMode == Mode.ModifyMultipleFormulas || m_eMode == Mode.CreateNewMember))
            {
                // Even when the mode allows it, the checkbox appears only if at least one
                // dimension has POV cells.
                return m_mapDistinctDimensionMembers.Values.Any(oDim => oDim.HasPOVCells);
            }
            return false;
        }

        /// <summary>
        /// Modes without a case, such as the formula-reference modes, return false, and so does
        /// ModifySingleFormula for any type other than a data point.
        /// </summary>
        private bool IsAttributesCheckboxEnabled()
        {
            switch (m_eMode)
            {
                case Mode.CreateNewDataPoint:
                case Mode.CreateNewMember:
                case Mode.CreateNewPOV:
                    return m_mapDistinctDimensionMembers.ModelHasAttributes();

                case Mode.ModifySingleFormula:
                    if (m_eDataPointType == NorvoNor.UiApi.UiDataPoint.Type.DataPoint)
                    {
                        return m_mapDistinctDimensionMembers.ModelHasAttributes();
                    }
                    break;

                case Mode.ModifyMultipleFormulas:
                    // Multiple formulas also require every dimension to be represented equally
                    // across all data cells, so one checkbox state can apply to all of them.
                    return m_mapDistinctDimensionMembers.ModelHasAttributes() &&
                        m_mapDistinctDimensionMembers.AreAllDimensionsEquallyRepresentedAcrossAllDataCells();

                case Mode.FormControl:
                    return m_bAllowAttributes;
            }
            return false;
        }

        /// <summary>
        /// When enabled, the text box shows the stored value with a cue banner, and the info
        /// picture gets a MouseHover handler that builds its tooltip on demand.
        /// </summary>
        private void SetupSaveData()
        {
            bool bEnabled = IsSaveDataEnabled();

            m_textSaveDataValue.Visible = bEnabled;
            m_pictureSaveDataInfo.Visible = bEnabled;
            if (bEnabled)
            {
                m_textSaveDataValue.Text = m_sSaveDataValue;
                Hooks.NativeMethods.SendMessage(m_textSaveDataValue.Handle, Hooks.NativeMethods.WindowsMessagesEnum.EM_SETCUEBANNER, new IntPtr(1), Properties.Resources.NeonFormulaManager_SaveData_Cuebanner);
                this.m_pictureSaveDataInfo.MouseHover += new System.EventHandler(this.m_pictureSaveDataInfo_MouseHover);
            }
        }

        ToolTip m_oSaveDataTT = null;
        private void m_pictureSaveDataInfo_MouseHover(object sender, System.EventArgs e)
        {
            if (m_oSaveDataTT != null)
                m_oSaveDataTT.RemoveAll();

            // The old tooltip's texts are cleared and a new ToolTip is built on each hover.
            // AutoPopDelay of 100000 ms keeps the long info text up for about 100 seconds.
            m_oSaveDataTT = new ToolTip();
            m_oSaveDataTT.SetToolTip(this.m_pictureSaveDataInfo, Properties.Resources.NeonFormulaManager_SaveDataInfo);
            m_oSaveDataTT.AutoPopDelay = 100000;

            // Get the native handle of the tooltip window.
            IntPtr tooltipWndHandle = (IntPtr)typeof(ToolTip).InvokeMember("Handle",
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic,
                null, m_oSaveDataTT, null);

            Hooks.NativeMethods.SendMessage(tooltipWndHandle, Hooks.NativeMethods.WindowsMessagesEnum.TTM_SETMAXTIPWIDTH, new IntPtr(0), new IntPtr(200));	// This line sets the max width of the ToolTip window so a multiline string can actually be broken on new-line chars.
        }

        /// <summary>
        /// True only when all of these hold: Excel formula-based save is enabled, the form is open
        /// as a dropdown, and a single data-point formula is being modified.
        /// </summary>
        private bool IsSaveDataEnabled()
        {
            bool bEnabled = false;
            if (NorvoNorCF.Get.IsExcelFormulaBasedSaveEnabled())
            {
                if (m_bOpenAsDropdown && m_eMode == Mode.ModifySingleFormula && m_eDataPointType == NorvoNor.UiApi.UiDataPoint.Type.DataPoint)
                {
                    bEnabled = true;
                }
            }
            return bEnabled;
        }
        static private bool? m_bIsFormattedReportRun = null;


        /// <summary>
        /// Modal starting size: 450 by 450, widened to 550 by 450 when a cascading column is
        /// available.
        /// </summary>
        private void SetOriginalSize()
        {
            this.Width = this.Height = 450;

            if (IsCascadingColumnAvailable())
            {
                this.Width += 100;
            }
        }

        #endregion END : Constructors and Form events handlers

        #region START: Shared models

        /// <summary>
        /// Shows or hides the list together with its group box and then re-runs the layout, so
        /// hiding it frees its space.
        /// </summary>
        private void SetupSharedModels(bool bVisible)
        {
            m_listSharedModels.Visible = bVisible;
            m_groupSharedControl.Visible = bVisible;
            ResizeControls();
        }

        private bool IsSharedModelsAvalable()
        {
            // Shared models apply only to POV editing, whether a new POV or a single POV formula,
            // and never when updates are disabled.
            return ((m_eMode == Mode.CreateNewPOV || (m_eMode == Mode.ModifySingleFormula && 
                     m_eDataPointType == NorvoNor.UiApi.UiDataPoint.Type.POV)) &&
                    !IsUpdateDisabled());
        }

        /// <summary>
        /// Rebuilds the shared-models list, adding only models that contain the selected dimension.
        /// The list is cleared first, so it stays empty when shared models are unavailable. The
        /// finally block resets m_bSharedModelsChanged on every exit, including the early returns
        /// and any exception.
        /// </summary>
        private void UpdateSharedModels()
        {
            try
            {
                m_listSharedModels.Items.Clear();
                if (!IsSharedModelsAvalable())
                {
                    return;
                }
                Graphics g = m_listSharedModels.CreateGraphics();
                int iMaxColumnWidth = 0;

                // The dimension comes from the combo when it is visible; otherwise it is the map's
                // first key, and First throws if the map is empty.
                string sSelectedDimension = m_comboDimensions.Visible ? GetSelectedComboDimension().m_sName : m_mapDistinctDimensionMembers.Keys.First();


                // The model names come from the server at NeonGlobals.serverUrl, using the global
                // auth token; the currently open model is skipped.
                var arModels = NorvoNor.UiApi.ModelSetupDesign.GetModels(NeonGlobals.serverUrl, NeonGlobals.authToken);
                var arTasks = new List<System.Threading.Tasks.Task>();

                foreach (string sModel in arModels)
                {
                    if (sModel == m_sModel)
                    {
                        // Model is already OPEN
                        continue;
                    }
                    arTasks.Add(NorvoNor.ModelApi.getModelAsync(sModel).Task);
                }

                // Blocks the calling thread until every model fetch has finished, so the list is
                // built in one pass.
                System.Threading.Tasks.Task.WaitAll(arTasks.ToArray());

                // The form may have been closed during the wait, and touching its disposed
                // controls would fail.
                if (this.IsDisposed) return;

                foreach (var oTask in arTasks)
                {
                    if (!oTask.IsCanceled)
                    {
                        // Each non-canceled task is cast back to Task<Model>, matching the
                        // getModelAsync tasks added above.
                        var oModel = ((System.Threading.Tasks.Task<NorvoNor.ModelApi.Model>)oTask).Result;
                        string sOpenModel = oModel.model;
                        bool bChecked = !m_arSharedModels.IsNull() && m_arSharedModels.Contains(sOpenModel);

                        if (NorvoNor.ModelApi.getDimensionNames(oModel).Contains(sSelectedDimension))
                        {
                            // Tracks the widest model name in pixels, measured with the list's
                            // font, to size the columns.
                            int iWidth = (int)g.MeasureString(sOpenModel, m_listSharedModels.Font).Width;
                            if (iWidth > iMaxColumnWidth)
                            {
                                iMaxColumnWidth = iWidth;
                            }

                            int iIndex = m_listSharedModels.Items.Add(sOpenModel);
                            if (bChecked)
                            {
                                // A model starts checked when it appears in m_arSharedModels.
                                m_listSharedModels.SetItemChecked(iIndex, true);
                            }
                        }
                    }
                }

                // Adds 20 pixels to the widest name for the checkbox. Example: a widest name of 80
                // px gives columns 100 px wide.
                m_listSharedModels.ColumnWidth = iMaxColumnWidth + 20;

                // The group stays visible only if at least one other model shares the selected
                // dimension.
                this.SetupSharedModels(m_listSharedModels.Items.Count > 0);
            }
            finally
            {
                m_bSharedModelsChanged = false;
            }
        }

        #endregion START: Shared models
    }
}
