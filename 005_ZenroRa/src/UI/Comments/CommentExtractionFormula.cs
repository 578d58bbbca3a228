/*
 * Describes a cell formula that gathers comments from other cells, stores its settings as JSON
 * inside the formula text, and formats the cells that show the results. CommentExtractionFormula
 * keeps the formula's own cell address and a properties object. ToNeonFormula serializes the
 * properties with each reference wrapped in CELL("address",…), and FromNeonFormula strips that
 * wrapping and deserializes them back. GetRefs turns the chosen direction or explicit range into
 * cell labels; GetRefFormulas resolves those labels to data points, and Compare uses the same path
 * to match stored comment ids. CEHelper finds such formulas in a range and lays out the result
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using NorvoNor;
using ZenroRa.UI.Comments;

namespace ZenroRa.UI.Comments {
    /// <summary>
    /// With OptIn, only members marked JsonProperty are serialized; wrapText, displayUserAndDate
    /// and highlightedCommentsOnly are still written, but only inside m_oProperties.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommentExtractionFormula {
        /// <summary>
        /// The nested class has no OptIn, so Newtonsoft writes all its public fields; this is the
        /// object that ToNeonFormula emits and FromNeonFormula reads back.
        /// </summary>
        public class CommentExtractionProperties {
            public enum Type {
                Left,
                Right,
                Top, 
                Bottom,
                Range
            }

            /// <summary>
            /// Range is the default, which means GetRefs uses the explicit list in _refs rather
            /// than scanning from the formula cell.
            /// </summary>
            public Type _selection = Type.Range;
            public bool _lineBreaks;
            public bool _wrapText;
            /// <summary>
            /// GetRefs reads this list only when the selection is Range, but ToNeonFormula always
            /// writes it.
            /// </summary>
            public List<CommentExtractionReference> _refs = new List<CommentExtractionReference>();
            public bool _highlightedCommentsOnly; 
            public bool _displayUserAndDate;             
        }

        public class CommentExtractionReference {
            public string _ref;

            public CommentExtractionReference(string sReference) {
                _ref = sReference;
            }
        }

        [JsonProperty]
        string m_sCellAddress;

        [JsonProperty]
        CommentExtractionProperties m_oProperties = new CommentExtractionProperties();        
        
        [JsonProperty]
        public CommentExtractionProperties.Type Selection { 
            get { return m_oProperties._selection; }
            internal set { m_oProperties._selection = value; }
        }

        [JsonProperty]
        public bool lineBreaks { 
            get { return m_oProperties._lineBreaks; }
            internal set { m_oProperties._lineBreaks = value; }
        }

        /// <summary>
        /// Compact JSON of the properties with the cell address appended, so changing any setting
        /// or reference changes the Id; for a formula at B2 the string ends in "B2".
        /// </summary>
        [JsonProperty]
        public string Id {
            get {
                var oSettings = new JsonSerializerSettings();   // leave out null values
                oSettings.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.SerializeObject(m_oProperties, Formatting.None, oSettings) + m_sCellAddress;
            }
        }

        /// <summary>
        /// Filled only through SetCommentIds; Compare returns false while it is null or empty.
        /// </summary>
        [JsonProperty]
        List<string> m_listCommentIds;

        public bool wrapText {
            get { return m_oProperties._wrapText; }
            internal set { m_oProperties._wrapText = value; }
        }

        public bool displayUserAndDate {
            get { return m_oProperties._displayUserAndDate; }
            internal set { m_oProperties._displayUserAndDate = value; }
        }

        public bool highlightedCommentsOnly {
            get { return m_oProperties._highlightedCommentsOnly; }
            internal set { m_oProperties._highlightedCommentsOnly = value; }
        }

        /// <summary>
        /// Only the address is set here; every property starts at its field default, with an empty
        /// reference list.
        /// </summary>
        public CommentExtractionFormula(string sCellAddress) {
            m_sCellAddress = sCellAddress;
        }

        public void AddCellRef(string sCellRef) {
            m_oProperties._refs.Add(new CommentExtractionReference(sCellRef));
        }

        /// <summary>
        /// Works on the result of Clone so that the rewritten references go only into the output. A
        /// stored "A1" becomes CELL("address",A1) and is then passed through FormatValueAsCellRef
        /// before serialization.
        /// </summary>
        public string ToNeonFormula() {
            CommentExtractionProperties oWorkingSetOfProperties = m_oProperties.Clone();
            foreach (CommentExtractionReference oRef in oWorkingSetOfProperties._refs) {
                string sCellRef = oRef._ref;

                // we need to store the cell references as they may change due to insert/delete
                // so we wrap it up to make it dynamic
                sCellRef = m_sCellRefFormulaBeginning + sCellRef + m_sCellRefFormulaEnding;

                sCellRef = NeonFormulaManager.MemberData.FormatValueAsCellRef(sCellRef);
                oRef._ref = sCellRef;
            }

            // Indented output here, unlike the compact form used for Id.
            var oSettings = new JsonSerializerSettings();   // leave out null values to keep the JSON minimal
            oSettings.NullValueHandling = NullValueHandling.Ignore;
            string sJson = JsonConvert.SerializeObject(oWorkingSetOfProperties, Formatting.Indented, oSettings);

            return sJson;
        }
 
        /// <summary>
        /// These two pieces must match the text that FromNeonFormula strips; changing one without
        /// the other breaks the round trip.
        /// </summary>
        static string m_sCellRefFormulaBeginning = @"CELL(""address"",";
        static string m_sCellRefFormulaEnding = @")";

        /// <summary>
        /// Removes each marker together with the CELL wrapper, leaving plain references inside the
        /// JSON. Returns null if the JSON produces nothing or if anything throws, and the exception
        /// is logged only at debug level. The comment id list is not restored, so Compare fails
        /// until SetCommentIds is called.
        /// </summary>
        internal static CommentExtractionFormula FromNeonFormula(string sFormula, string sCellAddress) {
            try {
                sFormula = sFormula.Replace(ExcelShared.RangeProcessor.RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker + m_sCellRefFormulaBeginning, "");
                sFormula = sFormula.Replace(m_sCellRefFormulaEnding + ExcelShared.RangeProcessor.RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker, "");
                CommentExtractionProperties oProperties = JsonConvert.DeserializeObject<CommentExtractionProperties>(sFormula);
                if (oProperties.NotNull()) {
                    CommentExtractionFormula oCommentExtractionFormula = new CommentExtractionFormula(sCellAddress) {
                        m_oProperties = oProperties
                    };

                    return oCommentExtractionFormula;
                }
            } catch (Exception e) {
                Logger.Log(e, LogLevel.Debug);
            }
            
            return null;
        }

        /// <summary>
        /// Returns null when the storage has no data for this formula; otherwise returns the value
        /// the stored data exposes to Excel.
        /// </summary>
        internal object GetComments() {
            NeonFormulaDataStorage.CommentExtractionData data = NeonFormulaDataStorage.GetComments(this);
            if (data.NotNull()) {
                return data.GetExcelValue();
            }
            return null;
        }

        /// <summary>
        /// A fresh, empty data object that is not placed in storage.
        /// </summary>
        public NeonFormulaDataStorage.CommentExtractionData GetDefaultValue() {
            var oCommentExtractionData = new NeonFormulaDataStorage.CommentExtractionData();
            return oCommentExtractionData;
        }

        /// <summary>
        /// References whose cell has no data point are skipped, so the result can be shorter than
        /// GetRefs and can be empty.
        /// </summary>
        internal IEnumerable<System.Tuple<UiDataPoint, Range>> GetRefFormulas() {
            var oRefFormulas = new List<System.Tuple<UiDataPoint, Range>>();
            
            foreach (CommentExtractionReference oCommentExtractionRef in GetRefs()) {
                Range oTheRange = NeonGlobals.excelApplication.Range[oCommentExtractionRef._ref];
                UiDataPoint oCellDataPoint = UiDataPoint.GetSelectedCellDataPoint(oTheRange);
                if (oCellDataPoint.NotNull()) {
                    oRefFormulas.Add(new System.Tuple<UiDataPoint, Range>(oCellDataPoint, oTheRange));
                }
            }

            return oRefFormulas;
        }

        /// <summary>
        /// Returns cell labels on the formula's row or column. For a formula at C3 (row 3, column
        /// 3), Left gives A3 and B3, and Top gives C1 and C2. Right and Bottom run up to the column
        /// and row counts of the sheet's used range, so they are empty when the formula lies at or
        /// beyond those counts.
        /// </summary>
        internal IEnumerable<CommentExtractionReference> GetRefs() {
            // these are the cells that indicate the limits of the list of comments we want to process
            var oCommentExtractionFormulaCell =NeonGlobals.excelApplication.Range[m_sCellAddress];
            int iRow        = oCommentExtractionFormulaCell.Row;
            int iCol        = oCommentExtractionFormulaCell.Column;

            // locate the bottom and the right of the file - it will be the rightmost of where the data is
            Range oDataRange = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(oCommentExtractionFormulaCell.Parent, true);

            int iMaxRow     = oDataRange.Rows.Count;
            int iMaxCol     = oDataRange.Columns.Count;

            var oListOfRefs = new List<CommentExtractionReference>();
            switch (Selection) {
                case CommentExtractionProperties.Type.Range: {
                // This is the stored list itself, not a copy, so callers that change it also
                // change the properties.
                oListOfRefs = m_oProperties._refs;
                break;
                }
                case CommentExtractionProperties.Type.Left: {
                    for (int c = 1; c < iCol; ++c) {
                        oListOfRefs.Add(new CommentExtractionReference(RangeProcessorExcel.getCellLabel(iRow, c)));
                    }
                    break;
                }
                case CommentExtractionProperties.Type.Right: {
                    for (int c = iCol + 1; c <= iMaxCol; ++c) {
                        oListOfRefs.Add(new CommentExtractionReference(RangeProcessorExcel.getCellLabel(iRow, c)));
                    }
                    break;
                }
                case CommentExtractionProperties.Type.Top: {
                    for (int r = 1; r < iRow; ++r) {
                        oListOfRefs.Add(new CommentExtractionReference(RangeProcessorExcel.getCellLabel(r, iCol)));
                    }
                    break;
                }
                case CommentExtractionProperties.Type.Bottom: {
                    for (int r = iRow + 1; r <= iMaxRow; ++r) {
                        oListOfRefs.Add(new CommentExtractionReference(RangeProcessorExcel.getCellLabel(r, iCol)));
                    }
                    break;
                }
            }

            return oListOfRefs;
        }

        internal void SetCommentIds(List<string> commentIds) {
            m_listCommentIds = commentIds;
        }

        internal List<string> GetCommentIds() {
            return m_listCommentIds;
        }

        /// <summary>
        /// Two formulas match when their selection types are equal, the other formula's referenced
        /// cells yield, in the same order, the ids held here, and both flag settings are equal;
        /// wrapText and lineBreaks are ignored. For example, stored ids [a, b] against gathered ids
        /// [b, a] give false.
        /// </summary>
        internal bool Compare(CommentExtractionFormula oOtherFormula) {
            if (Selection != oOtherFormula.Selection) {
                return false;
            }

            // An empty own id list never matches, even against another empty one.
            if (m_listCommentIds.IsNull() || m_listCommentIds.Count == 0 || oOtherFormula.IsNull()) {
                return false;
            }

            List<string> oOtherCommentIds = new List<string>();            
            foreach (Tuple<UiDataPoint, Range> oRef in oOtherFormula.GetRefFormulas()) {
                NeonFormulaDataStorage.NeonFormulaData oNeonFormulaData = NeonFormulaDataStorage.LocateData(oRef.Item2, oRef.Item1);
                if (oNeonFormulaData.NotNull()) {
                    // Cells whose stored data has no "id" option, or an empty one, add nothing, so
                    // they do not count against a match.
                    string id = oNeonFormulaData.GetComments().GetOption<string>("id", "");
                    if (!string.IsNullOrEmpty(id)) {
                        oOtherCommentIds.Add(id);
                    }
                }
            }
            if (m_listCommentIds.SequenceEqual(oOtherCommentIds)
                && highlightedCommentsOnly == oOtherFormula.highlightedCommentsOnly
                && displayUserAndDate == oOtherFormula.displayUserAndDate) {
                return true;
            }
            return false;
        }

        internal void ClearCellRefs() {
            m_oProperties._refs.Clear();
        }
    }

    /// <summary>
    /// Pairs a parsed formula with the Excel cell that holds it, as returned by ListFormulas.
    /// </summary>
    public class CommentExtractionFormulaInfo {

        public CommentExtractionFormula m_oFormula;
        public Range m_rangeCell;
        public CommentExtractionFormulaInfo (CommentExtractionFormula oFormula, Range rangeCell) {
            m_oFormula = oFormula;
            m_rangeCell = rangeCell;
        }
    }

    public class CEHelper {
        /// <summary>
        /// With no range given, falls back to the current selection and widens it to the whole used
        /// range of that sheet. Returns an empty list when nothing is selected or when the sheet
        /// content type is anything other than NoNeonContent.
        /// </summary>
        public static List<CommentExtractionFormulaInfo> ListFormulas(Range oRange) {
            List<CommentExtractionFormulaInfo> oCECells = new List<CommentExtractionFormulaInfo>();
            Range oRangeSelected = oRange;
            if (oRangeSelected.IsNull()) {
                oRangeSelected = NeonGlobals.excelApplication.Selection as Range;
                if (oRangeSelected.IsNull()) {
                    return oCECells;
                }
                oRangeSelected = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(oRangeSelected.Parent);                
            }

            Worksheet2ContentBinding.WorksheetContentTypes contentType = Ribbon.GetNeonSheetContentType(null);
            if (contentType == Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent) {
                oCECells = CommonImplHelper.FindCEFormulasInEBR(oRangeSelected);
            }

            return oCECells;
        }

        /// <summary>
        /// Collects the cells that hold text into one combined range on the active sheet and
        /// applies alignment and wrapping to that range only; empty cells are left untouched.
        /// </summary>
        public static void FormatRange(Range rangeCells, bool bSetAlignment, bool bWrapText) {
            if (rangeCells.IsNull()) {
                return;
            }

            ExcelShared.RangeProcessor.ExcelRangeHelper helper = new ExcelShared.RangeProcessor.ExcelRangeHelper();
            Range oEntireRange = null;

            bool bColumnOrRowEmpty = true;
            foreach (Range ceCell in rangeCells) {
                // Only cells with non-empty text are added, so a range of blanks returns early
                // without any formatting.
                if (!string.IsNullOrEmpty((string)ceCell.Value2)) {
                    helper.AddRange(ceCell.Row, ceCell.Column);
                    bColumnOrRowEmpty = false;
                }
            }
            if (helper?.RangeRects.Count > 0) {
                oEntireRange  = helper.GetEntireRange(NeonGlobals.excelApplication.ActiveSheet);                
            }
            if (oEntireRange.IsNull()) {
                return;
            }

            // Top alignment keeps multi-line comment text readable when rows grow during auto-fit.
            if (bSetAlignment) {
                oEntireRange.VerticalAlignment = XlVAlign.xlVAlignTop;
                oEntireRange.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
            }

            // this must come last because auto-fit change the alignment of the cells
            if (bWrapText && !bColumnOrRowEmpty) {
                // Setting the width to 255, Excel's largest column width, before turning on
                // wrapping lets AutoFit size the columns from the full text and then grow the rows
                // to fit.
                oEntireRange.ColumnWidth = 255;
                oEntireRange.WrapText = true;
                oEntireRange.EntireColumn.AutoFit();
                oEntireRange.EntireRow.AutoFit();
            } else {
                // Wrapping is switched off explicitly, so a range that was wrapped earlier is
                // reset.
                oEntireRange.WrapText = false;
            }
        }
    }
}
