/*
 * Formats raw cell values with Excel number-format strings by calling WorksheetFunction.Text on a
 * separately created Excel instance, and picks a display colour from bracketed colour names in the
 * format's sections. A NumberFormatting scope acquires the shared static Excel instance when it
 * starts and turns off its screen updating, events and alerts. When the scope ends it restores
 * those settings and releases the WorksheetFunction, but it keeps the Application until OnShutdown
 * quits it. ShowNumberFormatDialog lets the user choose a format in Excel's Format Number dialog
 * on a temporary workbook, then applies it to each selected data point inside one scope.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using NorvoNor.Hooks;
using NorvoNor.Properties;
using DataType = NorvoNor.UiApi.UiDataPoint.Type;
using DataPoint = NorvoNor.NeonFormulaInfo;

namespace NorvoNor.Helpers
{
    /// <summary>
    /// The iRefCount override stores the count in the static m_iRefCount, so all instances share
    /// one count for the static Excel objects.
    /// </summary>
    public class NumberFormatting : ScopedLifetimeBase
    {
        /// <summary>
        /// These are shared by every instance. m_oExcelApp outlives scopes, while
        /// m_oWorksheetFunction is re-read per scope and released at scope end.
        /// </summary>
        private static Application m_oExcelApp;
        private static WorksheetFunction m_oWorksheetFunction;
        private static int m_iRefCount;

        public NumberFormatting()
        {
            Increment_CallFromDerivedCtor();
        }

        /// <summary>
        /// FinalReleaseComObject drops the runtime wrapper's whole reference count, then the
        /// caller's variable is set to default through ref so the released wrapper cannot be used
        /// again.
        /// </summary>
        public static void ComRelease<T>(ref T o)
        {
            if (o.NotNull())
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o);
                o = default;
            }
        }

        /// <summary>
        /// These hold the Excel settings found at scope start so that OnScopeEnd can put them back.
        /// They default to true in case a scope ends before they are read.
        /// </summary>
        private bool m_bExcelApp_ScreenUpdating = true;
        private bool m_bExcelApp_EnableEvents = true;
        private bool m_bExcelApp_DisplayAlerts = true;

        protected override void OnScopeStart()
        {
            PrepareExcelInstance();

            // Each value is saved before it is overwritten. Reversing the order would make
            // OnScopeEnd restore false instead of the earlier setting.
            m_bExcelApp_ScreenUpdating = m_oExcelApp.ScreenUpdating;
            m_oExcelApp.ScreenUpdating = false;
            m_bExcelApp_EnableEvents = m_oExcelApp.EnableEvents;
            m_oExcelApp.EnableEvents = false;
            m_bExcelApp_DisplayAlerts = m_oExcelApp.DisplayAlerts;
            m_oExcelApp.DisplayAlerts = false;
        }

        /// <summary>
        /// There is one retry: on failure the cached Application is dropped so that a fresh
        /// instance is created. A second failure propagates to the caller.
        /// </summary>
        private static void PrepareExcelInstance()
        {
            try
            {
                TryPrepareExcelInstance();
            }
            catch (Exception oEx)
            {
                Logger.Log(oEx, LogLevel.Error);
                m_oExcelApp = null;
                TryPrepareExcelInstance();
            }
        }

        private static void TryPrepareExcelInstance()
        {
            if (m_oExcelApp.IsNull())
            {
                m_oExcelApp = InterprocHelper.CreateExcelInstance();
            }
            // This is re-read on every scope start because OnScopeEnd releases it.
            m_oWorksheetFunction = m_oExcelApp.WorksheetFunction;
        }

        protected override void OnScopeEnd()
        {
            m_oExcelApp.ScreenUpdating = m_bExcelApp_ScreenUpdating;
            m_oExcelApp.EnableEvents = m_bExcelApp_EnableEvents;
            m_oExcelApp.DisplayAlerts = m_bExcelApp_DisplayAlerts;

            // Only the WorksheetFunction is released here; the Application stays cached for the
            // next scope.
            ComRelease(ref m_oWorksheetFunction);

            // The first collect queues finalizers for unreachable COM wrappers, the wait runs
            // them, and the second pass collects what they freed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Errors are logged rather than thrown.
        /// </summary>
        public static void OnShutdown()
        {
            try
            {
                if (m_oExcelApp.NotNull())
                {
                    m_oExcelApp.Quit();
                    ComRelease(ref m_oExcelApp);

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception oEx)
            {
                Logger.Log(oEx, LogLevel.Error);
            }
        }

        /// <summary>
        /// This returns true when a non-blank format and a WorksheetFunction are both available,
        /// even if sValue is not numeric; in that case only the text-section colour applies.
        /// Otherwise the value falls back to FormatAsDouble(2) and the method returns false.
        /// Example: "-3" with "0.00;[Red]-0.00" becomes the Excel text for -3 with colour Red and
        /// flag true.
        /// </summary>
        public static bool Format(ref string sValue, string sNumberFormat, out bool bColorFormatting, out Color clrValue)
        {
            bColorFormatting = false;
            clrValue = Color.Empty;

            if (!String.IsNullOrWhiteSpace(sNumberFormat) && m_oWorksheetFunction.NotNull())
            {
                bool bIsNumber = false;
                double dNum = 0;
                if (Double.TryParse(sValue, out dNum))
                {
                    sValue = m_oWorksheetFunction.Text(dNum, sNumberFormat);
                    bIsNumber = true;
                }

                bColorFormatting = ExtractColor(bIsNumber, dNum, sNumberFormat, out clrValue);
                return true;
            }

            sValue = sValue.FormatAsDouble(2);
            return false;
        }

        /// <summary>
        /// Sections follow Excel's order: positive;negative;zero;text. The returned flag means any
        /// section names a colour, not that the chosen one does. For example, 5 with "0;[Red]-0"
        /// gives Color.Empty but returns true.
        /// </summary>
        private static bool ExtractColor(bool bIsNumber, double dValue, string sNumberFormat, out Color clrValue)
        {
            clrValue = Color.Empty;

            List<string> oParts = sNumberFormat.Split(';').ToList();
            List<Color> oColorParts = new List<Color>();
            // This pads to four entries with Color.Empty, so indexes 0 to 3 are valid for formats
            // with fewer sections.
            for (int i = 0 ; i < 4 ; ++i)
            {
                Color clrPart = Color.Empty;
                if (oParts.Count >= i + 1)
                {
                    clrPart = ExtractFormatColor(oParts[i]);
                }
                oColorParts.Add(clrPart);
            }

            if (!bIsNumber)
            {
                //Text color
                clrValue = oColorParts[3];
            }
            else if (dValue > 0)
            {
                //Positive color
                clrValue = oColorParts[0];
            }
            else if (dValue < 0)
            {
                //Negative color
                clrValue = oColorParts[1];
            }
            else if (dValue == 0)
            {
                //Zero color
                clrValue = oColorParts[2];
            }

            int iFoundColor = oColorParts.FindIndex(clrPart => clrPart != Color.Empty);
            return iFoundColor >= 0;
        }

        /// <summary>
        /// This uses the first '[' and the first ']' in the section, only when the ']' comes after
        /// the '['. The text between them goes to Color.FromName, so "[Blue]0" yields Color.Blue.
        /// </summary>
        private static Color ExtractFormatColor(string sFormat)
        {
            int iColorStart = sFormat.IndexOf('[');
            int iColorEnd = sFormat.IndexOf(']');
            if (iColorStart >= 0 && iColorEnd > iColorStart)
            {
                return Color.FromName(sFormat.Substring(iColorStart + 1, iColorEnd - iColorStart - 1));
            }
            return Color.Empty;
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount = value; }

        /// <summary>
        /// The first data point seeds the dialog with its format and value. Lookup errors are
        /// logged and treated as an empty selection.
        /// </summary>
        public static void ShowNumberFormatDialog()
        {
            bool bIsCurRange = false;
            List<DataPoint> lstDataPoints = new List<DataPoint>();
            try
            {
                lstDataPoints = NorvoNorCF.Get.ListNeonFormulas(NorvoNorCF.Get.Selection, DataType.DataPoint, out bIsCurRange);
            }
            catch (Exception oEx)
            {
                Logger.Log(oEx, LogLevel.Error);
            }
            if (lstDataPoints.Count == 0)
            {
                UserNotification.ShowMessage(Resources.OpenInExcel_SelectFormulaCell);
                return;
            }
            DataPoint oSelectedFormula = lstDataPoints[0];
            string sNumberFormat = NorvoNorCF.Get.GetFormulaNumberFormat(oSelectedFormula.Range);
            string sValue = NorvoNorCF.Get.GetFormulaUnformattedValue(oSelectedFormula.Range);
            if (String.IsNullOrWhiteSpace(sValue))
            {
                sValue = NorvoNorCF.Get.GetFormulaValue(oSelectedFormula.Range);
            }

            if (ShowNumberFormatDialog(ref sNumberFormat, sValue))
            {
                // A single scope wraps the loop, so the shared Excel instance is prepared once for
                // all data points.
                using (NumberFormatting oNF = new NumberFormatting())
                {
                    foreach (DataPoint oDP in lstDataPoints)
                    {
                        NorvoNorCF.Get.SetFormulaNumberFormat(oDP.Range, sNumberFormat);

                        string sUnformattedValue = NorvoNorCF.Get.GetFormulaUnformattedValue(oDP.Range);
                        if (String.IsNullOrWhiteSpace(sUnformattedValue))
                        {
                            sUnformattedValue = NorvoNorCF.Get.GetFormulaValue(oDP.Range);
                        }

                        bool bColorFormatting = false;
                        Color clrValue = Color.Empty;
                        // The return value is ignored, so when Excel formatting is unavailable the
                        // value is written as FormatAsDouble(2) output.
                        Format(ref sUnformattedValue, sNumberFormat, out bColorFormatting, out clrValue);

                        NorvoNorCF.Get.SetFormulaValue(oDP.Range, sUnformattedValue, oDP.NeonFormula.GetFormulaType());
                        // A colour is applied only when some section names one; otherwise the
                        // cell's current colour is left as it is.
                        if (bColorFormatting)
                        {
                            NorvoNorCF.Get.SetFormulaValueColor(oDP.Range, clrValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This opens its own Excel instance, separate from the shared one, with one retry. It
        /// returns true only when the user confirms the dialog, and then reads the chosen format
        /// back from A1.
        /// </summary>
        public static bool ShowNumberFormatDialog(ref string sNumberFormat, string sValue)
        {
            bool bChanged = false;
            Application oExcel = null;
            using (new ProgressScope(true, "Opening Number Format...", false))
            {
                try
                {
                    oExcel = InterprocHelper.CreateExcelInstance();
                }
                catch (Exception oEx)
                {
                    Logger.Log(oEx, LogLevel.Error);
                    oExcel = InterprocHelper.CreateExcelInstance();
                }
            }

            oExcel.Visible = false;
            oExcel.DisplayAlerts = false;
            oExcel.EnableEvents = false;
            oExcel.ScreenUpdating = false;
            // The hidden instance's window is brought to the foreground so that its dialog appears
            // in front.
            NativeMethods.SetForegroundWindow((IntPtr)oExcel.Hwnd);
            Workbooks oWorkbooks = oExcel.Workbooks;
            Workbook oWorkbook = oWorkbooks.Add();
            Worksheet oWorksheet = oWorkbook.ActiveSheet;
            Range oCells = oWorksheet.Cells;
            Range oCell = oCells[1, 1];
            oCell.NumberFormat = sNumberFormat;
            oCell.Value = sValue;

            const XlBuiltInDialog xlBuiltInDialog = XlBuiltInDialog.xlDialogFormatNumber;
            if (oExcel.Dialogs[xlBuiltInDialog].Show() == true)
            {
                sNumberFormat = oCell.NumberFormat;
                bChanged = true;
            }
            // COM objects are released from the innermost outward. The workbook is closed without
            // saving before its wrapper is released, and Excel is quit before the Application
            // wrapper is released.
            ComRelease(ref oCell);
            ComRelease(ref oCells);
            ComRelease(ref oWorksheet);
            oWorkbook.Close(false);
            ComRelease(ref oWorkbook);
            ComRelease(ref oWorkbooks);
            oExcel.Quit();
            ComRelease(ref oExcel);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return bChanged;
        }
    }
}
