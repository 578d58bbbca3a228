/*
 * Asks the installed WebView2 runtime for its browser version once, when the object is
 * constructed. It stores whether a runtime was found and the version text, and callers read the
 * two properties afterwards.
 */
namespace NorvoNor.Helpers
{
    using System;

    public class Webview2RuntimeInfo
    {

        public bool IsWebview2RuntimeIntalled { get; set; }
        public string Webview2RuntimeVersion { get; set; }

        public Webview2RuntimeInfo()
        {
            string sWebview2RuntimeVersion = string.Empty;
            try
            {
                sWebview2RuntimeVersion = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();

            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            finally
            {
                // A thrown exception and an empty string both end here with "NA" and false; any
                // non-empty version counts as installed.
                if (string.IsNullOrEmpty(sWebview2RuntimeVersion))
                {
                    Webview2RuntimeVersion = "NA";
                    IsWebview2RuntimeIntalled = false;
                }
                else
                {
                    Webview2RuntimeVersion = sWebview2RuntimeVersion;
                    IsWebview2RuntimeIntalled = true;
                }
            }
        }
    }
}
