/*
 * A WebBrowser control that zooms its page once to suit a high-DPI screen and releases itself
 * aggressively when its handle goes away. It also offers helpers to build request headers and to
 * set, read and parse HttpOnly cookies through the WinINet cookie store. The cookie helpers turn
 * the COOKIES enum into wire names through GetCookieName. ExtractCookie parses the
 * semicolon-separated string that GetHttpOnlyCookies returns.
 */
using NorvoNor.Hooks;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NorvoNor
{
	public class WebBrowserEx : WebBrowser
	{
        // If false, zoom factor will be set after each OnNavigated event.  When it is true, zoom factor will be set only once by OnDocumentCompleted event
        bool m_bScalingSet = false;

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            // The flag makes the zoom apply only to the first completed document in this control;
            // later navigations keep that zoom.
            if (!m_bScalingSet)
            {
                m_bScalingSet = true;
                SetScaling(GetScale());
            }
        }

        public static int GetScale()
        {
            IntPtr screenDC = NativeMethods.GetDC(IntPtr.Zero);
            float dpi = NativeMethods.GetDeviceCaps(screenDC, NativeMethods.LOGPIXELSX);
            NativeMethods.ReleaseDC(IntPtr.Zero, screenDC);
            // The scale is the horizontal DPI as a percentage of 96; for example, 144 DPI gives
            // 150.
            int scale = (int)(100f * (dpi / 96f));
            return scale;
        }

        public void SetScaling(int zoomPercent)
        {
            if (zoomPercent <= 100)
                return;

            int workingscale = zoomPercent;
            int percentinexcess = zoomPercent - 100;
            // percentinexcess / 50 is integer division done before the cast, so the factor is at
            // least 1 and then at least 1.75. Example: 150 gives an excess of 50, a factor of 1.75
            // and a working scale of 50 × 1.75 + 100 = 187. A value of 200 gives a factor of 2.75
            // and a scale of 375.
            double factor = Math.Max((double)(percentinexcess / 50), 1);
            factor = factor + .75;
            workingscale = (int)((percentinexcess * factor) + 100);

            SHDocVw.WebBrowser wb = (SHDocVw.WebBrowser)ActiveXInstance;
            SHDocVw.OLECMDID cmdid = SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM;
            SHDocVw.OLECMDEXECOPT cmdexecopt = SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER;

            object pvaIn = workingscale;
            object pvaOut = IntPtr.Zero;
            // Sends the optical zoom command to the underlying ActiveX browser without prompting
            // the user.
            wb.ExecWB(cmdid, cmdexecopt, ref pvaIn, ref pvaOut);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // stop the embedded web browser from loading and closing sooner - after app is closed
            // otherwise in unmanaged code, it will still run and cause a crash later
            // https://support.microsoft.com/en-us/kb/830594
            base.Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        //visit https://msdn.microsoft.com/en-us/library/windows/desktop/aa753645%28v=vs.85%29.aspx to know more about these cookies.
        public enum COOKIES
        {
            API_SESSION,
            API_URI,
            WEB_SESSION
        }

        public static void AddHeader(ref string sHeaders, string sName, string sValue)
        {
            // Appends "name:value" and a CRLF only when NotNull accepts the value. The string
            // keeps growing across calls.
            if (sValue.NotNull())
                sHeaders += string.Format("{0}:{1}\r\n", sName, sValue);
        }

        private static string GetCookieName(COOKIES eCookie)
        {
            switch (eCookie)
            {
                case COOKIES.API_SESSION:
                    return "X-AUTH-TOKEN";
                case COOKIES.API_URI:
                    return "X-API-URI";
                case COOKIES.WEB_SESSION:
                    return "SPOTLIGHT-SID";
                default:
                    throw new Exception("Unknown Cookie " + eCookie.ToString());
            }
        }

        internal void SetHttpOnlyCookies(string uri, COOKIES eCookie, string sValue)
        {
            NativeMethods.InternetSetCookieEx(uri, GetCookieName(eCookie), sValue, NativeMethods.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
        }

		public static string GetHttpOnlyCookies(string uri)
        {
            // Reads in two passes. The first call uses a one-character buffer and fails when the
            // cookie data is longer, setting datasize to the size it needs. The second call reads
            // into a buffer of that size.
            uint datasize = 1;
            var cookieData = new StringBuilder((int)datasize);

            if ( !NativeMethods.InternetGetCookieEx(uri, null, cookieData, ref datasize, NativeMethods.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero)
                && datasize > 0)
            {
                cookieData = new StringBuilder((int)datasize);
                NativeMethods.InternetGetCookieEx(uri, null, cookieData, ref datasize, NativeMethods.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            }
            return cookieData.ToString();
        }

		public static bool ExtractCookie(string sWholeCookie, COOKIES eCookie, out string sValue, bool bUnescapeURL)
        {
            bool bFound = false;
            sValue = "";
            string sCookie = GetCookieName(eCookie) + "=";
			if (sWholeCookie.Contains(sCookie))
            {
                // The regex captures everything after "NAME=" up to the next semicolon. For
                // example, "A=1; X-AUTH-TOKEN= abc ; B=2" yields "abc" after trimming.
                Match match = Regex.Match(sWholeCookie, sCookie + "([^;]*)");
                if (match.Success && match.Groups.Count == 2)
                {
                    sValue = match.Groups[1].Value;
                    sValue = sValue.Trim();
                    if (sValue.Length != 0)
                    {
                        bFound = true;
                        if (bUnescapeURL)
                            sValue = Uri.UnescapeDataString(sValue);
                    }
                }
            }
            return bFound;
        }
    }
}
