/*
 * Shows a modeless progress window with a marquee bar, a summary line, an optional cancel button
 * and an optional expandable details panel. The constructor only stores callbacks and settings.
 * Load builds the layout and then runs the initialization callback from a finally block, so the
 * callback runs even if setup threw. Callers on other threads go through InvokeEx: summary and
 * details updates are posted asynchronously, while hiding, cancel reset and position reads wait
 * for the form's thread. A static hide flag is shared by every instance and is read by Load and
 * Deactivate. SetLayout stacks the controls top-down and is rerun on resize, on cancel, when
 * details are toggled and when the form is shown again.
 */
using NorvoNor.Hooks;
using NorvoNor.Properties;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;

namespace NorvoNor
{
    public partial class ProgressBar : Form
    {
        /// <summary>
        /// Run on the form's thread after the cancel button has switched to its cancelling state.
        /// </summary>
        Action m_OnCancel;
        /// <summary>
        /// Run at the end of Load whether or not setup succeeded.
        /// </summary>
        Action m_oOnInitialized;

        string m_sCaption;
        bool m_bNotCancellable;
        /// <summary>
        /// When false, the details button and panel are never created.
        /// </summary>
        bool m_bShowDetails;

        /// <summary>
        /// Whether the details panel is currently expanded; only meaningful when details are
        /// enabled.
        /// </summary>
        bool m_bDetailsShown;

        ProgressDetails m_ctrlDetails;
        Button m_btnDetails;

        /// <summary>
        /// Window that gets the foreground back when the user closes this form.
        /// </summary>
        IntPtr m_hwndExcel = IntPtr.Zero;

        /// <summary>
        /// Seeds the details panel when the form loads.
        /// </summary>
        WorksheetDetails m_listLatestDetails;

        /// <summary>
        /// Spacing in pixels; half of it is used above the label and between the label and the bar.
        /// </summary>
        const int m_iControlGap = 8;
        /// <summary>
        /// Normal marquee speed; cancelling switches it to 90.
        /// </summary>
        const int m_iProgressSpeed = 30;

        public ProgressBar(Action OnCancel, Action OnInitialized, bool bNotCancellable, bool bShowDetails, string sCaption, WorksheetDetails listLatestDetails, IntPtr hwndExcel)
        {
            m_OnCancel = OnCancel;
            m_oOnInitialized = OnInitialized;
            m_bNotCancellable = bNotCancellable;
            m_bShowDetails = bShowDetails;
            m_sCaption = sCaption;
            m_listLatestDetails = listLatestDetails;
            m_hwndExcel = hwndExcel;

            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            InitializeComponent();
        }

        private void ProgressBar_Load(object sender, EventArgs e)
        {
            try
            {
                SetBorder();

                this.ShowIcon = false;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                this.Text = m_sCaption;

                labelSummary.AutoEllipsis = true;
                labelSummary.TextAlign = ContentAlignment.MiddleLeft;

                string sSummary = Progress.GetLastSummary();
                labelSummary.Text = string.IsNullOrEmpty(sSummary) ? Resources.Progress_Summary_Default : sSummary;

                // Overrides the designer anchors because SetLayout positions every control by
                // hand.
                btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                btnCancel.Dock = DockStyle.None;
                btnCancel.AutoEllipsis = false;
                Padding pdnew = btnCancel.Padding;
                pdnew.Right = pdnew.Left = 10;
                btnCancel.Padding = pdnew;

                SetupCancelButton(false);

                progBar.Style = ProgressBarStyle.Marquee;
                progBar.MarqueeAnimationSpeed = m_iProgressSpeed;

                SetupDetails();

                // True sets the width to 450 and fits the height to the content.
                SetLayout(true);

                // A hide requested before this form loaded is honoured by starting minimized and
                // hiding once the dispatcher runs the deferred call.
                if (m_bHide)
                {
                    this.WindowState = FormWindowState.Minimized;
                    Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                    {
                        Hide(true, true);
                    });
                }
            }
            catch { }
            finally
            {
                try
                {
                    // Any exception from the initialization callback is swallowed as well.
                    this.Invoke(m_oOnInitialized);
                }
                catch { }
            }
        }

        private void SetBorder()
        {
            // The form is resizable only while the details panel is open, so the panel can grow.
            this.FormBorderStyle = m_bShowDetails && m_bDetailsShown ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
        }

        private void SetupDetails()
        {
            if (!m_bShowDetails)
            {
                return;
            }

            // The panel always starts collapsed.
            m_bDetailsShown = false;

            m_ctrlDetails = new ProgressDetails();
            m_ctrlDetails.Parent = this;
            m_ctrlDetails.Visible = false;
            m_ctrlDetails.OnParentLoad(m_listLatestDetails);

            m_btnDetails = new Button();

            m_btnDetails.Text = Resources.Progress_Label_Details;
            SetDetailsButtonImage(false);
            m_btnDetails.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnDetails.TextImageRelation = TextImageRelation.ImageBeforeText;
            m_btnDetails.TextAlign = ContentAlignment.MiddleRight;
            m_btnDetails.AutoSize = true;
            m_btnDetails.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_btnDetails.Padding = new Padding(0, 0, 0, 2);

            Controls.Add(m_btnDetails);
            m_btnDetails.Click += btnDetails_Click;
            m_btnDetails.Visible = true;

            m_btnDetails.MouseEnter += (sender, e) => { SetDetailsButtonImage(true); };
            m_btnDetails.MouseLeave += (sender, e) => { SetDetailsButtonImage(false); };
        }

