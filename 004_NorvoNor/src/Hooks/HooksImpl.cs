/*
 * Creates three hook objects (a CBT hook, a GetMessage hook and a mouse hook) and routes their
 * callbacks to handlers for window activation, queued messages and mouse input. A left-button
 * press passes the cursor point to four dialog OnClick handlers and then raises clickEvent for
 * other subscribers. The constructor only creates the hooks and wires up the handlers. Install
 * must be called before any handler runs, and Uninstall or Dispose disposes the hooks. Static
 * helpers read the keyboard state for key-down checks and fetch window class names.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace NorvoNor.Hooks
{
    public class HooksImpl : IDisposable
    {
        LocalCbtHook m_hookCBT;
        LocalWindowsHook m_hookGetMessage;
        LocalWindowsHook m_hookMouse;
        bool m_bDisposed = false;
        #region RaiseClickEvent
        public class RaiseClickEventArgs : EventArgs
        {
            public System.Drawing.Point point;
        }
        public delegate void RaiseClickEvent(object sender, RaiseClickEventArgs e);
        public event EventHandler<RaiseClickEventArgs> clickEvent;

        public void TriggerClickEvent(RaiseClickEventArgs e)
        {
            // Raised with a null sender, so handlers must not depend on sender. It does nothing
            // when there are no subscribers.
            clickEvent?.Invoke(null, e);
        }
        #endregion

        static bool m_bProcessing = false;
        bool m_bRightButtonDown;

        public HooksImpl()
        {
            m_hookCBT = new LocalCbtHook();
            m_hookCBT.WindowActivated += OnWindowActivated;

            m_hookGetMessage = new LocalWindowsHook(HookType.WH_GETMESSAGE);
            m_hookGetMessage.HookInvoked += OnGetMessage;

            m_hookMouse = new LocalWindowsHook(HookType.WH_MOUSE);
            m_hookMouse.HookInvoked += OnMouseMessage;
        }

        /// <summary>
        /// Attaches the hooks created in the constructor. Until this runs, none of the handlers
        /// below are called.
        /// </summary>
        public void Install()
        {
            m_hookCBT.Install();
            m_hookGetMessage.Install();
            m_hookMouse.Install();
        }

        /// <summary>
        /// Disposes each hook object. Dispose(bool) calls this at most once per instance, guarded
        /// by m_bDisposed.
        /// </summary>
        public void Uninstall()
        {
            m_hookCBT.Dispose();
            m_hookGetMessage.Dispose();
            m_hookMouse.Dispose();
        }

        void OnGetMessage(object sender, HookEventArgs e)
        {
            try
            {
                Message msg;
                // lParam points to a native MSG structure, which is copied into a managed Message.
                msg = (Message)Marshal.PtrToStructure(e.lParam, typeof(Message));
                uint message = (uint)msg.Msg;
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user instead of escaping back into the native hook
                // callback.
                UserNotification.ShowMessage(ex);
            }
        }

        void OnMouseMessage(object sender, HookEventArgs e)
        {
            try
            {
                // lParam points to the mouse hook structure. wParam carries the mouse message
                // identifier, cast through int and uint to reach the enum.
                var mouseHookStruct = (NativeMethods.MouseHookStruct)Marshal.PtrToStructure(e.lParam, typeof(NativeMethods.MouseHookStruct));
                var wparam = (NativeMethods.WindowsMessagesEnum)(uint)(int)e.wParam;


                // Only left-button presses count, in the client area or on the non-client frame.
                // Releases and other buttons are ignored.
                if (wparam == NativeMethods.WindowsMessagesEnum.WM_NCLBUTTONDOWN
                   || wparam == NativeMethods.WindowsMessagesEnum.WM_LBUTTONDOWN)
                {

                    // The same point goes to each dialog handler in turn and then to clickEvent
                    // subscribers. Any exception is swallowed silently.
                    Point p = mouseHookStruct.pt;
                    MemberSelectorTreeDlg.OnClick(p);
                    RepositoryBrowserDlg.OnClick(p);
                    NeonFormulaManager.OnClick(p);
                    SubVarExpressionDropdown.OnClick(p);

                    TriggerClickEvent(new RaiseClickEventArgs() { point =  p });
                }
            }
            catch (Exception)
            {
            }
        }
        void OnWindowActivated(object sender, CbtEventArgs e)
        {
            try
            {
                // Activation is ignored until an auth token exists. Both a null and an empty token
                // return early.
                if (NeonGlobals.authToken == null || NeonGlobals.authToken.Length == 0 ) return;
                if (NeonGlobals.m_oRibbonDynamicDropdown.NotNull())
                {
                    NeonGlobals.m_oRibbonDynamicDropdown.OnWindowActivated(e);
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }


        private static bool GetKeyboardState(byte[] keyStates)
        {
            if (keyStates == null) {
                throw new ArgumentNullException("keyState");
            }

            // Win32 GetKeyboardState fills one byte per virtual-key code, so exactly 256 entries
            // are required.
            if (keyStates.Length != 256) {
                throw new ArgumentException("The buffer must be 256 bytes long.", "keyState");
            }

            return NativeMethods.GetKeyboardState(keyStates);
        }

        public static byte[] GetKeyboardState()
        {
            const int keyStateLength = 256;
            var keyStates = new byte[keyStateLength];

            GetKeyboardState(keyStates);
            return keyStates;
        }

        public static byte GetVirtualKeyCode(Keys key)
        {
            const byte VirtualKeyMask = 0xFF;

            // Keys keeps modifier flags in the high bits, and the low byte is the virtual-key
            // code. For example, Keys.Control | Keys.A (0x20041) gives 0x41.
            return (byte)(((int)(key)) & VirtualKeyMask);
        }

        public static bool IsAnyKeyDown()
        {
            // Skips entries 0–7 and reports true if any later key has its high bit 0x80 set, which
            // marks it as down.
            return GetKeyboardState().Skip(8).Any(state => (state & 0x80) != 0);
        }

        public static bool IsKeyDown(Keys eKey)
        {
            byte[] keyStates;
            byte bKeyCode;
            bool b;

            keyStates = GetKeyboardState();
            bKeyCode = GetVirtualKeyCode(eKey);
            // The high bit of the state byte means down. The low bit holds the toggle state and is
            // ignored here.
            b = (keyStates[bKeyCode] & 0x80) != 0;
            return b;
        }

        Point GetPoint(System.IntPtr _xy)
        {
            // On 64-bit systems the value is cut to its low 32 bits.
            int xy = IntPtr.Size == 8 ? (int)_xy.ToInt64() : _xy.ToInt32();
            // The low and high words are read as signed shorts, so 0xFFFF0005 gives (5, -1).
            int x = (short)(xy);
            int y = (short)(xy >> 16);
            return new Point(x, y);
        }
        public static string GetWindowClassName(System.IntPtr hWnd)
        {
            // GetClassName truncates names that do not fit in the 100-character buffer.
            var strBuilder = new System.Text.StringBuilder(100);
            NativeMethods.GetClassName(hWnd, strBuilder, strBuilder.Capacity);
            return strBuilder.ToString();
        }

        #region IDispose Members
        /// <summary>
        /// Still calls Uninstall through Dispose(false), so the hooks are released even if Dispose
        /// is never called.
        /// </summary>
        ~HooksImpl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool bDisposing)
        {
            if (!m_bDisposed) {
                Uninstall();
                m_bDisposed = true;
            }
        }
        #endregion
    }
}
