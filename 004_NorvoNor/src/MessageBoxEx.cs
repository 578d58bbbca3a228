using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// A message box whose second text is a download link the user can open.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window oOwner, string sMessage, string sDownloadMessage)
        {
            using (Form oForm = new Form())
            {
                oForm.Text = NorvoNorCF.Get.ProductName;
                oForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                oForm.StartPosition = FormStartPosition.CenterParent;
                oForm.ShowInTaskbar = false;
                oForm.MinimizeBox = false;
                oForm.MaximizeBox = false;
                oForm.AutoSize = true;
                oForm.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                LinkLabel linkDownload = new LinkLabel() { Text = sDownloadMessage, AutoSize = true };
                linkDownload.LinkClicked += (s, e) => Ribbon.OpenURLInBrowser(sDownloadMessage);
                Button btnOK = new Button() { Text = "OK", DialogResult = DialogResult.OK };
                FlowLayoutPanel oLayout = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
                oLayout.Controls.Add(new Label() { Text = sMessage, AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0) });
                oLayout.Controls.Add(linkDownload);
                oLayout.Controls.Add(btnOK);
                oForm.Controls.Add(oLayout);
                oForm.AcceptButton = btnOK;
                return oForm.ShowDialog(oOwner);
            }
        }
    }
}
