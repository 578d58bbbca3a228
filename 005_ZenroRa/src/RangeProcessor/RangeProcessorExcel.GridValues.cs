/*
 * Reads a rectangular block of worksheet cells through Excel interop and flattens it, row by row,
 * into a list of strings that are formatted with the invariant culture and trimmed. getGridValues
 * chooses the block and gets the whole range's formulas (in R1C1 form) or values in one call
 * through ExtractFormulas. It then walks the returned array. Any cell whose formula text contains
 * "=SpotlightFormula" is swapped for its computed value through GetCellValue and
 * IsSpotlightCalcFormula. A row or column count of -1 reads in blocks of 10000 until the first
 * empty cell, while fixed counts read exactly the requested grid.
 */
using Microsoft.Office.Interop.Excel;

using NorvoNor;

using System;
using System.Collections.Generic;
using System.Globalization;

using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        /// <summary>
        /// Returns null for a start row or column below 1. Otherwise it returns one string per cell
        /// read, in row-major order, so a 2x3 request yields row 1 columns 1 to 3, then row 2
        /// columns 1 to 3.
        /// </summary>
        public static List<string> getGridValues(Excel.Worksheet excelSheet, int startRow, int startColumn,
            int rowCount, int ColumnCount, bool bGetCellFormulas = true)
        {
            //exception handling for wrongly filled parameters

            if (startColumn < 1 || startRow < 1)
            {
                return null;
            }

            /*
             * UI's selection is perfect and does not require any extra processing. Only thing that needs to happen is reading the 
             * cell values according to their top-left cell and cell-count. If no incremental values are needed, then no 
             * modification to selection is needed
             * 
            */

            var returnList = new List<string>();

            int sr = startRow;
            int sc = startColumn;

            // Set when the open-ended read reaches its stopping cell. It ends the column loop,
            // then the row loop and then the chunk loop, in that order.
            bool bEmptyFirstElement = false;

            // Open-ended mode. When both counts are -1, the row branch wins, so only a single
            // column is read downward.
            if (rowCount == -1 || ColumnCount == -1)
            {
                while (true)
                {
                    string startIndex = getCellLabel(sr, sc);
                    string endIndex = getCellLabel(sr + rowCount - 1, sc + ColumnCount - 1);
                    if (rowCount == -1)
                    {
                        // Reads 10000 rows from sr across the requested columns. For example sr=1
                        // gives rows 1 to 10000, and the next chunk starts at row 10001.
                        endIndex = getCellLabel(sr + 10000 - 1, sc + Math.Max(ColumnCount, 1) - 1);
                    }
                    else if (ColumnCount == -1)
                    {
                        // Column counterpart of the row chunk. Math.Max turns a count of zero or
                        // less into one row, and the range spans 10000 columns from sc.
                        endIndex = getCellLabel(sr + Math.Max(rowCount, 1) - 1, sc + 10000 - 1);
                    }

                    Excel.Range oCells = excelSheet.Range[startIndex, endIndex];
                    string str2 = null;

                    // One interop call fetches the whole chunk. For a multi-cell range the result
                    // is an object[,] indexed from 1, and for a single cell it is the bare value.
                    dynamic values = ExtractFormulas(bGetCellFormulas, oCells);

                    for (int rowCountR = 0; rowCountR < oCells.Rows.Count; rowCountR++)
                    {
                        for (int columnCountC = 0; columnCountC < oCells.Columns.Count; columnCountC++)
                        {
                            // A one-cell chunk has no array to index, so its scalar value is added
                            // and reading stops after this cell.
                            if (oCells.Rows.Count == 1 && oCells.Columns.Count == 1)
                            {
                                // Selected Range returns a string
                                str2 = Convert2EN_US(values);
                                bEmptyFirstElement = true; // loop break condition
                                returnList.Add(str2); // add list item

                                break; // break out of the inner loop
                            }


                            // The +1 offsets turn the zero-based loop counters into the array's
                            // 1-based indexes.
                            var cellValue = ((object[,])values)[rowCountR + 1, columnCountC + 1];
                            // A null cell, or one that is blank after trimming, ends the read, and
                            // cells already taken from the same row stay in the list. For example,
                            // with columns 3 and 4 and a blank at row 5 column 4, the list holds
                            // rows 1 to 4 of both columns plus row 5 column 3.
                            if (cellValue == null)
                            {
                                bEmptyFirstElement = true;
                                break;
                            }

                            if (Convert2EN_US(cellValue).Equals("", StringComparison.CurrentCultureIgnoreCase))
                            {
                                bEmptyFirstElement = true;
                                break;
                            }

                            str2 = Convert2EN_US(cellValue);
                            str2 = GetCellValue(bGetCellFormulas, oCells, str2, rowCountR, columnCountC);

                            returnList.Add(str2);
                        }

                        if (bEmptyFirstElement)
                        { break; }
                    }

                    // Advances to the next chunk, so sr=1 becomes 10001. The loop only repeats if
                    // no stopping cell was found, because the empty flag is checked after this
                    // step.
                    if (rowCount == -1)
                    {
                        sr = sr + 10000;
                    }
                    else if (ColumnCount == -1)
                    {
                        sc = sc + 10000;
                    }
                    else
                    {
                        break; // for case both row and column counts don't have incremental rights
                    }
                    if (bEmptyFirstElement)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Fixed mode. A count of zero or less that is not -1 gives an empty list rather
                // than null.
                if (rowCount <= 0 || ColumnCount <= 0)
                {
                    return returnList;
                }
                string startIndex = getCellLabel(sr, sc);
                string endIndex = getCellLabel(sr + rowCount - 1, sc + ColumnCount - 1);

                //iterate through grid of cells and populate list with cell values
                Excel.Range oCells = excelSheet.Range[startIndex, endIndex];
                string str2 = null;

                dynamic values = ExtractFormulas(bGetCellFormulas, oCells);

                // Computed values are read together with the formulas, so a matched single cell
                // can be replaced without another read.
                dynamic valuesX = ExtractFormulasValues(oCells);

                if (values != null)
                {
                    if (oCells.Rows.Count == 1 && oCells.Columns.Count == 1)
                    {
                        // Selected Range returns a string
                        str2 = Convert2EN_US(values);

                        // For a one-cell range, formula text that contains "=SpotlightFormula" is
                        // replaced by the cell's computed value.
                        if (IsSpotlightCalcFormula(bGetCellFormulas, str2))
                        {
                            str2 = Convert2EN_US(valuesX);
                        }

                        returnList.Add(str2); // add list item

                    }
                    else
                    {

                        for (int rowCountR = 0; rowCountR < oCells.Rows.Count; rowCountR++)
                        {
                            for (int columnCountC = 0; columnCountC < oCells.Columns.Count; columnCountC++)
                            {
                                var cellValue = ((object[,])values)[rowCountR + 1, columnCountC + 1];
                                // In fixed mode an empty cell keeps its slot as "", so the list
                                // length stays rowCount times ColumnCount.
                                if (cellValue is null)
                                {
                                    returnList.Add("");
                                    continue;
                                }

                                str2 = Convert2EN_US(cellValue);
                                str2 = GetCellValue(bGetCellFormulas, oCells, str2, rowCountR, columnCountC);

                                returnList.Add(str2);
                            }
                        }
                    }
                }
                else
                {
                    // When the fetched result is null, a one-cell request still yields a single
                    // null entry, while a larger range returns the empty list.
                    if (oCells.Rows.Count == 1 && oCells.Columns.Count == 1)
                    {
                        returnList.Add(null);
                    }
                    else
                    {
                        return returnList;
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        ///  GetCellValue - Extract cell value
        /// </summary>
        private static string GetCellValue(bool bGetCellFormulas, Excel.Range excelCell, string cellValue, int i,
            int j)
        {
            // i and j are zero-based offsets inside excelCell, and Cells is 1-based, so i=0, j=2
            // reads the range's first row, third column. Only matching formula text is replaced by
            // that cell's Value, and any other text passes through unchanged.
            if (IsSpotlightCalcFormula(bGetCellFormulas, cellValue))
            {
                cellValue = Convert2EN_US((excelCell.Cells[i + 1, j + 1] as Excel.Range).Value);
            }

            return cellValue;
        }

        private static bool IsSpotlightCalcFormula(bool bGetCellFormulas, string cellValue)
        {
            var startFormula = "=SpotlightFormula";

            // A case-sensitive substring test that is always false when formulas were not
            // requested.
            return bGetCellFormulas && cellValue.Contains(startFormula);
        }

        private static object ExtractFormulasValues(Excel.Range oCells)
        {
            return oCells.Cells.Value;
        }

        /// <summary>
        /// Returns R1C1 formula text when asked for, otherwise values. If reading the formulas
        /// throws, the error is logged at Info level and the values are returned instead.
        /// </summary>
        private static object ExtractFormulas(bool bGetCellFormulas, Excel.Range oCells)
        {
            try
            {
                return bGetCellFormulas ? oCells.Cells.FormulaR1C1 : oCells.Cells.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Info);

                return oCells.Cells.Value;
            }
        }

        /// <summary>
        /// Formats with the invariant culture, so a double such as 1.5 gives "1.5" whatever the
        /// machine locale, and then trims surrounding whitespace.
        /// </summary>
        public static string Convert2EN_US(dynamic oValue)
        {
            return oValue.ToString(CultureInfo.InvariantCulture).Trim();
        }
    }
}
