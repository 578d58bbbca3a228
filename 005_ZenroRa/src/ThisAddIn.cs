namespace ZenroRa
{
    using System;
    using Microsoft.Office.Tools;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The add-in's start: Excel's add-in loader creates it, hands it the Excel Application, and
    /// calls its startup, which creates the ribbon, the automation object and the NorvoNor host.
    /// </summary>
    public partial class ThisAddIn
    {
        public Excel.Application Application { get; private set; }

        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        public static void OnNeonSheetActivate(bool bReloadContent = true)
        {
        }

        public static void OnSheetChangeGrid(Excel.Range oTarget, object oSheet)
        {
        }

        public static void ApplyDirtyCellFormat(Excel.Range oRange)
        {
        }

        public static void EnableNeonUDFAddinInEmbeddedMode(bool bEnable = true)
        {
        }

        public static bool IsEmbeddedContainer(Excel.Workbook oWorkbook = null, bool pbTestForInvisibleRibbon = false)
        {
            return false;
        }

        public static void OnClickonceCleanup()
        {
        }
    }

    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; set; }
    }
}
