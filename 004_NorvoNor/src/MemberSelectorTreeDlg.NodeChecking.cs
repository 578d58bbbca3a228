/*
 * Bulk check commands behind the multi-select context menu, plus the selection status, the
 * per-node menu button and the drawing of the selection when the tree is unfocused. A menu click
 * calls CheckNodes, which resets the shared counters and stop flag and awaits CheckNodesEx. That
 * method fetches a node's children through the members cache, makes its tree edits on the UI
 * thread and recurses as the mode requires. A shared call counter lets the outermost call open one
 * progress scope with a Cancel button and the last call to finish close it. Cancel sets the stop
 * flag, CheckNodesStop throws, and CheckNodes drops that exception silently.
 */
using NorvoNor.UiApi;
using ExcelShared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg
    {
        enum CheckNodeModes
        {
            CheckChildren,
            CheckAllChildren,
            CheckLeaves,
            UncheckAllChildren,
            UncheckLeaves,
            InvertChecks
        };
        /// <summary>
        /// Number of CheckNodesEx calls between their increment and decrement, changed only with
        /// Interlocked; the call that raises it to 1 opens the progress scope and the one that
        /// returns it to 0 closes it.
        /// </summary>
        int m_iCheckNodesCount = 0;
        int m_iCheckNode;
        DisableUIUpdates m_oCheckNodesDisableTreeUpdates;
        /// <summary>
        /// Set by the progress Cancel button; read by CheckNodesStop and by CheckNodes to tell a
        /// cancel from a real failure.
        /// </summary>
        bool m_bStopCheckNodes = false;

        private void SelectChildren_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.CheckChildren);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// State is reset before the first node so an earlier cancel leaves no stop flag behind.
        /// The first CheckNodesUpdateStatus counts as node 1 and changes no text, since no scope is
        /// open yet.
        /// </summary>
        private async void CheckNodes(TreeNode selectedNode, CheckNodeModes eCheckMode)
        {
            m_bStopCheckNodes = false;
            m_iCheckNodesCount = 0;
            m_iCheckNode = 0;
            m_oCheckNodesDisableTreeUpdates = null;

            try
            {
                CheckNodesUpdateStatus();

                await CheckNodesEx(selectedNode, eCheckMode);
            }
            catch (Exception ex)
            {
                // A cancel arrives as the plain exception from CheckNodesStop, so only failures
                // without the stop flag are shown.
                if (!m_bStopCheckNodes)
                {
                    UserNotification.ShowMessage(ex);
                }
            }
        }

        /// <summary>
        /// Null nodes, untagged nodes and members without children return before the try, so they
        /// never touch the counter. Example: CheckAllChildren on A, whose children B and C both
        /// have children. The call for A raises the count to 1 and opens the scope. The awaited
        /// calls for B and C each take it to 2 and back to 1, and A's finally returns it to 0 and
        /// closes the scope.
        /// </summary>
        async Task CheckNodesEx(TreeNode selectedNode, CheckNodeModes eCheckMode)
        {
            CheckNodesStop();
            if (selectedNode.IsNull())
            {
                return;
            }
            MemberTreeItemInfo oSelectedNodeInfo = GetTreeItemInfo(selectedNode);
            if (oSelectedNodeInfo.IsNull() || !oSelectedNodeInfo.m_oMemberInfo.hasChildren)
            {
                return;
            }
            try
            {
                if (System.Threading.Interlocked.Increment(ref m_iCheckNodesCount) == 1)
                {
                    m_oCheckNodesDisableTreeUpdates = new DisableUIUpdates(this, true, () => { m_bStopCheckNodes = true; });

                }
                // The request uses the node's code and root id, the same key PopulateTree builds,
                // so once this fetch has finished LoadSubnodes can fill the node from the cache
                // before the loop reads its children.
                MemberSearchRequest tempSearch = new MemberSearchRequest();
                tempSearch.code = oSelectedNodeInfo.m_oMemberInfo.code;
                tempSearch.rootId = oSelectedNodeInfo.m_oMemberInfo.rootId;
                switch (eCheckMode)
                {
                    case CheckNodeModes.CheckChildren:
                    case CheckNodeModes.CheckAllChildren:
                    case CheckNodeModes.CheckLeaves:
                        // WhenAll over one task is the same as awaiting it; a failed fetch throws
                        // here and unwinds to CheckNodes.
                        await Task.WhenAll(new List<Task> { m_oMembersCache.GetChildren(tempSearch).Task }.ToArray());
                        List<TreeNode> listRecurse = new List<TreeNode>();
                        // Tree edits run on the UI thread; children to recurse into are only
                        // collected here, so each recursive call awaits its own fetch outside this
                        // callback.
                        InvokeEx(() =>
                        {
                            LoadSubnodes(selectedNode, false);
                            selectedNode.Expand();
                            foreach (TreeNode childNode in selectedNode.Nodes)
                            {
                                CheckNodesStop();
                                // In CheckLeaves a child with children stays unchecked but is
                                // still recursed into. Example: under P, A has children and B is a
                                // leaf, so B is checked, A is not, and the recursive call for B
                                // returns at once because B has no children.
                                bool bLeafOnly = false;
                                if (eCheckMode == CheckNodeModes.CheckLeaves)
                                {
                                    MemberTreeItemInfo oChildInfo = GetTreeItemInfo(childNode);
                                    if (oChildInfo.NotNull() && oChildInfo.m_oMemberInfo.hasChildren)
                                    {
                                        bLeafOnly = true;
                                    }
                                }
                                if (!bLeafOnly)
                                {
                                    childNode.Checked = true;
                                    CheckNodesUpdateStatus();
                                }
                                // CheckChildren stops at the first level; the other two modes walk
                                // the whole subtree, loading each level as they go.
                                if (eCheckMode == CheckNodeModes.CheckAllChildren || eCheckMode == CheckNodeModes.CheckLeaves)
                                {
                                    listRecurse.Add(childNode);
                                }
                            }
                        });
                        foreach (TreeNode oRecurseNode in listRecurse)
                        {
                            await CheckNodesEx(oRecurseNode, eCheckMode);
                        }
                        break;

                    // Unchecking only touches levels already loaded (WasExpanded) and fetches
                    // nothing. This branch has no await, so each recursive call runs to completion
                    // before its caller continues.
                    case CheckNodeModes.UncheckAllChildren:
                        if (!oSelectedNodeInfo.WasExpanded)
                        {
                            break;
                        }
                        foreach (TreeNode childNode in selectedNode.Nodes)
                        {
                            CheckNodesStop();
                            childNode.Checked = false;
                            CheckNodesUpdateStatus();
                            MemberTreeItemInfo oChildInfo = GetTreeItemInfo(childNode);
                            if (oChildInfo.NotNull() && oChildInfo.WasExpanded)
                            {
                                CheckNodesEx(childNode, eCheckMode);
                            }
                        }
                        break;

                    // Flips every child of the node after loading it; deeper levels are left as
                    // they are.
                    case CheckNodeModes.InvertChecks:
                        await Task.WhenAll(new List<Task> { m_oMembersCache.GetChildren(tempSearch).Task }.ToArray());
                        InvokeEx(() =>
                        {
                            LoadSubnodes(selectedNode, false);
                            selectedNode.Expand();
                            foreach (TreeNode childNode in selectedNode.Nodes)
                            {
                                CheckNodesStop();
                                childNode.Checked = !childNode.Checked;
                                CheckNodesUpdateStatus();
                            }
                        });
                        break;

                    case CheckNodeModes.UncheckLeaves:
                        break;

                }
            }
            finally
            {
                // The call that brings the count back to 0 disposes the scope, recounts the
                // checked nodes (a recount skipped while the scope kept Disabled true) and scrolls
                // the selected node into view.
                if (System.Threading.Interlocked.Decrement(ref m_iCheckNodesCount) == 0)
                {
                    if (m_oCheckNodesDisableTreeUpdates.NotNull())
                    {
                        InvokeEx(() =>
                        {
                            m_oCheckNodesDisableTreeUpdates.Dispose();
                            UpdateSelectionStatus();
                            if (treeMembers.SelectedNode.NotNull())
                            {
                                treeMembers.SelectedNode.EnsureVisible();
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A plain Exception unwinds every level of the recursion; CheckNodes recognises it by the
        /// stop flag, not by its type.
        /// </summary>
        void CheckNodesStop()
        {
            if (m_bStopCheckNodes)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Runs the action on the UI thread: inline when already there, otherwise through Invoke,
        /// which blocks the caller until the action finishes, or through BeginInvoke when bAsync is
        /// set.
        /// </summary>
        void InvokeEx(Action oAction, bool bAsync = false)
        {
            if (this.InvokeRequired)
            {
                if (bAsync)
                {
                    this.BeginInvoke(oAction);
                }
                else
                {
                    this.Invoke(oAction);
                }
            }
            else
            {
                oAction();
            }
        }

        /// <summary>
        /// The count is raised atomically. Calls 1 to 99 show a generic message, and after that
        /// only every 100th call updates the text: call 100 shows "Processed 100 nodes...", calls
        /// 101 to 199 leave it, and call 200 updates it again.
        /// </summary>
        void CheckNodesUpdateStatus()
        {
            int iProcessed = System.Threading.Interlocked.Increment(ref m_iCheckNode);
            const int iRefresh = 100;
            if (iProcessed < iRefresh)
            {
                DisableUIUpdates.UpdateProgressText("Processing nodes...");
            }
            else if ((iProcessed % iRefresh) == 0)
            {
                DisableUIUpdates.UpdateProgressText($"Processed {iProcessed} nodes...");
            }
        }

        private void SelectAllChildren_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.CheckAllChildren);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void SelectLeaves_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.CheckLeaves);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void UnselectAllChildren_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.UncheckAllChildren);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void UnselectLeaves_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.UncheckLeaves);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        private void InvertSelection_Click(object sender, EventArgs e)
        {
            try
            {
                CheckNodes(treeMembers.SelectedNode, CheckNodeModes.InvertChecks);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Single-select only: a double-click on the label of a node without children commits it
        /// and closes the dialog.
        /// </summary>
        private void treeMembers_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (!IsMultiSelect &&
                    treeMembers.HitTest(e.Location).Location == TreeViewHitTestLocations.Label &&
                    treeMembers.SelectedNode != null &&
                    !GetTreeItemInfo(treeMembers.SelectedNode).m_oMemberInfo.hasChildren)
                {
                    OnSelectMember();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Every checkbox change recounts; during bulk commands Disabled makes the recount return
        /// early, and the final scope disposal recounts once.
        /// </summary>
        private void treeMembers_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                UpdateSelectionStatus();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Walks the whole tree for checked nodes. Example with a maximum of 20: 25 checked shows
        /// "25 members selected, 20 max" in red and disables Select; 0 checked shows a prompt and
        /// also disables Select; 1 to 20 enables it.
        /// </summary>
        void UpdateSelectionStatus()
        {
            if (DisableUIUpdates.Disabled || !IsMultiSelect)
            {
                return;
            }

            List<MemberTreeItemInfo> listMembers = new List<MemberTreeItemInfo>();
            GetCheckedNodes(treeMembers.Nodes, listMembers);

            bool bHighlightStatus = false;
            string sSelectionMsg = "";
            if (listMembers.Count > 0)
            {
                if (listMembers.Count > m_iMaxSelectionCount)
                {
                    bHighlightStatus = true;
                    sSelectionMsg = $"{listMembers.Count} members selected, {m_iMaxSelectionCount} max";
                }
                else
                {
                    sSelectionMsg = $"{listMembers.Count} members selected";
                }
            }
            else
            {
                sSelectionMsg = "Select at least one member";
            }

            m_labelSelection.Text = sSelectionMsg;
            m_labelSelection.ForeColor = bHighlightStatus ? Color.Red : Color.Black;

            buttonSelectMember.Enabled = listMembers.Count > 0 && !bHighlightStatus;
        }

        /// <summary>
        /// Node the menu button currently sits beside; null while the button is hidden.
        /// </summary>
        TreeNode m_oSelectedNode = null;
        Button m_buttonMenu = null;
        // This method hides and shows the individual ME's
        void ShowHideMenuButton(TreeNode oNode = null)
        {
            if (oNode.IsNull())
            {
                oNode = treeMembers.SelectedNode;
            }
            // Acts only when updates are enabled and the node differs from the button's node;
            // hiding first clears that node, so the show branch repositions the button for the
            // current selection.
            if (!DisableUIUpdates.Disabled && oNode != m_oSelectedNode)
            {
                // Hide is needed in order to handle mouse down when not active
                ShowHideMenuButton(false);
                ShowHideMenuButton(true);
            }
        }

        // This method determines if menu button can be enabled for a particular node           
        bool IsMenuAvailable(TreeNode oNode = null)
        {
            if (oNode.IsNull())
            {
                oNode = treeMembers.SelectedNode;
            }
            // True only for a tagged node whose member has children; a null argument stands for
            // the selected node.
            if (oNode.NotNull())
            {
                MemberTreeItemInfo oNodeInfo = GetTreeItemInfo(oNode);
                if (oNodeInfo.NotNull() && oNodeInfo.m_oMemberInfo.hasChildren)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Multi-select only. The first show creates one button inside the tree, square with side
        /// ItemHeight + 2 (18 for 16-pixel rows), whose icon darkens on hover and whose click opens
        /// the context menu at its lower-left corner in screen coordinates. Later shows reuse that
        /// button. Hiding clears m_oSelectedNode so the next show repositions it.
        /// </summary>
        private void ShowHideMenuButton(bool bShow)
        {
            if (!IsMultiSelect)
            {
                return;
            }
            if (bShow)
            {
                if (IsMenuAvailable() && m_oSelectedNode != treeMembers.SelectedNode)
                {
                    m_oSelectedNode = treeMembers.SelectedNode;
                    if (m_buttonMenu.IsNull())
                    {
                        m_buttonMenu = new Button();
                        treeMembers.Controls.Add(m_buttonMenu);
                        m_buttonMenu.UseVisualStyleBackColor = true;
                        m_buttonMenu.ImageAlign = ContentAlignment.MiddleCenter;
                        Action<bool> SetMenuButtonImage = (bool bActive) =>
                        {
                            m_buttonMenu.Image = bActive
                                            ? Properties.Resources.naviconBlack
                                            : Properties.Resources.naviconGray;
                        };
                        SetMenuButtonImage(false);
                        m_buttonMenu.MouseEnter += new EventHandler(delegate (Object sender, EventArgs e)
                        {
                            SetMenuButtonImage(true /*bActive*/);
                        });
                        m_buttonMenu.MouseLeave += new EventHandler(delegate (Object sender, EventArgs e)
                        {
                            SetMenuButtonImage(false /*bActive*/);
                        });

                        int iSize = treeMembers.ItemHeight + 2;
                        m_buttonMenu.Height = m_buttonMenu.Width = iSize;
                        m_buttonMenu.Click += new EventHandler(delegate (Object sender, EventArgs e)
                        {
                            Rectangle rectme = m_buttonMenu.Bounds;
                            System.Drawing.Point locationme = new System.Drawing.Point(rectme.Left, rectme.Bottom);
                            locationme = treeMembers.PointToScreen(locationme);

                            m_contextMenu.Show(locationme);
                        });

                        // The tree's vertical scroll hook keeps the button beside its node while
                        // the list scrolls.
                        treeMembers.OnVScroll = () =>
                        {
                            SizePositionMenuButton();
                        };
                    }
                    else
                    {
                        m_buttonMenu.Visible = true;
                    }
                    SizePositionMenuButton();
                }
            }
            else
            {
                if (m_buttonMenu.NotNull())
                {
                    m_oSelectedNode = null;
                    m_buttonMenu.Visible = false;
                }
            }
        }

        /// <summary>
        /// Stretches the node's bounds to the tree's client right edge, then right-aligns the
        /// button and centres it on the row. Example: client width 266, a node from 20 to 80, and
        /// an 18-pixel button on a 16-pixel row give left = 266 - 18 = 248 and top = node top + (16
        /// - 18) / 2 = node top - 1.
        /// </summary>
        void SizePositionMenuButton()
        {
            if (m_buttonMenu.IsNull() || m_oSelectedNode.IsNull())
            {
                return;
            }
            Rectangle oNodeBounds = m_oSelectedNode.Bounds;
            oNodeBounds.Width += treeMembers.ClientRectangle.Width - oNodeBounds.Right;
            m_buttonMenu.Left = oNodeBounds.Right - m_buttonMenu.Width;
            m_buttonMenu.Top = oNodeBounds.Top + (oNodeBounds.Height - m_buttonMenu.Height) / 2;
        }

        private void treeMembers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowHideMenuButton(e.Node);
        }

        private void treeMembers_Resize(object sender, EventArgs e)
        {
            SizePositionMenuButton();
        }

        /// <summary>
        /// A selected node in an unfocused tree is painted with the highlight colours by hand;
        /// every other node uses default drawing.
        /// </summary>
        private void treeMembers_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }

            // Selected()==true and if not Focused()
            bool bIsSelected = (e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected;
            bool bNotFocus = !e.Node.TreeView.Focused;
            if (bIsSelected & bNotFocus)
            {
                Font nodeFont = e.Node.NodeFont;
                if (nodeFont == null)
                {
                    nodeFont = e.Node.TreeView.Font;
                }
                // Draw the background 
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);

                TextRenderer.DrawText(e.Graphics, e.Node.Text, nodeFont, e.Bounds, SystemColors.HighlightText);
            }
            else
            {
                e.DrawDefault = true;
            }
        }
    }
}
