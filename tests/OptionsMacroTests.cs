/*
 * Drives the add-in's display options, its automation interfaces for macros, the test-case runner
 * and the update check, each against the signed-in session. Error dialogs and message boxes are
 * handled by WhileShown, which closes them from a Windows Forms timer and collects their texts;
 * RunUpdateCheck uses it to catch what the update form shows. Tests that change shared state, such
 * as a temporary workbook or the release config, put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClickonceUpgradeInfra;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using NorvoNor;
using Xunit;
using ZenroRa;
using NeonGlobals = NorvoNor.NeonGlobals;

namespace Tests
{
	public class OptionsMacroTests
	{
		[Fact]
		public void DisplayOptionShowsNamesAndStaysOnRefresh()
		{
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				// A5 changes from "Product Sales" to "Sales of products" with the label toggle and
				// keeps that text across a refresh. It goes back when the code option is chosen
				// through the dropdown.
				oSession.Automation.GetAdhocView().OpenView("Sales", "Revenue by Quarter");
				Assert.Equal("Product Sales", oSession.Value("A5"));
				Assert.True(oSession.Ribbon.GetButtonVisible(new AddinSession.RibbonControl("AdhocOptionDisplayMenu")));

				oSession.Click("AdhocOptionDisplayLabelToggle", true);
				Assert.Equal("Sales of products", oSession.Value("A5"));
				Assert.True(oSession.Ribbon.IsButtonToggled(new AddinSession.RibbonControl("AdhocOptionDisplayLabelToggle")));
				Assert.False(oSession.Ribbon.IsButtonToggled(new AddinSession.RibbonControl("AdhocOptionDisplayCodeToggle")));

				oSession.Click("PressRefresh");
				Assert.Equal("Sales of products", oSession.Value("A5"));

				oSession.Click("AdhocOptionDisplay", "AdhocOptionDisplayCode", 0);
				Assert.Equal("Product Sales", oSession.Value("A5"));
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		[Fact]
		public void MacroListsOpensAndZoomsAView()
		{
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				// A macro sees the view through its IAdhocView dispatch interface.
				IAdhocView oView = oSession.Automation.GetAdhocView();
				Assert.Contains("Sales", oView.GetModels());
				Assert.Contains("Revenue by Quarter", oView.GetViews("Sales"));

				oView.OpenView("Sales", "Revenue by Quarter");
				Assert.Equal(oSession.ActiveSheet.Name, oView.GetSheet().Name);
				Assert.Equal("Q1", oSession.Value("B3"));

				oSession.Select("B3");
				// Zooming in on Q1 puts Jan, Feb and Mar in C3 to E3, with Q2 following in F3;
				// FindCell then finds Feb at $D$3.
				oView.ZoomIn(false);
				Assert.Equal(new object[] { "Q1", "Jan", "Feb", "Mar", "Q2" }, new[] { "B3", "C3", "D3", "E3", "F3" }.Select(oSession.Value));
				Assert.Equal("$D$3", oSession.Automation.FindCell("Feb").Address);
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		[Fact]
		public void ModelatorRunsATestCaseWorkbookUnattended()
		{
			AddinSession oSession = AddinSession.SignedIn();
			// oFirst is kept so that the finally block can make it active again after the
			// test-case workbook is closed.
			Workbook oFirst = oSession.Excel.ActiveWorkbook, oCases = oSession.Excel.Workbooks.Add();
			Worksheet oTest = (Worksheet)oCases.Worksheets[1];
			// The cells below are first written as text, FALSE included, one key at a time through
			// Value2.
			oTest.Name = "Test";
			// B6:B9 server, user, password, application; B12 FALSE: no credentials file; cases from row 24.
			new Dictionary<string, string> { { "B6", AddinSession.ApiUrl }, { "B7", "demo" }, { "B8", "demo123" }, { "B9", "ACME" }, { "B12", "FALSE" },
				{ "A24", "open" }, { "B24", "Analyze" }, { "C24", "Data" }, { "E24", "Sales" }, { "F24", "Revenue by Quarter" }, { "G24", "open run" } }
				.ToList().ForEach(kv => oTest.Range[kv.Key].Value2 = kv.Value);
			string sFolder = Path.Combine(Path.GetTempPath(), "modelator-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sFolder);
			try
			{
				IModelator oModelator = oSession.Automation.GetModelator();
				// The results go to a JSON file named after the passed workbook path: passed.xlsx
				// yields passed.json.
				oModelator.RunTestCases(Path.Combine(sFolder, "passed.xlsx"), Path.Combine(sFolder, "failed.xlsx"));

				string sResult = File.ReadAllText(Path.Combine(sFolder, "passed.json"));
				Assert.Contains("\"passedTestCases\": \"1\"", sResult);
				Assert.Contains("\"result\": \"SUCCESS\"", sResult);

				// Typed into Excel, FALSE is a boolean and the rows and precision are numbers.
				new Dictionary<string, object> { { "B10", 24.0 }, { "B11", 24.0 }, { "B12", false }, { "B13", 3.0 } }.ToList().ForEach(kv => oTest.Range[kv.Key].Value2 = kv.Value);
				// The second run repeats with typed cells: B10 and B11 hold 24, the row of the
				// case, and B13 holds 3. The test-case workbook is made active before the run.
				oCases.Activate();
				oModelator.RunTestCases(Path.Combine(sFolder, "typed.xlsx"), Path.Combine(sFolder, "failed.xlsx"));
				Assert.Contains("\"passedTestCases\": \"1\"", File.ReadAllText(Path.Combine(sFolder, "typed.json")));
			}
			finally
			{
				// The recursive delete removes every output the runs wrote.
				Directory.Delete(sFolder, true);
				oCases.Close(false);
				oFirst.Activate();
			}
		}

		/// <summary>
		/// Signs in afresh and checks that the release config matches the release API and differs
		/// from the running version. It then expects one new-version message, and none once the
		/// config reports the running version.
		/// </summary>
		[Fact]
		public void UpdateCheckNoticesOnlyANewerRelease()
		{
			AddinSession.Get().Automation.Disconnect();
			AddinSession.SignedIn();
			// The profile of the sign-in carries the stand-in's release, the same as /api/addinRelease/config.
			NorvoNor.Models.AddinReleaseConfig oRelease = NeonGlobals.addinReleaseConfig;
			Assert.Equal(NorvoNor.API.AddinInstallerInfoApi.GetAllAddinsInfo().CurrentReleaseVersion, oRelease.CurrentReleaseVersion);
			// The running version string must not contain the release, so the check has a newer
			// release to report.
			Assert.DoesNotContain(oRelease.CurrentReleaseVersion, NeonGlobals.GetVersion4Display());

			List<string> listShown = RunUpdateCheck();
			Assert.Equal(new[] { "There is a new Spotlight Addin version " + oRelease.CurrentReleaseVersion + " available to download" }, listShown);

			string sReleased = oRelease.CurrentReleaseVersion;
			// The shared config is changed in place, so the finally block restores it for other
			// tests.
			oRelease.CurrentReleaseVersion = NeonGlobals.GetVersion4Display();
			try
			{
				Assert.Empty(RunUpdateCheck());
			}
			finally
			{
				oRelease.CurrentReleaseVersion = sReleased;
			}
		}

		/// <summary>The form HandleApplicationEnvironmentSwitch shows after sign-in, on Excel's UI thread, until it closes itself.</summary>
		private static List<string> RunUpdateCheck()
		{
			// A Windows Forms synchronization context lets continuations posted to it run on this
			// thread during DoEvents. The loop pumps every 20 ms for up to 15 s, and the form must
			// have disposed itself by then.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			AddinUpgrade oForm = new AddinUpgrade();
			return WhileShown(() =>
			{
				oForm.Show();
				for (Stopwatch oWatch = Stopwatch.StartNew(); !oForm.IsDisposed && oWatch.ElapsedMilliseconds < 15000; Thread.Sleep(20))
				{
					Application.DoEvents();
				}
				Assert.True(oForm.IsDisposed);
			});
		}

		/// <summary>Runs an action and closes the error dialogs and message boxes it shows, as a user pressing OK; returns their texts.</summary>
		private static List<string> WhileShown(Action oAction)
		{
			// The timer ticks only while messages are pumped, that is while oAction runs DoEvents
			// or a modal loop. Forms are copied to a list first because closing one changes
			// Application.OpenForms.
			List<string> listShown = new List<string>();
			using (System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				oTimer.Tick += (o, e) =>
				{
					foreach (Form oForm in Application.OpenForms.Cast<Form>().ToList())
					{
						if (oForm is GridErrorDlg oError)
						{
							listShown.Add(oError.Message);
						}
						else if (oForm.GetType().Name == "MessageBoxForm")
						{
							// The text of a message box is read from its private msgbox_text field
							// through reflection.
							listShown.Add((string)oForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm));
						}
						else
						{
							// Other forms are left open; only error dialogs and message boxes
							// reach Close.
							continue;
						}
						oForm.Close();
					}
				};
				oTimer.Start();
				oAction();
			}
			// The timer was disposed when the using block ended, so dialogs that appear later are
			// not collected.
			return listShown;
		}
	}
}
