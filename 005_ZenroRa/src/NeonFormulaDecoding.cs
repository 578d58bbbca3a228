using NorvoNor;
using NorvoNor.UiApi;

namespace ZenroRa
{
    /// <summary>
    /// Checks on data points decoded from stored NEON formulas.
    /// </summary>
    public static class NeonFormulaDecoding
    {
        /// <summary>
        /// True when the data point holds no formula to write: it is missing, or, with
        /// bEmptyModelIsNull, it names no model. Such entries are logged so a skipped cell can be
        /// traced.
        /// </summary>
        public static bool CheckNullFormula(UiDataPoint oDataPoint, bool bEmptyModelIsNull)
        {
            if (oDataPoint.IsNull() || (bEmptyModelIsNull && string.IsNullOrEmpty(oDataPoint.model)))
            {
                Logger.Log("CheckNullFormula() - formula decoded as null", LogLevel.Warning);
                return true;
            }
            return false;
        }
    }
}
