/*
 * Records Excel cell formatting as keyed row maps and writes such formatting back to ranges.
 * CaptureRangeFormat walks a range row by row and reads font, indent, color, number format,
 * border, merge, size and alignment properties. It fills three parallel lists that the caller
 * owns: a format type constant, a value string, and one boolean per row that marks the rows
 * carrying that value. setExcelFormat is the writing side: it applies one format type and value to
 * a range. SetRangeFormat and SetCommonRangesFormat turn '0'/'1' cell maps or rectangle lists into
 * ranges for it. Indent and border values are encoded during capture in the same form
 * setExcelFormat decodes.
 */
using ExcelShared.RangeProcessor;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using ZenroRa.ReportDesignApi;
using NorvoNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using ZenroRa;

namespace ZenroRa.RangeProcessor
{
    /// <summary>
    /// Every member is static except valuesToArray, decodeString and encodeString, and those three
    /// read no instance state.
    /// </summary>
    class RangeProcessorCommon
    {
        public const string HOST_OBJECTTYPE_ROWFORMAT = "RowFormat";
        public const string HOST_OBJECTTYPE_CELLFORMAT = "CellFormat";
        public const string HOST_APPLICATION_NOTSELECTED = "Not Selected";

        /// <summary>
        /// These are the format type keys that CaptureRangeFormat writes into formatKey and that
        /// setExcelFormat switches on. A key with no case in that switch, such as chartcell or
        /// image, is ignored when formatting is applied, because the switch has no default branch.
        /// </summary>
        public const string FORMATCELL_BOLD_VALUE = "boldcell";
        public const string FORMATCELL_ITALIC_VALUE = "italiccell";
        public const string FORMATCELL_HIDDEN_VALUE = "hiddencell";
        public const string FORMATCELL_UNDERLINE_VALUE = "underlinecell";
        public const string FORMATCELL_INDENT_VALUE = "indentcell";
        public const string FORMATCELL_FONTCOLOR_VALUE = "fontcolorcell";
        public const string FORMATCELL_FONTSIZE_VALUE = "fontsizecell";
        public const string FORMATCELL_BKCOLOR_VALUE = "bkcolorcell";
        public const string FORMATCELL_NUMBERFORMAT_VALUE = "numberformatcell";
        public const string FORMATCELL_TEXTFORMAT_VALUE = "textformatcell";
        public const string FORMATCELL_NAMERANGE_VALUE = "namerangecell";
        public const string FORMATCELL_UNLOCK_VALUE = "unlockcell";
        public const string FORMATCELL_BORDER_LEFT_VALUE = "bordercell_left";
        public const string FORMATCELL_BORDER_RIGHT_VALUE = "bordercell_right";
        public const string FORMATCELL_BORDER_TOP_VALUE = "bordercell_top";
        public const string FORMATCELL_BORDER_BOTTOM_VALUE = "bordercell_bottom";
        public const string FORMATCELL_COLUMNWIDTH_VALUE = "columnwidthcell";
        public const string FORMATCELL_ROWHEIGTH_VALUE = "rowheigthcell";
        public const string FORMATCELL_ALIGN_VALUE = "aligncell";
        public const string FORMATCELL_MERGECELL_VALUE = "mergecell";
        public const string FORMATCELL_CHARTCELL_VALUE = "chartcell";
        public const string FORMATCELL_IMAGE_VALUE = "image";
        public const string FORMATCELL_READ_ONLY = "read_only";
        public const string FORMATCELL_HYPERLINK_VALUE = "hyperlinkcell";
        public const string FORMATCELL_FREEZEPANE = "freezepane";

        /// <summary>
        /// These are default values. CaptureRangeFormat passes them when it reads a cell property
        /// and skips recording any property equal to its default, so only non-default formatting
        /// produces map entries. They are static but not readonly, so assigning one changes both
        /// the fallback and the skip test.
        /// </summary>
        public static string FORMATCELL_NUMBERFORMAT_GENERAL = "General";
        public static int FORMATCELL_BORDER_NONE = Convert.ToInt32(XlLineStyle.xlLineStyleNone);
        public static int FORMATCELL_INDENT_NONE = 0;
        public static int FORMATCELL_UNDERLINE_NONE = Convert.ToInt32(XlUnderlineStyle.xlUnderlineStyleNone);
        public static int FORMATCELL_FONTCOLOR_NONE = 0;
        public static int FORMATCELL_BKCOLOR_NONE = 16777215;
        /// <summary>
        /// The capture compares doubles for exact equality, so a width counts as the default only
        /// when it is exactly 8.43.
        /// </summary>
        public static double FORMATCELL_COLUMNWIDTH_NONE = 8.43;
        public static double FORMATCELL_COLUMNWIDTH_DEFAULT = 18;
        public static double FORMATCELL_FONTSIZE_NONE = 11;
        public static double FORMATCELL_HEIGHT_NONE = 15;
        public static int FORMATCELL_ALIGN_NONE = Convert.ToInt32(XlHAlign.xlHAlignGeneral);
        public static int FORMATCELL_ALIGN_RIGHT = Convert.ToInt32(XlHAlign.xlHAlignRight);
        public static int FORMATCELL_ALIGN_CENTER = Convert.ToInt32(XlHAlign.xlHAlignCenter);
        public static int FORMATCELL_ALIGN_LEFT = Convert.ToInt32(XlHAlign.xlHAlignLeft);
        public static int FORMATCELL_UNDERLINE_SINGLE = Convert.ToInt32(XlUnderlineStyle.xlUnderlineStyleSingle);
        public static int FORMATCELL_UNDERLINE_DOUBLE = Convert.ToInt32(XlUnderlineStyle.xlUnderlineStyleDouble);


        //BorderProps
        [JsonObject(MemberSerialization.OptIn)]
        public class __BorderProps
        {
            /// <summary>
            /// Holds the style of one border edge. Only the three [JsonProperty] fields are
            /// serialized, and during capture the JSON text is used as the value key, so edges with
            /// equal color, style and weight share one key.
            /// </summary>
            [JsonProperty] public double color;

