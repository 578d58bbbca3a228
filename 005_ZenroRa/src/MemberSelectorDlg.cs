/*
 * Shows a borderless, resizable dropdown under an Excel cell so the user can pick a member from a
 * filterable list and write it into that cell. DisplayDropdown(true) keeps one static instance.
 * ResetData takes the pending cell and value list from NeonGlobals, clears them there and fills
 * the list and search box. PositionAndSize then places the form below the cell and shows it.
 * Typing refilters the list, and Enter or a double-click writes the chosen item to the cell.
 * ProcessAutoRefresh then runs a ribbon refresh chosen from the menu state and the label to the
 * left of the cell, and the form closes.
 */
using NorvoNor;
using NorvoNor.Hooks;
using System;
using System.Drawing;
using System.Linq;
using static System.Diagnostics.Debug;
using static System.Drawing.Color;
using System.Linq.Expressions;
using System.Windows.Forms;
using ZenroRa.Hooks;
using ZenroRa.RangeProcessor;
using AREnum = ExcelShared.RangeProcessor.ExcelRangeHelper;

namespace ZenroRa
{
    public class MemberSelectorDlg : Form
    {
        #region Fields

        /// <summary>
        /// The one live dropdown. It is null when none is open, and DisplayDropdown(false) closes
        /// it and sets it back to null, so the next open builds a new form.
        /// </summary>
        private static MemberSelectorDlg m_oMemberSelector = null;
        private bool m_bShowDropdown = true;
        private bool m_bShownOnce = false;
        /// <summary>
        /// Formula text of the cell when the dropdown opened; FilterItems reselects it after every
        /// refill.
        /// </summary>
        private string m_sSelectedMember = "";
        private string m_sSearchCueBanner = Properties.Resources.MemberSelectorDlg_m_sSearchCueBanner_Search;
        /// <summary>
        /// Supplies the list entries (Values) and the optional "message" and "autoRefresh" entries
        /// in m_mapSupplementalInfo.
        /// </summary>
        private ExcelRangeObject m_oLastDropdownEnum = null;
        /// <summary>
        /// The cell being edited: it receives the selection and is the origin for every GetRange
        /// offset.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range m_oLastDropdownRange = null;
        /// <summary>
        /// Screen rectangle of the edited cell, used by PositionAndSize to anchor the form just
        /// below it.
        /// </summary>
        private Rectangle m_rcRange = new Rectangle();
        /// <summary>
        /// Whether the red message row is shown; PositionAndSize adds its height and ResizeLayout
        /// starts the search box below it.
        /// </summary>
        private bool showMessageLabel = false;

        #endregion

        #region Nonclient area constants

        /// <summary>
        /// Used both for the painted grip square and for the 16-pixel hit-test bands on the right
        /// and bottom edges.
        /// </summary>
        private const int cGrip = 16; // Grip size
        /// <summary>
        /// Zero height means the caption rectangle painted in OnPaint covers nothing.
        /// </summary>
        private const int cCaption = 0; // Caption disabled since a header is displayed

        #endregion

        #region Public

        public MemberSelectorDlg()
        {
            // Must run first, because the lines below set properties on the controls it creates.
            InitializeComponent();

            // Defaults
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            ShowInTaskbar = false;
            Text = "";

            // Double-buffer for performance
            DoubleBuffered = true;

            // Force Paint to be called on resize
            SetStyle(ControlStyles.ResizeRedraw, true);

            // Turn on key preview to get the return and escape keys in the list box
            KeyPreview = true;

            // Setup list box
            listMembers.HorizontalScrollbar = true;
            // Without integral height the list takes the exact height ResizeLayout gives it
            // instead of snapping to whole rows; unsorted keeps the order of Values.
            listMembers.IntegralHeight = false;
            listMembers.Sorted = false;

            // Prevent flicker until we're finished with this
            Visible = false;
        }

        /// <summary>
        /// Takes a screen point. The form's Bounds are in screen coordinates for a top-level
        /// window, so a click anywhere outside them closes the open dropdown.
        /// </summary>
        public static void OnClick(Point ptClickScreen)
        {
            if (m_oMemberSelector != null && m_oMemberSelector.Visible)
            {
                // Do not hide when we click on the search text box or the item list box because that will reopen it
                if (!m_oMemberSelector.Bounds.Contains(ptClickScreen))
                    MemberSelectorDlg.DisplayDropdown(false);
            }
        }

