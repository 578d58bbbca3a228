/*
 * Pairs a repository tree item with a WasExpanded flag, which starts false.
 */
using Newtonsoft.Json;
using System.Windows.Forms;

namespace NorvoNor
{
    public class RepositoryTreeItemInfo
    {
        /// <summary>
        /// The constructor leaves this unset.
        /// </summary>
        public UiApi.RepositoryTreeItem m_oItemInfo;

        public RepositoryTreeItemInfo()
        {
            WasExpanded = false;
        }

        public bool WasExpanded { get; set; }
    }
}
