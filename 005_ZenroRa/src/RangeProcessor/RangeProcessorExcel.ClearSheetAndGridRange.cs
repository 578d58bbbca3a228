/*
 * Reads grid ranges from the active Excel worksheet into ExcelRanges members, clears a worksheet
 * back to a blank state, and turns captured formatting cells into UiRange objects. getGridRangeEx
 * walks the members in list order and carries running state from one member to the next: the
 * current table id, the floating row start and end rows, the last dynamic row start and count, and
 * the last dynamic column count. Data and formula grids take their size from the row and column
 * ranges read before them, so member order matters. After that first pass it makes row counts
 * equal within each table, re-reads grids that share the dynamic row start, and collects cell
 * comments. The two delimiter helpers strip markers from definition strings in place through ref.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.ReportDesignApi;
using ZenroRa.UiApi;
using Newtonsoft.Json;
using NorvoNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;
using Name = Microsoft.Office.Interop.Excel.Name;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        /// <summary>
        /// Removes every occurrence of m_sNeonExcelDefinitionDelimiter and then applies TrimAll,
        /// writing the result back into the caller's variable.
        /// </summary>
        public static void RemoveExcelDefinitionDelimiter(ref string sNeonFormulaDefinition)
        {
            sNeonFormulaDefinition = sNeonFormulaDefinition.Replace(m_sNeonExcelDefinitionDelimiter, "");
            sNeonFormulaDefinition = sNeonFormulaDefinition.TrimAll();
        }

        /// <summary>
        /// Same steps as RemoveExcelDefinitionDelimiter, but strips
        /// m_sNeonExcelCommentDefinitionDelimiter instead.
        /// </summary>
        public static void RemoveExcelCEDefinitionDelimiter(ref string sNeonFormulaDefinition)
        {
            sNeonFormulaDefinition = sNeonFormulaDefinition.Replace(m_sNeonExcelCommentDefinitionDelimiter, "");
            sNeonFormulaDefinition = sNeonFormulaDefinition.TrimAll();
        }

        /// <summary>
        /// Steps run in a fixed order: ProtectSheet with false comes first, then the change state
        /// is captured, then contents are cleared. Comments, charts, pictures, page breaks and
        /// names are removed whichever way bClearUserCustomizations is set.
        /// </summary>
        public static void ClearSheet(Worksheet excelSheet, bool bClearUserCustomizations)
        {
            ProtectSheet(excelSheet, false);

            SheetChangedState excelSheetChangeState = new SheetChangedState(excelSheet);

            if (bClearUserCustomizations)
            {
                // Only the true path wipes cell contents and formats, freeze panes and row or
                // column groups, so the false path leaves user values and layout in place.
                Range usedRange;
                usedRange = excelSheet.UsedRange;
                if (usedRange != null)
                    usedRange.Clear();

                ReportDesignProcessor.clearSheetFormatting(excelSheet);

                // Parent is the sheet's workbook, and Windows is 1-based, so index 1 is its first
                // window.
                ZenroRa.ReportDesignApi.ReportDesignProcessor.ResetFreezePanes(excelSheet.Parent.Windows[1]);

                ReportDesignProcessor.ResetRowColumnGroups(excelSheet);
            }
            else
                excelSheetChangeState.Reset(true);

            // This runs on both paths, so on the false path Reset is called twice, first with true
            // and then with no argument.
            excelSheetChangeState.Reset();

            // Comments are cleared and all cells are unlocked whichever path ran above.
            excelSheet.Cells.ClearComments();
            excelSheet.Cells.Locked = false;

            //delete chart
            if (excelSheet.ChartObjects() != null &&
                excelSheet.ChartObjects().Count > 0)
                excelSheet.ChartObjects().Delete();

            //delete inserted shape
            foreach (Microsoft.Office.Interop.Excel.Shape item in excelSheet.Shapes)
            {
                // Only picture shapes are deleted here. Charts were removed through ChartObjects
                // above, and other shape types stay.
                if (item.Type == MsoShapeType.msoPicture)
                    item.Delete();
            }
            
            // Clears manual page breaks and hides the page break display.
            excelSheet.ResetAllPageBreaks();
            excelSheet.DisplayPageBreaks = false;

            try
            {
                // Walks the sheet-level names from last to first, because Names is 1-based and
                // each Delete shrinks the collection. Counting down keeps the lower indices still
                // to visit valid.
                for(int i = excelSheet.Names.Count; i >= 1; i--)
                {
                    Name name = excelSheet.Names.Item(i);

                    // Names whose RefersTo contains "#NAME?" are kept, and every other sheet-level
                    // name is deleted.
                    string formula = name.RefersTo;
                    if (name == null || formula.Contains("#NAME?"))
                        continue;
                    name.Delete();
                }
            }
            catch(Exception ex)
            {
                // An exception ends the loop early, so names not yet visited stay on the sheet. It
                // is only logged, and ClearSheet goes on to the tab colour.
                Logger.Log(ex);
            }

            // Passes an empty colour string as the last step.
            SetSheetTabColor(excelSheet, "");
        }

        /// <summary>
        /// Same as getGridRangeEx with isSkipDataGrid set to false, so data and formula grids are
        /// always read.
        /// </summary>
        public static void getGridRange(ExcelRanges gridRanges, bool bVerifySheet = false, bool bSaveOperation = false, bool bIncludeOnlyFixedMember = false)
        {
            getGridRangeEx(gridRanges, false, bVerifySheet, bSaveOperation,bIncludeOnlyFixedMember);
        }

        /// <summary>
        /// Works on the active sheet of the active workbook, not on a sheet passed in. Each
        /// member's Values, StartRow, RowCount and ColumnCount are changed in place. When
        /// bIncludeOnlyFixedMember is set, the Members list itself is replaced, so the filtering
        /// stays on the caller's object.
        /// </summary>
        public static void getGridRangeEx(ExcelRanges gridRanges, bool isSkipDataGrid, bool bVerifySheet = false, bool bSaveOperation = false, bool bIncludeOnlyFixedMember = false)
        {
            var excelApp = NeonGlobals.excelApplication;
            Worksheet excelSheet = excelApp.ActiveWorkbook.ActiveSheet;

            if (bVerifySheet)
                ReportDesignProcessor.VerifySheet(excelSheet, gridRanges);

            // Non-FIXED members are dropped from gridRanges for good, and the method returns after
            // the first pass.
            if (bIncludeOnlyFixedMember)
                gridRanges.Members = gridRanges.Members.Where(x => x.Type == "FIXED").ToList();

            string tableId = null;                                                          //track table id to determine floating row starting row
            // A value of -1 in any of these counters means no range of that kind has been read
            // yet. GetDataOrFormulaGrid then keeps the grid's own size in that direction.
            int floatingRowStartingRow = -1, floatingRowEndingRow = -1;                     //track floating row starting and ending row       
            int dynamicRowRangeStartingRow = -1, dynamicRowRangeNumberOfRows = -1;          //track dynamic row starting row and number of rows
            int dynamicColumnRangeNumberOfColumns = -1;                                     //track dynamic column number of columns

            for (int i = 0; gridRanges != null && i < gridRanges.Members.Count; i++)
            {
                ExcelRangeObject rangeObject = gridRanges.Members[i];

                // Members marked scanOnSaveOnly are read only when bSaveOperation is true.
                // Otherwise they keep whatever values they already hold.
                if (!bSaveOperation && rangeObject.m_mapSupplementalInfo.GetOption("scanOnSaveOnly", false))
                    continue;

                List<string> gridValues1 = null;
                // FIXED ranges are read as their exact rectangle. If nothing comes back, the
                // earlier Values stay unchanged.
                if (rangeObject.Type == "FIXED")
                {
                    //directlyl get the individual cell text to avoid incomplete text value issue
                    gridValues1 = getGridValues(excelSheet, rangeObject.StartRow, rangeObject.StartColumn, rangeObject.RowCount, rangeObject.ColumnCount);
                    if (gridValues1 != null && gridValues1.Count > 0)
                        rangeObject.Values = gridValues1;
                }
                else if (rangeObject.Type == "DYNAMIC_ROW" || (rangeObject.Type == "DYNAMIC_GRID" && NeonGlobals.currentView.IsEsmView()))
                {
                    // Passes -1 as the row count with a single column, and the number of values
                    // returned becomes RowCount. For example, 7 values from row 5 give RowCount 7,
                    // with the tracked start at 5.
                    gridValues1 = getGridValues(excelSheet, rangeObject.StartRow, rangeObject.StartColumn, -1, 1);
                    if (gridValues1 != null && gridValues1.Count > 0)
                    {
                        rangeObject.Values = gridValues1;
                        rangeObject.RowCount = gridValues1.Count;
                        dynamicRowRangeNumberOfRows = gridValues1.Count;

                        //track dynamic row range starting row, to be used by data grid and formula grid
                        dynamicRowRangeStartingRow = rangeObject.StartRow;
                    }
                    else
                    {
                        // An empty read clears the member, unlike FIXED. The tracked dynamic row
                        // start and count are not reset, so they keep the values of an earlier
                        // range.
                        rangeObject.Values = null;
                        rangeObject.RowCount = 0;
                    }
                }
                else if (rangeObject.Type == "FLOATING_ROW")
                {
                    // Floating rows of later tables are moved below earlier ones. The first member
                    // seen reads from its own StartRow. Members of the same table read from
                    // floatingRowStartingRow once that has been set.
                    int rangeStartingRow = rangeObject.StartRow;
                    if (tableId != null)
                    {
                        if (tableId == rangeObject.TableId)
                        {
                            if (floatingRowStartingRow != -1)
                                rangeStartingRow = floatingRowStartingRow;
                        }
                        else
                        {
                            tableId = rangeObject.TableId;
                            // Example: table A reads 5 rows starting at row 10, so
                            // floatingRowEndingRow becomes 15. A member of table B then gets a
                            // starting row of 16 even if its StartRow was 10, and its StartRow is
                            // rewritten to 16 below.
                            floatingRowStartingRow = floatingRowEndingRow != -1 ? floatingRowEndingRow + 1 : rangeObject.StartRow;
                            rangeStartingRow = floatingRowStartingRow;
                        }
                    }
                    else
                    {
                        tableId = rangeObject.TableId;
                    }
                    gridValues1 = getGridValues(excelSheet, rangeStartingRow, rangeObject.StartColumn, -1, 1);
                    if (gridValues1 != null && gridValues1.Count > 0)
                    {
                        rangeObject.Values = gridValues1;
                        rangeObject.StartRow = rangeStartingRow;
                        rangeObject.RowCount = gridValues1.Count;

                        dynamicRowRangeNumberOfRows = gridValues1.Count;

                        //track dynamic row range starting row, to be used by data grid and formula grid
                        dynamicRowRangeStartingRow = rangeObject.StartRow;

                        // floatingRowEndingRow holds the largest start-plus-count seen across all
                        // floating members, which is one row past the last row read.
                        if (floatingRowEndingRow == -1)
                            floatingRowEndingRow = rangeStartingRow + gridValues1.Count;
                        else if (rangeStartingRow + gridValues1.Count > floatingRowEndingRow)
                            floatingRowEndingRow = rangeStartingRow + gridValues1.Count;
                    }
                }
                else if (rangeObject.Type == "DYNAMIC_COLUMN")
                {
                    // Reads a single row with -1 columns, and the number of values returned
                    // becomes ColumnCount.
                    gridValues1 = getGridValues(excelSheet, rangeObject.StartRow, rangeObject.StartColumn, 1, -1);
                    if (gridValues1 != null && gridValues1.Count > 0)
                    {
                        rangeObject.Values = gridValues1;
                        rangeObject.ColumnCount = gridValues1.Count;

                        //track dynamic column range number of columns, to be used by data grid and formula grid
                        dynamicColumnRangeNumberOfColumns = gridValues1.Count;
                    }
                }
                else if ((rangeObject.Type == "DYNAMIC_GRID" || rangeObject.Type == "EXCEL_FORMULA") && !isSkipDataGrid)
                {
                    // Grids use the counts left by the row and column ranges that came earlier in
                    // the list. A grid listed before its row range gets -1, which keeps its own
                    // size.
                    GetDataOrFormulaGrid(excelSheet, rangeObject, dynamicRowRangeNumberOfRows, dynamicColumnRangeNumberOfColumns);
                }
            }

            // The fixed-only mode stops here, so rows are not made equal, grids are not re-read
            // and Comments is not rebuilt.
            if (bIncludeOnlyFixedMember)
                return;

            // Second pass: within each table, the floating, dynamic row and formula members must
            // end up with the same row count. refColumnCount holds the RowCount of the first such
            // member seen for the current table.
            int refColumnCount = -1;
            tableId = null;
            bool isColumnCountSet = false;
            for (int i = 0; gridRanges != null && i < gridRanges.Members.Count; i++)
            {
                ExcelRangeObject rangeObject = gridRanges.Members[i];
                List<string> gridValues1 = null;
                if (rangeObject.Type == "FLOATING_ROW" ||
                    rangeObject.Type == "DYNAMIC_ROW" ||
                    rangeObject.Type == "EXCEL_FORMULA")
                {
                    // The table is tracked only against the previous matching member. Interleaved
                    // tables, such as A, B, A, reset the state and handle A again.
                    if(tableId == null || tableId != rangeObject.TableId)
                    {
                        tableId = rangeObject.TableId;
                        refColumnCount = rangeObject.RowCount;
                        isColumnCountSet = false;
                    }
                    else if (tableId == rangeObject.TableId && isColumnCountSet)
                        continue;
                    // At the first mismatch, every member of the table is re-read with the table's
                    // largest RowCount. isColumnCountSet then skips the table's remaining members.
                    // Example: counts 4, 6 and 5 lead to all three being re-read with 6 rows.
                    if (refColumnCount != rangeObject.RowCount)
                    {
                        isColumnCountSet = true;
                        //get max row count for all members in this table id
                        int maxRowCount = -1;
                        for (int j = 0; gridRanges != null && j < gridRanges.Members.Count; j++)
                        {
                            if (gridRanges.Members[j].Type != "FLOATING_ROW" &&
                                gridRanges.Members[j].Type != "DYNAMIC_ROW" &&
                                gridRanges.Members[j].Type != "EXCEL_FORMULA")
                                continue;

                            if (gridRanges.Members[j].TableId != tableId)
                                continue;
                            
                            if(maxRowCount == -1)
                                maxRowCount = gridRanges.Members[j].RowCount;
                            else if (maxRowCount < gridRanges.Members[j].RowCount)
                                maxRowCount = gridRanges.Members[j].RowCount;
                        }

                        for (int j = 0; gridRanges != null && j < gridRanges.Members.Count; j++)
                        {
                            if (gridRanges.Members[j].Type != "FLOATING_ROW" &&
                                gridRanges.Members[j].Type != "DYNAMIC_ROW" &&
                                gridRanges.Members[j].Type != "EXCEL_FORMULA")
                                continue;

                            if (gridRanges.Members[j].TableId != tableId)
                                continue;
                            // Reads exactly maxRowCount rows. If the read comes back empty, the
                            // member keeps its earlier Values and RowCount.
                            gridValues1 = getGridValues(excelSheet, gridRanges.Members[j].StartRow, gridRanges.Members[j].StartColumn, maxRowCount, 1);
                            if (gridValues1 != null && gridValues1.Count > 0)
                            {
                                gridRanges.Members[j].Values = gridValues1;
                                gridRanges.Members[j].RowCount = gridValues1.Count;
                            }
                        }
                    }
                }
            }

            // Third pass: only grids whose StartRow equals the last recorded dynamic row start are
            // re-read. They use the row count from the first pass and their own current
            // ColumnCount, and other grids keep their first-pass values.
            for (int i = 0; gridRanges != null && i < gridRanges.Members.Count; i++)
            {
                ExcelRangeObject rangeObject = gridRanges.Members[i];
                if ((rangeObject.Type == "DYNAMIC_GRID" || rangeObject.Type == "EXCEL_FORMULA") && !isSkipDataGrid)
                {
                    //only update the same starting row
                    if (rangeObject.StartRow != dynamicRowRangeStartingRow)
                        continue;
                    GetDataOrFormulaGrid(excelSheet, rangeObject, dynamicRowRangeNumberOfRows, rangeObject.ColumnCount);
                }
            }
            
            // Comments is rebuilt on every full call, so comments from an earlier scan do not
            // build up. Each cell of each grid is checked one by one.
            gridRanges.Comments = new List<ExcelRangeObject>();
            for (int i = 0; gridRanges != null && i < gridRanges.Members.Count; i++)
            {
                ExcelRangeObject rangeObject = gridRanges.Members[i];
                if ((rangeObject.Type == "DYNAMIC_GRID" || rangeObject.Type == "EXCEL_FORMULA") && !isSkipDataGrid)
                {
                    for (int j = 0; j < rangeObject.RowCount; j++)
                    {
                        for (int k = 0; k < rangeObject.ColumnCount; k++)
                        {
                            // Builds a one-cell range for each grid position, so a grid of R by C
                            // cells means R times C separate range reads.
                            Range range = excelSheet.Range[RangeProcessorCommon.getRange(rangeObject.StartRow + j, rangeObject.StartColumn + k, 1, 1)];
                            if (range.Comment != null)
                            {
                                // Each comment becomes a 1x1 COMMENT object at the cell's
                                // position, and its single value is the comment shape's
                                // AlternativeText.
                                ExcelRangeObject rangeObject1 = new ExcelRangeObject();
                                rangeObject1.ColumnCount = 1;
                                rangeObject1.RowCount = 1;
                                rangeObject1.StartColumn = rangeObject.StartColumn + k;
                                rangeObject1.StartRow = rangeObject.StartRow + j;
                                rangeObject1.Values = new List<string>() { range.Comment.Shape.AlternativeText};
                                rangeObject1.Type = "COMMENT";
                                gridRanges.Comments.Add(rangeObject1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// retrieves the ranges that need to be formatted by the UI
        /// </summary>
        /// <param name="captureDataCells">list of capture data cells with formatting information</param>
        /// <param name="uiRanges">associated ui range</param>
        public static void ConvertExcelRangesToFormatUiRanges(List<ExcelRangeObject> captureDataCells,
            List<UiRange> uiRanges)
        {
            //don't support format for ESM adhoc
            bool isEsmAdhoc = NeonGlobals.currentMenuSelection == "AdhocAnalysis" && NeonGlobals.currentView.NotNull() && NeonGlobals.currentView.IsEsmView();

            // Each capture cell yields at most one UiRange. Types that match no branch, or that
            // fail a branch's guard, are skipped.
            for (int i = 0; i < captureDataCells.Count; i++)
            {
                var excelRangeObject = captureDataCells[i];
                var uiRange = new UiRange();
                uiRange.maps = new Dictionary<string, object>();
                uiRange.values = new List<string>();
                uiRange.startRow = excelRangeObject.StartRow;
                uiRange.startColumn = excelRangeObject.StartColumn;
                // End bounds are inclusive: StartRow 3 with RowCount 2 gives endRow 4. Merge cells
                // may replace these bounds below.
                uiRange.endRow = excelRangeObject.StartRow + excelRangeObject.RowCount - 1;
                uiRange.endColumn = excelRangeObject.StartColumn + excelRangeObject.ColumnCount - 1;
                if (excelRangeObject.Type == "LABEL")
                {
                    // Labels and formulas copy all their values. Formatting types below use only
                    // Values[0].
                    uiRange.type = "LABEL";
                    for (int j = 0; j < excelRangeObject.Values.Count; j++)
                        uiRange.values.Add(excelRangeObject.Values[j]);
                }
                else if (excelRangeObject.Type == "EXCEL_FORMULA")
                {
                    uiRange.type = "EXCEL_FORMULA";
                    for (int j = 0; j < excelRangeObject.Values.Count; j++)
                        uiRange.values.Add(excelRangeObject.Values[j]);
                }
                else if (excelRangeObject.Type == "boldcell")
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("bold", "true");

                }
                else if (excelRangeObject.Type == "italiccell")
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("italic", "true");
                }
                else if (excelRangeObject.Type == "bordercell_bottom" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("border_bottom", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "bordercell_top" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("border_top", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "bordercell_left" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("border_left", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "bordercell_right" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("border_right", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "columnwidthcell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("width", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "numberformatcell" && excelRangeObject.Values.Count > 0)
                {
                    string numberFormatType = null;
                    int decimalPlaceType = 0;
                    string numberFormat;
                    var excelFormat = excelRangeObject.Values[0];
                    // The decoder's three outputs go into the map as they are. decimal_place is
                    // stored as an int, while most other map values are strings.
                    RangeProcessorExcelFormat.ExcelFormatDecoder.DecodeExcelFormat(excelFormat, false, out numberFormat, out decimalPlaceType, out numberFormatType);
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("numeric_format_type", numberFormatType);
                    uiRange.maps.Add("numeric_format", numberFormat);
                    uiRange.maps.Add("decimal_place", decimalPlaceType);
                }
                else if (excelRangeObject.Type == "fontsizecell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("font_size", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "rowheigthcell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("height", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "indentcell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("indent", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "underlinecell" && excelRangeObject.Values.Count > 0)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("underline", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "aligncell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";
                    uiRange.maps.Add("align", excelRangeObject.Values[0]);
                }
                else if (excelRangeObject.Type == "mergecell" && excelRangeObject.Values.Count > 0 && !isEsmAdhoc)
                {
                    uiRange.type = "FORMAT";

                    // additionally override start and end rows from merge range
                    var newRange = excelRangeObject.Values[0];
                    uiRange.maps.Add("merge", newRange);
                    // An empty or whitespace merge value still adds the "merge" key but keeps the
                    // bounds computed from the capture cell.
                    if (!string.IsNullOrWhiteSpace(newRange))
                    {
                        // The value is JSON for a System.Drawing.Rectangle, whose Bottom and Right
                        // are exclusive, hence the -1. Example: Top 2, Left 3, Height 4, Width 2
                        // gives rows 2 to 5 and columns 3 to 4.
                        Rectangle mergeRange = JsonConvert.DeserializeObject<Rectangle>(newRange);
                        uiRange.startRow = mergeRange.Top;
                        uiRange.startColumn = mergeRange.Left;
                        uiRange.endRow = mergeRange.Bottom - 1;
                        uiRange.endColumn = mergeRange.Right - 1;
                    }
                            
                }
                else if ((excelRangeObject.Type == "bkcolorcell" || excelRangeObject.Type == "fontcolorcell") && excelRangeObject.Values.Count > 0)
                {
                    // Excel colour integers pack red + green*256 + blue*65536, so the list comes
                    // out as red, green, blue. For example, 255 gives [255, 0, 0] and 65280 gives
                    // [0, 255, 0].
                    var xlColor = Convert.ToInt32(excelRangeObject.Values[0]);
                    List<int> colorValues = new List<int>();

                    colorValues.Add(Convert.ToInt32(xlColor % 256));
                    colorValues.Add(Convert.ToInt32((xlColor / 256) % 256));
                    colorValues.Add(Convert.ToInt32((xlColor / 256 / 256) % 256));
                    uiRange.type = "FORMAT";
                    if (excelRangeObject.Type == "bkcolorcell")
                        uiRange.maps.Add("background", colorValues);
                    else
                        uiRange.maps.Add("color", colorValues);
                }
                else
                    continue;
                uiRanges.Add(uiRange);
            }
        }

        // Get the range
        private static void GetDataOrFormulaGrid(Worksheet excelSheet, ExcelRangeObject rangeObject, int rowRangeRowCount, int rowRangeColumnCount)
        {
            // Empty cells are skipped for formula grids and for data grids in the RunAdhocFormula
            // sub-menu. Other data grids keep empty cells so that positions line up.
            bool skipEmptyValue = (rangeObject.Type != "DYNAMIC_GRID" || NeonGlobals.currentSubMenuSelection == "RunAdhocFormula");

            var rangeValues = getGridValues(excelSheet, rangeObject.StartRow, rangeObject.StartColumn, rowRangeRowCount, rowRangeColumnCount, skipEmptyValue);
            // If nothing is read, the object keeps its previous values and size. A count of -1 (no
            // row or column range read yet) keeps the grid's own count in that direction.
            if (rangeValues != null && rangeValues.Count > 0)
            {
                rangeObject.Values = rangeValues;
                if (rowRangeRowCount != -1)
                    rangeObject.RowCount = rowRangeRowCount;
                if (rowRangeColumnCount != -1)
                    rangeObject.ColumnCount = rowRangeColumnCount;
            }
        }
    }
}
