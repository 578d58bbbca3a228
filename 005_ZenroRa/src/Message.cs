/*
 * Shows the given text in a multiline box; OK sets DialogResult, which closes the form when it was
 * shown with ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace ZenroRa
{
    public partial class Message : Form
    {
        public Message(string message)
        {
            InitializeComponent();

            this.textBox1.Text = message;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
