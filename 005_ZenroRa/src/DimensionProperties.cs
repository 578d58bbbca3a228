/*
 * A fixed dialog that either adds a new dimension to a named model or, in modify mode, switches an
 * existing dimension between the key and value types through ModelApi. The constructor stores the
 * mode and inputs and builds the controls. In modify mode it then shows the dimension's name
 * read-only and preselects its current type. The OK handler maps the combo choice to a server type
 * string, calls the server, and sets DialogResult.OK only when no exception is thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor;
using NorvoNor.UiApi;
using ZenroRa.Properties;
using static NorvoNor.ModelApi;

namespace ZenroRa
{
    /// <summary>
    /// Adds a dimension to a model, or changes the type of an existing one, on the server. The
    /// dialog closes with OK only after the server accepted the change; a dimension keeps its name.
    /// </summary>
    public class DimensionProperties : Form
    {
        /// <summary>
        /// Combo index 1, the value type, sends "Data"; index 0, the key type, sends "Standard".
        /// </summary>
        private const string m_sTypeValue = "Data";
        private const string m_sTypeKey = "Standard";

        private bool m_bModify;
        private string m_sModelName;
        private Dimension m_oDimension;
        private TextBox m_textName;
        private ComboBox m_comboType;
        private Button m_btnOK;
        private Button m_btnCancel;

        public DimensionProperties(bool bModify, string sModelName, Dimension oDimension = null)
        {
            m_bModify = bModify;
            m_sModelName = sModelName;
            m_oDimension = oDimension;

            InitializeComponent();

            if (m_bModify)
            {
                // Modify mode needs oDimension, and its name cannot be edited.
                m_textName.Text = m_oDimension.dimension;
                m_textName.ReadOnly = true;
                m_comboType.SelectedIndex = m_oDimension.isDataType() ? 1 : 0;
            }
        }

        private void InitializeComponent()
        {
            Text = m_bModify ? m_oDimension.dimension : m_sModelName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(320, 110);

            Label labelName = new Label() { Text = Resources.AddRemoveDimension_SetupTable_DimensionName, Location = new Point(10, 14), AutoSize = true };
            m_textName = new TextBox() { Location = new Point(120, 10), Width = 190 };
            Label labelType = new Label() { Text = Resources.AddRemoveDimension_SetupTable_DimensionType, Location = new Point(10, 44), AutoSize = true };
            m_comboType = new ComboBox() { Location = new Point(120, 40), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
            m_comboType.Items.AddRange(new object[] { Resources.DimensionProperties_Type_Key, Resources.DimensionProperties_Type_Value });
            m_comboType.SelectedIndex = 0;

            m_btnOK = new Button() { Text = "OK", Location = new Point(154, 76) };
            m_btnOK.Click += m_btnOK_Click;
            m_btnCancel = new Button() { Text = "Cancel", Location = new Point(235, 76), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { labelName, m_textName, labelType, m_comboType, m_btnOK, m_btnCancel });
            AcceptButton = m_btnOK;
            CancelButton = m_btnCancel;
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            string sName = m_textName.Text.Trim();
            string sType = m_comboType.SelectedIndex == 1 ? m_sTypeValue : m_sTypeKey;
            // An empty or whitespace-only name keeps the dialog open and puts focus on the name
            // box.
            if (sName.Length == 0)
            {
                m_textName.Focus();
                return;
            }
            try
            {
                // Adding always calls the server; modifying calls it only when the chosen type
                // differs from the current one, so an unchanged type closes with OK without any
                // call.
                if (!m_bModify)
                {
                    ModelApi.AddDimension(NeonGlobals.serverUrl, NeonGlobals.authToken, m_sModelName, sName, sType);
                }
                else if (m_oDimension.isDataType() != (sType == m_sTypeValue))
                {
                    ModelApi.ChangeDimensionType(NeonGlobals.serverUrl, NeonGlobals.authToken, m_sModelName, sName, sType);
                }
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (ApiError exc)
            {
                // Errors leave the dialog open: API errors go through their own handling, and
                // other errors are shown with this dialog as owner.
                exc.Handle();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc, this);
            }
        }
    }
}
