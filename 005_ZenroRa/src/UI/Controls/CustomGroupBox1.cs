using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenroRa.UI.Controls
{
    /// <summary>
    /// Rounded-corner group box. The fill comes from ActualBackColor, because BackColor stays
    /// Transparent and is hidden from the designer.
    /// </summary>
    class CustomGroupBox1 : GroupBox
    {
        Color backColor = Color.Transparent;
        public CustomGroupBox1()
        {
            // making groupbox background transparent
            BackColor = Color.Transparent;
        }

        //  to hide background while showing backcolor property in properties window

        [System.ComponentModel.Browsable(false)]
        public override Color BackColor { get => base.BackColor; set => base.BackColor = value; }
        /// <summary>
        /// Only used as the fill color in OnPaint. Changing it does not repaint by itself.
        /// </summary>
        public Color ActualBackColor { get => backColor; set => backColor = value; }


        protected override void OnPaint(PaintEventArgs e)
        {
            //since we don't use base.onpaint - draw the text as we would 
            //normally expect it to be at the top of the control...
            Size tSize = TextRenderer.MeasureText(this.Text, this.Font);

            //create the rectangle that describes the entire client area - we'll use this to paint our custom border and text
            Rectangle borderRectangle = this.ClientRectangle;

            //adjust for the text height by moving the border down...
            borderRectangle.Y += tSize.Height / 2;
            // The border is moved down by half the text height, so the title sits centred on the
            // top edge.
            borderRectangle.Height -= tSize.Height / 2;
            //create the path that describes the rectangle
            GraphicsPath path = CreatePath(0, borderRectangle.Y, Width - 1, borderRectangle.Height - 1, 5, true, true, true, true);

            //fill it with the control's background color...
            e.Graphics.FillPath(new SolidBrush(ActualBackColor), path);

            //draw the border with our best friend
            e.Graphics.DrawPath(new Pen(SystemColors.ControlText), path);

            //label the text string on top of the group box...
            borderRectangle.X += 6;
            // Moves the title 6 pixels in from the corner and 7 pixels up onto the top edge. It is
            // drawn after the border, so it paints over the line.
            borderRectangle.Y -= 7;
            e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(ForeColor), (RectangleF)borderRectangle);
        }

        /// <summary>
        /// Builds a closed outline clockwise from the top-left corner. Each corner is an arc or a
        /// square step. An arc fits in a square twice the radius wide, so radius 5 needs a 10 by 10
        /// square.
        /// </summary>
        public GraphicsPath CreatePath(float x, float y, float width, float height, float radius,
                               bool RoundTopLeft, bool RoundTopRight, bool RoundBottomRight, bool RoundBottomLeft)
        {
            float x1 = (x + width);
            float y1 = (y + height);
            float rad_x = (x + radius);
            float rad_y = (y + radius);
            float rad_x1 = (x1 - radius);
            float rad_y1 = (y1 - radius);
            // angle is the side of the square an arc is drawn in, not an angle in degrees.
            float angle = (radius * 2);
            float angle1 = (x1 - angle);
            float angle2 = (y1 - angle);


            GraphicsPath gp = new GraphicsPath();
            // Each arc or line joins to the end of the one before, so the order of the calls fixes
            // the outline.
            gp.StartFigure();


            //arc acts as if it's pulling, not pushing!

            //top left arc
            if (RoundTopLeft)
                gp.AddArc(x, y, angle, angle, 180, 90);
            else
            {
                gp.AddLine(x, rad_y, x, y);
                gp.AddLine(x, y, rad_x, y);
            }

            // top line
            gp.AddLine(rad_x, y, rad_x1, y);

            //draw top right arc
            if (RoundTopRight)
                gp.AddArc(angle1, y, angle, angle, 270, 90);
            else
            {
                gp.AddLine(rad_x1, y, x1, y);
                gp.AddLine(x1, y, x1, rad_y);
            }

            //draw right side line
            gp.AddLine(x1, rad_y, x1, rad_y1);

            //bottom right arc
            if (RoundBottomRight)
                gp.AddArc(angle1, angle2, angle, angle, 0, 90);
            else
            {
                gp.AddLine(x1, rad_y1, x1, y1);
                gp.AddLine(x1, y1, rad_x1, y1);
            }


            // bottomline
            gp.AddLine(rad_x1, y1, rad_x, y1);


            //bottom left arc
            if (RoundBottomLeft)
                gp.AddArc(x, angle2, angle, angle, 90, 90);
            else
            {
                gp.AddLine(rad_x, y1, x, y1);
                gp.AddLine(x, y1, x, rad_y1);
            }

            //left line
            gp.AddLine(x, rad_y1, x, rad_y);
            // Closing the figure joins the left line back to the top-left corner, so FillPath
            // covers the whole shape.
            gp.CloseFigure();

            return gp;
        }
    }
}
