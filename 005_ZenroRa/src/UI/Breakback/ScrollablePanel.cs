/*
 * Rewrites vertical scroll messages whose low-word code is 5 into code 4 before normal panel
 * handling.
 */
using System.Windows.Forms;
using static NorvoNor.Hooks.NativeMethods;

namespace ZenroRa.UI.Breakback
{
	public class ScrollablePanel : Panel
	{
		public ScrollablePanel()
		{
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Only the low word changes; the high word of WParam is carried over as it was.
			if (m.Msg == (int)WindowsMessagesEnum.WM_VSCROLL && ((int)m.WParam & 0xffff) == 5)
				m.WParam = (System.IntPtr)((int)m.WParam & ~0xffff | 4);
			base.WndProc(ref m);
		}
	}
}
