/*
 * Opens, positions and closes the picker. DisplayDropdown is the static entry point: it keeps one
 * instance in m_oMemberSelector and ignores a second request while that one is visible. It decides
 * single or multi-select from the dimension's properties and copies the caller's arguments and
 * callbacks into the instance. It then calls ResetData, which sets up the search box and starts
 * InitTreeCtrl, and PositionAndSize, which places the form by the source rectangle and shows it.
 * HideDropdown stops pending work, reports the outcome and drops the instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor.UiApi;
using ExcelShared;
using System.Linq;
using NorvoNor.Hooks;
using System.Windows.Threading;

namespace NorvoNor
{
    public partial class MemberSelectorTreeDlg : Form
    {
        /// <summary>
        /// Read on each use; the constructor refreshes the global from the saved options whenever a
        /// dialog is built.
        /// </summary>
        public bool EnableNewSearch => NeonGlobals.NewPOVFilterEnabled;

        public bool IsMultiSelect => m_bMultiSelect;

        /// <summary>
        /// True only while an instance exists and its window has been created.
        /// </summary>
        public static bool IsOpen()
        {
            return m_oMemberSelector != null && m_oMemberSelector.Created;
        }

        /// <summary>
        /// Closes the picker when a click at this screen point falls outside it. The click is
        /// ignored while UI events are disabled or the context menu is open, since a click on a
        /// menu item can land outside the form's bounds.
        /// </summary>
        public static void OnClick(Point ptClickScreen)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }
            if (m_oMemberSelector != null && m_oMemberSelector.Visible && !m_oMemberSelector.m_contextMenu.Visible)
            {
                if (!m_oMemberSelector.Bounds.Contains(ptClickScreen))
                {
                    HideDropdown(false);
                }
            }
        }

        public static void DisplayDropdown(string sModel,
                                           string sDimension,
                                           string sSelectedMember,
                                           string sDisplayOption,
                                           Rectangle rcSource,
                                           SubVarDisplay eSubVarDisplay,
                                           OnMemberSelected fnOnMemberSelected,
                                           OnClosed fnOnClosed,
                                           string sFilterHierarchy = "",
                                           bool bOfficeMainWndParent = false,
                                           bool bAllowMultiselect = false,
                                           List<SelectedMember> listSelectedMembers = null,
                                           OnMembersSelected fnOnMembersSelected = null,
                                           OnMemberSelectedAlt fnOnMembersSelectedAlt = null,
                                           OnInitialMemberSelected fnOnInitMemberSelected = null,
                                           bool bIncludeDisplayCode = false)
        {
            if (!NeonGlobals.IsApplicationReady())
            {
                return;
            }

            // A request while the picker is visible is ignored, leaving the first caller's
            // settings and callbacks in place.
            if (m_oMemberSelector != null && m_oMemberSelector.Visible)
            {
                return; //already open
            }

            if (!ServerConnectivity.IsConnected())
            {
                UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state);
                return;
            }

            if (m_oMemberSelector == null)
            {
                m_oMemberSelector = new MemberSelectorTreeDlg();
            }

            // The defaults are single-select with a maximum of 1. Multi-select needs both the
            // caller's permission and the dimension's allowMultiselect. It then turns display
            // codes off, takes the maximum from the server, and turns a lone member text into a
            // list entry with an empty root id ("M1" with no list gives [("M1", "")]).
            m_oMemberSelector.m_bMultiSelect = false;
            m_oMemberSelector.m_iMaxSelectionCount = 1;
            if (bAllowMultiselect)
            {
                MemberSelectionApi.DimensionPropertiesResponse oResp = MemberSelectionApi.GetDimensionProperties(sModel, sDimension);
                if (oResp.allowMultiselect)
                {
                    bIncludeDisplayCode = false;
                    m_oMemberSelector.m_bMultiSelect = true;
                    m_oMemberSelector.m_iMaxSelectionCount = oResp.maxMultiselectCount;
                    if (listSelectedMembers.IsNull() || listSelectedMembers.Count == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(sSelectedMember))
                        {
                            listSelectedMembers = new List<SelectedMember>();
                            listSelectedMembers.Add(new SelectedMember(sSelectedMember, ""));
                        }
                    }
                }
            }

            m_oMemberSelector.m_sModel = sModel;
            m_oMemberSelector.m_sDimension = sDimension;
            m_oMemberSelector.m_sSelectedMember = sSelectedMember.NotNull() ? sSelectedMember : string.Empty;
            m_oMemberSelector.m_listSelectedMembers = listSelectedMembers.NotNull() ? listSelectedMembers : new List<SelectedMember>();
            m_oMemberSelector.m_fnOnInitMemberSelected = fnOnInitMemberSelected;

            // Consulted only when there is member text and no list entry yet; in multi-select the
            // lone text has already become an entry, so this applies to single-select.
            if (!string.IsNullOrEmpty(sSelectedMember) && m_oMemberSelector.m_listSelectedMembers.Count == 0 && fnOnInitMemberSelected != null)
            {
                SelectedMember oSelectedItem = fnOnInitMemberSelected(sSelectedMember);
                if (oSelectedItem != null)
                {
                    m_oMemberSelector.m_listSelectedMembers.Add(oSelectedItem);
                }
            }

            m_oMemberSelector.m_sDisplayOption = sDisplayOption;
            if (string.IsNullOrEmpty(m_oMemberSelector.m_sDisplayOption))
            {
                // An empty display option falls back to the default display string from
                // UiDataPoint.
                m_oMemberSelector.m_sDisplayOption = UiDataPoint.GetDisplayString(true);
            }
            m_oMemberSelector.m_sFilterHierarchy = sFilterHierarchy;
            m_oMemberSelector.m_rcRange = rcSource;
            m_oMemberSelector.m_eSubVarDisplay = eSubVarDisplay;
            m_oMemberSelector.m_fnOnMemberSelected = fnOnMemberSelected;
            m_oMemberSelector.m_fnOnMembersSelected = fnOnMembersSelected;
            m_oMemberSelector.m_fnOnMemberSelectedAlt = fnOnMembersSelectedAlt;
            m_oMemberSelector.m_fnOnClosed = fnOnClosed;
            m_oMemberSelector.m_bOfficeMainWndParent = bOfficeMainWndParent;
            m_oMemberSelector.m_bIncludeDisplayCode = bIncludeDisplayCode;

            // The fields are set before ResetData because InitTreeCtrl reads them; PositionAndSize
            // shows the form.
            m_oMemberSelector.ResetData();
            m_oMemberSelector.PositionAndSize();

            AppWndWrapper.ActivateForm(m_oMemberSelector);
        }

        /// <summary>
        /// Stops the initial and background work, reports whether a member was chosen, closes the
        /// form and drops the static reference, so the next DisplayDropdown builds a new dialog.
        /// Does nothing when no dialog exists.
        /// </summary>
        private static void HideDropdown(bool bMemberSelected)
        {
            if (m_oMemberSelector != null)
            {
                m_oMemberSelector.StopInitialSelection();
                m_oMemberSelector.StopBackgroundSearch();
                if (m_oMemberSelector.m_fnOnClosed.NotNull())
                {
                    m_oMemberSelector.m_fnOnClosed(bMemberSelected);
                }
                m_oMemberSelector.Close();
                m_oMemberSelector = null;
            }
        }

        /// <summary>
        /// Aborts and clears the initial search list and the ancestor-fetch list, each only if
        /// present.
        /// </summary>
        private void StopInitialSelection()
        {
            if (m_listInitialSelectResults.NotNull())
            {
                m_listInitialSelectResults.Abort();
                m_listInitialSelectResults = null;
            }
            if (m_listInitialExpandResults.NotNull())
            {
                m_listInitialExpandResults.Abort();
                m_listInitialExpandResults = null;
            }
        }

        /// <summary>
        /// Places the form 3 pixels left of and 1 pixel below the source. The width is the larger
        /// of the source width and the tree's preferred width plus margins; the height is the
        /// smaller of 300 and the stacked preferred heights. A remembered size replaces both.
        /// Example: a source 20 high with its top at 600, a height of 300, and a work area ending
        /// at 800 put the bottom at 921, which is too low, so the form moves to top 298, ending 2
        /// pixels above the source.
        /// </summary>
        private void PositionAndSize()
        {
            Rectangle rcPosition;

            // Position to under source rectangle (normally cell)
            Point ptUpperLeft = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);

            this.StartPosition = FormStartPosition.Manual;

            Size treePreferred = new Size(this.treeMembers.PreferredSize.Width, this.treeMembers.PreferredSize.Height);
            int minWidth = Math.Max(m_rcRange.Width, ciMargin + treePreferred.Width + ciMargin);
            int minHeight = Math.Min(300, ciMargin + textSearch.Height + treePreferred.Height + ciMargin + ciMargin);
            if (!m_rcLastBounds.IsEmpty)
            {
                minWidth = m_rcLastBounds.Width;
                minHeight = m_rcLastBounds.Height;
            }

            rcPosition = new Rectangle(ptUpperLeft.X,
                                       ptUpperLeft.Y,
                                       minWidth,
                                       minHeight);

            // Locate wrt the screen, not the parent form
            Rectangle rcScreen = Screen.FromPoint(ptUpperLeft).WorkingArea;

            // Adjust vertical
            if (rcPosition.Bottom > rcScreen.Bottom)
            {
                // out of bottom of screen, relocate above
                rcPosition.Offset(0, m_rcRange.Top - minHeight - 2 - rcPosition.Top);
            }

            // beyond right of screen
            if (rcPosition.Right > rcScreen.Right)
            {
                // When the form is too far right, its right edge moves to the source's right edge
                // plus the grip width: a source ending at 1900 puts it at 1916.
                rcPosition.Offset(m_rcRange.Right + cGrip - rcPosition.Right, 0);
            }

            this.Bounds = rcPosition;

            m_oMemberSelector.Show(new AppWndWrapper((long)0));
        }
        string m_sSelectedMember = "";
        List<SelectedMember> m_listSelectedMembers = new List<SelectedMember>();
        /// <summary>
        /// Replaced on every open by DisplayDropdown, so this initial value is not what limits a
        /// selection.
        /// </summary>
        int m_iMaxSelectionCount = 20;
        string m_sModel = "";
        string m_sDimension = "";
        string m_sDisplayOption = "";
        string m_sFilterHierarchy = "";
        string m_sSearchCueBanner = Properties.Resources.MemberSelectorTreeDlg_m_sSearchCueBanner_Search;

        //ctor
        public MemberSelectorTreeDlg()
        {
            InitializeComponent();

            // The form has no border or title bar; the hit-testing in WndProc and the painted grip
            // provide resizing.
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            ShowInTaskbar = false;

            this.Text = "";
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            this.KeyPreview = true;

            treeMembers.ShowLines = false;
            treeMembers.ShowPlusMinus = true;
            treeMembers.HideSelection = false;
            treeMembers.DrawMode = TreeViewDrawMode.Normal;
            treeMembers.FullRowSelect = true;
            // Clicking anywhere on a row, with either button, selects that node, so the context
            // menu acts on the node clicked.
            treeMembers.NodeMouseClick += (object sender, TreeNodeMouseClickEventArgs e) =>
            {
                treeMembers.SelectedNode = e.Node;
            };

            this.Visible = false;

            NeonGlobals.NewPOVFilterEnabled = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.NewPOVFilterEnabled) == "True";
        }

        /// <summary>
        /// Called on every open. The search box buttons are created before textSearch.Clear because
        /// the TextChanged handler touches the clear button. The cue banner names the dimension
        /// and, with wParam 1, stays visible while the box has focus. Clearing m_sLastSearch makes
        /// the first search run even for text seen before.
        /// </summary>
        void ResetData()
        {
            m_sLastSearch = null;
            this.KeyPreview = true;

            ConfigureSearchBox();

            NativeMethods.SetWindowTheme(treeMembers.Handle, "explorer", null);

            textSearch.Clear();
            m_sSearchCueBanner = string.Format(Properties.Resources.MemberSelectorTreeDlg_ResetData_Search__0__dimension, m_sDimension);
            NativeMethods.SendMessage(textSearch.Handle, NativeMethods.WindowsMessagesEnum.EM_SETCUEBANNER, (IntPtr)1, m_sSearchCueBanner);

            m_labelSelection.Text = "";
            m_labelSelection.TextAlign = ContentAlignment.MiddleLeft;
            m_labelSelection.AutoSize = true;
            m_labelSelection.Visible = IsMultiSelect;

            InitTreeCtrl();
        }

        /// <summary>
        /// Returns the member info stored in the node's Tag, variable info included, or null for
        /// untagged nodes such as the loading placeholders.
        /// </summary>
        private MemberTreeItemInfo GetTreeItemInfo(TreeNode oNode)
        {
            if (oNode.Tag != null && oNode.Tag is MemberTreeItemInfo)
            {
                return (MemberTreeItemInfo)oNode.Tag;
            }
            return null;
        }
    }
}
