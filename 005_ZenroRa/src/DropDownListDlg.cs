using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using ZenroRa.RangeProcessor;

namespace ZenroRa
{
    /// <summary>
    /// In-cell dropdown listing a dropdown range's values under the cell, with a search box. A
    /// single-select list commits on Enter or double-click; a multiselect list has check boxes and
    /// commits with OK. Only one dropdown is open at a time.
    /// </summary>
    public class DropDownListDlg : Form
    {
        public delegate void OnMemberSelected(DropDownMemberInfo oSelectedMember);
        public delegate void OnClosed(bool bMemberSelected);
        public delegate void OnMembersSelected(List<DropDownMemberInfo> listSelectedMembers);
        public delegate DropDownMemberInfo OnInitialMemberSelected(string sSelectedName);

        private const int ciMargin = 6;

        private static DropDownListDlg m_oDropdown = null;

        private List<string> m_listValues;
        private HashSet<string> m_setChecked = new HashSet<string>();
        private string m_sSelectedMember;
        private bool m_bMultiselect;
        private bool m_bOfficeMainWndParent;
        private bool m_bMemberSelected = false;
        private OnMemberSelected m_fnOnMemberSelected;
        private OnMembersSelected m_fnOnMembersSelected;
        private OnClosed m_fnOnClosed;

        private TextBox m_textSearch;
        private ListBox m_listMembers;
        private CheckedListBox m_checkedMembers;
        private Button m_btnOK;

        /// <summary>
        /// Opens the dropdown under rcSource. sSelectedMember is the cell's text: in a single-select
        /// list fnOnInitMemberSelected turns it into the member to highlight; in a multiselect
        /// list listSelectedMembers, or else the comma separated cell text, gives the ticked
        /// members. With bSorted the values are listed alphabetically.
        /// </summary>
        public static void DisplayDropdown(string sSelectedMember, List<string> listValues, bool bSorted, Rectangle rcSource,
                                           OnMemberSelected fnOnMemberSelected, OnClosed fnOnClosed, bool bOfficeMainWndParent,
                                           bool bAllowMultiselect, List<DropDownMemberInfo> listSelectedMembers,
                                           OnMembersSelected fnOnMembersSelected, OnInitialMemberSelected fnOnInitMemberSelected)
        {
            if (!NeonGlobals.IsApplicationReady()) return;
            if (m_oDropdown != null && m_oDropdown.Visible) return;

            m_oDropdown = new DropDownListDlg(bAllowMultiselect);
            m_oDropdown.m_listValues = bSorted ? listValues.OrderBy(sValue => sValue, StringComparer.CurrentCultureIgnoreCase).ToList() : listValues.ToList();
            m_oDropdown.m_bOfficeMainWndParent = bOfficeMainWndParent;
            m_oDropdown.m_fnOnMemberSelected = fnOnMemberSelected;
            m_oDropdown.m_fnOnMembersSelected = fnOnMembersSelected;
            m_oDropdown.m_fnOnClosed = fnOnClosed;

            m_oDropdown.m_sSelectedMember = sSelectedMember ?? "";
            if (!bAllowMultiselect && fnOnInitMemberSelected != null && !string.IsNullOrEmpty(sSelectedMember))
            {
                DropDownMemberInfo oInitial = fnOnInitMemberSelected(sSelectedMember);
                if (oInitial != null) m_oDropdown.m_sSelectedMember = oInitial.member;
            }
            if (bAllowMultiselect)
            {
                IEnumerable<string> listChecked = listSelectedMembers.NotNull() && listSelectedMembers.Count > 0
                    ? DropDownMemberInfo.ToFlatList(listSelectedMembers)
                    : m_oDropdown.m_sSelectedMember.Split(',').Select(sMember => sMember.Trim());
                m_oDropdown.m_setChecked.UnionWith(listChecked.Where(sMember => sMember.Length > 0));
            }

            m_oDropdown.FilterItems("");
            // The list opens 3 px left of the cell and 1 px below it, never narrower than the cell.
            m_oDropdown.Bounds = new Rectangle(rcSource.Left - 3, rcSource.Bottom + 1, Math.Max(rcSource.Width, 220), 240);
            m_oDropdown.Show(new ExcelWndWrapper());
            m_oDropdown.Activate();
            m_oDropdown.m_textSearch.Focus();
        }

