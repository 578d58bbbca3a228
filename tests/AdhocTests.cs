/*
 * Drives the add-in's ad hoc views end to end through an AddinSession, using ribbon clicks, typed
 * cells and automation calls, then asserts on sheet values, ribbon visibility and the add-in's
 * global state. Each test gets its session from OpenView or AddinSession.SignedIn, and views land
 * on the Analyze sheet. Modal dialogs are handled in two ways: OnDialog hooks Application.Idle
 * before the click that shows the dialog, and WhenShown takes a recogniser, an action and the
 * opening call. ErrorSuppressor scopes collect the messages the add-in raises so tests can count
 * them. SaveRefusedKeepsTheChanges swaps the global server URL and restores it in a finally block,
 * because later saves in the same test rely on that global.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using Xunit;
using static Tests.AddinSession;

namespace Tests
{
	/// <summary>Ad hoc views: open, navigate, change data and break back, as a user does through the ribbon and macros.</summary>
	public class AdhocTests
	{
		/// <summary>
		/// Compared with the interior colour of an edited cell: it must equal this right after
		/// typing and differ after a successful save.
		/// </summary>
		private const int DirtyCellColor = 0x99FFFF;

		[Fact]
		public void ViewsFromTheServerOpenIntoTheSheetAndReplaceEachOther()
		{
			AddinSession oSession = AddinSession.SignedIn();
			oSession.Click("AdhocAnalysis", true);
			// Model and report are picked by label through ItemIndex, so the test does not depend
			// on the order of the dropdown items.
			oSession.Click("SelectModel", "", ItemIndex(oSession, "SelectModel", "Sales"));
			oSession.Click("SelectReport", "", ItemIndex(oSession, "SelectReport", "Revenue by Quarter"));

			Assert.Equal("Analyze", oSession.ActiveSheet.Name);
			Assert.Equal(new object[] { "Actual", "World" }, new[] { oSession.Value("A1"), oSession.Value("B1") });
			Assert.Equal(new object[] { "Q1", "Q2", "FY2024" }, new[] { oSession.Value("B3"), oSession.Value("C3"), oSession.Value("D3") });
			Assert.Equal(new object[] { "Revenue", "Product Sales", "Service Sales" }, new[] { oSession.Value("A4"), oSession.Value("A5"), oSession.Value("A6") });
			// Checks aggregation: Revenue is the sum of its two children in Q1 (B5 + B6 = B4), and
			// FY2024 is Q1 + Q2 (B4 + C4 = D4).
			Assert.Equal(Number(oSession, "B5") + Number(oSession, "B6"), Number(oSession, "B4"));
			Assert.Equal(Number(oSession, "B4") + Number(oSession, "C4"), Number(oSession, "D4"));
			Assert.True(oSession.Ribbon.GetButtonVisible(new AddinSession.RibbonControl("PressPivot")));

			// the ESM copy of the second model lists its own view, which replaces the grid
			oSession.Click("SelectModel", "", oSession.Ribbon.GetItemCount(new AddinSession.RibbonControl("SelectModel")) - 1);
			oSession.Click("SelectReport", "", ItemIndex(oSession, "SelectReport", "Headcount by Department"));
			Assert.Equal(new object[] { "FTE", "2024", "Company" }, new[] { oSession.Value("A1"), oSession.Value("B3"), oSession.Value("A4") });
			// D3 is empty because this view has a single period column, where the first view had
			// three.
			Assert.Null(oSession.Value("D3"));
			Assert.Equal(Number(oSession, "B5") + Number(oSession, "B6"), Number(oSession, "B4"));

			// The automation route opens a view directly, with no ribbon selection, and it
			// replaces the headcount grid.
			oSession.Automation.GetAdhocView().OpenView("Sales", "Expenses by Region");
			Assert.Equal(new object[] { "North", "Salaries", "Actual", "Budget" }, new[] { oSession.Value("A4"), oSession.Value("B4"), oSession.Value("C3"), oSession.Value("D3") });
		}

		[Fact]
		public void ZoomKeepOnlyAndPivotReplaceTheGrid()
		{
			FormulaTests.Session();	// with Excel's main window, which owns the Zoom In dropdown
			AddinSession oSession = OpenView("Revenue by Quarter");

			// the leaf cells under a data cell open on their own sheet, refresh there and Go Back returns to the grid
			oSession.Select("B5");
			oSession.Click("PressDrillThrough");
			Assert.Equal("DrillThrough", oSession.ActiveSheet.Name);
			// Select over the address array calls oSession.Value on each address, so one leaf row
			// is compared in column order.
			Assert.Equal(new object[] { "Product Sales", "Jan", "Actual", "North", "120" }, new[] { "A2", "B2", "C2", "D2", "E2" }.Select(oSession.Value));
			// Typing a member into A3 adds a second leaf row, and Refresh then fills its value
			// into E3.
			oSession.Type("A3", "Service Sales");
			Assert.True(oSession.Ribbon.GetButtonVisible(new AddinSession.RibbonControl("PressRefresh")));
			oSession.Click("PressRefresh");
			Assert.Equal(25d, Number(oSession, "E3"));
			Assert.True(oSession.Ribbon.GetButtonVisible(new AddinSession.RibbonControl("PressGoBack")));
			oSession.Click("PressGoBack");
			Assert.Equal("Analyze", oSession.ActiveSheet.Name);
			Assert.Equal("Product Sales", oSession.Value("A5"));
			Assert.True(oSession.Ribbon.GetButtonVisible(new AddinSession.RibbonControl("PressDrillThrough")));

			// Zoom In Options off the grid: the server's message, the sheet as it was, nothing thrown on the message loop
			oSession.Select("F12");
			// Inside this scope, messages are collected instead of shown, and exactly one must
			// come from the zoom off the grid.
			using (new ErrorSuppressor())
			{
				// The first lambda recognises the options modal, the second presses its Zoom
				// button, and the third is the click that shows the modal.
				WhenShown(f => f is ZenroRa.UI.Zoom_Options.ZoomOptionsModal, f => All(f).OfType<Button>().First(b => b.Name == "m_btnZoom").PerformClick(), () => oSession.Click("PressZoomInOptions"));
				// Lets queued messages run so that any error raised on the message loop is
				// collected before it is counted.
				Pump();
				Assert.Single(ErrorSuppressor.GetErrors());
			}
			Assert.Equal(new object[] { "Q1", "Q2", "FY2024" }, new[] { "B3", "C3", "D3" }.Select(oSession.Value));

			oSession.Select("B3");
			// Zooming on Q1 in B3 inserts its three months after it, which pushes Q2 from C3 to
			// F3.
			oSession.Click("PressZoomIn");
			Assert.Equal(new object[] { "Q1", "Jan", "Feb", "Mar", "Q2" }, new[] { "B3", "C3", "D3", "E3", "F3" }.Select(oSession.Value));

			// the comprehensive Zoom In dropdown zooms with what is picked in it: here the parent kept below its children
			oSession.Select("F3");
			// The dropdown is shown directly with a fixed rectangle, and the one visible options
			// form is then found among the open forms.
			NorvoNorCF.Get.ShowRibbonDropdown("ComprehensiveZoomInDropdown", new System.Drawing.Rectangle(0, 0, 80, 20));
			Form oZoomOptions = Application.OpenForms.OfType<ZenroRa.UI.Zoom_Options.ZoomOptionsForm>().Single(f => f.Visible);
			// Index 1 is the parent retention choice that places Q2 after Apr, May and Jun, as the
			// assert on F3:I3 shows.
			All(oZoomOptions).OfType<ComboBox>().Single(c => c.Name == "m_comboZoomParentRetention").SelectedIndex = 1;
			All(oZoomOptions).OfType<Button>().Single(b => b.Name == "m_btnRun").PerformClick();
			Assert.Equal(new object[] { "Apr", "May", "Jun", "Q2" }, new[] { "F3", "G3", "H3", "I3" }.Select(oSession.Value));

			oSession.Select("A5");
			// Keep Only on Product Sales drops the other rows, so Product Sales moves up to A4 and
			// A5 is left empty.
			oSession.Click("PressKeepOnly");
			Assert.Equal("Product Sales", oSession.Value("A4"));
			Assert.Null(oSession.Value("A5"));

			oSession.Select("A4");
			// Zoom Out on the kept member brings its parent Revenue back into A4.
			oSession.Automation.GetAdhocView().ZoomOut();
			Assert.Equal("Revenue", oSession.Value("A4"));

			// a row dimension goes to the page: its member joins the point of view
			OpenView("Expenses by Region");
			oSession.Select("A4");
			oSession.Click("PressPivotPage");
			// The page member may land in A1 or B1, so only its presence is checked.
			Assert.Contains("North", new[] { "A1", "B1" }.Select(oSession.Value));
			Assert.Equal(new object[] { "Salaries", "Rent" }, new[] { oSession.Value("A4"), oSession.Value("A5") });
		}

		[Fact]
		public void RowMemberCellListsTheMembersAndThePickIsWritten()
		{
			FormulaTests.Session();	// with Excel's main window, which owns the list
			AddinSession oSession = OpenView("Revenue by Quarter");
			oSession.Select("A5");
			NorvoNorCF.Get.ShowRibbonDropdown("PressShowMembers", new System.Drawing.Rectangle(0, 0, 80, 20));	// as the Windows hook calls it
			Pump();
			// Single together with Visible requires exactly one member list on screen.
			Form oList = Application.OpenForms.OfType<ZenroRa.MemberSelectorDlg>().Single(f => f.Visible);
			ListBox oMembers = All(oList).OfType<ListBox>().Single();
			Assert.Equal("Product Sales", oMembers.SelectedItem);
			oMembers.SelectedItem = "Service Sales";
			// OnDoubleClick is protected, so it is invoked by reflection to act as the user's
			// double click, which writes the pick into the cell.
			typeof(ListBox).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(oMembers, new object[] { EventArgs.Empty });
			Assert.Equal("Service Sales", oSession.Value("A5"));

			oSession.Click("PressRefresh");
			// After the pick, A5 and A6 both hold Service Sales, so their refreshed values in
			// column B must match.
			Assert.Equal(Number(oSession, "B6"), Number(oSession, "B5"));
		}

		[Fact]
		public void ChangedCellsAreMarkedSavedAndReadBack()
		{
			AddinSession oSession = OpenView("Expenses by Region");
			oSession.Type("D4", 365);
			oSession.Type("D5", 17);
			Assert.Equal(DirtyCellColor, (int)oSession.ActiveSheet.Range["D4"].Interior.Color);
			// Both typed cells are tracked in the add-in's dirty list.
			Assert.Equal(2, ZenroRa.NeonGlobals.analysisExcelRanges.m_arDirtyCells.Count);
			// Runs before the real save, so the changes are still marked when that save runs.
			SaveRefusedKeepsTheChanges(oSession);

			using (new ErrorSuppressor())
			{
				oSession.Click("PressSave");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			Assert.NotEqual(DirtyCellColor, (int)oSession.ActiveSheet.Range["D4"].Interior.Color);

			OpenView("Revenue by Quarter");
			// Opening another view and coming back replaces the grid, so the refreshed numbers
			// below come from the server.
			OpenView("Expenses by Region");
			oSession.Click("PressRefresh");
			Assert.Equal(365d, Number(oSession, "D4"));
			Assert.Equal(17d, Number(oSession, "D5"));

			// an ESM view keeps its changes through a refused save too, and saves them after
			oSession.Click("AdhocAnalysis", true);
			oSession.Click("SelectModel", "", oSession.Ribbon.GetItemCount(new AddinSession.RibbonControl("SelectModel")) - 1);
			oSession.Click("SelectReport", "", ItemIndex(oSession, "SelectReport", "Headcount by Department"));
			oSession.Type("B5", 42);
			SaveRefusedKeepsTheChanges(oSession);
			using (new ErrorSuppressor())
			{
				oSession.Click("PressSave");
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			// This is the reverse of what SaveRefusedKeepsTheChanges asserts: the successful save
			// clears the changed state.
			Assert.False(ZenroRa.NeonGlobals.m_oSheetChangedState.DataChanged);
		}

		[Fact]
		public void BreakbackSpreadsANewTotalEvenlyOverTheLeaves()
		{
			AddinSession oSession = OpenView("Revenue by Quarter");
			// Setting the scenario in the point of view to Budget and refreshing puts the grid on
			// Budget data before the breakback.
			oSession.Type("A1", "Budget");
			oSession.Click("PressRefresh");
			Assert.Equal("Budget", oSession.Value("A1"));
			oSession.Select("B3");
			oSession.Click("PressZoomIn");

			oSession.Select("B4");
			using (new ErrorSuppressor())
			{
				// These are set inside the dialog handler and checked once the click returns,
				// because the handler runs while the dialog is modal.
				bool bRefused = false, bDimensions = false;
				// Armed before PressBreakback, whose modal dialog blocks the click until the
				// dialog closes.
				OnDialog(oDlg =>
				{
					// The dialog must show a label for each of the four dimensions of the cell.
					bDimensions = new[] { "Account", "Period", "Scenario", "Region" }.All(d => All(oDlg).OfType<Label>().Any(l => l.Text == d));
					Control oValue = All(oDlg).First(c => c.GetType().Name == "NumbersOnlyTextCtrl");
					oValue.Text = "abc";
					All(oDlg).OfType<Button>().First(b => b.Text == "OK").PerformClick();
					// A non-numeric value is refused: the dialog stays open and exactly one
					// message has been collected.
					bRefused = oDlg.Visible && ErrorSuppressor.GetErrors().Count == 1;
					// The value 900 is accepted, so the second OK closes the dialog.
					oValue.Text = "900";
					All(oDlg).OfType<Button>().First(b => b.Text == "OK").PerformClick();
				});
				oSession.Click("PressBreakback");
				Assert.True(bDimensions);
				Assert.True(bRefused);
			}

			Assert.Equal(900d, Number(oSession, "B4"));
			// An even spread of 900 over Jan, Feb and Mar gives 300 each.
			Assert.Equal(new[] { 300d, 300d, 300d }, new[] { "C4", "D4", "E4" }.Select(s => Number(oSession, s)));
			// C5 gets 150, half of Jan's 300, so Revenue's two children share evenly as well.
			Assert.Equal(150d, Number(oSession, "C5"));
		}

		/// <summary>
		/// Signs in and opens a Sales view by name; the assert makes every caller start on the
		/// Analyze sheet.
		/// </summary>
		private static AddinSession OpenView(string sView)
		{
			AddinSession oSession = AddinSession.SignedIn();
			oSession.Automation.GetAdhocView().OpenView("Sales", sView);
			Assert.Equal("Analyze", oSession.ActiveSheet.Name);
			return oSession;
		}

		/// <summary>
		/// Returns the first index whose label matches, and First throws when none matches, which
		/// fails the test.
		/// </summary>
		private static int ItemIndex(AddinSession oSession, string sDropdown, string sLabel)
		{
			AddinSession.RibbonControl oControl = new AddinSession.RibbonControl(sDropdown);
			return Enumerable.Range(0, oSession.Ribbon.GetItemCount(oControl)).First(i => oSession.Ribbon.GetItemLabel(oControl, i) == sLabel);
		}

		private static double Number(AddinSession oSession, string sAddress) => Convert.ToDouble(oSession.Value(sAddress));

		/// <summary>Saves while the server refuses the request (a path it does not serve): the changes stay marked as unsaved.</summary>
		private static void SaveRefusedKeepsTheChanges(AddinSession oSession)
		{
			// Kept so that the finally block can restore it even when the assert inside fails.
			string sServerUrl = NorvoNor.NeonGlobals.serverUrl;
			NorvoNor.NeonGlobals.serverUrl = AddinSession.ApiUrl + "/refused";
			try
			{
				using (new ErrorSuppressor())
				{
					oSession.Click("PressSave");
					Assert.NotEmpty(ErrorSuppressor.GetErrors());
				}
			}
			finally
			{
				NorvoNor.NeonGlobals.serverUrl = sServerUrl;
			}
			// Checked after the restore: the changed state survives the refused request.
			Assert.True(ZenroRa.NeonGlobals.m_oSheetChangedState.DataChanged);
		}

		/// <summary>Acts on the next modal dialog once it is up, as the user would.</summary>
		private static void OnDialog(Action<Form> fnAct)
		{
			// Declared before the lambda so that the lambda can unsubscribe itself.
			EventHandler fnIdle = null;
			fnIdle = (oSender, oArgs) =>
			{
				// Runs on every idle pass until a modal form exists, then takes the first modal
				// open form.
				Form oDlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (oDlg != null)
				{
					// Unsubscribed before acting, so the handler fires once even though acting
					// lets more idle events run.
					Application.Idle -= fnIdle;
					fnAct(oDlg);
				}
			};
			Application.Idle += fnIdle;
		}
	}
}
