/* Stands in for the Windows DLLs (user32, kernel32, gdi32, uxtheme, comctl32, wininet) that the
   add-in's [DllImport]s name, so they run under Mono on Linux. Each entry answers as a headless
   Windows machine with no native windows would; GetCurrentThreadId is the real thread id.
   Built by build.sh; mono.config (also from build.sh) points the DLL names here. */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef void *HANDLE;
typedef int32_t BOOL;

/* user32.dll */
static intptr_t s_hNextHook = 0x1000;

/* The WH_CBT hooks installed; winstub_activate calls them as Windows does when a window is activated
   (the host example does so when it opens a popup of Office's), and GetClassName answers that window's class. */
typedef intptr_t (*HOOKPROC)(int32_t nCode, intptr_t wParam, intptr_t lParam);
static struct { HANDLE hHook; HOOKPROC fnProc; } s_aCbt[16];
static HANDLE s_hActivated;
static uint16_t s_szActivatedClass[100];

HANDLE SetWindowsHookEx(int32_t idHook, void *lpfn, HANDLE hMod, int32_t dwThreadId)
{
	HANDLE hHook = (HANDLE)__atomic_add_fetch(&s_hNextHook, 1, __ATOMIC_SEQ_CST);
	for (int i = 0; idHook == 5 && i < 16; i++)
		if (!s_aCbt[i].hHook)
		{
			s_aCbt[i].hHook = hHook;
			s_aCbt[i].fnProc = (HOOKPROC)lpfn;
			break;
		}
	return hHook;
}
BOOL UnhookWindowsHookEx(HANDLE hhk)
{
	for (int i = 0; i < 16; i++)
		if (s_aCbt[i].hHook == hhk)
			s_aCbt[i].hHook = 0;
	return 1;
}
void winstub_activate(HANDLE hWnd, const uint16_t *szClass)
{
	int n = 0;
	for (; szClass && szClass[n] && n < 99; n++)
		s_szActivatedClass[n] = szClass[n];
	s_szActivatedClass[n] = 0;
	s_hActivated = hWnd;
	for (int i = 0; i < 16; i++)
		if (s_aCbt[i].hHook)
			s_aCbt[i].fnProc(5 /* HCBT_ACTIVATE */, (intptr_t)hWnd, 0);
}
intptr_t CallNextHookEx(HANDLE hhk, int32_t nCode, intptr_t wParam, intptr_t lParam) { return 0; }
/* one entry serves every SendMessage overload: lParam is IntPtr, string or ref TVITEM, all pointers */
intptr_t SendMessage(HANDLE hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
BOOL PostMessage(HANDLE hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
HANDLE FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
BOOL SetForegroundWindow(HANDLE hWnd) { return 0; }
HANDLE GetForegroundWindow(void) { return 0; }
BOOL IsWindow(HANDLE hWnd) { return 0; }
BOOL EnableWindow(HANDLE hWnd, BOOL bEnable) { return 0; }
HANDLE GetParent(HANDLE hWnd) { return 0; }
BOOL GetWindowRect(HANDLE hWnd, int32_t *lpRect)
{
	if (lpRect)
		memset(lpRect, 0, 4 * sizeof(int32_t));
	return 1;
}
uint32_t GetWindowThreadProcessId(HANDLE hWnd, uint32_t *lpdwProcessId)
{
	if (lpdwProcessId)
		*lpdwProcessId = 0;
	return 0;
}
int32_t GetClassName(HANDLE hWnd, uint16_t *lpClassName, int32_t nMaxCount)
{
	int32_t n = 0;
	for (; hWnd && hWnd == s_hActivated && s_szActivatedClass[n] && n < nMaxCount - 1; n++)
		lpClassName[n] = s_szActivatedClass[n];
	if (lpClassName && nMaxCount > 0)
		lpClassName[n] = 0;
	return n;
}
BOOL GetKeyboardState(uint8_t *lpKeyState)
{
	if (lpKeyState)
		memset(lpKeyState, 0, 256);
	return 1;
}
HANDLE GetDC(HANDLE hWnd) { return (HANDLE)1; }
int32_t ReleaseDC(HANDLE hWnd, HANDLE hDC) { return 1; }

/* kernel32.dll */
int32_t GetCurrentThreadId(void) { return (int32_t)syscall(SYS_gettid); }

/* gdi32.dll: 96 dpi for LOGPIXELSX (88) and LOGPIXELSY (90) */
int32_t GetDeviceCaps(HANDLE hdc, int32_t nIndex) { return (nIndex == 88 || nIndex == 90) ? 96 : 0; }

/* uxtheme.dll */
int32_t SetWindowTheme(HANDLE hWnd, const uint16_t *pszSubAppName, const uint16_t *pszSubIdList) { return 0; }

/* comctl32.dll */
BOOL ImageList_BeginDrag(HANDLE himlTrack, int32_t iTrack, int32_t dxHotspot, int32_t dyHotspot) { return 1; }
void ImageList_EndDrag(void) { }
BOOL ImageList_DragEnter(HANDLE hwndLock, int32_t x, int32_t y) { return 1; }
BOOL ImageList_DragLeave(HANDLE hwndLock) { return 1; }
BOOL ImageList_DragMove(int32_t x, int32_t y) { return 1; }
BOOL ImageList_DragShowNolock(BOOL fShow) { return 1; }

/* wininet.dll: cookies are accepted and none are ever found */
int32_t InternetSetCookieEx(const uint16_t *lpszUrl, const uint16_t *lpszCookieName, const uint16_t *lpszCookieData, int32_t dwFlags, intptr_t dwReserved) { return 1; }
BOOL InternetGetCookieEx(const uint16_t *lpszUrl, const uint16_t *lpszCookieName, uint16_t *lpszCookieData, uint32_t *lpdwSize, int32_t dwFlags, HANDLE lpReserved)
{
	if (lpdwSize)
		*lpdwSize = 0;
	return 0;
}
