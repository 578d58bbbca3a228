/*
 * Finds the first CUBEVALUE or CUBEMEMBER call in a cell formula and splits its arguments into a
 * connection and member texts. The call is then rewritten in place as an encoded formula built
 * from a UiDataPoint. IsMDXFormula parses a cell and returns an MDXFormula holding the call's
 * character positions, and Convert2EBR later uses those positions to replace the call.
 * ExtractDimMember and SplitDimMember turn each argument into a dimension and a member, following
 * cell references when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.Excel;

namespace ZenroRa.RangeProcessor
{


    using NorvoNor;

    using UiApi;

    public partial class RangeProcessorExcel
    {

    }

    public class MDXFormula
    {
        /// <summary>
        /// True for CUBEVALUE and false for CUBEMEMBER; this choice decides the start marker and
        /// the UiDataPoint type.
        /// </summary>
        private bool m_bCubeValue = true;
        private List<string> m_listMetadata;
        private Range m_oCell;
        /// <summary>
        /// m_iStart is the marker's offset in the formula. m_iEnd is the first ')' after the
        /// marker, not a matched parenthesis.
        /// </summary>
        private int m_iStart = -1;
        private int m_iEnd = -1;
        private string m_sConnection;
        private bool m_bIF_THEN_ELSE_Present = false;
        public const string m_sCubeValue = "CUBEVALUE(";
        public const string m_sCubeMember = "CUBEMEMBER(";

        public MDXFormula()
        { }

        public MDXFormula(Range oCell, bool bCubeValue, string sConnection, List<string> listMetadata, int iStart, int iEnd, bool bIF_THEN_ELSE_Present)
        {
            this.m_oCell = oCell;
            this.m_bCubeValue = bCubeValue;
            this.m_sConnection = sConnection;
            this.m_listMetadata = listMetadata;
            this.m_iStart = iStart;
            this.m_iEnd = iEnd;
            this.m_bIF_THEN_ELSE_Present = bIF_THEN_ELSE_Present;
        }

        /// <summary>
        /// Returns true only when a ')' follows the first marker and the arguments give a
        /// connection plus at least one member. On every other path oCubeValue stays null.
        /// </summary>
        public static bool IsMDXFormula(Range oCell, out MDXFormula oCubeValue, bool bCubeValue, bool bDetectIF_THEN_ELSE_Condition)
        {
            oCubeValue = null;
            if (oCell.IsNull())
            {
                return false;
            }
            string s = oCell.Formula;

            bool isIF_THEN_ELSE = false;

            string StartMarker = (bCubeValue ? MDXFormula.m_sCubeValue: MDXFormula.m_sCubeMember);
            string EndMarker = ")";

            // look for prefix

            int iStart = s.IndexOf(StartMarker, StringComparison.OrdinalIgnoreCase);

            if (0 <= iStart)
            {
                int iScanValue = iStart + StartMarker.Length;

                int iIndex = s.IndexOf(EndMarker, iScanValue, StringComparison.OrdinalIgnoreCase);

                // IndexOf returns -1 when no ')' follows the marker, so this test fails.
                if (iStart < iIndex)
                {
                    // Trim spaces and then the double-quotes
                    // and filter out empty members
                    // Split the string by comma

                    var arr = s.Substring(iScanValue, iIndex - 1 - iScanValue + 1).Trim().Split(
                            new string[] { "," },
                            StringSplitOptions.RemoveEmptyEntries
                    );
                    string sConnection = "";

                    List<string> listMetadata = new List<string>();

                    // For "Sales","[Region].[East]",B3 each comma-separated piece is trimmed of
                    // spaces and quotes. Sales becomes the connection, and [Region].[East] and B3
                    // become metadata.
                    foreach (string item in arr)
                    {
                        string sMetadata = item.Trim();

                        sMetadata = sMetadata.Trim(new char[] { '\"'});

                        if (!string.IsNullOrWhiteSpace(sMetadata))
                        {
                            if (string.IsNullOrWhiteSpace(sConnection))
                            {
                                sConnection = sMetadata;
                            }
                            else
                            {
                                listMetadata.Add(sMetadata);
                            }
                        }
                    }

                    if (sConnection.Length > 0 && listMetadata.Count > 0)
                    {
                        if (bDetectIF_THEN_ELSE_Condition)
                        {
                            string sFormula = oCell.Formula;

                            sFormula = sFormula.Trim();

                            // The call is flagged only when the formula starts with =IF and the
                            // same marker appears again after the first ')', as in
                            // =IF(A1>2,CUBEVALUE(...),CUBEVALUE(...)).
                            if (sFormula.StartsWith("=IF", StringComparison.OrdinalIgnoreCase)
                                            && 0 <= sFormula.IndexOf(StartMarker, iIndex, StringComparison.OrdinalIgnoreCase)
                                            && iIndex < sFormula.IndexOf(StartMarker, iIndex, StringComparison.OrdinalIgnoreCase)
                                )
                            {
                                isIF_THEN_ELSE = true;
                            }
                        }

                        oCubeValue = new MDXFormula(oCell, bCubeValue, sConnection, listMetadata, iStart, iIndex, isIF_THEN_ELSE);

                        return true;
                    }
                }
            }

            return false;
        }
        public string ConnString 
        { 
            get { return this.m_sConnection; }
        }

        /// <summary>
        /// Member texts that fail ExtractDimMember are skipped. If the encoded text leaves the
        /// formula unchanged, neither the formula nor the dropdown is written.
        /// </summary>
        internal void Convert2EBR(string sModel, ExcelRefResolution oCellRefResolver, Dictionary<string, NeonFormulaManager.DistinctDimensionMembersMap> mapModelDimensionsResolver, bool bFillMissingDimensions, bool bSimplifyIF_THEN_ELSE_Formula)
        {
            string sOriginalFormula = this.m_oCell.Formula;

            UiDataPoint oUiDataPoint = new UiDataPoint();

            oUiDataPoint.model = sModel;

            oUiDataPoint.SetType(this.m_bCubeValue ? UiDataPoint.Type.DataPoint : UiDataPoint.Type.Member);

            oUiDataPoint.display = UiDataPoint.GetDisplayString(true);
            oUiDataPoint.targetDisplay = UiDataPoint.GetDisplayString(false);

            foreach (string sMDXMetadata in this.m_listMetadata)
            {
                string sDim;
                string sMemberRef;
                bool bCellRef = false;

                if (ExtractDimMember(sMDXMetadata, out sDim, out sMemberRef, out bCellRef, oCellRefResolver))
                {
                    if (bCellRef)
                    {
                        sMemberRef = NeonFormulaManager.MemberData.FormatValueAsCellRef(sMemberRef);
                    }

                    oUiDataPoint.members.Add(sDim, sMemberRef);
                }
            }

            if (this.m_bCubeValue && bFillMissingDimensions)
            {
                // Only CUBEVALUE calls are filled. The Dictionary indexer throws if sModel has no
                // entry.
                foreach (var oneDimInfo in mapModelDimensionsResolver[sModel].Values)
                {
                    string sDimName = oneDimInfo.m_sName;

                    // Each dimension's first member must exist, and its member-only current value
                    // becomes the default for a dimension the formula does not name.
                    string sDimContext = oneDimInfo.m_arMembers[0].GetCurrentValue(NorvoNor.UiApi.MemberFilter.MemberDisplayOptions.MemberOnly);

                    if (!oUiDataPoint.members.ContainsKey(sDimName))
                    {
                        oUiDataPoint.members.Add(sDimName, sDimContext);
                    }
                }
            }

            string sNeonFormula = RangeProcessorExcel.EncodeNeonFormula(m_oCell, oUiDataPoint, "", false);

            // Remove the '=' sign
            sNeonFormula = sNeonFormula.Trim(new char[] { ' ', '=' });

            bool bFormulaChanged = false;

            // With an IF holding two cube calls, the whole formula, condition included, is
            // replaced by the one encoded formula.
            if (bSimplifyIF_THEN_ELSE_Formula && this.m_bIF_THEN_ELSE_Present)
            {
                // if (x > 2) CUBEVALUE else CUBEVALUE end if

                sOriginalFormula = "=" + sNeonFormula;

                bFormulaChanged = true;
            }
            else
            {
                // In =CUBEVALUE("C","[R].[E]") the span from m_iStart 1 to m_iEnd 24 is the whole
                // call. Substitute replaces that span with the encoded text.
                var sCubeOperStr = sOriginalFormula.Substring(this.m_iStart, this.m_iEnd - this.m_iStart + 1);
                bFormulaChanged = RangeProcessorExcel.Substitute(ref sOriginalFormula, sCubeOperStr, sNeonFormula);
            }

            if (bFormulaChanged)
            {
                this.m_oCell.Formula = sOriginalFormula;

                RangeProcessorExcel.SetCellDropdown(this.m_oCell, DisplayMemberDialog.m_sNeonDataFormulaID);
            }

            return;
        }
        public static bool ExtractDimMember(string sMDXMetadata, out string sDim, out string sMember, out bool bCellRef, ExcelRefResolution oCellRefResolver)
        {
            // First try to treat the metadata as dimension.member

            sDim = "";
            sMember = "";
            bCellRef = false;

            if (string.IsNullOrWhiteSpace(sMDXMetadata))
            {
                return false;
            }

            // Text that is not dim.member is treated as a cell reference, with any leading '+'
            // removed. The member becomes the reference text itself. The dimension comes from the
            // referenced cell's first CUBEMEMBER argument, or else from the resolved value.
            if (!SplitDimMember(sMDXMetadata, out sDim, out sMember))
            {
                // Could be a cell reference as it doesn't have a dim.member reference

                // Strip the "+" in case we have a union

                sMDXMetadata = sMDXMetadata.TrimStart(new char[] { '+' });

                string MemberRef = "";

                if (oCellRefResolver.Get(sMDXMetadata, out MemberRef))
                {
                    bCellRef = true;

                    // MemberRef could be another formula

                    MDXFormula oCubeValue = null;

                    if (MDXFormula.IsMDXFormula(NeonGlobals.excelApplication.Range[sMDXMetadata, Type.Missing], out oCubeValue, false, false))
                    {
                        SplitDimMember(oCubeValue.m_listMetadata[0], out sDim, out sMember);
                    }
                    else
                    {
                        SplitDimMember(MemberRef, out sDim, out sMember);
                    }

                    sMember = sMDXMetadata;
                }
            }

            return (sDim.Length > 0 && sMember.Length > 0);
        }

        /// <summary>
        /// Succeeds only when splitting on '.' gives exactly two non-empty pieces. For
        /// [Region].[East], sDim is Region and sMember keeps the whole text. [A].[B].[C] or B3
        /// returns false.
        /// </summary>
        public static bool SplitDimMember(string sMDXMetadata, out string sDim, out string sMember)
        {
            // First try to treat the metadata as dimension.member

            sDim = "";
            sMember = "";

            var arr = sMDXMetadata.Split(
                    new string[] { "." },
                    StringSplitOptions.RemoveEmptyEntries
            ).ToList();
            if (arr.Count == 2)
            {
                sDim = TrimPart(arr[0]);
                sMember = sMDXMetadata;
            }

            return (sDim.Length > 0 && sMember.Length > 0);
        }

        private static string TrimPart(string sPart)
        {
            // Strips spaces and square brackets from both ends only.
            return sPart.Trim(new char[] { ' ', '[', ']' });
        }
    }
}
