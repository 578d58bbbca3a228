/*
 * Draws a "Predict Signals" line chart below the sheet's used range from the first predict-chart
 * range, and records formula text for each formula-attachment cell. It also groups format ranges
 * so each group is applied once. UpdateCalculationFormulaAttachment rebuilds the shared
 * NeonGlobals.formulaAttachmentCells dictionary, keyed by A1 address, then calls
 * UpdateSpotlightCalcFormula. That method walks the dictionary on the active sheet and hands each
 * entry to SetFormulaForCell, which writes a calc-function formula and locks the cell.
 * ApplyCommonFormats groups ranges by type and first value before calling
 * RangeProcessorCommon.SetCommonRangesFormat once per group.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using NorvoNor;
using ZenroRa.UiApi;
using ZenroRa.Properties;
using System.Drawing;
using ExcelWorksheet = Microsoft.Office.Interop.Excel.Worksheet;
using ExcelRange = Microsoft.Office.Interop.Excel.Range;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        //Creates Predict Chart
        private static void UpdatePredictChart(ExcelRanges excelRanges, ExcelWorksheet excelSheet)
        {
            // Only the first PredictChart range is charted, and a null or empty list draws
            // nothing.
            if (excelRanges.PredictChart != null && excelRanges.PredictChart.Count > 0)
            {
                try
                {
                    ExcelRangeObject predictChartRange = excelRanges.PredictChart[0];
                    string firstCell = getCellLabel(predictChartRange.StartRow, predictChartRange.StartColumn);
                    // The last cell is StartRow + RowCount - 1 and StartColumn + ColumnCount - 1,
                    // so a range that starts at row 5 with 8 rows ends at row 12.
                    string lastCell = getCellLabel(predictChartRange.StartRow + predictChartRange.RowCount - 1, predictChartRange.StartColumn + predictChartRange.ColumnCount - 1);

                    //Compute chart position
                    ExcelRange oRange = excelSheet.UsedRange;
                    // The chart goes three row heights below the used range. The mean row height is
                    // used, because RowHeight is null when rows in the used range differ in height.
                    double topPos = oRange.Height / oRange.Rows.Count * (oRange.Rows.Count + 3);
                    // The chart's left edge lines up with the used range, and its size is fixed at
                    // 800 by 200 points.
                    double leftPos = oRange.Left;
                    double width = 800;
                    double height = 200;

                    //Add Chart
                    Chart oChart = excelSheet.ChartObjects().Add(leftPos, topPos, width, height).Chart;
                    // This is the chart's base type; in the multi-column branch every series sets
                    // its own type below.
                    oChart.ChartType = XlChartType.xlLineMarkersStacked;
                    oChart.HasLegend = true;
                    oChart.HasTitle = true;

                    //Get range to show in chart
                    ExcelRange oRangeToChart = excelSheet.Range[firstCell, lastCell]; 

                    // With two or fewer columns the whole range is the source data, and the
                    // category order is reversed.
                    if (oRangeToChart.Columns.Count <= 2)
                    {
                        // Reverse the plot order of the category axis
                        oChart.SetSourceData(oRangeToChart, Type.Missing);
                        oChart.Axes(XlAxisType.xlCategory, XlAxisGroup.xlPrimary).ReversePlotOrder = true;
                    }
                    else
                    {
                        // Rows are split by absolute sheet row number: rows 8 and 12 go to
                        // dateRow, and all other rows become data series.
                        var list = new List<ExcelRange>();
                        var dateRow = new List<ExcelRange>();
                        ExcelRange outcome = null;

                        foreach (ExcelRange row in oRangeToChart.Rows)
                        {
                            if (row.Row != 8 && row.Row != 12)
                            {
                                list.Add(row);
                            }
                            else
                            {
                                dateRow.Add(row);
                            }
                        }
                        foreach (ExcelRange row in list)
                        {
                            outcome = outcome == null ? row : excelSheet.Application.Union(outcome, row);
                        }

                        // Only dateRow[0] becomes the X axis, so when both row 8 and row 12 are in
                        // range, row 12 is neither plotted nor used as categories. If neither row
                        // is in range, no series are added here.
                        if (dateRow != null && dateRow.Count > 0)
                        {
                            (dateRow[0].Cells[1, Type.Missing] as ExcelRange).Value = "";
                            // The X categories are the date row minus its first (label) cell,
                            // which was just blanked: shift one column right and take ColumnCount
                            // - 1 cells, so a 13-column row gives 12 categories.
                            ExcelRange oRangeOfX = dateRow[0];
                            oRangeOfX = oRangeOfX.Offset[0, 1].Resize[1, dateRow[0].Columns.Count - 1];
                            int i = 0;
                            // See Setting "#" No. Marker Options for the Selected Data Series 
                            //in Excel http://support.microsoft.com/kb/307455/en-us
                            foreach (ExcelRange oRangeOfYs in list)
                            {
                                Series series = oChart.SeriesCollection().NewSeries();
                                // The first cell of each data row is the series name; an empty
                                // first cell makes Value null, and the exception goes to the catch
                                // below.
                                series.Name = oRangeOfYs.Cells[1, 1].Value.ToString();
                                // This takes ColumnCount - 1 values after the label, as many
                                // as the X range has. For a 13-column row that is 12 values
                                // against 12 X categories.
                                series.Values = oRangeOfYs.Offset[0, 1].Resize[1, oRangeOfYs.Columns.Count - 1].Value;
                                series.XValues = oRangeOfX;
                                // Sheet rows 10 and 11 are drawn as grey area series and do not
                                // use up a palette color.
                                if (oRangeOfYs.Row == 10 || oRangeOfYs.Row == 11)
                                {
                                    series.ChartType = XlChartType.xlArea;
                                    series.Interior.Color = ColorTranslator.FromHtml(UiConstants.SignalsGraph_GreyArea);
                                }
                                else
                                {
                                    series.ChartType = XlChartType.xlLineMarkers;
                                    // The color index counts only line series and wraps to 1, not
                                    // 0, so palette entry 0 is used once. With four colors the
                                    // order is 0,1,2,3,1,2,3.
                                    if (i >= UiConstants.SignalsGraph_CurrBudget.Length) i = 1;
                                    series.Border.Color = ColorTranslator.FromHtml(UiConstants.SignalsGraph_CurrBudget[i]);
                                    series.MarkerStyle = XlMarkerStyle.xlMarkerStyleCircle;
                                    series.MarkerForegroundColor = series.Border.Color;
                                    // Markers are white circles outlined in the line's own color.
                                    series.MarkerBackgroundColor = ColorTranslator.ToOle(Color.White);
                                    i++;
                                }
                            }
                        }
                    }
                    // Set the chart legend.
                    Legend oLegend = oChart.Legend;
                    // The legend, title and tick-label settings below apply in both branches.
                    oLegend.Position = XlLegendPosition.xlLegendPositionBottom;
                    oLegend.Font.Size = 10;
                    oChart.ChartTitle.Text = "Predict Signals";
                    // Low tick labels stay at the bottom of the plot area wherever the value axis
                    // crosses.
                    oChart.Axes(XlAxisType.xlCategory, XlAxisGroup.xlPrimary).TickLabelPosition = XlTickLabelPosition.xlTickLabelPositionLow;
                    // End Chart Code
                }
                catch (Exception ex)
                {
                    UserNotification.ShowMessage(ex);
                    // The user is shown the error, and the rethrow still lets the caller see the
                    // failure.
                    throw;
                }
            }
        }

        private static bool IsR1C1Notation(string input)
        {
            // Matches relative (R[-1]C[2]), absolute (R3C4) and mixed R1C1 references, ignoring
            // case. Because the digits are optional, a bare word such as "RC" also matches.
            string r1c1RefsRegEx = @"(R\[-?\d*\]C\[-?\d*\])|(\bR\d*?C\[-?\d*\])|(R\[-?\d*\]C\d*?\b)|(\bR\d*?C\d*?\b)";
            if (System.Text.RegularExpressions.Regex.Match(input, r1c1RefsRegEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                return true;
            return false;
        }

        private static void UpdateCalculationFormulaAttachment(ExcelRanges excelRanges, ExcelWorksheet excelSheet)
        {
            // With no attachments the method returns before the shared dictionary is replaced.
            if (excelRanges.FormulaAttachment.IsNullOrDefault() || excelRanges.FormulaAttachment.Count <= 0)
                return;

            // The shared dictionary is replaced on each call, so entries from an earlier run are
            // dropped before it is refilled.
            NeonGlobals.formulaAttachmentCells = new Dictionary<string, FormulaAttachentCell>();
            foreach (ExcelRangeObject formulaAttachment in excelRanges.FormulaAttachment)
            {
                try
                {
                    System.Text.StringBuilder formula = new System.Text.StringBuilder();
                    // "formulas" holds indices into m_formulaInfo; a missing option gives an empty
                    // array and so an empty formula string.
                    List<int> formulaIndexList = formulaAttachment.m_mapSupplementalInfo.GetOption<Newtonsoft.Json.Linq.JArray>("formulas", new Newtonsoft.Json.Linq.JArray()).ToObject<List<int>>();
                    for (int i = 0; i < formulaIndexList.Count; i++)
                    {
                        int ReferenceNodeIndex = formulaIndexList[i];

                        formula.Append(excelRanges.m_formulaInfo[ReferenceNodeIndex]);
                        // Entries are joined by line breaks with none after the last, so indices
                        // [3,7] give info[3], a newline, then info[7].
                        if (i != formulaIndexList.Count - 1)
                        {
                            formula.AppendLine();
                        }
                    }

                    String strFormula = formula.ToString();
                    // Double quotes become two single quotes because SetFormulaForCell later puts
                    // this text inside a quoted string literal in a formula.
                    strFormula = strFormula.Replace("\"", "''");
                    ExcelRangeHelper rangeHelper = new ExcelRangeHelper();
                    rangeHelper.AddRange(formulaAttachment.StartRow,
                        formulaAttachment.StartColumn,
                        formulaAttachment.StartRow + formulaAttachment.RowCount - 1,
                        formulaAttachment.StartColumn + formulaAttachment.ColumnCount - 1);
                    // Each element yielded for the attachment's rectangle stores the shared
                    // formula text together with its current value.
                    foreach (ExcelRange oRow in rangeHelper.GetEntireRange(excelSheet))
                    {
                        FormulaAttachentCell formulaAttachmentCell = new FormulaAttachentCell();
                        formulaAttachmentCell.formula = strFormula;
                        formulaAttachmentCell.value = oRow.Value;

                        // The key is the A1 address of the element; when attachments overlap, the
                        // later one overwrites the earlier entry.
                        string cellAddress = oRow.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                        if (NeonGlobals.formulaAttachmentCells.ContainsKey(cellAddress) == true)
                        {
                            NeonGlobals.formulaAttachmentCells[cellAddress] = formulaAttachmentCell;
                        }
                        else
                        {
                            NeonGlobals.formulaAttachmentCells.Add(cellAddress, formulaAttachmentCell);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing attachment is logged and the loop goes on; entries it added before
                    // failing remain in the dictionary.
                    Logger.Log(ex);
                }
            }

            if (excelRanges.FormulaAttachment != null && excelRanges.FormulaAttachment.Count > 0)
            {
                // The formulas are written only after every attachment has been recorded.
                UpdateSpotlightCalcFormula(excelRanges);
            }
        }

        public static void UpdateSpotlightCalcFormula(ExcelRanges excelRanges)
        {
            try
            {
                AddIn calcFormulaAddIn = NeonGlobals.excelApplication.AddIns[NeonGlobals.SpotlightFormulaTxt];
                // When the add-in is missing or not installed, the cells keep their values and no
                // formulas are written.
                if (calcFormulaAddIn == null || calcFormulaAddIn.Installed == false)
                    return;

                // Addresses are resolved on whichever sheet is active, not on a sheet passed in.
                ExcelWorksheet excelSheet = NeonGlobals.excelApplication.ActiveSheet as ExcelWorksheet;
                foreach (KeyValuePair<string, FormulaAttachentCell> formulaAttachmentCell in NeonGlobals.formulaAttachmentCells)
                {
                    SetFormulaForCell(excelSheet.Range[formulaAttachmentCell.Key], formulaAttachmentCell.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public static void SetFormulaForCell(ExcelRange oRange, FormulaAttachentCell formulaAttachment)
        {
            try
            {
                string strFormula = formulaAttachment.formula;
                // Long text is cut to FormulaTextThreshold characters including the "...", so a
                // threshold of 255 keeps 252 characters plus three dots.
                if (strFormula.Length > UiConstants.FormulaTextThreshold)
                {
                    strFormula = strFormula.Substring(0, UiConstants.FormulaTextThreshold - 3) + "...";
                }
                // Builds a formula of the form =NAME("text"); the earlier quote replacement keeps
                // this string literal intact.
                string strCalcFormula = string.Format(@"={0}(""{1}"")", m_sNeonExcelCalcFormula, strFormula);
                oRange.Formula = strCalcFormula;
                // Any data validation on the cell is removed once the formula is set.
                oRange.Validation.Delete();

                ExcelRange oMergeArea = oRange.MergeArea;
                // For a merged cell the whole merge area is locked; locking only takes effect
                // while the sheet is protected.
                if (oMergeArea.Count > 1)
                    oMergeArea.Locked = true;
                else
                    oRange.Locked = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller's loop still handles the
                // remaining cells.
                Logger.Log(ex);
            }
        }

        public static void ApplyCommonFormats(List<ExcelRangeObject> listFormats, ExcelWorksheet excelSheet)
        {
            ProgressScope.UpdateSummary(Resources.Progress_Summary_DisplayGrid_ApplyFormatting);

            // Consolidate the formats into passes to iterate through the cells only a bare minimum number of times

            // Step 1 - Group common formats together
            Dictionary<string, List<ExcelRangeObject>> commonFormattingPassList = new Dictionary<string, List<ExcelRangeObject>>();
            foreach (ExcelRangeObject excelRange in listFormats)
            {
                // Chart cells with more than one value are skipped, as are merge cells, IMAGE,
                // GLOBAL and apply_to_column ranges.
                if (excelRange.Type == "chartcell"
                    && excelRange.Values.Count > 1)
                {
                    continue;
                }
                if(excelRange.Type == "mergecell"
                    || excelRange.Type == "IMAGE"
                    || excelRange.Type == "GLOBAL"
                    || excelRange.m_mapSupplementalInfo.GetOption<bool>("apply_to_column", false))
                {
                    continue;
                }

                // If multiple cells in the same range(Probably not) but in case we only pick the text specified
                string sConId = "type|" + excelRange.Type + "|value|" + excelRange.Values[0];
                if (commonFormattingPassList.ContainsKey(sConId))
                {
                    commonFormattingPassList[sConId].Add(excelRange);
                }
                else
                {
                    List<ExcelRangeObject> newFormatList = new List<ExcelRangeObject>();
                    newFormatList.Add(excelRange);
                    commonFormattingPassList.Add(sConId, newFormatList);
                }
            }

            int currFormatCount = 0;
            int totalFormatCount = commonFormattingPassList.Keys.Count;

            // Step 2 - Process each identical pass
            foreach (string key in commonFormattingPassList.Keys)
            {
                // Update progress for every pass
                if (++currFormatCount % 1 == 0)
                {
                    ProgressScope.UpdateSummary(string.Format(Resources.Progress_Summary_DisplayGrid_Formatting_Index, currFormatCount, totalFormatCount));
                }
                // Each group's ranges go to SetCommonRangesFormat together as one list.
                RangeProcessorCommon.SetCommonRangesFormat(commonFormattingPassList[key], excelSheet);
            }
        }
    }
}
