namespace NorvoNor.Helpers
{
    using System;
    using System.Reflection;
    using NorvoNor.Models;

    /// <summary>
    /// Client facts sent to the server with the client version.
    /// </summary>
    public class ClientInfo
    {
        public string OSName { get; set; }
        public string OSBit { get; set; }
        public string InstalledType { get; set; }
        public string ExcelBit { get; set; }

        public void GetClientInfo()
        {
            OSName = Environment.OSVersion.VersionString;
            OSBit = Environment.Is64BitOperatingSystem ? "64" : "32";
            ExcelBit = Environment.Is64BitProcess ? "64" : "32";
            // ClickOnce installs run from the per-user application cache (...\Apps\2.0\...).
            bool bClickonce = Assembly.GetExecutingAssembly().Location.IndexOf(@"\Apps\2.0\", StringComparison.OrdinalIgnoreCase) >= 0;
            InstalledType = (bClickonce ? AddinInstallerType.Clickonce : AddinInstallerType.MSI).ToString();
        }
    }
}
