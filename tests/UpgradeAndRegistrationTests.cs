/*
 * Tests the update-check throttle, registration of the worksheet-function automation add-in, and
 * its installation from the ribbon. Options go through OptionsPersistence, and the registry keys
 * an installed Excel would have are created first under the current user.
 */
using System;
using ClickonceUpgradeInfra;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using NorvoNor;
using SpotlightXL;
using Xunit;

namespace Tests
{
	public class UpgradeAndRegistrationTests
	{
		[Fact]
		public void UpdateCheckRunsOnlyWhenTheIntervalHasPassed()
		{
			// Stored as a file time, the long count of 100 ns ticks; 30 minutes ago is inside the
			// 60-minute interval, so the check must leave it unchanged.
			string sRecent = DateTime.Now.AddMinutes(-30).ToFileTime().ToString();
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime, sRecent);
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.UpdateTimeDifferenceMinutes, "60");

			ClickonceUpgrade.CheckForClickonceUpdates();
			Assert.Equal(sRecent, OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime));

			string sOld = DateTime.Now.AddMinutes(-90).ToFileTime().ToString();
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime, sOld);

			// At 90 minutes the interval has passed, so the check runs and stamps the present
			// time, which must be within one minute of now.
			ClickonceUpgrade.CheckForClickonceUpdates();
			long lChecked = long.Parse(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime));
			Assert.True(DateTime.Now - DateTime.FromFileTime(lChecked) < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void AutomationAddinRegistersAndUnregisters()
		{
			// An installed Excel 16 has these keys.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Add-in Manager").Close();
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Options").Close();
			// Mono's registry deletes only direct subkeys, so an earlier run's class keys are removed level by level.
			Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID").DeleteSubKeyTree("{" + typeof(ExcelFormulas).GUID.ToString().ToUpper() + "}", false);
			Registry.CurrentUser.CreateSubKey(@"Software\Classes").DeleteSubKeyTree("SpotlightXL.ExcelFormulas", false);
			ExcelFormulas oFormulas = new ExcelFormulas();
			Application oExcel = new Application();

			// Registration returns the ProgID, the same name the cleanup above deletes under
			// Software\Classes.
			Assert.Equal("SpotlightXL.ExcelFormulas", oFormulas.RegisterAutomationAddin());
			Assert.True(oFormulas.IsRegistered(oExcel));
			// The registered add-in is first in Excel's add-in list and must be installed.
			Assert.True(oExcel.AddIns[0].Installed);

			oFormulas.UnregisterAutomationAddin();
			Assert.False(oFormulas.IsRegistered(oExcel));
		}

		[Fact]
		public void FormulaTaskInstallsTheWorksheetFunctions()
		{
			// A fresh home with only the options key an installed Excel 16 has.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Options").Close();
			AddinSession oSession = AddinSession.SignedIn();
			using (new ErrorSuppressor())
			{
				oSession.Click("EBRTask", true);
			}
			Assert.True(new ExcelFormulas().IsRegistered(oSession.Excel));
			Assert.True(oSession.Excel.AddIns["SpotlightXL.ExcelFormulas"].Installed);
		}
	}
}