            [JsonProperty] public int lineStyle;

            [JsonProperty] public int weight;

            public string ToJSON()
            {
                return JsonConvert.SerializeObject(this);
            }

            /// <summary>
            /// SetBorder uses this to read back the value strings that ToJSON produced during
            /// capture.
            /// </summary>
            public static __BorderProps FromJSON(string sBorderProps)
            {
                return JsonConvert.DeserializeObject<__BorderProps>(sBorderProps);
            }
        }

        /// <summary>
        /// Applies one format to a block of cells that starts at (row, column) and is columnCount
        /// cells wide. formatMap holds one character per cell in row-major order, and '1' marks a
        /// cell that gets the format. If the map contains no '0' and its length is a whole number
        /// of rows, one call formats the entire rectangle. Otherwise each '1' cell is formatted on
        /// its own.
        /// </summary>
        public static void SetRangeFormat(string formatType, string formatMap,String formatValue, int row, int column, int columnCount, Worksheet excelSheet)
        {
            int iColIdx = 0;
            int iRowIdx = 0;
            string label = null;

            // Any character other than '0' keeps the block path open, but the per-cell path below
            // formats only cells marked '1'.
            bool bApplyToColumn = true;
            for (int i = 0; i < formatMap.Length; i++)
            {
                if (formatMap[i] == '0')
                {
                    bApplyToColumn = false;
                    break;
                }
            }

            // Integer division detects a partial last row. Example: a length of 5 with columnCount
            // 3 gives 5/3*3 = 3, which is not 5, so each cell is formatted separately. columnCount
            // must be above zero because it is the divisor.
            if (formatMap.Length / columnCount * columnCount != formatMap.Length)
            {
                bApplyToColumn = false;
            }

            String startLabel = null;
            String endLabel = null;
            for (int i=0; i<formatMap.Length;i++)
            {

                // iColIdx advances on every character and wraps at columnCount, which moves
                // iRowIdx down one row. Example with columnCount 2: i=0 is (row,col), i=1 is
                // (row,col+1), i=2 is (row+1,col).
                label = getCellLabel(row + iRowIdx, column + iColIdx);
                // The first label seeds both ends, so a map of one character yields a single-cell
                // range.
                if (i == 0)
                {
                    startLabel = label;
                    endLabel = label;
                }
                else if (i == (formatMap.Length -1))
                {
                    endLabel = label;
                }


                if (!bApplyToColumn && formatMap[i] == '1')
                {
                    // Example: map "1101" with columnCount 2 formats (row,col), (row,col+1) and
                    // (row+1,col+1), and skips (row+1,col).
                    RangeProcessorCommon.setExcelFormat(formatType, label, label,formatValue, excelSheet);
                }

                iColIdx += 1;
                if (iColIdx == columnCount)
                {
                    iRowIdx += 1;
                    iColIdx = 0;
                }
            }
            if (bApplyToColumn)
            {
                // Example: map "111111" with columnCount 3 makes one call covering (row,column)
                // through (row+1,column+2).
                setExcelFormat(formatType, startLabel, endLabel, formatValue, excelSheet);
            }
        }
        #region _BorderProps
        /// <summary>
        /// Reads the LineStyle, Weight and Color values of the chosen edge from the COM Border into
        /// the int, int and double fields.
        /// </summary>
        public static __BorderProps GetCellBorderProps(Range oCellRange, XlBordersIndex eBorderIndex) {

            __BorderProps oRV = new __BorderProps();

            Border oBorder = oCellRange.Borders[eBorderIndex];

            oRV.lineStyle = oBorder.LineStyle;
            oRV.weight = oBorder.Weight;
            oRV.color = oBorder.Color;

            return oRV;
        }

