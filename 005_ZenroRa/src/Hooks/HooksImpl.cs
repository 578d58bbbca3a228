namespace ZenroRa.Hooks
{
    using System.Drawing;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Where Excel shows cells on the screen, for placing the in-cell dropdowns and drag frames.
    /// </summary>
    public static class HooksImpl
    {
        /// <summary>
        /// The screen rectangle of a range in pixels, from its position in points on the active window.
        /// </summary>
        public static Rectangle GetCellPosition(Range oRange)
        {
            Window oWindow = oRange.Application.ActiveWindow;
            int iLeft = oWindow.PointsToScreenPixelsX((int)oRange.Left);
            int iTop = oWindow.PointsToScreenPixelsY((int)oRange.Top);
            int iRight = oWindow.PointsToScreenPixelsX((int)(oRange.Left + oRange.Width));
            int iBottom = oWindow.PointsToScreenPixelsY((int)(oRange.Top + oRange.Height));
            return Rectangle.FromLTRB(iLeft, iTop, iRight, iBottom);
        }
    }
}
