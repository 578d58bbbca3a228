using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using NorvoNor;
using NorvoNor.Helpers;
using Xunit;

namespace Tests
{
	/// <summary>The repository browser's document sharing: a workbook uploaded to the repository and downloaded again.</summary>
	public class RepositoryTests
	{
		[Fact]
		public void UploadedWorkbookComesBackBlankedAndBoundToItsItem()
		{
			AddinSession oSession = FormulaTests.OpenFormulaSheet();
			Workbook oBook = oSession.Excel.ActiveWorkbook;
			string sSheet = oSession.ActiveSheet.Name, sFormula = (string)oSession.ActiveSheet.Range["C5"].Formula;
			object oValue = oSession.Value("C5");
			Assert.NotNull(oValue);

			WhenShown(f => f is RepositoryBrowserDlg, oDlg => OpenItem(oDlg, "Board Pack"), () => oSession.Click("PressDocumentUpload"));
			using (new ErrorSuppressor())
			{
				FormulaTests.Pump();
				Assert.Equal(new[] { NorvoNor.Properties.Resources.Document_Upload_Success }, ErrorSuppressor.GetErrors());
			}
			Assert.Same(oBook, oSession.Excel.ActiveWorkbook);
			Assert.Equal(oValue, oSession.Value("C5"));
			Assert.Equal("Board Pack", Binding(oBook).m_sReportName);

			// The download lists the shared documents; the chosen one is saved where the user says and opened.
			string sFile = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N") + ".xlsx");
			NorvoNorCF.Get.ShowRibbonDropdown("RepositoryDropdown", new System.Drawing.Rectangle(10, 10, 100, 20));
			RepositoryBrowserDlg oBrowser = Application.OpenForms.OfType<RepositoryBrowserDlg>().First();
			using (new ErrorSuppressor())
			{
				WhenShown(f => f.GetType().Name == "DialogForm", oFileDlg =>
				{
					All(oFileDlg).OfType<ComboBox>().First(c => !c.Text.Contains("*")).Text = sFile;
					All(oFileDlg).OfType<Button>().First(b => b.Text == "Save").PerformClick();
				}, () => { OpenItem(oBrowser, "Board Pack"); FormulaTests.Pump(); });
				FormulaTests.Pump();
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			Workbook oDownloaded = oSession.Excel.ActiveWorkbook;
			Assert.NotSame(oBook, oDownloaded);
			Assert.Equal(sFile, oDownloaded.FullName);
			Worksheet oSheet = oDownloaded.Worksheets[sSheet];
			Assert.Equal(sFormula, (string)oSheet.Range["C5"].Formula);
			Assert.IsType<string>(oSheet.Range["C5"].Value2);
			Assert.Equal(Binding(oBook).m_sReportId, Binding(oDownloaded).m_sReportId);
			Assert.False(string.IsNullOrEmpty(Binding(oDownloaded).m_sChangeId));
			oDownloaded.Close(false);
			File.Delete(sFile);
		}

		private static Document2ContentBinding.SharedDocumentContent Binding(Workbook oBook)
		{
			Assert.True(Document2ContentBinding.GetSharedDocumentBinding(out Document2ContentBinding.SharedDocumentContent oBinding, oBook));
			return oBinding;
		}

		/// <summary>Selects the named item in the browser's tree, once listed, and presses its open (upload, download) button.</summary>
		private static void OpenItem(Form oDlg, string sItem)
		{
			TreeView oTree = All(oDlg).OfType<TreeView>().First();
			TreeNode oNode = null;
			for (DateTime dtEnd = DateTime.Now.AddSeconds(10); DateTime.Now < dtEnd && oNode == null; System.Threading.Thread.Sleep(20))
			{
				Application.DoEvents();
				Nodes(oTree.Nodes).Where(n => n.Text == "Shared" || n.Text == "Finance").ToList().ForEach(n => n.Expand());
				oNode = Nodes(oTree.Nodes).FirstOrDefault(n => n.Text == sItem);
			}
			oTree.SelectedNode = oNode;
			All(oDlg).OfType<Button>().First(b => b.Name == "buttonOpen").PerformClick();
		}

		/// <summary>Runs fnDrive on the first shown form that fnMatch picks, while the action that shows it modally runs.</summary>
		private static void WhenShown(Func<Form, bool> fnMatch, Action<Form> fnDrive, Action fnShow)
		{
			Timer oTimer = new Timer { Interval = 100 };
			oTimer.Tick += (s, e) =>
			{
				Form oForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && fnMatch(f));
				if (oForm != null)
				{
					oTimer.Stop();
					fnDrive(oForm);
				}
			};
			oTimer.Start();
			fnShow();
			oTimer.Stop();
		}

		private static IEnumerable<Control> All(Control oParent) => oParent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

		private static IEnumerable<TreeNode> Nodes(TreeNodeCollection aoNodes) => aoNodes.Cast<TreeNode>().SelectMany(n => Nodes(n.Nodes).Prepend(n));
	}
}
