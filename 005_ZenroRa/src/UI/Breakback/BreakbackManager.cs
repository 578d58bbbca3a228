/*
 * ShowBreakback chooses one of two paths by the current sub-task, and both build the same dialog
 * from a list of dimension names, with one row of hold and reference boxes per dimension.
 * RunBreakback gets the cell's members from GetCellInfo and hands the dialog's readings (spread,
 * value type, value, hold and reference maps) to BreakbackApi.Breakback. EditScriptBreakback asks
 * the server for the selected lines' breakback metadata, fills the dialog from the stored JSON
 * with LoadSettings and writes it back with SaveSettings. LoadSettings also decides whether the
 * value is typed in or taken from cells, and OnOK and SaveSettings follow that choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using NorvoNor;
using ZenroRa.ReportDesignApi;
using ZenroRa.UI.Controls;
using ZenroRa.UiApi;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa.UI.Breakback
{
    /// <summary>
    /// Breakback dialog: the user gives a new value for a data cell, how it is spread over the
    /// cells below it, which members are held and which historic members weight the spread. On a
    /// running view or report the request is posted for the selected cell and the grid is
    /// refreshed; on a calculation script the settings of the selected breakback line are edited
    /// and written back into that line.
    /// </summary>
    public class BreakbackManager : Form
    {
        /// <summary>
        /// Member order must match the spread combo's items, because GetSpread casts the selected
        /// index straight to this enum.
        /// </summary>
        public enum Spread { Even, Trend, Reference }
        /// <summary>
        /// Member order must match the value type combo's items, because GetValueType casts the
        /// selected index.
        /// </summary>
        public enum Value { Amount, PercentageUp, PercentageDown }
        /// <summary>
        /// User means the value is typed in the dialog. Cell, which only LoadSettings can set,
        /// means the value comes from other cells and the value box is not used.
        /// </summary>
        public enum ValueInput { User, Cell }

        private NumbersOnlyTextCtrl m_textValue;
        private Label m_labelValueReference;
        private ComboBox m_comboType;
        private ComboBox m_comboSpread;
        private CheckBox m_checkRunCalculation;
        private ScrollablePanel m_panelDimensions;
        private TableLayoutPanel m_tableDimensions;
        private Button m_btnOK;
        private Button m_btnCancel;

        /// <summary>
        /// Keyed by dimension name and filled by AddDimensionRow; if a name repeats, the later
        /// boxes replace the earlier ones in the map while both rows stay on screen.
        /// </summary>
        private Dictionary<string, TextBox> m_mapHoldBoxes = new Dictionary<string, TextBox>();
        private Dictionary<string, TextBox> m_mapReferenceBoxes = new Dictionary<string, TextBox>();
        /// <summary>
        /// Stays User on the running path; only LoadSettings changes it, and it decides whether
        /// OnOK checks the number and whether SaveSettings writes the value.
        /// </summary>
        private ValueInput m_eValueInput = ValueInput.User;
        /// <summary>
        /// Filled by LoadSettings from the "valueReference" key and only displayed; SaveSettings
        /// leaves that key alone unless the value is typed.
        /// </summary>
        private Dictionary<string, string> m_mapValueReference = new Dictionary<string, string>();

        public static void ShowBreakback()
        {
            // A calculation script in design edits the stored settings of a line; any other
            // sub-task posts a breakback on the live grid.
            if (NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdDesignModelCalculation)
            {
                EditScriptBreakback();
            }
            else
            {
                RunBreakback();
            }
        }

        /// <summary>
        /// Posts a breakback for the top-left selected cell of the running view or report, the
        /// same cell information the automation path sends, then refreshes the grid so the new
        /// values show.
        /// </summary>
        private static void RunBreakback()
        {
            Excel.Range oSelection = Ribbon.GetSelectedRange(false);
            WorksheetContent oContent = Ribbon.GetNeonSheetContent();
            if (oSelection.IsNull() || oContent.IsNull())
            {
                UserNotification.ShowMessage(Properties.Resources.Breakback_Select_Data_Cell);
                return;
            }

            string sModel, sName, sId;
            // Ad hoc views and reports answer GetCellInfo in different shapes; the boolean passed
            // to GetCellInfo below follows this flag.
            bool bAdhoc = NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdRunAdhocView;
            UiObject oUIRanges;
            Dictionary<string, string> mapCell;
            IEnumerable<string> listDimensions;
            if (bAdhoc)
            {
                ViewContent oView = oContent.GetViewContent();
                Dictionary<string, object> mapCellInfo = ReportDesignMethodApi.GetCellInfo(oView.m_sViewName, oView.m_oUIRanges, oSelection.Row, oSelection.Column, true);
                // Each value is kept in its ToString form, because the request takes the cell as a
                // string map.
                mapCell = mapCellInfo.ToDictionary(oEntry => oEntry.Key, oEntry => oEntry.Value.ToString());
                sModel = oView.m_sModelName;
                // A view's cell info is its perspective, not one member per dimension, so the
                // dimensions come from the model.
                listDimensions = ModelApi.getDimensions(NeonGlobals.serverUrl, NeonGlobals.authToken, sModel, true)
                                         .Where(oDimension => !oDimension.attribute).Select(oDimension => oDimension.dimension);
                sName = oView.m_sViewName;
                sId = oView.m_sId;
                oUIRanges = oView.m_oUIRanges;
            }
            else
            {
                ReportingContent oReport = oContent.GetReportingContent();
                Dictionary<string, object> mapCellInfo = ReportDesignMethodApi.GetCellInfo(oReport.m_sReportName, oReport.m_oUIRanges, oSelection.Row, oSelection.Column, false);
                // Reports nest the cell's members under "cell"; a missing key gives an empty
                // object and so an empty map, which stops at the check below.
                mapCell = mapCellInfo.GetOption("cell", new JObject()).ToObject<Dictionary<string, string>>();
                sModel = mapCellInfo.GetOption("model", "");
                // The dimensions offered are the ones named in the cell itself.
                listDimensions = mapCell.Keys;
                sName = oReport.m_sReportName;
                sId = oReport.m_sReportId;
                oUIRanges = oReport.m_oUIRanges;
            }
            // An empty cell map means the selection is not a data cell.
            if (mapCell.Count == 0)
            {
                UserNotification.ShowMessage(Properties.Resources.Breakback_Select_Data_Cell);
                return;
            }

            // true shows the run-calculation box, whose state only this path sends.
            using (BreakbackManager oDlg = new BreakbackManager(listDimensions, true))
            {
                // The caption lists the cell's members joined with commas, for example "Actual,
                // Sales".
                oDlg.Text = string.Format(Properties.Resources.Breakback_Caption, string.Join(", ", mapCell.Values));
                if (oDlg.ShowDialog(new ExcelWndWrapper()) != DialogResult.OK)
                {
                    return;
                }
                // Only reached on OK with m_eValueInput still User, so the value has passed OnOK's
                // number check.
                BreakbackApi.Breakback(sModel, sId, sName, bAdhoc, oUIRanges, mapCell,
                                       oDlg.GetSpread(), oDlg.GetValueType(), oDlg.m_textValue.GetValueAsStringEN_US(),
                                       oDlg.GetHold(), oDlg.GetReference(), oDlg.m_checkRunCalculation.Checked);
            }
            // The refresh runs after the dialog is disposed and only when a breakback was posted;
            // Cancel returns before it.
            Ribbon.OnButtonActionEx(Ribbon.RibbonIdPressRefresh);
        }

        /// <summary>
        /// Reads the breakback settings of the first selected script line, lets the user change
        /// them and writes the JSON back into the cell it came from. Keys the dialog does not
        /// know are kept as they were.
        /// </summary>
        private static void EditScriptBreakback()
        {
            List<int> listRows;
            UiObject oWorksheetUI = ParametersManager.GetScriptSelection(out listRows);
            // With no rows, no server call is made; a null list is then treated the same as
            // finding no breakback.
            List<ModelCalculationDesigner.CalculationBreakbackMetadata> listMetadata = listRows.Count == 0 ? null :
                ModelCalculationDesigner.GetBreakbackMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, listRows, oWorksheetUI);
            if (listMetadata.IsNull() || listMetadata.Count == 0)
            {
                UserNotification.ShowMessage(Properties.Resources.Breakback_No_Breakback_In_Selection);
                return;
            }
            // Only the first breakback line found is edited; any others in the selection are left
            // as they are.
            ModelCalculationDesigner.CalculationBreakbackMetadata oMetadata = listMetadata[0];
            // A blank cell starts from an empty object; text that is not valid JSON makes
            // JObject.Parse throw, and this method does not catch it.
            JObject oSettings = string.IsNullOrWhiteSpace(oMetadata.json) ? new JObject() : JObject.Parse(oMetadata.json);

            IEnumerable<string> listDimensions = ModelApi.getDimensions(NeonGlobals.serverUrl, NeonGlobals.authToken, oMetadata.model, true)
                                                         .Where(oDimension => !oDimension.attribute).Select(oDimension => oDimension.dimension);
            // false hides the run-calculation box, because SaveSettings never writes its state.
            using (BreakbackManager oDlg = new BreakbackManager(listDimensions, false))
            {
                oDlg.Text = string.Format(Properties.Resources.Breakback_Caption, oMetadata.model);
                // Runs after the constructor so the dimension boxes it fills already exist; keys
                // for dimensions the model does not list are skipped.
                oDlg.LoadSettings(oSettings);
                if (oDlg.ShowDialog(new ExcelWndWrapper()) != DialogResult.OK)
                {
                    return;
                }
                // Runs inside the using block because it reads the dialog's controls, which are
                // disposed once the block ends.
                oDlg.SaveSettings(oSettings);
            }
            // The cell is looked up on whatever sheet is active at this point, at the row and
            // column the server reported for the line.
            Excel.Worksheet oSheet = NeonGlobals.excelApplication.ActiveSheet;
            ((Excel.Range)oSheet.Cells[oMetadata.row, oMetadata.column]).Value2 = oSettings.ToString(Newtonsoft.Json.Formatting.None);
        }

        private BreakbackManager(IEnumerable<string> listDimensions, bool bShowRunCalculation)
        {
            // The controls must exist before rows are added and before OnSpreadChanged reads the
            // spread combo.
            InitializeComponent();
            foreach (string sDimension in listDimensions)
            {
                AddDimensionRow(sDimension);
            }
            // Hiding the box does not change its state, which stays checked by default.
            m_checkRunCalculation.Visible = bShowRunCalculation;
            // Called once by hand so the reference boxes start disabled for the default Even
            // spread.
            OnSpreadChanged(null, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            Text = "Breakback";
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(460, 420);
            MinimumSize = new Size(400, 300);

            TableLayoutPanel tableFields = new TableLayoutPanel();
            tableFields.Dock = DockStyle.Top;
            tableFields.AutoSize = true;
            tableFields.ColumnCount = 2;
            tableFields.Padding = new Padding(8);
            tableFields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            m_textValue = new NumbersOnlyTextCtrl();
            m_textValue.Dock = DockStyle.Fill;
            m_labelValueReference = new Label();
            m_labelValueReference.AutoSize = true;
            m_labelValueReference.Visible = false;

            m_comboType = new ComboBox();
            m_comboType.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboType.Dock = DockStyle.Fill;
            m_comboType.Items.AddRange(new object[] { "Amount", "Percentage up", "Percentage down" });
            m_comboType.SelectedIndex = (int)Value.Amount;

            m_comboSpread = new ComboBox();
            m_comboSpread.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboSpread.Dock = DockStyle.Fill;
            m_comboSpread.Items.AddRange(new object[] { "Even", "Trend", "Historic reference" });
            m_comboSpread.SelectedIndex = (int)Spread.Even;
            m_comboSpread.SelectedIndexChanged += OnSpreadChanged;

            m_checkRunCalculation = new CheckBox();
            m_checkRunCalculation.Text = "Run calculations after the breakback";
            m_checkRunCalculation.AutoSize = true;
            m_checkRunCalculation.Checked = true;

            AddField(tableFields, "Value", m_textValue);
            AddField(tableFields, "", m_labelValueReference);
            AddField(tableFields, "Value type", m_comboType);
            AddField(tableFields, "Spread", m_comboSpread);
            AddField(tableFields, "", m_checkRunCalculation);

            m_tableDimensions = new TableLayoutPanel();
            m_tableDimensions.AutoSize = true;
            m_tableDimensions.Dock = DockStyle.Top;
            m_tableDimensions.ColumnCount = 3;
            m_tableDimensions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_tableDimensions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            m_tableDimensions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            m_tableDimensions.Controls.Add(new Label() { Text = "Dimension", AutoSize = true, Font = new Font(Font, FontStyle.Bold) }, 0, 0);
            m_tableDimensions.Controls.Add(new Label() { Text = "Hold members (comma separated)", AutoSize = true, Font = new Font(Font, FontStyle.Bold) }, 1, 0);
            m_tableDimensions.Controls.Add(new Label() { Text = "Historic reference member", AutoSize = true, Font = new Font(Font, FontStyle.Bold) }, 2, 0);

            m_panelDimensions = new ScrollablePanel();
            m_panelDimensions.Dock = DockStyle.Fill;
            m_panelDimensions.AutoScroll = true;
            m_panelDimensions.Padding = new Padding(8, 0, 8, 0);
            m_panelDimensions.Controls.Add(m_tableDimensions);

            FlowLayoutPanel panelButtons = new FlowLayoutPanel();
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.FlowDirection = FlowDirection.RightToLeft;
            panelButtons.AutoSize = true;
            panelButtons.Padding = new Padding(8);
            m_btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            m_btnOK = new Button() { Text = "OK" };
            m_btnOK.Click += OnOK;
            panelButtons.Controls.Add(m_btnCancel);
            panelButtons.Controls.Add(m_btnOK);

            Controls.Add(m_panelDimensions);
            Controls.Add(tableFields);
            Controls.Add(panelButtons);
            AcceptButton = m_btnOK;
            CancelButton = m_btnCancel;
        }

        private static void AddField(TableLayoutPanel oTable, string sCaption, Control oControl)
        {
            // RowCount++ returns the old count, so the first field goes into row 0 and each call
            // adds one row.
            int iRow = oTable.RowCount++;
            oTable.Controls.Add(new Label() { Text = sCaption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, iRow);
            oTable.Controls.Add(oControl, 1, iRow);
        }

        private void AddDimensionRow(string sDimension)
        {
            // Pre-increment from a count of zero: row 0 holds the headers, so the first dimension
            // lands in row 1.
            int iRow = ++m_tableDimensions.RowCount;
            TextBox textHold = new TextBox() { Dock = DockStyle.Fill };
            TextBox textReference = new TextBox() { Dock = DockStyle.Fill };
            m_tableDimensions.Controls.Add(new Label() { Text = sDimension, AutoSize = true, Anchor = AnchorStyles.Left }, 0, iRow);
            m_tableDimensions.Controls.Add(textHold, 1, iRow);
            m_tableDimensions.Controls.Add(textReference, 2, iRow);
            m_mapHoldBoxes[sDimension] = textHold;
            m_mapReferenceBoxes[sDimension] = textReference;
        }

        private void OnSpreadChanged(object sender, EventArgs e)
        {
            // Historic members only weight a reference spread.
            foreach (TextBox textReference in m_mapReferenceBoxes.Values)
            {
                textReference.Enabled = GetSpread() == Spread.Reference;
            }
        }

        private void OnOK(object sender, EventArgs e)
        {
            // A value typed by the user must be a number; a value taken from a cell has none here.
            if (m_eValueInput == ValueInput.User &&
                !decimal.TryParse(m_textValue.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal dValue))
            {
                // Parsed in the user's culture with thousands separators allowed, so "1,250.5"
                // passes under en-US; an empty box fails, and focus returns to the value box with
                // the dialog still open.
                UserNotification.ShowMessage(Properties.Resources.Breakback_Value_Not_A_Number, this);
                m_textValue.Focus();
                return;
            }
            // The OK button has no DialogResult of its own, so the result is set here, only after
            // the check has passed.
            DialogResult = DialogResult.OK;
            Close();
        }

        private Spread GetSpread()
        {
            return (Spread)m_comboSpread.SelectedIndex;
        }

        private Value GetValueType()
        {
            return (Value)m_comboType.SelectedIndex;
        }

        /// <summary>
        /// Dimension to the members held at their current values; dimensions left blank hold
        /// nothing and are not sent.
        /// </summary>
        private Dictionary<string, List<string>> GetHold()
        {
            Dictionary<string, List<string>> mapHold = new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, TextBox> oEntry in m_mapHoldBoxes)
            {
                // Example: " A, B ,,C" gives [A, B, C]; pieces that are empty after trimming are
                // dropped.
                List<string> listMembers = oEntry.Value.Text.Split(',').Select(sMember => sMember.Trim()).Where(sMember => sMember.Length > 0).ToList();
                if (listMembers.Count > 0)
                {
                    mapHold[oEntry.Key] = listMembers;
                }
            }
            return mapHold;
        }

        /// <summary>
        /// Dimension to the historic member whose values weight the spread, for example
        /// {"Scenario": {"member": "Actual"}}; only a reference spread sends any.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> GetReference()
        {
            Dictionary<string, Dictionary<string, string>> mapReference = new Dictionary<string, Dictionary<string, string>>();
            // Filled reference boxes are ignored unless the spread is Reference, even though they
            // keep their text.
            if (GetSpread() != Spread.Reference)
            {
                return mapReference;
            }
            foreach (KeyValuePair<string, TextBox> oEntry in m_mapReferenceBoxes)
            {
                if (!string.IsNullOrWhiteSpace(oEntry.Value.Text))
                {
                    // The text is trimmed, and a box holding only spaces counts as blank.
                    mapReference[oEntry.Key] = new Dictionary<string, string>() { { "member", oEntry.Value.Text.Trim() } };
                }
            }
            return mapReference;
        }

        private void LoadSettings(JObject oSettings)
        {
            Spread eSpread = Spread.Even;
            // A missing key casts to null; eSpread starts as Even and is passed by ref for
            // BreakbackApi to convert.
            BreakbackApi.SpreadString2Enum((string)oSettings["spread"], (string)oSettings["trend"], ref eSpread);
            // Setting the index raises SelectedIndexChanged when the value changes, which updates
            // the reference boxes.
            m_comboSpread.SelectedIndex = (int)eSpread;

            Value eValue = Value.Amount;
            string sValue = "";
            // Also sets m_eValueInput and m_mapValueReference, the state that OnOK and
            // SaveSettings depend on.
            BreakbackApi.ValueTypeString2Enum((string)oSettings["type"], (string)oSettings["value"], oSettings["valueReference"]?.ToObject<Dictionary<string, string>>(),
                                              ref eValue, ref m_eValueInput, ref sValue, ref m_mapValueReference);
            m_comboType.SelectedIndex = (int)eValue;
            if (m_eValueInput == ValueInput.Cell)
            {
                // A value read from another cell is kept as it is; only the spread settings change.
                m_textValue.Enabled = false;
                m_labelValueReference.Text = "From cell: " + string.Join(", ", m_mapValueReference.Select(oEntry => oEntry.Key + " = " + oEntry.Value));
                m_labelValueReference.Visible = true;
            }
            else if (decimal.TryParse(sValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal dValue))
            {
                m_textValue.Value = dValue;
            }

            Dictionary<string, List<string>> mapHold = oSettings["hold"]?.ToObject<Dictionary<string, List<string>>>() ?? new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<string>> oEntry in mapHold)
            {
                // Hold entries for dimensions missing from the dialog are not shown, and
                // SaveSettings later rewrites "hold" without them.
                if (m_mapHoldBoxes.TryGetValue(oEntry.Key, out TextBox textHold))
                {
                    textHold.Text = string.Join(", ", oEntry.Value);
                }
            }
            Dictionary<string, Dictionary<string, string>> mapReference = oSettings["historic"]?.ToObject<Dictionary<string, Dictionary<string, string>>>() ?? new Dictionary<string, Dictionary<string, string>>();
            foreach (KeyValuePair<string, Dictionary<string, string>> oEntry in mapReference)
            {
                if (m_mapReferenceBoxes.TryGetValue(oEntry.Key, out TextBox textReference) && oEntry.Value.Count > 0)
                {
                    // Only the last value of each historic entry is shown, so {"member": "Actual"}
                    // appears as Actual.
                    textReference.Text = oEntry.Value.Values.Last();
                }
            }
            // Re-applied in case the spread index did not change and so raised no event.
            OnSpreadChanged(null, EventArgs.Empty);
        }

        private void SaveSettings(JObject oSettings)
        {
            string sSpread = null, sTrend = null, sType = null;
            BreakbackApi.SpreadEnum2String(GetSpread(), ref sSpread, ref sTrend);
            BreakbackApi.ValueTypeEnum2String(GetValueType(), ref sType);
            oSettings["spread"] = sSpread;
            oSettings["trend"] = sTrend;
            oSettings["type"] = sType;
            // A value taken from cells keeps its stored "value" and "valueReference"; only a typed
            // value replaces "value" and drops "valueReference".
            if (m_eValueInput == ValueInput.User)
            {
                oSettings["value"] = m_textValue.GetValueAsStringEN_US();
                oSettings.Remove("valueReference");
            }
            // Both keys are replaced whole on every save: an empty map writes {}, and any spread
            // other than Reference leaves "historic" empty.
            oSettings["hold"] = JObject.FromObject(GetHold());
            oSettings["historic"] = JObject.FromObject(GetReference());
        }
    }
}
