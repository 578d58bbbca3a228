namespace ZenroRa.UI.Controls
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Group box with a bold header and a 1-pixel border whose top edge is broken where the header
    /// text sits.
    /// </summary>
    class CustomGroupBox : GroupBox
    {
        Font m_oHeaderFont;

        public CustomGroupBox()
        {
            BackColor = Color.Transparent;
            // The bold font is derived from Font at construction, so a later Font change does not
            // reach the header.
            m_oHeaderFont = new Font(Font, FontStyle.Bold);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawGroupBox(e.Graphics, Color.Black, Color.Black);
        }


        /// <summary>
        /// The whole client area is filled with the system control color first, so the Transparent
        /// BackColor never shows through.
        /// </summary>
        private void DrawGroupBox(Graphics g, Color textColor, Color borderColor)
        {
            g.FillRectangle(new SolidBrush(SystemColors.Control), ClientRectangle);

            Brush textBrush = new SolidBrush(textColor);
            SolidBrush borderBrush = new SolidBrush(borderColor);
            Pen borderPen = new Pen(borderBrush);// just to know the color of the border

            //I'll use a rectangle based on the groupbox dimentions to make a path 
            //but the height of the rectangle shouldn't be based only on the groupbox
            //dimentions because the height of the border would be effected by the
            //header'size so I make a variable just to handle the different sizes
            int BordersWidth = 1;//the size of my border

            //as well as I need the border's pen for measure strings I need the pen to draw the lines
            using (Pen pen = new Pen(borderBrush, BordersWidth))
            {

                //Now i gather the text size in header
                SizeF textSize = g.MeasureString(this.Text, m_oHeaderFont);
                //Creating the border's rectangle, it looks just fine if I adjust 
                Rectangle borderRect = new Rectangle(ClientRectangle.X + BordersWidth, ClientRectangle.Y + (int)(textSize.Height / 2),
                    ClientRectangle.Width - BordersWidth * 2, ClientRectangle.Height - (int)(textSize.Height / 2) - 1);

                //Drawing the text on superior left side using the brush gathered from constructor
                g.DrawString(this.Text, m_oHeaderFont, textBrush, Padding.Left, 0);

                //drawing lines
                g.DrawLine(pen, borderRect.Location, new Point(borderRect.X, borderRect.Y + borderRect.Height));
                g.DrawLine(pen, new Point(borderRect.X + borderRect.Width, borderRect.Y), new Point(borderRect.X + borderRect.Width, borderRect.Y + borderRect.Height));
                g.DrawLine(pen, new Point(borderRect.X, borderRect.Y + borderRect.Height), new Point(borderRect.X + borderRect.Width, borderRect.Y + borderRect.Height));
                // The top edge starts half the text height down, so it runs through the middle of
                // the header. This piece stops at the header's left inset.
                g.DrawLine(pen, new Point(borderRect.X, borderRect.Y), new Point(borderRect.X + this.Padding.Left, borderRect.Y));
                // The top edge resumes 2 pixels past the measured text width, leaving a gap for
                // the header.
                g.DrawLine(pen, new Point(borderRect.X + this.Padding.Left + (int)textSize.Width + 2, borderRect.Y), new Point(borderRect.X + borderRect.Width, borderRect.Y));
            }
        }
    }
}
