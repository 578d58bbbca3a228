/*
 * Rewrites the display names of a list of data points. Each point is cloned, and the clone's
 * target display is set by the chosen option. The set of original/clone pairs goes to
 * ModelApi.NormalizeNeonFormulas, and the results are matched back by original point to rebuild
 * the list in its first order. The caller's list reference is then replaced by the new list.
 */
namespace NorvoNor.UiApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AdhocAnalysisApi
    {


        public enum NormalizationOptions
        {
            UseTarget,
            Code,
            Label
        }

        public static void NormalizeMembers(ref List<UiDataPoint> arFormulas, NormalizationOptions eOption)
        {

            ProgressScope.UpdateSummary(string.Format(Properties.Resources.Progress_Summary_NormalizeMemberNames_Total, arFormulas.Count));

            string sDisplay = "";
            // For Code or Label, one display string is computed here and shared by every clone;
            // UseTarget leaves it empty and keeps each point's own target.
            if (eOption != NormalizationOptions.UseTarget)
            {
                sDisplay = UiDataPoint.GetDisplayString(eOption == NormalizationOptions.Code);
            }


            arFormulas.ForEach(oFormula =>
            {
                // A blank display falls back to the code form, and a blank target then copies the
                // display, so the clones made below start with no empty names.
                if (string.IsNullOrEmpty(oFormula.display))
                {
                    oFormula.display = UiDataPoint.GetDisplayString(true);
                }
                if (string.IsNullOrEmpty(oFormula.targetDisplay))
                {
                    oFormula.targetDisplay = oFormula.display;
                }
            });


            var listNormalizedFormulas = new HashSet<ModelApi.NormalizedFormula>();

            arFormulas.ForEach(oFormula =>
            {
                var oNormalizedFormula = new ModelApi.NormalizedFormula();
                oNormalizedFormula.cell = oFormula;
                oNormalizedFormula.normalizedCell = oFormula.Clone();
                if (eOption != NormalizationOptions.UseTarget)
                {
                    oNormalizedFormula.normalizedCell.targetDisplay = sDisplay;
                }
                listNormalizedFormulas.Add(oNormalizedFormula);

            });




            ModelApi.NormalizeNeonFormulas(ref listNormalizedFormulas);

            // Keyed by the original point, so the loop below can find each point's normalized
            // clone.
            var mapNormalizedFormulas = listNormalizedFormulas.ToDictionary(oNormalizedFormula => oNormalizedFormula.cell, oNormalizedFormula => oNormalizedFormula.normalizedCell);

            var listNormalizedCells = new List<UiDataPoint>();
            arFormulas.ForEach(oFormula =>
            {
                if (mapNormalizedFormulas.TryGetValue(oFormula, out UiDataPoint oNormalizedCell))
                {
                    // UseTarget shows the normalized target; the other options show the shared
                    // string and put back the point's original target.
                    if (eOption == NormalizationOptions.UseTarget)
                    {
                        oNormalizedCell.display = oNormalizedCell.targetDisplay;
                    }
                    else
                    {
                        oNormalizedCell.display = sDisplay;
                        oNormalizedCell.targetDisplay = oFormula.targetDisplay;
                    }
                    listNormalizedCells.Add(oNormalizedCell);
                }
                else
                {
                    // A point with no normalized entry stays in the list as its original object.
                    listNormalizedCells.Add(oFormula);
                }
            });

            arFormulas = listNormalizedCells;

        }







    }
}
