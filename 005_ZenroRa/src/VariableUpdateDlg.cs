/*
 * Lets the user pick a model, tick calculations and give one variable value a new value, which
 * BulkSaveVariables then sends. DisplayVariableUpdate fills the model list before showing the
 * dialog. Selecting the first model raises SelectedIndexChanged, so OnModelChanged loads that
 * model's calculations and variable values. Its own selection of the first variable then makes
 * OnVariableChanged show that variable's current value. After a save, OnUpdate calls
 * OnModelChanged again to reload, and m_bUpdated, read once the dialog has closed, decides whether
 * the sheet is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using NorvoNor.UiApi;
using ZenroRa.Properties;

namespace ZenroRa
{
    /// <summary>
    /// Gives one variable of a model a new value in the calculations the user ticks. The models,
    /// calculations and variables come from the server's variable metadata, and the change is sent
    /// with one bulk save.
    /// </summary>
    public class VariableUpdateDlg : Form
    {
        /// <summary>
        /// One value of a variable; a variable can hold a value per dimension.
        /// </summary>
        private class VariableItem
        {
            public string m_sName;
            /// <summary>
            /// Kept whole so OnUpdate can send this value's dimension and old value along with the
            /// new one.
            /// </summary>
            public VariablesDataInfo m_oValue;

            public override string ToString()
            {
                // The combo box shows this text, so a variable held for several dimensions is told
                // apart: name "Rate" with dimension "Region" shows "Rate (Region)".
                return string.IsNullOrEmpty(m_oValue.dimension) ? m_sName : $"{m_sName} ({m_oValue.dimension})";
            }
        }

        private ComboBox m_comboModel;
        private CheckedListBox m_listCalculations;
        private ComboBox m_comboVariable;
        private TextBox m_textCurrentValue;
        private TextBox m_textNewValue;
        private Button m_btnUpdate;
        private Button m_btnClose;
        /// <summary>
        /// Set as soon as BulkSaveVariables returns without throwing, before its result text is
        /// shown.
        /// </summary>
        private bool m_bUpdated = false;

        /// <summary>
        /// Shows the dialog; with bRefreshVariables the variables sheet is refreshed afterwards
        /// when a value was changed, so it shows the new values.
        /// </summary>
        public static void DisplayVariableUpdate(bool bRefreshVariables)
        {
            bool bUpdated;
            using (VariableUpdateDlg oDlg = new VariableUpdateDlg())
            {
                // This call is outside any try, so a failure propagates to the caller while the
                // using block disposes the dialog; a null model list gives an empty combo box.
                oDlg.m_comboModel.Items.AddRange((VariableManagementApi.GetVariableMetaData(NeonGlobals.serverUrl, NeonGlobals.authToken, new VariableMetaData()).models ?? new List<string>()).ToArray());
                if (oDlg.m_comboModel.Items.Count > 0)
                {
                    oDlg.m_comboModel.SelectedIndex = 0;
                }
                oDlg.ShowDialog(new ExcelWndWrapper());
                // Read before the using block disposes the dialog.
                bUpdated = oDlg.m_bUpdated;
            }
            if (bUpdated && bRefreshVariables)
            {
                Ribbon.RefreshVariables();
            }
        }

        private VariableUpdateDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update is the AcceptButton but has no DialogResult, so Enter runs OnUpdate and keeps the
        /// dialog open; only Close or Escape ends ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Resources.Ribbon_GetLabelEx_UpdateVariable;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(380, 300);

            Label labelModel = new Label() { Text = "Model", Location = new Point(10, 14), AutoSize = true };
            m_comboModel = new ComboBox() { Location = new Point(110, 10), Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            m_comboModel.SelectedIndexChanged += OnModelChanged;
            Label labelCalculations = new Label() { Text = "Calculations", Location = new Point(10, 42), AutoSize = true };
            m_listCalculations = new CheckedListBox() { Location = new Point(110, 40), Size = new Size(260, 110), CheckOnClick = true };
            Label labelVariable = new Label() { Text = "Variable", Location = new Point(10, 164), AutoSize = true };
            m_comboVariable = new ComboBox() { Location = new Point(110, 160), Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            m_comboVariable.SelectedIndexChanged += OnVariableChanged;
            Label labelCurrentValue = new Label() { Text = "Current value", Location = new Point(10, 194), AutoSize = true };
            m_textCurrentValue = new TextBox() { Location = new Point(110, 190), Width = 260, ReadOnly = true };
            Label labelNewValue = new Label() { Text = "New value", Location = new Point(10, 224), AutoSize = true };
            m_textNewValue = new TextBox() { Location = new Point(110, 220), Width = 260 };

            m_btnUpdate = new Button() { Text = "Update", Location = new Point(214, 262) };
            m_btnUpdate.Click += OnUpdate;
            m_btnClose = new Button() { Text = "Close", Location = new Point(295, 262), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { labelModel, m_comboModel, labelCalculations, m_listCalculations, labelVariable, m_comboVariable,
                                              labelCurrentValue, m_textCurrentValue, labelNewValue, m_textNewValue, m_btnUpdate, m_btnClose });
            AcceptButton = m_btnUpdate;
            CancelButton = m_btnClose;
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            try
            {
                VariableMetaData oRequest = new VariableMetaData() { modelName = (string)m_comboModel.SelectedItem };
                VariableMetaData oMetaData = VariableManagementApi.GetVariableMetaData(NeonGlobals.serverUrl, NeonGlobals.authToken, oRequest);

                // Clearing first keeps out the previous model's entries; calculation ticks are
                // lost on every reload.
                m_listCalculations.Items.Clear();
                m_listCalculations.Items.AddRange((oMetaData.calculations ?? new List<string>()).ToArray());
                m_comboVariable.Items.Clear();
                // One entry per value, so a variable with values for three dimensions gives three
                // entries; null lists count as empty.
                foreach (VariablesData oVariable in oMetaData.variables ?? new List<VariablesData>())
                {
                    foreach (VariablesDataInfo oValue in oVariable.valInfo ?? new List<VariablesDataInfo>())
                    {
                        m_comboVariable.Items.Add(new VariableItem() { m_sName = oVariable.name, m_oValue = oValue });
                    }
                }
                // Cleared here because, when the new model has no variables, no selection change
                // follows to overwrite the old value.
                m_textCurrentValue.Text = "";
                if (m_comboVariable.Items.Count > 0)
                {
                    m_comboVariable.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc, this);
            }
        }

        private void OnVariableChanged(object sender, EventArgs e)
        {
            m_textCurrentValue.Text = ((VariableItem)m_comboVariable.SelectedItem).m_oValue.value;
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            VariableItem oVariable = (VariableItem)m_comboVariable.SelectedItem;
            if (oVariable.IsNull() || m_listCalculations.CheckedItems.Count == 0 || string.IsNullOrWhiteSpace(m_textNewValue.Text))
            {
                UserNotification.ShowMessage(Resources.VariableUpdate_Incomplete, this);
                return;
            }
            try
            {
                VariableMetaData oRequest = new VariableMetaData();
                oRequest.modelName = (string)m_comboModel.SelectedItem;
                oRequest.calcName = m_listCalculations.CheckedItems.Cast<string>().ToList();
                // The new value is trimmed, so " 12 " is sent as "12"; value carries the value
                // loaded with the list.
                oRequest.variableInfo = new VariableData() { name = oVariable.m_sName, dimension = oVariable.m_oValue.dimension, value = oVariable.m_oValue.value, newValue = m_textNewValue.Text.Trim() };
                string sResult = VariableManagementApi.BulkSaveVariables(NeonGlobals.serverUrl, NeonGlobals.authToken, oRequest);
                m_bUpdated = true;
                UserNotification.ShowMessage(ApiError.FromResult(sResult, Resources.VariableUpdate_Done), this);

                // The list is read again so the current value shows what the server now holds.
                int iSelected = m_comboVariable.SelectedIndex;
                OnModelChanged(null, EventArgs.Empty);
                // The reloaded list may be shorter, for example index 4 with only three entries
                // now; the first entry chosen by OnModelChanged then stays selected.
                if (iSelected < m_comboVariable.Items.Count)
                {
                    m_comboVariable.SelectedIndex = iSelected;
                }
                m_textNewValue.Clear();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc, this);
            }
        }
    }
}
