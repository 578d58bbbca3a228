/*
 * Shows a repository browser as one shared form, either as a borderless dropdown placed under a
 * screen rectangle or as a modal save or upload dialog with a name box and an optional folder
 * picker. The static Display methods configure that instance. InitForm sets its look, and
 * InitTreeCtrl loads the root level through an AsyncCache whose getter calls RepositoryApi, then
 * finds the requested item and walks its lineage down the tree to select it. Child nodes load
 * lazily on expand, and text in the search box runs a background name search whose hits can be
 * stepped through. Context menu actions, drag and drop and Add Folder call RepositoryApi and then
 * repopulate the affected nodes with the cache bypassed, while HideDropdown ends a session by
 * calling OnClosed, closing the form and clearing the shared instance.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using NorvoNor.Hooks;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

namespace NorvoNor
{
    /// <summary>
    /// The static members act on one shared instance held in m_oRepositoryBrowser; a new instance
    /// is created whenever that field is null, which HideDropdown arranges after each close.
    /// </summary>
    public class RepositoryBrowserDlg : Form
    {
        /// <summary>
        /// The one browser in use, or null. The Display methods set it and HideDropdown clears it,
        /// so a display call made while it is visible returns without doing anything.
        /// </summary>
        private static RepositoryBrowserDlg m_oRepositoryBrowser;

        /// <summary>
        /// Window that gets the foreground back after a dropdown closes. DisplayModal zeroes it and
        /// HideDropdown also skips modal forms, so a closing modal dialog never reactivates
        /// anything.
        /// </summary>
        private static IntPtr m_hwndExcel = IntPtr.Zero;

        /// <summary>
        /// Static, so it outlives each form instance: ResizeLayout stores the dropdown's bounds
        /// here while it is visible, and PositionAndSize reuses that width and height the next time
        /// a dropdown opens. It stays empty until a dropdown has been shown and laid out.
        /// </summary>
        private static Rectangle m_rcLastBounds = new Rectangle();

        /// <summary>
        /// Kind of content and action the browser is opened for. GetRepositoryTypeEx and
        /// GetRepositoryMode map each value to the type and mode strings sent to RepositoryApi, and
        /// InitForm uses it for the title and the action button text.
        /// </summary>
        public enum RepositoryType
        {
            Views,
            DesignView,
            Reports,
            DesignReport,
            CalcScript,
            Formula,
            Map,
            DocumentDownload,
            DocumentUpload,
            EsmMap
        }

        /// <summary>
        /// Called by OpenItem with the chosen tree item, which is null in a name-only save with
        /// folders hidden, and the typed name. On the modal path its return value decides whether
        /// the follow-up move into the selected folder runs.
        /// </summary>
        public delegate bool OnItemSelected(RepositoryType eRepoType, RepositoryTreeItem oSelectedItem, string sNewName);

        /// <summary>
        /// Called after a delete with the deleted item's artifact id, or its plain id for
        /// calculation scripts.
        /// </summary>
        public delegate void OnItemDeleted(string sDeletedItemArtifactId);

        /// <summary>
        /// Called from HideDropdown with the static m_bItemSelected flag: true when the session
        /// ended through OnSelectItem, false for Escape, an outside click or Cancel.
        /// </summary>
        public delegate void OnClosed(bool sSelectedItem);

        /// <summary>
        /// Id of the item to preselect; InitTreeCtrl decides whether it is searched by artifact id
        /// or by plain id.
        /// </summary>
        private string m_sSelectedItem = "";

        /// <summary>
        /// Model name that limits which Model nodes AddTreeItem shows in folders-only mode; a blank
        /// value lets every model through.
        /// </summary>
        private string m_sCurrentModel = "";

        private RepositoryType m_eType;

        /// <summary>
        /// Screen rectangle the dropdown is anchored to, read by PositionAndSize.
        /// </summary>
        private Rectangle m_rcRange;

        public OnItemSelected m_fnOnItemSelected;

        public OnItemDeleted m_fnOnItemDeleted;

        public OnClosed m_fnOnClosed;

        /// <summary>
        /// Set only by DisplayModal. It switches the layout, creates the folder group box and
        /// changes what OpenItem sends.
        /// </summary>
        private bool m_bEnableName;

        /// <summary>
        /// Set only by DisplayModal. It selects modal styling over the borderless dropdown's
        /// painting, hit testing and drop shadow.
        /// </summary>
        private bool m_bModalWnd;

        private string m_sName2Save;

        /// <summary>
        /// In name mode, whether the folder area is expanded. buttonSelectFolder toggles it, and
        /// while it is false OpenItem passes no selected item.
        /// </summary>
        private bool m_bShowFolders;

        /// <summary>
        /// Created by InitForm only in name mode, where it holds the search box, tree and
        /// add-folder button. It is null otherwise, so code touching it must stay behind
        /// IsEnableName.
        /// </summary>
        private GroupBox m_groupFolders;

        /// <summary>
        /// Static and reset in the constructor. OnSelectItem sets it just before HideDropdown so
        /// the OnClosed callback can tell a selection from a cancel.
        /// </summary>
        private static bool m_bItemSelected = false;

        /// <summary>
        /// Per-load cache of child lists keyed by request. ReloadTree and ReloadReportsTree replace
        /// it, which drops everything fetched before.
        /// </summary>
        private AsyncCache<RepositoryTreeItem> m_oFoldersCache;

        /// <summary>
        /// Adapter that lets AsyncCache fetch child items, with the repository type and mode
        /// strings fixed for the lifetime of one cache.
        /// </summary>
        public class AsyncItemsGetter : BaseAsyncGetter<RepositoryTreeItem>
        {
            private string m_sRepositoryType;

            private string m_sRepositoryMode;

            public AsyncItemsGetter(string sRepositoryType, string sRepositoryMode)
            {
                m_sRepositoryType = sRepositoryType;
                m_sRepositoryMode = sRepositoryMode;
            }

            /// <summary>
            /// Forwards a child request to RepositoryApi. bSyncAllChildren and the cancellation
            /// token are passed straight through, and the progress callback is not used.
            /// </summary>
            AsyncState<List<RepositoryTreeItem>> BaseAsyncGetter<RepositoryTreeItem>.GetChildren(string sParentID, string rootId, bool bSyncAllChildren, CancellationToken ct, Action oProgress)
            {
                return RepositoryApi.GetChildrenAsync(m_sRepositoryType, m_sRepositoryMode, bSyncAllChildren, sParentID, "", rootId, ct);
            }
        }

        /// <summary>
        /// Children grouped by parentId, built by PopulateReportsTreeAtOnce from the one-shot
        /// reports load. While it holds a parent's key, PopulateTree serves that parent from here
        /// instead of asking the cache.
        /// </summary>
        Dictionary<string, List<RepositoryTreeItem>> cachedData;

        /// <summary>
        /// Set by InitTreeCtrl when the reports optimisation applies, and passed on to
        /// ReloadReportsTree.
        /// </summary>
        private bool m_getFullHierarchy;

        /// <summary>
        /// Trimmed text of the last search started. FilterItemsBackground ignores a text change
        /// that trims to the same value, and UpdateSearchStats uses it to decide whether to show
        /// the not-found text.
        /// </summary>
        private string m_sLastSearch;

        /// <summary>
        /// Hits of the last finished search, after FilterSearchResults. It is null while a search
        /// is running or the box is empty.
        /// </summary>
        private List<SearchRepositoryTreeItemsResult> m_arSearchResults;

        /// <summary>
        /// Zero-based position in m_arSearchResults of the hit currently shown; SearchNext wraps it
        /// around at both ends.
        /// </summary>
        private int m_iSearchIndex;

        /// <summary>
        /// The search currently in flight. FilterItemsBackground compares it with its own local
        /// copy so only the newest search clears it, and StopBackgroundSearch marks it cancelled.
        /// </summary>
        private AsyncState<List<SearchRepositoryTreeItemsResult>> m_taskAsyncSearch;

        /// <summary>
        /// Tasks that prefetch lineage children during LocateSearchResult; they are cleared once
        /// that method has checked them.
        /// </summary>
        private List<Task> m_arLocateSearchResultTasks;

        /// <summary>
        /// The AsyncState objects behind those tasks, kept so StopBackgroundSearch can mark a
        /// running locate as cancelled.
        /// </summary>
        private List<AsyncState<List<RepositoryTreeItem>>> m_arLocateSearchResults;

        /// <summary>
        /// Gap in pixels between the client edge and the controls in ResizeLayout.
        /// </summary>
        private const int ciMargin = 10;

        /// <summary>
        /// Gap in pixels between neighbouring controls in ResizeLayout.
        /// </summary>
        private const int ciControlSpacing = 6;

        private FlatPopupButton m_btnClear;

        private FlatPopupButton m_btnSearchNext;

        private FlatPopupButton m_btnSearchPrev;

        private Label m_labelSearchStats;

        /// <summary>
        /// Running width in pixels of the stats label and the visible search buttons, reserved
        /// inside the search box by SetSearchBoxMargin.
        /// </summary>
        private int m_iSearchStatLabelWidth;

        private int m_iSearchButtonsWidth;

        /// <summary>
        /// Side in pixels of the bottom-right square that OnPaint draws as a size grip and WndProc
        /// treats as the corner region.
        /// </summary>
        private const int cGrip = 16;

        private const int cCaption = 0;

        /// <summary>
        /// Created by BeginDrag for the length of a drag and ticking every 200 ms to auto-scroll
        /// the tree; it is null outside a drag.
        /// </summary>
        private System.Windows.Forms.Timer m_oDragScrollTimer;

        /// <summary>
        /// Last node DragOver made the drop target, so selection and effect are recomputed only
        /// when the pointer reaches a different node.
        /// </summary>
        private TreeNode m_oDropTargetNode;

        private IContainer components;

        private TreeView treeRepository;

        private TextBox textSearch;

        private Button buttonOpen;

        private Button buttonAddFolder;

        private ContextMenuStrip contextMenuItem;

        private ToolStripMenuItem menuRenameItem;

        private ToolStripMenuItem menuDeleteItem;

        private TextBox textName;

        private Label labelName;

        private Button buttonSelectFolder;

        private Button buttonCancel;

        private ToolStripMenuItem menuAddToFavorits;

        private ToolStripMenuItem menuRemoveFromFavorits;

        /// <summary>
        /// Cue text for the search box. InitForm replaces it with a different resource before
        /// sending it to the text box.
        /// </summary>
        private string m_sSearchCueBanner = Properties.Resources.MemberSelectorTreeDlg_m_sSearchCueBanner_Search;

        /// <summary>
        /// Resets the static selection flag so a new session starts as not selected; the form stays
        /// hidden until a Display method shows it.
        /// </summary>
        public RepositoryBrowserDlg()
        {
            InitializeComponent();
            m_bItemSelected = false;
            Visible = false;
        }

        /// <summary>
        /// Closes a visible non-modal dropdown when the given screen point lies outside its bounds.
        /// Modal dialogs and clicks inside the form are ignored.
        /// </summary>
        public static void OnClick(Point ptClickScreen)
        {
            if (m_oRepositoryBrowser != null && m_oRepositoryBrowser.Visible && !m_oRepositoryBrowser.IsModalForm()
                && !m_oRepositoryBrowser.Bounds.Contains(ptClickScreen))
            {
                HideDropdown();
            }
        }

        /// <summary>
        /// True while the shared instance exists and is visible.
        /// </summary>
        public static bool IsOpen()
        {
            return !NeonExtensions.IsNull(m_oRepositoryBrowser) && m_oRepositoryBrowser.Visible;
        }

        private bool IsEnableName()
        {
            return m_bEnableName;
        }

        private bool IsModalForm()
        {
            return m_bModalWnd;
        }

        /// <summary>
        /// Opens the browser as a blocking dialog. It returns early when the application isn't
        /// ready, when a browser is already visible, or when the server is disconnected, the last
        /// case with a message. After ShowDialog returns, HideDropdown runs the close callback; if
        /// OnSelectItem already closed the form, the shared instance is null by then and that
        /// second call does nothing, so OnClosed fires once per session.
        /// </summary>
        public static void DisplayModal(RepositoryType eType, bool bEnableName, string sName2Save, string sSelectedTreeItem,
            string sCurrentModel, OnItemSelected fnOnItemSelected, OnClosed fnOnClosed)
        {
            if (!NeonGlobals.IsApplicationReady())
            {
                return;
            }

            // Only one browser can be visible at a time.
            if (m_oRepositoryBrowser != null && m_oRepositoryBrowser.Visible)
            {
                return;
            }

            if (!ServerConnectivity.IsConnected())
            {
                UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state);
                return;
            }

            // Zero, so HideDropdown doesn't try to restore a foreground window after a modal
            // session.
            m_hwndExcel = IntPtr.Zero;

            // An instance that exists but isn't visible is reused.
            if (m_oRepositoryBrowser == null)
            {
                m_oRepositoryBrowser = new RepositoryBrowserDlg();
            }

            // Must be set before InitForm, which branches on it for styling and layout.
            m_oRepositoryBrowser.m_bModalWnd = true;
            m_oRepositoryBrowser.m_eType = eType;
            m_oRepositoryBrowser.m_bEnableName = bEnableName;
            m_oRepositoryBrowser.m_sName2Save = sName2Save;
            // The folder area starts collapsed in every modal session.
            m_oRepositoryBrowser.m_bShowFolders = false;
            m_oRepositoryBrowser.m_sSelectedItem = sSelectedTreeItem;
            m_oRepositoryBrowser.m_sCurrentModel = sCurrentModel;
            m_oRepositoryBrowser.m_fnOnItemSelected = fnOnItemSelected;
            m_oRepositoryBrowser.m_fnOnClosed = fnOnClosed;

            m_oRepositoryBrowser.InitForm();
            // Blocks until the dialog closes, whether through Cancel, Escape or OnSelectItem.
            m_oRepositoryBrowser.ShowDialog(new ExcelWndWrapper(0));
            HideDropdown();
        }

        /// <summary>
        /// Opens the browser as a non-modal dropdown under rcSource, with the same early exits as
        /// DisplayModal. It doesn't block: the form stays open until HideDropdown runs from a
        /// selection, Escape, an outside click passed to OnClick, or a loading error.
        /// </summary>
        public static void DisplayDropdown(RepositoryType eType, string sSelectedItem, Rectangle rcSource, OnItemSelected fnOnMemberSelected, OnItemDeleted fnOnItemDeleted, OnClosed fnOnClosed)
        {
            if (!NeonGlobals.IsApplicationReady())
            {
                return;
            }

            if (m_oRepositoryBrowser != null && m_oRepositoryBrowser.Visible)
            {
                return;
            }

            if (!ServerConnectivity.IsConnected())
            {
                UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state);
                return;
            }

            // Remembers the host window so HideDropdown can bring it back to the foreground.
            m_hwndExcel = new IntPtr(NorvoNorCF.Get.Hwnd);

            if (m_oRepositoryBrowser == null)
            {
                m_oRepositoryBrowser = new RepositoryBrowserDlg();
            }

            m_oRepositoryBrowser.m_eType = eType;
            m_oRepositoryBrowser.m_sSelectedItem = sSelectedItem;
            m_oRepositoryBrowser.m_rcRange = rcSource;
            m_oRepositoryBrowser.m_fnOnItemSelected = fnOnMemberSelected;
            m_oRepositoryBrowser.m_fnOnItemDeleted = fnOnItemDeleted;
            m_oRepositoryBrowser.m_fnOnClosed = fnOnClosed;

            // InitForm has to run first: PositionAndSize shows the form, and for reports and
            // design views InitForm sets a fixed size that would otherwise replace the bounds set
            // there.
            m_oRepositoryBrowser.InitForm();
            m_oRepositoryBrowser.PositionAndSize();

            m_oRepositoryBrowser.Activate();
        }

        /// <summary>
        /// Ends a session: it cancels running searches, reports m_bItemSelected to OnClosed, closes
        /// the form and clears the shared instance. It does nothing while the EnterName prompt is
        /// visible or UI events are disabled, so Escape or an outside click during those states
        /// leaves the browser open.
        /// </summary>
        private static void HideDropdown()
        {
            if (m_oRepositoryBrowser != null && !EnterName.IsVisible() && !DisableUIEvents.IsDisableUIEvents())
            {
                m_oRepositoryBrowser.StopBackgroundSearch();

                if (m_oRepositoryBrowser.m_fnOnClosed.NotNull())
                {
                    m_oRepositoryBrowser.m_fnOnClosed(m_bItemSelected);
                }

                // Read before Close and the null assignment, since the instance is gone
                // afterwards.
                bool bModal = m_oRepositoryBrowser.IsModalForm();

                m_oRepositoryBrowser.Close();
                m_oRepositoryBrowser = null;

                // Only a dropdown hands focus back, and only if the stored handle still names a
                // live window.
                if (!bModal && !m_hwndExcel.IsNull() && NativeMethods.IsWindow(m_hwndExcel))
                {
                    NativeMethods.SetForegroundWindow(m_hwndExcel);
                }
            }
        }

        /// <summary>
        /// Prepares the form for the current session. A modal form gets a sizable frame, a title
        /// chosen by type and Cancel mapped to buttonCancel; a dropdown gets a borderless,
        /// double-buffered look with the explorer tree theme. In name mode the search box, tree and
        /// add-folder button then move into a new group box. Finally it sets the action button
        /// text, resets the search state and cue banner, starts the tree load and applies
        /// visibility and size.
        /// </summary>
        private void InitForm()
        {
            if (IsModalForm())
            {
                ShowInTaskbar = false;
                ShowIcon = false;
                MinimizeBox = false;
                MaximizeBox = false;
                FormBorderStyle = FormBorderStyle.Sizable;

                // Types without a case here keep whatever title the form already has.
                switch (m_eType)
                {
                    case RepositoryType.Reports:
                    case RepositoryType.DesignReport:
                        Text = Properties.Resources.RepositoryBrowser_Title_SaveReport;
                        break;

                    case RepositoryType.Views:
                    case RepositoryType.DesignView:
                        Text = Properties.Resources.RepositoryBrowser_Title_SaveView;
                        break;

                    case RepositoryType.DocumentUpload:
                        Text = Properties.Resources.RepositoryBrowser_Title_UploadReport;
                        break;
                }

                // Fixed width for the modal form; the height comes from OnShowFolders or from the
                // size override further down.
                Width = 400;
                CancelButton = buttonCancel;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.None;
                ControlBox = false;
                ShowInTaskbar = false;
                this.Text = "";
                DoubleBuffered = true;
                SetStyle(ControlStyles.ResizeRedraw, true);
                KeyPreview = true;
                BackColor = NeonGlobals.m_oRibbonDynamicDropdown.DropdownColor;

                // Asks for the explorer visual style on the tree window; reading
                // treeRepository.Handle creates that window at this point.
                NativeMethods.SetWindowTheme(treeRepository.Handle, "explorer", null);
            }

            if (IsEnableName())
            {
                textName.Text = m_sName2Save;

                buttonSelectFolder.AutoSize = true;
                buttonSelectFolder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                buttonSelectFolder.AutoEllipsis = false;

                // Created fresh by each InitForm. The three controls added to it leave the form's
                // own Controls, since a control has only one parent.
                m_groupFolders = new GroupBox();

                Controls.Add(m_groupFolders);
                m_groupFolders.Text = Properties.Resources.RepositoryBrowser_ChooseFolder;
                m_groupFolders.FlatStyle = FlatStyle.Flat;

                m_groupFolders.Controls.Add(textSearch);
                m_groupFolders.Controls.Add(treeRepository);
                m_groupFolders.Controls.Add(buttonAddFolder);
            }

            // Download and upload relabel the action button in every mode; other types relabel it
            // only in name mode and otherwise keep the default text.
            switch (m_eType)
            {
                case RepositoryType.DocumentDownload:
                    buttonOpen.Text = Properties.Resources.RepositoryBrowser_Download_Button;
                    break;

                case RepositoryType.DocumentUpload:
                    buttonOpen.Text = Properties.Resources.RepositoryBrowser_Upload_Button;
                    break;

                default:
                    if (IsEnableName())
                    {
                        buttonOpen.Text = Properties.Resources.RepositoryBrowser_Save_Button;
                    }

                    break;
            }

            // Null makes the next search text count as new, even if it matches an earlier one.
            m_sLastSearch = null;

            KeyPreview = true;

            ConfigureSearchBox();

            textSearch.Clear();

            m_sSearchCueBanner = Properties.Resources.MemberSelectorDlg_m_sSearchCueBanner_Search;
            // Sets the grey hint text the search box shows while it is empty.
            NativeMethods.SendMessage(textSearch.Handle, NativeMethods.WindowsMessagesEnum.EM_SETCUEBANNER, new IntPtr(1), m_sSearchCueBanner);

            // Not awaited: InitForm carries on once InitTreeCtrl reaches its first await that
            // hasn't completed, and the tree is filled later on the UI thread.
            InitTreeCtrl();

            // Name mode sizes the form through OnShowFolders, which also applies visibility; other
            // modes only apply visibility.
            if (IsEnableName())
            {
                OnShowFolders();
            }
            else
            {
                ConfigureControlsVisibility();
            }

            // InitForm leaves these three types at 500 by 150, replacing the height from
            // OnShowFolders; for a dropdown, PositionAndSize sets the bounds afterwards and
            // replaces this in turn.
            if (m_eType == RepositoryType.DesignReport || m_eType == RepositoryType.Reports || m_eType == RepositoryType.DesignView)
            {
                this.Width = 500;
                this.Height = 150;
            }
            SetFocus();
        }

        /// <summary>
        /// Puts focus in the name box in name mode and in the search box otherwise.
        /// </summary>
        private void SetFocus()
        {
            if (IsEnableName())
            {
                textName.Select();
            }
            else
            {
                textSearch.Select();
            }
        }

        /// <summary>
        /// Name mode shows or hides the whole folder area and updates the toggle button text. Other
        /// modes hide the name row, and a dropdown also hides Cancel and removes the Cancel key
        /// mapping, leaving Escape to OnKeyDown.
        /// </summary>
        private void ConfigureControlsVisibility()
        {
            if (IsEnableName())
            {
                buttonSelectFolder.Text = m_bShowFolders ? Properties.Resources.RepositoryBrowser_HideFolders : Properties.Resources.RepositoryBrowser_ShowFolders;

                textSearch.Visible = m_bShowFolders;
                treeRepository.Visible = m_bShowFolders;
                buttonAddFolder.Visible = m_bShowFolders;
                m_groupFolders.Visible = m_bShowFolders;
            }
            else
            {
                labelName.Visible = false;
                textName.Visible = false;
                buttonSelectFolder.Visible = false;
                if (!IsModalForm())
                {
                    buttonCancel.Visible = false;
                    CancelButton = null;
                }
            }
        }

        /// <summary>
        /// Places the dropdown just under the source rectangle, 3 px to its left, using the last
        /// dropdown size or 300 by 400. If it would pass the bottom of the working area it flips
        /// above the rectangle, ending 2 px above its top; if it would pass the right edge, its
        /// right side moves to 16 px past the rectangle's right. Example: source top 500 and bottom
        /// 520 with height 400 and screen bottom 800 give a first top of 521 and bottom of 921, so
        /// the form moves to top 98, bottom 498.
        /// </summary>
        private void PositionAndSize()
        {
            Point ptDest = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);
            StartPosition = FormStartPosition.Manual;

            int cxWidth = 300;
            int cyHeight = 400;

            if (!m_rcLastBounds.IsEmpty)
            {
                cxWidth = m_rcLastBounds.Width;
                cyHeight = m_rcLastBounds.Height;
            }
            

            Rectangle rc = new Rectangle(ptDest.X, ptDest.Y, cxWidth, cyHeight);
            Rectangle rcWorkingScreen = Screen.FromPoint(ptDest).WorkingArea;

            if (rc.Bottom > rcWorkingScreen.Bottom)
            {
                rc.Offset(0, m_rcRange.Top - cyHeight - 2 - rc.Top);
            }

            if (rc.Right > rcWorkingScreen.Right)
            {
                rc.Offset(m_rcRange.Right + 16 - rc.Right, 0);
            }

            Bounds = rc;
            // Show is non-modal; the form becomes visible only here, after the bounds are set.
            m_oRepositoryBrowser.Show(new ExcelWndWrapper(0));
        }

        /// <summary>
        /// Returns the node's RepositoryTreeItemInfo, or null for nodes without one, such as the
        /// Loading placeholders added as plain text.
        /// </summary>
        private RepositoryTreeItemInfo GetTreeItemInfo(TreeNode oNode)
        {
            return ((oNode.Tag != null && oNode.Tag is RepositoryTreeItemInfo) ? (oNode.Tag as RepositoryTreeItemInfo) : null);
        }

        /// <summary>
        /// Fills the root of the optimised reports tree. It asks the folders cache for the root
        /// request, waiting on the task if needed, then groups every returned item by parentId into
        /// cachedData so deeper levels can be served without new requests. Only root-level items
        /// whose ids appear in the fixed list are added, in that list's order; every other root
        /// item is left out.
        /// </summary>
        private async Task PopulateReportsTreeAtOnce(TreeNode oParentNode, bool bAsyncProcessing = true, bool bBypassCache = false)
        {
            TreeNode oParentNodeInfo = oParentNode;
            RepositoryTreeItemInfo oParentNodeInfo2;
            RepositoryTreeItem oParentItemInfo;
            List<RepositoryTreeItem> arMembers;

            oParentNodeInfo2 = null;
            oParentItemInfo = null;
            string sParentId = "";

            if (oParentNodeInfo != null)
            {
                oParentNodeInfo2 = GetTreeItemInfo(oParentNodeInfo);

                if (NeonExtensions.IsNull(oParentNodeInfo2) || NeonExtensions.IsNull(oParentNodeInfo2.m_oItemInfo))
                {
                    return;
                }

                oParentItemInfo = oParentNodeInfo2.m_oItemInfo;
                sParentId = oParentItemInfo.id;
            }

            arMembers = null;
            MemberSearchRequest oMemberRequest = new MemberSearchRequest(sParentId, "");

            AsyncState<List<RepositoryTreeItem>> oResultState = m_oFoldersCache.GetChildren(oMemberRequest, new CancellationToken(), bBypassCache: bBypassCache);

            // A task that has already finished is read directly, so the method stays synchronous
            // up to the tree update.
            if (oResultState.Task.Status == TaskStatus.RanToCompletion)
            {
                arMembers = oResultState.Task.Result;
            }
            else
            {
                if (bAsyncProcessing)
                {
                    arMembers = await oResultState.Task;
                }
                else
                {
                    // Blocks the calling thread; callers pass false when they read the new nodes
                    // right after the call returns.
                    Task.WaitAll(new Task[] { oResultState.Task });
                    arMembers = oResultState.Task.Result;
                }

                // The form may have closed during the wait, and its controls can't be touched
                // after that.
                if (IsDisposed)
                {
                    return;
                }
            }

            if (arMembers.IsNull())
            {
                return;
            }

            // Tree changes run on the UI thread between OnBeforeTreeUpdate and OnAfterTreeUpdate,
            // and the second of these also refreshes the button states.
            InvokeEx(delegate
            {
                using (new DisableUIEvents(OnBeforeTreeUpdate, OnAfterTreeUpdate))
                {
                    if (!NeonExtensions.IsNull(oParentNodeInfo2))
                    {
                        // Marks the parent as loaded, so LoadSubnodes won't fetch it again on the
                        // next expand.
                        oParentNodeInfo2.WasExpanded = true;
                    }

                    TreeNodeCollection arNodesCollection;

                    if (NeonExtensions.IsNull(oParentNode))
                    {
                        arNodesCollection = treeRepository.Nodes;
                    }
                    else
                    {
                        arNodesCollection = oParentNode.Nodes;
                        // Clearing removes the Loading placeholder and any stale children before
                        // the fresh list is added.
                        arNodesCollection.Clear();
                    }

                    // Rebuilt on every call. Example: item A under the root and items B and C
                    // under A give two groups, the root key with [A] and A with [B, C].
                    cachedData = arMembers.GroupBy(r => r.parentId).ToDictionary(t => t.Key, t => t.Select(r => r).ToList());
                    // The order of this list is the display order of the top-level nodes.
                    List<string> relevantItemsOrder = new List<string>() { "FileCabinet_Executive_Reports_ID",
                                                                           "FileCabinet_Favorite_ID",
                                                                           "FileCabinet_Recent_ID",
                                                                           "FileCabinet_Snapshot_ID"};

                    if (cachedData != null && cachedData.ContainsKey(""))
                    {
                        List<RepositoryTreeItem> children = cachedData[""];
                        foreach (var item in relevantItemsOrder)
                        {
                            var relevantItem = children.Where(x => x.id == item).FirstOrDefault();
                            if (relevantItem != null)
                            {
                                AddItemToTreeNodes(oParentItemInfo, arNodesCollection, relevantItem);
                            }                            
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds one item through AddTreeItem and, for a runnable item listed under a Recent or
        /// Favorits parent, shows its first model as a tooltip. Items that AddTreeItem filtered out
        /// get nothing further.
        /// </summary>
        private void AddItemToTreeNodes(RepositoryTreeItem oParentItemInfo, TreeNodeCollection arNodesCollection, RepositoryTreeItem repoTreeItem)
        {
            TreeNode oNode = AddTreeItem(arNodesCollection, repoTreeItem);
            if (!oNode.IsNull())
            {
                switch (repoTreeItem.GetItemType())
                {
                    case RepositoryTreeType.View:
                    case RepositoryTreeType.Map:
                    case RepositoryTreeType.CalcScript:
                    case RepositoryTreeType.Formula:
                    case RepositoryTreeType.EsmView:
                    case RepositoryTreeType.EsmMap:
                        {
                            // Only a non-null parent can be Recent or Favorits; root loads pass
                            // null.
                            if (oParentItemInfo != null)
                            {
                                if (oParentItemInfo.GetItemType() == RepositoryTreeType.Recent
                                    || oParentItemInfo.GetItemType() == RepositoryTreeType.Favorits)
                                {
                                    List<string> arModels = GetTreeItemInfo(oNode).m_oItemInfo.GetModels();

                                    // An item without models gets no tooltip.
                                    if (arModels.Count > 0)
                                    {
                                        oNode.ToolTipText = string.Format(Properties.Resources.RepositoryDlg_Model_Tooltip, arModels[0]);
                                    }
                                }
                            }
                        }
                        break;
                } ;
            }
        }

        /// <summary>
        /// Loads the children of oParentNode, or the root when it is null, and replaces the node's
        /// children. The data comes from cachedData when that holds the parent's key and the cache
        /// isn't bypassed, otherwise from the folders cache with the same completed, awaited or
        /// blocking choice as PopulateReportsTreeAtOnce. bBypassCache skips cachedData and is
        /// passed on to the cache; the refreshes after server changes set it.
        /// </summary>
        private async Task PopulateTree(TreeNode oParentNode, bool bAsyncProcessing = true, bool bBypassCache = false)
        {
            var oParentNodeInfo = oParentNode;
            RepositoryTreeItemInfo oParentNodeInfo2;
            RepositoryTreeItem oParentItemInfo;
            List<RepositoryTreeItem> arMembers;

            oParentNodeInfo2 = null;
            oParentItemInfo = null;
            string sParentId = "";

            if (oParentNodeInfo != null)
            {
                oParentNodeInfo2 = GetTreeItemInfo(oParentNodeInfo);

                if (NeonExtensions.IsNull(oParentNodeInfo2) || NeonExtensions.IsNull(oParentNodeInfo2.m_oItemInfo))
                {
                    return;
                }

                oParentItemInfo = oParentNodeInfo2.m_oItemInfo;
                sParentId = oParentItemInfo.id;
            }

            arMembers = null;
            MemberSearchRequest oMemberRequest = new MemberSearchRequest(sParentId, "");

            // When the reports hierarchy was loaded in one go, children come from cachedData
            // before the cache is asked, unless the cache is bypassed.
            if (!bBypassCache && cachedData != null && cachedData.ContainsKey(sParentId))
            {
                arMembers = cachedData[sParentId];
            }
            else
            {
                var oResultState = m_oFoldersCache.GetChildren(oMemberRequest, new CancellationToken(), bBypassCache: bBypassCache);

                if (oResultState.Task.Status == TaskStatus.RanToCompletion)
                {
                    arMembers = oResultState.Task.Result;
                }
                else
                {
                    if (bAsyncProcessing)
                    {
                        arMembers = await oResultState.Task;
                    }
                    else
                    {
                        Task.WaitAll(new Task[] { oResultState.Task });
                        arMembers = oResultState.Task.Result;
                    }

                    if (IsDisposed)
                    {
                        return;
                    }
                }
            }

            if (arMembers.IsNull())
            {
                return;
            }

            InvokeEx(delegate
            {
                using (new DisableUIEvents(OnBeforeTreeUpdate, OnAfterTreeUpdate))
                {
                    if (!NeonExtensions.IsNull(oParentNodeInfo2))
                    {
                        oParentNodeInfo2.WasExpanded = true;
                    }

                    TreeNodeCollection arNodesCollection;

                    // The root collection isn't cleared here; the reload methods clear the whole
                    // tree before a root load.
                    if (NeonExtensions.IsNull(oParentNode))
                    {
                        arNodesCollection = treeRepository.Nodes;
                    }
                    else
                    {
                        arNodesCollection = oParentNode.Nodes;
                        arNodesCollection.Clear();
                    }

                    // Same tooltip rule as AddItemToTreeNodes, applied to every child in the order
                    // the data lists them.
                    foreach (var item in arMembers)
                    {
                        TreeNode oNode = AddTreeItem(arNodesCollection, item);
                        if (!oNode.IsNull())
                        {
                            switch (item.GetItemType())
                            {
                                case RepositoryTreeType.View:
                                case RepositoryTreeType.Map:
                                case RepositoryTreeType.CalcScript:
                                case RepositoryTreeType.Formula:
                                case RepositoryTreeType.EsmView:
                                case RepositoryTreeType.EsmMap:
                                    {
                                        if (oParentItemInfo != null)
                                        {
                                            if (oParentItemInfo.GetItemType() == RepositoryTreeType.Recent
                                                || oParentItemInfo.GetItemType() == RepositoryTreeType.Favorits)
                                            {
                                                List<string> arModels = GetTreeItemInfo(oNode).m_oItemInfo.GetModels();

                                                if (arModels.Count > 0)
                                                {
                                                    oNode.ToolTipText = String.Format(Properties.Resources.RepositoryDlg_Model_Tooltip, arModels[0]);
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates a node for an item and returns it, or returns null when folders-only mode
        /// filters the item out. In that mode folders pass, Model nodes pass only when
        /// m_sCurrentModel is blank or equals the model name, and every other type is dropped. The
        /// node's Name is the item id, which is what Nodes.Find matches during search and locate.
        /// </summary>
        private TreeNode AddTreeItem(TreeNodeCollection arNodesCollection, RepositoryTreeItem oNewItem)
        {
            if (IsShowFoldersOnly())
            {
                switch (oNewItem.GetItemType())
                {
                    case RepositoryTreeType.Folder:
                        break;

                    case RepositoryTreeType.Model:
                        if (!string.IsNullOrWhiteSpace(m_sCurrentModel) && m_sCurrentModel != oNewItem.name)
                        {
                            return null;
                        }
                        break;

                    default:
                        return null;
                }
            }

            TreeNode oNewNode = new TreeNode();
            oNewNode.Text = oNewItem.name;
            oNewNode.Name = oNewItem.id;
            int iconIndex = IconIndexFromItemType(oNewItem);

            oNewNode.ImageIndex = iconIndex;
            oNewNode.SelectedImageIndex = iconIndex;
            RepositoryTreeItemInfo oNodeInfo = new RepositoryTreeItemInfo();

            oNodeInfo.m_oItemInfo = oNewItem;
            oNewNode.Tag = oNodeInfo;
            arNodesCollection.Add(oNewNode);

            // A placeholder child gives the node an expand button; BeforeExpand then loads the
            // real children, and PopulateTree clears the placeholder.
            if (oNewItem.hasChildren)
            {
                oNewNode.Nodes.Add("", Properties.Resources.MemberSelectorTreeDlg_PopulateTree_Loading___, (int)TreeIcons.Loading);
            }

            return oNewNode;
        }

        // Returns true if the expected items are only Folders
        // Returns false if the repositories are not enabled or not in the expected context
        private bool IsShowFoldersOnly()
        {
            return IsEnableName() && (m_eType == RepositoryType.DesignView || m_eType == RepositoryType.DesignReport);
        }

        /// <summary>
        /// Maps an item to its image index. The enum value cast to int indexes the ImageList built
        /// in InitTreeCtrl, so the enum order and that image order go together. Favourite views,
        /// reports and files get their own icons, ESM models get a separate icon, and unlisted
        /// types fall back to Empty.
        /// </summary>
        private static int IconIndexFromItemType(RepositoryTreeItem oTreeItem)
        {
            int iIndex = (int)TreeIcons.Empty;

            switch (oTreeItem.GetItemType())
            {
                case RepositoryTreeType.Model:
                    iIndex = oTreeItem.IsEsmItem() ? (int)TreeIcons.Esm : (int)TreeIcons.Model;
                    break;

                case RepositoryTreeType.View:
                case RepositoryTreeType.EsmView:
                    iIndex = oTreeItem.IsFavorite() ? (int)TreeIcons.ViewFavorit : (int)TreeIcons.View;
                    break;

                case RepositoryTreeType.Report:
                    iIndex = oTreeItem.IsFavorite() ? (int)TreeIcons.ReportFavorit : (int)TreeIcons.Report;
                    break;

                case RepositoryTreeType.Folder:
                    iIndex = (int)TreeIcons.Folder;
                    break;

                case RepositoryTreeType.Favorits:
                    iIndex = (int)TreeIcons.Favorits;
                    break;

                case RepositoryTreeType.Recent:
                    iIndex = (int)TreeIcons.Recent;
                    break;

                case RepositoryTreeType.CalcScript:
                    iIndex = (int)TreeIcons.Calcscript;
                    break;

                case RepositoryTreeType.Formula:
                    iIndex = (int)TreeIcons.Formula;
                    break;

                case RepositoryTreeType.Map:
                case RepositoryTreeType.EsmMap:
                    iIndex = (int)TreeIcons.Map;
                    break;

                // Files reuse the report icons.
                case RepositoryTreeType.File:
                    iIndex = oTreeItem.IsFavorite() ? (int)TreeIcons.ReportFavorit : (int)TreeIcons.Report;
                    break;

                case RepositoryTreeType.Snapshot:
                    iIndex = (int)TreeIcons.Snapshot;
                    break;
            }

            return iIndex;
        }

        /// <summary>
        /// Expand path: only a node that hasn't been loaded yet triggers PopulateTree. The call
        /// isn't awaited, so a slow fetch fills the node later while the Loading placeholder stays
        /// visible.
        /// </summary>
        private void LoadSubnodes(TreeNode oParentNode)
        {
            RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oParentNode);

            if (oNodeInfo != null && !oNodeInfo.WasExpanded)
            {
                PopulateTree(oParentNode);
            }
        }

        /// <summary>
        /// Type string of the current session, taken from GetRepositoryTypeEx.
        /// </summary>
        private string GetRepositoryType()
        {
            return GetRepositoryTypeEx(m_eType);
        }

        /// <summary>
        /// Turns a browser type into the repository type string for RepositoryApi. Views and
        /// reports share a string with their design variants, and documents use a string chosen by
        /// the running Office application. Unlisted types, and an application other than the three
        /// handled, return the initial empty string.
        /// </summary>
        public static string GetRepositoryTypeEx(RepositoryType eType)
        {
            string sType = "";

            switch (eType)
            {
                case RepositoryType.Views:
                case RepositoryType.DesignView:
                    sType = "adhoc";
                    break;

                case RepositoryType.Reports:
                case RepositoryType.DesignReport:
                    sType = "executive";
                    break;

                case RepositoryType.CalcScript:
                    sType = "calcscript";
                    break;

                case RepositoryType.Formula:
                    sType = "formula";
                    break;

                case RepositoryType.Map:
                    sType = "map";
                    break;
                case RepositoryType.EsmMap:
                    sType = "esmmap";
                    break;
                case RepositoryType.DocumentDownload:
                case RepositoryType.DocumentUpload:
                    switch (NorvoNorCF.Get.OfficeAppType)
                    {
                        case OfficeApp.Excel: sType = "file"; break;
                        case OfficeApp.PPT: sType = "filePPT"; break;
                        case OfficeApp.Word: sType = "fileWord"; break;
                    }
                    break;
            }

            return sType;
        }

        /// <summary>
        /// Mode string for RepositoryApi: run for opening items, design for the design variants,
        /// and download or upload for documents.
        /// </summary>
        private string GetRepositoryMode()
        {
            string sMode = "";

            switch (m_eType)
            {
                case RepositoryType.Views:
                case RepositoryType.Reports:
                case RepositoryType.CalcScript:
                case RepositoryType.Formula:
                case RepositoryType.Map:
                case RepositoryType.EsmMap:
                    sMode = "run";
                    break;

                case RepositoryType.DesignView:
                case RepositoryType.DesignReport:
                    sMode = "design";
                    break;

                case RepositoryType.DocumentDownload:
                    sMode = "download";
                    break;

                case RepositoryType.DocumentUpload:
                    sMode = "upload";
                    break;
            }

            return sMode;
        }

        /// <summary>
        /// Configures the tree for this session and starts the first load. The using scope spans
        /// the awaited reload, so the OnTreeSelectionChanged delegate given to DisableUIEvents
        /// belongs to a scope that ends only after the tree is filled and the preselected item
        /// located. Views and reports preselect by artifact id and everything else by plain id, and
        /// only Reports with the optimisation flag on uses the one-shot hierarchy load.
        /// </summary>
        private async Task InitTreeCtrl()
        {
            using (new DisableUIEvents(null, delegate
            {
                OnTreeSelectionChanged();
            }))
            {
                treeRepository.ShowLines = false;
                treeRepository.ShowRootLines = true;
                treeRepository.ShowPlusMinus = true;
                treeRepository.HideSelection = false;
                treeRepository.DrawMode = TreeViewDrawMode.Normal;
                treeRepository.FullRowSelect = false;
                treeRepository.LabelEdit = false;
                // Drops are accepted; ItemDrag, DragEnter, DragOver and DragDrop together move
                // items between folders.
                treeRepository.AllowDrop = true;
                treeRepository.ShowNodeToolTips = true;

                ImageList oImageList = new ImageList();

                // Fixed image order; IconIndexFromItemType indexes into this list.
                oImageList.Images.AddRange(new Image[]{
                        Properties.Resources.repositoryItemNoImage,
                        Properties.Resources.RepositoryItemModel,
                        Properties.Resources.RepositoryItemView,
                        Properties.Resources.RepositoryItemFolder,
                        Properties.Resources.RepositoryItemLoading,
                        Properties.Resources.RepositoryItemReport,
                        Properties.Resources.RepositoryItemFavorits,
                        Properties.Resources.RepositoryItemRecent,
                        Properties.Resources.RepositoryItemViewFavorite,
                        Properties.Resources.RepositoryItemReportFavorite,
                        Properties.Resources.Formula_Icon_16,
                        Properties.Resources.cpmFormulaIcon16,
                        Properties.Resources.mapIcon16,
                        Properties.Resources.RepositoryItemSnapshot,
                        Properties.Resources.esmModel16
                        });

                treeRepository.ImageList = oImageList;
                treeRepository.ItemHeight = 22;

                SearchBy eSearchBy = SearchBy.Id;
                switch (m_eType)
                {
                    case RepositoryType.Views:
                    case RepositoryType.DesignView:
                    case RepositoryType.Reports:
                    case RepositoryType.DesignReport:
                        eSearchBy = SearchBy.ArtifactId;
                        break;
                    default:
                        eSearchBy = SearchBy.Id;
                        break;
                }

                // Re-read on every load, so a changed setting takes effect the next time the
                // browser opens.
                NeonGlobals.EnableReportOptimization = NeonGlobals.GetEnableReportOptimization();

                if (m_eType == RepositoryType.Reports && NeonGlobals.EnableReportOptimization)
                {
                    m_getFullHierarchy = true;
                    await ReloadReportsTree(m_sSelectedItem, m_getFullHierarchy, eSearchBy, true, false);
                }
                else
                {
                    await ReloadTree(m_sSelectedItem, eSearchBy, true, false);
                }
            }
        }

        /// <summary>
        /// Reloads the reports tree from scratch with a new cache. The root request, which carries
        /// bUseReportHierarchy, and a search for the preselected item when an id is given run
        /// together; failures are logged and handed to ApiHelper with HideDropdown as the close
        /// action. On the UI thread the placeholder goes, PopulateReportsTreeAtOnce builds the
        /// root, the searched item is located and the root nodes are expanded.
        /// </summary>
        private async Task ReloadReportsTree(string sSelectedItemId, bool bUseReportHierarchy, SearchBy eSearchBy, bool bAsyncProcessing, bool bExpandSelection = false)
        {
            treeRepository.Nodes.Clear();

            m_oFoldersCache = new AsyncCache<RepositoryTreeItem>(new AsyncItemsGetter(GetRepositoryType(), GetRepositoryMode()));

            // Placeholder root shown while loading. It has no Tag, so it must be removed before
            // anything reads root nodes through GetTreeItemInfo.
            TreeNode oMembersRoot = treeRepository.Nodes.Add(Properties.Resources.MemberSelectorTreeDlg_PopulateTree_Loading___);

            List<Task> arTasks = new List<Task>();

            var mainTreeItemsRequest = m_oFoldersCache.GetChildren(new MemberSearchRequest(), new CancellationToken(), bUseReportHierarchy);
            arTasks.Add(mainTreeItemsRequest.Task);

            AsyncState<List<SearchRepositoryTreeItemsResult>> taskAsyncSelect = null;

            // Without a preselected id no search is made and taskAsyncSelect stays null, which the
            // later check allows for.
            if (!string.IsNullOrEmpty(sSelectedItemId))
            {
                taskAsyncSelect = RepositoryApi.SearchAsync(GetRepositoryType(), GetRepositoryMode(), "", eSearchBy, sSelectedItemId, true);
                arTasks.Add(taskAsyncSelect.Task);
            }
            try
            {
                if (bAsyncProcessing)
                {
                    // Both requests run at once; awaiting WhenAll rethrows the first failure after
                    // both have finished.
                    await Task.WhenAll(arTasks);
                }
                else
                {
                    Task.WaitAll(arTasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
                ApiHelper.ProcessAsyncException(ex, () =>
                {
                    RepositoryBrowserDlg.HideDropdown();
                });
            }

            // Closing during the wait disposes the form, so nothing more may touch its controls.
            if (IsDisposed)
            {
                return;
            }

            // The lambda is async, so InvokeEx returns at its first pending await and the rest
            // runs later on the UI thread.
            InvokeEx(async () =>
            {
                oMembersRoot.Remove();

                await PopulateReportsTreeAtOnce(null);

                bool bSelected = false;

                if (!taskAsyncSelect.IsNull() && taskAsyncSelect.Task.Status == TaskStatus.RanToCompletion)
                {
                    var results = taskAsyncSelect.Task.Result;
                    taskAsyncSelect = null;

                    if (results != null && results.Count >= 1)
                    {
                        // The first hit is taken as the item. The locate blocks, so the selection
                        // exists before the expand checks below.
                        await LocateSearchResult(results[0], bAsyncProcessing : false);
                        bSelected = true;

                        if (bExpandSelection && treeRepository.SelectedNode.NotNull() && treeRepository.SelectedNode.Nodes.Count > 0)
                        {
                            treeRepository.SelectedNode.Expand();
                        }
                    }
                }

                // Recent and Favorits roots are expanded in every case. The first other root is
                // expanded and selected only when nothing was located, so the preselection isn't
                // replaced.
                bool bNodeExpanded = false;
                foreach (TreeNode oNode in treeRepository.Nodes)
                {
                    var sNodeType = GetTreeItemInfo(oNode).m_oItemInfo.GetItemType();

                    if (sNodeType == RepositoryTreeType.Recent || sNodeType == RepositoryTreeType.Favorits)
                    {
                        oNode.Expand();
                        continue;
                    }

                    if (bSelected || bNodeExpanded)
                    {
                        continue;
                    }

                    bNodeExpanded = true;
                    oNode.Expand();
                    treeRepository.SelectedNode = oNode;
                }

                // Scrolls whichever node ended up selected into view.
                if (!treeRepository.SelectedNode.IsNull())
                {
                    treeRepository.SelectedNode.EnsureVisible();
                }
            });
        }

        /// <summary>
        /// Same flow as ReloadReportsTree with the per-level load: new cache, placeholder, root
        /// fetch and selection search side by side, then populate, locate and expand. Rename and
        /// delete also call it, passing the changed item's id or its parent's id so the tree
        /// reopens at the same place. The selection search is issued unconditionally, whatever
        /// sSelectedItemId holds.
        /// </summary>
        private async Task ReloadTree(string sSelectedItemId, SearchBy eSearchBy, bool bAsyncProcessing, bool bExpandSelection = false)
        {
            treeRepository.Nodes.Clear();

            m_oFoldersCache = new AsyncCache<RepositoryTreeItem>(new AsyncItemsGetter(GetRepositoryType(), GetRepositoryMode()));

            TreeNode oMembersRoot = treeRepository.Nodes.Add(Properties.Resources.MemberSelectorTreeDlg_PopulateTree_Loading___);

            List<Task> arTasks = new List<Task>();

            var mainTreeItemsRequest = m_oFoldersCache.GetChildren(new MemberSearchRequest(), new CancellationToken());
            arTasks.Add(mainTreeItemsRequest.Task);

            var taskAsyncSelect = RepositoryApi.SearchAsync(GetRepositoryType(), GetRepositoryMode(), "", eSearchBy, sSelectedItemId, true);
            arTasks.Add(taskAsyncSelect.Task);

            try
            {
                if (bAsyncProcessing)
                {
                    await Task.WhenAll(arTasks);
                }
                else
                {
                    Task.WaitAll(arTasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
                ApiHelper.ProcessAsyncException(ex, () =>
                {
                    RepositoryBrowserDlg.HideDropdown();
                });
            }

            if (IsDisposed)
            {
                return;
            }

            InvokeEx(async () =>
            {
                oMembersRoot.Remove();

                await PopulateTree(null);

                bool bSelected = false;

                if (!taskAsyncSelect.IsNull() && taskAsyncSelect.Task.Status == TaskStatus.RanToCompletion)
                {
                    var results = taskAsyncSelect.Task.Result;
                    taskAsyncSelect = null;

                    if (results != null && results.Count >= 1)
                    {
                        await LocateSearchResult(results[0], bAsyncProcessing : false);
                        bSelected = true;

                        if (bExpandSelection && treeRepository.SelectedNode.NotNull() && treeRepository.SelectedNode.Nodes.Count > 0)
                        {
                            treeRepository.SelectedNode.Expand();
                        }
                    }
                }

                bool bNodeExpanded = false;
                foreach (TreeNode oNode in treeRepository.Nodes)
                {
                    var sNodeType = GetTreeItemInfo(oNode).m_oItemInfo.GetItemType();

                    if (sNodeType == RepositoryTreeType.Recent || sNodeType == RepositoryTreeType.Favorits)
                    {
                        oNode.Expand();
                        continue;
                    }

                    if (bSelected || bNodeExpanded)
                    {
                        continue;
                    }

                    bNodeExpanded = true;
                    oNode.Expand();
                    treeRepository.SelectedNode = oNode;
                }

                if (!treeRepository.SelectedNode.IsNull())
                {
                    treeRepository.SelectedNode.EnsureVisible();
                }
            });
        }

        /// <summary>
        /// Runs for each text change in the search box. Trimmed text equal to the last search is
        /// ignored; otherwise running searches and locates are cancelled. Empty text clears the
        /// hits, and anything else starts a name search, waits for it, drops it if it was
        /// cancelled, filters the hits and jumps to the first. Exceptions are caught and ignored.
        /// </summary>
        private async Task FilterItemsBackground(string sSearch)
        {
            try
            {
                sSearch = sSearch.Trim();

                // Example: typing a trailing space after abc trims back to abc and starts nothing
                // new.
                if (m_sLastSearch == sSearch)
                {
                    return;
                }

                m_sLastSearch = sSearch;

                StopBackgroundSearch();

                if (sSearch.Count() == 0)
                {
                    m_arSearchResults = null;
                    SetSearchControlsState();
                    return;
                }

                m_arSearchResults = null;

                m_taskAsyncSearch = RepositoryApi.SearchAsync(GetRepositoryType(), GetRepositoryMode(), "", SearchBy.Name, sSearch, false);

                // Called now so the stats label shows the searching text while the request runs.
                SetSearchControlsState();

                // Local copy, since a later text change can replace m_taskAsyncSearch while this
                // search is being awaited.
                var oTaskAsyncSearch = m_taskAsyncSearch;
                var arResults = await oTaskAsyncSearch.Task;

                if (IsDisposed)
                {
                    return;
                }

                try
                {
                    // A search cancelled while it was being awaited is dropped. The finally clears
                    // the field if it still holds this search.
                    if (oTaskAsyncSearch.Cancelled)
                    {
                        return;
                    }
                }
                finally
                {
                    if (m_taskAsyncSearch == oTaskAsyncSearch)
                    {
                        m_taskAsyncSearch = null;
                    }
                }

                m_arSearchResults = arResults;

                FilterSearchResults();

                if (!m_arSearchResults.IsNull() && m_arSearchResults.Count > 0)
                {
                    m_iSearchIndex = 0;
                    // Not awaited; the tree moves to the hit in the background.
                    LocateSearchResult(m_arSearchResults[m_iSearchIndex]);
                }

                SetSearchControlsState();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In folders-only mode keeps only hits whose top-level ancestor is one of the root nodes.
        /// That ancestor is the last lineage entry, or the hit's own id when it has no lineage;
        /// LocateSearchResult reverses the lineage and starts at the root, so the last entry is the
        /// top one. Other modes keep every hit.
        /// </summary>
        private void FilterSearchResults()
        {
            if (IsShowFoldersOnly())
            {
                List<SearchRepositoryTreeItemsResult> oFoldersResults = new List<SearchRepositoryTreeItemsResult>();

                if (!treeRepository.Nodes.IsNull())
                {
                    foreach (SearchRepositoryTreeItemsResult result in m_arSearchResults)
                    {
                        var sNodeId = result.id;

                        if (result.lineage != null &&
                            result.lineage.Count > 0)
                        {
                            sNodeId = result.lineage[result.lineage.Count - 1].id;
                        }

                        // Find with false looks only at the root collection, not at deeper levels.
                        var selectedNodes = treeRepository.Nodes.Find(sNodeId, false);
                        if (selectedNodes.Count() > 0)
                        {
                            oFoldersResults.Add(result);
                        }
                    }
                }

                m_arSearchResults = oFoldersResults;
            }
        }

        /// <summary>
        /// Marks the current search and any lineage prefetch as cancelled. The tasks keep running;
        /// the code awaiting them checks Cancelled and drops their results.
        /// </summary>
        private void StopBackgroundSearch()
        {
            if (!m_taskAsyncSearch.IsNull())
            {
                m_taskAsyncSearch.Cancelled = true;
            }

            if (!m_arLocateSearchResults.IsNull())
            {
                m_arLocateSearchResults.ForEach(result => result.Cancelled = true);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread: directly when already there, otherwise through Invoke,
        /// which waits, or through BeginInvoke when bAsync is set.
        /// </summary>
        private void InvokeEx(Action oAction, bool bAsync = false)
        {
            if (InvokeRequired)
            {
                if (bAsync)
                {
                    BeginInvoke(oAction);
                }
                else
                {
                    Invoke(oAction);
                }
            }
            else
            {
                oAction();
            }
        }

        /// <summary>
        /// Previous and next buttons appear only with at least one hit, while the stats label is
        /// shown in every state this method sets.
        /// </summary>
        private void SetSearchControlsState()
        {
            InvokeEx(delegate
            {
                bool bHaveResults = m_arSearchResults != null && m_arSearchResults.Count > 0;

                m_btnSearchNext.Visible = bHaveResults;
                m_btnSearchPrev.Visible = bHaveResults;
                m_labelSearchStats.Visible = true;

                UpdateSearchStats();
            });
        }

        /// <summary>
        /// The label shows n/total when there are hits (index 1 of 5 shows 2/5), the searching text
        /// while an uncancelled search runs, the not-found text after a non-empty search with no
        /// hits, and nothing otherwise.
        /// </summary>
        private void UpdateSearchStats()
        {
            if (!m_labelSearchStats.Visible)
            {
                return;
            }

            string sStats = "";

            if (m_arSearchResults != null && m_arSearchResults.Count > 0)
            {
                sStats = String.Format("{0}/{1}", m_iSearchIndex + 1, m_arSearchResults.Count);
            }
            else if (!m_taskAsyncSearch.IsNull() && !m_taskAsyncSearch.Cancelled)
            {
                sStats = Properties.Resources.MemberSelectorTreeDlg_UpdateSearchStats_searching___;
            }
            else if (m_sLastSearch.Count() > 0)
            {
                sStats = Properties.Resources.MemberSelectorTreeDlg_UpdateSearchStats_not_found;
            }

            m_labelSearchStats.Text = sStats;
        }

        /// <summary>
        /// Brings the tree to one search hit. Its lineage is reversed so the walk starts at the
        /// root, and the children of every ancestor are requested together first; if any of those
        /// requests was cancelled meanwhile, it stops. It then steps down the lineage node by node
        /// and finally selects the hit. Starting with StopBackgroundSearch means a newer locate
        /// cancels an older one that is still waiting.
        /// </summary>
        private async Task LocateSearchResult(SearchRepositoryTreeItemsResult oSearchResult, bool bAsyncProcessing = true, bool bBypassCache = false)
        {
            StopBackgroundSearch();

            List<SearchRepositoryTreeItemsResult> lineageReversed = new List<SearchRepositoryTreeItemsResult>(oSearchResult.lineage);
            lineageReversed.Reverse();

            m_arLocateSearchResultTasks = new List<Task>();
            m_arLocateSearchResults = new List<AsyncState<List<RepositoryTreeItem>>>();

            // Prefetching every level first lets the later PopulateTree calls in
            // LocateInSubnodesOrRefresh fill nodes before returning whenever the cache hands back
            // the already finished request.
            foreach (SearchRepositoryTreeItemsResult result in lineageReversed)
            {
                MemberSearchRequest oMemberRequest = new MemberSearchRequest(result.id, "");
                AsyncState<List<RepositoryTreeItem>> oResultState = m_oFoldersCache.GetChildren(oMemberRequest, new CancellationToken(), bBypassCache: bBypassCache);

                m_arLocateSearchResults.Add(oResultState);
                m_arLocateSearchResultTasks.Add(oResultState.Task);
            }

            try
            {
                if (bAsyncProcessing)
                {
                    await Task.WhenAll(m_arLocateSearchResultTasks.ToArray());
                }
                else
                {
                    Task.WaitAll(m_arLocateSearchResultTasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
                ApiHelper.ProcessAsyncException(ex, () =>
                {
                    RepositoryBrowserDlg.HideDropdown();
                });
            }

            if (IsDisposed)
            {
                return;
            }

            // The finally clears the shared lists on every path, including the early returns, so
            // StopBackgroundSearch no longer reaches this locate.
            try
            {
                if (m_arLocateSearchResults.IsNull())
                {
                    return;
                }

                foreach (var arSearchResult in m_arLocateSearchResults)
                {
                    if (arSearchResult.Cancelled)
                    {
                        return;
                    }
                }
            }
            finally
            {
                m_arLocateSearchResultTasks = null;
                m_arLocateSearchResults = null;
            }

            TreeNode oParentNode = null;
            // Stops at the first ancestor that can't be found; the hit is then looked for under
            // the deepest ancestor reached, or at the root if none was found.
            foreach (SearchRepositoryTreeItemsResult result in lineageReversed)
            {
                if (!LocateInSubnodesOrRefresh(ref oParentNode, result.id, bBypassCache))
                {
                    break;
                }
            }

            if (LocateInSubnodesOrRefresh(ref oParentNode, oSearchResult.id, bBypassCache))
            {
                InvokeEx(delegate
                {
                    treeRepository.SelectedNode = oParentNode;
                    treeRepository.SelectedNode.EnsureVisible();
                });
            }
        }

        /// <summary>
        /// Finds the node with id sId under oParentNode, or at the root, and on success moves
        /// oParentNode to it. A miss under a non-root parent repopulates that parent and looks
        /// again, while a miss at the root gets no refresh. With bBypassCache the refresh blocks;
        /// without it, the second Find sees the new nodes only if PopulateTree finished before
        /// returning.
        /// </summary>
        private bool LocateInSubnodesOrRefresh(ref TreeNode oParentNode, string sId, bool bBypassCache)
        {
            TreeNodeCollection oNodes = null;

            if (oParentNode.IsNull())
            {
                oNodes = treeRepository.Nodes;
            }
            else
            {
                oNodes = oParentNode.Nodes;
            }

            TreeNode[] arNodes = oNodes.Find(sId, false);

            if (arNodes.Count() == 0 && !oParentNode.IsNull())
            {
                PopulateTree(oParentNode, bAsyncProcessing: !bBypassCache, bBypassCache: bBypassCache);

                oNodes = oParentNode.Nodes;
                arNodes = oNodes.Find(sId, false);
            }

            // The first match is taken.
            if (arNodes.Count() > 0)
            {
                oParentNode = arNodes[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lays out the controls by hand on each resize. Name mode puts the name label, name box
        /// and folder toggle in a row at the top, the action buttons at the bottom right and, with
        /// folders shown, the group box between them holding the search box, tree and add-folder
        /// button. Other modes stack the search box, the tree and the bottom button row. Example: a
        /// 300 by 400 client with a 20 px search box gives the tree top 36 and height 400 - 36 - 10
        /// - 23 - 6 = 325, ending 6 px above the action button at 367.
        /// </summary>
        private void ResizeLayout()
        {
            try
            {
                SuspendLayout();

                Rectangle rcClient = ClientRectangle;
                int cxWidth = rcClient.Width - 2 * ciMargin;

                if (IsEnableName())
                {
                    labelName.SetBounds(ciMargin, ciMargin + (buttonSelectFolder.Height - labelName.Height) / 2, 0, 0, BoundsSpecified.Location);
                    buttonSelectFolder.SetBounds(rcClient.Width - ciMargin - buttonSelectFolder.Width, ciMargin, 0, 0, BoundsSpecified.Location);
                    // Fills the gap between label and toggle button, 6 px from each. Example:
                    // width 400, a toggle 89 wide at left 301 and a label ending at 48 give a box
                    // starting at 54 and 301 - 6 - 48 - 6 = 241 wide.
                    textName.SetBounds(labelName.Right + ciControlSpacing, ciMargin + (buttonSelectFolder.Height - textName.Height) / 2,
                                        buttonSelectFolder.Left - ciControlSpacing - labelName.Right - ciControlSpacing, 0,
                                        BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);

                    Rectangle rcButtonOpen = buttonOpen.Bounds;
                    buttonOpen.SetBounds(rcClient.Width - ciMargin - rcButtonOpen.Width, rcClient.Height - ciMargin - rcButtonOpen.Height, 0, 0, BoundsSpecified.Location);
                    buttonCancel.SetBounds(buttonOpen.Left - ciControlSpacing - buttonOpen.Width, buttonOpen.Top, 0, 0, BoundsSpecified.Location);

                    if (m_bShowFolders)
                    {
                        int cyTop = buttonSelectFolder.Bottom + ciMargin;
                        m_groupFolders.SetBounds(ciMargin, cyTop, cxWidth, buttonOpen.Top - ciMargin - cyTop);

                        Rectangle rcFolderBox = m_groupFolders.DisplayRectangle;

                        // 6 px inset on each side inside the group box's display area.
                        int cxFolderBox = rcFolderBox.Width - 2 * 6;

                        int cxFolder = rcFolderBox.Left + 6;
                        int cyFolder = rcFolderBox.Top + 3;

                        textSearch.SetBounds(cxFolder, cyFolder, cxFolderBox, 0, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);
                        buttonAddFolder.SetBounds(cxFolder, m_groupFolders.DisplayRectangle.Bottom - 6 - buttonAddFolder.Height, 0, 0, BoundsSpecified.Location);

                        Rectangle rcSearch = textSearch.Bounds;
                        int cyTree = rcSearch.Bottom + 6;
                        treeRepository.SetBounds(cxFolder, cyTree, cxFolderBox, buttonAddFolder.Top - cyTree - 6);
                    }
                }
                else
                {
                    textSearch.SetBounds(ciMargin, ciMargin, cxWidth, 0, BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);

                    Rectangle rcOpen = buttonOpen.Bounds;
                    buttonOpen.SetBounds(rcClient.Width - ciMargin - rcOpen.Width, rcClient.Height - ciMargin - rcOpen.Height, rcOpen.Width, rcOpen.Height);

                    Rectangle rcSearch = textSearch.Bounds;
                    int cyTree = rcSearch.Bottom + ciControlSpacing;
                    treeRepository.SetBounds(ciMargin, cyTree, cxWidth, rcClient.Height - cyTree - ciMargin - rcOpen.Height - ciControlSpacing);
                    
                    buttonAddFolder.SetBounds(ciMargin, buttonOpen.Bounds.Top, buttonAddFolder.Width, buttonAddFolder.Height);
                    
                    buttonCancel.SetBounds(buttonOpen.Left - ciControlSpacing - buttonOpen.Width, buttonOpen.Top, 0, 0, BoundsSpecified.Location);

                    // Only a visible dropdown records its bounds, which PositionAndSize reuses for
                    // the next dropdown.
                    if (Visible)
                    {
                        m_rcLastBounds = Bounds;
                    }
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// A dropdown's window class gets the drop-shadow style. The value is read when the window
        /// is created, so it follows m_bModalWnd at that moment.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cpParams = base.CreateParams;

                if (!IsModalForm())
                {
                    cpParams.ClassStyle |= NativeMethods.CS_DROPSHADOW;
                }

                return cpParams;
            }
        }

        /// <summary>
        /// Adds the next, previous and clear buttons and the stats label into the search box, each
        /// reporting width changes through the handlers below so the text margin can follow them.
        /// </summary>
        private void ConfigureSearchBox()
        {
            MemberSelectorTreeDlg.AddTextBoxButton(out m_btnSearchNext, textSearch,
                                                    Properties.Resources.NextSearchButton,
                                                    Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Next_result__DOWN_button_,
                                                    new EventHandler(btn_SearchNextClick),
                                                    new EventHandler(OnSearchButtonsVisibleChanged));
            MemberSelectorTreeDlg.AddTextBoxButton(out m_btnSearchPrev, textSearch,
                                                    Properties.Resources.PrevSearchButton,
                                                    Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Previous_result__UP_button_,
                                                    new EventHandler(btn_SearchPrevClick),
                                                    new EventHandler(OnSearchButtonsVisibleChanged));
            MemberSelectorTreeDlg.AddSearchBoxLabel(out m_labelSearchStats, textSearch, new EventHandler(OnSearchStatLabelWidthChanged));
            MemberSelectorTreeDlg.AddTextBoxButton(out m_btnClear, textSearch,
                                                    Properties.Resources.ClearSearchButton,
                                                    Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Clear_Search,
                                                    new EventHandler(btn_ClearClick),
                                                    new EventHandler(OnSearchButtonsVisibleChanged));
        }

        /// <summary>
        /// Clearing a non-empty box fires TextChanged, which runs FilterItemsBackground with empty
        /// text and clears the hits.
        /// </summary>
        private void btn_ClearClick(object sender, EventArgs e)
        {
            textSearch.Clear();
        }

        private void btn_SearchNextClick(object sender, EventArgs e)
        {
            SearchNext(true);
        }

        private void btn_SearchPrevClick(object sender, EventArgs e)
        {
            SearchNext(false);
        }

        /// <summary>
        /// Steps to the next or previous hit with wrap-around and moves the tree to it. Example
        /// with 3 hits: next from index 2 goes to 0, and previous from 0 goes to 2. With no hits
        /// nothing happens, and errors are ignored.
        /// </summary>
        private void SearchNext(bool bNext)
        {
            try
            {
                if (m_arSearchResults == null || m_arSearchResults.Count == 0)
                {
                    return;
                }

                if (bNext)
                {
                    ++m_iSearchIndex;

                    if (m_iSearchIndex >= m_arSearchResults.Count)
                    {
                        m_iSearchIndex = 0;
                    }
                }
                else
                {
                    --m_iSearchIndex;

                    if (m_iSearchIndex < 0)
                    {
                        m_iSearchIndex = m_arSearchResults.Count - 1;
                    }
                }

                // Not awaited, so the stats update below shows the new position right away.
                LocateSearchResult(m_arSearchResults[m_iSearchIndex]);

                UpdateSearchStats();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the width of a button that became visible to the reserved total and subtracts it
        /// when the button hides, subtracting only while the total is positive, then reapplies the
        /// margin.
        /// </summary>
        private void OnSearchButtonsVisibleChanged(object sender, EventArgs e)
        {
            Control cBtn = (Control)sender;
            int cxBtn = cBtn.Width;

            if (cBtn.Visible)
            {
                m_iSearchStatLabelWidth += cxBtn;
            }
            else if (m_iSearchStatLabelWidth > 0)
            {
                m_iSearchStatLabelWidth -= cxBtn;
            }
            else
            {
                return;
            }

            SetSearchBoxMargin();
        }

        /// <summary>
        /// Sets the total to the label's width when it is visible, or to zero, replacing whatever
        /// the buttons had added, then reapplies the margin.
        /// </summary>
        private void OnSearchStatLabelWidthChanged(object sender, EventArgs e)
        {
            Label cLabel = (Label)sender;
            int cxLabel = cLabel.Width;

            if (cLabel.Visible)
            {
                m_iSearchStatLabelWidth = cxLabel;
            }
            else
            {
                m_iSearchStatLabelWidth = 0;
            }

            SetSearchBoxMargin();
        }

        /// <summary>
        /// EM_SETMARGINS takes the width in the high word of lParam, hence the 16-bit shift.
        /// </summary>
        private void SetSearchBoxMargin()
        {
            int iMargin = m_iSearchStatLabelWidth + m_iSearchButtonsWidth;
            NativeMethods.SendMessage(textSearch.Handle, NativeMethods.WindowsMessagesEnum.EM_SETMARGINS, new IntPtr(2), new IntPtr(iMargin << 16));
        }

        private void OnResize(object sender, EventArgs e)
        {
            ResizeLayout();
        }

        /// <summary>
        /// Handles keys for the whole form because KeyPreview is on. Escape closes; Enter in the
        /// search box moves focus to the tree and elsewhere selects; Up and Down in the search box
        /// step through hits and are marked handled so the box doesn't also act on them. Errors are
        /// shown to the user.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        HideDropdown();
                        break;
                    case Keys.Return:
                        if (textSearch.Focused)
                        {
                            treeRepository.Select();
                        }
                        else
                        {
                            OnSelectItem();
                        }
                        break;

                    case Keys.Up:
                        if (textSearch.Focused)
                        {
                            SearchNext(false);
                            e.Handled = true;
                        }
                        break;
                    case Keys.Down:
                        if (textSearch.Focused)
                        {
                            SearchNext(true);
                            e.Handled = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Dropdown only: draws the size grip in the bottom-right cGrip square and a one-pixel
        /// frame just inside the edge, since the borderless window has no frame of its own.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (!IsModalForm())
            {
                Rectangle rcGrip = new Rectangle(ClientSize.Width - cGrip, ClientSize.Height - cGrip, cGrip, cGrip);
                ControlPaint.DrawSizeGrip(e.Graphics, BackColor, rcGrip);

                Rectangle rcCaption = new Rectangle(0, 0, ClientSize.Width, 0);

                e.Graphics.FillRectangle(Brushes.DarkBlue, rcCaption);

                Rectangle rc = DisplayRectangle;
                rc.Inflate(-1, -1);
                e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), rc);
            }
        }

        /// <summary>
        /// For the borderless dropdown, answers hit tests by region: above the client area, the
        /// bottom-right grip square, the right strip and the bottom strip each return their own
        /// code. The corner is checked before the two strips so it takes precedence. Other points,
        /// and every message of a modal form, go to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!IsModalForm() && m.Msg == NativeMethods.WM_NCHITTEST)
            {
                // The screen point is packed as two signed 16-bit values; casting through short
                // keeps negative coordinates on monitors left of or above the primary one.
                Point ptLocation = new Point(unchecked((short)(m.LParam.ToInt32() & 0xFFFF)), unchecked((short)(m.LParam.ToInt32() >> 16)));
                ptLocation = PointToClient(ptLocation);

                if (ptLocation.Y < 0)
                {
                    m.Result = new System.IntPtr(2);
                    return;
                }
                else if (ptLocation.X >= ClientSize.Width - cGrip && ptLocation.Y >= ClientSize.Height - cGrip)
                {
                    m.Result = new System.IntPtr(17);
                    return;
                }
                else if (ptLocation.X >= ClientSize.Width - cGrip)
                {
                    m.Result = new System.IntPtr(11);
                    return;
                }
                else if (ptLocation.Y >= ClientSize.Height - cGrip)
                {
                    m.Result = new System.IntPtr(15);
                    return;
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Shows the clear button only while there is text and starts the background search without
        /// awaiting it; errors are ignored.
        /// </summary>
        private void textSearch_TextChanged(object sender, EventArgs e)
        {
            try
            {
                m_btnClear.Visible = textSearch.Text.Length != 0;
                FilterItemsBackground(textSearch.Text);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the node's children before it opens.
        /// </summary>
        private void treeRepository_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            LoadSubnodes(e.Node);
        }

        private void treeRepository_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }

            bool bNodeSelected = (e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected;
            bool bNodeBlured = !e.Node.TreeView.Focused;

            if (bNodeSelected && bNodeBlured)
            {
                Font f = e.Node.NodeFont ?? e.Node.TreeView.Font;
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                TextRenderer.DrawText(e.Graphics, e.Node.Text, f, e.Bounds, SystemColors.HighlightText);
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Add Folder is enabled only when the selected node's item allows subfolders.
        /// </summary>
        private bool IsAddFolderEnabled()
        {
            if (!treeRepository.SelectedNode.IsNull())
            {
                RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(treeRepository.SelectedNode);

                if (!oNodeInfo.IsNull() && !oNodeInfo.m_oItemInfo.IsNull())
                {
                    return oNodeInfo.m_oItemInfo.IsSubFolderCreatable();
                }
            }

            return false;
        }

        /// <summary>
        /// A modal form with a name box can proceed with any selection or none; otherwise the
        /// selected item must be selectable.
        /// </summary>
        private bool IsOpenEnabled()
        {
            if (IsModalForm() && m_bEnableName)
            {
                return true;
            }

            if (!treeRepository.SelectedNode.IsNull())
            {
                RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(treeRepository.SelectedNode);
                if (!oNodeInfo.IsNull() && !oNodeInfo.m_oItemInfo.IsNull())
                {
                    return oNodeInfo.m_oItemInfo.IsSelectable();
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the name prompt for a new folder; EnterName_OnOk then creates it under the
        /// selected node.
        /// </summary>
        private void buttonAddFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if (!IsAddFolderEnabled())
                {
                    return;
                }

                EnterName.DisplayModalDialog(Properties.Resources.EnterName_AddFolder_Title, Properties.Resources.EnterName_AddFolder_Caption, Properties.Resources.EnterName_AddFolder_Value, EnterName_OnOk, EnterName_OnCancel);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Creates the folder on the server under the selected node, then reloads that node,
        /// blocking and with the cache bypassed, so the new folder is present before the node
        /// expands. Returns false for a blank name, a null result or an error, which is shown.
        /// </summary>
        private bool EnterName_OnOk(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oNode = treeRepository.SelectedNode;
                    RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oNode);

                    var newItem = RepositoryApi.AddNewItem(GetRepositoryType(), GetRepositoryMode(), oNodeInfo.m_oItemInfo.id, sNewName, "folder"
                        );

                    if (!newItem.IsNull())
                    {
                        PopulateTree(oNode, bAsyncProcessing: false, bBypassCache: true);
                        oNode.Expand();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        private void EnterName_OnCancel()
        {
        }

        /// <summary>
        /// Selection changes made while DisableUIEvents is active are ignored here.
        /// </summary>
        private void treeRepository_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (DisableUIEvents.IsDisableUIEvents())
            {
                return;
            }

            OnTreeSelectionChanged();
        }

        /// <summary>
        /// Recomputes both button states from the current selection.
        /// </summary>
        private void OnTreeSelectionChanged()
        {
            buttonAddFolder.Enabled = IsAddFolderEnabled();
            buttonOpen.Enabled = IsOpenEnabled();
        }

        private void treeRepository_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
        }

        /// <summary>
        /// Starts a drag only for items that allow it.
        /// </summary>
        private void treeRepository_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (GetTreeItemInfo((e.Item as TreeNode)).m_oItemInfo.IsDraggable())
            {
                BeginDrag((e.Item as TreeNode));
            }
        }

        /// <summary>
        /// Builds a custom drag image and runs the drag. The bitmap is at most 256 by 256, with the
        /// icon at the left and the node text from the tree indent onward with an ellipsis.
        /// Example: a 300 px wide node with indent 19 gives a 256 px bitmap and a text area of 256
        /// - 19 = 237 px. The scroll timer exists only around DoDragDrop, which blocks until the
        /// drop or cancel.
        /// </summary>
        private void BeginDrag(TreeNode oTreeNode)
        {
            // DragOver changes the selection while dragging; the end delegate refreshes the
            // buttons afterwards.
            using (new DisableUIEvents(null, delegate { OnTreeSelectionChanged(); }))
            {
                ImageList oDragItem = new ImageList();
                int cyHeight = Math.Min(256, oTreeNode.Bounds.Height);
                int cxWidth = Math.Min(256, oTreeNode.Bounds.Size.Width + treeRepository.Indent);
                oDragItem.ImageSize = new Size(cxWidth, cyHeight);

                Bitmap bmpDraggedImage = new Bitmap(cxWidth, cyHeight);
                Graphics oDestGraph = Graphics.FromImage(bmpDraggedImage);
                oDestGraph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                Image oSourceImage = treeRepository.ImageList.Images[IconIndexFromItemType(GetTreeItemInfo(oTreeNode).m_oItemInfo)];
                oDestGraph.DrawImage(oSourceImage, 0, (oDestGraph.VisibleClipBounds.Height - oSourceImage.Height) / 2 + 1);

                RectangleF rcDest = oDestGraph.VisibleClipBounds;
                rcDest.X = treeRepository.Indent;

                if (rcDest.Right > 256)
                {
                    //Truncate oversized image to fit drag drop buffer requirements
                    rcDest.Width = 256 - rcDest.X;
                }

                StringFormat oStringFormat = new StringFormat(StringFormat.GenericTypographic);
                oStringFormat.Trimming = StringTrimming.EllipsisCharacter;
                oStringFormat.LineAlignment = StringAlignment.Center;

                oDestGraph.DrawString(oTreeNode.Text, treeRepository.Font, new SolidBrush(treeRepository.ForeColor), rcDest, oStringFormat);

                oDragItem.Images.Add(bmpDraggedImage);

                Point p = treeRepository.PointToClient(Control.MousePosition);

                // Hotspot that keeps the pointer's offset inside the node, shifted by the indent
                // the image adds before the text.
                int dragX = p.X + treeRepository.Indent - oTreeNode.Bounds.Left;
                int dragY = p.Y - oTreeNode.Bounds.Top + 3;

                NativeMethods.ImageList_BeginDrag(
                    oDragItem.Handle, 0, dragX, dragY);

                // false creates and starts the timer; the true call after DoDragDrop removes it.
                CreateDragTimer(false);
                DoDragDrop(oTreeNode, DragDropEffects.Move);
                CreateDragTimer(true);

                NativeMethods.ImageList_EndDrag();
            }
        }

        private void oDragScrollTimer_Tick(object sender, EventArgs e)
        {
            ScrollTree();
        }

        /// <summary>
        /// Accepts only tree nodes dropped on this tree. It stops scrolling, hides the drag image
        /// and moves the dragged item onto the node under the pointer; errors are shown.
        /// </summary>
        private void treeRepository_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (sender != treeRepository || !e.Data.GetDataPresent(typeof(TreeNode)))
                {
                    return;
                }

                CreateDragTimer(true);

                NativeMethods.ImageList_DragLeave(treeRepository.Handle);

                MoveTreeItem(e.Data.GetData(typeof(TreeNode)) as TreeNode, GetDropNode(e));
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Moves an item on the server and refreshes the tree. Both nodes must exist, the source
        /// must be draggable and the destination must accept drops, or nothing happens. Afterwards
        /// the moved item is found again by id and selected.
        /// </summary>
        private void MoveTreeItem(TreeNode oSourceNode, TreeNode oDestinationNode)
        {
            using (new DisableUIEvents(OnBeforeTreeUpdate, OnAfterTreeUpdate))
            {
                if (oSourceNode.IsNull() || oDestinationNode.IsNull())
                {
                    return;
                }

                RepositoryTreeItem oSourceItemInfo = GetTreeItemInfo(oSourceNode).m_oItemInfo;
                RepositoryTreeItem oDestinationItemInfo = GetTreeItemInfo(oDestinationNode).m_oItemInfo;

                if (!oSourceItemInfo.IsDraggable() || !oDestinationItemInfo.IsDroppableUpon())
                {
                    return;
                }

                var oTreeItem = RepositoryApi.MoveItem(GetRepositoryType(), GetRepositoryMode(), oSourceItemInfo.id, oDestinationItemInfo.id);

                if (!oTreeItem.IsNull())
                {
                    //It is necessary to call for both source and destination folders due to it is unknown if object was moved up or down;
                    TreeNode oSourceParentNode = oSourceNode.Parent;

                    // A root-level source has a null parent, and then the root is repopulated.
                    PopulateTree(oSourceParentNode, bAsyncProcessing: false, bBypassCache: true);
                    PopulateTree(oDestinationNode, bAsyncProcessing: false, bBypassCache: true);

                    SelectTreeNodeById(oTreeItem.id);
                }
            }
        }

        /// <summary>
        /// Timer handling around a drag: true disables and drops the timer if there is one, false
        /// creates a new one firing ScrollTree every 200 ms.
        /// </summary>
        private void CreateDragTimer(bool bKillTimer)
        {
            if (bKillTimer)
            {
                if (!m_oDragScrollTimer.IsNull())
                {
                    m_oDragScrollTimer.Enabled = false;
                    m_oDragScrollTimer = null;
                }
            }
            else
            {
                m_oDragScrollTimer = new System.Windows.Forms.Timer();
                m_oDragScrollTimer.Interval = 200;
                m_oDragScrollTimer.Tick += new EventHandler(oDragScrollTimer_Tick);
                m_oDragScrollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Node under the drag point, or null over empty space; the event's screen coordinates are
        /// first converted to tree client coordinates.
        /// </summary>
        private TreeNode GetDropNode(DragEventArgs e)
        {
            Point pmouse = treeRepository.PointToClient(new Point(e.X, e.Y));
            return treeRepository.GetNodeAt(pmouse);
        }

        private void treeRepository_DragEnter(object sender, DragEventArgs e)
        {
            if (sender != treeRepository)
            {
                return;
            }

            // Uses the timer that BeginDrag created for a drag started in this tree.
            if (!m_oDragScrollTimer.IsNull())
            {
                m_oDragScrollTimer.Enabled = true;
            }
            // Shows the drag image at the entry point, offset by the tree's position.
            NativeMethods.ImageList_DragEnter(treeRepository.Handle, e.X - treeRepository.Left, e.Y - treeRepository.Top);

            // Move is offered on entry; DragOver narrows it for each target.
            e.Effect = DragDropEffects.Move;
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            try
            {
                OnSelectItem();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Shared by the button, Enter and double-click, and does nothing while the action isn't
        /// enabled. The flag is set after OpenItem and before HideDropdown so OnClosed receives
        /// true.
        /// </summary>
        private void OnSelectItem()
        {
            if (!IsOpenEnabled())
            {
                return;
            }

            OpenItem();

            m_bItemSelected = true;

            HideDropdown();
        }

        /// <summary>
        /// Hides the browser while bStart is true and shows it again on a false call; with no
        /// instance it does nothing.
        /// </summary>
        public static void OnActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(bool bStart)
        {
            if (!m_oRepositoryBrowser.IsNull())
            {
                m_oRepositoryBrowser.Visible = !bStart;
            }
        }

        /// <summary>
        /// Passes the choice to the caller. In name mode the typed name is sent, and the selected
        /// item only while the folder area is shown. The callback runs inline for a modal form and
        /// goes through the current dispatcher for a dropdown. After a successful save with a name
        /// and a selected folder, it searches the repository by that name and, on exactly one
        /// match, moves that item into the folder.
        /// </summary>
        private void OpenItem()
        {
            using (new DisableUIEvents(null, null))
            {
                string sNewName = "";
                RepositoryTreeItem oSelectedItem = null;

                if (IsEnableName())
                {
                    sNewName = textName.Text;
                }

                if (!treeRepository.IsNull() && !treeRepository.SelectedNode.IsNull())
                {
                    oSelectedItem = GetTreeItemInfo(treeRepository.SelectedNode).m_oItemInfo;
                }

                if (IsEnableName() && !m_bShowFolders)
                {
                    oSelectedItem = null;
                }

                bool bCallBackSuccess = false;

                if (!m_fnOnItemSelected.IsNull())
                {
                    Action CallOnSelected = delegate
                    {
                        bCallBackSuccess = m_fnOnItemSelected(m_eType, oSelectedItem, sNewName);
                    };

                    if (IsModalForm())
                    {
                        CallOnSelected();
                    }
                    else
                    {
                        // Handed to the dispatcher through InvokeQueued instead of being called
                        // here; the success check below reads bCallBackSuccess, which the inline
                        // modal call sets.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(delegate { CallOnSelected(); });
                    }

                    if (IsEnableName())
                    {
                        if (bCallBackSuccess && !string.IsNullOrWhiteSpace(sNewName)
                            && NeonExtensions.NotNull(oSelectedItem) && oSelectedItem.GetItemType() == RepositoryTreeType.Folder)
                        {
                            List<SearchRepositoryTreeItemsResult> oSearchResult = RepositoryApi.Search(GetRepositoryType(), GetRepositoryMode(), "", SearchBy.Name, sNewName, true);
                            // Only a single match is moved; zero or several matches leave
                            // everything where it is.
                            if (!NeonExtensions.IsNull(oSearchResult) && oSearchResult.Count == 1)
                            {
                                RepositoryApi.MoveItem(GetRepositoryType(), GetRepositoryMode(), oSearchResult[0].id, oSelectedItem.id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the drag image, makes the node under the pointer the target with an effect based
        /// on whether it accepts drops, and expands a collapsed node with children when the pointer
        /// is over its plus/minus. The drag image is hidden around each tree change, and the effect
        /// is updated only when the target node changes.
        /// </summary>
        private void treeRepository_DragOver(object sender, DragEventArgs e)
        {
            // Converted relative to the form, then offset by the tree's location to get
            // tree-relative coordinates for the drag image.
            Point ptMouse = this.PointToClient(new Point(e.X, e.Y));

            NativeMethods.ImageList_DragMove(ptMouse.X - treeRepository.Left, ptMouse.Y - treeRepository.Top);

            TreeNode oDropNode = GetDropNode(e);

            if (oDropNode.IsNull())
            {
                return;
            }

            if (oDropNode != m_oDropTargetNode)
            {
                // Only a node whose bottom lies inside the tree's client area becomes the target.
                if (oDropNode.Bounds.Bottom < treeRepository.ClientRectangle.Bottom)
                {
                    m_oDropTargetNode = oDropNode;

                    e.Effect = (GetTreeItemInfo(oDropNode).m_oItemInfo.IsDroppableUpon() ? DragDropEffects.Move : DragDropEffects.None);

                    NativeMethods.ImageList_DragShowNolock(false);
                    treeRepository.SelectedNode = oDropNode;
                    NativeMethods.ImageList_DragShowNolock(true);
                }
            }

            Point pt = treeRepository.PointToClient(Cursor.Position);
            if (treeRepository.HitTest(pt).Location == TreeViewHitTestLocations.PlusMinus)
            {
                RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oDropNode);

                if (!oDropNode.IsExpanded && oNodeInfo.m_oItemInfo.hasChildren)
                {
                    NativeMethods.ImageList_DragShowNolock(false);
                    oDropNode.Expand();
                    NativeMethods.ImageList_DragShowNolock(true);
                }
            }
        }

        /// <summary>
        /// Timer tick during a drag: scrolls one line down when the pointer is within 40 px of the
        /// tree's bottom, and one line up when it is near the top.
        /// </summary>
        private void ScrollTree()
        {
            Point pt = treeRepository.PointToClient(Cursor.Position);
            int i = -1;

            if (pt.Y + 40f > treeRepository.Height)
            {
                i = (int)NativeMethods.ScrollBarDirection.SB_LINEDOWN;
            }
            else if (pt.Y < treeRepository.Top + 40f)
            {
                i = (int)NativeMethods.ScrollBarDirection.SB_LINEUP;
            }

            if (i != -1)
            {
                NativeMethods.ImageList_DragShowNolock(false);
                NativeMethods.SendMessage(treeRepository.Handle, NativeMethods.WindowsMessagesEnum.WM_VSCROLL, new IntPtr(i), new IntPtr(0));
                NativeMethods.ImageList_DragShowNolock(true);
            }
        }

        /// <summary>
        /// Pausing the timer stops auto-scroll while the pointer is outside; DragEnter starts it
        /// again.
        /// </summary>
        private void treeRepository_DragLeave(object sender, EventArgs e)
        {
            if (!m_oDragScrollTimer.IsNull())
            {
                m_oDragScrollTimer.Enabled = false;
            }
            NativeMethods.ImageList_DragLeave(treeRepository.Handle);
        }

        private void treeRepository_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Opens a rename prompt prefilled with the selected item's name and picks the handler by
        /// type; unlisted types get no prompt. Errors are shown.
        /// </summary>
        private void menuRenameItem_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode selectedNode = treeRepository.SelectedNode;
                RepositoryTreeItemInfo nodeInfo = GetTreeItemInfo(selectedNode);
                switch (nodeInfo.m_oItemInfo.GetItemType())
                {
                    case RepositoryTreeType.Folder:
                        EnterName.DisplayModalDialog(Properties.Resources.EnterName_RenameFolder_Title, Properties.Resources.EnterName_AddFolder_Caption, nodeInfo.m_oItemInfo.name, RenameFolder, null);
                        break;
                    case RepositoryTreeType.View:
                    case RepositoryTreeType.EsmView:
                        EnterName.DisplayModalDialog(Properties.Resources.EnterName_RenameView_Title, Properties.Resources.EnterName_AddFolder_Caption, nodeInfo.m_oItemInfo.name, RenameView, null);
                        break;
                    case RepositoryTreeType.Report:
                        EnterName.DisplayModalDialog(Properties.Resources.EnterName_RenameReport_Title, Properties.Resources.EnterName_AddFolder_Caption, nodeInfo.m_oItemInfo.name, RenameReport, null);
                        break;
                    case RepositoryTreeType.Snapshot:
                        EnterName.DisplayModalDialog(Properties.Resources.EnterName_RenameReport_Title, Properties.Resources.EnterName_AddFolder_Caption, nodeInfo.m_oItemInfo.name, RenameSnapshot, null);
                        break;
                    case RepositoryTreeType.CalcScript:
                        EnterName.DisplayModalDialog(Properties.Resources.EnterName_RenameCalculation_Title, Properties.Resources.EnterName_AddFolder_Caption, nodeInfo.m_oItemInfo.name, RenameCalculation, null);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Renames the folder on the server and reloads its parent, blocking and with the cache
        /// bypassed. Returns true only when the server returned the renamed item.
        /// </summary>
        private bool RenameFolder(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oSelectedNode);

                    var renamedFolder = RepositoryApi.RenameItem(GetRepositoryType(), oNodeInfo.m_oItemInfo.id, sNewName);
                    if (!renamedFolder.IsNull())
                    {
                        PopulateTree(oSelectedNode.Parent, bAsyncProcessing: false, bBypassCache: true);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Renames a view through the ESM or the standard call using its first model, then reloads
        /// the tree reselecting it by id and reactivates the current context. An item without
        /// models throws at the index, and the message is shown.
        /// </summary>
        private bool RenameView(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    RepositoryTreeItem oItemInfo = GetTreeItemInfo(oSelectedNode).m_oItemInfo;
                    string sOldName = oItemInfo.name;

                    string sModel = oItemInfo.GetModels()[0];
                    if (oItemInfo.IsEsmItem())
                    {
                        RepositoryApi.RenameESMView(oItemInfo.artifactId, sModel, sOldName, sNewName);
                    }
                    else
                    {
                        RepositoryApi.RenameView(oItemInfo.artifactId, sModel, sOldName, sNewName);
                    }

                    // Not awaited; the reload finishes in the background after the prompt has got
                    // true back.
                    ReloadTree(oItemInfo.id, SearchBy.Id, true);
                    NorvoNorCF.Get.ReactivateCurrentContext();

                    return true;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Same flow as RenameView for reports, which need no model.
        /// </summary>
        private bool RenameReport(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    RepositoryTreeItem oItemInfo = GetTreeItemInfo(oSelectedNode).m_oItemInfo;
                    string sOldName = oItemInfo.name;

                    RepositoryApi.RenameReport(oItemInfo.artifactId, sOldName, sNewName);

                    ReloadTree(oItemInfo.id, SearchBy.Id, true);
                    NorvoNorCF.Get.ReactivateCurrentContext();

                    return true;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Renames a calculation script in its first model and reports the renamed object with the
        /// old id through OnRepoItemRenamed before reloading. Missing item info returns false; an
        /// item without models throws, and the message is shown.
        /// </summary>
        private bool RenameCalculation(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oSelectedNode);
                    if (NeonExtensions.IsNull(oNodeInfo))
                    {
                        return false;
                    }

                    RepositoryTreeItem oItemInfo = oNodeInfo.m_oItemInfo;
                    List<string> arModels = oItemInfo.GetModels();

                    if (arModels.Count == 0)
                    {
                        throw new Exception(string.Format("Item {0} doesn't have an associated model", oItemInfo.name));
                    }

                    UiObject oRenamedItem = RepositoryApi.RenameCalculation(arModels[0], oItemInfo.name, sNewName);
                    NorvoNorCF.Get.OnRepoItemRenamed(oRenamedItem, oItemInfo.id);

                    ReloadTree(oItemInfo.id, SearchBy.Id, true);
                    NorvoNorCF.Get.ReactivateCurrentContext();
                    return true;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Renames a snapshot by id and reloads the tree at the same id.
        /// </summary>
        private bool RenameSnapshot(string sNewName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(sNewName))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    string sImgID = GetTreeItemInfo(oSelectedNode).m_oItemInfo.id;

                    RepositoryApi.RenameSnapshot(sImgID, sNewName);

                    ReloadTree(sImgID, SearchBy.Id, true);
                    NorvoNorCF.Get.ReactivateCurrentContext();
                    return true;
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Refreshes the first node of the given type, found depth-first, but only if it has been
        /// expanded; an unloaded node loads fresh data on its first expand.
        /// </summary>
        private void ReloadTreeNodeByType(RepositoryTreeType eItemType)
        {
            TreeNode oParentNode = FindTreeNodeByCriteria(delegate (RepositoryTreeItem oItem) { return oItem.GetItemType() == eItemType; });

            if (oParentNode.NotNull() && GetTreeItemInfo(oParentNode).WasExpanded)
            {
                PopulateTree(oParentNode, bAsyncProcessing: false, bBypassCache: true);
            }
        }

        /// <summary>
        /// Deletes the selected item after confirmation, dispatching by type, then reloads the tree
        /// with its parent selected and expanded. Types without a case return before the reload,
        /// and errors are shown.
        /// </summary>
        private void menuDeleteItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (new DisableUIEvents(null, null))
                {
                    TreeNode oSelectedNode = treeRepository.SelectedNode;
                    RepositoryTreeItem oItemInfo = GetTreeItemInfo(oSelectedNode).m_oItemInfo;

                    if (!UserNotification.Confirm(string.Format(Properties.Resources.Repository_Confirm_Delete_Item, oItemInfo.name)))
                    {
                        return;
                    }

                    switch (oItemInfo.GetItemType())
                    {
                        case RepositoryTreeType.Folder:
                            // Folders are deleted directly; the other types go through helpers
                            // that also notify the caller.
                            RepositoryApi.DeleteItem(GetRepositoryType(), oItemInfo.id, oItemInfo.name);
                            break;
                        case RepositoryTreeType.Snapshot:
                            DeleteSnapshot(oItemInfo);
                            break;
                        case RepositoryTreeType.Report:
                            DeleteReport(oItemInfo);
                            break;
                        case RepositoryTreeType.View:
                        case RepositoryTreeType.EsmView:
                            DeleteView(oItemInfo);
                            break;
                        case RepositoryTreeType.CalcScript:
                            DeleteCalcScript(oItemInfo);
                            break;
                        default:
                            return;
                    }

                    ReloadTree(oItemInfo.parentId, SearchBy.Id, true, true);
                    NorvoNorCF.Get.ReactivateCurrentContext();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Deletes a view through the ESM or the standard call with its first model, then notifies
        /// the caller with the artifact id.
        /// </summary>
        private void DeleteView(RepositoryTreeItem oItemInfo)
        {
            if (oItemInfo.IsEsmItem())
            {
                RepositoryApi.DeleteESMView(NeonGlobals.serverUrl, NeonGlobals.authToken, oItemInfo.artifactId, oItemInfo.GetModels()[0], oItemInfo.name);
            }
            else
            {
                RepositoryApi.DeleteView(NeonGlobals.serverUrl, NeonGlobals.authToken, oItemInfo.artifactId, oItemInfo.GetModels()[0], oItemInfo.name);
            }

            ClearActiveSheet(oItemInfo.artifactId);
        }

        /// <summary>
        /// Forwards a deleted item's id to OnItemDeleted when a callback was given.
        /// </summary>
        private void ClearActiveSheet(string sDeletedItemArtifactId)
        {
            if (NeonExtensions.NotNull(m_fnOnItemDeleted))
            {
                m_fnOnItemDeleted(sDeletedItemArtifactId);
            }
        }

        /// <summary>
        /// Calculation scripts are deleted by model and name and reported by their plain id; an
        /// item without models throws before anything is deleted.
        /// </summary>
        private void DeleteCalcScript(RepositoryTreeItem oItemInfo)
        {
            List<string> arModels = oItemInfo.GetModels();

            if (arModels.Count == 0)
            {
                throw new Exception(string.Format("Item {0} doesn't have an associated model", oItemInfo.name));
            }

            RepositoryApi.DeleteCalcScript(NeonGlobals.serverUrl, NeonGlobals.authToken, arModels[0], oItemInfo.name);

            ClearActiveSheet(oItemInfo.id);
        }

        private void DeleteReport(RepositoryTreeItem oItemInfo)
        {
            RepositoryApi.DeleteReport(NeonGlobals.serverUrl, NeonGlobals.authToken, oItemInfo.artifactId, oItemInfo.name);
            ClearActiveSheet(oItemInfo.artifactId);
        }

        private void DeleteSnapshot(RepositoryTreeItem oItemInfo)
        {
            RepositoryApi.DeleteSnapshot(oItemInfo.id);
            ClearActiveSheet(oItemInfo.artifactId);
        }

        /// <summary>
        /// Hides every entry, then makes available those the selected item permits, and cancels the
        /// menu when none remain. It relies on the right-click handler having selected the node
        /// under the pointer.
        /// </summary>
        private void contextMenuItem_Opening(object sender, CancelEventArgs e)
        {
            if (sender == contextMenuItem)
            {
                foreach (var item in contextMenuItem.Items)
                {
                    ((ToolStripItem)item).Available = false;
                }

                var oNodeInfo = GetTreeItemInfo(treeRepository.SelectedNode).m_oItemInfo;

                menuRenameItem.Available = oNodeInfo.IsNameEditable();
                menuDeleteItem.Available = oNodeInfo.IsDeletable();
                menuAddToFavorits.Available = oNodeInfo.CanAdd2Favorites();
                menuRemoveFromFavorits.Available = oNodeInfo.CanRemoveFromFavorites();

                bool bAvailable = false;

                foreach (var item in contextMenuItem.Items)
                {
                    if (((ToolStripItem)item).Available)
                    {
                        bAvailable = true;
                        break;
                    }
                }

                e.Cancel = !bAvailable;
            }
        }

        /// <summary>
        /// Only the modal form lays itself out and centres here; a dropdown is laid out by the
        /// Resize that setting its bounds causes.
        /// </summary>
        private void RepositoryBrowserDlg_Load(object sender, EventArgs e)
        {
            if (IsModalForm())
            {
                ResizeLayout();
                CenterToParent();
            }
        }

        private void buttonSelectFolder_Click(object sender, EventArgs e)
        {
            m_bShowFolders = !m_bShowFolders;
            OnShowFolders();
        }

        /// <summary>
        /// Name mode only: applies visibility and sets the height to 350 with folders or 120
        /// without; the height change runs ResizeLayout through Resize.
        /// </summary>
        private void OnShowFolders()
        {
            if (!IsEnableName())
            {
                return;
            }

            ConfigureControlsVisibility();
            Height = m_bShowFolders ? 350 : 120;
        }

        private void RepositoryBrowserDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// A double-click selects only when it hits the label or icon of an item without children.
        /// </summary>
        private void treeRepository_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                TreeViewHitTestLocations eHit = treeRepository.HitTest(e.Location).Location;
                if (eHit == TreeViewHitTestLocations.Label || eHit == TreeViewHitTestLocations.Image)
                {
                    if (treeRepository.SelectedNode != null)
                    {
                        if (!GetTreeItemInfo(treeRepository.SelectedNode).m_oItemInfo.hasChildren)
                        {
                            OnSelectItem();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void menuRemoveFromFavorits_Click(object sender, EventArgs e)
        {
            try
            {
                Add2Favorites(false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void menuAddToFavorits_Click(object sender, EventArgs e)
        {
            try
            {
                Add2Favorites(true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Adds the selected item to favourites or removes it, after checking that the item allows
        /// it. ESM items pass their own type instead of the session's. On success it repopulates
        /// the affected containers, blocking and with the cache bypassed, and reselects by id in
        /// the steps the block comments below list.
        /// </summary>
        private void Add2Favorites(bool bAdd2Favorites)
        {
            using (new DisableUIEvents(OnBeforeTreeUpdate, OnAfterTreeUpdate))
            {
                TreeNode oSelectedNode = treeRepository.SelectedNode;
                if (NeonExtensions.IsNull(oSelectedNode))
                {
                    return;
                }

                RepositoryTreeItem oItemInfo = GetTreeItemInfo(oSelectedNode).m_oItemInfo;

                if ((bAdd2Favorites && !oItemInfo.CanAdd2Favorites()) || (!bAdd2Favorites && !oItemInfo.CanRemoveFromFavorites()))
                {
                    return;
                }

                var repoType = GetRepositoryType();
                if (oItemInfo.IsEsmItem())
                {
                    repoType = oItemInfo.type;
                }

                var oFavoritedItem = RepositoryApi.Add2Favorite(repoType, oItemInfo.id, !bAdd2Favorites);
                if (!oFavoritedItem.IsNull())
                {
                    if (bAdd2Favorites)
                    {
                        /*
                            1) Refresh parent folder. And get newly added item(if it was added to a folder others foled doesn't contain Favorite shortcut)
                            2) Select favorited item within tree (needed due to a tree refreshing)
                            3) Refresh "Favorit" container
                        */

                        TreeNode oParentNode = oSelectedNode.Parent;
                        // The positional false and true are bAsyncProcessing and bBypassCache.
                        PopulateTree(oParentNode, false, true);

                        if (SelectTreeNodeById(oFavoritedItem.parentId))
                        {
                            PopulateTree(treeRepository.SelectedNode, false, true);
                        }

                        SelectTreeNodeById(oItemInfo.id);
                    }
                    else
                    {
                        /*
                            0) Check if parent items is "Favorit" shotcut
                            1) Refresh parent folder. (The object was removed from there. 
                                                            The old TreeNode is out of scope and should be re-selected). 
                            2) Update "Favorit" container
                        */

                        TreeNode oParentNode = oSelectedNode.Parent;
                        PopulateTree(oParentNode, false, bBypassCache: true);

                        // Which container is refreshed next depends on whether the returned item's
                        // parent is this parent node.
                        RepositoryTreeItem oPatentItemInfo = GetTreeItemInfo(oParentNode).m_oItemInfo;

                        if (oPatentItemInfo.id == oFavoritedItem.parentId)
                        {
                            TreeNode oParentParentNode = FindTreeNodeByCriteria(delegate (RepositoryTreeItem oItem) { return oItem.GetItemType() == RepositoryTreeType.Favorits; });
                            if (!oParentParentNode.IsNull())
                            {
                                PopulateTree(oParentParentNode, false, true);
                            }

                            SelectTreeNodeById(oFavoritedItem.id);
                        }
                        else
                        {
                            TreeNode oParentParentNode = FindTreeNodeByCriteria(delegate (RepositoryTreeItem oItem) { return oItem.id == oFavoritedItem.parentId; });
                            if (!oParentParentNode.IsNull())
                            {
                                PopulateTree(oParentParentNode, false, true);
                            }

                            SelectTreeNodeById(oPatentItemInfo.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Predicate used by FindTreeNodeByCriteria.
        /// </summary>
        private delegate bool ItemMatch(RepositoryTreeItem oItem);

        /// <summary>
        /// Depth-first, pre-order search over the nodes already in the tree, starting at oNode or
        /// at every root when it is null. Returns the first match or null; unloaded children and
        /// placeholder nodes without item info are never matched.
        /// </summary>
        private TreeNode FindTreeNodeByCriteria(ItemMatch fnItemMatch, TreeNode oNode = null)
        {
            if (!oNode.IsNull())
            {
                RepositoryTreeItemInfo oNodeInfo = GetTreeItemInfo(oNode);
                if (!oNodeInfo.IsNull() && !oNodeInfo.m_oItemInfo.IsNull()
                    && fnItemMatch(oNodeInfo.m_oItemInfo))
                {
                    return oNode;
                }
            }

            TreeNodeCollection arNodes =
                                        oNode.IsNull() ?
                                        treeRepository.Nodes :
                                        oNode.Nodes;

            if (!arNodes.IsNull())
            {
                foreach (TreeNode treeNode in arNodes)
                {
                    TreeNode oFoundNode = FindTreeNodeByCriteria(fnItemMatch, treeNode);
                    if (oFoundNode != null)
                    {
                        return oFoundNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Right-click selects the node so the context menu and its Opening handler act on it.
        /// </summary>
        private void treeRepository_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (sender == treeRepository && e.Button == MouseButtons.Right)
            {
                treeRepository.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Searches the server for the id and, if found, locates the first hit, blocking and with
        /// the cache bypassed. Returns true when the search found something, whether or not a node
        /// ended up selected.
        /// </summary>
        private bool SelectTreeNodeById(string sItemId)
        {
            List<SearchRepositoryTreeItemsResult> oSearchResult = RepositoryApi.Search(GetRepositoryType(), GetRepositoryMode(), "", SearchBy.Id, sItemId, true);
            if (!oSearchResult.IsNull() && oSearchResult.Count > 0)
            {
                LocateSearchResult(oSearchResult[0], false, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passed with OnAfterTreeUpdate to DisableUIEvents so a batch of tree changes repaints
        /// once.
        /// </summary>
        private void OnBeforeTreeUpdate()
        {
            treeRepository.BeginUpdate();
        }

        /// <summary>
        /// Ends the batch and refreshes the button states for the new selection.
        /// </summary>
        private void OnAfterTreeUpdate()
        {
            treeRepository.EndUpdate();
            OnTreeSelectionChanged();
        }

        /// <summary>
        /// Disposes the components container, which owns the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, their default positions and the event wiring; ResizeLayout and
        /// InitForm later replace most positions and sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.treeRepository = new TreeView();
            this.contextMenuItem = new ContextMenuStrip(this.components);
            this.menuAddToFavorits = new ToolStripMenuItem();
            this.menuRemoveFromFavorits = new ToolStripMenuItem();
            this.menuRenameItem = new ToolStripMenuItem();
            this.menuDeleteItem = new ToolStripMenuItem();
            this.textSearch = new TextBox();
            this.buttonOpen = new Button();
            this.buttonAddFolder = new Button();
            this.textName = new TextBox();
            this.labelName = new Label();
            this.buttonSelectFolder = new Button();
            this.buttonCancel = new Button();
            this.contextMenuItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeRepository
            // 
            this.treeRepository.ContextMenuStrip = this.contextMenuItem;
            this.treeRepository.Location = new Point(9, 91);
            this.treeRepository.Name = "treeRepository";
            this.treeRepository.ShowLines = false;
            this.treeRepository.ShowRootLines = false;
            this.treeRepository.Size = new Size(171, 55);
            this.treeRepository.TabIndex = 4;
            this.treeRepository.AfterLabelEdit += new NodeLabelEditEventHandler(this.treeRepository_AfterLabelEdit);
            this.treeRepository.BeforeExpand += new TreeViewCancelEventHandler(this.treeRepository_BeforeExpand);
            this.treeRepository.DrawNode += new DrawTreeNodeEventHandler(this.treeRepository_DrawNode);
            this.treeRepository.ItemDrag += new ItemDragEventHandler(this.treeRepository_ItemDrag);
            this.treeRepository.AfterSelect += new TreeViewEventHandler(this.treeRepository_AfterSelect);
            this.treeRepository.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeRepository_NodeMouseClick);
            this.treeRepository.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeRepository_NodeMouseDoubleClick);
            this.treeRepository.DragDrop += new DragEventHandler(this.treeRepository_DragDrop);
            this.treeRepository.DragEnter += new DragEventHandler(this.treeRepository_DragEnter);
            this.treeRepository.DragOver += new DragEventHandler(this.treeRepository_DragOver);
            this.treeRepository.DragLeave += new EventHandler(this.treeRepository_DragLeave);
            this.treeRepository.GiveFeedback += new GiveFeedbackEventHandler(this.treeRepository_GiveFeedback);
            // 
            // contextMenuItem
            // 
            this.contextMenuItem.Items.AddRange(new ToolStripItem[] {
            this.menuAddToFavorits,
            this.menuRemoveFromFavorits,
            this.menuRenameItem,
            this.menuDeleteItem});
            this.contextMenuItem.Name = "contextMenuItem";
            this.contextMenuItem.Size = new Size(199, 92);
            this.contextMenuItem.Opening += new CancelEventHandler(this.contextMenuItem_Opening);
            // 
            // menuAddToFavorits
            // 
            this.menuAddToFavorits.Name = "menuAddToFavorits";
            this.menuAddToFavorits.Size = new Size(198, 22);
            this.menuAddToFavorits.Text = "Add To Favorites";
            this.menuAddToFavorits.Click += new EventHandler(this.menuAddToFavorits_Click);
            // 
            // menuRemoveFromFavorits
            // 
            this.menuRemoveFromFavorits.Name = "menuRemoveFromFavorits";
            this.menuRemoveFromFavorits.Size = new Size(198, 22);
            this.menuRemoveFromFavorits.Text = "Remove From Favorites";
            this.menuRemoveFromFavorits.Click += new EventHandler(this.menuRemoveFromFavorits_Click);
            // 
            // menuRenameItem
            // 
            this.menuRenameItem.Name = "menuRenameItem";
            this.menuRenameItem.Size = new Size(198, 22);
            this.menuRenameItem.Text = "Rename...";
            this.menuRenameItem.Click += new EventHandler(this.menuRenameItem_Click);
            // 
            // menuDeleteItem
            // 
            this.menuDeleteItem.Name = "menuDeleteItem";
            this.menuDeleteItem.Size = new Size(198, 22);
            this.menuDeleteItem.Text = "Delete...";
            this.menuDeleteItem.Click += new EventHandler(this.menuDeleteItem_Click);
            // 
            // textSearch
            // 
            this.textSearch.Anchor = AnchorStyles.None;
            this.textSearch.AutoCompleteMode = AutoCompleteMode.Append;
            this.textSearch.Location = new Point(9, 61);
            this.textSearch.Margin = new Padding(0);
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new Size(266, 20);
            this.textSearch.TabIndex = 3;
            this.textSearch.TextChanged += new EventHandler(this.textSearch_TextChanged);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new Point(197, 226);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new Size(75, 23);
            this.buttonOpen.TabIndex = 5;
            this.buttonOpen.Text = "Select";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            // 
            // buttonAddFolder
            // 
            this.buttonAddFolder.Location = new Point(9, 225);
            this.buttonAddFolder.Name = "buttonAddFolder";
            this.buttonAddFolder.Size = new Size(75, 23);
            this.buttonAddFolder.TabIndex = 6;
            this.buttonAddFolder.Text = "Add Folder...";
            this.buttonAddFolder.UseVisualStyleBackColor = true;
            this.buttonAddFolder.Click += new EventHandler(this.buttonAddFolder_Click);
            // 
            // textName
            // 
            this.textName.Location = new Point(53, 12);
            this.textName.Name = "textName";
            this.textName.Size = new Size(99, 20);
            this.textName.TabIndex = 7;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(9, 15);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(38, 13);
            this.labelName.TabIndex = 8;
            this.labelName.Text = "Name:";
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Location = new Point(182, 10);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new Size(89, 23);
            this.buttonSelectFolder.TabIndex = 9;
            this.buttonSelectFolder.Text = "Select Folder...";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new EventHandler(this.buttonSelectFolder_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(116, 225);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // RepositoryBrowserDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 261);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSelectFolder);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.buttonAddFolder);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.treeRepository);
            this.Controls.Add(this.textSearch);
            this.DoubleBuffered = true;
            this.Name = "RepositoryBrowserDlg";
            this.Text = "RepositoryDlg";
            this.FormClosed += new FormClosedEventHandler(this.RepositoryBrowserDlg_FormClosed);
            this.Load += new EventHandler(this.RepositoryBrowserDlg_Load);
            this.Paint += new PaintEventHandler(this.OnPaint);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.Resize += new EventHandler(this.OnResize);
            this.contextMenuItem.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
