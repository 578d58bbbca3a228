/*
 * A progress bar that draws a text string centered over itself after each WM_PAINT the base
 * control handles; UpdateText stores the string and forces a repaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// Extends the standard .NET ProgressBar component to allow the user to
    /// display custom text in the middle of the control.
    /// </summary>
    public class TextProgressBar : System.Windows.Forms.ProgressBar
    {
        private const int WmPaint = 0xF;

        private string m_sText = "";

        public TextProgressBar()
        {
        }

        public void UpdateText(string sText)
        {
            m_sText = sText;
            Refresh();
        }

        protected override void WndProc(ref Message m)
        {
            // The base bar paints first, so the text lands on top of it.
            base.WndProc(ref m);
            var msg = m.Msg;
            if (msg == WmPaint)
            {
                DrawText();
            }
        }

        private void DrawText()
        {
            if (string.IsNullOrWhiteSpace(m_sText))
            {
                return;
            }

            using (Graphics gr = Graphics.FromHwnd(Handle))
            {
                SizeF len = gr.MeasureString(m_sText, Font);
                // For a 200-wide bar and 60-wide text, x is 100 - 30 = 70, which centers the text.
                gr.DrawString(m_sText, Font, Brushes.Black, new PointF(Width / 2 - len.Width / 2, Height / 2 - len.Height / 2));
            }
        }
    }
}
