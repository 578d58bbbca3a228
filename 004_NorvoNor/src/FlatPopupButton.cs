/*
 * A flat button whose text, background, border, hover and press colors are all the one given
 * color, so nothing changes on hover or press except a dark gray outline drawn while the cursor is
 * over it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    public class FlatPopupButton : Button
    {
        private bool m_bCursorHoovering;

        public FlatPopupButton(Color clrButton, EventHandler OnVisibleChanged)
        {
            // Button General
            Cursor = Cursors.Default;

            // Button colors
            FlatStyle = FlatStyle.Flat;
            ForeColor = clrButton;
            BackColor = clrButton;
            UseVisualStyleBackColor = false;
            FlatAppearance.BorderColor = clrButton;
            FlatAppearance.MouseOverBackColor = clrButton;
            FlatAppearance.MouseDownBackColor = clrButton;
            FlatAppearance.BorderSize = 0;

            // events
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            // The caller's handler is attached directly, so it receives this button as sender.
            VisibleChanged += OnVisibleChanged;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            if (m_bCursorHoovering)
            {
                var rect = ClientRectangle; // Get the client rectangle
                // Shrinks the rectangle by 1 pixel per side, so 100x30 at 0,0 becomes 98x28 at 1,1
                // and the 1-pixel outline stays inside the client area.
                rect.Inflate(new Size(-1, -1));
                pe.Graphics.DrawRectangle(new Pen(Color.DarkGray, 1), rect); // Draw a border
            }
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            m_bCursorHoovering = true;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            m_bCursorHoovering = false;
        }
    }
}
