namespace NorvoNor.Models
{
    /// <summary>
    /// The server's current add-in release and its ClickOnce install URLs per Office app.
    /// </summary>
    public class AddinReleaseConfig
    {
        public string CurrentReleaseVersion { get; set; }
        public string XlClickonceUrl { get; set; }
        public string PptClickonceUrl { get; set; }
        public string WordClickonceUrl { get; set; }
    }
}
