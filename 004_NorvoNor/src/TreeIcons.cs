namespace NorvoNor
{
    /// <summary>
    /// Image indexes of the repository tree; the order is that of the image list built in
    /// RepositoryBrowserDlg.InitTreeCtrl.
    /// </summary>
    public enum TreeIcons
    {
        Empty,
        Model,
        View,
        Folder,
        Loading,
        Report,
        Favorits,
        Recent,
        ViewFavorit,
        ReportFavorit,
        Formula,
        Calcscript,
        Map,
        Snapshot,
        Esm
    }
}
