/*
 * Search and layout state used by the search and layout handlers: the last search text, the result
 * list and cursor, the running search and locate requests, the search-box controls and their
 * widths, and the grip, caption, margin and spacing sizes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor.UiApi;
using ExcelShared;
using NorvoNor.Hooks;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg : Form
    {
        // Search related
        string m_sLastSearch = null;
        List<SearchMembersResult> m_arSearchResults;
        int m_iSearchIndex;
        AsyncState<List<SearchMembersResult>> m_taskAsyncSearch;
        ListAsyncState<List<MemberInfo>> m_arLocateSearchResults;

        const int cGrip = 16;
        const int cCaption = 0;

        FlatPopupButton m_btnClear;
        FlatPopupButton m_btnSearchNext;
        FlatPopupButton m_btnSearchPrev;
        Label m_labelSearchStats;
        int m_iSearchStatLabelWidth;
        int m_iSearchButtonsWidth;

        /// <summary>
        /// Static, so the last size carries over to the next dialog.
        /// </summary>
        static Rectangle m_rcLastBounds = new Rectangle();

        const int ciMargin = 10;
        const int ciControlSpacing = 6;
    }
}
