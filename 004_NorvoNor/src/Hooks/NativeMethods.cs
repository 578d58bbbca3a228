using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace NorvoNor.Hooks
{
    public static class NativeMethods
    {
        public const int CS_DROPSHADOW = 0x00020000;
        public const int WM_NCHITTEST = 0x0084;
        public const int EC_RIGHTMARGIN = 0x0002;
        public const int LOGPIXELSX = 88;
        public const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        public const int TVIF_STATE = 0x0008;
        public const int TVIS_STATEIMAGEMASK = 0xF000;
        public const int TVM_SETITEM = 0x113F;  // TVM_SETITEMW

        public static int INDEXTOSTATEIMAGEMASK(int i)
        {
            return i << 12;
        }

        public enum WindowsMessagesEnum : uint
        {
            WM_KEYDOWN = 0x0100,
            WM_VSCROLL = 0x0115,
            WM_NCLBUTTONDOWN = 0x00A1,
            WM_LBUTTONDOWN = 0x0201,
            EM_SETMARGINS = 0x00D3,
            TTM_SETMAXTIPWIDTH = 0x0418,
            EM_SETCUEBANNER = 0x1501,
            CB_SETCUEBANNER = 0x1703,
        }

        public enum EditControlMessages : uint
        {
            EC_RIGHTMARGIN = 0x0002,
            EM_SETMARGINS = 0x00D3,
            EM_SETCUEBANNER = 0x1501,
        }

        public enum ScrollBarDirection
        {
            SB_LINEUP = 0,
            SB_LINEDOWN = 1,
        }

        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width { get { return Right - Left; } }
            public int Height { get { return Bottom - Top; } }

            public static implicit operator Rectangle(RECT rc)
            {
                return Rectangle.FromLTRB(rc.Left, rc.Top, rc.Right, rc.Bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MouseHookStruct
        {
            public Point pt;
            public IntPtr hwnd;
            public uint wHitTestCode;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            public string pszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(HookType idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessagesEnum msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessagesEnum msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEM lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hWnd, WindowsMessagesEnum msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_BeginDrag(IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot);

        [DllImport("comctl32.dll")]
        public static extern void ImageList_EndDrag();

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_DragEnter(IntPtr hwndLock, int x, int y);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_DragLeave(IntPtr hwndLock);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_DragMove(int x, int y);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_DragShowNolock(bool fShow);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int InternetSetCookieEx(string lpszUrl, string lpszCookieName, string lpszCookieData, int dwFlags, IntPtr dwReserved);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref uint lpdwSize, int dwFlags, IntPtr lpReserved);
    }
}
