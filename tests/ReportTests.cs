/*
 * Runs formatted reports, their design mode, signals, snapshots, write-back, repository folders
 * and cell comments through the ribbon and the add-in's forms. User actions go through Suppressed,
 * which answers confirmations with Yes and fails the test on an error dialog. A dialog opened by a
 * click is driven by OnDialog, which is registered before the click so that its timer finds the
 * dialog. OpenRepository creates one window for the dropdown once and keeps it in s_oExcelWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using Xunit;
using ZenroRa.UiApi;
using static Tests.AddinSession;

namespace Tests
{
	public class ReportTests
	{
		/// <summary>
		/// Created on first use and kept for all tests; its handle is given to Excel's Hwnd.
		/// </summary>
		private static Form s_oExcelWindow;

		/// <summary>
		/// Runs the report, then formats cells and adds a chart in design mode and saves. It
		/// switches to the empty New Report and back, and expects the text, the formats and the
		/// chart count restored.
		/// </summary>
		[Fact]
		public void FormattedReportRunsAndItsSavedDesignComesBack()
		{
			AddinSession oSession = RunReport("P&L Summary");
			Assert.Equal("Net Income", oSession.Value("A4"));
			Assert.Equal("Budget", oSession.Value("C3"));
			Assert.True(double.TryParse(Convert.ToString(oSession.Value("B4")), out double _));

			Suppressed(() => oSession.Click("DesignFormattedReport", true));
			SelectReport("P&L Summary");
			// In design mode, B4's cell comment holds the quoted row name.
			Assert.Contains("\"Net Income\"", oSession.ActiveSheet.Range["B4"].Comment.Text());
			oSession.ActiveSheet.Range["A5"].Font.Bold = true;
			oSession.ActiveSheet.Range["C4"].Interior.Color = 255;
			oSession.ActiveSheet.ChartObjects().Add(10, 150, 300, 200).Chart.SetSourceData(oSession.ActiveSheet.Range["A3:C6"]);
			int iCharts = oSession.ActiveSheet.ChartObjects().Count;
			// iCharts includes the added chart, so the reload must bring it back with the rest.
			Suppressed(() => oSession.Click("PressSaveSplitMain"));

			SelectReport("New Report");
			Assert.Null(oSession.Value("A5"));
			SelectReport("P&L Summary");
			Assert.Equal("Revenue", oSession.Value("A5"));
			Assert.True((bool)oSession.ActiveSheet.Range["A5"].Font.Bold);
			Assert.Equal(255, (int)oSession.ActiveSheet.Range["C4"].Interior.Color);
			Assert.Equal(iCharts, oSession.ActiveSheet.ChartObjects().Count);
		}

		/// <summary>
		/// Colours data cells with signals, then stores a snapshot under a unique name and reopens
		/// it on a cleared sheet.
		/// </summary>
		[Fact]
		public void SignalsColourDataCellsAndASnapshotIsStoredAndListed()
		{
			AddinSession oSession = RunReport("P&L Summary");
			Suppressed(() => oSession.Click("PressSignalForAllLines"));
			// Each HTML colour of the risk map is turned into an OLE integer, the form Excel's
			// Interior.Color returns, and B4's colour must be one of them. A4, a label cell, keeps
			// a fixed value.
			Assert.Contains((int)oSession.ActiveSheet.Range["B4"].Interior.Color, UiConstants.RiskColorCodeMap.Values.Select(c => System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml(c))));
			Assert.Equal(16777215, (int)oSession.ActiveSheet.Range["A4"].Interior.Color);
			object oValue = oSession.Value("B4");

			string sName = "P&L snapshot " + Guid.NewGuid().ToString("N").Substring(0, 6);
			// The name dialog is modal, so its driver is registered first; its timer ticks inside
			// the dialog's own message loop.
			OnDialog<EnterName>(oDlg => { All(oDlg).OfType<TextBox>().First().Text = sName; Click(oDlg, "OK"); });
			Suppressed(() => oSession.Click("PressTakeSnapshotPersistent"));

			Suppressed(() => oSession.Click("DesignFormattedReport", true));
			Suppressed(() => oSession.Click("RunFormattedReport", true));
			// With the sheet cleared first, B4's value can only come from the snapshot being
			// opened.
			oSession.ActiveSheet.Cells.Clear();
			SelectReport(sName);
			Assert.True(ZenroRa.NeonGlobals.currentReport.IsSnapshot());
			Assert.Equal(oValue, oSession.Value("B4"));
		}

		/// <summary>
		/// Raises Revenue in B5 by 100, saves, blanks B4 and refreshes through the macro interface;
		/// B4 must come back 100 higher. Example: B5 at 1000 and B4 at 250 beforehand give B4 350
		/// afterwards.
		/// </summary>
		[Fact]
		public void TypedReportValuesAreWrittenBackAndRefreshedByTheMacro()
		{
			AddinSession oSession = RunReport("P&L Summary");
			double dRevenue = Number(oSession, "B5"), dNetIncome = Number(oSession, "B4");
			try
			{
				oSession.Type("B5", dRevenue + 100);
				Suppressed(() => oSession.Click("PressSave"));
				oSession.ActiveSheet.Range["B4"].Value2 = null;
				oSession.Automation.RefreshAllOpenReports();
				Assert.Equal(dNetIncome + 100, Number(oSession, "B4"));
			}
			finally
			{
				// Writes the original revenue back and saves, so the shared data is left as it was
				// found.
				oSession.Type("B5", dRevenue);
				Suppressed(() => oSession.Click("PressSave"));
			}
		}

		[Fact]
		public void SavingADesignUnderAnExistingNameIsRefused()
		{
			AddinSession oSession = RunReport("P&L Summary");
			Suppressed(() => oSession.Click("DesignFormattedReport", true));
			SelectReport("New Report");
			using (new ErrorSuppressor())
			{
				// The name differs from the existing report only by case and by surrounding
				// spaces, and it is still refused, with the unique-name message as the single
				// error.
				Assert.ThrowsAny<Exception>(() => ZenroRa.Ribbon.OnReportDesignNameSaveEx(RepositoryBrowserDlg.RepositoryType.Reports, null, "  p&l SUMMARY "));
				Assert.Equal(ZenroRa.Properties.Resources.DataForm_OnSave_Enter_a_unique_name_to_proceed_, ErrorSuppressor.GetErrors().Single());
			}
		}

		/// <summary>
		/// Adds a folder under Shared, has a blank rename refused and then renames the folder. It
		/// closes the dropdown and reopens it to check that only the new name is listed.
		/// </summary>
		[Fact]
		public void RepositoryFolderAddedAndRenamedIsListedOnReopening()
		{
			AddinSession.SignedIn();
			string sName = "Budgets " + Guid.NewGuid().ToString("N").Substring(0, 6);
			TreeView oTree = OpenRepository();
			oTree.SelectedNode = Nodes(oTree.Nodes).First(n => n.Text == "Shared");
			OnDialog<EnterName>(oDlg => { All(oDlg).OfType<TextBox>().First().Text = sName; Click(oDlg, "OK"); });
			// The add-folder button opens the name dialog, which is answered by the driver
			// registered just above.
			All(oTree.FindForm()).OfType<Button>().First(b => b.Name == "buttonAddFolder").PerformClick();

			// An empty name keeps the rename dialog open; Cancel leaves the folder as it is.
			bool bRefused = false;
			oTree.SelectedNode = Nodes(oTree.Nodes).First(n => n.Text == sName);
			// A blank name leaves the dialog visible after OK; the driver records that and then
			// cancels.
			OnDialog<EnterName>(oDlg => { All(oDlg).OfType<TextBox>().First().Text = " "; Click(oDlg, "OK"); bRefused = oDlg.Visible; Click(oDlg, "Cancel"); });
			oTree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.Text == "Rename...").PerformClick();
			Assert.True(bRefused);
			OnDialog<EnterName>(oDlg => { All(oDlg).OfType<TextBox>().First().Text = sName + " renamed"; Click(oDlg, "OK"); });
			oTree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.Text == "Rename...").PerformClick();

			// A click far outside the dropdown closes it, and IsOpen confirms this.
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
			Assert.False(RepositoryBrowserDlg.IsOpen());
			oTree = OpenRepository();
			Assert.Contains(sName + " renamed", Nodes(oTree.Nodes).Select(n => n.Text));
			Assert.DoesNotContain(sName, Nodes(oTree.Nodes).Select(n => n.Text));
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
		}

		/// <summary>
		/// Adds a cell comment through the comments pane and checks that a blank one is ignored. It
		/// then deletes the comment and expects a refresh to show it again.
		/// </summary>
		[Fact]
		public void CommentAddedInThePaneIsSentShownAndDeleted()
		{
			AddinSession oSession = AddinSession.SignedIn();
			Suppressed(() => oSession.Click("AdhocAnalysis", true));
			Suppressed(() => oSession.Click("RunAdhocView", true));
			int iView = ZenroRa.NeonGlobals.currentViews.FindIndex(v => v.name == "Expenses by Region");
			Suppressed(() => oSession.Ribbon.OnReportSelection(new AddinSession.RibbonControl("SelectReport"), "", iView));
			oSession.Select("C5");
			Suppressed(() => oSession.Click("PressAddComment"));
			// The pane's first text box and list box are direct children, while the add button is
			// the first button found among all its descendants.
			UserControl oPane = NorvoNor.UI.CTP.CTPHandler.GetCTP(NorvoNor.UI.CTP.CTPHandler.ContentTypes.COMMENTS).GetContent();
			TextBox oText = oPane.Controls.OfType<TextBox>().First();
			ListBox oList = oPane.Controls.OfType<ListBox>().First();
			Button oAdd = All(oPane).OfType<Button>().First();

			string sBefore = oSession.ActiveSheet.Range["C5"].Comment?.Text();
			oText.Text = "   ";
			Suppressed(() => oAdd.PerformClick());
			// A comment of whitespace only leaves C5's comment, present or not, as it was.
			Assert.Equal(sBefore, oSession.ActiveSheet.Range["C5"].Comment?.Text());

			string sText = "Rent review " + Guid.NewGuid().ToString("N").Substring(0, 6);
			oText.Text = sText;
			Suppressed(() => oAdd.PerformClick());
			// StartsWith allows the comment to carry more text after the entered text.
			Assert.StartsWith(sText, oSession.ActiveSheet.Range["C5"].Comment.Text());
			Assert.StartsWith(sText, (string)oList.SelectedItem);

			Suppressed(() => oSession.Click("PressDeleteComment"));
			Assert.Null(oSession.ActiveSheet.Range["C5"].Comment);
			Assert.Equal(0, oList.Items.Count);

			Suppressed(() => oSession.Click("PressRefresh"));
			// The delete emptied the cell comment and the list, yet after the refresh the comment
			// is on C5 again.
			Assert.StartsWith(sText, oSession.ActiveSheet.Range["C5"].Comment.Text());
		}

		/// <summary>
		/// Signs in, opens the formatted report screens and runs the named report.
		/// </summary>
		private static AddinSession RunReport(string sReport)
		{
			AddinSession oSession = AddinSession.SignedIn();
			Suppressed(() => oSession.Click("FormattedReport", true));
			Suppressed(() => oSession.Click("DesignFormattedReport", true));
			Suppressed(() => oSession.Click("RunFormattedReport", true));
			SelectReport(sReport);
			return oSession;
		}

		private static void SelectReport(string sName)
		{
			// The report is chosen by its position in currentReports, and that position is passed
			// with the name to the ribbon's selection callback; an unknown name fails here.
			int iIndex = ZenroRa.NeonGlobals.currentReports.FindIndex(r => r.name == sName);
			Assert.True(iIndex >= 0, sName + " is not listed");
			Suppressed(() => AddinSession.Get().Ribbon.OnReportSelection(new AddinSession.RibbonControl("SelectReport"), sName, iIndex));
		}

		/// <summary>Runs a user action with message boxes collected and error dialogs failing the test.</summary>
		private static void Suppressed(Action fnAction)
		{
			// Checks every 100 ms, while the action pumps messages, for modal visible forms. An
			// error dialog's Details are kept and the dialog is closed; a message box is answered
			// Yes. sDialog holds the last error's details, which Assert.Null shows when it fails.
			string sDialog = null;
			Timer oTimer = new Timer { Interval = 100 };
			oTimer.Tick += (s, e) =>
			{
				// An error dialog fails the action; a confirmation (Excel's message box) is answered Yes.
				foreach (Form oForm in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
				{
					if (oForm is GridErrorDlg oError)
					{
						sDialog = oError.Details;
						oError.Close();
					}
					else if (oForm.GetType().Name == "MessageBoxForm")
					{
						Click(oForm, "Yes");
					}
				}
			};
			oTimer.Start();
			using (new ErrorSuppressor())
			{
				fnAction();
			}
			oTimer.Stop();
			Assert.Null(sDialog);
		}

		private static double Number(AddinSession oSession, string sCell)
		{
			// Invariant culture reads a text cell with '.' as the decimal point, whatever the
			// machine's settings.
			return Convert.ToDouble(oSession.Value(sCell), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>Opens the repository dropdown as the ribbon does, over a window standing in for Excel's.</summary>
		private static TreeView OpenRepository()
		{
			// Created once; later calls reuse the window and its handle.
			if (s_oExcelWindow == null)
			{
				s_oExcelWindow = new Form { ShowInTaskbar = false };
				s_oExcelWindow.Show();
				AddinSession.Get().Excel.Hwnd = unchecked((int)s_oExcelWindow.Handle.ToInt64());
			}
			// The callbacks accept every node and ignore the rest. The tree is then pumped for up
			// to 10 s until a node named Finance appears, which is taken as the tree having
			// loaded; on time-out the tree is returned as it is.
			RepositoryBrowserDlg.DisplayDropdown(RepositoryBrowserDlg.RepositoryType.Reports, "", new System.Drawing.Rectangle(10, 10, 100, 20), (t, i, n) => true, s => { }, b => { });
			TreeView oTree = All(Application.OpenForms.OfType<RepositoryBrowserDlg>().First()).OfType<TreeView>().First();
			for (DateTime dtEnd = DateTime.Now.AddSeconds(10); DateTime.Now < dtEnd && !Nodes(oTree.Nodes).Any(n => n.Text == "Finance"); System.Threading.Thread.Sleep(20))
			{
				Application.DoEvents();
			}
			return oTree;
		}

		/// <summary>Drives the next dialog of type T once it shows, as the user would.</summary>
		private static Timer OnDialog<T>(Action<T> fnDrive) where T : Form
		{
			// The timer stops before fnDrive runs, so each call drives one dialog once, even if
			// fnDrive pumps messages.
			Timer oTimer = new Timer { Interval = 100 };
			oTimer.Tick += (s, e) =>
			{
				T oForm = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (oForm != null)
				{
					oTimer.Stop();
					fnDrive(oForm);
				}
			};
			oTimer.Start();
			return oTimer;
		}

		private static void Click(Form oForm, string sButton)
		{
			// First throws when no button has that text, which fails the test.
			All(oForm).OfType<Button>().First(b => b.Text == sButton).PerformClick();
		}
	}
}
