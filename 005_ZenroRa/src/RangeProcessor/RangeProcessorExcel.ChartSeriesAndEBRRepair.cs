using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using ZenroRa.Properties;
using ZenroRa.ReportDesignApi;
using ZenroRa.UI;
using ZenroRa.UiApi;
using NorvoNor;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using static ZenroRa.UiApi.NeonFormulaDataStorage;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        private static void UpdateSeriesPoints(ChartSeriesProps oSeriesProps, Microsoft.Office.Interop.Excel.Series oSeries)
        {
            // Points are matched by position, so a count mismatch would give points the wrong
            // props; in that case nothing is restyled.
            if (oSeriesProps.m_arPoints.IsNull() || oSeriesProps.m_arPoints.Count != oSeries.Points().Count)
            {
                return;
            }

            bool bLineChart = oSeries.ChartType == XlChartType.xlLine;

            for (int index = 0; index < oSeries.Points().Count; index++)
            {
                ChartSeriesPointProps oPointProps = oSeriesProps.m_arPoints[index];
                // The first point's props are also applied to the series as a whole, so the series
                // format follows point 1 before the points are styled one by one.
                if (index == 0)
                {
                    ApplyChartSeriesFormat(bLineChart, oPointProps, oSeries.Format, oSeries.Border);
                }

                // Excel Points are 1-based while the props list is 0-based, so props item 0 goes
                // to Points(1).
                Microsoft.Office.Interop.Excel.Point nextPoint = oSeries.Points(index + 1);
                ApplyChartSeriesFormat(bLineChart, oPointProps, nextPoint.Format, nextPoint.Border);
            }
        }

        private static void ApplyChartSeriesFormat(bool bLineChart, ChartSeriesPointProps oPointProps, Microsoft.Office.Interop.Excel.ChartFormat oFormat, Border oBorder)
        {
            if (bLineChart)
            {
                // Line charts are coloured through the Border only; fill and line format are left
                // unchanged.
                oBorder.Color = oPointProps.m_rgbFormatLineForecolor;
            }
            else
            {
                Microsoft.Office.Interop.Excel.FillFormat oFill = oFormat.Fill;
                Microsoft.Office.Interop.Excel.LineFormat oLine = oFormat.Line;

                // -1 means no colour was recorded, so the existing fill is kept.
                if (oPointProps.m_rgbFormatFillForecolor != -1)
                {
                    oFill.ForeColor.RGB = oPointProps.m_rgbFormatFillForecolor;
                }

                // White line colours are skipped as well as -1, so a white outline is never
                // applied to filled series.
                if (
                    oPointProps.m_rgbFormatLineForecolor != -1 &&
                    oPointProps.m_rgbFormatLineForecolor != ColorTranslator.ToOle(Color.White)
                )
                {
                    oLine.ForeColor.RGB = oPointProps.m_rgbFormatLineForecolor;
                }
            }
        }

        private static void UpdateSeriesRanges(ChartSeriesProps oSeriesProps, Microsoft.Office.Interop.Excel.Series oSeries, Worksheet oSheet)
        {
            // Without values no SERIES formula is built; the series keeps its current ranges.
            if (oSeriesProps.arValues.IsNull())
            {
                return;
            }

            string sRcName = "";
            if (!oSeriesProps.rcName.IsNull())
            {
                sRcName = ReportDesignProcessor.R1C1FromRectJS(oSeriesProps.rcName, oSheet);
            }

            string sRcLabels = GenerateRectString(oSeriesProps.arLabels, oSheet);
            string sRcValues = GenerateRectString(oSeriesProps.arValues, oSheet);
            try
            {
                // The SERIES arguments are name, labels, values, plot order; an empty name or
                // label string leaves that argument blank, e.g. "=SERIES(,R1C1:R3C1,R1C2:R3C2,1)".
                oSeries.FormulaR1C1 = string.Format("=SERIES({0},{1},{2},{3})", sRcName, sRcLabels, sRcValues, oSeriesProps.iIndex);
            }
            catch (Exception ex)
            {
                // A rejected formula is logged as a warning and the series keeps its old binding,
                // so one bad series does not stop the others.
                Logger.Log(ex, LogLevel.Warning);
            }
        }

        private static string GenerateRectString(List<RectJS> arRects, Worksheet oSheet)
        {
            string sRects = "";
            if (!arRects.IsNull())
            {
                int iCount = 0;
                foreach (RectJS rcSpan in arRects)
                {
                    iCount++;
                    if (iCount > 1)
                    {
                        sRects += ",";
                    }
                    sRects += ReportDesignProcessor.R1C1FromRectJS(rcSpan, oSheet);
                }
                // Several areas must be wrapped in parentheses to act as one SERIES argument, e.g.
                // "(R1C1:R2C1,R5C1:R6C1)"; a single area stays unwrapped, and an empty or null
                // list gives "".
                if (iCount > 1)
                {
                    sRects = string.Format("({0})", sRects);
                }
            }
            return sRects;
        }

        /// <summary>
        /// Actually returns an A1 style label, naming kept consistent with ribbon callback
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string getCellLabel(int row, int column)
        {
            return ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(row, column);
        }

        public static bool IsExcelNeonFormulasPresentInSheet(object oSheetObj)
        {
            Worksheet oSheet = oSheetObj as Worksheet;
            // Non-worksheet sheets such as chart sheets come through as null and give false.
            return oSheet != null && NeonFormulasData.IsPresent(oSheet);
        }

        public static void RepairEBRFormulasAllSheets()
        {
            Workbook activeWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;
            // The active sheet is saved because each sheet is activated while it is repaired; it
            // is re-activated once the progress scope closes.
            Worksheet currSheet = NeonGlobals.excelApplication.ActiveSheet;

            using (new ProgressScope(false, Resources.ProgressBar_EBR_Repair_Caption, true))
            {
                // Populate the dialog list with all the sheets in the active workbook
                foreach (dynamic sheet in activeWorkbook.Worksheets)
                {
                    ProgressScope.AddDetailsItem(sheet as Worksheet);
                }
                ProgressScope.UpdateDetails();

                foreach (dynamic sheet in activeWorkbook.Worksheets)
                {
                    // Errors are gathered per sheet, so a sheet with suppressed errors is marked
                    // with an error status instead of its result.
                    using (new ErrorSuppressor())
                    {
                        WorksheetStatus.StatusEnum enResult = WorksheetStatus.StatusEnum.NotCompeleted;
                        try
                        {
                            if (ProgressScope.IsCancelled)
                            {
                                // After a cancel, sheets that were not reached keep their
                                // NotCompeleted status because the finally block still runs for the
                                // current sheet.
                                break;
                            }

                            ProgressScope.SetDetailStatus(sheet as Worksheet, WorksheetStatus.StatusEnum.BeginCompleted);
                            ZenroRa.Ribbon.ActivateSheetAndRestoreContext(sheet as Worksheet);
                            enResult = RepairEBRFormulasSheet(sheet as Worksheet)
                                ? WorksheetStatus.StatusEnum.Completed
                                : WorksheetStatus.StatusEnum.NotApplicable;
                        }
                        catch (Exception e)
                        {
                            // An exception on one sheet is shown to the user, the sheet stays
                            // NotCompeleted, and the loop goes on to the next sheet.
                            UserNotification.ShowMessage(e);
                        }
                        finally
                        {
                            List<string> arErrors = ErrorSuppressor.GetErrors();
                            if (arErrors.NotNull() && arErrors.Count > 0)
                            {
                                ProgressScope.SetDetailErrorStatus(sheet as Worksheet, arErrors);
                            }
                            else
                            {
                                ProgressScope.SetDetailStatus(sheet as Worksheet, enResult);
                            }
                        }
                    }
                }
            }
            ZenroRa.Ribbon.ActivateSheetAndRestoreContext(currSheet);
        }

        /// <summary>
        /// Searches for and repairs EBR formulas on the current worksheet
        /// </summary>
        public static void RepairEBRFormulasActiveSheet()
        {
            using (new ProgressScope(false, Resources.ProgressBar_EBR_Repair_Caption, false))
            {
                RepairEBRFormulasSheet(NeonGlobals.excelApplication.ActiveSheet);
            }
        }

        /// <summary>
        /// Searches for and repairs EBR formulas on the supplied worksheet
        /// </summary>
        /// <param name="oSheet">The Excel Sheet object to search for and repair formulas on</param>
        public static bool RepairEBRFormulasSheet(Worksheet oSheet)
        {
            // Returns false when the sheet has no old-format formulas, so callers can mark it
            // Skipped.
            ProgressScope.UpdateSummary(Resources.ProgressBar_EBR_Repair_Summary_Identifying);

            // Range and Formula metadata onbject, filter to only old format formulas
            List<NeonFormulaInfo> arOldFormulas =
                CommonImplHelper.FindNeonFormulasInEBR(oSheet.GetTrueUsedRange(true), NorvoNor.UiApi.UiDataPoint.Type.Any)
                .Where(oFormula => oFormula.NeonFormula.oldFormatFound).ToList();

            if (arOldFormulas.Count == 0)
            {
                return false;
            }

            int iFormulaCount = arOldFormulas.Count;
            int iFormula = -1;

            arOldFormulas.ForEach(oOldCellInfo =>
            {
                // Remove old formula properties
                ((Range)oOldCellInfo.Range).SetRangeNeonFormula(UiDataPoint.FromNeonFormula(oOldCellInfo.NeonFormula.ToNeonFormula()), "");

                // Apply new formula properties
                ((Range)oOldCellInfo.Range).SetRangeNeonFormulaSetDataExpression(((Range)oOldCellInfo.Range).GetRangeNeonFormulaSetDataExpression());

                // The counter starts at -1 and is pre-incremented, so the first formula reports 0
                // and then every 100th formula (0, 100, 200...) updates the summary; a sheet of
                // 250 formulas shows three updates.
                if (++iFormula % 100 == 0)
                {
                    ProgressScope.UpdateSummary(string.Format(Resources.ProgressBar_EBR_Repair_Summary_Repairing_Formula, oSheet.Name,
                                                                        iFormula, iFormulaCount));
                }
            });

            return true;
        }

        public static bool FindAll(Range oSelection, ref Range oFindAllRange, string sSearch)
        {
            try
            {
                if (oSelection.IsNull())
                {
                    return false;
                }

                oFindAllRange = null;
                ExcelRangeHelper oFoundRects = new ExcelRangeHelper();
                Range oFind = null;
                while (true)
                {
                    // WARNING: The following also sets the defaults and subsequent xlPrevious searches will
                    // begin with the new defaults.
                    oFind = oSelection.Find(sSearch, oFind.IsNull() ? Type.Missing : oFind, XlFindLookIn.xlFormulas, XlLookAt.xlPart, Type.Missing, XlSearchDirection.xlNext);
                    if (oFind.IsNull())
                    {
                        // Done
                        break;
                    }

                    // Check if we have already found this range
                    RangeRect rcFound = new RangeRect(oFind.Range2Rectangle());
                    // Find wraps around the selection instead of returning null, so a repeated
                    // rectangle is the only end signal once anything has been found; without this
                    // check the loop would never exit.
                    if (oFoundRects.Contains(rcFound))
                    {
                        // Done, single now repeated find the same range
                        break;
                    }

                    // Currently this code does not look for text in comments
                    oFoundRects.AddRange(rcFound);
                }

                // List contains the found ranges
                Range oFoundRanges = oFoundRects.GetEntireRange(oSelection.Parent);
                if (oFoundRanges.NotNull())
                {
                    oFindAllRange = oFoundRanges;
                    return true;
                }
            }
            finally
            {
                // Runs on every exit path, including the early return for a null selection,
                // because Find changes Excel's stored search settings for the user's next search.
                NeonFormulaPresent.RestoreExcelDefaultSearchParams();
            }
            return false;
        }

        /// <summary>
        /// Converts EQA formulae to MDX for the currently selected sheet.
        /// </summary>
        internal static void MDXConversionActiveSheet()
        {
            using (new ProgressScope(false, Resources.ProgressBar_EQAConvert_AllSheets_Caption, false))
            {
                MDXConvertSheet(NeonGlobals.excelApplication.ActiveSheet);
            }
        }

        /// <summary>
        /// Converts EQA formulae to MDX for the specified sheet.
        /// </summary>
        /// <param name="oSheet">The Excel Sheet to convert EQA formulae to MDX for.</param>
        public static bool MDXConvertSheet(Worksheet oSheet)
        {
            //update the progress bar to show that the sheet is identifying items that can be converted into MDX
            ProgressScope.UpdateSummary(Resources.ProgressBar_EQAConvert_Summary_Identifying);

            // Show the resolution form if there are any unresolved dimensions in MDX formulas
            List<MDXFormula> unresolvedMDXFormulas = new List<MDXFormula>();
            // Returns false without a dialog when nothing needs to be resolved.
            CollectSheetMDXFormulas(oSheet, ref unresolvedMDXFormulas);
            if (unresolvedMDXFormulas.Count == 0)
            {
                //we do not need to display the MDX Conversion Metadata Resolution screen if there are no unresolved cells
                return false;
            }

            ZenroRa.UI.MDX_Conversion.MDXConversionMetadataResolution mdxConversionMetadataResolution = new UI.MDX_Conversion.MDXConversionMetadataResolution(unresolvedMDXFormulas);
            // Anything other than OK cancels the conversion and leaves the sheet unchanged.
            if (mdxConversionMetadataResolution.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            // Sheet is converted in-place (oSheet overwritten with conversion result)
            ConvertSheetMDXFormulas(
                oSheet:                         oSheet,
                listCubeValues:                 unresolvedMDXFormulas,
                mapConnModel:                   mdxConversionMetadataResolution.ConnectionModelMapping,
                mapModelDimensionsResolver:     GetModelDimensionResolver(mdxConversionMetadataResolution.ConnectionModelMapping),
                bFillMissingDimensions:         mdxConversionMetadataResolution.FillMissingDimensions,
                bSimplify_IF_THEN_ELSE_Formula: true);

            return true;
        }
    }
}