        public static void DisplayDropdown(bool bShow)
        {

            if (bShow)
            {
                // Nothing opens until the application reports ready.
                if (!NeonGlobals.IsApplicationReady()) return;
                // An already visible dropdown is left as it is rather than reloaded.
                if (m_oMemberSelector != null && m_oMemberSelector.Visible) return;
                if (m_oMemberSelector == null) m_oMemberSelector = new MemberSelectorDlg();

                // If NeonGlobals held no pending cell, ResetData returns early and the check below
                // discards the form.
                m_oMemberSelector.ResetData(true);
                if (m_oMemberSelector.m_oLastDropdownEnum == null || m_oMemberSelector.m_oLastDropdownRange == null)
                {
                    // Disposed and dropped so the next request starts from a new instance.
                    m_oMemberSelector.Dispose();
                    m_oMemberSelector = null;
                    return;
                }
                // PositionAndSize also calls Show, so the form becomes visible here.
                m_oMemberSelector.PositionAndSize();
                if (m_oMemberSelector!= null)
                {
                    // Activation brings keyboard input to the form, so KeyPreview can catch Enter
                    // and Escape before Excel does.
                    m_oMemberSelector.Activate();
                }
                
            }

            // Hide window
            else if (m_oMemberSelector != null)
            {
                // Close followed by null means a reopen never reuses a closed form.
                m_oMemberSelector.Close();
                m_oMemberSelector = null;
            }
        }

        /// <summary>
        /// Places the form 3 px left of the cell and 1 px below it. Width is the larger of the cell
        /// width and the widest of label and list plus two margins. Height is the margins plus the
        /// search box, the list and, if shown, the message, capped at 200. Example: cell width 64
        /// and list preferred width 120 give width max(64, 140) = 140; a height of 10+20+300+10+10
        /// = 350 is cut to 200.
        /// </summary>
        private void PositionAndSize()
        {
            Point ptScreen = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);
            StartPosition = FormStartPosition.Manual;
            int iCurWindowWidth = this.Width;
            int iCurClientWidth = this.ClientRectangle.Width;
            int iCurWindowHeight = this.Height;
            int iCurClientHeight = this.ClientRectangle.Height;

            // Size
            int iMagicHeight = ciMargin + textSearch.Height +  listMembers.PreferredHeight + ciMargin + ciMargin;
            if (showMessageLabel) iMagicHeight += labelMessage.Height;

           int messageWidth = Math.Max(labelMessage.Width, listMembers.PreferredSize.Width);

            
            int iMagicWidth = Math.Max(m_rcRange.Width, ciMargin+ messageWidth + ciMargin);
            int iDropdownHeight = Math.Min(200, iMagicHeight);
            Bounds = new Rectangle(ptScreen.X, ptScreen.Y, iMagicWidth, iDropdownHeight);

            // Show
            MemberSelectorDlg.m_oMemberSelector.Show(new ExcelWndWrapper(0));
        }

