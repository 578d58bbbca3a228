/*
 * Drives the add-in's worksheet functions, and the dialogs that edit them, through an
 * AddinSession, while the file's own Calculate stands in for Excel's calculation. On its first
 * call, Session connects one ExcelFormulas instance, keeps it in a static field and registers
 * Calculate as the session's calculate handler; later sessions reuse that instance.
 * OpenFormulaSheet builds on Session to produce a refreshed formula sheet. Calculate parses each
 * =Spotlight… formula with two regexes, rebuilds its arguments and writes the function's result
 * back into the cell. Dialog helpers find forms in Application.OpenForms: WhileModal polls with a
 * timer while the opening call blocks, and Choose, PickItem and DoubleClick act in grids and the
 * member tree by invoking protected event methods through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using NorvoNor;
using NorvoNor.Helpers;
using NorvoNor.UI.Substitution_Variables.Run;
using SpotlightXL;
using Xunit;
using WinForms = System.Windows.Forms;
using static Tests.AddinSession;

namespace Tests
{
	/// <summary>Worksheet functions, member picking, the Formula Manager and substitution variables, driven as a user.</summary>
	public class FormulaTests
	{
		/// <summary>
		/// Matches a whole formula calling one of the three functions; group 1 is the function name
		/// and group 2 is everything up to the last closing parenthesis, and Singleline lets it
		/// span lines.
		/// </summary>
		private static readonly Regex s_rxUdf = new Regex(@"^=\s*(SpotlightData|SpotlightMetadata|SpotlightComments)\s*\((.*)\)\s*$", RegexOptions.Singleline);
		/// <summary>
		/// Tokens in an argument list: a quoted string (s, with doubled quotes), CHAR(n) (c),
		/// CELL("address",ref) (a), a number (n), a cell reference (r), or an &amp; or comma or
		/// whitespace. Alternatives are tried left to right, so a quoted string is consumed before
		/// its contents could match as a number or a reference.
		/// </summary>
		private static readonly Regex s_rxToken = new Regex("\"(?<s>(?:[^\"]|\"\")*)\"|CHAR\\((?<c>\\d+)\\)|CELL\\(\"address\",(?<a>\\$?[A-Z]{1,3}\\$?\\d+)\\)|(?<n>-?\\d+(?:\\.\\d+)?)|(?<r>\\$?[A-Z]{1,3}\\$?\\d+)|[&,]|\\s+");
		/// <summary>
		/// Set once by Session and then shared by every test and by Calculate.
		/// </summary>
		private static ExcelFormulas s_oFormulas;

		[Fact]
		public void AdhocGridBecomesFormulasThatComputeRefreshAndSave()
		{
			AddinSession oSession = OpenFormulaSheet();
			Worksheet oAdhoc = (Worksheet)oSession.Excel.ActiveWorkbook.Worksheets["Analyze"];
			Assert.StartsWith("=SpotlightData(", (string)oSession.ActiveSheet.Range["C5"].Formula);
			// The formula sheet must show the same values as the Analyze grid it was built from.
			foreach (string sCell in new[] { "A5", "B3", "C5" })
			{
				Assert.Equal(Convert.ToString(oAdhoc.Range[sCell].Value2), Convert.ToString(oSession.Value(sCell)));
			}

			// A save value typed as the formula's first argument goes to the server; the refresh shows what it holds.
			double dRevenue = Convert.ToDouble(oSession.Value("B5")), dNetIncome = Convert.ToDouble(oSession.Value("B4"));
			string sFormula = (string)oSession.ActiveSheet.Range["B5"].Formula;
			// Replacing the empty first argument with a number makes the formula a save request;
			// for example, if B5 reads 120, the first argument becomes 220.
			oSession.Type("B5", sFormula.Replace("SpotlightData(\"\"", "SpotlightData(" + (dRevenue + 100)));
			oSession.Click("PressSave");
			// The original formula is typed back so that the refresh reads the value instead of
			// writing it.
			oSession.Type("B5", sFormula);
			oSession.Click("PressRefreshDropdown");
			Assert.Equal(dRevenue + 100, Convert.ToDouble(oSession.Value("B5")));
			// B4 is the total above B5, so it rises by the same 100.
			Assert.Equal(dNetIncome + 100, Convert.ToDouble(oSession.Value("B4")));
		}

		[Fact]
		public void FormulaSheetCopyPasteRepairAndDataCellDropdowns()
		{
			AddinSession oSession = OpenFormulaSheet();
			oSession.Select("B5:C6");
			oSession.Click("PressCopyFormulas");
			oSession.Select("F10");
			oSession.Click("PressPasteFormulas");
			oSession.Click("PressRefreshDropdown");
			Assert.Equal(oSession.Value("B5"), oSession.Value("F10"));
			Assert.Equal(oSession.Value("C6"), oSession.Value("G11"));
			// B5:C6 pasted at F10 covers F10:G11, so H12 lies outside the pasted block and stays
			// empty.
			Assert.Null(oSession.Value("H12"));

			// E1 becomes the first argument, and the repair must leave it in place, as the assert
			// after it checks.
			oSession.Type("C6", ((string)oSession.ActiveSheet.Range["C6"].Formula).Replace("SpotlightData(\"\"", "SpotlightData(E1"));
			using (new ErrorSuppressor())
			{
				oSession.Click("PressRepairEBRFormulas");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			Assert.StartsWith("=SpotlightData(E1,", (string)oSession.ActiveSheet.Range["C6"].Formula);

			// The data cells' in-cell dropdowns turn off and on for the sheet.
			Assert.True(oSession.Ribbon.GetCommonVisible(new AddinSession.RibbonControl("PressDisableInCellDropDownDataCellWorksheet")));
			// Off first, then on, so each state is checked on C5's validation and the sheet ends
			// with the dropdowns on.
			foreach (bool bOn in new[] { false, true })
			{
				oSession.Click(bOn ? "PressEnableInCellDropDownDataCellWorksheet" : "PressDisableInCellDropDownDataCellWorksheet");
				Pump();
				Assert.Equal(bOn, oSession.ActiveSheet.Range["C5"].Validation.InCellDropdown);
			}
		}

		[Fact]
		public void FormulasFromAnotherOfficeAppPasteWithoutTheirGaps()
		{
			AddinSession oSession = AddinSession.SignedIn();
			Worksheet oSheet = oSession.Excel.ActiveWorkbook.Worksheets.Add();
			oSheet.Activate();
			// Marked as coming from another Office app, which is the case in which the paste
			// closes gaps between cells.
			CopyPaste.FormulasInfo oInfo = new CopyPaste.FormulasInfo { m_eSourceOfficeApp = OfficeApp.PPT };
			// Three points at offsets (0,0), (2,0) and (4,3), shifted by (10,5); with the gaps
			// dropped they land in A1, B1 and C2, and the returned range is A1:C2.
			foreach (int[] aiXY in new[] { new[] { 0, 0 }, new[] { 2, 0 }, new[] { 4, 3 } })
			{
				NorvoNor.UiApi.UiDataPoint oPoint = new NorvoNor.UiApi.UiDataPoint { model = "Sales" };
				oPoint.members["Account"] = "Revenue";
				oInfo.m_listFormulas.Add(new NeonFormula { m_oNeonFormula = oPoint, m_rcCellRange = new System.Drawing.Rectangle(aiXY[0] + 10, aiXY[1] + 5, 1, 1) });
			}
			string sRange = oSession.Automation.PasteChartData(Newtonsoft.Json.JsonConvert.SerializeObject(oInfo));
			Assert.Equal("'" + oSheet.Name + "'!$A$1:$C$2", sRange);
			foreach (string sCell in new[] { "A1", "B1", "C2" })
			{
				Assert.StartsWith("=SpotlightData(", (string)oSheet.Range[sCell].Formula);
			}
		}

		[Fact]
		public void PovCellDropdownPicksAMemberForTheGrid()
		{
			AddinSession oSession = Session();
			using (new ErrorSuppressor())
			{
				oSession.Click("AdhocAnalysis", true);
				oSession.Click("RunAdhocView", true);
				oSession.Click("SelectModel", "", 0);
				double dWorld = Convert.ToDouble(oSession.Value("B4"));
				// North and then South are picked in B1 in turn, and the World total read earlier
				// must equal their sum.
				double dNorth = PickMember(oSession, "B1", "North"), dSouth = PickMember(oSession, "B1", "South");
				Assert.Equal("South", oSession.Value("B1"));
				Assert.Equal(dWorld, dNorth + dSouth);
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		[Fact]
		public void FormulaManagerChangesAMemberOfAFormula()
		{
			AddinSession oSession = OpenFormulaSheet();
			ChangePeriodOfC5ToQ1(oSession, () => oSession.Click("PressVariables"));

			// a member taken from a cell: the custom cell reference opens on the reference it has
			string sFormula = (string)oSession.ActiveSheet.Range["C5"].Formula;
			// The literal Q1 in the built formula is replaced by a concatenation of $B$3, so the
			// period is taken from that cell.
			oSession.Type("C5", sFormula.Replace("\"&CHAR(34)&\"Q1\"&CHAR(34)&\"", "\"&CHAR(34)&\"\"&$B$3&\"\"&CHAR(34)&\""));
			using (new ErrorSuppressor())
			{
				oSession.Click("PressVariables");
				NeonFormulaManager oDlg = Forms<NeonFormulaManager>().Single();
				WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
				oGrid.CurrentCell = oGrid.Rows.Cast<WinForms.DataGridViewRow>().First(r => Convert.ToString(r.Cells[0].Value) == "Period").Cells[0];
				((WinForms.ToolStripMenuItem)typeof(NeonFormulaManager).GetField("m_menuItemCustomCellRef", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(oDlg)).PerformClick();
				// The editor opens holding the reference that the formula already uses.
				Assert.Equal("$B$3", oGrid.EditingControl.Text);
				// Cancelling the edit and the dialog must write nothing and close the manager, as
				// the assert after the block checks.
				oGrid.CancelEdit();
				Press(oDlg, "Cancel");
			}
			Assert.Empty(Forms<NeonFormulaManager>());
		}

		[Fact]
		public void SubstitutionVariableRunRefreshesTheFormulas()
		{
			AddinSession oSession = OpenFormulaSheet();
			// sQuote is how the formulas embed a quote character: close the string, add CHAR(34),
			// reopen the string.
			string sQuote = "\"&CHAR(34)&\"", sFormula = (string)oSession.ActiveSheet.Range["C5"].Formula;
			// C5 takes its period from the variable CurrentMonth while C8 uses a fixed Feb, so the
			// two agree only once the variable is set to Feb.
			oSession.Type("C5", sFormula.Replace(sQuote + "Q2" + sQuote, sQuote + "&CurrentMonth" + sQuote));
			oSession.Type("C8", sFormula.Replace(sQuote + "Q2" + sQuote, sQuote + "Feb" + sQuote));
			using (new ErrorSuppressor())
			{
				oSession.Click("PressRefreshDropdown");
				// Before the run, the variable's value is not Feb.
				Assert.NotEqual(oSession.Value("C8"), oSession.Value("C5"));

				// The dialog lists the sheet's variable; a double click on its value opens the member selector.
				WhileModal<SubVarRun>(oDlg =>
				{
					WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
					// Exactly one row, because the sheet uses only CurrentMonth.
					Assert.Equal(1, oGrid.Rows.Count);
					oGrid.Rows[0].Selected = true;
					// The column before the last holds the value to change.
					DoubleClick(oGrid, oGrid.Columns.Count - 2, 0);
					// The path Q1 then Feb finds Feb under the expanded Q1.
					Choose(oSession, "Q1", "Feb");
					Press(oDlg, "Refresh");
				}, () => oSession.Click("PressSubVarsRun"));
				Pump();
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			Assert.Equal(oSession.Value("C8"), oSession.Value("C5"));
			List<SubVarRun.SubVarRunInfo> listVars = null;
			string sDisplay = "";
			// IsSubstVarsRun fills the variable list through its ref argument.
			Assert.True(SubVarRun.IsSubstVarsRun(ref listVars, ref sDisplay));
			Assert.Equal("Feb", listVars.Single(v => v.variable == "CurrentMonth").currentValue);
		}

		[Fact]
		public void UpdateVariableChangesTheValueTheFormulasUse()
		{
			AddinSession oSession = OpenFormulaSheet();
			Worksheet oSheet = oSession.ActiveSheet;
			string sQuote = "\"&CHAR(34)&\"", sFormula = (string)oSheet.Range["C5"].Formula;
			oSession.Type("C5", sFormula.Replace(sQuote + "Q2" + sQuote, sQuote + "&CurrentMonth" + sQuote));
			oSession.Type("C8", sFormula.Replace(sQuote + "Q2" + sQuote, sQuote + "Jan" + sQuote));
			using (new ErrorSuppressor())
			{
				oSession.Click("DesignModel", true);
				oSession.Click("DesignVariables", true);
				WhileModal<ZenroRa.VariableUpdateDlg>(oDlg =>
				{
					All(oDlg).OfType<WinForms.CheckedListBox>().Single().SetItemChecked(0, true);
					WinForms.ComboBox oVariable = All(oDlg).OfType<WinForms.ComboBox>().Last();
					// Items are compared as text; if the entry is missing, IndexOf gives -1 and
					// the combo is left without a selection.
					oVariable.SelectedIndex = oVariable.Items.Cast<object>().Select(Convert.ToString).ToList().IndexOf("CurrentMonth (Period)");
					All(oDlg).OfType<WinForms.TextBox>().Last().Text = "Jan";
					Press(oDlg, "Update");
					// Closed explicitly so that the blocking click in WhileModal returns.
					oDlg.Close();
				}, () => oSession.Click("PressUpdateVariable"));
				// From the design sheet: the EBR task shows the formula sheet with its sub-task, so the refresh serves it.
				oSession.Click("EBRTask", true);
				oSession.Click("PressRefreshDropdown");
			}
			Assert.Equal(Convert.ToDouble(oSession.Value("C8")), Convert.ToDouble(oSession.Value("C5")));
		}

		[Fact]
		public void FormulaCellDropdownOpensTheManagerThatChangesTheFormula()
		{
			AddinSession oSession = OpenFormulaSheet();
			ChangePeriodOfC5ToQ1(oSession, () =>
			{
				// Reached through the in-cell dropdown path instead of a ribbon button, then
				// pumped so the manager is up before it is looked for.
				NorvoNorCF.Get.ShowRibbonDropdown("PressShowMembers", new System.Drawing.Rectangle(0, 0, 80, 20));
				Pump();
			});
		}

		[Fact]
		public void FormulaReferenceIsWrittenIntoTheCellAndOpensAgain()
		{
			AddinSession oSession = Session();
			using (new ErrorSuppressor())
			{
				oSession.Click("DesignModel", true);
				oSession.Click("DesignModelFormula", true);
				oSession.Type("B2", "Sales");
				// Two passes: the first writes the reference into the cell, and the second reopens
				// the manager on it and reads the member back.
				for (int iPass = 0; iPass < 2; iPass++)
				{
					oSession.Select("C5");
					oSession.Click("PressFormulaReferences");
					NeonFormulaManager oDlg = Forms<NeonFormulaManager>().Single();
					WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
					WinForms.DataGridViewRow oRow = oGrid.Rows.Cast<WinForms.DataGridViewRow>().First(r => Convert.ToString(r.Cells[0].Value) == "Region");
					if (iPass == 0)
					{
						// A double click on the Region row's column 1 opens the member selector.
						DoubleClick(oGrid, 1, oRow.Index);
						Choose(oSession, "North");
						Press(oDlg, "Update");
						// The cell holds the reference as JSON of the picked member.
						Assert.Equal("{\"Region\":\"North\"}", oSession.Value("C5"));
					}
					else
					{
						// The reference cell opens again with its member.
						Assert.Equal("North", oRow.Cells[1].Value);
						Press(oDlg, "Cancel");
					}
				}
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		[Fact]
		public void AttributesManagerWritesReadOnlyIntoTheSelectedCells()
		{
			AddinSession oSession = Session();
			using (new ErrorSuppressor())
			{
				oSession.Click("FormattedReport", true);
				oSession.Click("DesignFormattedReport", true);
				// The report is selected through the ribbon callback with its label and its index
				// in currentReports.
				oSession.Ribbon.OnReportSelection(new AddinSession.RibbonControl("SelectReport"), "P&L Summary", ZenroRa.NeonGlobals.currentReports.FindIndex(r => r.name == "P&L Summary"));
				oSession.Select("B4:B5");
				oSession.Click("PressAttributes");
				ZenroRa.NeonFormulaAttributes oDlg = Forms<ZenroRa.NeonFormulaAttributes>().Single();
				WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
				Assert.Equal("Locked", oGrid.Rows[0].Cells[0].Value);
				// Row 0 is Locked, and its column 1 is set to Yes.
				PickItem(oGrid, 0, 1, "Yes");
				Press(oDlg, "Update");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			// B4 and B5 were selected and must be read-only, while C5, outside the selection, must
			// not be.
			foreach (string sCell in new[] { "B4", "B5", "C5" })
			{
				// The attributes are read by parsing the cell's comment text as a data point.
				object oReadOnly = NorvoNor.UiApi.UiDataPoint.FromNeonFormula(oSession.ActiveSheet.Range[sCell].Comment.Text()).GetAttributeValue("readOnly");
				Assert.Equal(sCell != "C5", oReadOnly is bool b && b);
			}
		}

		[Fact]
		public void MacroOpensTheFormulaManagerOverTheSheetAndChangesItsFormulas()
		{
			AddinSession oSession = OpenFormulaSheet();
			using (new ErrorSuppressor())
			{
				// The automation call blocks while the manager is modal, so the timer in
				// WhileModal acts in it.
				WhileModal<NeonFormulaManager>(oDlg =>
				{
					WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
					WinForms.DataGridViewRow oRow = oGrid.Rows.Cast<WinForms.DataGridViewRow>().First(r => Convert.ToString(r.Cells[0].Value) == "Region");
					Assert.Equal("World", oRow.Cells[1].Value);
					// Column 2 of the Region row opens the selector for the new member.
					DoubleClick(oGrid, 2, oRow.Index);
					Choose(oSession, "North");
					Press(oDlg, "Update");
				}, () => oSession.Automation.OpenFormulaManager("[]", "[]"));
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			// Both B4 and C5 must now name North, because the manager applied the new Region to
			// the sheet's formulas.
			foreach (string sCell in new[] { "B4", "C5" })
			{
				Assert.Contains("North", (string)oSession.ActiveSheet.Range[sCell].Formula);
			}

			// On a sheet without formulas the manager lists the model's dimensions with the macro's point of view.
			((Worksheet)oSession.Excel.ActiveWorkbook.Worksheets.Add()).Activate();
			using (new ErrorSuppressor())
			{
				WhileModal<NeonFormulaManager>(oDlg =>
				{
					List<WinForms.DataGridViewRow> listRows = All(oDlg).OfType<WinForms.DataGridView>().Single().Rows.Cast<WinForms.DataGridViewRow>().ToList();
					Assert.Equal(new[] { "Account", "Period", "Region", "Scenario" }, listRows.Select(r => Convert.ToString(r.Cells[0].Value)));
					// Row 2 is Region in the listed order, and one of its cells holds North from
					// the macro's point of view.
					Assert.Contains(listRows[2].Cells.Cast<WinForms.DataGridViewCell>(), c => Equals(c.Value, "North"));
					Press(oDlg, "Cancel");
				}, () => oSession.Automation.OpenFormulaManager("[{\"type\":\"@POV\",\"model\":\"Sales\",\"members\":{\"Region\":\"North\"}}]", "[]"));
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		[Fact]
		public void FormulaManagerOnManyCellsWithoutFormulasShowsItsMessageOnly()
		{
			AddinSession oSession = OpenFormulaSheet();
			using (new ErrorSuppressor())
			{
				oSession.Select("F10:G11");
				oSession.Click("PressVariables");
				// Exactly that one message is collected, and no dialog opens.
				Assert.Equal(new[] { NorvoNor.Properties.Resources.NeonFormulaManager_ShowFormulaManager_New_Spotlight_Cell_can_only_be_created_for_a_single_Excel_selection }, ErrorSuppressor.GetErrors());
			}
			Assert.Empty(Forms<NeonFormulaManager>());
			// F10 stays without a formula.
			Assert.Equal("", oSession.ActiveSheet.Range["F10"].Formula);
		}

		[Fact]
		public void EqaMigrationConvertsCubeValuesForTheModelChosenInItsDialog()
		{
			AddinSession oSession = Session();
			((Worksheet)oSession.Excel.ActiveWorkbook.Worksheets.Add()).Activate();
			// Two CUBEVALUE formulas over one connection, SalesCube.
			string[] asCubeValues = { "=CUBEVALUE(\"SalesCube\",\"[Account].[Revenue]\",\"[Period].[Q1]\",\"[Region].[World]\")", "=CUBEVALUE(\"SalesCube\",\"[Account].[Expenses]\",\"[Period].[Q2]\",\"[Region].[World]\")" };
			oSession.Type("B3", asCubeValues[0]);
			oSession.Type("B4", asCubeValues[1]);
			using (new ErrorSuppressor())
			{
				oSession.Click("EBRTask", true);
				// Cancel leaves the cube formulas; Update converts them for the model picked in the connection's row.
				WhileModal<ZenroRa.UI.MDX_Conversion.MDXConversionMetadataResolution>(oDlg => Press(oDlg, "Cancel"), () => oSession.Click("PressEQAMigration"));
				Assert.Equal(asCubeValues, new[] { "B3", "B4" }.Select(c => (string)oSession.ActiveSheet.Range[c].Formula));
				WhileModal<ZenroRa.UI.MDX_Conversion.MDXConversionMetadataResolution>(oDlg =>
				{
					WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
					// One grid row per connection; column 1 picks the model for it.
					Assert.Equal("SalesCube", oGrid.Rows[0].Cells[0].Value);
					PickItem(oGrid, 0, 1, "Sales");
					Assert.Equal("Sales", oGrid.Rows[0].Cells[1].Value);
					Press(oDlg, "Update");
				}, () => oSession.Click("PressEQAMigration"));
				// Beside each, the same formula with the members' plain names: both compute Sales' value (Revenue Q1, Expenses Q2).
				foreach (string sRow in new[] { "3", "4" })
				{
					string sFormula = (string)oSession.ActiveSheet.Range["B" + sRow].Formula;
					Assert.StartsWith("=SpotlightData(", sFormula);
					Assert.Contains("Sales", sFormula);
					// Strips the bracketed dimension prefixes, so [Period].[Q1] becomes Q1; the
					// assert after it checks that something was stripped.
					string sPlain = Regex.Replace(sFormula, @"\[\w+\]\.\[([^\]]+)\]", "$1");
					Assert.NotEqual(sFormula, sPlain);
					oSession.Type("C" + sRow, sPlain);
				}
				oSession.Click("PressRefreshDropdown");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			// Both converted cells compute positive values and match their plain-name copies.
			Assert.True(Convert.ToDouble(oSession.Value("B3")) > 0 && Convert.ToDouble(oSession.Value("B4")) > 0);
			Assert.Equal(oSession.Value("C3"), oSession.Value("B3"));
			Assert.Equal(oSession.Value("C4"), oSession.Value("B4"));
		}

		/// <summary>Opens the Formula Manager on C5 with fnOpen, changes its period from Q2 to Q1, and finds it computing B5's value.</summary>
		private static void ChangePeriodOfC5ToQ1(AddinSession oSession, Action fnOpen)
		{
			using (new ErrorSuppressor())
			{
				oSession.Select("C5");
				fnOpen();
				NeonFormulaManager oDlg = Forms<NeonFormulaManager>().Single();
				WinForms.DataGridView oGrid = All(oDlg).OfType<WinForms.DataGridView>().Single();
				WinForms.DataGridViewRow oRow = oGrid.Rows.Cast<WinForms.DataGridViewRow>().First(r => Convert.ToString(r.Cells[0].Value) == "Period");
				// C5 starts on Q2, while B5 is the same cell for Q1, so both match once C5 is
				// changed.
				Assert.Equal("Q2", oRow.Cells[1].Value);

				// A double click on the row's new value opens the member selector.
				DoubleClick(oGrid, 2, oRow.Index);
				Choose(oSession, "Q1");
				Press(oDlg, "Update");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			// Calculate is called directly so the changed formula is recomputed before the
			// comparison.
			Calculate(oSession.ActiveSheet);
			Assert.Equal(oSession.Value("B5"), oSession.Value("C5"));
		}

		/// <summary>Show Members on the cell (as the Windows hook calls it), picks the member, gets the data.</summary>
		private static double PickMember(AddinSession oSession, string sCell, string sMember)
		{
			oSession.Select(sCell);
			NorvoNorCF.Get.ShowRibbonDropdown("PressShowMembers", new System.Drawing.Rectangle(0, 0, 80, 20));
			Choose(oSession, sMember);
			oSession.Click("PressRefresh");
			// B4 is read as the grid's total after each pick.
			return Convert.ToDouble(oSession.Value("B4"));
		}

		/// <summary>Acts in a modal dialog as a user does, once fnOpen has shown it.</summary>
		private static void WhileModal<T>(Action<T> fnAct, Action fnOpen) where T : WinForms.Form
		{
			// An exception in fnAct cannot leave the timer tick through the blocking fnOpen, so it
			// is kept and rethrown once fnOpen returns; the dialog is closed so that fnOpen can
			// return.
			Exception oFailure = null;
			// Ticks every 100 ms on the UI thread, which keeps running while fnOpen's modal loop
			// blocks.
			WinForms.Timer oTimer = new WinForms.Timer { Interval = 100 };
			oTimer.Tick += (s, e) =>
			{
				T oDlg = Forms<T>().FirstOrDefault(f => f.Visible);
				if (oDlg != null)
				{
					// Stopped before acting, so a slow fnAct does not get a second tick.
					oTimer.Stop();
					try { fnAct(oDlg); } catch (Exception ex) { oFailure = ex; oDlg.Close(); }
				}
			};
			oTimer.Start();
			fnOpen();
			// Disposed once fnOpen returns, which also stops the timer if no dialog ever showed.
			oTimer.Dispose();
			if (oFailure != null)
				throw oFailure;
		}

		private static void DoubleClick(WinForms.DataGridView oGrid, int iColumn, int iRow)
		{
			// CurrentCell is set first so that the handler sees the clicked cell as current.
			oGrid.CurrentCell = oGrid.Rows[iRow].Cells[iColumn];
			// The protected OnCellMouseDoubleClick is invoked with a left-button, two-click event
			// at (iColumn, iRow).
			typeof(WinForms.DataGridView).GetMethod("OnCellMouseDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(oGrid, new object[] { new WinForms.DataGridViewCellMouseEventArgs(iColumn, iRow, 1, 1, new WinForms.MouseEventArgs(WinForms.MouseButtons.Left, 2, 1, 1, 0)) });
		}

		/// <summary>Picks an item of a grid's dropdown cell: a click opens it (the dialog's code), a click in its list selects and commits the item and closes the list.</summary>
		private static void PickItem(WinForms.DataGridView oGrid, int iRow, int iColumn, string sItem)
		{
			System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			// OnCellClick runs the dialog's own handler, which opens the cell's editing combo.
			typeof(WinForms.DataGridView).GetMethod("OnCellClick", eFlags).Invoke(oGrid, new object[] { new WinForms.DataGridViewCellEventArgs(iColumn, iRow) });
			WinForms.ComboBox oCombo = (WinForms.ComboBox)oGrid.EditingControl;
			oCombo.SelectedIndex = oCombo.Items.Cast<object>().Select(Convert.ToString).ToList().IndexOf(sItem);
			// Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the commit
			// a user's click would raise is invoked here.
			typeof(WinForms.ComboBox).GetMethod("OnSelectionChangeCommitted", eFlags).Invoke(oCombo, new object[] { EventArgs.Empty });
			oCombo.DroppedDown = false;
			Pump();
		}

		/// <summary>Picks a member in the open member selector: expands the path from the last root, selects, presses Select.</summary>
		private static void Choose(AddinSession oSession, params string[] asPath)
		{
			Pump();
			MemberSelectorTreeDlg oDlg = Forms<MemberSelectorTreeDlg>().Single();
			// The path starts from the last root node of the tree.
			WinForms.TreeNode oNode = All(oDlg).OfType<WinForms.TreeView>().First().Nodes.Cast<WinForms.TreeNode>().Last();
			foreach (string sMember in asPath)
			{
				oNode.Expand();
				// The children come from an asynchronous request: pumped until they are there.
				WinForms.TreeNode oParent = oNode;
				// Up to 500 tries of 20 ms each, about ten seconds, pumping between them; oNode
				// ends as the match, or null if none appeared.
				for (int i = 0; i < 500 && (oNode = oParent.Nodes.Cast<WinForms.TreeNode>().FirstOrDefault(n => n.Text == sMember)) == null; i++)
				{
					System.Threading.Thread.Sleep(20);
					Pump();
				}
				Assert.NotNull(oNode);
			}
			oNode.TreeView.SelectedNode = oNode;
			Press(oDlg, "Select");
			Pump();
		}

		private static IEnumerable<T> Forms<T>() => WinForms.Application.OpenForms.OfType<T>();

		/// <summary>
		/// Clicks the first button whose text matches, and throws if there is none.
		/// </summary>
		internal static void Press(WinForms.Control oDlg, string sButton) => All(oDlg).OfType<WinForms.Button>().First(b => b.Text == sButton).PerformClick();

		/// <summary>The model's default ad hoc view made a formula sheet (RunAdhocEBR), refreshed in the EBR task.</summary>
		internal static AddinSession OpenFormulaSheet()
		{
			AddinSession oSession = Session();
			using (new ErrorSuppressor())
			{
				// Model 0's default view is turned into formulas, then the EBR task and a refresh
				// fill in the values.
				oSession.Click("AdhocAnalysis", true);
				oSession.Click("RunAdhocView", true);
				oSession.Click("SelectModel", "", 0);
				oSession.Click("RunAdhocEBR", true);
				oSession.Click("EBRTask", true);
				oSession.Click("PressRefreshDropdown");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			return oSession;
		}

		/// <summary>Signed in, with Excel's main window (owner of the dropdowns) and its UDF calculation.</summary>
		internal static AddinSession Session()
		{
			AddinSession oSession = AddinSession.SignedIn();
			// Only the first call connects the add-in and hooks Excel; later sessions reuse
			// s_oFormulas.
			if (s_oFormulas == null)
			{
				s_oFormulas = new ExcelFormulas();
				// OnConnection takes the custom array by ref, and an empty one is passed.
				Array aCustom = new object[0];
				((Extensibility.IDTExtensibility2)s_oFormulas).OnConnection(oSession.Excel, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref aCustom);
				oSession.Excel.CalculateHandler = Calculate;
				// A new form's handle serves as Excel's main window handle, which owns the
				// dropdowns.
				oSession.Excel.Hwnd = (int)new WinForms.Form().Handle;
			}
			return oSession;
		}

		/// <summary>Excel's part: computes the sheet's =Spotlight…(…) cells through the automation add-in.</summary>
		private static void Calculate(Worksheet oSheet)
		{
			ISpotlightXLFormulas oUdf = s_oFormulas;
			foreach (Range oCell in oSheet.UsedRange.Cells)
			{
				// Cells without one of the three functions are skipped.
				Match m = s_rxUdf.Match(Convert.ToString((object)oCell.Formula));
				if (!m.Success)
				{
					continue;
				}
				// Starts with one empty argument slot. Each comma opens a new slot, and each term
				// is appended as text to the last slot when that slot already holds something,
				// which is how & concatenation comes together.
				List<object> arArgs = new List<object> { null };
				foreach (Match t in s_rxToken.Matches(m.Groups[2].Value))
				{
					// Example: "a"&CHAR(34)&"b",1 gives the slots a"b and 1.0; a number stays a
					// double only when it is alone in its slot.
					object oTerm = t.Groups["s"].Success ? t.Groups["s"].Value.Replace("\"\"", "\"") : t.Groups["c"].Success ? ((char)int.Parse(t.Groups["c"].Value)).ToString()
						: t.Groups["a"].Success ? oSheet.Range[t.Groups["a"].Value].get_Address()
						: t.Groups["n"].Success ? double.Parse(t.Value, System.Globalization.CultureInfo.InvariantCulture) : t.Groups["r"].Success ? oSheet.Range[t.Value].Value2 : null;
					if (t.Value == ",")
						arArgs.Add(null);
					else if (oTerm != null)
						arArgs[arArgs.Count - 1] = arArgs.Last() == null ? oTerm : Convert.ToString(arArgs.Last()) + oTerm;
				}
				// Application.Caller points at the cell during the call and is cleared afterward.
				oSheet.Application.Caller = oCell;
				string sFunction = m.Groups[1].Value;
				// SpotlightData receives the first and the last argument, and the other two
				// functions only the first.
				oSheet.GetCell(oCell.Row, oCell.Column).Value = sFunction == "SpotlightComments" ? oUdf.SpotlightComments(Convert.ToString(arArgs[0]))
					: sFunction == "SpotlightData" ? oUdf.SpotlightData(arArgs[0], Convert.ToString(arArgs.Last())) : oUdf.SpotlightMetadata(Convert.ToString(arArgs[0]));
				oSheet.Application.Caller = null;
			}
		}
	}
}
