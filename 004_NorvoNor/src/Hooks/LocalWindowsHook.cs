using System;

namespace NorvoNor.Hooks
{
    public enum HookType
    {
        WH_GETMESSAGE = 3,
        WH_CBT = 5,
        WH_MOUSE = 7,
    }

    public class HookEventArgs : EventArgs
    {
        public int HookCode;
        public IntPtr wParam;
        public IntPtr lParam;
    }

    public class CbtEventArgs : EventArgs
    {
        public IntPtr Handle;
        public string ClassName;
    }

    /// <summary>
    /// A hook on the calling thread only; it is active between Install and Dispose.
    /// </summary>
    public class LocalWindowsHook : IDisposable
    {
        IntPtr m_hHook = IntPtr.Zero;
        // Held in a field so the delegate is not collected while Windows still calls it.
        NativeMethods.HookProc m_fnHookProc;
        HookType m_eHookType;

        public event EventHandler<HookEventArgs> HookInvoked;

        public LocalWindowsHook(HookType eHookType)
        {
            m_eHookType = eHookType;
            m_fnHookProc = CoreHookProc;
        }

        IntPtr CoreHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative code must be passed on untouched.
            if (nCode >= 0)
            {
                try
                {
                    OnHookInvoked(new HookEventArgs { HookCode = nCode, wParam = wParam, lParam = lParam });
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, LogLevel.Error);
                }
            }
            return NativeMethods.CallNextHookEx(m_hHook, nCode, wParam, lParam);
        }

        protected virtual void OnHookInvoked(HookEventArgs e)
        {
            HookInvoked?.Invoke(this, e);
        }

        public void Install()
        {
            if (m_hHook == IntPtr.Zero)
            {
                m_hHook = NativeMethods.SetWindowsHookEx(m_eHookType, m_fnHookProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
            }
        }

        public void Dispose()
        {
            if (m_hHook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(m_hHook);
                m_hHook = IntPtr.Zero;
            }
        }
    }

    public class LocalCbtHook : LocalWindowsHook
    {
        const int HCBT_ACTIVATE = 5;

        public event EventHandler<CbtEventArgs> WindowActivated;

        public LocalCbtHook() : base(HookType.WH_CBT)
        {
        }

        protected override void OnHookInvoked(HookEventArgs e)
        {
            base.OnHookInvoked(e);
            if (e.HookCode == HCBT_ACTIVATE)
            {
                WindowActivated?.Invoke(this, new CbtEventArgs { Handle = e.wParam, ClassName = HooksImpl.GetWindowClassName(e.wParam) });
            }
        }
    }
}
