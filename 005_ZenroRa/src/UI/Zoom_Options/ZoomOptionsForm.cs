/*
 * Shows a borderless popup under a given screen rectangle where the user picks a zoom preset or
 * custom zoom attributes, then sends the request through AdhocAnalysisApi and closes. One static
 * instance, m_oZoomOptionsDropdown, is shared: DisplayDropdown sets the direction and anchor
 * rectangle, then calls InitForm, which styles the window and runs SetupControls and SetupLayout,
 * and then PositionAndSize, which places and shows it. The direction flag must be set before
 * InitForm, because SetupLayout picks the visible controls and combo lists from it. A click
 * outside the popup (OnClick), Escape, or any zoom action closes it through HideDropdown, which
 * also gives the foreground back to the stored m_hwndExcel window.
 */
using ZenroRa.Properties;
using ZenroRa.UiApi;
using NorvoNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZenroRa.UI.Zoom_Options
{
    public partial class ZoomOptionsForm : Form
    {
        /// <summary>
        /// The single shared popup instance; it is null when no popup is open, and HideDropdown
        /// resets it to null so the next DisplayDropdown builds a new form.
        /// </summary>
        private static ZoomOptionsForm m_oZoomOptionsDropdown;
        /// <summary>
        /// Screen rectangle the popup is placed against; DisplayDropdown sets it before
        /// PositionAndSize reads it.
        /// </summary>
        private Rectangle m_rcRange;
        /// <summary>
        /// Used by PositionAndSize when the popup is pushed left: its right edge then lands this
        /// many pixels past the anchor rectangle's right edge.
        /// </summary>
        const int cGrip = 16;      // Grip size
        const int cCaption = 0;
        /// <summary>
        /// Window handle captured when the popup opens; HideDropdown makes it the foreground window
        /// again if it still exists.
        /// </summary>
        static IntPtr m_hwndExcel = IntPtr.Zero;

        TableLayoutPanel m_layoutMain;
        TableLayoutPanel m_layoutPresets;
        TableLayoutPanel m_layoutOptions;
        GroupBox m_groupOptions;
        /// <summary>
        /// Chooses zoom in or out: SetupLayout builds a different control set from it, and Zoom
        /// uses it to pick the API call and the direction attribute.
        /// </summary>
        bool m_bZoomIn = true;

        public ZoomOptionsForm()
        {
            InitializeComponent();
        }

        // Open a modal window
        public static void Display()
        {
            // Runs modally with only the designer layout: InitForm and SetupLayout are not called
            // here, so the combos are not filled.
            ZoomOptionsForm form = new ZoomOptionsForm();
            form.ShowDialog();
        }

        /// <summary>
        /// Guards run in order: the application must be ready, a popup that is already visible
        /// makes the call do nothing, and a disconnected server shows a message instead of opening.
        /// </summary>
        public static void DisplayDropdown(bool bZoomIn, Rectangle rcSource)
        {
            if (!NeonGlobals.IsApplicationReady())
            {
                return;
            }
            // A second request while the popup is showing is ignored, so the first call's
            // direction and position stay in effect.
            if (m_oZoomOptionsDropdown != null && m_oZoomOptionsDropdown.Visible)
            {
                return;
            }
            if (!ServerConnectivity.IsConnected(false))
            {
                UserNotification.ShowMessage(NorvoNor.Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state);
                return;
            }
            m_hwndExcel = (IntPtr)NeonGlobals.excelApplication.Hwnd;
            if (m_oZoomOptionsDropdown == null)
            {
                m_oZoomOptionsDropdown = new ZoomOptionsForm();
            }
            // Must come before InitForm, because SetupLayout branches on this flag.
            m_oZoomOptionsDropdown.m_bZoomIn = bZoomIn;
            m_oZoomOptionsDropdown.m_rcRange = rcSource;
            m_oZoomOptionsDropdown.InitForm();
            m_oZoomOptionsDropdown.PositionAndSize();
            m_oZoomOptionsDropdown.Activate();
        }

        /// <summary>
        /// Does nothing while UI events are disabled. Otherwise it closes the popup and clears the
        /// shared instance, so later OnClick and IsOpen calls see no popup.
        /// </summary>
        private static void HideDropdown()
        {
            if (m_oZoomOptionsDropdown != null && !DisableUIEvents.IsDisableUIEvents())
            {
                m_oZoomOptionsDropdown.Close();
                m_oZoomOptionsDropdown = null;
                // The handle is used only when it is nonzero and the OS still reports it as a
                // window.
                if (NeonExtensions.NotNull(m_hwndExcel) && NorvoNor.Hooks.NativeMethods.IsWindow(m_hwndExcel))
                {
                    NorvoNor.Hooks.NativeMethods.SetForegroundWindow(m_hwndExcel);
                }
            }
        }

        public static bool IsOpen()
        {
            return NeonExtensions.NotNull(m_oZoomOptionsDropdown) && m_oZoomOptionsDropdown.Visible;
        }

        /// <summary>
        /// Makes the form look like a dropdown: it has no border, caption or taskbar entry.
        /// KeyPreview lets Escape reach OnKeyDown even when a child control has focus, and
        /// ResizeRedraw repaints the frame drawn in OnPaint.
        /// </summary>
        private void InitForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.Text = "";
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.KeyPreview = true;
            this.BackColor = NorvoNor.NeonGlobals.m_oRibbonDynamicDropdown.DropdownColor;

            SetupControls();
        }

        /// <summary>
        /// Adds the drop-shadow class style, since the borderless window has no frame of its own to
        /// set it apart.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                const int CS_DROPSHADOW = 0x00020000;

                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        /// <summary>
        /// Places the popup 3 px left of the anchor and 1 px below it, keeping the current size. If
        /// it would run past the screen's bottom, it is flipped above the anchor. Example: anchor
        /// Top 900, Bottom 920, popup height 200, working-area bottom 1040 gives a first top of 921
        /// and bottom of 1121; the offset moves the top to 900-200-2 = 698.
        /// </summary>
        private void PositionAndSize()
        {
            Point ptPopup = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);

            this.StartPosition = FormStartPosition.Manual;

            int nTotalBorderWidth = Width - ClientRectangle.Width;
            int nTotalBorderHeight = Height - ClientRectangle.Height;

            int nPopupTotalWidth = Bounds.Width;
            int nPopuptTotalHeight = Bounds.Height;

            // Calculate rectangle based on position & size
            Rectangle rcPopup = new Rectangle(ptPopup.X, ptPopup.Y, nPopupTotalWidth, nPopuptTotalHeight);

            Rectangle rcWorkingArea = Screen.FromPoint(ptPopup).WorkingArea;
            if (rcPopup.Bottom > rcWorkingArea.Bottom) { rcPopup.Offset(0, m_rcRange.Top - nPopuptTotalHeight - 2 - rcPopup.Top); }
            // When the right edge runs past the screen, the popup is shifted so its right edge is
            // at m_rcRange.Right + cGrip.
            if (rcPopup.Right > rcWorkingArea.Right) { rcPopup.Offset(m_rcRange.Right + cGrip - rcPopup.Right, 0); }

            Bounds = rcPopup;
            // Shown modeless, with an ExcelWndWrapper as owner, so this call returns at once.
            m_oZoomOptionsDropdown.Show(new ExcelWndWrapper(0));
        }

        /// <summary>
        /// Receives a click in screen coordinates; clicks inside the popup's bounds are ignored,
        /// and any other click while it is visible closes it.
        /// </summary>
        public static void OnClick(Point ptClickScreen)
        {
            if (m_oZoomOptionsDropdown != null && m_oZoomOptionsDropdown.Visible)
            {
                if (!m_oZoomOptionsDropdown.Bounds.Contains(ptClickScreen))
                {
                    HideDropdown();
                }
            }
        }

        private void ZoomOptions_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Applies common sizing to every preset button and combo. The Run button gets only a
        /// bottom margin, because it keeps its own bottom-right anchor. After that, the controls
        /// are placed into table layouts.
        /// </summary>
        private void SetupControls()
        {
            SetCtrlProps(m_btnRegularZoom);
            SetCtrlProps(m_btnZoomIn2Leaf);
            SetCtrlProps(m_btnZoomInAllLevels);
            SetCtrlProps(m_btnDataLeafs);
            SetCtrlProps(m_btnZoomOut);
            SetCtrlProps(m_comboZoomSymmetric);
            SetCtrlProps(m_comboZoomParentRetention);
            SetCtrlProps(m_comboZoomType);
            m_btnRun.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            m_btnRun.Margin = new Padding(0, 0, 0, GetLayoutMargin());

            SetupLayout();
        }

        // List items on combo & select the given item
        private void SetupCombo(ComboBox oComboBox, List<ZoomAttributes.Attributes> listItemTypes, ZoomAttributes.Attributes eSelectedItemType)
        {
            oComboBox.Visible = true;
            oComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            oComboBox.Items.Clear();
            oComboBox.Items.AddRange(listItemTypes.Select(eType => new ComboItem(eType)).ToArray());
            oComboBox.SelectedItem = new ComboItem(eSelectedItemType);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInCustom);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// ZoomInCustom sends the combo attributes through ZoomView. Every other option closes the
        /// popup and calls ZoominView or ZoomoutView, chosen by m_bZoomIn.
        /// </summary>
        private void Zoom(AdhocAnalysisApi.ZoomInOptions eZoomInOption)
        {
            if (eZoomInOption == AdhocAnalysisApi.ZoomInOptions.ZoomInCustom)
            {
                // Each combo's choice is used only while that combo is visible. Otherwise
                // TYPE_CHILDREN, PARENT_TOP and SYMMETRIC_TRUE are sent. The choices are read
                // before the popup closes, as the closed form's combos no longer hold them.
                ZoomAttributes.Attributes eType = m_comboZoomType.Visible ? ((ComboItem)m_comboZoomType.SelectedItem).ZoomAttribute : ZoomAttributes.Attributes.TYPE_CHILDREN;
                ZoomAttributes.Attributes eParent = m_comboZoomParentRetention.Visible ? ((ComboItem)m_comboZoomParentRetention.SelectedItem).ZoomAttribute : ZoomAttributes.Attributes.PARENT_TOP;
                ZoomAttributes.Attributes eSymmetric = m_comboZoomSymmetric.Visible ? ((ComboItem)m_comboZoomSymmetric.SelectedItem).ZoomAttribute : ZoomAttributes.Attributes.SYMMETRIC_TRUE;
                HideDropdown();

                // The direction attribute comes from m_bZoomIn, so the same Run button works for
                // both zoom in and zoom out.
                AdhocAnalysisApi.ZoomView(NeonGlobals.serverUrl,
                                            NeonGlobals.authToken,
                                            NeonGlobals.selectCellRow,
                                            NeonGlobals.selectCellColumn,
                                            m_bZoomIn ? ZoomAttributes.Attributes.DIRECTION_ZOOMIN : ZoomAttributes.Attributes.DIRECTION_ZOOMOUT,
                                            eType,
                                            eParent,
                                            eSymmetric,
                                            NeonGlobals.IsViewDesignerMode);
            } else
            {
                // The popup is closed before the server call, so it is already gone even if the
                // call throws; the exception then goes to the button handler's message.
                HideDropdown();

                if (m_bZoomIn)
                {
                    AdhocAnalysisApi.ZoominView(NeonGlobals.serverUrl,
                                                NeonGlobals.authToken,
                                                NeonGlobals.selectCellRow,
                                                NeonGlobals.selectCellColumn,
                                                eZoomInOption,
                                                NeonGlobals.IsViewDesignerMode);
                } else
                {
                    // The zoom-out branch does not pass eZoomInOption, so the preset value has no
                    // effect when zooming out.
                    AdhocAnalysisApi.ZoomoutView(NeonGlobals.serverUrl,
                                                 NeonGlobals.authToken,
                                                 NeonGlobals.selectCellRow,
                                                 NeonGlobals.selectCellColumn,
                                                 NeonGlobals.IsViewDesignerMode);
                }
            }
        }

        /// <summary>
        /// Only Escape is handled; it closes the popup the same way an outside click does.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Keys key = e.KeyCode;
                if (key == Keys.Escape)
                {
                    HideDropdown();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Draws a 1 px frame inset by one pixel inside the display area, since the borderless
        /// window has no edge of its own.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            Rectangle rect = DisplayRectangle;
            rect.Inflate(-1, -1);
            e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), rect);
        }

        private void RegularZoom_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInRegular);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void ZoomIn2Leaf_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInLeaf);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void ZoomInAllLevels_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInAll);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void DataLeafs_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInDataLeaf);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Passes ZoomInRegular, but this button is visible only in the zoom-out layout, where
        /// m_bZoomIn is false and Zoom calls ZoomoutView.
        /// </summary>
        private void ZoomOut_Click(object sender, EventArgs e)
        {
            try
            {
                Zoom(AdhocAnalysisApi.ZoomInOptions.ZoomInRegular);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Moves the designer-placed controls into table layouts. The main layout holds the presets
        /// in row 0 and the options group box in row 1, and the group box holds the options layout.
        /// Each layout has one full-width column, so its controls stack vertically.
        /// </summary>
        private void SetupLayout()
        {
            // Create main layout control (used to set margins around entire UI & to auto-size)
            m_layoutMain = new TableLayoutPanel();
            m_layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.Controls.Add(m_layoutMain);
            int nLayoutMargin = GetLayoutMargin();
            m_layoutMain.Location = new Point(nLayoutMargin, nLayoutMargin);
            m_layoutMain.Width = this.ClientRectangle.Width - 2 * nLayoutMargin;
            m_layoutMain.Height = this.ClientRectangle.Height - 2 * nLayoutMargin;
            m_layoutMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // Create presets layout (groups preset buttons together & auto-sizes)
            m_layoutPresets = new TableLayoutPanel();
            m_layoutMain.Controls.Add(m_layoutPresets, 0, 0);
            m_layoutPresets.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_layoutPresets.AutoSize = true;
            m_layoutPresets.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutPresets.Margin = new Padding(0);
            m_layoutPresets.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // Create Options group layout box
            m_groupOptions = new GroupBox();
            m_layoutMain.Controls.Add(m_groupOptions, 0, 1);
            m_groupOptions.Text = "Zoom Options:";
            m_groupOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_groupOptions.SetBounds(0, 0, 1, 1, BoundsSpecified.Size);   // Force size to reset, so group layout manager positions within correctly

            // Create Options layout (groups option parameters together & auto-sizes) within group box
            m_layoutOptions = new TableLayoutPanel();
            m_groupOptions.Controls.Add(m_layoutOptions);
            // Sets only X, Y and width: the options layout sits below the group caption (font
            // height plus margin), and AutoSize sets its height.
            m_layoutOptions.SetBounds(nLayoutMargin, m_groupOptions.Font.Height + nLayoutMargin, m_groupOptions.ClientRectangle.Width - 2 * nLayoutMargin, 0, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);
            m_layoutOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_layoutOptions.AutoSize = true;
            m_layoutOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutOptions.Margin = new Padding(0);
            m_layoutOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // For zoom in, the four presets and the type and parent combos are shown. The
            // symmetric combo is hidden, so Zoom always sends SYMMETRIC_TRUE.
            if (m_bZoomIn)
            {
                // Set visibility on controls not visible for zoom in
                m_btnZoomOut.Visible = false;

                // Add zoom levels to presets layout manager
                m_layoutPresets.Controls.Add(m_btnRegularZoom, 0, 0);
                m_layoutPresets.Controls.Add(m_btnZoomIn2Leaf, 0, 1);
                m_layoutPresets.Controls.Add(m_btnZoomInAllLevels, 0, 2);
                m_layoutPresets.Controls.Add(m_btnDataLeafs, 0, 3);

                // Add form controls to options layout manager
                m_layoutOptions.Controls.Add(m_comboZoomType, 0, 0);
                SetupCombo(m_comboZoomType, new List<ZoomAttributes.Attributes> { ZoomAttributes.Attributes.TYPE_CHILDREN, ZoomAttributes.Attributes.TYPE_DESCENDANTS, ZoomAttributes.Attributes.TYPE_LEAVES }, ZoomAttributes.Attributes.TYPE_CHILDREN);
                m_comboZoomSymmetric.Visible = false;
                m_layoutOptions.Controls.Add(m_comboZoomParentRetention, 0, 2);
                SetupCombo(m_comboZoomParentRetention, new List<ZoomAttributes.Attributes> { ZoomAttributes.Attributes.PARENT_TOP, ZoomAttributes.Attributes.PARENT_BOTTOM, ZoomAttributes.Attributes.PARENT_NONE }, ZoomAttributes.Attributes.PARENT_TOP);
                m_layoutOptions.Controls.Add(m_btnRun, 0, 3);
            } else
            {
                // Set visibility on controls not visible for zoom out
                m_btnRegularZoom.Visible = false;
                m_btnZoomIn2Leaf.Visible = false;
                m_btnZoomInAllLevels.Visible = false;
                m_btnDataLeafs.Visible = false;

                // Add zoom levels to presets layout manager
                m_layoutPresets.Controls.Add(m_btnZoomOut, 0, 0);

                // Add form controls to options layout manager
                m_layoutOptions.Controls.Add(m_comboZoomType, 0, 0);
                // For zoom out, only the type combo (parent or root) is shown; the hidden parent
                // and symmetric combos make Zoom send PARENT_TOP and SYMMETRIC_TRUE.
                SetupCombo(m_comboZoomType, new List<ZoomAttributes.Attributes> { ZoomAttributes.Attributes.TYPE_PARENT, ZoomAttributes.Attributes.TYPE_ROOT }, ZoomAttributes.Attributes.TYPE_PARENT);
                m_comboZoomSymmetric.Visible = false;
                m_comboZoomParentRetention.Visible = false;
                m_layoutOptions.Controls.Add(m_btnRun, 0, 2);
            }

            // Adjust group box size if necessary
            int nDeltaHeight = m_groupOptions.Height - m_layoutOptions.Height - m_layoutOptions.Bounds.Top;
            nDeltaHeight -= 4;  // Hack alert
            m_layoutMain.Height -= nDeltaHeight;
            this.Height -= nDeltaHeight;
        }

        /// <summary>
        /// Spacing unit tied to the font: a 13 px font height gives 13/1.5 = 8.67, which is cut to
        /// 8.
        /// </summary>
        private int GetLayoutMargin()
        {
            return (int)(Font.Height / 1.5);
        }

        /// <summary>
        /// Buttons get a left padding of half a margin, extra height of one margin, and the image
        /// placed before the text. Every control is anchored to fill its layout column, with one
        /// margin of space below.
        /// </summary>
        private void SetCtrlProps(Control oCtrl)
        {
            if (oCtrl is Button)
            {
                Button oButton = (Button)oCtrl;
                oButton.Padding = new Padding(GetLayoutMargin() / 2, oCtrl.Padding.Top, oCtrl.Padding.Right, oCtrl.Padding.Bottom);
                oButton.Height += GetLayoutMargin();
                oButton.TextImageRelation = TextImageRelation.ImageBeforeText;
                // Trim first, so the text always starts with exactly two spaces, whatever the
                // designer text held.
                oButton.Text = "  " + oButton.Text.Trim();    // Add leading space to avoid image/text overlap
            }
            oCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            oCtrl.Margin = new Padding(0, 0, 0, GetLayoutMargin());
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
        /// Wraps one zoom attribute for a combo. The displayed text comes from
        /// ZoomAttributes.getName, and equality and hash are based on the attribute, so SetupCombo
        /// can select an item with a new instance.
        /// </summary>
        private class ComboItem
        {
            private ZoomAttributes.Attributes m_eZoomAttribute;

            public ComboItem(ZoomAttributes.Attributes eZoomAttribute)
            {
                m_eZoomAttribute = eZoomAttribute;
            }

            public ZoomAttributes.Attributes ZoomAttribute
            {
                get { return m_eZoomAttribute; }
            }

            public override string ToString()
            {
                return ZoomAttributes.getName(m_eZoomAttribute).Item1;
            }

            public override bool Equals(object obj)
            {
                ComboItem oOther = obj as ComboItem;
                if (NeonExtensions.NotNull(oOther))
                {
                    return m_eZoomAttribute == oOther.m_eZoomAttribute;
                }
                // Anything that is not a ComboItem falls back to the default reference equality.
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return m_eZoomAttribute.GetHashCode();
            }
        }
    }
}