        /// <summary>
        /// Does the reverse of GetCellBorderProps: it writes style, then weight, then color to the
        /// chosen edge of oRange.
        /// </summary>
        public static void SetRangeBorderProps (Range oRange, XlBordersIndex eBorderIndex, __BorderProps oBorderProps)
        {

            Border oBorder = oRange.Borders[eBorderIndex];

            oBorder.LineStyle = oBorderProps.lineStyle;
            oBorder.Weight = oBorderProps.weight;
            oBorder.Color = oBorderProps.color;

        }
        #endregion _BorderProps
        #region CaptureAndPublishRelatedCode
        /// <summary>
        /// Captures the formatting of excelRange into the caller's formatKey, formatValue and
        /// formatMap lists, appending to them. For each property, a local Key list holds the
        /// distinct values seen, and a matching Map holds one boolean per processed row for each
        /// value. Every row either records its value through setRowFormat or pads all existing maps
        /// of that property with false. That keeps each map's length equal to the number of rows
        /// processed, so index i always means row offset i. iTopMost and iLeftMost decide which
        /// rows and columns also capture top and left borders.
        /// </summary>
        public static void CaptureRangeFormat(int iLeftMost, int iTopMost, Microsoft.Office.Interop.Excel.Range excelRange, List<String> formatKey, List<String> formatValue, List<List<Boolean>> formatMap)
        {
            // The bold and italic maps get one entry for every row regardless of value. The flags
            // below only decide whether the maps are emitted.
            List<Boolean> formatMapBold = new List<Boolean>();
            List<Boolean> formatMapItalic = new List<Boolean>();
            Boolean bold = false;
            Boolean italic = false;

            List<string> mergeKey = new List<string>();
            List<List<Boolean>> mergeMap = new List<List<Boolean>>();

            List<string> borderBottomKey = new List<string>();
            List<List<Boolean>> borderBottomMap = new List<List<Boolean>>();

            List<string> borderTopKey = new List<string>();
            List<List<Boolean>> borderTopMap = new List<List<Boolean>>();

            List<string> borderLeftKey = new List<string>();
            List<List<Boolean>> borderLeftMap = new List<List<Boolean>>();

            List<string> borderRightKey = new List<string>();
            List<List<Boolean>> borderRightMap = new List<List<Boolean>>();

            List<string> numberFormatKey = new List<string>();
            List<List<Boolean>> numberFormatMap = new List<List<Boolean>>();

            List<string> indentKey = new List<string>();
            List<List<Boolean>> indentMap = new List<List<Boolean>>();

            List<string> underlineKey = new List<string>();
            List<List<Boolean>> underlineMap = new List<List<Boolean>>();

            List<string> fontKey = new List<string>();
            List<List<Boolean>> fontMap = new List<List<Boolean>>();

            List<string> interiorKey = new List<string>();
            List<List<Boolean>> interiorMap = new List<List<Boolean>>();

            List<string> columnWidthKey = new List<string>();
            List<List<Boolean>> columnWidthMap = new List<List<Boolean>>();

            List<string> fontSizeKey = new List<string>();
            List<List<Boolean>> fontSizeMap = new List<List<Boolean>>();

            List<string> rowHeightKey = new List<string>();
            List<List<Boolean>> rowHeightMap = new List<List<Boolean>>();

            List<string> horizontalAlignKey = new List<string>();
            List<List<Boolean>> horizontalAlignMap = new List<List<Boolean>>();

            Range EachCell;

            int currentExcelColumn;
            int currentExcelRow;

            // The outline level of the range's columns is read once. It is used only to skip zero
            // widths in grouped columns.
            int columnOutlineLevel = (int)excelRange.EntireColumn.OutlineLevel;

            int rowsCount = excelRange.Rows.Count;


            for (int i = 0; i < rowsCount; i++)
            {
                // Only the cell in the first column of each row is read, so map index i is the row
                // offset inside excelRange.
                EachCell = excelRange.Cells[i + 1, 1];

                currentExcelRow = EachCell.Row;
                currentExcelColumn = EachCell.Column;

                int rowOutlineLevel = (int)EachCell.EntireRow.OutlineLevel;


                // Each fallback passed here is the same constant that the checks below compare
                // against. A cell whose property reads as that default is therefore treated as
                // unformatted.
                Boolean bCellBold = (NeonExtensions.GetDynamicValueCheckType<bool, bool>(EachCell.Font.Bold, false));
                Boolean bCellItalic = (NeonExtensions.GetDynamicValueCheckType<bool, bool>(EachCell.Font.Italic, false));
                int bUnderline = (NeonExtensions.GetDynamicValueCheckType<int, int>(EachCell.Font.Underline, FORMATCELL_UNDERLINE_NONE));
                int iIntent = (NeonExtensions.GetDynamicValueCheckType<int, int>(EachCell.IndentLevel, FORMATCELL_INDENT_NONE));
                int iFontColor = (NeonExtensions.GetDynamicValueCheckType<double, int>(EachCell.Font.Color, FORMATCELL_FONTCOLOR_NONE));
                int iColor = (NeonExtensions.GetDynamicValueCheckType<double, int>(EachCell.Interior.Color, FORMATCELL_BKCOLOR_NONE));
                string sNumberFormat = (NeonExtensions.GetDynamicValueCheckType<string, string>(EachCell.NumberFormat, FORMATCELL_NUMBERFORMAT_GENERAL));
                __BorderProps oBorderProps_Bottom = GetCellBorderProps(EachCell, XlBordersIndex.xlEdgeBottom);
                __BorderProps oBorderProps_Right = GetCellBorderProps(EachCell, XlBordersIndex.xlEdgeRight);
                // The top and left edges are read only on the row equal to iTopMost and the column
                // equal to iLeftMost. Elsewhere they stay null, and SetBorderFormat records null
                // as false.
                __BorderProps oBorderProps_Top = null;
                __BorderProps oBorderProps_Left = null;

                if (currentExcelRow == iTopMost)
                {
                    oBorderProps_Top = GetCellBorderProps(EachCell, XlBordersIndex.xlEdgeTop);
                }
                if (currentExcelColumn == iLeftMost)
                {
                    oBorderProps_Left = GetCellBorderProps(EachCell, XlBordersIndex.xlEdgeLeft);
                }

                SetBorderFormat(borderBottomKey, borderBottomMap, i, oBorderProps_Bottom);
                SetBorderFormat(borderTopKey, borderTopMap, i, oBorderProps_Top);
                SetBorderFormat(borderLeftKey, borderLeftMap, i, oBorderProps_Left); 
                SetBorderFormat(borderRightKey, borderRightMap, i, oBorderProps_Right);

                

                XlLineStyle.xlLineStyleNone.ToString();




                Range mergeArea = EachCell.MergeArea;
                Boolean bMergeStart = false;
                // A cell counts as a merge start only if its merge area has more than one cell and
                // its A1 address equals that area's top-left address. The other cells of the merge
                // receive only false padding.
                if (mergeArea.Count > 1)
                {
                    Range rangeStart = mergeArea[1, 1];
                    if (!rangeStart.IsNull() && rangeStart.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing) == EachCell.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing))
                    {
                        bMergeStart = true;
                    }
                }



               



                Double oColumnWidth = (NeonExtensions.GetDynamicValueCheckType<double, double>(EachCell.ColumnWidth, FORMATCELL_COLUMNWIDTH_NONE));
                Double oFontSize = (NeonExtensions.GetDynamicValueCheckType<double, double>(EachCell.Font.Size, FORMATCELL_FONTSIZE_NONE));
                Double oRowHeight = (NeonExtensions.GetDynamicValueCheckType<double, double>(EachCell.RowHeight, FORMATCELL_HEIGHT_NONE));
                int iHorizontalAlign = (NeonExtensions.GetDynamicValueCheckType<int, int>(EachCell.HorizontalAlignment, FORMATCELL_ALIGN_NONE));



