/*
 * Nested types and shared state for the member picker dialog. SelectedMember is the
 * JSON-serialisable value exchanged with callers. Its static helpers render a list as a short
 * display string and compare two lists. SelectedMemberComparer defines equality on code plus root
 * id, and AsyncMembersGetter forwards the member cache's child requests to
 * MemberSelectionApi.GetMembersAsync with settings fixed at construction. DisableUIUpdates is a
 * scope counted through one static field: while any scope is open, Disabled is true, tree painting
 * is suspended and, on request, a spinner, status label and Cancel button sit over the tree until
 * the scope ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor.UiApi;
using ExcelShared;
using System.Threading;
using NorvoNor.Hooks;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg : Form
    {
        /// <summary>
        /// With opt-in serialisation only the three [JsonProperty] fields are written, so the JSON
        /// comparison in Compare sees member, rootId and isMember and nothing else.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class SelectedMember
        {
            public SelectedMember()
            {
                member = "";
                rootId = "";
            }

            /// <summary>
            /// Every SelectedMember built from a code and root id in this dialog goes through here,
            /// so all of those instances report IsMember as true.
            /// </summary>
            public SelectedMember(string sMember, string sRootId)
            {
                member = sMember;
                rootId = sRootId;
                isMember = true;
            }

            [JsonProperty]
            string member;

            public string Member => member;

            [JsonProperty]
            string rootId;

            public string RootId => rootId;

            [JsonProperty]
            bool isMember;

            public bool IsMember => isMember;

            /// <summary>
            /// Joins member codes with ", ". The length test runs before each append and only from
            /// the third member on, so the first two are always written. Once the text already
            /// exceeds iMaxLenght (with hideData set and a positive limit), ", ..." is added and
            /// the loop stops. Example with three 60-character codes and the default 100: after two
            /// members the text is 122 long, so the third is replaced and the result is 127
            /// characters. A null or empty list gives an empty string.
            /// </summary>
            static public string ToString(List<SelectedMember> listMembers, bool hideData = true, int iMaxLenght = 100)
            {
                if (listMembers.IsNull())
                {
                    return "";
                }

                string sMembersDimStr = "";
                int memberCount = 0;
                foreach (SelectedMember member in listMembers)
                {
                    memberCount++;
                    if (memberCount > 2 && iMaxLenght > 0 && sMembersDimStr.Length > iMaxLenght && hideData)
                    {
                        sMembersDimStr += ", ...";
                        break;
                    }
                    if (sMembersDimStr.Length != 0)
                    {
                        sMembersDimStr += ", ";
                    }
                    sMembersDimStr += member.Member;
                }

                return sMembersDimStr;
            }

            /// <summary>
            /// Two null lists are equal and exactly one null list is unequal. Otherwise both lists
            /// are cloned, the clones are sorted by member code, and the sorted clones are compared
            /// through their JSON form, so the same distinct entries in different orders compare
            /// equal.
            /// </summary>
            static public bool Compare(List<SelectedMember> listMembers1, List<SelectedMember> listMembers2)
            {
                if (listMembers1.IsNull() && listMembers2.IsNull())
                {
                    return true;
                }
                else if (listMembers1.IsNull() && listMembers2.NotNull() || listMembers1.NotNull() && listMembers2.IsNull())
                {
                    return false;
                }

                // Entries equal in all three fields compare as 0; any difference orders them by
                // member code alone, so entries that share a code but differ in root id or flag
                // also compare as 0.
                Comparison<SelectedMember> oSorter = (SelectedMember o1, SelectedMember o2) =>
                {
                    if (o1.isMember != o2.isMember || o1.member != o2.member || o1.rootId != o2.rootId)
                    {
                        return o1.member.CompareTo(o2.member);
                    }
                    return 0;
                };

                List<SelectedMember> clonedlist1 = listMembers1.Clone();
                List<SelectedMember> clonedlist2 = listMembers2.Clone();

                clonedlist1.Sort(oSorter);
                clonedlist2.Sort(oSorter);
                return clonedlist1.CompareAsJSON(clonedlist2);
            }
        }

        /// <summary>
        /// Equality looks at Member and RootId only and ignores IsMember; the hash adds the two
        /// string hashes, so equal pairs hash alike, and unchecked addition wraps on overflow
        /// instead of throwing.
        /// </summary>
        public class SelectedMemberComparer : IEqualityComparer<SelectedMember>
        {
            public bool Equals(SelectedMember x, SelectedMember y)
            {
                return x.Member == y.Member && x.RootId == y.RootId;
            }

            public int GetHashCode(SelectedMember obj)
            {
                return obj.Member.GetHashCode() + obj.RootId.GetHashCode();
            }
        }

        // Helper classes for batching selections that return multiple tasks
        public class AsyncMembersGetter : BaseAsyncGetter<MemberInfo>
        {
            public AsyncMembersGetter(string sModel, string sDimension, string sDisplayOption, string sFilterHierarchy = "", bool bIncludeDisplayCode = false)
            {
                m_sModel = sModel;
                m_sDimension = sDimension;
                m_sDisplayOption = sDisplayOption;
                m_sFilterHierarchy = sFilterHierarchy;
                m_bIncludeDisplayCode = bIncludeDisplayCode;
            }

            string m_sDimension;
            string m_sModel;
            string m_sDisplayOption;
            string m_sFilterHierarchy;
            bool m_bIncludeDisplayCode;
            /// <summary>
            /// Explicit interface implementation, reachable only through a
            /// BaseAsyncGetter&lt;MemberInfo&gt; reference such as the one the cache holds; the
            /// parent id and root id pick the level, while the token and progress callback come
            /// from the cache's caller.
            /// </summary>
            AsyncState<List<MemberInfo>> BaseAsyncGetter<MemberInfo>.GetChildren(string sParentID, string rootId, bool bSyncAllChildren, CancellationToken ct, System.Action oProgress)
            {
                return MemberSelectionApi.GetMembersAsync(m_sModel, m_sDimension, sParentID, m_sDisplayOption, m_sFilterHierarchy, rootId, m_bIncludeDisplayCode, ct, oProgress);
            }
        }

        // Search result for a matched substitution variable
        private class SearchVariablesResult : SearchMembersResult
        {
        }

        public delegate void OnMemberSelected(string sSelectedMember);
        public delegate void OnMemberSelectedAlt(SelectedMember sSelectedMember);
        public delegate void OnMembersSelected(List<SelectedMember> listSelectedMembers);
        public delegate SelectedMember OnInitialMemberSelected(string sSelectedMember);
        public delegate void OnClosed(bool bMemberSelected);
        /// <summary>
        /// DisplayDropdown overwrites these on every open; OnSelectMember calls
        /// m_fnOnMembersSelected in multi-select and the other two in single-select.
        /// </summary>
        public OnMemberSelected m_fnOnMemberSelected;
        public OnMemberSelectedAlt m_fnOnMemberSelectedAlt;
        public OnMembersSelected m_fnOnMembersSelected;
        public OnInitialMemberSelected m_fnOnInitMemberSelected;
        /// <summary>
        /// Called by HideDropdown before the form closes, with true only when OnSelectMember ended
        /// the session.
        /// </summary>
        public OnClosed m_fnOnClosed = null;

        /// <summary>
        /// The one dialog instance reached by the static methods; DisplayDropdown creates it when
        /// null and HideDropdown clears it after Close, so each open after a close builds a new
        /// form.
        /// </summary>
        private static MemberSelectorTreeDlg m_oMemberSelector;

        /// <summary>
        /// True only when the caller allowed it and the dimension's properties report multi-select;
        /// drives checkboxes, the menu button, the status label and the commit path.
        /// </summary>
        private bool m_bMultiSelect;
        private bool m_bIncludeDisplayCode;
        private Rectangle m_rcRange;
        private SubVarDisplay m_eSubVarDisplay;
        private bool m_bOfficeMainWndParent;
        /// <summary>
        /// Created by InitTreeCtrl only when members are shown; PopulateTree returns at once while
        /// it is null.
        /// </summary>
        private AsyncCache<MemberInfo> m_oMembersCache;
        private TreeNode m_oVariablesRootNode;
        private ListAsyncState<List<SearchMembersResult>> m_listInitialSelectResults;
        private ListAsyncState<List<MemberInfo>> m_listInitialExpandResults;

        // Helper class for preventing collapse and selection during tree search population
        public class DisableUIUpdates : ScopedLifetimeBase
        {
            /// <summary>
            /// Latest scope to start, kept statically so ForceDispose and UpdateProgressText can
            /// reach it without a reference; OnScopeEnd clears it.
            /// </summary>
            private static DisableUIUpdates _instance = null;

            public DisableUIUpdates(MemberSelectorTreeDlg oParentForm, bool bShowProgress = false, System.Action actionOnCancel = null)
            {
                _parent = oParentForm;
                m_bShowProgress = bShowProgress;
                m_actionOnCancel = actionOnCancel;
                Increment_CallFromDerivedCtor();
            }

            /// <summary>
            /// Used when the form closes, to end a scope that is still open so its overlay and the
            /// static reference do not outlive the form.
            /// </summary>
            public static void ForceDispose()
            {
                if (_instance.NotNull())
                {
                    _instance.Dispose();
                    _instance = null;
                }
            }

            /// <summary>
            /// Does nothing when no scope is open or the open scope was made without progress,
            /// since the label exists only then; callers can call it at any time.
            /// </summary>
            public static void UpdateProgressText(string sText)
            {
                if(_instance.NotNull())
                {
                    _instance.UpdateText(sText);
                }
            }

            void UpdateText(string sText)
            {
                if(m_labelText.NotNull())
                {
                    m_labelText.Text = sText;
                    SizeProgressBar();
                }
            }

            MemberSelectorTreeDlg _parent;
            bool m_bShowProgress;
            PictureBox m_oImage;
            AnimatedImage m_imageAnimation;
            System.Windows.Forms.Timer m_timerAnimation;
            Label m_labelText;
            Button m_buttonCancel;
            System.Action m_actionOnCancel;

            /// <summary>
            /// Runs on the UI thread. The menu button is hidden first, and BeginUpdate suspends
            /// tree painting so bulk node changes are not drawn one by one. A progress scope also
            /// locks the search box and Select button and adds a spinner ticking every 50 ms, a
            /// status label and, when a cancel action was given, a hidden Cancel button.
            /// </summary>
            protected override void OnScopeStart()
            {
                _parent.InvokeEx(() =>
                {
                    _instance = this;
                    _parent.ShowHideMenuButton(false);
                    _parent.treeMembers.BeginUpdate();
                    if (m_bShowProgress)
                    {
                        _parent.textSearch.Enabled = false;
                        _parent.buttonSelectMember.Enabled = false;
                        m_imageAnimation = new AnimatedImage(Properties.Resources.spinner);
                        m_imageAnimation.ReverseAtEnd = false;

                        m_oImage = new PictureBox();
                        _parent.treeMembers.Controls.Add(m_oImage);
                        m_oImage.Image = Properties.Resources.spinner;
                        m_oImage.SizeMode = PictureBoxSizeMode.AutoSize;

                        m_timerAnimation = new System.Windows.Forms.Timer();
                        m_timerAnimation.Interval = 50;
                        m_timerAnimation.Tick += new EventHandler(OnAnimation);
                        m_timerAnimation.Start();

                        m_labelText = new Label();
                        _parent.treeMembers.Controls.Add(m_labelText);
                        m_labelText.AutoSize = true;
                        m_labelText.TextAlign = ContentAlignment.MiddleLeft;

                        if (m_actionOnCancel.NotNull())
                        {
                            m_buttonCancel = new Button();
                            m_buttonCancel.Visible = false;
                            _parent.treeMembers.Controls.Add(m_buttonCancel);
                            m_buttonCancel.FlatStyle = FlatStyle.Flat;
                            m_buttonCancel.AutoSize = true;
                            m_buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                            m_buttonCancel.Text = "Cancel";
                            // Cancel only runs the supplied action; the scope ends when its owner
                            // disposes it. For the bulk check commands the action sets the stop
                            // flag, so the next CheckNodesStop throws and the recursion unwinds.
                            m_buttonCancel.Click += (sender, e) =>
                            {
                                m_actionOnCancel();
                            };
                        }

                        _parent.treeMembers.SizeChanged += new EventHandler(OnTreeSizeChanged);
                        SizeProgressBar();
                    }
                });
            }

            private void OnAnimation(object sender, EventArgs e)
            {
                // We are seeing (744) exception with seemingly random referenced memory.
                // This is the code that we found to fix the issue.
                // It does not have to make sense.
                if (m_oImage.NotNull() && m_oImage.Handle.NotNull() && m_imageAnimation.NotNull())
                {
                    m_oImage.Image = m_imageAnimation.GetNextFrame();
                }
            }

            private void OnTreeSizeChanged(object sender, EventArgs e)
            {
                SizeProgressBar();
            }

            /// <summary>
            /// Reading the tree's Handle makes sure it is created before children are positioned.
            /// With a 3-pixel margin the spinner sits at (3, 3), the label is to its right and
            /// centred on it, and the button sits 3 pixels below the label. A 32-pixel spinner and
            /// a 13-pixel label give a label top of 3 + (32 - 13) / 2 = 12.
            /// </summary>
            private void SizeProgressBar()
            {
                if (_parent.treeMembers.IsNull())
                {
                    return;
                }
                _ = _parent.treeMembers.Handle;
                if (m_oImage.IsNull() || m_oImage.Handle.IsNull() || m_labelText.IsNull() || m_labelText.Handle.IsNull())
                {
                    return;
                }
                int iMargin = 3;
                int iTop = iMargin;
                m_oImage.Top = iTop;
                m_labelText.Top = iTop + (m_oImage.Height - m_labelText.Height) / 2;
                m_oImage.Left = iMargin;
                m_labelText.Left = m_oImage.Right + 1;
                if (m_buttonCancel.NotNull())
                {
                    m_buttonCancel.Visible = true;
                    m_buttonCancel.Left = m_labelText.Left;
                    m_buttonCancel.Top = m_labelText.Bottom + iMargin;
                }
            }

            /// <summary>
            /// Runs on the UI thread and undoes OnScopeStart: it stops the timer, disposes
            /// whichever overlay controls were created, re-enables search and Select, resumes
            /// painting and lets the menu button follow the selection again. Raising the window is
            /// queued on the dispatcher so it runs after the current message has been handled.
            /// </summary>
            protected override void OnScopeEnd()
            {
                _parent.InvokeEx(() =>
                {
                    if (m_timerAnimation != null)
                    {
                        m_timerAnimation.Stop();
                        m_timerAnimation = null;
                    }
                    if (m_bShowProgress)
                    {
                        if (m_oImage.NotNull() && m_oImage.Created)
                        {
                            m_oImage.Dispose();
                            m_oImage = null;
                        }
                        if (m_labelText.NotNull() && m_labelText.Created)
                        {
                            m_labelText.Dispose();
                            m_labelText = null;
                        }
                        if (m_buttonCancel.NotNull() && m_buttonCancel.Created)
                        {
                            m_buttonCancel.Dispose();
                            m_buttonCancel = null;
                        }

                        _parent.textSearch.Enabled = true;
                        _parent.buttonSelectMember.Enabled = true;
                    }
                    _parent.treeMembers.EndUpdate();
                    _parent.ShowHideMenuButton();
                    // When updates are enabled again, will one control become the target of selection
                    Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                    {
                        NativeMethods.SetForegroundWindow(_parent.Handle);
                    });

                    _instance = null;
                });
            }

            /// <summary>
            /// The count lives in a static field, so scopes from any dialog instance share one
            /// counter and Disabled reflects them all; UpdateSelectionStatus, ShowHideMenuButton
            /// and BeforeExpand read it.
            /// </summary>
            protected override int iRefCount
            {
                get => m_iRefCount;
                set { m_iRefCount = value; }
            }
            private static int m_iRefCount = 0;
            // static property accessable outside of class
            public static bool Disabled => m_iRefCount > 0;
        }
    }
}