        /// <summary>
        /// Runs the ribbon command a dropdown asks for after its value changed; the same rule as
        /// the member selector.
        /// </summary>
        public static bool AutoRefresh(ExcelRangeObject oDropdownRange, string sCommandID)
        {
            return MemberSelectorDlg.AutoRefresh(oDropdownRange, sCommandID);
        }

        private DropDownListDlg(bool bMultiselect)
        {
            m_bMultiselect = bMultiselect;

            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            Text = "";

            m_textSearch = new TextBox() { Dock = DockStyle.Top };
            m_textSearch.TextChanged += (sender, e) => FilterItems(m_textSearch.Text);

            Panel panelList = new Panel() { Dock = DockStyle.Fill, Padding = new Padding(0, ciMargin, 0, 0) };
            if (m_bMultiselect)
            {
                m_checkedMembers = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
                m_checkedMembers.ItemCheck += OnItemCheck;
                panelList.Controls.Add(m_checkedMembers);
            }
            else
            {
                m_listMembers = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
                m_listMembers.DoubleClick += (sender, e) => OnSelectMember();
                panelList.Controls.Add(m_listMembers);
            }
            // The filling list is added first so that it is docked last, into the space the
            // search box and the OK button leave.
            Controls.Add(panelList);
            Controls.Add(m_textSearch);
            if (m_bMultiselect)
            {
                m_btnOK = new Button() { Text = "OK", Dock = DockStyle.Bottom };
                m_btnOK.Click += (sender, e) => OnSelectMembers();
                Controls.Add(m_btnOK);
            }
            Padding = new Padding(ciMargin);

            KeyDown += OnKeyDown;
            Deactivate += (sender, e) => { if (!m_bMemberSelected) Close(); };
            FormClosed += OnFormClosed;
        }

        private void FilterItems(string sFilter)
        {
            sFilter = sFilter.Trim();
            string[] arFiltered = m_listValues.Where(sItem => sItem.IndexOf(sFilter, StringComparison.CurrentCultureIgnoreCase) >= 0).ToArray();
            if (m_bMultiselect)
            {
                m_checkedMembers.BeginUpdate();
                m_checkedMembers.ItemCheck -= OnItemCheck;
                m_checkedMembers.Items.Clear();
                foreach (string sItem in arFiltered)
                {
                    m_checkedMembers.Items.Add(sItem, m_setChecked.Contains(sItem));
                }
                m_checkedMembers.ItemCheck += OnItemCheck;
                m_checkedMembers.EndUpdate();
            }
            else
            {
                m_listMembers.BeginUpdate();
                m_listMembers.Items.Clear();
                m_listMembers.Items.AddRange(arFiltered);
                m_listMembers.SelectedItem = m_sSelectedMember;
                m_listMembers.EndUpdate();
            }
        }

        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Ticks are kept by member, so they survive the list being filtered again.
            string sItem = (string)m_checkedMembers.Items[e.Index];
            if (e.NewValue == CheckState.Checked) m_setChecked.Add(sItem);
            else m_setChecked.Remove(sItem);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    if (m_bMultiselect)
                    {
                        OnSelectMembers();
                    }
                    // The first Enter in the search box moves to the top match, the next commits.
                    else if (m_textSearch.Focused)
                    {
                        m_listMembers.Select();
                        if (m_listMembers.Items.Count > 0) m_listMembers.SelectedIndex = 0;
                    }
                    else
                    {
                        OnSelectMember();
                    }
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
        }

        private void OnSelectMember()
        {
            if (m_listMembers.SelectedItem == null) return;
            m_bMemberSelected = true;
            // The callback runs before the dropdown closes, because closing ends the session
            // whose cell the callback writes.
            m_fnOnMemberSelected?.Invoke(new DropDownMemberInfo((string)m_listMembers.SelectedItem));
            Close();
        }

        private void OnSelectMembers()
        {
            m_bMemberSelected = true;
            // Ticked members are reported in the list's own order.
            m_fnOnMembersSelected?.Invoke(DropDownMemberInfo.GetList(m_listValues.Where(sItem => m_setChecked.Contains(sItem))));
            Close();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_oDropdown == this) m_oDropdown = null;
            if (m_bOfficeMainWndParent)
            {
                NorvoNorCF.Get.ActivateMainWnd();
            }
            m_fnOnClosed?.Invoke(m_bMemberSelected);
        }
    }
}