                if (bCellBold)
                {
                    formatMapBold.Add(true);
                    bold = true;
                }
                else
                {
                    formatMapBold.Add(false);
                }
                if (bCellItalic)
                {
                    formatMapItalic.Add(true);
                    italic = true;
                }
                else
                {
                    formatMapItalic.Add(false);
                }
                if (bMergeStart)
                {
                    System.Drawing.Rectangle mergeRect = ExcelRangeHelper.Range2Rectangle(mergeArea);
                    // The key is the merge area's rectangle serialized to JSON, so each separate
                    // merge area becomes its own key with a single true row.
                    setRowFormat(mergeKey, mergeMap, JsonConvert.SerializeObject(mergeRect), i);

                }
                else if (mergeMap.Count > 0)
                {
                    for (int ii = 0; ii < mergeMap.Count; ii++)
                    {
                        mergeMap[ii].Add(false);
                    }

                }
                if (iIntent != FORMATCELL_INDENT_NONE)
                {
                    // The indent is stored one below Excel's IndentLevel, and setExcelFormat adds
                    // the one back. Example: IndentLevel 3 is stored as "2" and applied again as
                    // 3.
                    setRowFormat(indentKey, indentMap, (iIntent -1).ToString(), i);

                }
                else if (indentMap.Count > 0)
                {
                    for (int ii = 0; ii < indentMap.Count; ii++)
                    {
                        indentMap[ii].Add(false);
                    }

                }
                #region Underline
                if (bUnderline != FORMATCELL_UNDERLINE_NONE)
                {
                    // A double underline is captured as "double". Every other style that is not
                    // none is captured as "single".
                    if (bUnderline == FORMATCELL_UNDERLINE_DOUBLE)
                    {
                        setRowFormat(underlineKey, underlineMap, "double", i);
                    }
                    else
                    {
                        setRowFormat(underlineKey, underlineMap, "single", i);
                    }

                }
                else if (underlineMap.Count > 0)
                {
                    for (int ii = 0; ii < underlineMap.Count; ii++)
                    {
                        underlineMap[ii].Add(false);
                    }

                }
                #endregion Underline
                #region NumberFormat
                // Null, the text format "@" and General in any letter case are not recorded.
                if (sNumberFormat != null && sNumberFormat != "@" && !sNumberFormat.Equals(FORMATCELL_NUMBERFORMAT_GENERAL, StringComparison.CurrentCultureIgnoreCase))
                {
                    setRowFormat(numberFormatKey, numberFormatMap, sNumberFormat, i);
                }
                else if (numberFormatMap.Count > 0)
                {
                    for (int ii = 0; ii < numberFormatMap.Count; ii++)
                    {
                        numberFormatMap[ii].Add(false);
                    }
                }

