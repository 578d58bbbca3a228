/*
 * Works with Excel workbooks embedded as OLE objects in a host Office document, recognised by
 * shape type, alternative text and ProgID. The refresh, edit and formula-manager paths each check
 * the object first, reach the embedded workbook's Excel application, find the SpotlightXL add-in
 * object among its COM add-ins, and have it load formulas in embedded mode. Refresh and formula
 * manager pass POVs and substitution variables to the add-in as JSON. COM references are released
 * explicitly and garbage collection is forced so the Excel instance can shut down. Insertion lets
 * the user pick an xlsx file and hands it to the main component.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using NorvoNor.Hooks;
using NorvoNor.Properties;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Threading;
using Excel = Microsoft.Office.Interop.Excel;
using MsForms = System.Windows.Forms;

namespace NorvoNor.Helpers
{
    public class EmbeddedDocHelper
    {
        /// <summary>
        /// Fixed identifier that CheckEmbeddedType compares, ignoring case, with a shape's
        /// AlternativeText to tell this program's embedded workbooks apart from others.
        /// </summary>
        public static string EmbeddedDocShapeId
        {
            get { return "{24994FF4-0336-480D-B68C-F9C03E3B3937}"; }
        }

        // return false if not a valid embedded Workbook object
        public static bool CheckEmbeddedType(dynamic oOLEFormat)
        {
            // check shape type + AlternativeText + ProgID for match
            if (oOLEFormat != null
                && oOLEFormat.Parent.Type == 7
                && string.Compare(oOLEFormat.Parent.AlternativeText, EmbeddedDocShapeId, true) == 0
                && oOLEFormat.ProgID.IndexOf("Excel.Sheet", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            // Reached for a null argument, whose check short-circuits before any COM property is
            // read, or when the parent shape's Type is not 7, the alternative text differs, or the
            // ProgID does not contain Excel.Sheet.
            return false;
        }

        // save changes to an embedded Workbook with refreshed data
        public static void RefreshEmbeddedXLS(dynamic oOLEFormat, int iActivationVerb, List<UiDataPoint> listPOVs, List<SubVarRun.SubVarRunInfo> listSubVars)
        {
            // Objects that fail the check are skipped silently, so the caller gets no signal that
            // nothing was refreshed.
            if (!CheckEmbeddedType(oOLEFormat))
            {
                return;
            }

            // trigger OLE activation (which launches Excel)
            for (bool bTryAgain = true; bTryAgain; )
            {
                try
                {
                    // For the two listed COM HResults the loop sleeps 10 ms and retries with no
                    // limit; any other exception leaves the method before the try/finally cleanup
                    // below is entered.
                    oOLEFormat.DoVerb(iActivationVerb);
                    bTryAgain = false;
                }
                catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x80010001) || ex.HResult == unchecked((int)0x8001010A))
                {
                    Thread.Sleep(10);
                }
            }

            // The Excel instance is only reachable through the object after activation, which is
            // why DoVerb must succeed first.
            Excel.Application oExcelApp = oOLEFormat.Object.Application;
            Microsoft.Office.Core.COMAddIns oComAddins = oExcelApp.COMAddIns;
            bool bUserControl = oExcelApp.UserControl;
            bool bHideLater = false;
            // An Excel already visible under user control is hidden during the refresh and the
            // host window brought forward; bHideLater tells the finally block to show it again.
            if (bUserControl && oExcelApp.Visible)
            {
                oExcelApp.Visible = false;
                bHideLater = true;
                NorvoNorCF.Get.ActivateMainWnd();
            }

            dynamic oNeonFormulaImpl = InterprocHelper.FindSpotlightObject(oComAddins, "SpotlightXL");

            // refresh POVs/subvars
            bool bInitAlertsState = oExcelApp.DisplayAlerts;
            try
            {
                // Alerts are off so Excel prompts cannot stall the refresh; the prior state saved
                // above is restored in finally.
                oExcelApp.DisplayAlerts = false;
                // The order matters here: formulas are loaded in embedded mode, the embedded
                // workbook is activated, then RefreshData receives both lists as JSON along with a
                // true flag.
                oNeonFormulaImpl.LoadNeonFormulasInEmbeddedMode();
                oOLEFormat.Object.Activate();
                oNeonFormulaImpl.RefreshData(JsonConvert.SerializeObject(listPOVs), JsonConvert.SerializeObject(listSubVars), true);
            }
            finally
            {
                // make sure Excel gets closed properly
                try
                {
                    if (NorvoNorCF.Get.OfficeAppType == OfficeApp.Word)
                    {
                        // In Word the shape is scaled to factor 1 relative to its original size,
                        // anchored top-left, before the workbook is closed.
                        oOLEFormat.Parent.ScaleHeight(1, MsoTriState.msoCTrue, MsoScaleFrom.msoScaleFromTopLeft);
                        oOLEFormat.Parent.ScaleWidth(1, MsoTriState.msoCTrue, MsoScaleFrom.msoScaleFromTopLeft);
                    }

                    // Closing with SaveChanges true writes the refreshed data back into the
                    // embedded object.
                    oOLEFormat.Object.Close(SaveChanges: true);

                    NumberFormatting.ComRelease(ref oNeonFormulaImpl);
                    NumberFormatting.ComRelease(ref oComAddins);

                    // Two collect-and-wait rounds let wrappers freed only by finalizers in the
                    // first round be collected in the second.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch (Exception exCleanup)
                {
                    // Cleanup errors are logged and swallowed, so the alert state and visibility
                    // below are still restored.
                    Logger.Log(exCleanup, LogLevel.Error);
                }

                oExcelApp.DisplayAlerts = bInitAlertsState;
                if (bUserControl && bHideLater)
                {
                    // Showing Excel again is queued on the current dispatcher and happens only if
                    // Excel is still hidden when the callback runs.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                    {
                        if (!oExcelApp.Visible)
                        {
                            oExcelApp.Visible = true;
                            NorvoNorCF.Get.ActivateMainWnd();
                        }
                    });
                }
            }
        }

        public static void EditEmbeddedXLS(dynamic oOLEFormat)
        {
            if (!CheckEmbeddedType(oOLEFormat))
            {
                return;
            }

            ProgressScope.UpdateSummary("Enabling SpotlightXL...");

            Excel.Workbook oEmbeddedWB = oOLEFormat.Object;
            Excel.Application oExcelApp = oEmbeddedWB.Application;
            Microsoft.Office.Core.COMAddIns oComAddins = oExcelApp.COMAddIns;
            dynamic oNeonFormulaImpl = InterprocHelper.FindSpotlightObject(oComAddins, "SpotlightXL");
            oNeonFormulaImpl.LoadNeonFormulasInEmbeddedMode();

            // Extra saved workbooks are closed first, so the queued step activates whichever
            // workbook is then active.
            TrimBlankWorkbooks(oEmbeddedWB, oExcelApp);

            // Releases and collection run inside the queued callback because that callback still
            // uses oExcelApp and the other references.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                oExcelApp.ActiveWorkbook.Activate();
                NativeMethods.SetForegroundWindow((IntPtr)oExcelApp.Hwnd);

                NumberFormatting.ComRelease(ref oNeonFormulaImpl);
                NumberFormatting.ComRelease(ref oEmbeddedWB);
                NumberFormatting.ComRelease(ref oComAddins);
                NumberFormatting.ComRelease(ref oExcelApp);

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            });
        }

        public static void InsertEmbeddedDoc()
        {
            // Both scopes wrap the dialog and the insertion and are disposed in reverse order,
            // whether or not the user confirms.
            using (new ExcelWindowSuppressor())
            using (new SpotlightLoader())
            {
                MsForms.OpenFileDialog diag = new MsForms.OpenFileDialog();
                // The filter comes from a resource format string filled with xlsx; FilterIndex 1
                // selects its first entry.
                diag.Filter = string.Format(Resources.Document_Download_File_Save, "xlsx");
                diag.FilterIndex = 1;
                diag.RestoreDirectory = true;
                if (diag.ShowDialog() == MsForms.DialogResult.OK)
                {
                    NorvoNorCF.Get.InsertEmbeddedDoc(diag.FileName);
                }
            }
        }

        public static void OpenFormulaManager(dynamic oOLEFormat, List<UiDataPoint> listPOVs, List<SubVarRun.SubVarRunInfo> listSubVars)
        {
            if (!CheckEmbeddedType(oOLEFormat))
            {
                return;
            }

            ProgressScope.UpdateSummary("Enabling SpotlightXL...");

            Excel.Workbook oEmbeddedWB = oOLEFormat.Object;
            Excel.Application oExcelApp = oEmbeddedWB.Application;
            dynamic oNeonFormulaImpl = InterprocHelper.FindSpotlightObject(oExcelApp.COMAddIns, "SpotlightXL");
            oNeonFormulaImpl.LoadNeonFormulasInEmbeddedMode();
            // Progress is hidden and window suppression stopped so Excel can be shown maximized
            // for the formula manager; both are switched back once the call returns.
            ProgressScope.Hide(true);
            ExcelWindowSuppressor.StopSuppression();
            TrimBlankWorkbooks(oEmbeddedWB, oExcelApp);
            oExcelApp.Visible = true;
            oExcelApp.WindowState = XlWindowState.xlMaximized;
            oEmbeddedWB.Activate();
            oNeonFormulaImpl.OpenFormulaManager(JsonConvert.SerializeObject(listPOVs), JsonConvert.SerializeObject(listSubVars));
            NorvoNorCF.Get.ActivateMainWnd();
            ProgressScope.Hide(false);
            ExcelWindowSuppressor.StartSuppression();

            // The cast to _Workbook picks the Close method over the same-named event on Workbook;
            // the workbook is closed without the explicit save flag used in refresh.
            ProgressScope.UpdateSummary("Updating Embedded Document...");
            ((Excel._Workbook)oEmbeddedWB).Close();
        }

        /// <summary>
        /// Acts only when Excel is not under user control. Each pass closes at most one saved
        /// workbook whose name differs from the embedded one, then rescans from index 1, since
        /// closing shifts the collection's indexes; workbooks with unsaved changes are never
        /// closed.
        /// </summary>
        private static void TrimBlankWorkbooks(Excel.Workbook oEmbeddedWB, Excel.Application oExcelApp)
        {
            if (!oExcelApp.UserControl)
            {
                int iWorkbookCount = oExcelApp.Workbooks.Count;
                while (oExcelApp.Workbooks.Count > 1)
                {
                    // Taken afresh at the start of each pass; the value assigned before the loop
                    // is only a starting value.
                    iWorkbookCount = oExcelApp.Workbooks.Count;
                    for (int i = 1; i <= oExcelApp.Workbooks.Count; ++i)
                    {
                        Excel.Workbook oWB = oExcelApp.Workbooks[i];
                        if (oWB.Name != oEmbeddedWB.Name && oWB.Saved)
                        {
                            ((Excel._Workbook)oWB).Close(false);
                            break;
                        }
                    }

                    // The count is compared with the count taken before this pass. If that
                    // pass closed nothing, for example when every other workbook has unsaved
                    // changes, the loop stops here instead of repeating.
                    if (iWorkbookCount == oExcelApp.Workbooks.Count)
                    {
                        break;
                    }
                }
            }
        }
    }
}
