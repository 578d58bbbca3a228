/*
 * Tracks one pending ribbon dropdown. SetOpen records its ID, then a window-activation hook
 * callback captures the position and background colour of the next matching tool window, posts a
 * key message to that window's parent and schedules the product's own dropdown at the same spot.
 * OnWindowActivated and ShowRibbonDropdown act on the shared NeonGlobals.m_oRibbonDynamicDropdown
 * instance rather than on this one. Reset clears the open flag, the rectangle flag and the ID so
 * the cycle can start again.
 */
#region Using directives

using System;
using System.Drawing;
using NorvoNor.Hooks;

#endregion

namespace NorvoNor
{
    public class RibbonDynamicDropdown
    {
        public RibbonDynamicDropdown()
        {
            Reset();
        }

        public void SetOpen(string sDropdownID)
        {
            m_bDropdownOpen = true;
            m_sDropdownID = sDropdownID;
        }

        public bool IsOpen()
        {
            return m_bDropdownOpen;
        }

        public void Reset()
        {
            m_bDropdownOpen = false;
            m_bRectSet = false;
            m_sDropdownID = "";
        }

        public string GetID()
        {
            return m_sDropdownID;
        }

        public bool IsRectSet()
        {
            return m_bRectSet;
        }

        public void SetRect(Rectangle rcDropdown)
        {
            // The first rectangle wins; later calls are ignored until Reset clears the flag.
            if (IsRectSet())
                return;
            m_bRectSet = true;
            m_rcDropdown = rcDropdown;
        }

        public Rectangle GetRect()
        {
            return m_rcDropdown;
        }

        public Color DropdownColor
        {
            get { return m_colorDropdown; }
            set { m_colorDropdown = value; }
        }

        public void OnWindowActivated(CbtEventArgs e)
        {
            // Only windows whose class name matches case-insensitively are handled; all others
            // return at once.
            if (string.Compare(e.ClassName, "Net UI Tool Window", true) != 0) return;

            if (NeonGlobals.m_oRibbonDynamicDropdown.IsOpen())
            {
                if (!NeonGlobals.m_oRibbonDynamicDropdown.IsRectSet())
                {
                    NativeMethods.RECT rc = new NativeMethods.RECT();
                    NativeMethods.GetWindowRect(e.Handle, ref rc);

                    try
                    {
                        // Passes half the window's width and height, e.g. (100, 20) for a 200 by
                        // 40 window. If sampling throws, the colour from an earlier capture or the
                        // initial SystemColors.Control stays, since Reset does not touch it.
                        NeonGlobals.m_oRibbonDynamicDropdown.DropdownColor =
                            ImageUtilities.GetWindowPixelColor(e.Handle, rc.Width / 2, rc.Height / 2);
                    }
                    catch
                    {
                    }

                    // Moving Bottom onto Top keeps the left, right and top edges but gives a zero
                    // height, e.g. Top 100 and Bottom 300 both become 100.
                    rc.Bottom = rc.Top;
                    NeonGlobals.m_oRibbonDynamicDropdown.SetRect(rc);
                    IntPtr h = NativeMethods.GetParent(e.Handle);
                    if (!h.IsNull()) {
                        // PostMessage queues a key-down for key code 27 to the parent window and
                        // does not wait for it to be processed.
                        NativeMethods.PostMessage(h, NativeMethods.WindowsMessagesEnum.WM_KEYDOWN, (IntPtr)27, (IntPtr)0);
                    }
                    // The display runs through the current thread's dispatcher rather than
                    // directly inside the hook callback.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() => { ShowRibbonDropdown(); });
                }
            }
        }


        private void ShowRibbonDropdown()
        {
            try
            {
                if (!NeonGlobals.IsApplicationReady())
                    return;

                string sDropdownID = NeonGlobals.m_oRibbonDynamicDropdown.GetID();
                Rectangle rc = NeonGlobals.m_oRibbonDynamicDropdown.GetRect();

                // ID and rectangle are read before Reset because Reset empties them; resetting
                // before the show lets the next activation begin a fresh capture.
                NeonGlobals.m_oRibbonDynamicDropdown.Reset();
                NorvoNorCF.Get.ShowRibbonDropdown(sDropdownID, rc);
            }
            catch (Exception e)
            {
                UserNotification.ShowMessage(e);
            }
        }

        private bool m_bDropdownOpen;
        private bool m_bRectSet;
        private Rectangle m_rcDropdown;
        private string m_sDropdownID = "";
        private Color m_colorDropdown = SystemColors.Control;
    }
}
