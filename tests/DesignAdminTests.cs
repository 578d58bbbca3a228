/*
 * Drives the signed-in add-in as a user would, through ribbon clicks, typed sheet cells and the
 * add-in's own dialogs, then checks what the sheet, the ribbon callbacks or the add-in's global
 * lists show. Most tests follow one path: open a screen, add a row with AddRow, save, refresh and
 * look the row up with FindRow, which treats row 1 as the header. Dialogs are driven through
 * ClickWithDialog and ClickInFileDialog, which pass a matcher, a driver and the triggering click
 * to WhenShown. Each test runs inside an ErrorSuppressor and joins the errors it collected into
 * assertion messages, so a failed lookup shows what went wrong.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using Xunit;
using ZenroRa;
using NeonGlobals = ZenroRa.NeonGlobals;
using Ribbon = ZenroRa.Ribbon;
using static Tests.AddinSession;

namespace Tests
{
	/// <summary>The design model, administration, schedule and backup jobs, through the ribbon and the add-in's own dialogs.</summary>
	public class DesignAdminTests
	{
		/// <summary>
		/// Saves a dimension row on one screen and checks the attribute screen's header. It then
		/// creates a model from the setup screen and expects it in NeonGlobals.currentModels by
		/// m_sName.
		/// </summary>
		[Fact]
		public void DimensionRowIsKeptAndACreatedModelIsListed()
		{
			AddinSession oSession = AddinSession.SignedIn();
			// Errors collected while this scope is open are read by ErrorSuppressor.GetErrors and
			// joined into the assertion messages below.
			using (new ErrorSuppressor())
			{
				oSession.Click("DesignModel", true);
				oSession.Click("DesignModelDimension", true);
				AddRow(oSession, "Sales", "Channel", "Standard");
				oSession.Click("PressSave");
				oSession.Click("PressRefresh");
				// FindRow returns the first row from 1 whose leading cells match, or -1; requiring
				// more than 1 rules out both a miss and the header row.
				Assert.True(FindRow(oSession, "Sales", "Channel") > 1, string.Join(" | ", ErrorSuppressor.GetErrors()));

				Assert.True(oSession.Ribbon.GetSubMenuVisible(new AddinSession.RibbonControl("DesignModelAttribute")));
				oSession.Click("DesignModelAttribute", true);
				// Row 1, column 3 (C) is the header row, so this checks that the attribute
				// screen's layout was loaded.
				Assert.Equal("Attribute", Text(oSession, 1, 3));

				oSession.Click("DesignModelSetup", true);
				AddRow(oSession, "Forecast", "Standard", "Account, Period");
				oSession.Click("PressCreateModel");
				// The new model is looked for in the add-in's global model list, not on the sheet.
				Assert.Contains("Forecast", NeonGlobals.currentModels.Select(m => m.m_sName));
			}
		}

		/// <summary>
		/// Walks the admin screens: the visibility of every enclosing group, a saved user,
		/// generating and removing one access token, then licences, applications and support users
		/// on the tenant screen.
		/// </summary>
		[Fact]
		public void UserAddedOnTheUsersScreenComesBackAndAnAccessTokenCanBeRemoved()
		{
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				oSession.Click("AdminApplication", true);
				// Each admin screen can be reached: every menu around it answers visible, as Excel asks the ribbon.
				foreach (string sScreen in new[] { "AdminUser", "AdminAccessToken", "AdminGroup", "ReportManagement", "TenantAdmin" })
				{
					// Finds the first ribbon XML element with the screen's id and takes only those
					// of its ancestors whose getVisible callback is GetGroupVisible; each of them
					// must answer visible when called with its own id.
					foreach (string sMenu in oSession.RibbonXml.Descendants().First(e => (string)e.Attribute("id") == sScreen).Ancestors()
						.Where(e => (string)e.Attribute("getVisible") == "GetGroupVisible").Select(e => (string)e.Attribute("id")))
					{
						Assert.True(oSession.Ribbon.GetGroupVisible(new AddinSession.RibbonControl(sMenu)), sScreen + " is inside hidden " + sMenu);
					}
				}
				oSession.Click("AdminUser", true);
				AddRow(oSession, "ann", "ann@example.test", "Planner");
				oSession.Click("PressSave");
				oSession.Click("PressRefresh");
				// The user's row is kept, so the token checks below read column B of that same
				// row.
				int iAnn = FindRow(oSession, "ann", "ann@example.test");
				Assert.True(iAnn > 1, string.Join(" | ", ErrorSuppressor.GetErrors()));

				oSession.Click("AdminAccessTokenGenerateRemove", true);
				oSession.Click("PressSave");
				// After saving on the token screen, column B of the user's row holds a generated
				// token.
				Assert.NotEmpty(Text(oSession, iAnn, 2));
				// The user's token cell is typed into before the delete. Afterwards that cell is
				// empty while row 2's token remains, so not every token was removed.
				oSession.Type("B" + iAnn, "");
				oSession.Click("PressDeleteSetupItem");
				Assert.Empty(Text(oSession, iAnn, 2));
				Assert.NotEmpty(Text(oSession, 2, 2));

				// A tenant administrator (the sign-in's profile) also manages the applications and their support users.
				Assert.True(oSession.Ribbon.GetSubMenuVisible(new AddinSession.RibbonControl("TenantAdmin")) && oSession.Ribbon.GetSubMenuVisible(new AddinSession.RibbonControl("SupportUser")));
				oSession.Click("TenantAdmin", true);
				// An update of licences, a refresh and a lookup: the row must still be there with
				// the same count in column B.
				AddRow(oSession, "INITECH", "25");
				oSession.Click("PressUpdateLicenses");
				oSession.Click("PressRefresh");
				Assert.True(FindRow(oSession, "INITECH", "25") > 1, string.Join(" | ", ErrorSuppressor.GetErrors()));
				oSession.Click("PressCreateApp");
				AddRow(oSession, "UMBRELLA", "10");
				oSession.Click("PressSaveApp");
				oSession.Click("PressRefresh");
				Assert.True(FindRow(oSession, "UMBRELLA", "10") > 1, string.Join(" | ", ErrorSuppressor.GetErrors()));
				// Deleting an application takes its name in a new row and a separate confirm;
				// FindRow's -1 means that none of the first 99 rows has that name in column A.
				oSession.Click("PressDeleteApp");
				AddRow(oSession, "UMBRELLA");
				oSession.Click("PressConfirmDeleteApp");
				oSession.Click("PressRefresh");
				Assert.Equal(-1, FindRow(oSession, "UMBRELLA"));
				oSession.Click("SupportUser", true);
				AddRow(oSession, "helpdesk", "helpdesk@example.test");
				oSession.Click("PressSave");
				// Leaving for the tenant screen and coming back reopens the support-user screen;
				// the saved user must be listed there.
				oSession.Click("TenantAdmin", true);
				oSession.Click("SupportUser", true);
				Assert.True(FindRow(oSession, "helpdesk", "helpdesk@example.test") > 1, string.Join(" | ", ErrorSuppressor.GetErrors()));
			}
		}

		/// <summary>
		/// Table-driven: each array holds the menu to open, the screen, then the values typed into
		/// columns A onward; the same values are then looked up with FindRow.
		/// </summary>
		[Fact]
		public void RowAddedOnEachDesignAndAdminTableComesBackAfterARefresh()
		{
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				foreach (string[] asScreen in new[]
				{
					new[] { "DesignModel", "DesignModelCalculation", "Sales", "Copy Budget to Actual", "COPY Scenario Budget -> Actual" },
					new[] { "DesignModel", "DesignModelMap", "Sales", "Headcount to Sales", "Headcount" },
					new[] { "DesignModel", "DesignModelFormula", "Margin", "Sales", "Account" },
					new[] { "DesignModel", "DesignModelValidation", "Sales", "Region", "North" },
					new[] { "DesignModel", "DesignModelVariables", "Sales", "Region", "HomeRegion", "North" },
					new[] { "DesignModel", "DesignVariables", "Headcount", "Department", "HomeDepartment", "R&D" },
					new[] { "AdminApplication", "ReportManagement", "Sales", "Regional Review" },
					new[] { "AdminApplication", "AdminAccessToken", "nightly", "demo" },
					new[] { "AdminApplication", "CPMSettings", "Fiscal year start", "April" },
				})
				{
					oSession.Click(asScreen[0], true);
					oSession.Click(asScreen[1], true);
					AddRow(oSession, asScreen.Skip(2).ToArray());
					if (asScreen[1] != "DesignModelValidation")	// validation checks the sheet's rows at each refresh
					{
						oSession.Click("PressSave");
					}
					oSession.Click("PressRefresh");
					// The screen's id leads the failure message, so a failure names the table that
					// lost its row.
					Assert.True(FindRow(oSession, asScreen.Skip(2).ToArray()) > 1, asScreen[1] + ": " + string.Join(" | ", ErrorSuppressor.GetErrors()));
				}
			}
		}

		/// <summary>
		/// Opens a calculation script, selects its first line below the header and reads the grid
		/// of the parameters dialog.
		/// </summary>
		[Fact]
		public void ParametersManagerListsTheMembersOfTheSelectedScriptLine()
		{
			AddinSession oSession = AddinSession.SignedIn();
			string[] asParameters = null;
			using (new ErrorSuppressor())
			{
				oSession.Click("DesignModel", true);
				oSession.Click("DesignModelCalculation", true);
				Ribbon.OpenModelCalculation("Copy Actual to Budget", "Sales");	// as the repository browser opens it
				oSession.Select("A2");
				// asParameters stays null if the dialog never appears, and the comparison below
				// then fails.
				ClickWithDialog(oSession, "PressParameters", f => f is ParametersManager, oDlg =>
				{
					// Each grid row becomes column 0, "=", column 4, " in ", column 5; the
					// expected values show column 5 holding the script name, the line number and
					// the line's text.
					asParameters = All(oDlg).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=" + r.Cells[4].Value + " in " + r.Cells[5].Value).ToArray();
					oDlg.Close();
				});
			}
			Assert.Equal(new[] { "Actual=Actual in Copy Actual to Budget:1 COPY Scenario Actual -> Budget", "Budget=Budget in Copy Actual to Budget:1 COPY Scenario Actual -> Budget" }, asParameters);
		}

		/// <summary>
		/// Saves a weekly schedule in the scheduler dialog, reopens the dialog to read it back, and
		/// checks the schedule list under administration.
		/// </summary>
		[Fact]
		public void WeeklyScheduleIsSavedAndShownAgain()
		{
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				oSession.Click("DesignModel", true);
				oSession.Click("DesignModelCalculation", true);
				Ribbon.OpenModelCalculation("Copy Actual to Budget", "Sales");	// as the repository browser opens it
				// Index 1 of the frequency list reads back as Weekly. Monday and Thursday are
				// ticked, and the first grid row's second cell is set to true before buttonSave is
				// pressed.
				ClickWithDialog(oSession, "PressScheduler", f => f is SchedulerManager, oDlg =>
				{
					((ComboBox)All(oDlg).First(c => c.Name == "comboFrequency")).SelectedIndex = 1;
					foreach (CheckBox oDay in All(oDlg).OfType<CheckBox>().Where(c => c.Text == "Monday" || c.Text == "Thursday"))
					{
						oDay.Checked = true;
					}
					All(oDlg).OfType<DataGridView>().First().Rows[0].Cells[1].Value = true;
					((Button)All(oDlg).First(c => c.Name == "buttonSave")).PerformClick();
				});
				string sShown = "";
				ClickWithDialog(oSession, "PressScheduler", f => f is SchedulerManager, oDlg =>
				{
					// Joins the frequency text, the ticked day boxes in form order and the grid
					// cell with colons; any other ticked check box in the dialog would also appear
					// in the middle part.
					sShown = All(oDlg).First(c => c.Name == "comboFrequency").Text + ":" + string.Join(",", All(oDlg).OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text))
						+ ":" + All(oDlg).OfType<DataGridView>().First().Rows[0].Cells[1].Value;
					oDlg.Close();
				});
				Assert.Equal("Weekly:Monday,Thursday:True", sShown);

				oSession.Click("AdminApplication", true);
				oSession.Click("ScheduleManagement", true);
				// The schedule list has the calculation name in column A and the model in B;
				// column C holds the frequency.
				int iRow = FindRow(oSession, "Copy Actual to Budget", "Sales");
				Assert.Equal("Weekly", Text(oSession, iRow, 3));
			}
		}

		/// <summary>
		/// Exports the Headcount model with its data to a zip file and deletes the model. It then
		/// imports the file and expects the model back under its own name.
		/// </summary>
		[Fact]
		public void BackedUpModelIsRestoredAfterItWasDeleted()
		{
			AddinSession oSession = AddinSession.SignedIn();
			// A GUID in "N" format, 32 hex digits with no hyphens, keeps the file name unique for
			// each run.
			string sFile = Path.Combine(Path.GetTempPath(), "design-backup-" + Guid.NewGuid().ToString("N") + ".zip");
			using (new ErrorSuppressor())
			{
				ClickWithDialog(oSession, "ModelImportExport", f => f is ImportExport, oDlg =>
				{
					ComboBox oModels = (ComboBox)All(oDlg).First(c => c.Name == "comboModels");
					// Items are matched by ToString, and the last data option is taken.
					oModels.SelectedIndex = oModels.Items.Cast<object>().ToList().FindIndex(o => o.ToString() == "Headcount");
					ComboBox oData = (ComboBox)All(oDlg).First(c => c.Name == "comboDataOptions");
					oData.SelectedIndex = oData.Items.Count - 1;
					// Pressing OK opens the save file dialog, where the path is typed and Save is
					// pressed; the file must exist afterwards.
					ClickInFileDialog(oDlg, "buttonOK", sFile, "Save");
					oDlg.Close();
				});
				Assert.True(File.Exists(sFile));

				oSession.Click("DesignModel", true);
				oSession.Click("DesignModelSetup", true);
				// Column A of the Headcount row is typed into before the delete; the model must
				// then leave the global list.
				oSession.Type("A" + FindRow(oSession, "Headcount", "ESMSource"), "");
				oSession.Click("PressDeleteSetupItem");
				Assert.DoesNotContain("Headcount", NeonGlobals.currentModels.Select(m => m.m_sName));

				string sRestoreAs = "";
				ClickWithDialog(oSession, "ModelImportExport", f => f is ImportExport, oDlg =>
				{
					((RadioButton)All(oDlg).First(c => c.Name == "radioImport")).PerformClick();
					ClickInFileDialog(oDlg, "buttonFileBrowse", sFile, "Open");
					// The restore name is read after the file is chosen, so it comes from the
					// file; it must equal the exported model's name.
					sRestoreAs = All(oDlg).First(c => c.Name == "textModelRestore").Text;
					((Button)All(oDlg).First(c => c.Name == "buttonOK")).PerformClick();
					oDlg.Close();
				});
				Assert.True("Headcount" == sRestoreAs, string.Join(" | ", ErrorSuppressor.GetErrors()));
				Assert.Contains("Headcount", NeonGlobals.currentModels.Select(m => m.m_sName));
			}
			// Removes the exported zip file.
			File.Delete(sFile);
		}

		/// <summary>
		/// Signs in through the login dialog, triggers a queued notification and waits for the poll
		/// to show it in Excel's status bar. It then logs off and signs in again, to check that the
		/// old poll does not sign the new session out.
		/// </summary>
		[Fact]
		public void ServerNotificationReachesTheUserAndThePollStopsAtLogOff()
		{
			// The session is disconnected before the login through the dialog; the stopwatch
			// starts here, so both waits below count from sign-in.
			AddinSession oSession = AddinSession.Get();
			oSession.Automation.Disconnect();
			Stopwatch oSinceLogin = Stopwatch.StartNew();
			using (new ErrorSuppressor())
			{
				ClickWithDialog(oSession, "Login", f => f is SSOLoginDlg, oDlg =>
				{
					// The first combo box takes the API address, and the first two text boxes take
					// the user name and the password.
					All(oDlg).OfType<ComboBox>().First().Text = AddinSession.ApiUrl;
					TextBox[] aoBoxes = All(oDlg).OfType<TextBox>().ToArray();
					aoBoxes[0].Text = "demo";
					aoBoxes[1].Text = "demo123";
					All(oDlg).OfType<Button>().First(b => b.Text == "Login").PerformClick();
				});
				oSession.Click("AdminApplication", true);
				oSession.Click("DownloadMetadata", true);
				oSession.Click("PressRun");	// the server queues a notification for the request
				// The poll asks the server every 30 seconds and shows a notification in the status bar.
				const string sNotification = "Metadata download request queued";
				// 45 seconds from sign-in covers one 30-second poll turn with a margin; Pump keeps
				// Windows Forms messages flowing meanwhile.
				while (oSession.Excel.StatusBar as string != sNotification && oSinceLogin.Elapsed.TotalSeconds < 45)
				{
					Pump();
				}
				Assert.Equal(sNotification, oSession.Excel.StatusBar as string);

				oSession.Click("Login");	// logs off
				AddinSession.SignedIn();	// a new session the old poll knows nothing of
				// A poll still running at its next turn would ask with the old session: "Session expired", signed out.
				while (oSinceLogin.Elapsed.TotalSeconds < 65)
				{
					Pump();
				}
				Assert.True(ServerConnectivity.IsConnected(false), string.Join(" | ", ErrorSuppressor.GetErrors()));
			}
		}

		/// <summary>
		/// Processes pending window messages, so Windows Forms timers and dialogs on this thread
		/// run, then sleeps 100 ms so the wait loops don't spin.
		/// </summary>
		private static void Pump()
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Reads a cell's Value2 as text, with an empty cell read as an empty string; rows and
		/// columns count from 1.
		/// </summary>
		private static string Text(AddinSession oSession, int iRow, int iColumn) => Convert.ToString((object)oSession.ActiveSheet.Cells[iRow, iColumn].Value2) ?? "";

		/// <summary>The sheet row whose first cells hold these values, or -1.</summary>
		private static int FindRow(AddinSession oSession, params string[] asValues)
		{
			// Scans rows 1 to 99 and compares the given values with columns A, B, … in order;
			// cells past the last value are not checked. Example: FindRow("Sales", "Channel")
			// matches a row with Sales in A and Channel in B, whatever C holds. With no values,
			// row 1 is returned.
			for (int iRow = 1; iRow < 100; iRow++)
			{
				if (asValues.Select((s, i) => s == Text(oSession, iRow, i + 1)).All(b => b))
				{
					return iRow;
				}
			}
			return -1;
		}

		/// <summary>Types a new row below the table, as a user adds one.</summary>
		private static void AddRow(AddinSession oSession, params string[] asValues)
		{
			// Starts below the header row and takes the first row whose column A is empty; values
			// go to column 'A' + i, so only the first 26 map to the letters A to Z.
			int iRow = 2;
			while (!string.IsNullOrEmpty(Text(oSession, iRow, 1)))
			{
				iRow++;
			}
			for (int i = 0; i < asValues.Length; i++)
			{
				oSession.Type(((char)('A' + i)).ToString() + iRow, asValues[i]);
			}
		}

		/// <summary>
		/// The matcher, the driver and the click that opens the dialog are passed to WhenShown;
		/// several drivers here close the dialog themselves once they have read it.
		/// </summary>
		private static void ClickWithDialog(AddinSession oSession, string sControlId, Func<Form, bool> fnMatch, Action<Form> fnDrive) =>
			WhenShown(fnMatch, fnDrive, () => oSession.Click(sControlId));

		/// <summary>Presses a button of the dialog that opens a file dialog, and there types the path and presses sAccept.</summary>
		private static void ClickInFileDialog(Form oDlg, string sButton, string sPath, string sAccept) =>
			WhenShown(f => f.GetType().Name == "DialogForm", oFileDlg =>
			{
				// The path goes into the first combo box whose text has no '*', which passes over
				// combo boxes that show wildcard filters.
				All(oFileDlg).OfType<ComboBox>().First(c => !c.Text.Contains("*")).Text = sPath;
				All(oFileDlg).OfType<Button>().First(b => b.Text == sAccept).PerformClick();
			}, () => ((Button)All(oDlg).First(c => c.Name == sButton)).PerformClick());
	}
}