        /// <summary>
        /// Loads the pending dropdown state and resets the controls; it does nothing when called
        /// with false.
        /// </summary>
        private void ResetData(bool bShowDropdown)
        {
            m_bShowDropdown = bShowDropdown;
            if (m_bShowDropdown)
            {
                // Grab this because RepaintAllRangesofDropdownType might change it
                if (NeonGlobals.m_oLastDropdownEnum == null || NeonGlobals.m_oLastDropdownRange == null) return;
                // The globals are cleared after copying, so each pending dropdown request is
                // consumed once.
                m_oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                m_oLastDropdownRange = NeonGlobals.m_oLastDropdownRange;
                NeonGlobals.m_oLastDropdownEnum = null;
                NeonGlobals.m_oLastDropdownRange = null;

                // Turn on key preview so that enter and escape will get to our handler not Excel
                KeyPreview = true;

                // Selected Member
                m_sSelectedMember = Convert.ToString(m_oLastDropdownRange.FormulaLocal);
                // Cell rectangle comes from the hooks layer and feeds PositionAndSize, which runs
                // after this method.
                m_rcRange = Hooks.HooksImpl.GetCellPosition(m_oLastDropdownRange);


                // A non-blank "message" entry shows the red label with that text, and a blank one
                // hides it. With no entry at all the flag keeps its current value.
                if((!NeonExtensions.IsNull(m_oLastDropdownEnum)) &&
                    (!NeonExtensions.IsNull(m_oLastDropdownEnum.m_mapSupplementalInfo)) && 
                    (m_oLastDropdownEnum.m_mapSupplementalInfo.ContainsKey("message")))
                {
                    

                    if(string.IsNullOrWhiteSpace((string)m_oLastDropdownEnum.m_mapSupplementalInfo["message"]))
                    {
                        showMessageLabel = false;
                    }
                    else
                    {
                        labelMessage.Text = (string)m_oLastDropdownEnum.m_mapSupplementalInfo["message"];
                        showMessageLabel = true;
                    }
                }

                labelMessage.Visible = showMessageLabel;


                // Configure the search box if we can. This should only need to be set the first time
                if (!m_bShownOnce)
                {
                    // The flag is set first so the clear button is created once per instance;
                    // OnTextChanged needs that button to exist.
                    m_bShownOnce = true;
                    ConfigureSearchBox();
                }

                // Display the return key with a checkmark
                NativeMethods.SetWindowTheme(listMembers.Handle, "explorer", null);
                // Fills the full list first. Clearing the search box afterwards raises TextChanged
                // only if it held text, which refilters with an empty filter and hides the clear
                // button.
                FilterItems("");
                textSearch.Clear();
                // EM_SETCUEBANNER with wParam 1 keeps the grey hint visible even while the box has
                // focus.
                NativeMethods.SendMessage(textSearch.Handle, (NativeMethods.WindowsMessagesEnum)NativeMethods.EditControlMessages.EM_SETCUEBANNER, (IntPtr)1, m_sSearchCueBanner);
                // Focus goes to the list so arrow keys and Enter act on the items straight away.
                listMembers.Focus();

            }
        }

        /// <summary>
        /// Case-insensitive substring filter: the filter is trimmed and lowered, and each value is
        /// lowered before Contains. Example: " Act" becomes "act" and matches "Action" and "Fact";
        /// a blank or whitespace filter shows every value. BeginUpdate with EndUpdate in finally
        /// suspends redraw while the list is refilled and restores it even if filtering throws.
        /// </summary>
        private void FilterItems(string sFilter)
        {
            try
            {
                listMembers.BeginUpdate();
                listMembers.Items.Clear();

                // Filter
                sFilter = sFilter.Trim().ToLower();
                string[] arrFiltered = null;
                if (sFilter != "")
                    arrFiltered = m_oLastDropdownEnum.Values.Where(sItem => sItem.ToLower().Contains(sFilter)).ToArray();
                else
                    arrFiltered = m_oLastDropdownEnum.Values.ToArray();

                // Populate filtered
                listMembers.Items.AddRange(arrFiltered);
                // Tries to keep the cell's current value highlighted after each refill.
                listMembers.SelectedItem = m_sSelectedMember;
            }
            finally
            {
                listMembers.EndUpdate();
            }
        }

        #endregion

        #region Handlers

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Receives keys from the child controls as well, because KeyPreview is on.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Select current item in list if on return
                case Keys.Enter:
                    // Enter in the search box moves to the list and highlights the first match
                    // instead of committing; Enter in the list commits the highlighted item.
                    if (textSearch.Focused)
                    {
                        listMembers.Select();
                        if (listMembers.Items.Count > 0)
                            listMembers.SelectedIndex = 0;
                    }
                    else
                    {
                        OnSelectMember();
                    }
                    break;

