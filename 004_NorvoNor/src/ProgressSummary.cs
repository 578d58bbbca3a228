using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// Shown after a cancelled or failed run: the status of each sheet, where the progress window
    /// was.
    /// </summary>
    public class ProgressSummary : Form
    {
        public ProgressSummary(WorksheetDetails listDetails, string sAction, Rectangle rectPos)
        {
            Text = sAction;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(500, 300);
            if (rectPos.IsEmpty)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                StartPosition = FormStartPosition.Manual;
                Location = rectPos.Location;
            }

            ProgressDetails ctrlDetails = new ProgressDetails() { Dock = DockStyle.Fill };
            ctrlDetails.SetSummaryMode();
            Button btnOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(ctrlDetails);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            CancelButton = btnOK;
            Load += (s, e) => ctrlDetails.OnParentLoad(listDetails);
        }
    }
}
