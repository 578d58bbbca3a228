/*
 * Installer names number from 0 in declared order, covering ClickOnce and MSI builds;
 * AddinInstallerType separates the two delivery kinds.
 */
namespace NorvoNor.Models
{
    /// <summary>
    /// Name of teh installer
    /// </summary>
    public enum AddinInstallerName
    {
        SpotlightXL_ClickOnce = 0,
        SpotlightPPT_ClickOnce,
        SpotlightWord_ClickOnce,
        SpotlightXL_MSI_64,
        SpotlightOffice_MSI_64,
        SpotlightXL_MSI_32
    }

    public enum AddinInstallerType
    {
        Clickonce = 0,
        MSI
    }
}