                // Close dropdown on escape
                case Keys.Escape:
                    MemberSelectorDlg.DisplayDropdown(false);
                    break;
            }
        }

        /// <summary>
        /// Draws the size grip in the bottom-right 16x16 square, the zero-height caption, and a 1
        /// px frame pulled in by one pixel so it stays inside the display rectangle.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            //// Size grip
            Rectangle rcGrip = new Rectangle(ClientSize.Width - cGrip, ClientSize.Height - cGrip, cGrip, cGrip);
            ControlPaint.DrawSizeGrip(e.Graphics, BackColor, rcGrip);

            //// Caption
            Rectangle rcCaption = new Rectangle(0, 0, ClientSize.Width, cCaption);
            e.Graphics.FillRectangle(Brushes.DarkBlue, rcCaption);

            Rectangle rc = DisplayRectangle;
            rc.Inflate(-1, -1);
            e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), rc);
        }

        /// <summary>
        /// Handles WM_NCHITTEST (132) to make the borderless form resizable. LParam packs screen X
        /// in the low word and Y in the high word. The short casts sign-extend them so negative
        /// coordinates on left or upper monitors survive. Example: with client size 284x283, a
        /// point at client (270, 100) has X &gt;= 268 and is reported as the right edge.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // Hit test: report caption, resize edges and the size grip corner
                case 132:
                    // Get pos of mouse
                    Point ptScreen = new Point(unchecked((short)(m.LParam.ToInt32() & 0xFFFF)), unchecked((short)(m.LParam.ToInt32() >> 16)));
                    // The edge tests below compare against ClientSize, so the point is converted
                    // to client coordinates first.
                    Point ptCurrent = PointToClient(ptScreen);

                    // Above the client area is treated as the caption
                    if (ptCurrent.Y < 0) m.Result = new IntPtr(2);
                    // Bottom right corner
                    else if (ptCurrent.X >= ClientSize.Width - cGrip && ptCurrent.Y >= ClientSize.Height - cGrip) m.Result = new IntPtr(17);
                    // Right side
                    else if (ptCurrent.X >= ClientSize.Width - cGrip) m.Result = new IntPtr(11);
                    // Bottom
                    else if (ptCurrent.Y >= ClientSize.Height - cGrip) m.Result = new IntPtr(15);
                    // Good it's the real client area
                    else break;

                    // Returning skips base.WndProc so the hit-test code set above is what Windows
                    // receives.
                    return;
            }

            // Normal flow
            base.WndProc(ref m);
        }

        /// <summary>
        /// A double-click commits the same way as Enter in the list.
        /// </summary>
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            OnSelectMember();
        }

        #endregion

        #region Member selection

        /// <summary>
        /// Commits only when an item is highlighted. The leading apostrophe makes Excel store the
        /// text as-is. The refresh runs before the close because it reads the cell and supplemental
        /// info still held by this form.
        /// </summary>
        private void OnSelectMember()
        {
            // Check
            if (listMembers.SelectedItem == null) return;

            // Set the value of the cell and trigger AutoRefresh
            m_oLastDropdownRange.Value = "'" + listMembers.SelectedItem.ToString();
            // Runs with the cell already holding the new value, so the refresh sees the selection.
            ProcessAutoRefresh();

            // Hide dropdown
            DisplayDropdown(false);
        }
        /// <summary>
        /// Returns true only when the range's "autoRefresh" entry exists and is non-blank. In that
        /// case it runs the ribbon command sCommandID inside the using scope of an
        /// AutoRefreshLocation built from that entry, which is disposed as soon as the command
        /// returns. A false return lets the caller fall back to its own refresh choice.
        /// </summary>
        public static bool AutoRefresh(ExcelRangeObject oDropdownRange, string sCommandID)
        {
            if( !NeonExtensions.IsNull(oDropdownRange) &&
                (!NeonExtensions.IsNull(oDropdownRange.m_mapSupplementalInfo)) &&
                (oDropdownRange.m_mapSupplementalInfo.ContainsKey("autoRefresh")) && 
                (!string.IsNullOrWhiteSpace((string)oDropdownRange.m_mapSupplementalInfo["autoRefresh"])))
            {
                using (AutoRefreshLocation autoRefresh = new AutoRefreshLocation((string)oDropdownRange.m_mapSupplementalInfo["autoRefresh"]))
                {
                    Ribbon.OnButtonActionEx(sCommandID);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Chooses a refresh in two steps. First comes an "autoRefresh" entry via AutoRefresh.
        /// Otherwise the text in the cell to the left, together with NeonGlobals' current menu and
        /// submenu, picks one Ribbon refresh. Any exception is shown to the user instead of
        /// escaping the commit path.
        /// </summary>
        private void ProcessAutoRefresh()
        {
            try
            {
                if (AutoRefresh(m_oLastDropdownEnum, "PressRefresh"))
                    return;


                // We need a RI Type in the preceding cell. Might be more than one column over
                if (m_oLastDropdownRange.Column <= 1) return;
                // The label to the left of the dropdown cell names which field was just changed.
                Microsoft.Office.Interop.Excel.Range oRITypeRange = GetRange(0, -1);
                if (oRITypeRange == null) return;
                string sRiType = Convert.ToString(oRITypeRange.FormulaLocal); 
                // Unmatched menus, submenus or labels fall through without a refresh.
                switch (NeonGlobals.currentMenuSelection)
                {

                    case "DesignModel":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "DesignModelSetup":
                                if (sRiType == "Model")
                                    Ribbon.RefreshModelSetup();
                                break;
                            case "DesignModelDimension":
                                if ((sRiType == "Model"))
                                   
                                {
                                    // When Model changes in the dimension view, the value two rows
                                    // down is cleared if its label reads "Dimension". That keeps a
                                    // dependent choice from surviving a model change. Example: a
                                    // dropdown at C5 with "Model" in B5 checks B7 and, on a match,
                                    // clears C7.
                                    if(Convert.ToString(GetRange(2, -1).FormulaLocal) == "Dimension")
                                    {
                                        GetRange(2, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelDimension();
                                }

                                else if (sRiType == "Dimension" || sRiType == "Action")
                                    Ribbon.RefreshModelDimension();
                                break;
                            case "DesignModelFormula":
                                if (sRiType == "Model")
                                {
                                    // Changing the model clears the dependent Dimension one row
                                    // down and Name two rows down before refreshing.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Dimension")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    if (Convert.ToString(GetRange(2, -1).FormulaLocal) == "Name")
                                    {
                                        GetRange(2, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelFormula();
                                }
                                else if (sRiType == "Dimension")
                                {
                                    // Changing the dimension clears only the Name directly below
                                    // it.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Name")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelFormula();
                                }
                                else if (sRiType == "Name")
                                    Ribbon.RefreshModelFormula();
                                break;
                            case "DesignModelMap":
                                if (sRiType == "Target Model")
                                {
                                    // A new target model clears the Name one row below before
                                    // refreshing the map view.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Name")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelMap();
                                }

                                else if (sRiType == "Name")
                                    Ribbon.RefreshModelMap();
                                break;
                            case "DesignModelCalculation":
                                if (sRiType == "Model")
                                {
                                    // Same pattern as the map view: a new model clears the Name
                                    // one row below.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Name")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelCalculation();
                                }
                                else if (sRiType == "Name")
                                    Ribbon.RefreshModelCalculation();
                                break;


                            case "DesignModelLookup":
                                if (sRiType == "Name")
                                    Ribbon.RefreshModelLookup();
                                break;

                            case "DesignModelData":
                                if (sRiType == "Model")
                                    Ribbon.RefreshModelData();
                                break;


                            case "DesignModelPermission":
                                if (sRiType == "Model")
                                    Ribbon.RefreshModelPermission();
                                break;
                            case "DesignModelVariables":
                                if (sRiType == "Model")
                                {
                                    // A new model clears the Dimension one row below; changing the
                                    // Dimension itself only refreshes.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Dimension")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelVariables();
                                    

                                }
                                else if (sRiType == "Dimension")
                                    Ribbon.RefreshModelVariables();
                                break;

                            case "DesignModelScope":
                                if (sRiType == "Model")
                                {
                                    // A new model clears the Name one row below before the scope
                                    // refresh.
                                    if (Convert.ToString(GetRange(1, -1).FormulaLocal) == "Name")
                                    {
                                        GetRange(1, 0).FormulaLocal = "";
                                    }
                                    Ribbon.RefreshModelScope();
                                }
                                else if (sRiType == "Name")
                                    Ribbon.RefreshModelScope();
                                break;

                            case "DesignModelValidation":
                                if (sRiType == "Model")
                                    Ribbon.RefreshModelValidation();
                                break;
                            default:
                                break;
                        }
                        break;

                    case "AdhocAnalysis":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "DesignAdhocView":
                                // This refresh fires only while view design properties mode is on.
                                if (NeonGlobals.bViewDesignPropertiesMode && sRiType == "Master Model Map")
                                    Ribbon.RefreshEsmViewProperties();
                                break;
                            default:
                                break;
                        }
                        break;

                    case "AdminApplication":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "SourceModelSetup":
                                if (sRiType == "Source Model")
                                    Ribbon.RefreshSourceModelSetup();
                                break;


                            case "SourceDataLoad":
                                if (sRiType == "Name")
                                    Ribbon.RefreshSourceDataLoad();
                                break;
                            case "SourceModelMap":
                                if (sRiType == "Name")
                                    Ribbon.RefreshDataSourceMap();
                                break;

                            case "DBStats":
                                if (sRiType == "Application")
                                    Ribbon.RefreshDBStats();
                                break;
                            case "AdminAccessTokenGenerateRemove":
                                if (sRiType == "User")
                                    Ribbon.RefreshAccessTokenGenerateRemove();
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to the user here, after the cell has already been
                // written.
                NorvoNor.UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Builds a 1x1 rectangle with X = column + iOffsetCol and Y = row + iOffsetRow on the
        /// dropdown cell's worksheet (Parent). Example: for D4 (column 4, row 4), GetRange(1, -1)
        /// passes (3, 5, 1, 1), one row down and one column left.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range GetRange(int iOffsetRow, int iOffsetCol)
        {
            return AREnum.Rectangle2Range(m_oLastDropdownRange.Parent, new Rectangle(m_oLastDropdownRange.Column + iOffsetCol, m_oLastDropdownRange.Row + iOffsetRow, 1, 1 ));
        }

        #endregion

        #region Search text and buttons

        /// <summary>
        /// Refilters on every change. The clear button is visible only while there is text, so it
        /// depends on ConfigureSearchBox having run.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            m_btnClear.Visible = (textSearch.Text.Length != 0) ;

            FilterItems(textSearch.Text);
        }

        /// <summary>
        /// Docks a square button, as tall as the text box's client area, inside the right edge of
        /// the search box. The button is all white so only its image shows. EM_SETMARGINS with
        /// EC_RIGHTMARGIN puts the button width in the high word of lParam, which sets the right
        /// margin so typed text stops short of the button.
        /// </summary>
        private void ConfigureSearchBox()
        {
            m_btnClear = new Button();

            // Make the clear button
            int iHeight = textSearch.ClientSize.Height;
            m_btnClear.Size = new Size(iHeight, iHeight);
            m_btnClear.Dock = DockStyle.Right;
            m_btnClear.Cursor = Cursors.Default;
            m_btnClear.Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ZenroRa.Resources.ClearSearchButton.png"));
            m_btnClear.ImageAlign = ContentAlignment.MiddleCenter;
            m_btnClear.FlatStyle = FlatStyle.Flat; ;
            m_btnClear.ForeColor = White;
            m_btnClear.BackColor = White; ;
            m_btnClear.UseVisualStyleBackColor = false;
            m_btnClear.FlatAppearance.BorderColor = White;
            m_btnClear.FlatAppearance.MouseOverBackColor = White;
            m_btnClear.FlatAppearance.MouseDownBackColor = White;

            // Cue it 
            ToolTip tip = new ToolTip();
            tip.SetToolTip(m_btnClear, "Clear Search");

            // Process click
            m_btnClear.Click += btn_ClearClick;

            // Hide initially
            m_btnClear.Visible = false;

            // Add to search box
            textSearch.Controls.Add(m_btnClear);
            // SetRightMargin
            NativeMethods.SendMessage(textSearch.Handle,
                (NativeMethods.WindowsMessagesEnum)NativeMethods.EditControlMessages.EM_SETMARGINS, (IntPtr)(int)NativeMethods.EditControlMessages.EC_RIGHTMARGIN, (IntPtr)(m_btnClear.Width << 16));
        }

        /// <summary>
        /// Clearing raises TextChanged, which restores the full list and hides this button.
        /// </summary>
        private void btn_ClearClick(object sender, EventArgs e)
        {
            textSearch.Clear();
        }

        #endregion

        #region Layout

        private void OnResize(object sender, EventArgs e)
        {
            ResizeLayout();
        }

        /// <summary>
        /// Lays the controls out top to bottom inside a 10 px margin. Example: client 284x283 with
        /// no message gives width 264 and a search box from y 10 with height 20, bottom 30. The
        /// list then starts at 36 and is 283 - 36 - 10 = 237 tall.
        /// </summary>
        private void ResizeLayout()
        {
            try
            {
                SuspendLayout();

                // Client rect
                Rectangle rcClient = ClientRectangle;
                int iWidth = rcClient.Width - ciMargin * 2;

                // Message label
                labelMessage.SetBounds(6, ciMargin, iWidth, 0);
                // Without the message the search box starts at the top margin.
                int iY = showMessageLabel ? labelMessage.Bounds.Bottom : ciMargin;

                // Main layout
                textSearch.SetBounds(ciMargin, iY, iWidth, rcClient.Height - iY - ciMargin, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);
                // The search box's height is not in BoundsSpecified, so only its X, Y and width
                // change; its bottom sets the list's top.
                int iTop = textSearch.Bounds.Bottom + ciControlSpacing;
                listMembers.SetBounds(ciMargin, iTop, iWidth, rcClient.Height - iTop - ciMargin);
            }
            finally
            {
                // In finally so layout resumes even if a SetBounds call throws.
                ResumeLayout();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Add drop shadow to the form
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The class style is read when the window handle is created, so the shadow applies
                // from the first show.
                cp.ClassStyle |= 0x00020000; //  CS_DropSHADOW                
                return cp;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; base.Dispose releases the form and its
            // child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listMembers = new ListBox();
            textSearch = new TextBox();
            labelMessage = new Label();
            SuspendLayout();
            // 
            // listMembers
            // 
            listMembers.Anchor = AnchorStyles.None;
            listMembers.FormattingEnabled = true;
            listMembers.Location = new Point(9, 62);
            listMembers.Margin = new Padding(0);
            listMembers.Name = "listMembers";
            listMembers.Size = new Size(266, 212);
            listMembers.TabIndex = 0;
            listMembers.DoubleClick += OnListDoubleClick;
            // 
            // textSearch
            // 
            textSearch.Anchor = AnchorStyles.None;
            textSearch.AutoCompleteMode = AutoCompleteMode.Append;
            textSearch.Location = new Point(9, 31);
            textSearch.Margin = new Padding(0);
            textSearch.Name = "textSearch";
            textSearch.Size = new Size(266, 20);
            textSearch.TabIndex = 1;
            textSearch.TextChanged += OnTextChanged;
            // 
            // labelMessage
            // 
            labelMessage.Anchor = AnchorStyles.None;
            labelMessage.AutoSize = true;
            labelMessage.Enabled = false;
            labelMessage.ForeColor = Color.Red;
            labelMessage.Location = new Point(12, 9);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(66, 13);
            labelMessage.TabIndex = 2;
            labelMessage.Text = "Sample Text";
            labelMessage.Visible = false;
            // 
            // MemberSelectorDlg
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 283);
            Controls.Add(labelMessage);
            Controls.Add(textSearch);
            Controls.Add(listMembers);
            DoubleBuffered = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MemberSelectorDlg";
            Text = "Select Members";
            Paint += OnPaint;
            KeyDown += OnKeyDown;
            MouseClick += OnMouseClick;
            Resize += OnResize;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Private Windows variables
        private ListBox listMembers;
        private TextBox textSearch;
        private Label labelMessage;
        /// <summary>
        /// Created in ConfigureSearchBox and null before that; OnTextChanged sets its visibility.
        /// </summary>
        private System.Windows.Forms.Button m_btnClear;
        #endregion

        #region Private

        /// <summary>
        /// Shared by ResizeLayout for the padding and by PositionAndSize for the size calculation.
        /// </summary>
        private const int ciMargin = 10;
        /// <summary>
        /// Vertical gap between the search box and the list in ResizeLayout.
        /// </summary>
        private const int ciControlSpacing = 6;
        private System.ComponentModel.IContainer components;
        #endregion

    }

}
