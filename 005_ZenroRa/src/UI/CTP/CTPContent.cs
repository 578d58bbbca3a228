/*
 * Builds a task tree when the control loads and keeps a percentage progress bar in step with it.
 * The load handler creates and initialises a TaskHierarchy, sets up the header and progress bar,
 * configures the tree and its icon list, then adds every task recursively as nodes that carry the
 * task in Tag. Double-clicking an open, non-group task launches it through Ribbon and NeonGlobals
 * according to its type, then marks it completed, strikes its node through and recomputes the
 * progress. m_oTasks is the shared state read by both the tree-building and progress methods.
 */
using ZenroRa.Properties;
using NorvoNor;
using NorvoNor.Hooks;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroRa.UI.CTP
{
    public partial class CTPContent : UserControl
    {
        public CTPContent()
        {
            InitializeComponent();
        }

        private void CTPContent_Load(object sender, EventArgs e)
        {
            // m_oTasks must be created before SetupHeader, because SetupHeader calls
            // UpdateProgress, which reads m_oTasks; swapping the order would throw a
            // NullReferenceException.
            m_oTasks = new TaskHierarchy();
            m_oTasks.Init();

            // refresh the tree view
            SetupHeader();
            SetupTree();
            PopulateTree();
        }

        private void PopulateTree()
        {
            // Only top-level tasks are added here, to the root collection; AddTreeItem recurses
            // into their children.
            foreach (var oItem in m_oTasks.m_listTasks)
            {
                AddTreeItem(m_treeTasks.Nodes, oItem);
            }
        }

        private void SetupTree()
        {
            // Set up the tree properties.
            m_treeTasks.ShowLines = false;
            m_treeTasks.ShowRootLines = true;
            m_treeTasks.ShowPlusMinus = true;
            m_treeTasks.HideSelection = false;
            m_treeTasks.DrawMode = TreeViewDrawMode.Normal;
            m_treeTasks.FullRowSelect = false;
            m_treeTasks.LabelEdit = false;
            m_treeTasks.AllowDrop = true;
            m_treeTasks.ShowNodeToolTips = true;

            // treeview will use same sized icons and will not have overlays
            var oImageList = new ImageList();
            // The order of this list is the icon index contract used by IconIndexFromItemType: 0
            // no image, 1 model, 2 view, 3 folder, 5 report. Inserting or reordering images shifts
            // those icons.
            oImageList.Images.AddRange(
                new Image[]
                {
                    Resources.repositoryItemNoImage,
                    Resources.RepositoryItemModel,
                    Resources.RepositoryItemView,
                    Resources.RepositoryItemFolder,
                    Resources.RepositoryItemLoading,
                    Resources.RepositoryItemReport,
                    Resources.RepositoryItemFavorits,
                    Resources.RepositoryItemRecent,
                    Resources.RepositoryItemViewFavorite,
                    Resources.RepositoryItemReportFavorite,
                    Resources.formulaIcon16,
                    Resources.cpmFormulaIcon16,
                    Resources.mapIcon16,
                    Resources.RepositoryItemSnapshot
                });
            m_treeTasks.ImageList = oImageList;
            // size of node for today's default size of Xls row height.
            m_treeTasks.ItemHeight = 22;
        }

        /// <summary>
        /// Builds the subtree depth-first: each node is added to its parent and formatted before
        /// its children are built beneath it. The new node is returned, though the recursive calls
        /// ignore it.
        /// </summary>
        private TreeNode AddTreeItem(TreeNodeCollection oParentNodes, TaskHierarchy.Task oNewItem)
        {
            var oNewNode = new TreeNode();
            oNewNode.Text = oNewItem.name;
            oNewNode.Name = oNewItem.id;
            var image = IconIndexFromItemType(oNewItem);
            oNewNode.ImageIndex = image;
            oNewNode.SelectedImageIndex = image;
            oNewNode.Tag = oNewItem;
            oParentNodes.Add(oNewNode);
            FormatTreeItem(oNewNode);

            // A null children list makes the task a leaf.
            if (oNewItem.children.NotNull())
            {
                foreach (var item in oNewItem.children)
                {
                    AddTreeItem(oNewNode.Nodes, item);
                }
            }

            return oNewNode;
        }

        private void FormatTreeItem(TreeNode oTreeItem)
        {
            // The as-cast gives null when Tag holds something other than a Task, so such nodes are
            // left unformatted.
            var oRepItem = oTreeItem.Tag.NotNull() ? oTreeItem.Tag as TaskHierarchy.Task : null;
            if (oRepItem.IsNull())
            {
                return;
            }

            // Strikeout is only ever added; a node whose task is not completed keeps whatever font
            // it already has.
            if (oRepItem.completed)
            {
                oTreeItem.NodeFont = new Font(m_treeTasks.Font, FontStyle.Strikeout);
                oTreeItem.Text = oTreeItem.Text;
            }
        }


        /// <summary>
        /// Shows a state image on at most one node at a time: showing a new node first hides the
        /// remembered one through a call with false, which does not recurse again. Hiding does not
        /// clear m_oLastCheckedNode.
        /// </summary>
        private void ShowHideCheckBox(TreeNode node, bool bShow)
        {
            if (bShow)
            {
                if (m_oLastCheckedNode != null)
                {
                    ShowHideCheckBox(m_oLastCheckedNode, false);
                }

                m_oLastCheckedNode = node;
            }

            var tvi = new NativeMethods.TVITEM();
            tvi.hItem = node.Handle;
            tvi.mask = NativeMethods.TVIF_STATE;
            tvi.stateMask = NativeMethods.TVIS_STATEIMAGEMASK;
            // State image index 2 is shown; a state of 0 under TVIS_STATEIMAGEMASK removes the
            // state image.
            tvi.state = bShow ? NativeMethods.INDEXTOSTATEIMAGEMASK(2) : 0;
            NativeMethods.SendMessage(m_treeTasks.Handle, NativeMethods.TVM_SETITEM, IntPtr.Zero, ref tvi);
        }

        /// <summary>
        /// Matching is case-sensitive and exact; for example "RunFormattedReport" gives 5 (report),
        /// while "DesignModelSetup" gives 1 and any unlisted type falls back to 0, the no-image
        /// icon.
        /// </summary>
        private static int IconIndexFromItemType(TaskHierarchy.Task oTreeItem)
        {
            int image = 0;

            switch (oTreeItem.type)
            {
                case "group":
                    image = 3; // folder
                    break;
                case "DesignModelSetup":
                    image = 1; // model
                    break;
                case "RunAdhocView":
                    image = 2; // view
                    break;
                case "RunFormattedReport":
                    image = 5; // report
                    break;
                default: break;
            }
            return image;
        }

        private void SetupHeader()
        {
            // Keeps the label's font family but forces 12 pt bold.
            m_labelHeader.Font = new Font(m_labelHeader.Font.Name, 12, FontStyle.Bold);
            m_labelHeader.Text = "Monthly Close";
            // set up the task progress bar
            m_progressTasks.Minimum = 0;
            // The 0 to 100 range matches the percentage that UpdateProgress assigns.
            m_progressTasks.Maximum = 100;
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            // The percentage is a whole number, so 66.7 shows as 66. ProgressBar throws if Value
            // falls outside 0 to 100.
            m_progressTasks.Value = m_oTasks.GetPercentageComplete();
        }

        private void m_treeTasks_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            OpenSelectedTask(e.Node);
        }

        private void OpenSelectedTask(TreeNode node)
        {
            if (node.IsNull() || node.Tag.IsNull())
            {
                return;
            }

            var oTask = node.Tag as TaskHierarchy.Task;
            // Completed tasks and groups are ignored, so a task can be launched by double-click
            // only until it is marked completed.
            if (oTask.IsNull() || oTask.completed || oTask.type == "group")
            {
                return;
            }

            // The scopes are disposed in reverse order; the completion steps below run after the
            // progress scope closes but while the redraw pause is still active.
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                using (new ProgressScope(false, string.Format(Resources.Progress_Title_Opening_Repository_Item, oTask.name), false))
                {
                    // Types other than these two do nothing here, yet still reach the completion
                    // steps; for example a "DesignModelSetup" task is marked completed without
                    // being opened.
                    switch (oTask.type)
                    {
                        case "RunAdhocView":
                            NeonGlobals.currentMenuSelection = "AdhocAnalysis";
                            Ribbon.OnSubMenuToggleActionEx("RunAdhocView");
                            NeonGlobals.ChangeCurrentView(oTask.id, "", "Sales Planning", false, false);
                            Ribbon.GetDefaultView(true);
                            break;
                        case "RunFormattedReport":
                            NeonGlobals.currentMenuSelection = "FormattedReport";
                            Ribbon.OnSubMenuToggleActionEx("RunFormattedReport");
                            NeonGlobals.ChangeCurrentReport(oTask.id, "", false);
                            Ribbon.RunSelectedReport(false);
                            break;
                        default:
                            break;
                    }
                }

                // mark the task as completed and refresh the progress bar
                oTask.completed = true;
                // If a call in the switch throws, these lines are skipped and the task stays open.
                // FormatTreeItem now sees completed as true and applies the strikeout.
                FormatTreeItem(node);
                UpdateProgress();
            }
        }

    }
}
