/*
 * SubVarDisplay chooses which roots InitTreeCtrl loads and where searches look: members,
 * substitution variables or both. The Select button commits through OnSelectMember, and
 * ShowHideCheckBox hides or restores one node's checkbox by rewriting its state-image bits with a
 * TVM_SETITEMW message.
 */
using System;
using System.Windows.Forms;
using NorvoNor.Hooks;
using Newtonsoft.Json;

namespace NorvoNor
{
    public partial class MemberSelectorTreeDlg : Form
    {
        public enum SubVarDisplay
        {
            Members,
            MembersAndSubVars,
            SubVars,
        }

        private void buttonSelectMember_Click(object sender, EventArgs e)
        {
            OnSelectMember();
        }

        void ShowHideCheckBox(TreeNode node, bool bShow)
        {

            NativeMethods.TVITEM item = new NativeMethods.TVITEM();
            item.hItem = node.Handle;   //node here refers to the specific hot item
            item.mask = 0x0008;         // TVIF_STATE
            item.stateMask = 0xF000;    // TVIS_STATEIMAGEMASK
            item.state = bShow ? 0x1000 : 0;
            NativeMethods.SendMessage(treeMembers.Handle, 0x113F /* TVM_SETITEMW */, System.IntPtr.Zero, ref item);
        }
    }
}
