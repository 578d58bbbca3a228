/*
 * Loads the member tree lazily, runs searches and handles the dialog's input, layout and closing.
 * InitTreeCtrl runs on every open and when the box is emptied under the new search mode. It starts
 * the root fetch, the substitution variables and one search per preselected member together, then
 * prefetches every ancestor level of the found members and locates each one, checking it in
 * multi-select. PopulateTree turns one cached level into nodes, with a loading placeholder under
 * nodes that have children, which BeforeExpand replaces once through LoadSubnodes. Typing flows
 * through OnTextChanged to FilterItemsBackground, which drops stale searches and either rebuilds
 * the tree as a flat result list or walks each hit's ancestors to expand and select it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor.UiApi;
using ExcelShared;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using NorvoNor.Hooks;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg : Form
    {
        /// <summary>
        /// Loads one level: a null parent means the roots, otherwise the node's code and root id
        /// key the request. It returns quietly when no cache exists or the node carries no member.
        /// An already finished fetch is used at once, so callers that fire and forget still get the
        /// nodes added during the call. Otherwise it awaits and gives up if the form was disposed
        /// in the meantime.
        /// </summary>
        private async Task PopulateTree(TreeNode oParentNode)
        {
            if (NeonExtensions.IsNull(m_oMembersCache))
            {
                return;
            }
            MemberSearchRequest oRequest = new MemberSearchRequest();

            bool bRoot = oParentNode == null;

            if (!bRoot)
            {
                MemberTreeItemInfo oInfo = GetTreeItemInfo(oParentNode);
                if (NeonExtensions.IsNull(oInfo) || NeonExtensions.IsNull(oInfo.m_oMemberInfo))
                {
                    return;
                }
                oRequest.code = oInfo.m_oMemberInfo.code;
                oRequest.rootId = oInfo.m_oMemberInfo.rootId;
            }

            List<MemberInfo> arMembers = null;
            AsyncState<List<MemberInfo>> oSampleTask = m_oMembersCache.GetChildren(oRequest, default, false);
            if (oSampleTask.Task.Status == TaskStatus.RanToCompletion)
            {
                arMembers = oSampleTask.Task.Result;
            }
            else
            {
                arMembers = await oSampleTask.Task;
                if (this.IsDisposed)
                {
                    return;
                }
            }

            InvokeEx(() =>
            {
                // A fetch that produced no list leaves the tree unchanged, including any loading
                // placeholder.
                if (NeonExtensions.IsNull(arMembers))
                {
                    return;
                }

                // Lots of data, disable UI updates
                using (arMembers.Count > 100 ? new DisableUIUpdates(this) : null)
                {
                    // A null in a using statement is allowed and disposes nothing, so levels of
                    // 100 members or fewer are added with painting and the Disabled checks left as
                    // they are.
                    if (NeonExtensions.NotNull(oParentNode))
                    {
                        // Marking the parent as expanded stops LoadSubnodes from fetching it
                        // again.
                        GetTreeItemInfo(oParentNode).WasExpanded = true;
                    }

                    TreeNodeCollection arTreeNodes;
                    if (bRoot)
                    {
                        arTreeNodes = treeMembers.Nodes;
                    }
                    else
                    {
                        arTreeNodes = oParentNode.Nodes;
                        // Clearing removes the loading placeholder. The root level is not cleared
                        // here; InitTreeCtrl clears it and adds the variables root first, so
                        // member roots follow that node.
                        arTreeNodes.Clear();
                    }

                    foreach (MemberInfo oMemberInfo in arMembers)
                    {
                        TreeNode oTreeNode = new TreeNode();
                        oTreeNode.Text = oMemberInfo.code;
                        // Name is set to the code because TreeNodeCollection.Find matches on Name;
                        // LocateSearchResult finds each level that way.
                        oTreeNode.Name = oMemberInfo.code;

                        MemberTreeItemInfo oItemInfo = new MemberTreeItemInfo();
                        oItemInfo.m_oMemberInfo = oMemberInfo;
                        oTreeNode.Tag = oItemInfo;

                        arTreeNodes.Add(oTreeNode);

                        if (oMemberInfo.hasChildren)
                        {
                            // The placeholder child has no Tag and exists so the expander appears;
                            // GetTreeItemInfo returns null for it.
                            oTreeNode.Nodes.Add(Properties.Resources.MemberSelectorTreeDlg_PopulateTree_Loading___);
                        }

                        // The context menu is attached only to nodes with children in
                        // multi-select.
                        if (IsMultiSelect && IsMenuAvailable(oTreeNode))
                        {
                            oTreeNode.ContextMenuStrip = m_contextMenu;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Async void, so failures are caught and shown here. The scope exists only in
        /// multi-select, shows progress only with more than one preselected member, and its Cancel
        /// aborts both initial lists. Single-select builds the tree without a scope.
        /// </summary>
        private async void InitTreeCtrl()
        {
            try
            {
                // Expensive query - disable UI updates
                using (IsMultiSelect ? new DisableUIUpdates(this, IsMultiSelect && m_listSelectedMembers.Count > 1, () => { m_listInitialSelectResults?.Abort(); m_listInitialExpandResults?.Abort(); }) : null)
                {
                    // Installing a Windows Forms synchronization context makes the awaits below
                    // resume on the UI thread, where the tree is edited.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                    treeMembers.Nodes.Clear();
                    // A temporary root shows loading text until the initial fetches finish; it is
                    // removed afterwards.
                    TreeNode oMembersRoot = treeMembers.Nodes.Add(Properties.Resources.MemberSelectorTreeDlg_PopulateTree_Loading___);
                    treeMembers.CheckBoxes = IsMultiSelect;

                    List<Task> listInitialTasks = new List<Task>();

                    // Async get members
                    AsyncState<List<MemberInfo>> taskGetMembers = null;
                    // The members cache exists only when members are shown; in SubVars mode no
                    // member roots are fetched.
                    if (m_eSubVarDisplay == SubVarDisplay.Members || m_eSubVarDisplay == SubVarDisplay.MembersAndSubVars)
                    {
                        m_oMembersCache = new AsyncCache<MemberInfo>(new AsyncMembersGetter(m_sModel, m_sDimension, m_sDisplayOption, m_sFilterHierarchy, m_bIncludeDisplayCode));
                        taskGetMembers = m_oMembersCache.GetChildren(new MemberSearchRequest());
                        listInitialTasks.Add(taskGetMembers.Task);
                    }

                    // Substitution variables
                    AsyncState<VariableMembersApi.VariableMemberLookup> taskSubstitutionVariables = null;
                    if (m_eSubVarDisplay == SubVarDisplay.MembersAndSubVars || m_eSubVarDisplay == SubVarDisplay.SubVars)
                    {
                        taskSubstitutionVariables = VariableMembersApi.GetVariableMembersAsync(m_sModel, m_sDimension);
                        listInitialTasks.Add(taskSubstitutionVariables.Task);
                    }

                    // Launch searches for initial members
                    m_listInitialSelectResults = new ListAsyncState<List<SearchMembersResult>>();
                    if (IsMultiSelect)
                    {
                        // One search per preselected member, each with its own root id. The
                        // increment sits in whichever clause is evaluated, so it runs once per
                        // call. Above 50 members the text updates every 50 finds (120 gives 50 and
                        // 100); otherwise it updates every 10 (30 gives 10, 20 and 30).
                        int iSearchTotalCount = m_listSelectedMembers.Count;
                        int iSearchCompleted = 0;
                        DisableUIUpdates.UpdateProgressText($"Searching {iSearchTotalCount} members...");
                        System.Action progress = () =>
                        {
                            if ((iSearchTotalCount > 50 && (++iSearchCompleted % 50) == 0) ||
                                ((iSearchTotalCount <= 50) && (++iSearchCompleted % 10) == 0))
                            {
                                DisableUIUpdates.UpdateProgressText($"Found {iSearchCompleted}/{iSearchTotalCount} members...");
                            }
                        };

                        foreach (SelectedMember oSelectedMember in m_listSelectedMembers)
                        {
                            AddSelectTask(oSelectedMember.Member, m_listInitialSelectResults, progress, oSelectedMember.RootId);
                        }
                    }
                    else
                    {
                        // Single-select searches for the member text; a root id is taken from the
                        // list only when it holds exactly one entry.
                        SelectedMember oSelectedMember = null;
                        if (m_listSelectedMembers != null && m_listSelectedMembers.Count == 1)
                        {
                            oSelectedMember = m_listSelectedMembers[0];
                        }

                        string rootId = oSelectedMember != null ? oSelectedMember.RootId : "";
                        AddSelectTask(m_sSelectedMember,
                                      m_listInitialSelectResults, rootId: rootId);
                    }
                    listInitialTasks.AddRange(m_listInitialSelectResults.GetTasks());

                    // complete all the GetMember requests                      
                    try
                    {
                        // All fetches and searches run together. A failure is logged and handed to
                        // ProcessAsyncException with an action that closes the picker, and the
                        // code then carries on.
                        await Task.WhenAll(listInitialTasks);
                    }
                    catch (Exception oEx)
                    {
                        Logger.Log(oEx);
                        ApiHelper.ProcessAsyncException(oEx, () => HideDropdown(false));
                    }

                    // Returning here still disposes the scope, because the return leaves the using
                    // block.
                    if (this.IsDisposed)
                    {
                        return;
                    }

                    oMembersRoot.Remove();

                    if (taskSubstitutionVariables.NotNull())
                    {
                        // The task has finished by this point, so Result does not wait.
                        PopulateSubstitutionVariables(taskSubstitutionVariables.Task.Result);
                    }

                    // Not awaited: the root fetch has already finished, so when the cache returns
                    // that finished entry the roots are in the tree before the lineage walk below.
                    PopulateTree(null);

                    // Expand and check nodes to guide to select member(s)
                    if (m_listInitialSelectResults.Count > 0)
                    {
                        // Lineages are reversed so each one reads from the root down, matching the
                        // walk in LocateSearchResult. Example: C under B under root A has lineage
                        // [B, A]; reversed, it gives requests for the children of A, then of B.
                        m_listInitialExpandResults = new ListAsyncState<List<MemberInfo>>();
                        List<MemberSearchRequest> listMemberSearch = new List<MemberSearchRequest>();
                        foreach (AsyncState<List<SearchMembersResult>> oSearchAsyncs in m_listInitialSelectResults.CompletedTasks)
                        {
                            List<SearchMembersResult> listCodes = oSearchAsyncs.Task.Result;
                            if (listCodes.IsNull() || listCodes.Count < 1)
                            {
                                continue;
                            }

                            foreach (SearchMembersResult result in listCodes)
                            {
                                List<SearchMembersResult> arReversed = new List<SearchMembersResult>(result.lineage);

                                arReversed.Reverse();
                                foreach (SearchMembersResult oCode in arReversed)
                                {
                                    MemberSearchRequest member = new MemberSearchRequest(oCode.code, result.rootId);
                                    listMemberSearch.Add(member);
                                }
                            }
                        }

                        int iExpandTotalCount = listMemberSearch.Count;
                        int iExpandCompleted = 0;
                        DisableUIUpdates.UpdateProgressText($"Expanding {iExpandTotalCount} members...");
                        // Progress updates every 20 completed fetches: 45 requests give texts at
                        // 20 and 40.
                        System.Action progress = () =>
                        {
                            if ((++iExpandCompleted % 20) == 0)
                            {
                                DisableUIUpdates.UpdateProgressText($"Expanded {iExpandCompleted}/{iExpandTotalCount} members...");
                            }
                        };

                        foreach (MemberSearchRequest oMemberCode in listMemberSearch)
                        {
                            // Every ancestor level is fetched in parallel under the list's token,
                            // so Cancel or StopInitialSelection can abort them, and the locate
                            // calls below find the levels already loaded.
                            m_listInitialExpandResults.Add(m_oMembersCache.GetChildren(oMemberCode, m_listInitialExpandResults.CT, false, false, progress));
                        }

                        // complete all the GetMember requests                      
                        try
                        {
                            await Task.WhenAll(m_listInitialExpandResults.GetTasks());
                        }
                        catch (Exception oEx)
                        {
                            Logger.Log(oEx);
                            ApiHelper.ProcessAsyncException(oEx, () => HideDropdown(false));
                        }

                        if (this.IsDisposed)
                        {
                            return;
                        }

                        // Each search's results are located in turn and, in multi-select, checked.
                        // With bAsyncProcessing false the locate waits with Task.WaitAll, which
                        // finds the levels fetched just above already done.
                        DisableUIUpdates.UpdateProgressText($"Locating {m_listInitialSelectResults.Count} members...");

                        foreach (AsyncState<List<SearchMembersResult>> oSearchAsyncs in m_listInitialSelectResults.CompletedTasks)
                        {
                            List<SearchMembersResult> listCodes = oSearchAsyncs.Task.Result;
                            if (listCodes.IsNull() || listCodes.Count < 1)
                            {
                                continue;
                            }
                            int index = 0;
                            await HandleLocateSearchResult(listCodes, index, false, IsMultiSelect);

                        }
                    }

                    // Once the initial locate is over, StopInitialSelection and Cancel have
                    // nothing left to abort.
                    m_listInitialSelectResults = null;
                    m_listInitialExpandResults = null;

                    foreach (TreeNode oRoot in treeMembers.Nodes)
                    {
                        oRoot.Expand();
                    }

                    if (IsMultiSelect)
                    {
                        // Declared as null first so the lambda can call itself. It searches
                        // depth-first, parent before children, and multi-select then selects the
                        // first checked node so the view and menu button start there.
                        Func<TreeNodeCollection, TreeNode> GetFirstCheckedNode = null;
                        GetFirstCheckedNode = (TreeNodeCollection nodes) =>
                        {
                            foreach (TreeNode node in nodes)
                            {
                                if (node.Checked)
                                {
                                    return node;
                                }
                                TreeNode foundNode = GetFirstCheckedNode(node.Nodes);
                                if (foundNode.NotNull())
                                {
                                    return foundNode;
                                }
                            }
                            return null;
                        };
                        TreeNode oFirstCheckedNode = GetFirstCheckedNode(treeMembers.Nodes);
                        if (oFirstCheckedNode.NotNull())
                        {
                            treeMembers.SelectedNode = oFirstCheckedNode;
                        }
                    }

                    if (treeMembers.SelectedNode.NotNull())
                    {
                        treeMembers.SelectedNode.EnsureVisible();
                    }
                }

                // Called after the scope has ended, because inside it Disabled makes
                // UpdateSelectionStatus return without counting.
                UpdateSelectionStatus();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Starts one server search for the member text under the given root id with the list's
        /// token, so aborting the list can cancel it, and registers the search in the list.
        /// </summary>
        private void AddSelectTask(string sSelectedMember,
                                   ListAsyncState<List<SearchMembersResult>> listSelect,
                                   System.Action oProgress = null,
                                   string rootId = "")
        {
            AsyncState<List<SearchMembersResult>> oTask = MemberSelectionApi.SearchMembersAsync(m_sModel,
                                                                                                m_sDimension,
                                                                                                "",
                                                                                                rootId,
                                                                                                m_sDisplayOption,
                                                                                                sSelectedMember,
                                                                                                true,
                                                                                                m_sFilterHierarchy,
                                                                                                listSelect.CT,
                                                                                                oProgress);
            listSelect.Add(oTask);
        }

        /// <summary>
        /// Adds a non-selectable root for substitution variables, with one child per variable named
        /// by the variable so Find matches it. The root's empty Name keeps code lookups from
        /// matching it. Nothing is added when the lookup or its member list is null or empty.
        /// </summary>
        private void PopulateSubstitutionVariables(VariableMembersApi.VariableMemberLookup oVarLookup)
        {
            if (NeonExtensions.IsNull(oVarLookup))
            {
                return;
            }
            List<VariableMembersApi.VariableMember> arMembers = oVarLookup.members;
            if (arMembers.IsNull() || arMembers.Count <= 0)
            {
                return; // no variables or empty
            }

            string sSubVarRootName = Properties.Resources.MemberSelectorTreeDlg_PopulateSubstitutionVariables_Substitution_Variables;
            m_oVariablesRootNode = new TreeNode();
            m_oVariablesRootNode.Text = sSubVarRootName;
            m_oVariablesRootNode.Name = "";
            VariableTreeItemInfo oSubVarItemInfo = new VariableTreeItemInfo();
            oSubVarItemInfo.m_oMemberInfo.code = sSubVarRootName;
            oSubVarItemInfo.m_bNonSelectable = true;
            m_oVariablesRootNode.Tag = oSubVarItemInfo;
            // The index from Add fetches the node back once it is in the tree, so the checkbox
            // message can target it.
            int iRoot = treeMembers.Nodes.Add(m_oVariablesRootNode);

            if (IsMultiSelect)
            {
                // Hiding the checkbox because it's not yet implemented
                ShowHideCheckBox(treeMembers.Nodes[iRoot], false);
            }

            foreach (VariableMembersApi.VariableMember oVariableMember in arMembers)
            {
                string sVariableName = oVariableMember.variable;
                TreeNode oSubVarItem = new TreeNode();
                oSubVarItem.Text = sVariableName;
                oSubVarItem.Name = sVariableName;
                VariableTreeItemInfo oItemInfo = new VariableTreeItemInfo();
                oItemInfo.m_oMemberInfo.code = sVariableName;
                oItemInfo.m_bNonSelectable = false;
                oSubVarItem.Tag = oItemInfo;

                m_oVariablesRootNode.Nodes.Add(oSubVarItem);

                if (IsMultiSelect)
                {
                    // Preselected variables are matched by name alone, ignoring the root id.
                    if (m_listSelectedMembers.Exists(oSelectedItem => oSelectedItem.Member == sVariableName))
                    {
                        oSubVarItem.Checked = true;
                    }
                }
                else if (sVariableName == m_sSelectedMember)
                {
                    // Single-select picks the variable whose name equals the preselected text.
                    treeMembers.SelectedNode = oSubVarItem;
                    treeMembers.SelectedNode.EnsureVisible();
                }

            }
        }

        /// <summary>
        /// Async void handler for typing; failures are only logged. The text is trimmed and
        /// compared with the last search, so an edit that only adds surrounding spaces ("abc" to
        /// "abc ") starts nothing new.
        /// </summary>
        private async void FilterItemsBackground(string sSearch)
        {
            try
            {
                string sRoot = string.Empty;
                sSearch = sSearch.Trim();
                if (m_sLastSearch == sSearch)
                {
                    return;
                }

                m_sLastSearch = sSearch;

                // The previous search is flagged as cancelled and any locate in progress is
                // aborted before the new search begins.
                StopBackgroundSearch();


                if (sSearch.Count() == 0)
                {
                    // An empty box clears the results; the final SetSearchControlsState then hides
                    // the arrows and leaves the statistics blank.
                    m_arSearchResults = null;
                }
                else
                {
                    m_arSearchResults = null;
                    AsyncState<List<SearchMembersResult>> oSearchTask = null;
                    List<SearchMembersResult> arSearchResults = null;
                    // The server is searched only when members are shown; in SubVars mode only
                    // variable names are matched below.
                    if (m_eSubVarDisplay == SubVarDisplay.Members || m_eSubVarDisplay == SubVarDisplay.MembersAndSubVars)
                    {
                        oSearchTask = MemberSelectionApi.SearchMembersAsync(m_sModel, m_sDimension, "", sRoot, m_sDisplayOption, sSearch, false, m_sFilterHierarchy);
                        m_taskAsyncSearch = oSearchTask;
                        // The task is stored before refreshing the controls so the statistics show
                        // the searching text while it runs.
                        SetSearchControlsState();

                        arSearchResults = await oSearchTask.Task;
                    }

                    if (this.IsDisposed)
                    {
                        return;
                    }

                    try
                    {
                        // A later search or a close sets Cancelled, and this result is then
                        // dropped. The task is cleared either way, if it still holds this search,
                        // so the stats stop showing searching.
                        if (NeonExtensions.NotNull(oSearchTask) && oSearchTask.Cancelled)
                        {
                            return;
                        }
                    }
                    finally
                    {
                        if (m_taskAsyncSearch == oSearchTask)
                        {
                            m_taskAsyncSearch = null;
                        }
                    }
                    m_arSearchResults = arSearchResults;

                    // Variable names that contain the text, ignoring case, are put ahead of the
                    // server results: searching "cur" with a variable CurMonth and server hits X
                    // and Y gives [CurMonth, X, Y].
                    if (m_eSubVarDisplay == SubVarDisplay.MembersAndSubVars || m_eSubVarDisplay == SubVarDisplay.SubVars)
                    {
                        //handle variables matched here
                        if (m_oVariablesRootNode.NotNull())
                        {
                            List<SearchMembersResult> listTempResults = new List<SearchMembersResult>();
                            foreach (TreeNode item in m_oVariablesRootNode.Nodes)
                            {
                                if (item.Text.StringContains(sSearch, StringComparison.OrdinalIgnoreCase))
                                {
                                    SearchVariablesResult x = new SearchVariablesResult();
                                    x.code = item.Text;
                                    listTempResults.Add(x);
                                }
                            }

                            if (listTempResults.Count > 0)
                            {
                                if (m_arSearchResults != null && m_arSearchResults.Count > 0)
                                {
                                    listTempResults.AddRange(m_arSearchResults);
                                }
                                m_arSearchResults = listTempResults;
                            }
                        }
                    }

                    // The cursor resets to the first result, which is located without waiting.
                    if (m_arSearchResults.NotNull() && m_arSearchResults.Count > 0)
                    {
                        m_iSearchIndex = 0;
                        HandleLocateSearchResult(m_arSearchResults, m_iSearchIndex, true);
                    }
                }

                // Runs for empty and non-empty searches alike, refreshing the arrows and
                // statistics on the UI thread.
                InvokeEx(() =>
                {
                    SetSearchControlsState();
                });
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// The server search is flagged rather than stopped; FilterItemsBackground reads the flag
        /// after its await and drops the stale result. The locate list is aborted and cleared, so a
        /// locate still waiting finds null on the UI thread and stops.
        /// </summary>
        private void StopBackgroundSearch()
        {
            if (NeonExtensions.NotNull(m_taskAsyncSearch))
            {
                m_taskAsyncSearch.Cancelled = true;
            }

            if (m_arLocateSearchResults.NotNull())
            {
                m_arLocateSearchResults.Abort();
                m_arLocateSearchResults = null;
            }
        }


        /// <summary>
        /// The arrows show only when there are results; the statistics label becomes visible on the
        /// first search and stays visible. The visibility changes feed the margin handlers, which
        /// move the text box's right margin.
        /// </summary>
        private void SetSearchControlsState()
        {

            bool bEnabled = m_arSearchResults != null && m_arSearchResults.Count > 0;
            m_btnSearchNext.Visible = bEnabled;
            m_btnSearchPrev.Visible = bEnabled;
            m_labelSearchStats.Visible = true;
            UpdateSearchStats();
        }

        /// <summary>
        /// Rebuilds the result list from the root nodes' text, so the index in SearchNext matches
        /// the flat tree built by HandleSearchItems. Example: roots [S (preselected), R1, R2] give
        /// three results and statistics of 1/3; root ids are not kept. Any exception is ignored.
        /// </summary>
        public void SyncTreeWithSearchResult()
        {
            try
            {
                m_arSearchResults.Clear();

                foreach (TreeNode treeNode in treeMembers.Nodes)
                {
                    m_arSearchResults.Add(new SearchMembersResult { code = treeNode.Text });
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Precedence: results give "position/count" (index 0 of 5 shows 1/5); else a running,
        /// uncancelled search shows the searching text; else a non-empty last search shows not
        /// found; otherwise the label is blank.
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
                sStats = $"{m_iSearchIndex + 1}/{m_arSearchResults.Count}";
            }
            else if (NeonExtensions.NotNull(m_taskAsyncSearch) && !m_taskAsyncSearch.Cancelled)
            {
                sStats = Properties.Resources.MemberSelectorTreeDlg_UpdateSearchStats_searching___;
            }
            else if (m_sLastSearch.Count() != 0)
            {
                sStats = Properties.Resources.MemberSelectorTreeDlg_UpdateSearchStats_not_found;
            }
            m_labelSearchStats.Text = sStats;
        }

        //get and locate the member if isSelected 
        async Task HandleLocateSearchResult(List<SearchMembersResult> oSearchResults, int index, bool bAsyncProcessing, bool bCheckItem = false)
        {
            await LocateSearchResult(oSearchResults, bAsyncProcessing, bCheckItem);
        }

        /// <summary>
        /// Stops other search work first. In the new search mode, with text in the box, the results
        /// go to HandleSearchItems and nothing is located. Otherwise, with preselected members,
        /// each one is matched in the results by code and located: the first hit when its root id
        /// is empty, or else the hit with the same root id. Without preselection only the first
        /// result is located. The per-member calls are not awaited.
        /// </summary>
        async Task LocateSearchResult(List<SearchMembersResult> oSearchResults, bool bAsyncProcessing, bool bCheckItem = false)
        {
            StopBackgroundSearch();

            if (!string.IsNullOrEmpty(textSearch.Text) && EnableNewSearch)
            {
                HandleSearchItems(oSearchResults);
                return;
            }

            if (m_listSelectedMembers.Count != 0)
            {
                foreach (SelectedMember item in m_listSelectedMembers)
                {
                    SearchMembersResult oSearchMemberResult = new SearchMembersResult();
                    IList<SearchMembersResult> result = oSearchResults.Where(x => x.code == item.Member)
                    .Select(x => x)
                    .ToList();

                    if (result != null && result.Count > 0)
                    {
                        if (string.IsNullOrEmpty(item.RootId))
                        {
                            oSearchMemberResult = result[0];
                        }
                        else
                        {
                            oSearchMemberResult = result.Where(x => x.rootId == item.RootId).FirstOrDefault();
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (oSearchMemberResult != null)
                    {
                        // With bAsyncProcessing false the called overload contains no await, so
                        // each member is fully located before the next one; with true, each runs
                        // until its first await.
                        LocateSearchResult(oSearchMemberResult, bAsyncProcessing, bCheckItem);
                    }
                }
            }
            else
            {
                if (oSearchResults != null && oSearchResults.Count > 0)
                {
                    SearchMembersResult sSearchResult = new SearchMembersResult();
                    sSearchResult = oSearchResults[0];
                    if (sSearchResult != null)
                    {
                        LocateSearchResult(sSearchResult, bAsyncProcessing, bCheckItem);
                    }
                }
            }
        }

        /// <summary>
        /// Variable hits are selected directly under the variables root. Member hits fetch every
        /// ancestor level and wait for them, by awaiting or, when bAsyncProcessing is false, by
        /// blocking. Then, on the UI thread, the code walks down from the roots. Example: C with
        /// lineage [B, A] finds A among the roots, expands it, finds B, expands it, then selects C,
        /// and checks it when bCheckItem is set in multi-select. A missing level ends the walk
        /// silently.
        /// </summary>
        async Task LocateSearchResult(SearchMembersResult oSearchResult, bool bAsyncProcessing, bool bCheckItem = false)
        {
            if (m_eSubVarDisplay == SubVarDisplay.MembersAndSubVars || m_eSubVarDisplay == SubVarDisplay.SubVars)
            {
                if (oSearchResult is SearchVariablesResult && m_oVariablesRootNode.NotNull())
                {
                    TreeNode[] oMatches = m_oVariablesRootNode.Nodes.Find(oSearchResult.code, false);
                    if (oMatches.Count() >= 1)
                    {
                        treeMembers.SelectedNode = oMatches[0];
                        treeMembers.SelectedNode.EnsureVisible();
                    }
                    return;
                }
            }

            // Locate in hierarchy
            List<SearchMembersResult> lineageReversed = new List<SearchMembersResult>(oSearchResult.lineage);

            lineageReversed.Reverse();
            // Stored in the field so StopBackgroundSearch can abort these fetches while they wait.
            m_arLocateSearchResults = new ListAsyncState<List<MemberInfo>>();
            foreach (SearchMembersResult oCode in lineageReversed)
            {
                MemberSearchRequest search = new MemberSearchRequest(oCode.code, oSearchResult.rootId);
                m_arLocateSearchResults.Add(m_oMembersCache.GetChildren(search));
            }

            // Complete all the GetMember requests
            try
            {
                if (bAsyncProcessing)
                {
                    await Task.WhenAll(m_arLocateSearchResults.GetTasks());
                }
                else
                {
                    Task.WaitAll(m_arLocateSearchResults.GetTasks().ToArray());
                }
            }
            catch (Exception oEx)
            {
                Logger.Log(oEx);
                ApiHelper.ProcessAsyncException(oEx, () => HideDropdown(false));
            }

            InvokeEx(() =>
            {
                if (this.IsDisposed)
                {
                    return;
                }

                try
                {
                    // A null list means StopBackgroundSearch ran in the meantime, and a cancelled
                    // entry means the fetches were aborted; either way nothing is expanded, and
                    // the finally clears the field on every path.
                    if (m_arLocateSearchResults.IsNull())
                    {
                        return;
                    }

                    foreach (AsyncState<List<MemberInfo>> oLocateResult in m_arLocateSearchResults)
                    {
                        if (oLocateResult.Cancelled)
                        {
                            return; // Refresh was performed
                        }
                    }
                }
                finally
                {
                    m_arLocateSearchResults = null;
                }

                // Expand and check nodes to guide to member
                TreeNodeCollection treeNodes = treeMembers.Nodes;
                foreach (SearchMembersResult oCode in lineageReversed)
                {
                    TreeNode[] arLevelNodes = treeNodes.Find(oCode.code, false);

                    if (arLevelNodes.Length == 0)
                    {
                        return;
                    }

                    TreeNode oLevelNode = arLevelNodes[0];
                    // LoadSubnodes without bAsync starts PopulateTree and does not wait; since the
                    // level was fetched above, a finished cache entry lets its children appear
                    // before the next Find.
                    _ = LoadSubnodes(oLevelNode);
                    oLevelNode.Expand();
                    treeNodes = oLevelNode.Nodes;
                }

                TreeNode[] oMatches = treeNodes.Find(oSearchResult.code, false);
                if (oMatches.Count() >= 1)
                {
                    treeMembers.SelectedNode = oMatches[0];
                    treeMembers.SelectedNode.EnsureVisible();

                    if (bCheckItem && IsMultiSelect)
                    {
                        treeMembers.SelectedNode.Checked = true;
                    }
                }
            });
        }

        /// <summary>
        /// New search mode: the tree is replaced by a flat list of leaf nodes. Preselected members
        /// come first, checked, then the hits not already preselected by code and root id,
        /// unchecked. Example: preselected (X, r1) with hits (X, r1) and (Y, r1) gives roots X
        /// checked and Y. The result list is then rebuilt from the roots and the first root is
        /// selected.
        /// </summary>
        void HandleSearchItems(List<SearchMembersResult> oSearchResults)
        {
            InvokeEx(() =>
            {
                if (this.IsDisposed)
                {
                    return;
                }
                try
                {
                    ShowHideMenuButton(false);
                    treeMembers.CollapseAll();
                    treeMembers.Nodes.Clear();

                    List<SelectedMember> tempListSelectedMembers = oSearchResults.Select(x => new SelectedMember(x.code, x.rootId)).ToList();

                    if (m_listSelectedMembers != null && m_listSelectedMembers.Count > 0)
                    {
                        AddSearchNodes(m_listSelectedMembers, true);
                    }

                    // Iterating over a copy lets matching entries be removed from the original
                    // list during the loop.
                    foreach (SelectedMember tempMember in new List<SelectedMember>(tempListSelectedMembers))
                    {
                        foreach (var member in m_listSelectedMembers)
                        {
                            if (tempMember.RootId == member.RootId && tempMember.Member == member.Member)
                            {
                                tempListSelectedMembers.Remove(tempMember);
                            }
                        }
                    }

                    AddSearchNodes(tempListSelectedMembers);

                    SyncTreeWithSearchResult();

                    if (treeMembers.GetNodeCount(true) >= 1)
                    {
                        treeMembers.SelectedNode = treeMembers.Nodes[0];
                        treeMembers.SelectedNode.EnsureVisible();
                    }

                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            });
        }

        /// <summary>
        /// Each node is a leaf: hasChildren is false and no placeholder is added, so it has no
        /// expander; Name holds the code.
        /// </summary>
        void AddSearchNodes(List<SelectedMember> oSearchResultCodes, bool isItemChecked = false)
        {
            foreach (SelectedMember item in oSearchResultCodes)
            {
                var oMemberInfo = new MemberInfo();
                oMemberInfo.code = item.Member;
                oMemberInfo.rootId = item.RootId;
                oMemberInfo.hasChildren = false;

                TreeNode oTreeNode = new TreeNode();
                oTreeNode.Text = oMemberInfo.code;
                oTreeNode.Name = oMemberInfo.code;

                MemberTreeItemInfo oItemInfo = new MemberTreeItemInfo();
                oItemInfo.m_oMemberInfo = oMemberInfo;
                oTreeNode.Tag = oItemInfo;
                oTreeNode.Checked = isItemChecked;

                treeMembers.Nodes.Add(oTreeNode);

                if (IsMultiSelect && IsMenuAvailable(oTreeNode))
                {
                    oTreeNode.ContextMenuStrip = null;
                }
            }
        }

        void OnMouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// KeyPreview lets the form see these keys first. Escape closes without a selection, and
        /// Enter moves from the search box to the tree or commits from anywhere else. Up and Down
        /// in the search box step through results and are marked handled so the caret stays put.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        HideDropdown(false);
                        break;
                    case Keys.Enter:
                        if (textSearch.Focused)
                        {
                            treeMembers.Select();
                        }
                        else
                        {
                            OnSelectMember();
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
        /// Draws a 16-pixel size grip in the bottom-right corner and a one-pixel frame inset by one
        /// pixel; the caption band has zero height. Example: a 284 by 257 client puts the grip at
        /// (268, 241).
        /// </summary>
        void OnPaint(object sender, PaintEventArgs e)
        {
            Rectangle rcGrip = new Rectangle(this.ClientSize.Width - cGrip, this.ClientSize.Height - cGrip, cGrip, cGrip); ;
            ControlPaint.DrawSizeGrip(e.Graphics, BackColor, rcGrip);

            Rectangle rcCaption = new Rectangle(0, cCaption, ClientSize.Width, cCaption);
            e.Graphics.FillRectangle(Brushes.DarkBlue, rcCaption);

            Rectangle rcOutline = this.DisplayRectangle;
            rcOutline.Inflate(-1, -1);
            e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), rcOutline);
        }

        /// <summary>
        /// The pointer's screen coordinates sit in the low and high 16-bit words of lParam and are
        /// read as signed shorts, since they can be negative on multi-monitor setups. Returning a
        /// code for the region named beside each branch, instead of the default, is what makes the
        /// borderless form react at its grip and edges. Example with a 284 by 257 client: (275,
        /// 250) is the grip, (275, 100) the right edge and (100, 250) the bottom edge.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Trap WM_NCHITTEST
            if (m.Msg == 0x84)
            {
                long l = m.LParam.ToInt64();
                int x = (int)(short)(l & 0x0000FFFF);
                int y = (int)(short)((l & 0xFFFF0000) >> 16);
                System.Drawing.Point hit = this.PointToClient(new Point(x, y));
                if (hit.Y < 0)                                                                              // over the caption bar but not the grip
                {
                    m.Result = new IntPtr(2);
                    return;
                }
                else if (hit.X >= ClientSize.Width - cGrip)    // over the grip
                    if (hit.Y >= ClientSize.Height - cGrip)
                    {
                        m.Result = new IntPtr(17);
                        return;
                    }
                if (hit.X >= ClientSize.Width - cGrip)    // over the right border
                {
                    m.Result = new IntPtr(11);
                    return;
                }
                else if (hit.Y >= ClientSize.Height - cGrip)   // over the bottom border
                {
                    m.Result = new IntPtr(15);
                    return;
                }
            }

            base.WndProc(ref m);
        }
        /// <summary>
        /// Multi-select passes every checked member except the variables root to
        /// m_fnOnMembersSelected. Single-select returns early, leaving the picker open, when no
        /// usable node is selected. Otherwise it calls the callbacks, giving the Alt one the
        /// display code when there is one. Both paths then close with true; a multi-select with no
        /// member or too many stops before that, as its message throws.
        /// </summary>
        private void OnSelectMember()
        {
            if (IsMultiSelect)
            {
                List<MemberTreeItemInfo> listCheckedNodes = new List<MemberTreeItemInfo>();
                GetCheckedNodes(treeMembers.Nodes, listCheckedNodes);

                List<SelectedMember> listMembers = new List<SelectedMember>();
                foreach (MemberTreeItemInfo oItemInfo in listCheckedNodes)
                {
                    if (NeonExtensions.IsNull(oItemInfo) || NeonExtensions.IsNull(oItemInfo.m_oMemberInfo))
                    {
                        continue;
                    }
                    // Only the variables root is flagged non-selectable, so members and the
                    // variables themselves pass; untagged nodes, whose info is null, were skipped
                    // above.
                    VariableTreeItemInfo varMemberItemInfo = oItemInfo as VariableTreeItemInfo;
                    if (NeonExtensions.IsNull(varMemberItemInfo) || !varMemberItemInfo.m_bNonSelectable)
                    {
                        SelectedMember oSelectedMember = new SelectedMember(oItemInfo.m_oMemberInfo.code, oItemInfo.m_oMemberInfo.rootId);
                        listMembers.Add(oSelectedMember);
                    }
                }

                if (listMembers.Count == 0)
                {
                    UserNotification.ShowMessage("No Members Selected.", null, true);
                }
                if (listMembers.Count > m_iMaxSelectionCount)
                {
                    UserNotification.ShowMessage($"The selection exceeds {m_iMaxSelectionCount} members", null, true);
                }

                if (NeonExtensions.NotNull(m_fnOnMembersSelected))
                {
                    m_fnOnMembersSelected(listMembers);
                }
            }
            else
            {
                if (treeMembers.SelectedNode == null)
                {
                    return;
                }

                MemberTreeItemInfo oItemInfo = GetTreeItemInfo(treeMembers.SelectedNode);
                if (NeonExtensions.IsNull(oItemInfo) || NeonExtensions.IsNull(oItemInfo.m_oMemberInfo))
                {
                    return;
                }
                VariableTreeItemInfo varMemberItemInfo = oItemInfo as VariableTreeItemInfo;
                if (NeonExtensions.NotNull(varMemberItemInfo) && varMemberItemInfo.m_bNonSelectable)
                {
                    return;
                }

                if (NeonExtensions.NotNull(m_fnOnMemberSelected))
                {
                    m_fnOnMemberSelected(oItemInfo.m_oMemberInfo.code);
                }
                if (NeonExtensions.NotNull(m_fnOnMemberSelectedAlt))
                {
                    if (NeonExtensions.NotNull(oItemInfo.m_oMemberInfo.displayCode) && oItemInfo.m_oMemberInfo.displayCode.Length > 0)
                    {
                        // m_fnOnMemberSelected has already received the original code; the tree
                        // item's code is then overwritten in place with the display code for the
                        // Alt callback.
                        oItemInfo.m_oMemberInfo.code = oItemInfo.m_oMemberInfo.displayCode;
                    }
                    SelectedMember oSelectedMember = new SelectedMember(oItemInfo.m_oMemberInfo.code, oItemInfo.m_oMemberInfo.rootId);

                    m_fnOnMemberSelectedAlt(oSelectedMember);
                }
            }

            HideDropdown(true);
        }

        /// <summary>
        /// Collects the tag info of checked nodes depth-first, parent before children. It descends
        /// into every node, checked or not, so checked members below unchecked parents count. An
        /// untagged node that is checked adds a null entry.
        /// </summary>
        void GetCheckedNodes(TreeNodeCollection listTreeNodes, List<MemberTreeItemInfo> listCheckedMembers)
        {
            if (NeonExtensions.IsNull(listTreeNodes))
            {
                return;
            }

            foreach (TreeNode oTreeNode in listTreeNodes)
            {
                if (oTreeNode.Checked)
                {
                    listCheckedMembers.Add(GetTreeItemInfo(oTreeNode));
                }
                GetCheckedNodes(oTreeNode.Nodes, listCheckedMembers);
            }
        }

        /// <summary>
        /// In the new search mode an emptied box rebuilds the full tree, since HandleSearchItems
        /// replaced it with a flat list; the search then runs with the current text.
        /// </summary>
        void OnTextChanged(object sender, EventArgs e)
        {
            try
            {
                m_btnClear.Visible = textSearch.Text.Length != 0;
                if (textSearch.Text.Length == 0 && EnableNewSearch)
                {
                    StopBackgroundSearch();
                    InitTreeCtrl();
                }
                FilterItemsBackground(textSearch.Text);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Adds next, previous and clear buttons and a statistics label docked inside the search
        /// box; their visibility handlers keep the typed text clear of them.
        /// </summary>
        void ConfigureSearchBox()
        {
            AddTextBoxButton(out m_btnSearchNext, textSearch, Properties.Resources.NextSearchButton, Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Next_result__DOWN_button_, btn_SearchNextClick, OnSearchButtonsVisibleChanged);
            AddTextBoxButton(out m_btnSearchPrev, textSearch, Properties.Resources.PrevSearchButton, Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Previous_result__UP_button_, btn_SearchPrevClick, OnSearchButtonsVisibleChanged);
            AddSearchBoxLabel(out m_labelSearchStats, textSearch, OnSearchStatLabelWidthChanged);
            AddTextBoxButton(out m_btnClear, textSearch, Properties.Resources.ClearSearchButton, Properties.Resources.MemberSelectorTreeDlg_ConfigureSearchBox_Clear_Search, btn_ClearClick, OnSearchButtonsVisibleChanged);
        }

        /// <summary>
        /// Adds a button's width to the margin total when the button appears, and removes it when
        /// the button hides unless the total is already 0 or less. Example with 20-pixel buttons
        /// and a 30-pixel label: label shown gives 30, next shown 50, previous shown 70, next
        /// hidden 50. A label change resets the total to the label's width.
        /// </summary>
        void OnSearchButtonsVisibleChanged(object sender, EventArgs e)
        {
            Control oControl = (Control)sender;
            int iControlWidth = oControl.Width;
            if (oControl.Visible)
            {
                m_iSearchStatLabelWidth += iControlWidth;
            }
            else
            {
                if (m_iSearchStatLabelWidth <= 0)
                {
                    return;
                }
                m_iSearchStatLabelWidth -= iControlWidth;
            }

            SetSearchBoxMargin();
        }

        void OnSearchStatLabelWidthChanged(object sender, EventArgs e)
        {
            Label oLabel = (Label)sender;
            int iLabelWidth = oLabel.Width;
            if (oLabel.Visible)
            {
                m_iSearchStatLabelWidth = iLabelWidth;
            }
            else
            {
                m_iSearchStatLabelWidth = 0;
            }

            SetSearchBoxMargin();
        }

        /// <summary>
        /// EM_SETMARGINS takes the right margin in the high word of lParam, so 70 pixels is sent as
        /// 70 &lt;&lt; 16.
        /// </summary>
        void SetSearchBoxMargin()
        {
            // Set the right margin, making room for the label and buttons
            // Based on StackOverflow answer here: https://stackoverflow.com/a/22829401
            int iMarginRight = m_iSearchStatLabelWidth + m_iSearchButtonsWidth;
            NativeMethods.SendMessage(textSearch.Handle, NativeMethods.WindowsMessagesEnum.EM_SETMARGINS, (IntPtr)NativeMethods.EC_RIGHTMARGIN, (IntPtr)(iMarginRight << 16));
        }

        /// <summary>
        /// Square buttons as tall as the text box's client area, docked right and hidden until
        /// needed; the visibility handler is passed to FlatPopupButton.
        /// </summary>
        public static void AddTextBoxButton(out FlatPopupButton btnNew, TextBox textBox, Bitmap oImage, string sTooltip, EventHandler onClickHandler, EventHandler onVisibleChanged)
        {
            btnNew = new FlatPopupButton(textBox.BackColor, onVisibleChanged);
            int iButtonWidth = textBox.ClientSize.Height;
            btnNew.Size = new Size(iButtonWidth, iButtonWidth);
            btnNew.Dock = DockStyle.Right;
            btnNew.Image = oImage;
            btnNew.ImageAlign = ContentAlignment.MiddleCenter;
            ToolTip toolTip = new ToolTip()
            {
                ShowAlways = true
            };
            toolTip.SetToolTip(btnNew, sTooltip);
            btnNew.Click += onClickHandler;
            btnNew.Visible = false;
            textBox.Controls.Add(btnNew);
        }

        public static void AddSearchBoxLabel(out Label labelNew, TextBox textBox, EventHandler OnSearchStatLabelWidthChangedHandler)
        {
            labelNew = new StatLabel(OnSearchStatLabelWidthChangedHandler);
            int iButtonWidth = textBox.ClientSize.Height;
            labelNew.Size = new Size(1, iButtonWidth);
            labelNew.Dock = DockStyle.Right;
            labelNew.FlatStyle = FlatStyle.Flat;
            labelNew.ForeColor = Color.FromArgb(147, 146, 146);
            labelNew.BackColor = textBox.BackColor;
            labelNew.TextAlign = ContentAlignment.MiddleLeft;
            labelNew.Font = new Font(textBox.Font.Name, textBox.Font.Size, FontStyle.Bold);
            labelNew.Visible = false;
            textBox.Controls.Add(labelNew);
        }

        void btn_ClearClick(object sender, EventArgs e)
        {
            textSearch.Clear();
        }

        void btn_SearchNextClick(object sender, EventArgs e)
        {
            SearchNext(true);
        }

        void btn_SearchPrevClick(object sender, EventArgs e)
        {
            SearchNext(false);
        }

        /// <summary>
        /// The cursor wraps both ways: with 3 results, next from 2 gives 0 and previous from 0
        /// gives 2. In the new search mode the root at that index is selected, relying on
        /// SyncTreeWithSearchResult having made the results match the roots; otherwise the result
        /// is located without waiting.
        /// </summary>
        void SearchNext(bool bNext)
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

                if (EnableNewSearch)
                {
                    if (treeMembers.GetNodeCount(true) > 1)
                    {
                        treeMembers.SelectedNode = treeMembers.Nodes[m_iSearchIndex];
                        treeMembers.SelectedNode.EnsureVisible();
                    }
                }
                else
                {
                    LocateSearchResult(m_arSearchResults[m_iSearchIndex], true);
                }
                UpdateSearchStats();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void OnResize(object sender, EventArgs e)
        {
            ResizeLayout();
        }

        /// <summary>
        /// Example with a 284 by 257 client, a 20-pixel search box and a 75 by 23 button: the
        /// search box at (10, 10) with width 264, the button at (199, 224), and the tree from y 36
        /// with height 257 - 36 - 10 - 23 - 6 = 182. In multi-select the label sits level with the
        /// button.
        /// </summary>
        void ResizeLayout()
        {
            try
            {
                this.SuspendLayout();
                Rectangle rcClient = this.ClientRectangle;

                int iCtrlWidth = rcClient.Width - ciMargin - ciMargin;

                // Search text
                textSearch.SetBounds(ciMargin,
                                     ciMargin,
                                     iCtrlWidth,
                                     0,
                                     BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);

                // Select button
                Rectangle rcButton = buttonSelectMember.Bounds;
                buttonSelectMember.SetBounds(rcClient.Width - ciMargin - rcButton.Width,
                                             rcClient.Height - ciMargin - rcButton.Height,
                                             rcButton.Width,
                                             rcButton.Height);

                // Tree
                int iTop = textSearch.Bounds.Bottom + ciControlSpacing;
                treeMembers.SetBounds(ciMargin,
                                      iTop,
                                      iCtrlWidth,
                                      rcClient.Height - iTop - ciMargin - rcButton.Height - ciControlSpacing);

                if (IsMultiSelect)
                {
                    m_labelSelection.SetBounds(ciMargin,
                                 buttonSelectMember.Top,
                                 0,
                                 0);
                }
            }
            finally
            {
                this.ResumeLayout();
                if (this.Visible)
                {
                    // Bounds are stored statically only while the form is visible, so the next
                    // open starts at the last size.
                    m_rcLastBounds = this.Bounds;
                }
            }
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds the drop shadow to the window class.
                cp.ClassStyle |= NativeMethods.CS_DROPSHADOW;
                return cp;
            }
        }

        private void treeMembers_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Expansion loads children once; the placeholder shows until PopulateTree replaces it.
            LoadSubnodes(e.Node, !DisableUIUpdates.Disabled);
        }

        async Task LoadSubnodes(TreeNode oParentNode, bool bAsync = false)
        {
            MemberTreeItemInfo memberTreeItemInfo = GetTreeItemInfo(oParentNode);
            // Acts only for member nodes not yet loaded; variable nodes and untagged placeholders
            // are skipped. WasExpanded is set only when PopulateTree adds the level, so a second
            // expansion before then starts another load.
            if (memberTreeItemInfo != null && !(memberTreeItemInfo is VariableTreeItemInfo) && !memberTreeItemInfo.WasExpanded)
            {
                if (bAsync)
                {
                    await PopulateTree(oParentNode);
                }
                else
                {
                    _ = PopulateTree(oParentNode);
                }
            }
        }

        private void MemberSelectorTreeDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hands activation back to the main window when the dialog was opened with that flag.
            if (m_bOfficeMainWndParent)
            {
                NorvoNorCF.Get.ActivateMainWnd();
            }
        }

        private void MemberSelectorTreeDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends any DisableUIUpdates scope still open so its overlay and static state do not
            // outlive the form.
            AppWndWrapper.DeactivateForm(this);
            DisableUIUpdates.ForceDispose();
        }
    }
}
