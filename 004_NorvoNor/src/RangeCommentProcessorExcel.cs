using System;
using Microsoft.Office.Interop.Excel;

namespace ExcelShared.RangeProcessor
{
    /// <summary>
    /// NEON Excel object definitions are kept as cell comments; cell references inside them are
    /// enclosed in the [& and &] markers.
    /// </summary>
    public class RangeCommentProcessorExcel
    {
        public static string m_sNeonExcelParameterCellReferenceBeginnigMarker = "[&";
        public static string m_sNeonExcelParameterCellReferenceEndingMarker = "&]";

        /// <summary>
        /// Returns the range's comment, or "" when it has none.
        /// </summary>
        public static string GetRangeComment(Range oRange)
        {
            string sComment = "";

            if (oRange != null && oRange.Comment != null)
            {
                sComment = oRange.Comment.Text();
            }

            return sComment;
        }

        public static void SetRangeComment(Range oRange, string sComment, bool bClearOldComments = true)
        {
            // Excel rejects comments of 32767 characters or more.
            if (sComment.Length >= Int16.MaxValue)
            {
                throw new System.Exception("SetRangeComment() - cell comment maximum number of characters is exceeded");
            }

            if (bClearOldComments && oRange.Comment != null)
            {
                oRange.ClearComments();
            }

            oRange.AddComment(sComment);
        }
    }
}
