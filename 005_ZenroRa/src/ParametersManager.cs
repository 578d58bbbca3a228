/*
 * Collects the selected sheet rows and a copy of the script that carries the sheet's edits, then
 * asks the server through GetParametersMetadata which parameters those rows use. The answer is
 * shown read-only, one grid row per parameter; nothing is written back. The breakback dialog also
 * uses GetScriptSelection to read selected script lines the same way.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using ZenroRa.Properties;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using static ZenroRa.UiApi.ModelCalculationDesigner;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa
{
    /// <summary>
    /// Lists the parameters that the selected lines of a calculation script use: where each one
    /// takes its member from, its value, and the script lines that depend on it.
    /// </summary>
    public class ParametersManager : Form
    {
        private DataGridView m_gridParameters;

        /// <summary>
        /// The same message covers two cases: no rows selected, where no server call is made, and a
        /// null or empty answer from the server.
        /// </summary>
        public static void ShowParametersManager()
        {
            List<int> listRows;
            UiObject oWorksheetUI = GetScriptSelection(out listRows);
            if (listRows.Count == 0)
            {
                UserNotification.ShowMessage(Resources.ParametersManager_No_Parameters);
                return;
            }
            List<ParameterMetadata> listParameters = GetParametersMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, listRows, oWorksheetUI);
            if (listParameters.IsNull() || listParameters.Count == 0)
            {
                UserNotification.ShowMessage(Resources.ParametersManager_No_Parameters);
                return;
            }
            // The using block disposes the form once ShowDialog returns.
            using (ParametersManager oDlg = new ParametersManager(listParameters))
            {
                oDlg.ShowDialog(new ExcelWndWrapper());
            }
        }

        /// <summary>
        /// The sheet rows of the current selection, and a copy of the calculation script holding
        /// the sheet's edits; the script on the ribbon's model object stays as it is. Without a
        /// selection the row list is empty.
        /// </summary>
        internal static UiObject GetScriptSelection(out List<int> listRows)
        {
            // The list is never null: with no selection it stays empty, otherwise it holds one row
            // number per selected row, in selection order.
            listRows = new List<int>();
            Excel.Range oSelection = Ribbon.GetSelectedRange(false);
            if (oSelection.NotNull())
            {
                foreach (Excel.Range oRow in oSelection.Rows)
                {
                    listRows.Add(oRow.Row);
                }
            }
            // Order matters: the sheet's grid is read into NeonGlobals.modelExcelRanges first, and
            // only then converted into the clone, so the clone reflects what is on the sheet now.
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false);
            // The conversion works on a clone, so NeonGlobals.modelObject itself is not changed.
            UiObject oWorksheetUI = NeonGlobals.modelObject.Clone();
            RangeProcessorUi.ExcelRangesToUiRanges(oWorksheetUI, NeonGlobals.modelExcelRanges);
            return oWorksheetUI;
        }

        private ParametersManager(List<ParameterMetadata> listParameters)
        {
            Text = Resources.Ribbon_GetLabelEx_Parameters_Manager;
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(640, 300);

            m_gridParameters = new DataGridView();
            m_gridParameters.Dock = DockStyle.Fill;
            m_gridParameters.ReadOnly = true;
            m_gridParameters.AllowUserToAddRows = false;
            m_gridParameters.AllowUserToDeleteRows = false;
            m_gridParameters.RowHeadersVisible = false;
            m_gridParameters.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_gridParameters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_gridParameters.BackgroundColor = m_gridParameters.DefaultCellStyle.BackColor;
            // The column order here must match the order of the values passed to Rows.Add below.
            foreach (string sCaption in new[] { "Parameter", "Model", "Dimension", "Filter", "Value", "Used by" })
            {
                m_gridParameters.Columns.Add(sCaption, sCaption);
            }
            foreach (ParameterMetadata oParameter in listParameters)
            {
                // Each dependent line shows as "calculation:line name".
                string sDependencies = string.Join(", ", (oParameter.dependencies ?? new List<ParameterDependency>())
                                                         .Select(oDependency => $"{oDependency.calcArtefactName}:{oDependency.lineNumber} {oDependency.name}"));
                m_gridParameters.Rows.Add(oParameter.name, oParameter.model, oParameter.dimension, oParameter.filter, oParameter.value, sDependencies);
            }

            // Added after the filling grid so the bottom dock is laid out first and the grid takes
            // the remaining space; as CancelButton it also closes on Esc.
            Button btnClose = new Button() { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(m_gridParameters);
            Controls.Add(btnClose);
            CancelButton = btnClose;
        }
    }
}
