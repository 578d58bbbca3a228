namespace ZenroRa.UI.Controls
{
    using System.Windows.Forms;
    using System.Drawing;

    /// <summary>
    /// Plain header with only a line running right of the text. It has no side or bottom edges.
    /// </summary>
    class SimpleGroupBox : GroupBox
    {
        Font m_oHeaderFont;

        public SimpleGroupBox()
        {
            BackColor = Color.Transparent;
            m_oHeaderFont = new Font(Font, FontStyle.Regular);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawGroupBox(e.Graphics, SystemColors.ControlText, SystemColors.ControlDark);
        }


        private void DrawGroupBox(Graphics g, Color textColor, Color borderColor)
        {
            g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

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
                SizeF textSize = g.MeasureString(Text, m_oHeaderFont);
                //Creating the border's rectangle, it looks just fine if I adjust 
                Rectangle borderRect = new Rectangle(ClientRectangle.X + BordersWidth, ClientRectangle.Y + (int)(textSize.Height / 2),
                    ClientRectangle.Width - BordersWidth * 2, ClientRectangle.Height - (int)(textSize.Height / 2) - 1);

                //Drawing the text on superior left side using the brush gathered from constructor
                int headerChop = 4;
                // The header is inset 4 pixels. The line starts 4 pixels past the text end and
                // stops 4 pixels short of the right edge.
                g.DrawString(Text, m_oHeaderFont, textBrush, headerChop, 0);

                //drawing the line to the right of the header text
                g.DrawLine(pen, new Point(borderRect.X + headerChop + (int)textSize.Width + 4, borderRect.Y), new Point(borderRect.X + borderRect.Width - 4, borderRect.Y));
            }
        }
    }
}
