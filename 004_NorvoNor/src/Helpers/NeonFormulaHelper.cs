using System;
using System.Collections.Generic;
using System.Drawing;

using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;

namespace NorvoNor.Helpers
{
    /// <summary>
    /// Finds reporting formulas in the workbook, refreshes their values from the server and checks
    /// the selection for data formulas.
    /// </summary>
    public class NeonFormulaHelper
    {
        /// <summary>
        /// This method will collect all POV formulas in the workbook
        /// </summary>
        public static List<UiDataPoint> CollectPOV()
        {
            // User progress
            ProgressScope.UpdateSummary("Collecting Background POV");

            // Only formulas typed POV are kept, in workbook order, and duplicates are not removed.
            List<UiDataPoint> listPOVs = new List<UiDataPoint>();

            // Query the excel file for all defined formula & setup the extra formula data to query
            // Ignore error, Spotlight excel plugin should check file
            bool bError;
            // A null range asks for formulas across the whole workbook.
            List<NeonFormulaInfo> listFormulaToQuery = NorvoNorCF.Get.ListNeonFormulas(null, UiDataPoint.Type.Any, out bError);
            int iCount = 0;
            foreach (NeonFormulaInfo info in listFormulaToQuery)
            {
                // Progress is reported on the first item and then every 100 items, after the
                // increment, so the shown count starts at 1.
                if (iCount++ % 100 == 0)
                {
                    // User progress
                    ProgressScope.UpdateSummary($"Collecting Background POV - {iCount} / {listFormulaToQuery.Count}");
                }

                if (info.NeonFormula.GetFormulaType() == UiDataPoint.Type.POV)
                {
                    listPOVs.Add(info.NeonFormula);
                }
            }

            return listPOVs;
        }

        /// <summary>
        /// This method will collect all excel formulas & query Spotlight server for value
        /// </summary>
        public static void RefreshNeonFormulas(out List<UiDataPoint> listPOVs, out List<SubVarRun.SubVarRunInfo> listSubVars)
        {
            // User progress
            ProgressScope.UpdateSummary("Refreshing Spotlight Data");

            listPOVs = new List<UiDataPoint>();

            // Query the excel file for all defined formula & setup the extra formula data to query
            NeonFormulasData neonFormulasQueryData = new NeonFormulasData();
            // Ignore error, Spotlight excel plugin should check file
            bool bError;
            List<NeonFormulaInfo> listFormulaToQuery = NorvoNorCF.Get.ListNeonFormulas(null, UiDataPoint.Type.Any, out bError);
            int iCount = 0;
            foreach (NeonFormulaInfo info in listFormulaToQuery)
            {
                if (iCount++ % 100 == 0)
                {
                    // User progress
                    ProgressScope.UpdateSummary($"Collecting Formulas - {iCount} / {listFormulaToQuery.Count}");
                }

                if (info.NeonFormula.GetFormulaType() == UiDataPoint.Type.POV)
                {
                    listPOVs.Add(info.NeonFormula);
                }

                // The query map holds each distinct formula only once, while the write-back loop
                // still visits every cell, so shared formulas get the same result in every cell.
                if (!neonFormulasQueryData.ContainsKey(info.NeonFormula))
                {
                    // Some formulas re-used like POV, DRVR
                    neonFormulasQueryData.Add(info.NeonFormula, new NeonFormulaData());
                }
            }

            listSubVars = new List<SubVarRun.SubVarRunInfo>();
            string strError = "";
            // Substitution variables are attached only when a run is active; otherwise the query
            // goes out without them.
            if (NorvoNorCF.Get.IsSubstVarsRun(ref listSubVars, ref strError))
            {
                neonFormulasQueryData.SetSubVars(listSubVars);
            }

            // User progress
            ProgressScope.UpdateSummary($"Querying Server");

            // Query the Spotlight server using the excel formula
            NeonFormulasData queryResults = ServerData.QueryServerData(neonFormulasQueryData);

            using (NumberFormatting numberFormatting = new NumberFormatting())
            {
                // POST cell value back to excel
                iCount = 0;
                foreach (NeonFormulaInfo info in listFormulaToQuery)
                {
                    if (iCount++ % 100 == 0)
                    {
                        // User progress
                        ProgressScope.UpdateSummary($"Updating Formulas - {iCount} / {listFormulaToQuery.Count}");
                    }
                    // Formulas the server returned nothing for are skipped and keep their current
                    // cell contents.
                    if (queryResults.ContainsKey(info.NeonFormula))
                    {
                        // Each result is read back as text; for data points that text is first
                        // stored unformatted and then replaced by its display form.
                        string stQueryData = queryResults[info.NeonFormula].GetExcelValue().ToString();

                        Color colorFont = Color.Empty;
                        bool bValidFormat = false;
                        if (info.NeonFormula.GetFormulaType() == UiDataPoint.Type.DataPoint)
                        {
                            NorvoNorCF.Get.SetFormulaUnformattedValue(info.Range, stQueryData);
                            string numberFormat = NorvoNorCF.Get.GetFormulaNumberFormat(info.Range);
                            // Cells with no number format of their own fall back to thousands
                            // separators with negatives in parentheses, so 1234 shows as 1,234 and
                            // -1234 as (1,234).
                            if (string.IsNullOrWhiteSpace(numberFormat))
                                numberFormat = "#,##0_);(#,##0)";
                            NumberFormatting.Format(ref stQueryData, numberFormat, out bValidFormat, out colorFont);
                        }

                        // If number format is used then excel will set the cell with that format
                        NorvoNorCF.Get.SetFormulaValue(info.Range, stQueryData, info.NeonFormula.GetFormulaType());
                        // The font colour is only applied when the number format was accepted, so
                        // non-data-point formulas and failed formats keep their existing colour.
                        if (bValidFormat)
                        {
                            NorvoNorCF.Get.SetFormulaValueColor(info.Range, colorFont);
                        }
                    }
                }
            }

            // Update chart cache
            NorvoNorCF.Get.AfterRefresh(null, queryResults);
        }

        /// <summary>
        /// This method will verify if selections are a single formula or multiple datapoints
        /// </summary>
        public static bool IsFormulaSelected(bool bSingle, object oSelection)
        {
            // Verify at least 1 datapoint is selected
            bool bDummy = false;
            List<NeonFormulaInfo> listSelectedFormulas = null;
            try
            {
                // A failure while listing the selection is logged and treated as no data point
                // being selected.
                listSelectedFormulas = NorvoNorCF.Get.ListNeonFormulas(oSelection, UiDataPoint.Type.DataPoint, out bDummy);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }

            // Selection must be defined & always non bSingle i.e. has to be a datapoint for cut & fill
            if (listSelectedFormulas.NotNull())
            {
                int iCount = listSelectedFormulas.Count;
                if (iCount > 0)
                {
                    // Either called for being non-single select or only 1 item
                    if ((bSingle && iCount == 1) || !bSingle)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
