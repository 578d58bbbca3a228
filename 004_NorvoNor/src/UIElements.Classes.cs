using System.Windows.Forms;
using ExcelShared;
using NorvoNor.Hooks;
using Newtonsoft.Json;

namespace NorvoNor
{
    public partial class MemberSelectorTreeDlg : Form
    {
    }
}