        /// <summary>
        /// Picks one of four images from expanded/collapsed state and hover, and swaps the button
        /// text to match.
        /// </summary>
        void SetDetailsButtonImage(bool bHover)
        {
            Image imgIcon = m_bDetailsShown ? Resources.progressDetailsOn : Resources.progressDetailsOff;

            if (bHover)
            {
                imgIcon = m_bDetailsShown ? Resources.progressDetailsOnHover : Resources.progressDetailsOffHover;
            }

            m_btnDetails.Image = imgIcon;
            m_btnDetails.Text = m_bDetailsShown ? Resources.ProgressDetails_Button_LessDetails : Resources.ProgressDetails_Button_MoreDetails;
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // The state is flipped before ShowDetails reads it; focus moves to the panel only when
            // it opens.
            m_bDetailsShown = !m_bDetailsShown;

            this.ShowDetails();

            if (m_bDetailsShown)
            {
                m_ctrlDetails.Focus();
            }
        }

        private void ShowDetails()
        {
            // Hover is true because the mouse is over the button when it is clicked.
            SetDetailsButtonImage(true);

            SetBorder();

            m_ctrlDetails.Visible = m_bDetailsShown;

            // Default size recomputes the height, adding or removing the panel's 200 pixels.
            SetLayout(true);
        }

