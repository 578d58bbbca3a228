using System.Windows.Forms;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg : Form
    {
    }
}
