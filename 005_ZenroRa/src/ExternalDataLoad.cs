/*
 * Sends a user-chosen delimited file, with its separator and header flag, to SourceDataLoadAPI for
 * the source model held in the static m_sSourceModel. The current server address and token go with
 * it. Browsing fills the path and may switch the separator. Upload checks that the file exists,
 * sends it and reports the reply, then closes with OK; if the call throws, it shows the error and
 * stays open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NorvoNor;
using NorvoNor.UiApi;
using ZenroRa.Properties;
using ZenroRa.UiApi;

namespace ZenroRa
{
    /// <summary>
    /// Uploads a delimited data file into the source model named by m_sSourceModel: the user
    /// picks the file, its separator and whether its first row is a header, and the server's
    /// answer is shown.
    /// </summary>
    public class ExternalDataLoad : Form
    {
        /// <summary>
        /// Set by the caller before ShowDialog; the file is loaded into this source model.
        /// </summary>
        public static string m_sSourceModel;

        /// <summary>
        /// Parallel to m_arSeparators: the combo's selected index picks the separator that is sent,
        /// so both arrays must keep the same order and length.
        /// </summary>
        private static readonly string[] m_arSeparatorNames = { "Comma", "Semicolon", "Tab", "Pipe" };
        private static readonly string[] m_arSeparators = { ",", ";", "\t", "|" };

        private TextBox m_textFile;
        private Button m_btnBrowse;
        private ComboBox m_comboSeparator;
        private CheckBox m_checkHeader;
        private Button m_btnUpload;
        private Button m_btnCancel;

        public ExternalDataLoad()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caption reads m_sSourceModel at construction, so the static must already be set when
        /// the form is created.
        /// </summary>
        private void InitializeComponent()
        {
            Text = m_sSourceModel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 140);

            Label labelFile = new Label() { Text = "File", Location = new Point(10, 14), AutoSize = true };
            m_textFile = new TextBox() { Location = new Point(90, 10), Width = 240 };
            m_btnBrowse = new Button() { Text = "Browse...", Location = new Point(335, 9) };
            m_btnBrowse.Click += m_btnBrowse_Click;
            Label labelSeparator = new Label() { Text = "Separator", Location = new Point(10, 44), AutoSize = true };
            m_comboSeparator = new ComboBox() { Location = new Point(90, 40), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            m_comboSeparator.Items.AddRange(m_arSeparatorNames);
            m_comboSeparator.SelectedIndex = 0;
            m_checkHeader = new CheckBox() { Text = "First row holds the column names", Location = new Point(90, 72), AutoSize = true, Checked = true };

            m_btnUpload = new Button() { Text = "Upload", Location = new Point(254, 106) };
            m_btnUpload.Click += m_btnUpload_Click;
            m_btnCancel = new Button() { Text = "Cancel", Location = new Point(335, 106), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { labelFile, m_textFile, m_btnBrowse, labelSeparator, m_comboSeparator, m_checkHeader, m_btnUpload, m_btnCancel });
            AcceptButton = m_btnUpload;
            CancelButton = m_btnCancel;
        }

        private void m_btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = Resources.ExternalDataLoad_File_Filter;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_textFile.Text = dlg.FileName;
                    // A tab-separated file is recognised by its extension.
                    if (string.Equals(Path.GetExtension(dlg.FileName), ".tsv", StringComparison.OrdinalIgnoreCase))
                    {
                        // Index 2 is the tab entry in both separator arrays.
                        m_comboSeparator.SelectedIndex = 2;
                    }
                }
            }
        }

        private void m_btnUpload_Click(object sender, EventArgs e)
        {
            // An empty or mistyped path fails this check too, so no call is made without an
            // existing file.
            if (!File.Exists(m_textFile.Text))
            {
                UserNotification.ShowMessage(Resources.ExternalDataLoad_Select_File, this);
                return;
            }
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string sResult = SourceDataLoadAPI.SaveSourceDataLoadFile(NeonGlobals.serverUrl, NeonGlobals.authToken, m_sSourceModel,
                    m_checkHeader.Checked, m_arSeparators[m_comboSeparator.SelectedIndex], m_textFile.Text);
                Cursor.Current = Cursors.Default;
                // Only reached when the call returns; a thrown error skips the OK close and leaves
                // the dialog open for another try.
                UserNotification.ShowMessage(ApiError.FromResult(sResult, Resources.ExternalDataLoad_Upload_Done), this);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc, this);
            }
        }
    }
}
