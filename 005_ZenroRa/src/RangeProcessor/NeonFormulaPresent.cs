
/*
 * Answers whether a worksheet's formulas contain a given delimiter text, using Excel's Find and
 * remembering each answer in a static map keyed by workbook and sheet name. Check consults the map
 * first, searches only while connected, and afterwards resets Excel's search settings. Reset drops
 * one key or the whole map, so the next Check searches again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Office.Interop.Excel;

using NorvoNor;

namespace ZenroRa.RangeProcessor
{
    public class NeonFormulaPresent
    {
        private static Dictionary<string, bool> m_mapSheet2FormulaPresent = new Dictionary<string, bool>();

        public static bool Check(Worksheet oSheet)
        {
            var sSheetKey = GetSheetKey(oSheet);

            if (m_mapSheet2FormulaPresent.ContainsKey(sSheetKey))
            {
                return m_mapSheet2FormulaPresent[sSheetKey];
            }

            bool bNeonFormulaPresent = false;

            // When offline the result stays false and nothing is stored, so a later call retries
            // the search.
            if (ServerConnectivity.IsConnected(false))
            {
                try
                {
                    bNeonFormulaPresent = IsExcelNeonFormulaPresentInSheet(oSheet, ZenroRa.RangeProcessor.RangeProcessorExcel.GetNeonExcelDefinitionDelimiter());
                }
                finally
                {
                    // This runs in finally so Excel's Find options are reset even if the search
                    // throws.
                    ZenroRa.RangeProcessor.NeonFormulaPresent.RestoreExcelDefaultSearchParams();
                }

                // Don't cache if no connectivity

                m_mapSheet2FormulaPresent[sSheetKey] = bNeonFormulaPresent;
            }

            return (bNeonFormulaPresent);
        }

        private static string GetSheetKey(Worksheet oSheet)
        {
            // For example, workbook Book1 and sheet Data give the key Book1_Data.
            return string.Format("{0}_{1}", oSheet.Parent.Name, oSheet.Name);
        }

        public static void Reset(Worksheet oSheet = null)
        {
            // A null argument clears every cached sheet.
            if (oSheet.NotNull())
            {
                var sSheetKey = GetSheetKey(oSheet);

                if (m_mapSheet2FormulaPresent.ContainsKey(sSheetKey))
                {
                    m_mapSheet2FormulaPresent.Remove(sSheetKey);
                }
            }
            else
            {
                m_mapSheet2FormulaPresent.Clear();
            }
        }

        private static bool IsExcelNeonFormulaPresentInSheet(_Worksheet oSheet, string sFormulaName)
        {
            // When the suppressor reports true, the search is skipped and false is returned, which
            // Check then caches.
            if (ExcelWindowSuppressor.SuppressExcelWnd() || oSheet.IsNull())
            {
                return false;
            }

            Range oCell = oSheet.Cells.Find(sFormulaName, Type.Missing, XlFindLookIn.xlFormulas, XlLookAt.xlPart, Type.Missing, XlSearchDirection.xlNext, false, false);

            return (oCell != null);
        }

        public static void RestoreExcelDefaultSearchParams()
        {
            if (ExcelWindowSuppressor.SuppressExcelWnd())
            {
                return;
            }

            // Excel remembers the last Find options, including the match-entire-cell choice, for
            // later searches. An empty search with part matching, by rows and case-insensitive
            // sets those options again.
            NeonGlobals.excelApplication.Cells.Find(
                    "",
                    NeonGlobals.excelApplication.ActiveCell,
                    XlFindLookIn.xlFormulas, XlLookAt.xlPart,
                    XlSearchOrder.xlByRows, XlSearchDirection.xlNext,
                    false, false);
        }
    }
}
