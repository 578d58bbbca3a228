/*
 * Each member passes its arguments unchanged, defaults included, to the static method of the same
 * name in RangeProcessorExcel, ExcelRangeHelper or Worksheet2ContentBinding. Null or bad input is
 * therefore handled however that method handles it. The wrappers add no checks or state of their
 * own.
 */
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using ZenroRa.RangeProcessor;

namespace ZenroRa
{
    /// <summary>
    /// Extension forms of the range helpers, so callers can write oRange.GetRangeComment() and the
    /// like; each one forwards to its static version.
    /// </summary>
    public static class RangeProcessorExtensions
    {
        public static string GetRangeComment(this Range oRange) => RangeProcessorExcel.GetRangeComment(oRange);

        /// <summary>
        /// When the caller omits bClearOldComments, true is what gets passed on.
        /// </summary>
        public static void SetRangeComment(this Range oRange, string sComment, bool bClearOldComments = true) => RangeProcessorExcel.SetRangeComment(oRange, sComment, bClearOldComments);

        public static Range Rectangle2Range(this Worksheet oSheet, Rectangle rcRange) => ExcelRangeHelper.Rectangle2Range(oSheet, rcRange);

        public static Rectangle Range2Rectangle(this Range oRange) => ExcelRangeHelper.Range2Rectangle(oRange);

        /// <summary>
        /// bAlignWithA1 defaults to true and is forwarded as given.
        /// </summary>
        public static Range GetTrueUsedRange(this Worksheet oSheet, bool bAlignWithA1 = true) => ExcelRangeHelper.GetTrueUsedRange(oSheet, bAlignWithA1);

        public static void SetRangeNeonFormula(this Range oRange, NorvoNor.UiApi.UiDataPoint oNeonFormula, string sSaveData) => RangeProcessorExcel.SetRangeNeonFormula(oRange, oNeonFormula, sSaveData);

        public static string GetRangeNeonFormulaSetDataExpression(this Range oRange) => RangeProcessorExcel.GetRangeNeonFormulaSetDataExpression(oRange);

        public static void SetRangeNeonFormulaSetDataExpression(this Range oRange, string sSetData) => RangeProcessorExcel.SetRangeNeonFormulaSetDataExpression(oRange, sSetData);

        /// <summary>
        /// T must be a reference type; what comes back for a sheet without a binding is up to
        /// Worksheet2ContentBinding.GetBinding.
        /// </summary>
        public static T GetBinding<T>(this Worksheet oSheet) where T : class => Worksheet2ContentBinding.GetBinding<T>(oSheet);
    }
}
