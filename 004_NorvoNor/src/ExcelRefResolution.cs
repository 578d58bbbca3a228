/*
 * Resolves Excel cell references to text through the running Excel application and caches each
 * outcome by reference string, so a repeated reference never touches Excel again. Failures are
 * cached as well and keep answering with the invalid-reference text.
 */
using System;
using System.Collections.Generic;


using Excel = Microsoft.Office.Interop.Excel;

namespace NorvoNor
{
    public class ExcelRefResolution
    {
        private Dictionary<string, string> m_mapValues = new Dictionary<string, string>();

        public ExcelRefResolution()
        {
        }

        public bool Get(string sRef, out string sValue)
        {
            sValue = "";

            if (m_mapValues.ContainsKey(sRef))
            {
                sValue = m_mapValues[sRef] ?? NorvoNor.Properties.Resources.ExcelCellReference_Invalid;

                return m_mapValues[sRef] != null;
            }
            else
            {
                bool bSuccess = false;

                try
                {
                    // An unresolvable range lands in the catch, and so does an empty cell, because
                    // ToString on a null Value2 throws.
                    sValue = NeonGlobals.excelApplication.Range[sRef].Value2.ToString();

                    bSuccess = true;
                }
                catch
                {
                    sValue = NorvoNor.Properties.Resources.ExcelCellReference_Invalid;
                }
                finally
                {
                    // In finally so both the value and a failed reference (stored as null) are cached;
                    // a later hit returns false for a failed reference.
                    m_mapValues.Add(sRef, bSuccess ? sValue : null);
                }

                return bSuccess;
            }
        }
    }
}
