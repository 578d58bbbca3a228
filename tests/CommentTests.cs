using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using NorvoNor;
using NorvoNor.UI.CTP;
using Xunit;
using WinForms = System.Windows.Forms;
using static Tests.AddinSession;

namespace Tests
{
	/// <summary>Comments on a formula sheet and an ad hoc view, the comment extraction formula, data history and the task pane, driven as a user.</summary>
	public class CommentTests
	{
		[Fact]
		public void CommentOnADataCellIsListedByTheExtractionFormula()
		{
			AddinSession oSession = FormulaTests.OpenFormulaSheet();
			oSession.Click("PressCommentSetting", true);
			oSession.Select("C5");
			oSession.Click("ToggleCommentsEnable", true);
			WinForms.UserControl oPane = CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS).GetContent();
			WinForms.ListBox oList = oPane.Controls.OfType<WinForms.ListBox>().First();
			string sText = "Rent review " + Guid.NewGuid().ToString("N").Substring(0, 6);
			oPane.Controls.OfType<WinForms.TextBox>().First().Text = sText;
			All(oPane).OfType<WinForms.Button>().First().PerformClick();
			Assert.StartsWith(sText, oSession.ActiveSheet.Range["C5"].Comment.Text());

			// The pane follows the selection: another cell's thread, then this cell's again.
			oSession.Select("B5");
			Assert.DoesNotContain(sText, (string)oList.SelectedItem);
			oSession.Select("C5");
			Assert.StartsWith(sText, (string)oList.SelectedItem);

			// The extraction form over H5: the user picks the cells B5:D5 in Excel's range box and creates the formula.
			oSession.Select("H5");
			oSession.Excel.InputBoxHandler = (sPrompt, sTitle, oDefault, iType) => oSession.ActiveSheet.Range["B5:D5"];
			OnForm(() => oSession.Click("PressCommentExtraction"), oForm =>
			{
				All(oForm).OfType<WinForms.Button>().First(b => b.Name == "m_btnSelect").PerformClick();
				FormulaTests.Press(oForm, "Create");
			});
			Assert.StartsWith("=SpotlightComments(", (string)oSession.ActiveSheet.Range["H5"].Formula);
			oSession.Click("PressRefreshDropdown");
			Assert.Equal(sText, oSession.Value("H5"));

			// Opened again on the formula, the form updates it: user names and dates are added.
			OnForm(() => oSession.Click("PressCommentExtraction"), oForm =>
			{
				All(oForm).OfType<WinForms.CheckBox>().First(c => c.Name == "m_checkUserNameAndDate").Checked = true;
				FormulaTests.Press(oForm, "Update");
			});
			oSession.Click("PressRefreshDropdown");
			Assert.StartsWith(sText + " (demo, ", (string)oSession.Value("H5"));
		}

		[Fact]
		public void CommentOnAViewIsListedWhenTheViewIsOpenedAgain()
		{
			AddinSession oSession = AddinSession.SignedIn();
			oSession.Automation.GetAdhocView().OpenView("Sales", "Revenue by Quarter");
			oSession.Select("C5");
			oSession.Click("ToggleCommentsEnable", true);
			WinForms.UserControl oPane = CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS).GetContent();
			string sText = "Price review " + Guid.NewGuid().ToString("N").Substring(0, 6);
			oPane.Controls.OfType<WinForms.TextBox>().First().Text = sText;
			All(oPane).OfType<WinForms.Button>().First().PerformClick();

			// Opened again after another view, the view's comments come from the server only.
			oSession.Automation.GetAdhocView().OpenView("Sales", "Expenses by Region");
			oSession.Automation.GetAdhocView().OpenView("Sales", "Revenue by Quarter");
			oSession.Select("B4");
			Assert.Contains(sText, oPane.Controls.OfType<WinForms.ListBox>().First().Items.Cast<string>());
		}

		[Fact]
		public void DataHistoryListsTheSavedChangeOfTheDataCell()
		{
			AddinSession oSession = FormulaTests.OpenFormulaSheet();
			double dRevenue = Convert.ToDouble(oSession.Value("B5"));
			string sFormula = (string)oSession.ActiveSheet.Range["B5"].Formula;
			oSession.Type("B5", sFormula.Replace("SpotlightData(\"\"", "SpotlightData(" + (dRevenue + 7)));
			oSession.Click("PressSave");
			oSession.Type("B5", sFormula);

			oSession.Select("A5");
			Assert.True(RibbonState(oSession, "getVisible", "PressDataHistory"));
			Assert.False(RibbonState(oSession, "getEnabled", "PressDataHistory"));
			oSession.Select("B5");
			Assert.True(RibbonState(oSession, "getEnabled", "PressDataHistory"));

			// The history view is WebView2's (not on Linux): what the command hands it.
			JObject oHistory = JObject.FromObject(NorvoNorCF.Get.DataHistory.GetCellInfo);
			Assert.Contains(oHistory["history"], e => (string)e["oldValue"] == "120" && (string)e["cell"] == "Product Sales|Jan|Actual|North");

			// The same cell in the ad hoc view the formulas came from.
			((Worksheet)oSession.Excel.ActiveWorkbook.Worksheets["Analyze"]).Activate();
			oSession.Select("B5");
			using (new ErrorSuppressor())
			{
				Assert.Equal(oHistory["history"].ToString(), JObject.FromObject(NorvoNorCF.Get.DataHistory.GetCellInfo)["history"].ToString());
			}
		}

		[Fact]
		public void TaskPaneToggleShowsAndHidesTheTaskList()
		{
			AddinSession oSession = AddinSession.SignedIn();
			oSession.Click("CTP", true);
			CTPHandler oHandler = CTPHandler.GetCTP(CTPHandler.ContentTypes.TASK_LIST);
			Assert.True(oHandler.IsVisible());
			Assert.IsType<ZenroRa.UI.CTP.CTPContent>(oHandler.GetContent());
			oSession.Click("CTP", false);
			Assert.False(oHandler.IsVisible());
		}

		private static bool RibbonState(AddinSession oSession, string sCallback, string sControlId)
		{
			string sMethod = (string)oSession.RibbonXml.Descendants().First(e => (string)e.Attribute("id") == sControlId).Attribute(sCallback);
			return (bool)typeof(ZenroRa.Ribbon).GetMethod(sMethod).Invoke(oSession.Ribbon, new object[] { new AddinSession.RibbonControl(sControlId) });
		}

		/// <summary>Opens a modeless form with fnOpen and acts in it as the user does.</summary>
		private static void OnForm(Action fnOpen, Action<WinForms.Form> fnAct)
		{
			fnOpen();
			Pump();
			fnAct(WinForms.Application.OpenForms.OfType<ZenroRa.UI.Comments.CommentExtractionForm>().Single(f => f.Visible));
			Pump();
		}
	}
}
