/*
 * Finds Excel CUBEVALUE and CUBEMEMBER formulas in the active workbook and converts each through
 * MDXFormula.Convert2EBR. MDXConversionAllSheets first collects formulas from every sheet so it
 * can stop early when there are none and hand them to the metadata resolution dialog. It then
 * builds one default dimension resolver per model and walks the sheets again, collecting and
 * converting each sheet's formulas on its own. Each sheet gets a progress status of its own. The
 * static fields hold formula names, delimiters and quote-splicing fragments used when building
 * formula text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using NorvoNor;
using ZenroRa.UiApi;
using ZenroRa.UI;
using static ZenroRa.UiApi.ModelSetupDesign;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        #region Formula conversion

        private static String m_sNeonExcelDataFormula = "SpotlightData";
        private static String m_sNeonExcelMetadataFormula = "SpotlightMetadata";
        private static String m_sNeonExcelCalcFormula = "SpotlightFormula";
        private static String m_sNeonExcelCommentFormula = "SpotlightComments";

        /// <summary>
        /// The delimiter is stored with its surrounding double quotes; the CRLF variant below puts
        /// a line break on each side of that quoted text.
        /// </summary>
        private static String m_sNeonExcelDefinitionDelimiter = "\"A1950CEE88E7490F9ED482AF30EE80F7\"";
        private static String m_sNeonExcelDefinitionDelimiterCRLF = Environment.NewLine + m_sNeonExcelDefinitionDelimiter + Environment.NewLine;
        private static String m_sNeonExcelCommentDefinitionDelimiter = "\"5C8FC4CD653B43988AFFEE25F7F95046\"";
        private static String m_sNeonExcelCommentDefinitionDelimiterCRLF = Environment.NewLine + m_sNeonExcelCommentDefinitionDelimiter + Environment.NewLine;

        // Single quotes will be broken to small pieces (strings around concatenation) to avoid quote sequences like this:
        //                          ""AAA""
        // that are misinterpreted by Excel by default.
        private static String m_sNeonExcelFormulaSingleQuoteEncoding = "\"&CHAR(34)&\"";
        // Rewrite parameter cells as:
        //                          "&CELL_REFERENCE&"
        // always enclose cell reference inside [&] characters.
        private static String m_sNeonExcelParameterCellReferenceBeginnig = "\"&";
        private static String m_sNeonExcelParameterCellReferenceEnding = "&\"";

        /// <summary>
        /// This pair splices a cell in through SUBSTITUTE, so the result reads
        /// "&amp;SUBSTITUTE(REF,"""","\""")&amp;". In Excel, """" is a one-character string holding
        /// a double quote, so a cell value a"b is inserted as a\"b.
        /// </summary>
        private static String m_sNeonExcelParameterCellReferenceBeginnigNew = "\"&SUBSTITUTE(";
        private static String m_sNeonExcelParameterCellReferenceEndingNew = ",\"\"\"\",\"\\\"\"\")&\"";

        /// <summary>
        /// Converts one sheet's already collected formulas in list order. It updates the progress
        /// summary every 100 formulas and shares one ExcelRefResolution across the whole sheet.
        /// </summary>
        private static void ConvertSheetMDXFormulas(Worksheet oSheet, List<MDXFormula> listCubeValues, Dictionary<string, ModelInfo> mapConnModel, Dictionary<string, NeonFormulaManager.DistinctDimensionMembersMap> mapModelDimensionsResolver, bool bFillMissingDimensions, bool bSimplify_IF_THEN_ELSE_Formula)
        {
            string sWorksheetName = oSheet.Name;
            int iFormulaCount = listCubeValues.Count;
            int iFormula = -1;

            ExcelRefResolution refExcelRefResolution = new ExcelRefResolution();
            foreach (MDXFormula oMDXFormula in listCubeValues)
            {
                // Post-increment tests the old value. On the first formula the test sees -1, so
                // the first update comes on the second formula and shows 1; after that it shows
                // 101, 201 and so on.
                if (iFormula++ % 100 == 0)
                {
                    ProgressScope.UpdateSummary(string.Format(Properties.Resources.ProgressBar_EQAConvert_Summary_Converting_Count, sWorksheetName, iFormula, iFormulaCount));
                }

                // The dictionary indexer throws when a formula's connection string has no mapping.
                // In MDXConversionAllSheets that exception is caught per sheet and shown to the
                // user.
                string connmodel = mapConnModel[oMDXFormula.ConnString].m_sName;
                oMDXFormula.Convert2EBR(connmodel, refExcelRefResolution, mapModelDimensionsResolver, bFillMissingDimensions, bSimplify_IF_THEN_ELSE_Formula);
            }
        }

        /// <summary>
        /// Builds one resolver per distinct model name from the dialog's mapping, keyed by model
        /// name rather than by connection string. Each resolver is filled with defaults and does
        /// not depend on any sheet, so it is built once and reused for every sheet.
        /// </summary>
        private static Dictionary<string, NeonFormulaManager.DistinctDimensionMembersMap> GetModelDimensionResolver(Dictionary<string, ModelInfo> mapConnModel)
        {
            var mapModelDimensionsResolver = new Dictionary<string, NeonFormulaManager.DistinctDimensionMembersMap>();
            foreach (var model in mapConnModel.Values)
            {
                // Every dimension is filled with defaults for the model, with data points and
                // without attribute dimensions.
                var mapDimensionsResolver = new NeonFormulaManager.DistinctDimensionMembersMap(null);
                mapDimensionsResolver.FillAllDimensionsWithDefaults(model.m_sName, string.Empty, NorvoNor.UiApi.UiDataPoint.Type.DataPoint, null, NeonFormulaManager.DistinctDimensionMembersMap.AttributesUsage.ExcludeAttributes);
                // Two connections may map to the same model name; they share one resolver entry,
                // which holds the same defaults either way.
                mapModelDimensionsResolver[model.m_sName] = mapDimensionsResolver;
            }

            return mapModelDimensionsResolver;
        }

        /// <summary>
        /// Appends the sheet's CUBEVALUE formulas, then its CUBEMEMBER formulas, to the caller's
        /// list and never clears it. Because of that, the same list can gather formulas from
        /// several sheets in turn.
        /// </summary>
        public static void CollectSheetMDXFormulas(Worksheet oSheet, ref List<MDXFormula> listMDXFormulas)
        {
            Range oUsedRange = null;
            using (new PauseExcelWindowRedrawsAndEvents(false))
            {
                try
                {
                    // Excel's SpecialCells throws when the sheet has no formula cells; that case
                    // is logged and the list is left unchanged.
                    oUsedRange = oSheet.Cells.SpecialCells(XlCellType.xlCellTypeFormulas, Type.Missing);
                }
                catch (Exception oException)
                {
                    Logger.Log(oException, LogLevel.Error);
                    return;
                }
            }

            Range oMDXFormulas_CubeValues = null;
            Range oMDXFormulas_CubeMember = null;

            bool bFoundValues = RangeProcessorExcel.FindAll(oUsedRange, ref oMDXFormulas_CubeValues, "CUBEVALUE(");
            bool bFoundMembers = RangeProcessorExcel.FindAll(oUsedRange, ref oMDXFormulas_CubeMember, "CUBEMEMBER(");
            // Either search can match on its own, so each range is null-checked separately before
            // it is counted and collected.
            if (!bFoundValues && !bFoundMembers) return;    // no cube formulas are in the worksheet!

            int iFormula = -1;
            int iFormulaCount = 0;
            // The total spans both ranges and is only the denominator for progress text; the
            // formulas IsMDXFormula rejects still count toward it.
            if (oMDXFormulas_CubeValues.NotNull())
                iFormulaCount += oMDXFormulas_CubeValues.Count;
            if (oMDXFormulas_CubeMember.NotNull())
                iFormulaCount += oMDXFormulas_CubeMember.Count;

            if (oMDXFormulas_CubeValues.NotNull())
                RangeProcessorExcel.CollectRangeFormulas(listMDXFormulas, oMDXFormulas_CubeValues, true, iFormulaCount, ref iFormula);
            if (oMDXFormulas_CubeMember.NotNull())
                RangeProcessorExcel.CollectRangeFormulas(listMDXFormulas, oMDXFormulas_CubeMember, false, iFormulaCount, ref iFormula);
        }

        /// <summary>
        /// Adds only the cells that IsMDXFormula accepts. bCubeValue tells it which of the two cube
        /// functions the range was found for.
        /// </summary>
        static private void CollectRangeFormulas(List<MDXFormula> listMDXFormulas, Range oMDXFormulas, bool bCubeValue, int iFormulaCount, ref int iFormula)
        {
            string sWorksheetName = oMDXFormulas.Parent.Name;
            foreach (Range oMDXFormula in oMDXFormulas)
            {
                // The counter is passed by ref, so numbering continues from the CUBEVALUE range
                // into the CUBEMEMBER range. Pre-increment from -1 makes the first update show 0,
                // then 100, 200 and so on.
                if (++iFormula % 100 == 0)
                {
                    ProgressScope.UpdateSummary(string.Format(Properties.Resources.ProgressBar_EQAConvert_Summary_Identifying_Count, sWorksheetName, iFormula, iFormulaCount));
                }

                MDXFormula oMDXFormulaInfo = null;
                if (MDXFormula.IsMDXFormula(oMDXFormula, out oMDXFormulaInfo, bCubeValue, true))
                {
                    listMDXFormulas.Add(oMDXFormulaInfo);
                }
            }
        }

        /// <summary>
        /// Runs a two-pass conversion of every worksheet in the active workbook, then reactivates
        /// the sheet that was active at the start.
        /// </summary>
        internal static void MDXConversionAllSheets()
        {
            var oWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;
            Worksheet oCurrActiveExcelSheet = NeonGlobals.excelApplication.ActiveSheet;
            Dictionary<string, ModelInfo> mapConnModel = null;
            bool bFillMissingDimensions = false;

            // This workbook-wide list serves only the emptiness check and the dialog; conversion
            // later re-collects formulas sheet by sheet.
            List<MDXFormula> listMDXFormulas = new List<MDXFormula>();
            using (new ProgressScope(false, Properties.Resources.ProgressBar_EQAConvert_Summary_Identifying))
            {
                ProgressScope.UpdateSummary(Properties.Resources.ProgressBar_EQAConvert_Summary_Identifying);
                foreach (Worksheet oWorksheet in oWorkbook.Worksheets)
                {
                    RangeProcessorExcel.CollectSheetMDXFormulas(oWorksheet, ref listMDXFormulas);
                }
            }
            // With no cube formulas anywhere, it returns before showing the dialog, so no sheet is
            // activated and none needs restoring.
            if (listMDXFormulas.Count == 0) return;

            var dlgMetadataResolution = new UI.MDX_Conversion.MDXConversionMetadataResolution(listMDXFormulas);
            if (dlgMetadataResolution.ShowDialog() != DialogResult.OK) return;
            mapConnModel = dlgMetadataResolution.ConnectionModelMapping;
            bFillMissingDimensions = dlgMetadataResolution.FillMissingDimensions;

            // Every sheet is listed in the details first, so sheets not yet reached, or skipped
            // after a cancel, stay visible with their pending entries.
            using (new ProgressScope(false, Properties.Resources.ProgressBar_EQAConvert_AllSheets_Caption, true))
            {
                foreach (Worksheet oWorksheet in oWorkbook.Worksheets)
                    ProgressScope.AddDetailsItem(oWorksheet);
                ProgressScope.UpdateDetails();

                var mapModelDimensionsResolver = RangeProcessorExcel.GetModelDimensionResolver(mapConnModel);
                foreach (Worksheet oWorksheet in oWorkbook.Worksheets)
                {
                    // One ErrorSuppressor scope per sheet, so the errors read in the finally block
                    // belong only to that sheet.
                    using (new ErrorSuppressor())
                    {
                        WorksheetStatus.StatusEnum wsStatus = WorksheetStatus.StatusEnum.Completed;
                        try
                        {
                            // Breaking inside the try still runs the finally block. The sheet
                            // being checked is therefore marked with its initial Completed status, or
                            // with its errors, and later sheets keep their pending entries.
                            if (ProgressScope.IsCancelled)
                                break;
                            ProgressScope.SetDetailStatus(oWorksheet, WorksheetStatus.StatusEnum.BeginCompleted);
                            Ribbon.ActivateSheetAndRestoreContext(oWorksheet); // scroll to show what is being analyzed
                            List<MDXFormula> listMDXFormulasPerSheet = new List<MDXFormula>();
                            // Formulas are collected again for this sheet alone, because
                            // ConvertSheetMDXFormulas takes a single sheet's list.
                            RangeProcessorExcel.CollectSheetMDXFormulas(oWorksheet, ref listMDXFormulasPerSheet);
                            if (listMDXFormulasPerSheet.Count > 0)
                            {
                                // The last argument, true, always asks for IF_THEN_ELSE
                                // simplification; no dialog choice controls it.
                                RangeProcessorExcel.ConvertSheetMDXFormulas(oWorksheet, listMDXFormulasPerSheet, mapConnModel, mapModelDimensionsResolver, bFillMissingDimensions, true);
                                wsStatus = WorksheetStatus.StatusEnum.Completed;
                            }
                            else
                            {
                                wsStatus = WorksheetStatus.StatusEnum.NotApplicable;
                            }
                        }
                        catch (Exception oException)
                        {
                            UserNotification.ShowMessage(oException);
                            // The finally block still runs after continue. It records the
                            // suppressed errors or the status last assigned, which is Completed if the
                            // failure came before conversion finished.
                            continue;
                        }
                        finally
                        {
                            // Suppressed errors take precedence: if any were gathered, the sheet
                            // shows an error status instead of wsStatus.
                            List<String> listErrors = ErrorSuppressor.GetErrors();
                            if (listErrors.NotNull() && listErrors.Count > 0)
                                ProgressScope.SetDetailErrorStatus(oWorksheet, listErrors);
                            else
                                ProgressScope.SetDetailStatus(oWorksheet, wsStatus);
                        }
                    }
                }
            }


            // This line runs after the loop ends, including after a cancel, and brings back the
            // sheet the user had active before the conversion began.
            Ribbon.ActivateSheetAndRestoreContext(oCurrActiveExcelSheet);
        }

        #endregion
    }
}
