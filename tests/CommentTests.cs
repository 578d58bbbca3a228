using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using NorvoNor;
using NorvoNor.UI.CTP;
using SpotlightXL;
using Xunit;
using WinForms = System.Windows.Forms;

namespace Tests
{
	/// <summary>Comments on a formula sheet, the comment extraction formula, data history and the task pane, driven as a user.</summary>
	public class CommentTests
	{
		private static readonly Regex s_rxUdf = new Regex(@"^=\s*(SpotlightData|SpotlightMetadata|SpotlightComments)\s*\((.*)\)\s*$", RegexOptions.Singleline);
		private static readonly Regex s_rxToken = new Regex("\"(?<s>(?:[^\"]|\"\")*)\"|CHAR\\((?<c>\\d+)\\)|CELL\\(\"address\",(?<a>\\$?[A-Z]{1,3}\\$?\\d+)\\)|(?<n>-?\\d+(?:\\.\\d+)?)|(?<r>\\$?[A-Z]{1,3}\\$?\\d+)|[&,]|\\s+");
		private static ExcelFormulas s_oFormulas;

		[Fact]
		public void CommentOnADataCellIsListedByTheExtractionFormula()
		{
			AddinSession oSession = OpenFormulaSheet();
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
				Press(oForm, "Create");
			});
			Assert.StartsWith("=SpotlightComments(", (string)oSession.ActiveSheet.Range["H5"].Formula);
			oSession.Click("PressRefreshDropdown");
			Assert.Equal(sText, oSession.Value("H5"));

			// Opened again on the formula, the form updates it: user names and dates are added.
			OnForm(() => oSession.Click("PressCommentExtraction"), oForm =>
			{
				All(oForm).OfType<WinForms.CheckBox>().First(c => c.Name == "m_checkUserNameAndDate").Checked = true;
				Press(oForm, "Update");
			});
			oSession.Click("PressRefreshDropdown");
			Assert.StartsWith(sText + " (demo, ", (string)oSession.Value("H5"));
		}

		[Fact]
		public void DataHistoryListsTheSavedChangeOfTheDataCell()
		{
			AddinSession oSession = OpenFormulaSheet();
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

		private static void Press(WinForms.Control oDlg, string sButton) => All(oDlg).OfType<WinForms.Button>().First(b => b.Text == sButton).PerformClick();

		private static IEnumerable<WinForms.Control> All(WinForms.Control p)
		{
			foreach (WinForms.Control c in p.Controls) { yield return c; foreach (var d in All(c)) yield return d; }
		}

		/// <summary>Runs what the add-in queued on the dispatcher, as Excel's message loop does.</summary>
		private static void Pump()
		{
			DispatcherFrame oFrame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => oFrame.Continue = false));
			Dispatcher.PushFrame(oFrame);
			WinForms.Application.DoEvents();
		}

		/// <summary>The model's default ad hoc view made a formula sheet (RunAdhocEBR), refreshed in the EBR task; Excel's window and its UDF calculation.</summary>
		private static AddinSession OpenFormulaSheet()
		{
			AddinSession oSession = AddinSession.SignedIn();
			if (s_oFormulas == null)
			{
				s_oFormulas = new ExcelFormulas();
				Array aCustom = new object[0];
				((Extensibility.IDTExtensibility2)s_oFormulas).OnConnection(oSession.Excel, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref aCustom);
				oSession.Excel.CalculateHandler = Calculate;
				oSession.Excel.Hwnd = (int)new WinForms.Form().Handle;
			}
			using (new ErrorSuppressor())
			{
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

		/// <summary>Excel's part: computes the sheet's =Spotlight…(…) cells through the automation add-in.</summary>
		private static void Calculate(Worksheet oSheet)
		{
			ISpotlightXLFormulas oUdf = s_oFormulas;
			foreach (Range oCell in oSheet.UsedRange.Cells)
			{
				Match m = s_rxUdf.Match(Convert.ToString((object)oCell.Formula));
				if (!m.Success)
				{
					continue;
				}
				List<object> arArgs = new List<object> { null };
				foreach (Match t in s_rxToken.Matches(m.Groups[2].Value))
				{
					object oTerm = t.Groups["s"].Success ? t.Groups["s"].Value.Replace("\"\"", "\"") : t.Groups["c"].Success ? ((char)int.Parse(t.Groups["c"].Value)).ToString()
						: t.Groups["a"].Success ? oSheet.Range[t.Groups["a"].Value].get_Address()
						: t.Groups["n"].Success ? double.Parse(t.Value, System.Globalization.CultureInfo.InvariantCulture) : t.Groups["r"].Success ? oSheet.Range[t.Value].Value2 : null;
					if (t.Value == ",")
						arArgs.Add(null);
					else if (oTerm != null)
						arArgs[arArgs.Count - 1] = arArgs.Last() == null ? oTerm : Convert.ToString(arArgs.Last()) + oTerm;
				}
				oSheet.Application.Caller = oCell;
				string sFunction = m.Groups[1].Value;
				oSheet.GetCell(oCell.Row, oCell.Column).Value = sFunction == "SpotlightComments" ? oUdf.SpotlightComments(Convert.ToString(arArgs[0]))
					: sFunction == "SpotlightData" ? oUdf.SpotlightData(arArgs[0], Convert.ToString(arArgs.Last())) : oUdf.SpotlightMetadata(Convert.ToString(arArgs[0]));
				oSheet.Application.Caller = null;
			}
		}
	}
}
