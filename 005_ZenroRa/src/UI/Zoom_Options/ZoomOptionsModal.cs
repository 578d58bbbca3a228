using ZenroRa.UI.Zoom_Options;
using ZenroRa.UiApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvoNor;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroRa.UI.Zoom_Options
{
    /// <summary>
    /// Opens form that allows the user to specify "Zoom In" options and zoom
    /// applies the "Zoom In" operation with the selected options.
    /// </summary>
    public partial class ZoomOptionsModal : Form
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ZoomOptionsModal()
       {
            InitializeComponent();

            ShowInTaskbar = false;
            // Lets Escape reach the form's KeyDown handler even while a button or radio has focus.
            KeyPreview = true;
            ShowIcon = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            // Center form in it's parent window
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Prepares the state of the form before it's initially displayed
        /// </summary>
        private void ZoomOptionsModal_Load(object sender,  EventArgs e)
        {
            m_layoutMain.Padding = new Padding(4, 8, 4, 0);
            SetupRadioGroupBox(m_groupHierarchy, this.m_radioHierarchyChildren);
            SetupRadioGroupBox(m_groupParentRetention, this.m_radioParentTop);
            SetupRadioGroupBox(m_groupExpansion, this.m_radioExpansionSymmetric);

            // Hide the expansion group and shrink the form accordingly
            m_groupExpansion.Visible = false;
            // Hiding the group lets the auto-sized layout shrink, so this must stay after the
            // Visible change. The buttons are anchored to the bottom and move up with the form.
            // The form loses the gap between the layout's bottom and the Zoom button, less the
            // layout's top offset. Example: Zoom at 307, layout top 12 and bottom 220 gives 307 -
            // 220 - 12 = 75 pixels removed.
            this.Height -= m_btnZoom.Top - m_layoutMain.Bottom - m_layoutMain.Top;
        }

        /// <summary>
        /// Setup layout for given group box and default radio button
        /// </summary>
        /// <param name="groupBox">The group box to be configured</param>
        /// <param name="radioDefault">The radio button checked by default</param>
        private void SetupRadioGroupBox(GroupBox groupBox, RadioButton radioDefault)
        {
            groupBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            groupBox.AutoSize = true;
            groupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The left padding indents the radios beneath the group caption.
            groupBox.Padding = new Padding(13, 0, 0, 0);
            groupBox.Margin = new Padding(0);
            
            // Radios in one group box exclude each other, so this leaves exactly one checked per
            // group. The getters' fallbacks then apply only if that changes.
            radioDefault.Checked = true;
        }

        /// <summary>
        /// Gets the margin to be applied to layout to ensure proper alignment with all controls
        /// </summary>
        private int GetLayoutMargin()
        {
            // Truncates toward zero; a 13 pixel font gives 13 / 1.5 = 8.67, so 8.
            return (int)(Font.Height / 1.5);
        }

        /// <summary>
        /// Static interface function to display form as model
        /// </summary>
        static public void Display()
        {
            // Show this as modal (need reference so we can know how this was closed)
            ZoomOptionsModal childForm = new ZoomOptionsModal();
            // Blocks until the dialog closes through Zoom, Cancel or Escape.
            childForm.ShowDialog();
        }

#region Events
        /// <summary>
        /// Cancel button press
        /// </summary>
        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Zoom button press
        /// </summary>
        private void m_btnZoom_Click(object sender, EventArgs e)
        {
            // Only errors raised while reading options or queuing the call land here, and then the
            // dialog stays open. ZoomView itself runs later on the dispatcher, outside this try.
            try
            {
                Zoom();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex, null, false);
            }
        }
#endregion
#region Helpers
        /// <summary>
        /// Execute zoom in action
        /// </summary>
        private void Zoom()
        {
            // Get selected zoom in tye hierarchy and parent retention
            ZoomAttributes.Attributes eHierarchy = GetSelectedHierarchy();
            ZoomAttributes.Attributes eParent = GetSelectedParent();
            // The expansion group is hidden in Load, so this stays at its Load default, symmetric.
            ZoomAttributes.Attributes eSymmetric = GetSelectedSymmetric();

            // Zoom
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued
            (
                () => AdhocAnalysisApi.ZoomView(
                    NeonGlobals.serverUrl,
                    NeonGlobals.authToken,
                    NeonGlobals.selectCellRow,
                    NeonGlobals.selectCellColumn,
                    ZoomAttributes.Attributes.DIRECTION_ZOOMIN,
                    eHierarchy,
                    eParent,
                    eSymmetric,
                    NeonGlobals.IsViewDesignerMode
                )
            );

            // InvokeQueued only queues the call, so the dialog closes before the zoom request runs.
            Close();
        }

        /// <summary>
        /// Returns zoom attribute for currently selected zoom in hierarchy option
        /// </summary>
        private ZoomAttributes.Attributes GetSelectedHierarchy()
        {
            ZoomAttributes.Attributes eSelection = ZoomAttributes.Attributes.TYPE_CHILDREN;

            if (m_radioHierarchyChildren.Checked)
            {
                eSelection = ZoomAttributes.Attributes.TYPE_CHILDREN;
            }
            else if (m_radioHierarchyDescendents.Checked)
            {
                eSelection = ZoomAttributes.Attributes.TYPE_DESCENDANTS;
            }
            else if (m_radioHierarchyLeaves.Checked)
            {
                eSelection = ZoomAttributes.Attributes.TYPE_LEAVES;
            }

            return eSelection;
        }

        /// <summary>
        /// Returns zoom attribute for currently selected retain parent option
        /// </summary>
        private ZoomAttributes.Attributes GetSelectedParent()
        {
            // If nothing is checked this falls back to Bottom, while Load checks Top.
            ZoomAttributes.Attributes eSelection = ZoomAttributes.Attributes.PARENT_BOTTOM;

            if (m_radioParentBottom.Checked)
            {
                eSelection = ZoomAttributes.Attributes.PARENT_BOTTOM;
            }
            else if (m_radioParentTop.Checked)
            {
                eSelection = ZoomAttributes.Attributes.PARENT_TOP;
            }
            else if (m_radioParentNone.Checked)
            {
                eSelection = ZoomAttributes.Attributes.PARENT_NONE;
            }

            return eSelection;
        }


        /// <summary>
        /// Returns zoom attribute for currently selected expansion option
        /// </summary>
        private ZoomAttributes.Attributes GetSelectedSymmetric()
        {
            ZoomAttributes.Attributes eSelection = ZoomAttributes.Attributes.SYMMETRIC_TRUE;

            if (m_radioExpansionSymmetric.Checked)
            {
                eSelection = ZoomAttributes.Attributes.SYMMETRIC_TRUE;
            }
            else if (m_radioExpansionAsymmetric.Checked)
            {
                eSelection = ZoomAttributes.Attributes.SYMMETRIC_FALSE;
            }

            return eSelection;
        }

        /// <summary>
        /// Window keyboard input intervention
        /// </summary>
        private void ZoomOptionsModal_KeyDown(object sender, KeyEventArgs e)
        {
            Keys eKeyData = e.KeyCode;
            // Only Escape is handled; every other key passes through unchanged.
            switch (eKeyData)
            {
                case Keys.Escape:
                {
                    Close();
                    break;
                }
                default:
                    break;
            }
        }
#endregion

#region DesignerCode
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
#endregion
    }
}
