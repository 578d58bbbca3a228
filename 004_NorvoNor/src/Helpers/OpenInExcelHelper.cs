/*
 * Opens an ad hoc analysis in Excel for the Spotlight formula in the current selection. It lists
 * the selection's formulas and requires exactly one. It then copies matching POV dimension values
 * onto the target formula's members and replaces members that resolve to subvar values. Finally,
 * it sends the formula as JSON to the Excel add-in object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorvoNor.Properties;
using NorvoNor.UiApi;


namespace NorvoNor.Helpers
{
    public class OpenInExcelHelper
    {
        public static void OpenInExcel()
        {
            // first find the formulas
            var xSelection = NorvoNorCF.Get.Selection;
            bool bOutResult = false;
            List<NeonFormulaInfo> xFormulas = null;
            try
            {
                // Any exception here is logged, leaving xFormulas null, and the check below
                // handles that case.
                xFormulas = NorvoNorCF.Get.ListNeonFormulas(xSelection, UiDataPoint.Type.DataPoint, out bOutResult);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }

            // Any count other than one formula shows a message, which throws and stops here.
            if (xFormulas.IsNull() || xFormulas.Count != 1)
            {
                UserNotification.ShowMessage(Resources.OpenInExcel_SelectFormulaCell, null, true);
            }

            string sModel = "";
            // The first formula's model is recorded, and a later formula naming a different model
            // throws.
            xFormulas.ForEach(oFormula =>
            {
                if (string.IsNullOrEmpty(sModel))
                {
                    sModel = oFormula.NeonFormula.model;
                }
                else if (sModel != oFormula.NeonFormula.model)
                {
                    throw new Exception("Please select Spotlight formula cell/s referring to the same model");
                }
            });
            
            var oTargetFormula = xFormulas[0].NeonFormula;

            // The background POV is seeded from the selection's parent, and DetectBackgroundPOV
            // then updates it by ref.
            NeonFormulaInfo.BackgroundPOVInfo backgroundPov = new NeonFormulaInfo.BackgroundPOVInfo(NorvoNorCF.Get.CellParent(xSelection));

            NeonFormulaInfo.DetectBackgroundPOV(xFormulas, ref backgroundPov);

            foreach (NeonFormulaInfo oResult in xFormulas)
            {
                UiDataPoint oResultFormula = oResult.NeonFormula;

                // For a POV-type entry, its first member key is the dimension. That value
                // overwrites the target's value only when the target already has that dimension.
                // For example, a POV entry {Year: FY24} replaces the target's Year, while other
                // dimensions are left unchanged.
                if (oResultFormula.GetFormulaType() == UiDataPoint.Type.POV)
                {
                    // Search POV dimensions in original formula
                    string sDimension = oResultFormula.members.Keys.First();
                    if (oTargetFormula.members.ContainsKey(sDimension))
                    {
                        oTargetFormula.members[sDimension] = oResultFormula.members[sDimension];
                    }
                }
            }

            // Resolve subvars.
            SubVarResolution oSubVarResolver = new SubVarResolution(null);

            // The keys are copied with ToList because the loop assigns into the same dictionary,
            // and changing it while enumerating its live key collection would throw.
            foreach (var sKey in oTargetFormula.members.Keys.ToList())
            {
                string sValue = oTargetFormula.members[sKey];
                string sReplacementValue = "";

                // Resolve subvars.
                oSubVarResolver.FetchSubVarValue(oTargetFormula.model, sKey, oTargetFormula.display, ref sValue, ref sReplacementValue);

                // Subvars exist in formula.
                if (!string.IsNullOrWhiteSpace(sReplacementValue))
                {
                    oTargetFormula.members[sKey] = sReplacementValue;
                }
            }

            // Visualize POV in Adhoc Analysis.
            var lFormulaList = new List<UiDataPoint>();
            // OpenAdhocFromCells receives a JSON array, so the single target formula is wrapped in
            // a one-element list.
            lFormulaList.Add(oTargetFormula);

            dynamic oExcel = InterprocHelper.GetSpotlightInExcel();
            oExcel.OpenAdhocFromCells(JsonConvert.SerializeObject(lFormulaList));
        }
    }
}
