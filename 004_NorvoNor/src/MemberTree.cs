using System.Windows.Threading;

namespace NorvoNor
{
    /// <summary>
    /// Used for storing additional information of the member information behind a tree item
    /// </summary>
    public class MemberTreeItemInfo
    {
        /// <summary>
        /// Filled by the creator of the tree item; only the variable subclass constructs one
        /// itself.
        /// </summary>
        public UiApi.MemberInfo m_oMemberInfo;
        public MemberTreeItemInfo()
        {
            // Starts false so children are loaded on the first expansion only.
            WasExpanded = false;
        }

        public bool WasExpanded { get; set; }
    }

    /// <summary>
    /// Used for storing additional information of a variable member tree item
    /// </summary>
    public class VariableTreeItemInfo : MemberTreeItemInfo
    {
        public bool m_bNonSelectable;

        public VariableTreeItemInfo()
        {
            m_oMemberInfo = new UiApi.MemberInfo();
            // A fresh variable item has no children, so it cannot be expanded until this is
            // changed.
            m_oMemberInfo.hasChildren = false;
        }
    }
}