                #endregion NumberFormat
                #region FONTCOLOR
                if (iFontColor != FORMATCELL_FONTCOLOR_NONE)
                {
                    // Colors are stored as decimal integer strings, which setExcelFormat parses
                    // with Convert.ToInt32.
                    setRowFormat(fontKey, fontMap, iFontColor.ToString(), i);

                }
                else if (fontMap.Count > 0)
                {
                    for (int ii = 0; ii < fontMap.Count; ii++)
                    {
                        fontMap[ii].Add(false);
                    }

                }
                #endregion FONTCOLOR
                #region BKColor
                if (iColor != FORMATCELL_BKCOLOR_NONE)
                {
                    setRowFormat(interiorKey, interiorMap, iColor.ToString(), i);

                }
                else if (interiorMap.Count > 0)
                {
                    for (int ii = 0; ii < interiorMap.Count; ii++)
                    {
                        interiorMap[ii].Add(false);
                    }

                }
                #endregion BKColor
                #region ColumnWidth
                if (oColumnWidth != FORMATCELL_COLUMNWIDTH_NONE
                    && (
                        oColumnWidth != 0 ||  columnOutlineLevel <= 1 /*if column is a grouped column with width of zero, we want to skip capturing it.*/
                       )
                   ) //If ColumnWidth is 0, hide column, and set format, or don't set format if ColumnWidth wont be reset
                {
                    // Example: width 0 in a column with outline level 2 is skipped, while width 0
                    // at outline level 1 is recorded as "0" and applied again as zero width.
                    setRowFormat(columnWidthKey, columnWidthMap, oColumnWidth.ToString(), i);
                }
                else if (columnWidthMap.Count > 0)
                {
                    for (int ii = 0; ii < columnWidthMap.Count; ii++)
                    {
                        columnWidthMap[ii].Add(false);
                    }
                }
                #endregion ColumnWidth
                #region FontSize
                if (oFontSize != FORMATCELL_FONTSIZE_NONE)
                {
                    setRowFormat(fontSizeKey, fontSizeMap, oFontSize.ToString(), i);

                }
                else if (fontSizeMap.Count > 0)
                {
                    for (int ii = 0; ii < fontSizeMap.Count; ii++)
                    {
                        fontSizeMap[ii].Add(false);
                    }

                }
                #endregion FontSize
                #region RowHeight
                if (oRowHeight != FORMATCELL_HEIGHT_NONE && (
                        oRowHeight != 0 || rowOutlineLevel <= 1 
                    )) //If RowHeight is 0, hide row, and set format, or don't set format if RowHeight wont be reset
                {
                    // This follows the same rule as column width but uses this row's own outline
                    // level. A zero height in a row at level 2 or deeper is not recorded.
                    setRowFormat(rowHeightKey, rowHeightMap, oRowHeight.ToString(), i);

                }
                else if (rowHeightMap.Count > 0)
                {
                    for (int ii = 0; ii < rowHeightMap.Count; ii++)
                    {
                        rowHeightMap[ii].Add(false);
                    }

                }
                #endregion RowHeight
                #region HorizontalAlignment
                if (iHorizontalAlign != FORMATCELL_ALIGN_NONE)
                {
                    // Right and center keep their names. Any other alignment that is not General,
                    // such as justify, is captured as "left".
                    if (iHorizontalAlign == FORMATCELL_ALIGN_RIGHT)
                    {
                        setRowFormat(horizontalAlignKey, horizontalAlignMap, "right", i);
                    }
                    else if (iHorizontalAlign == FORMATCELL_ALIGN_CENTER)
                    {
                        setRowFormat(horizontalAlignKey, horizontalAlignMap, "center", i);
                    }
                    else
                    {
                        setRowFormat(horizontalAlignKey, horizontalAlignMap, "left", i);
                    }
                }
                else if (horizontalAlignMap.Count > 0)
                {
                    for (int ii = 0; ii < horizontalAlignMap.Count; ii++)
                    {
                        horizontalAlignMap[ii].Add(false);
                    }
                }
                #endregion HorizontalAlignment

            }
            #region SaveResults
            //Save Bold and Italic first
            if (bold)
            {
                // Bold and italic carry a null value because setExcelFormat does not read
                // formatValue for these keys.
                formatKey.Add(FORMATCELL_BOLD_VALUE);
                formatValue.Add(null);
                formatMap.Add(formatMapBold);

            }
            if (italic)
            {
                formatKey.Add(FORMATCELL_ITALIC_VALUE);
                formatValue.Add(null);
                formatMap.Add(formatMapItalic);

            }
            //Mergecells MUST come before border layout info
            for (int i = 0; i < mergeKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_MERGECELL_VALUE);
                formatValue.Add(mergeKey[i]);
                formatMap.Add(mergeMap[i]);
            }
            // AddFormat appends every captured value of one border side with its row map, just
            // like the inline loops that follow.
            AddFormat(FORMATCELL_BORDER_BOTTOM_VALUE, formatKey, formatValue, formatMap, borderBottomKey, borderBottomMap);
            AddFormat(FORMATCELL_BORDER_TOP_VALUE, formatKey, formatValue, formatMap, borderTopKey, borderTopMap);
            AddFormat(FORMATCELL_BORDER_LEFT_VALUE, formatKey, formatValue, formatMap, borderLeftKey, borderLeftMap);
            AddFormat(FORMATCELL_BORDER_RIGHT_VALUE, formatKey, formatValue, formatMap, borderRightKey, borderRightMap);
            //numberFormatting, ColumnWidth and RowHeight after border
            for (int i = 0; i < numberFormatKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_NUMBERFORMAT_VALUE);
                formatValue.Add(numberFormatKey[i]);
                formatMap.Add(numberFormatMap[i]);
            }
            // A format type can appear several times, once for each distinct captured value, and
            // each occurrence carries its own row map.
            for (int i = 0; i < indentKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_INDENT_VALUE);
                formatValue.Add(indentKey[i]);
                formatMap.Add(indentMap[i]);
            }
            for (int i = 0; i < underlineKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_UNDERLINE_VALUE);
                formatValue.Add(underlineKey[i]);
                formatMap.Add(underlineMap[i]);
            }
            for (int i = 0; i < fontKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_FONTCOLOR_VALUE);
                formatValue.Add(fontKey[i]);
                formatMap.Add(fontMap[i]);
            }
            for (int i = 0; i < interiorKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_BKCOLOR_VALUE);
                formatValue.Add(interiorKey[i]);
                formatMap.Add(interiorMap[i]);
            }
            for (int i = 0; i < columnWidthKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_COLUMNWIDTH_VALUE);
                formatValue.Add(columnWidthKey[i]);
                formatMap.Add(columnWidthMap[i]);
            }
            for (int i = 0; i < fontSizeKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_FONTSIZE_VALUE);
                formatValue.Add(fontSizeKey[i]);
                formatMap.Add(fontSizeMap[i]);
            }
            for (int i = 0; i < rowHeightKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_ROWHEIGTH_VALUE);
                formatValue.Add(rowHeightKey[i]);
                formatMap.Add(rowHeightMap[i]);
            }
            for (int i = 0; i < horizontalAlignKey.Count; i++)
            {
                formatKey.Add(FORMATCELL_ALIGN_VALUE);
                formatValue.Add(horizontalAlignKey[i]);
                formatMap.Add(horizontalAlignMap[i]);
            }
            #endregion SaveResults
            

        }
        /// <summary>
        /// Records one border edge for row iRow. A null edge or a none line style pads every
        /// existing map with false. Otherwise the edge's JSON becomes the value key.
        /// </summary>
        private static void SetBorderFormat(List<string> borderKey, List<List<Boolean>> borderMap, int iRow, __BorderProps oBorderProps)
        {
            if (!oBorderProps.IsNull() && oBorderProps.lineStyle != FORMATCELL_BORDER_NONE)
            {
                setRowFormat(borderKey, borderMap, oBorderProps.ToJSON(), iRow);
            }
            else
            {
                SetFalse(borderMap);
            }
        }
        /// <summary>
        /// Appends each entry of sourceKey under the single type sFormatKey, keeping sourceMap
        /// aligned by index.
        /// </summary>
        private static void AddFormat(string sFormatKey, List<string> formatKey, List<string> formatValue, List<List<Boolean>> formatMap, List<string> sourceKey, List<List<Boolean>> sourceMap)
        {
            for (int i = 0; i < sourceKey.Count; i++)
            {
                formatKey.Add(sFormatKey);
                formatValue.Add(sourceKey[i]);
                formatMap.Add(sourceMap[i]);
            }
        }
        /// <summary>
        /// Appends one false to every map, as the inline padding loops do. It does nothing on an
        /// empty list, because setRowFormat later pre-pads any new map.
        /// </summary>
        private static void SetFalse(List<List<Boolean>> mapCells)
        {
            mapCells.ForEach(oItem => oItem.Add(false));
        }
        #endregion CaptureAndPublishRelatedCode
        #region FormattingFunctions
        /// <summary>
        /// Builds the range from two A1 labels. Passing the same label twice targets one cell.
        /// </summary>
        public static void setExcelFormat(string formatType, string startLabel, string endLabel, string formatValue, Worksheet excelSheet)
        {
            setExcelFormat(formatType, excelSheet.Range[startLabel, endLabel], formatValue);
        }

        /// <summary>
        /// Applies one format type to each area of oExcelRange. bApplyToColumn widens number
        /// format, text format and alignment to the entire columns. A null range does nothing.
        /// </summary>
        public static void setExcelFormat(string formatType, Range oExcelRange, string formatValue, bool bApplyToColumn = false)
        {

            if (oExcelRange.IsNull()) return;

            // Each area is handled inside its own try/catch, so an exception in one area is logged
            // and the remaining areas are still processed.
            foreach (Range oRange in oExcelRange.Areas)
            {

                try
                {
                    switch (formatType)
                    {
                        case FORMATCELL_BOLD_VALUE:
                            oRange.Font.Bold = true;
                            break;

                        case FORMATCELL_ITALIC_VALUE:
                            oRange.Font.Italic = true;
                            break;
                        case FORMATCELL_HIDDEN_VALUE:
                            // Hides the entire rows of the area, not just its cells.
                            oRange.EntireRow.Hidden = true;
                            break;
                        case FORMATCELL_UNDERLINE_VALUE:
                            if (formatValue.Equals("double", StringComparison.CurrentCultureIgnoreCase))
                            {
                                oRange.Font.Underline = XlUnderlineStyle.xlUnderlineStyleDouble;
                            }
                            else
                            {
                                oRange.Font.Underline = XlUnderlineStyle.xlUnderlineStyleSingle;
                            }
                            break;
                        case FORMATCELL_INDENT_VALUE:
                            // Adds back the one removed during capture, so "2" becomes IndentLevel
                            // 3. A non-numeric value throws and is logged.
                            oRange.IndentLevel = (Convert.ToInt32(formatValue) + 1).ToString();
                            break;
                        case FORMATCELL_FONTCOLOR_VALUE:
                            oRange.Font.Color = Convert.ToInt32(formatValue);
                            break;
                        case FORMATCELL_BKCOLOR_VALUE:
                            oRange.Interior.Color = Convert.ToInt32(formatValue);
                            break;
                        case FORMATCELL_NUMBERFORMAT_VALUE:
                            {
                                oRange.ShrinkToFit = true;
                                // In Excel, HasFormula is null when an area mixes formulas and
                                // constants. The extra null test therefore skips such areas, so
                                // only areas holding constants alone have Value written back
                                // through Formula.
                                if (NeonExtensions.NotNull(NeonGlobals.currentView) && NeonGlobals.currentView.IsEsmView() && !NeonExtensions.IsNullable(oRange.HasFormula) && !oRange.HasFormula)
                                {
                                    oRange.Formula = oRange.Value;
                                }
                                if (bApplyToColumn)
                                {
                                    oRange.EntireColumn.NumberFormat = formatValue;
                                }
                                else
                                {
                                    oRange.NumberFormat = formatValue;
                                }
                                break;
                            }
                        case FORMATCELL_TEXTFORMAT_VALUE:
                            {
                                if (bApplyToColumn)
                                {
                                    oRange.EntireColumn.NumberFormat = formatValue;
                                }
                                else
                                {
                                    oRange.NumberFormat = formatValue;
                                }
                                break;
                            }
                        case FORMATCELL_NAMERANGE_VALUE:
                            // Gives the area a workbook name equal to formatValue.
                            oRange.Name = formatValue;
                            break;
                        case FORMATCELL_UNLOCK_VALUE:
                            oRange.Locked = false;
                            break;
                        case FORMATCELL_BORDER_BOTTOM_VALUE:
                            // The value for every border key must be JSON produced by
                            // __BorderProps.ToJSON.
                            SetBorder(XlBordersIndex.xlEdgeBottom, formatValue, oRange);
                            break;
                        case FORMATCELL_BORDER_LEFT_VALUE:
                            SetBorder(XlBordersIndex.xlEdgeLeft, formatValue, oRange);
                            break;
                        case FORMATCELL_BORDER_RIGHT_VALUE:
                            SetBorder(XlBordersIndex.xlEdgeRight, formatValue, oRange);
                            break;
                        case FORMATCELL_BORDER_TOP_VALUE:
                            SetBorder(XlBordersIndex.xlEdgeTop, formatValue, oRange);
                            break;
                        case FORMATCELL_COLUMNWIDTH_VALUE:
                            int iNumberCheck = 0;
                            // Example: "-1" autofits the entire columns, while "12.5" fails
                            // int.TryParse and is converted to the width 12.5.
                            if (int.TryParse(formatValue, out iNumberCheck) && iNumberCheck < 0)
                            {
                                oRange.EntireColumn.AutoFit();
                            }
                            else
                            {
                                SetColumnsWidth(oRange, Convert.ToDouble(formatValue));
                            }
                            break;
                        case FORMATCELL_ROWHEIGTH_VALUE:
                            // The string is assigned as it is, and Excel converts it when setting
                            // the property.
                            oRange.RowHeight = formatValue;
                            break;
                        case FORMATCELL_FONTSIZE_VALUE:
                            oRange.Font.Size = formatValue;
                            break;
                        case FORMATCELL_ALIGN_VALUE:
                            {
                                Range oWorkRange = oRange;
                                if (bApplyToColumn)
                                {
                                    oWorkRange = oRange.EntireColumn;
                                }
                                if (formatValue == "center")
                                {
                                    oWorkRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                                }
                                else if (formatValue == "right")
                                {
                                    oWorkRange.HorizontalAlignment = XlHAlign.xlHAlignRight;
                                }
                                else
                                {
                                    oWorkRange.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                                }
                                break;
                            }
                        case FORMATCELL_MERGECELL_VALUE:
                            // Merges the whole passed range, not only the current area.
                            oExcelRange.Merge();
                            break;
                        case FORMATCELL_READ_ONLY:
                            oRange.Locked = true;
                            break;
                        case FORMATCELL_HYPERLINK_VALUE:
                            // we directly compare the string value as read stored at the parsed excel file
                            // as in master tempalte we, write the hyperlink string without any address, beacuse it cant be linked with the cell range
                            // while the case of rwva variable we use the write the complete hyperlink
                            if (oRange.Count == 1)
                            {
                                // A single cell is linked straight away, using the text of its
                                // Value2.
                                SetHyperLink(formatValue, oRange, oRange.Cells[1, 1], oRange.Value2.ToString());
                            }
                            else
                            {
                                // The values are read as a 1-based two-dimensional array before
                                // the work is queued. The loop then indexes that array by row and
                                // column starting at 1.
                                var cellValues1 = (oRange.Value2) as object[,];
                                var dispatcher = Dispatcher.CurrentDispatcher;
                                // The per-cell loop is passed to InvokeQueued on the current
                                // thread's dispatcher. It runs with redraws and events paused
                                // through the two using blocks.
                                dispatcher.InvokeQueued((() =>
                                {
                                    using (new PauseExcelWindowRedrawsAndEvents())
                                    using (new DisableUIEvents())
                                    {
                                        for (int row = 1; row < oRange.Rows.Count + 1; row++)
                                        {
                                            for (int col = 1; col < oRange.Columns.Count + 1; col++)
                                            {
                                                var cellData = cellValues1[row, col]?.ToString();
                                                SetHyperLink(formatValue, oRange, oRange.Cells[row, col],cellData);
                                            }
                                        }
                                    }
                                }));
                            }
                            break;
                        case FORMATCELL_FREEZEPANE:
                            if (!string.IsNullOrWhiteSpace(formatValue))
                            {
                                // Freeze panes always go to the active sheet of the active
                                // workbook, not the sheet of oRange. A blank value is skipped.
                                Worksheet cellRange = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                                ZenroRa.ReportDesignApi.ReportDesignProcessor.SetFreezePanes(formatValue, cellRange);
                            }
                            break;

                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
            }
        }
        /// <summary>
        /// Adds a hyperlink at anchor that shows cellData, and returns when cellData is null or
        /// default. In Hyperlinks.Add the arguments are Anchor, Address, SubAddress, ScreenTip and
        /// TextToDisplay. The cell therefore shows cellData, and textToDisplay goes to the screen
        /// tip.
        /// </summary>
        private static void SetHyperLink(string formatValue, Range oRange, object anchor, string cellData)
        {
            if (cellData.IsNullOrDefault())
                return;
            string address = string.Empty;
            string textToDisplay = string.Empty;
            // This is an exact, case-sensitive match. With "hyperlink_NoAddress" the link has an
            // empty address and an empty screen tip.
            if (!formatValue.Equals("hyperlink_NoAddress"))
            {
                address = cellData;
                textToDisplay = cellData;
            }
            oRange.Hyperlinks.Add(anchor, address, Type.Missing, textToDisplay, cellData);
        }

        /// <summary>
        /// Applies a captured edge to every row or column of oRange. Edge indices other than the
        /// four outer edges do nothing.
        /// </summary>
        private static void SetBorder(XlBordersIndex eBorderIndex, string formatValue, Range oRange)
        {
            __BorderProps oBorderProps = __BorderProps.FromJSON(formatValue);

            switch (eBorderIndex)
            {
                case XlBordersIndex.xlEdgeLeft:
                case XlBordersIndex.xlEdgeRight:
                    // Each column gets its own left or right edge. Example: a left border on a
                    // three-column range draws three vertical lines.
                    foreach (Range oColumn in oRange.Columns)
                    {
                        SetRangeBorderProps(oColumn, eBorderIndex, oBorderProps);
                    }
                    break;

                case XlBordersIndex.xlEdgeTop:
                case XlBordersIndex.xlEdgeBottom:
                    foreach (Range oRow in oRange.Rows)
                    {
                        SetRangeBorderProps(oRow, eBorderIndex, oBorderProps);
                    }
                    break;
            }
        }
        /// <summary>
        /// This is the string form of setRowFormat. The matching key's map gets '1' and every other
        /// map gets '0'. A new key starts with cellCount '0' characters followed by '1'.
        /// </summary>
        private static void setFormat(List<string> formatValue, List<string> formatMap, string newKey, int cellCount)
        {
            Boolean bExist = false;
            for (int i = 0; i < formatValue.Count; i++)
            {
                if (formatValue[i].Equals(newKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    formatMap[i] += "1";
                    bExist = true;
                }
                else
                {
                    formatMap[i] += "0";
                }
            }
            if (!bExist)
            {
                formatValue.Add(newKey);
                String newMap = "";
                for (int i = 0; i < cellCount; i++)
                {
                    newMap += "0";
                }
                newMap += "1";
                formatMap.Add(newMap);
            }
        }
        /// <summary>
        /// Marks row cellCount as having value newKey, matched case-insensitively. Example: with
        /// cellCount 2 and key "A" mapped to [true,false], adding key "B" extends A to
        /// [true,false,false] and creates B as [false,false,true].
        /// </summary>
        private static void setRowFormat(List<string> formatValue, List<List<Boolean>> formatMap, string newKey, int cellCount)
        {
            Boolean bExist = false;
            for (int i = 0; i < formatValue.Count; i++)
            {
                // bNew is true when this map has no slot yet for row cellCount, so only such maps
                // get a false appended.
                Boolean bNew = formatMap[i].Count() <= cellCount;
                if (formatValue[i].Equals(newKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (bNew)
                    {
                        formatMap[i].Add(true);
                    }
                    else
                    {
                        // If the row already has a slot in this map, that slot is set instead of
                        // appending, so the map does not grow past the row.
                        formatMap[i][cellCount] = true;
                    }
                    bExist = true;
                }
                else if (bNew)
                {
                    formatMap[i].Add(false);
                }
            }
            // A new key is padded with false for every earlier row, so it lines up with the older
            // maps.
            if (!bExist)
            {
                formatValue.Add(newKey);
                List<Boolean> newMap = new List<Boolean>();
                for (int i = 0; i < cellCount; i++)
                {
                    newMap.Add(false);
                }
                newMap.Add(true);
                formatMap.Add(newMap);
            }
        }
        #endregion FormattingFunctions

        //utility functions
        #region utility
        public static string getCellLabel(int row, int column)
        {
            // Builds an A1 label from 1-based indices and returns letters followed by the row.
            // Columns 1 to 26 give one letter. Above 26 the label has two letters.
            string label = "";
            if (column > 26)
            {
                // Example: column 28 gives firstLetter 27/26 = 1, which becomes 'A', and
                // secondLetter 28-26+64 = 66, which is 'B', so the label is "AB". Column 27 gives
                // "AA".
                int firstLetter = ((column - 1) / 26);
                int secondLetter = column - firstLetter * 26 + 64;
                firstLetter += 64;
                label = Convert.ToString(Convert.ToChar(firstLetter)) + Convert.ToString(Convert.ToChar(secondLetter));
            }
            else
            {
                label = Convert.ToString(Convert.ToChar(column + 64));
            }

            label += Convert.ToString(row);
            return label;
        }

        public static string getRange(System.Drawing.Rectangle rcRect)
        {
            // The rectangle's Y is the row, X is the column, Height is the row count and Width is
            // the column count.
            return getRange(rcRect.Y, rcRect.X, rcRect.Height, rcRect.Width);
        }
        public static string getRange (int row, int column, int rowCount, int colCount)
        {
            // The end corner is inclusive. Example: row 2, column 3, 4 rows and 2 columns give
            // corners (2,3) and (5,4).
            return new RangeRect(row, column, row + rowCount -1,  column + colCount - 1).GetA1();
        }
        /// <summary>
        /// Splits inputString on token, ignoring letter case. Example: "1AND2and3" with token "and"
        /// becomes ["1","2","3"]. Text after the last token is always added, so input without the
        /// token returns one element.
        /// </summary>
        public List<string> valuesToArray(string inputString, string token)
        {
            List<string> retVal = new List<string>();
            string restOfString = inputString;
            int findSplit = restOfString.ToLower().IndexOf(token.ToLower());
            while (findSplit != -1 && findSplit < restOfString.Length)
            {
                string added = restOfString.Substring(0, findSplit);
                retVal.Add(added);
                restOfString = restOfString.Substring(findSplit + token.Length, restOfString.Length - findSplit - token.Length);
                findSplit = restOfString.ToLower().IndexOf(token.ToLower());
            }
            retVal.Add(restOfString);
            return retVal;
        }
        /// <summary>
        /// Reverses encodeString. A backslash followed by three decimal digits becomes the
        /// character with that code, and any other character is copied. Example: "a\124b" becomes
        /// "a|b".
        /// </summary>
        public string decodeString(string encodeValues)
        {
            string decodeString = "";
            Boolean change = false;
            char[] input = encodeValues.ToCharArray();
            for (int i = 0; i < input.Length; i++)
            {
                // The check i + 3 < input.Length ensures all three digits exist before they are
                // read. A backslash too close to the end is copied as it is.
                if (input[i] == '\\' && i + 3 < input.Length)
                {
                    if (input[i + 1] >= '0' && input[i + 1] <= '9'
                        && input[i + 2] >= '0' && input[i + 2] <= '9'
                        && input[i + 3] >= '0' && input[i + 3] <= '9')
                    {
                        char newChar = Convert.ToChar(Convert.ToInt32(input[i + 1].ToString() + input[i + 2].ToString() + input[i + 3].ToString()));
                        decodeString += newChar.ToString();
                        i += 3;
                        change = true;
                    }
                    else
                    {
                        decodeString += input[i].ToString();
                    }
                }
                else
                {
                    decodeString += input[i].ToString();
                }

            }
            // Returns null when no escape was decoded, so callers must handle null even when the
            // input is not empty.
            if (change)
            {
                return decodeString;
            }
            return null;
        }
        /// <summary>
        /// Escapes backslash, pipe and semicolon as a backslash plus their three-digit decimal
        /// code. Example: "a|b" becomes "a\124b". Escaping the backslash itself lets decodeString
        /// reverse the result without ambiguity.
        /// </summary>
        public string encodeString(string unencodeValues)
        {
            string encodeString = "";
            bool change = false;
            char[] input = unencodeValues.ToCharArray();
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\\')
                {
                    encodeString += "\\092";
                    change = true;
                }
                else if (input[i] == '|')
                {
                    encodeString += "\\124";
                    change = true;
                }
                else if (input[i] == ';')
                {
                    encodeString += "\\059";
                    change = true;
                }
                else
                {
                    encodeString += input[i].ToString();
                }

            }
            // Returns null when the input has none of the three characters.
            if (change)
            {
                return encodeString;
            }
            return null;
        }
        #endregion utility
        #region RangeUtilities
        /// <summary>
        /// Combines the rectangles of all entries into one range through ExcelRangeHelper and
        /// formats it in a single setExcelFormat call.
        /// </summary>
        public static void SetCommonRangesFormat(List<ExcelRangeObject> arExcelRanges, Worksheet excelSheet)
        {
            var excelRangeHelper = new ExcelRangeHelper();
            foreach (var oRange in arExcelRanges)
            {
                excelRangeHelper.AddRange(oRange.StartRow, oRange.StartColumn, oRange.StartRow + oRange.RowCount - 1, oRange.StartColumn + oRange.ColumnCount - 1);
            }
            Range entireORange = excelRangeHelper.GetEntireRange(excelSheet);
            // Only the first entry's Type and Values[0] are used for the whole union, so the list
            // must not be empty.
            RangeProcessorCommon.setExcelFormat(arExcelRanges[0].Type, entireORange, arExcelRanges[0].Values[0]);
        }
        public static void SetColumnsWidth(Range oRange, double fColumnWidth)
        {
            // Because && binds before ||, this returns when oRange is null. It also returns when
            // all three checks hold: the ad hoc menu selection, the RunAdhocView submenu, and the
            // RetainColumnsWidth check.
            if (oRange == null || NeonGlobals.currentMenuSelection == "AdhocAnalysis" && NeonGlobals.currentSubMenuSelection == "RunAdhocView" && RetainColumnsWidth.IsRetainColumnsWidth()) return; 
            oRange.ColumnWidth = fColumnWidth;
        }
        #endregion RangeUtilities
    }
}
