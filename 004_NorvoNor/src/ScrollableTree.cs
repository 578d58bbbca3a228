/*
 * A tree view that reports vertical scrolling, from both the mouse wheel and WM_VSCROLL messages,
 * to a single callback set through OnVScroll.
 */
using NorvoNor.Hooks;
using System;
using System.Windows.Forms;
using System.Windows.Threading;
using static ExcelShared.NeonExtensions;

namespace NorvoNor
{
    public class ScrollableTree : TreeView
    {
        private Action m_funcOnVScroll;

        public ScrollableTree()
        {
            MouseWheel += OnMouseWheel;
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            FireOnVScroll();
        }

        public Action OnVScroll { set { m_funcOnVScroll = value; } }

        protected override void WndProc(ref Message m)
        {
            var x = (NativeMethods.WindowsMessagesEnum)(uint)m.Msg;
            switch (x)
            {
                case NativeMethods.WindowsMessagesEnum.WM_VSCROLL:
                    {
                        FireOnVScroll();
                    }
                    break;
                default:
                    break;
            }

            // Every message, including WM_VSCROLL, still goes to the base tree view, so scrolling
            // itself is unchanged.
            base.WndProc(ref m);
        }

        private void FireOnVScroll()
        {
            // The callback runs through the InvokeQueued extension on the current thread's
            // dispatcher and is skipped while none has been set.
            Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                if (m_funcOnVScroll.NotNull())
                {
                    m_funcOnVScroll();
                }
            });
        }
    }
}
