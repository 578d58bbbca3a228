using System;
using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// Asks for a name. OK passes the name to fnOnOk, and the dialog stays open while it returns
    /// false.
    /// </summary>
    public class EnterName : Form
    {
        private static EnterName m_oEnterName = null;

        private TextBox m_textName;
        private Func<string, bool> m_fnOnOk;

        private EnterName(string sTitle, string sCaption, string sValue, Func<string, bool> fnOnOk)
        {
            Text = sTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_fnOnOk = fnOnOk;

            m_textName = new TextBox() { Width = 300, Text = sValue };
            Button btnOK = new Button() { Text = "OK" };
            Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnOK.Click += OnOk;
            FlowLayoutPanel oLayout = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            oLayout.Controls.Add(new Label() { Text = sCaption, AutoSize = true });
            oLayout.Controls.Add(m_textName);
            FlowLayoutPanel oButtons = new FlowLayoutPanel() { AutoSize = true };
            oButtons.Controls.Add(btnOK);
            oButtons.Controls.Add(btnCancel);
            oLayout.Controls.Add(oButtons);
            Controls.Add(oLayout);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void OnOk(object sender, EventArgs e)
        {
            if (m_fnOnOk == null || m_fnOnOk(m_textName.Text.Trim()))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        public static void DisplayModalDialog(string sTitle, string sCaption, string sValue, Func<string, bool> fnOnOk, Action fnOnCancel = null)
        {
            using (m_oEnterName = new EnterName(sTitle, sCaption, sValue, fnOnOk))
            {
                try
                {
                    if (m_oEnterName.ShowDialog() != DialogResult.OK && fnOnCancel != null)
                    {
                        fnOnCancel();
                    }
                }
                finally
                {
                    m_oEnterName = null;
                }
            }
        }

        public static bool IsVisible()
        {
            return m_oEnterName != null;
        }
    }
}
