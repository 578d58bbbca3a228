using System.Drawing;
using NorvoNor.Hooks;

namespace NorvoNor
{
    public class ImageUtilities
    {
        /// <summary>
        /// Colour of the screen pixel at (x, y) inside the window.
        /// </summary>
        public static Color GetWindowPixelColor(System.IntPtr hWnd, int x, int y)
        {
            NativeMethods.RECT rc = new NativeMethods.RECT();
            NativeMethods.GetWindowRect(hWnd, ref rc);
            using (Bitmap oPixel = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(oPixel))
                {
                    g.CopyFromScreen(rc.Left + x, rc.Top + y, 0, 0, new Size(1, 1));
                }
                return oPixel.GetPixel(0, 0);
            }
        }
    }
}
