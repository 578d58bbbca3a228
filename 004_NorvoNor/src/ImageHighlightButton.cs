/*
 * A flat, borderless white button that paints one of two bitmaps centred on itself. It switches to
 * the hover bitmap while the mouse is over it. The mouse enter and leave handlers only flip a
 * flag, and OnPaint reads that flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoNor
{
    class ImageHighlightButton : Button
    {
        Bitmap m_bmpImage = null;
        Bitmap m_bmpHoverImage = null;
        bool m_bCursorHoovering = false;

        public ImageHighlightButton(Bitmap bmpImage, Bitmap bmpHoverImage)
        {
            m_bmpHoverImage = bmpHoverImage;
            m_bmpImage = bmpImage;

            Padding = new Padding(0);
            Margin = new Padding(0);

            FlatStyle = FlatStyle.Flat;
            ForeColor = Color.White;
            BackColor = Color.White;
            UseVisualStyleBackColor = false;
            FlatAppearance.BorderColor = Color.White;
            FlatAppearance.BorderSize = 0;
            // The mouse-over and pressed colours are also white, so the bitmap swap is the only
            // visible hover cue.
            FlatAppearance.MouseOverBackColor = Color.White;
            FlatAppearance.MouseDownBackColor = Color.White;
            Cursor = Cursors.Default;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            Rectangle rect = ClientRectangle;

            // The white fill covers whatever the base button painted, leaving only the image.
            pe.Graphics.FillRectangle(Brushes.White, rect);

            Bitmap images = m_bCursorHoovering ? m_bmpHoverImage : m_bmpImage;
            // Centring example: a 100-pixel-wide button with a 40-pixel image gives x = 30. The
            // image is then drawn one pixel lower. Both bitmaps must be non-null.
            int nXPos = rect.X + (rect.Width - images.Width) / 2;
            int nYPos = rect.Y + (rect.Height - images.Height) / 2;
            pe.Graphics.DrawImage(images, nXPos, nYPos + 1);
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