        /// <summary>
        /// With the 8-pixel gap, the label sits at y=4, the bar at label.Bottom+4 and the button
        /// row at bar.Bottom+8. Without default sizing the form keeps its size and only the details
        /// panel stretches.
        /// </summary>
        private void SetLayout(bool bSetDefaultSize)
        {
            if (bSetDefaultSize)
            {
                this.Width = 450;
            }

            int iContentWidth = this.ClientSize.Width;
            // Border and caption height, added back when the form height is set from the
            // client-side iY.
            int iHeightGap = this.Height - this.ClientSize.Height;

            int iY = m_iControlGap/2;

            labelSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            labelSummary.Dock = DockStyle.None;
            // Height is left out of the specified bounds, so the value 0 is ignored and the label
            // keeps its height.
            labelSummary.SetBounds(m_iControlGap, iY, iContentWidth - (2 * m_iControlGap), 0, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);

            iY = labelSummary.Bottom + m_iControlGap/2;

            progBar.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            progBar.Dock = DockStyle.None;
            progBar.SetBounds(m_iControlGap, iY, iContentWidth - (2 * m_iControlGap), 0, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);

            iY = progBar.Bottom + m_iControlGap;

            if (m_bNotCancellable)
            {
                btnCancel.Visible = false;
            }
            else
            {
                btnCancel.Visible = true;

                btnCancel.Width = btnCancel.PreferredSize.Width;
                // Right-aligned; only the location is applied after the width is sized to fit the
                // text.
                btnCancel.SetBounds(iContentWidth - m_iControlGap - btnCancel.Width, iY, 0, 0, BoundsSpecified.Location);

                iY = btnCancel.Bottom + m_iControlGap;
            }

            if (m_bShowDetails && NeonExtensions.NotNull(m_btnDetails))
            {
                m_btnDetails.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                m_btnDetails.Dock = DockStyle.None;
                // Uses the bar's bottom rather than iY, because iY may already be past the cancel
                // button, keeping both buttons on one row.
                m_btnDetails.SetBounds(m_iControlGap, progBar.Bottom + m_iControlGap, m_btnDetails.PreferredSize.Width, m_btnDetails.PreferredSize.Height);

                if (!m_bNotCancellable)
                {
                    // Matches the cancel button to the details button so the row lines up.
                    btnCancel.Height = m_btnDetails.Height;
                }

                iY = m_btnDetails.Bottom + m_iControlGap;

                if (m_bDetailsShown)
                {
                    m_ctrlDetails.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    m_ctrlDetails.Dock = DockStyle.None;

                    int iHeight = 200;

                    if (!bSetDefaultSize)
                    {
                        // Fills the remaining client height; for example a client height of 400
                        // with iY at 100 gives 400 - 8 - 100 = 292.
                        iHeight = this.ClientSize.Height - m_iControlGap - iY;
                    }

                    m_ctrlDetails.SetBounds(m_iControlGap, iY, iContentWidth - (2 * m_iControlGap), iHeight);

                    iY = m_ctrlDetails.Bottom + m_iControlGap;
                }
            }

            if (bSetDefaultSize)
            {
                // Otherwise the user-chosen height is kept.
                this.Height = iHeightGap + iY;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The cancelling text and marquee change are applied before the callback runs.
            OnCancelled(true);

            this.Invoke(m_OnCancel);
        }

        void OnCancelled(bool bCancel)
        {
            SetupCancelButton(bCancel);

            progBar.MarqueeAnimationSpeed = bCancel ? 90 : m_iProgressSpeed;

            // False keeps the current size, but the cancel button is re-measured for its new text.
            SetLayout(false);
        }

        private void SetupCancelButton(bool bCancel)
        {
            btnCancel.Text = bCancel ? Resources.Progress_Button_Cancelling : Resources.Progress_Button_Cancel;
        }

        public void CloseForm()
        {
            try
            {
                // Any exception from marshalling or closing is swallowed.
                InvokeEx(() =>
                {
                    this.Close();
                });
            }
            catch { }
        }

        private void ProgressBar_Deactivate(object sender, EventArgs e)
        {
            // While hidden the form must not pull itself back to the front.
            if (m_bHide)
            {
                return;
            }

            // If focus has moved to no window or to another window of this process, the form
            // reactivates itself; windows of other processes keep focus.
            IntPtr hwndForeground = NativeMethods.GetForegroundWindow();

            if (hwndForeground == IntPtr.Zero)
            {
                PostActivateWindow();
                return;
            }

            uint uiProcess = 0;

            NativeMethods.GetWindowThreadProcessId(hwndForeground, out uiProcess);

            if (uiProcess == (long)Process.GetCurrentProcess().Id)
            {
                PostActivateWindow();
            }
        }

        public void PostActivateWindow()
        {
            Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                Activate();
            });
        }

        /// <summary>
        /// Runs the action directly on the form's thread; otherwise async posts with BeginInvoke
        /// and returns at once, and sync blocks until the action finishes.
        /// </summary>
        public void InvokeEx(Action oAction, bool bAsync = false)
        {
            if (InvokeRequired)
            {
                if (bAsync)
                {
                    BeginInvoke(oAction);
                }
                else
                {
                    this.Invoke(oAction);
                }
            }
            else
            {
                oAction.Invoke();
            }
        }

        public void UpdateSummary(string sSummary)
        {
            // Posted asynchronously so the calling thread does not wait for the UI.
            InvokeEx(() =>
            {
                labelSummary.Text = sSummary;
            }, true);
        }

        /// <summary>
        /// Static, so a hide request also applies to a form that has not loaded yet.
        /// </summary>
        static bool m_bHide = false;
        internal static void Hide(bool bHide, ProgressBar oForm)
        {   
            // Stored before marshalling so a form that loads later still picks it up.
            m_bHide = bHide;

            if (NeonExtensions.NotNull(oForm))
            {
                oForm.InvokeEx(() =>
                {
                    // Forms not yet created are skipped; their Load reads the flag instead.
                    if (oForm.Created)
                    {
                        oForm.Hide(bHide, false);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Showing re-lays out first and restores a window that Load minimized.
        /// </summary>
        void Hide(bool bHide, bool bSetDefaultSize)
        {
            if (bHide)
            {
                base.Hide();
            }
            else
            {
                SetLayout(bSetDefaultSize);
                base.Show();

                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }
            }
        }

        /// <summary>
        /// Returns the cancel button text and marquee speed to their normal state.
        /// </summary>
        internal static void ResetCancelled(ProgressBar oForm)
        {
            if (NeonExtensions.NotNull(oForm))
            {
                oForm.InvokeEx(() =>
                {
                    if (oForm.Created)
                    {
                        oForm.OnCancelled(false);
                    }
                }, false);
            }
        }

        internal void UpdateDetails(WorksheetDetails listDetails)
        {
            InvokeEx(() =>
            {
                // The details control exists only when details were enabled.
                if (NeonExtensions.NotNull(m_ctrlDetails) && m_ctrlDetails.Created)
                {
                    m_ctrlDetails.UpdateDetails(listDetails);
                }
            }, true);
        }

        private void ProgressBar_Resize(object sender, EventArgs e)
        {
            // Layout on resize runs only after the form is created; Load does the first layout
            // itself.
            if (this.Created)
            {
                SetLayout(false);
            }
        }

        private void ProgressBar_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only a user close hands the foreground back, and only if the stored handle still
            // names a window.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (NeonExtensions.NotNull(m_hwndExcel) && NativeMethods.IsWindow(m_hwndExcel))
                {
                    NativeMethods.SetForegroundWindow(m_hwndExcel);
                }
            }
        }

        internal Rectangle GetPosition()
        {
            Rectangle rcDesktopPosition = new Rectangle();

            // Synchronous, so the bounds are captured before the method returns.
            InvokeEx(() =>
            {
                rcDesktopPosition = this.DesktopBounds;
            });

            return rcDesktopPosition;
        }
    }
}
