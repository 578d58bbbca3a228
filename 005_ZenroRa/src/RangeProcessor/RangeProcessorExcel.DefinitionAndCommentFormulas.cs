/*
 * Reads and writes the custom formulas this class keeps in Excel cells, where a definition sits
 * between two delimiter strings inside a call to a named function. Each reader takes the cell's
 * formula text and returns an empty string for a cell with no formula, a hidden formula or the
 * wrong function name. Otherwise it turns the single-quote encoding back into double quotes, swaps
 * the parameter cell-reference boundaries for the comment processor's markers, and returns the
 * trimmed text between the first and last delimiter. EncodeCommentFormula does the reverse, and
 * SetRangeCommentFormula writes its result into the cell, locks the cell and adds a dropdown.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using NorvoNor;
using ExcelShared;
using ExcelShared.RangeProcessor;
using ZenroRa.UI;
using ZenroRa.Hooks;
using ZenroRa.UI.Comments;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        /// <summary>
        /// Returns the definition of a data or metadata formula, or an empty string if the cell
        /// holds neither. bOldFormat is set to true first, and only the double-quote-encoding
        /// branch can change it.
        /// </summary>
        public static string GetRangeNeonFormulaDefinition(Range oRange, ref bool bOldFormat)
        {
            bOldFormat = true;

            // Initialize
            if (oRange.IsNull() || oRange.HasFormula == null || (!oRange.HasFormula) || oRange.FormulaHidden)
                return "";

            // Check if the range contains our formula
            string sNeonFormula = (string)oRange.Formula;
            if (!sNeonFormula.Contains(m_sNeonExcelDataFormula) &&
                 !sNeonFormula.Contains(m_sNeonExcelMetadataFormula))
                return "";

            // Undoes the quote encoding that the encoder applies when it writes a formula.
            sNeonFormula = sNeonFormula.Replace(m_sNeonExcelFormulaSingleQuoteEncoding, "\"");

            // With this setting on, the newer reference boundaries are rewritten first and then
            // the older ones. bOldFormat ends true only if older-style boundaries were found, so a
            // formula with only new-style boundaries gives false.
            if (NeonGlobals.IsEnableDoubleQuoteEncoding4EBR())
            {
                Substitute(ref sNeonFormula, "\"" + m_sNeonExcelParameterCellReferenceBeginnigNew, "\"" + RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker);
                Substitute(ref sNeonFormula, m_sNeonExcelParameterCellReferenceEndingNew + "\"", RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker + "\"");
                bool bSubstitution1 = Substitute(ref sNeonFormula, "\"" + m_sNeonExcelParameterCellReferenceBeginnig, "\"" + RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker);
                bool bSubstitution2 = Substitute(ref sNeonFormula, m_sNeonExcelParameterCellReferenceEnding + "\"", RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker + "\"");
                bOldFormat = (bSubstitution1 || bSubstitution2);
            }
            else
            {
                // Without the setting, only the older boundaries are rewritten and bOldFormat
                // stays true.
                sNeonFormula = sNeonFormula.Replace("\"" + m_sNeonExcelParameterCellReferenceBeginnig, "\"" + RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker);
                sNeonFormula = sNeonFormula.Replace(m_sNeonExcelParameterCellReferenceEnding + "\"", RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker + "\"");
            }

            // Retrieve the formula out of the neon formula
            if (!sNeonFormula.Contains(m_sNeonExcelDefinitionDelimiter))
                return "";
            // iStart points just past the first delimiter and iEnd at the last one, so the
            // delimiter is expected at least twice; the text between the two is kept.
            int iStart = sNeonFormula.IndexOf(m_sNeonExcelDefinitionDelimiter) + m_sNeonExcelDefinitionDelimiter.Length;
            int iEnd = sNeonFormula.LastIndexOf(m_sNeonExcelDefinitionDelimiter);
            sNeonFormula = sNeonFormula.Substring(iStart, iEnd - iStart);
            sNeonFormula = sNeonFormula.TrimAll();
            return sNeonFormula;
        }


        /// <summary>
        /// Uses the same extraction as the data reader, but for comment formulas and their own
        /// delimiter. Only the older reference boundaries are rewritten, and no format flag is
        /// reported.
        /// </summary>
        public static string GetRangeCommentFormulaDefinition(Range oRange)
        {
            // Initialize
            if (oRange.IsNull() || oRange.HasFormula == null || (!oRange.HasFormula) || oRange.FormulaHidden)
                return "";

            // Check if the range contains our formula
            string sNeonFormula = (string)oRange.Formula;
            if (!sNeonFormula.Contains(m_sNeonExcelCommentFormula))
                return "";

            sNeonFormula = sNeonFormula.Replace(m_sNeonExcelFormulaSingleQuoteEncoding, "\"");
            sNeonFormula = sNeonFormula.Replace("\"" + m_sNeonExcelParameterCellReferenceBeginnig, "\"" + RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker);
            sNeonFormula = sNeonFormula.Replace(m_sNeonExcelParameterCellReferenceEnding + "\"", RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker + "\"");

            // Retrieve the formula out of the neon formula
            if (!sNeonFormula.Contains(m_sNeonExcelCommentDefinitionDelimiter))
                return "";
            int iStart = sNeonFormula.IndexOf(m_sNeonExcelCommentDefinitionDelimiter) + m_sNeonExcelCommentDefinitionDelimiter.Length;
            int iEnd = sNeonFormula.LastIndexOf(m_sNeonExcelCommentDefinitionDelimiter);
            sNeonFormula = sNeonFormula.Substring(iStart, iEnd - iStart);
            sNeonFormula = sNeonFormula.TrimAll();
            return sNeonFormula;
        }


        /// <summary>
        /// An out-of-memory failure shows the user a message. Any other exception is logged and not
        /// rethrown, so the caller cannot tell whether the cell was changed.
        /// </summary>
        public static void SetRangeCommentFormula(Range oRange, CommentExtractionFormula oNeonFormula)
        {
            // Initialize
            try
            {
                string sNeonFormula = EncodeCommentFormula(oRange, oNeonFormula, true);

                // Excel formulas start with '='
                if (sNeonFormula.First() != '=')
                    sNeonFormula = "=" + sNeonFormula;

                oRange.Formula = sNeonFormula;

                // Remove cell validation, otherwise we cannot lock it.
                oRange.Validation.Delete();
                // If the cell belongs to a merged area of more than one cell, the whole area is
                // locked rather than just this cell.
                Range oMergedArea = oRange.MergeArea;
                if (oMergedArea.Count > 1)
                    oMergedArea.Locked = true;
                else
                    oRange.Locked = true;

                // Tags the cell's dropdown with the comment-formula ID, which marks it as holding
                // a comment formula.
                SetCellDropdown(oRange, DisplayMemberDialog.m_sNeonCommentFormulaID);
            }
            catch (OutOfMemoryException)
            {
                UserNotification.ShowMessage("You can only select up to 78 cells.", null, false);
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
            }
        }


        /// <summary>
        /// Builds text of the form =NAME("&lt;delim&gt;definition&lt;delim&gt;"), with the comment
        /// formula's function as NAME. The definition is wrapped in the CRLF delimiter on both
        /// sides, its quotes are encoded, and its boundary markers are restored to reference
        /// boundaries.
        /// </summary>
        public static string EncodeCommentFormula(Range oRange, CommentExtractionFormula oNeonFormula, bool bMergeWithExistingFormula)
        {
            // Convert formula to Excel format
            string sNeonFormula = oNeonFormula.ToNeonFormula();
            sNeonFormula = string.Format("{0}{1}{0}", m_sNeonExcelCommentDefinitionDelimiterCRLF, sNeonFormula);

            // Replace string doubleQuote with the equilivalent internal encoding (non string doubleQuote)
            string sDoubleQuoteEncoding = "81944B32-72C4-4A04-AB63-B236D86B4CBB";
            // Escaped quotes are parked under a placeholder, every remaining quote becomes the
            // single-quote encoding, and then the placeholder becomes a plain quote. So \" in the
            // definition ends up as ", while a bare " is encoded and later turned back into " by
            // the readers.
            sNeonFormula = sNeonFormula.Replace("\\\"", sDoubleQuoteEncoding);
            sNeonFormula = sNeonFormula.Replace("\"", m_sNeonExcelFormulaSingleQuoteEncoding);
            sNeonFormula = sNeonFormula.Replace(sDoubleQuoteEncoding, "\"");

            // Reverses the marker swap that the readers perform, so reading a formula back gives
            // the markers again.
            sNeonFormula = sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker, m_sNeonExcelParameterCellReferenceBeginnig);
            sNeonFormula = sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker, m_sNeonExcelParameterCellReferenceEnding);

            // Finally - construct the new formula
            string sFormula = string.Format("={0}(\"{1}\")", m_sNeonExcelCommentFormula, sNeonFormula).Trim();
            if (string.IsNullOrWhiteSpace(sFormula))
                throw new Exception("SetRangeNeonFormula() - sNeonFormula is empty");
            return sFormula;
        }


        /// <summary>
        /// Replaces every occurrence of sOld and reports whether there was one; when it returns
        /// false, sSource is left as it was.
        /// </summary>
        public static bool Substitute(ref string sSource, string sOld, string sNew)
        {
            if (sSource.Contains(sOld))
            {
                sSource = sSource.Replace(sOld, sNew);
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns the SetData argument of a data formula: the text from just after the first "("
        /// that follows the function name, up to the first delimiter.
        /// </summary>
        public static string GetRangeNeonFormulaSetDataExpression(Range oRange)
        {
            // Initialize
            if (oRange.IsNull() || (!oRange.HasFormula))
                return "";

            // Check if the range contains our formula
            string sNeonFormula = (string)oRange.Formula;
            if (!sNeonFormula.Contains(m_sNeonExcelDataFormula))
                return "";
            sNeonFormula = sNeonFormula.Replace(m_sNeonExcelFormulaSingleQuoteEncoding, "\"");

            // Retrieve the formula out of the neon formula
            if (!sNeonFormula.Contains(m_sNeonExcelDefinitionDelimiter))
                return "";
            int iFormulaTagPosition = sNeonFormula.IndexOf(m_sNeonExcelDataFormula);
            int iStart = sNeonFormula.IndexOf("(", iFormulaTagPosition) + 1;
            int iEnd = sNeonFormula.IndexOf(m_sNeonExcelDefinitionDelimiter);
            // For example, if the text between "(" and the delimiter is "x", " then cutting at the
            // last comma leaves "x".
            sNeonFormula = sNeonFormula.Substring(iStart, iEnd - iStart);

            // Remove the formula part, leaving the SetData parameter only.
            sNeonFormula = sNeonFormula.Truncate(sNeonFormula.LastIndexOf(","));
            sNeonFormula = sNeonFormula.TrimAll();
            // An argument that is just an empty string literal is returned as an empty string
            // instead of two quote characters.
            if (sNeonFormula == "\"\"")
                sNeonFormula = "";
            return sNeonFormula;
        }


        /// <summary>
        /// Writes the cell's own definition back with sSetData as its SetData expression; a blank
        /// sSetData keeps the expression the cell already has.
        /// </summary>
        public static void SetRangeNeonFormulaSetDataExpression(Range oRange, string sSetData)
        {
            SetRangeNeonFormula(oRange, NorvoNor.UiApi.UiDataPoint.FromNeonFormula(GetRangeNeonFormulaDefinition(oRange)), sSetData);
        }
    }
}
