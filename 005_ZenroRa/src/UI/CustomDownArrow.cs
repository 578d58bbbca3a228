/*
 * Shows a down arrow made of two picture boxes stacked at the same spot, and raises
 * TriggerActionEvent when either one is clicked; visibility decides which image is seen, with the
 * plain arrow shown at rest.
 */
using System;
using System.Windows.Forms;

namespace ZenroRa.UI
{
    public partial class CustomDownArrow : UserControl
    {

        public event EventHandler TriggerActionEvent;

        public CustomDownArrow()
        {
            InitializeComponent();
            downArrow.Visible = true;
            downarrowhighlight.Visible = false;
        }

        private void downArrow_Click(object sender, EventArgs e)
        {
            // Shows the highlighted arrow only while subscribers run, then restores the plain one.
            downArrow.Visible = false;
            downarrowhighlight.Visible = true;
            if (TriggerActionEvent != null)
            {
                TriggerActionEvent(sender, e);
            }
            downArrow.Visible = true;
            downarrowhighlight.Visible = false;
        }

        private void downarrowhighlight_Click(object sender, EventArgs e)
        {
            if (TriggerActionEvent != null)
            {
                TriggerActionEvent(sender, e);
            }
        }
    }
}
