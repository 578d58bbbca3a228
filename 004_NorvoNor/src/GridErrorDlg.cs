using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// Error dialog: the message, with the full details in a box below it.
    /// </summary>
    public class GridErrorDlg : Form
    {
        private Label m_labelMessage;
        private TextBox m_textDetails;

        public GridErrorDlg()
        {
            Text = NorvoNorCF.Get.ProductName;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(500, 300);

            m_labelMessage = new Label() { Dock = DockStyle.Top, AutoSize = false, Height = 60, Padding = new Padding(8) };
            m_textDetails = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Button btnOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(m_textDetails);
            Controls.Add(m_labelMessage);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            CancelButton = btnOK;
        }

        public string Message
        {
            get { return m_labelMessage.Text; }
            set { m_labelMessage.Text = value; }
        }

        public string Details
        {
            get { return m_textDetails.Text; }
            set { m_textDetails.Text = value; }
        }
    }
}
