using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpotlightModelNames = System.Tuple<string, string, string, string>;
using SpotlightMember = System.Tuple<int, string, string, string, int>;
using SpotlightMemberTuple = System.Tuple<int, string, string, string, int>;
using SpotlightAssignmentMaps = System.Tuple<string, string, string>;//modelname|connnection name|mapname
using ModelStringTuple = System.Tuple<string, string, string>;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        public void SetParams(string sModel, Dictionary<string, string> mapMembers, fnModelChanged OnModelChanged, fnMembersChanged OnMembersChanged, bool bAllowSubVars, bool bAllowModelChange, bool bAllowAttributes, bool bIsBreakback)
        {
            // Must be set before SelectedItem below, because the selection-changed handler reads
            // it to decide whether to rebuild the member table.
            isBreakback = bIsBreakback;

            // The model is stored and the form is built only on the first call. Later calls reuse
            // the existing form.
            if (m_bFormInitialized == false)
            {
                m_sModel = sModel;
                InitForm();
            }

            // Setting the Selected Item will causes the m_comboModels Selected Index Changed function to fire, which calls
            // UpdateMemberTable - this repopulates the m_mapDistinctDimensionMembers table with fresh Members known to have had
            // their Full Path names set.This causes odd results when clicking the Use Breakback button in the ribbon because
            // the dimension table gets repopulated with aggregated members that can't be found because GenerateFormula knows they
            // are aggregated and changes the syntax of the formula accordingly. To fix this - added isBreakback variable in
            // SetParams that tells the form to not call UpdateMemberTable() when setting the Seleted Item.
            m_comboModels.SelectedItem = sModel;
            // These are assigned after the selection change above, so a handler fired by it still
            // sees the previous callbacks, or none on the first call.
            m_OnMembersChanged = OnMembersChanged;
            m_OnModelChanged = OnModelChanged;

            m_bAllowSubVars = bAllowSubVars;
            m_bAllowModelChange = bAllowModelChange;
            m_bAllowAttributes = bAllowAttributes;

            // This only disables the combo. A later call passing true does not enable it again
            // here.
            if (m_bAllowModelChange == false)
                m_comboModels.Enabled = false;

            if (mapMembers.NotNull() && mapMembers.Count() > 0)
            {
                foreach (DimensionInfo dim in m_mapDistinctDimensionMembers.Values)
                {
                    // Only the first member of each dimension takes the value, and a dimension
                    // missing from the map is marked to be skipped. A null or empty map leaves
                    // every dimension unchanged.
                    if (mapMembers.ContainsKey(dim.m_sName))
                        dim.m_arMembers[0].SetCurrentValue(mapMembers[dim.m_sName], false);
                    else
                        dim.m_arMembers[0].SkipDimension = true;
                }
            }

            // Runs after the dimension values are applied so the table reflects them.
            UpdateMemberTable(false);
        }

        private void repeatToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                MemberData memberData = GetSelectedMemberData();

                if (memberData.IsNull())
                    return;

                DimensionInfo dim = memberData.GetDimension();
                // Applies to the selected member's whole dimension. With no selection nothing
                // changes, and errors are shown rather than rethrown.
                dim.RepeatDimension = !dim.RepeatDimension;

                this.repeatToolStripMenuItem.Checked = !this.repeatToolStripMenuItem.Checked;
            }
            catch (Exception ex) { UserNotification.ShowMessage(ex, this, false); }
        }

        private void indentMembersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MemberData memberData = GetSelectedMemberData();

                if (memberData.IsNull())
                    return;

                DimensionInfo dim = memberData.GetDimension();
                dim.IndentRowMembers = !dim.IndentRowMembers;

                this.indentMembersToolStripMenuItem.Checked = !this.indentMembersToolStripMenuItem.Checked;
            }
            catch (Exception ex) { UserNotification.ShowMessage(ex, this, false); }
        }

        private void suppressInnerBlocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MemberData memberData = GetSelectedMemberData();

                if (memberData.IsNull())
                    return;

                DimensionInfo dim = memberData.GetDimension();
                dim.RemoveInnerBlockRows = !dim.RemoveInnerBlockRows;

                this.suppressInnerBlocksToolStripMenuItem.Checked = !this.suppressInnerBlocksToolStripMenuItem.Checked;
            }
            catch (Exception ex) { UserNotification.ShowMessage(ex, this, false); }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
