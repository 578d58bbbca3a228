/*
 * Drives the repository browser through the add-in session, finding controls by type, name or
 * caption and clicking them as a user would. Dialogs are answered by passing WhenShown a test for
 * the form, a handler that fills the form in, and the action that opens it. Tree nodes that appear
 * only after loading are awaited with WaitFor, which pumps Windows messages between tries. Tests
 * close any open dropdown with a click far off screen before opening one. Binding reads back which
 * repository item a workbook is tied to.
 */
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
using static Tests.AddinSession;

namespace Tests
{
	/// <summary>The repository browser: document upload and download, Save As into a folder, search, favourites and delete.</summary>
	public class RepositoryTests
	{
		[Fact]
		public void UploadedWorkbookComesBackBlankedAndBoundToItsItem()
		{
			// Captures the C5 formula and its computed value before uploading; the NotNull check
			// makes sure there is a value to compare after the upload.
			AddinSession oSession = FormulaTests.OpenFormulaSheet();
			Workbook oBook = oSession.Excel.ActiveWorkbook;
			string sSheet = oSession.ActiveSheet.Name, sFormula = (string)oSession.ActiveSheet.Range["C5"].Formula;
			object oValue = oSession.Value("C5");
			Assert.NotNull(oValue);

			// Uploading a workbook that has no binding yet opens the browser, where the handler
			// picks Board Pack as the target.
			WhenShown(f => f is RepositoryBrowserDlg, oDlg => OpenItem(oDlg, "Board Pack"), () => oSession.Click("PressDocumentUpload"));
			using (new ErrorSuppressor())
			{
				Pump();
				// The success notice comes through the suppressor's message list, so it must be
				// the only message captured.
				Assert.Equal(new[] { NorvoNor.Properties.Resources.Document_Upload_Success }, ErrorSuppressor.GetErrors());
			}
			// The upload leaves the same workbook active with C5 unchanged, and binds it to the
			// chosen item's name.
			Assert.Same(oBook, oSession.Excel.ActiveWorkbook);
			Assert.Equal(oValue, oSession.Value("C5"));
			Assert.Equal("Board Pack", Binding(oBook).m_sReportName);

			// The download lists the shared documents; the chosen one is saved where the user says and opened.
			string sFile = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N") + ".xlsx");
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
			// Opens the dropdown through the add-in's ribbon handler, then takes the first open
			// browser form as the download browser.
			NorvoNorCF.Get.ShowRibbonDropdown("RepositoryDropdown", new System.Drawing.Rectangle(10, 10, 100, 20));
			RepositoryBrowserDlg oBrowser = Application.OpenForms.OfType<RepositoryBrowserDlg>().First();
			using (new ErrorSuppressor())
			{
				WhenShown(f => f.GetType().Name == "DialogForm", oFileDlg =>
				{
					// The file-name box is the combo whose text has no wildcard, which tells it
					// apart from the file-type filter.
					All(oFileDlg).OfType<ComboBox>().First(c => !c.Text.Contains("*")).Text = sFile;
					All(oFileDlg).OfType<Button>().First(b => b.Text == "Save").PerformClick();
				}, () => { OpenItem(oBrowser, "Board Pack"); Pump(); });
				Pump();
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			Workbook oDownloaded = oSession.Excel.ActiveWorkbook;
			Assert.NotSame(oBook, oDownloaded);
			Assert.Equal(sFile, oDownloaded.FullName);
			Worksheet oSheet = oDownloaded.Worksheets[sSheet];
			// The formula text survives the round trip, but C5 reads back as a string rather than
			// a computed result.
			Assert.Equal(sFormula, (string)oSheet.Range["C5"].Formula);
			Assert.IsType<string>(oSheet.Range["C5"].Value2);
			// Both workbooks point at the same report, and the download carries a non-empty change
			// id to compare after the next upload.
			Assert.Equal(Binding(oBook).m_sReportId, Binding(oDownloaded).m_sReportId);
			string sChangeId = Binding(oDownloaded).m_sChangeId;
			Assert.False(string.IsNullOrEmpty(sChangeId));

			// A bound workbook goes back to its own item, and takes the server's next change id.
			using (new ErrorSuppressor())
			{
				// No WhenShown handler is set up here, because a bound workbook needs no target
				// chosen.
				oSession.Click("PressDocumentUpload");
				Pump();
				Assert.Equal(new[] { NorvoNor.Properties.Resources.Document_Upload_Success }, ErrorSuppressor.GetErrors());
			}
			Assert.NotEqual(sChangeId, Binding(oDownloaded).m_sChangeId);
			// Close(false) discards changes without a prompt, and only then is the temp file
			// deleted.
			oDownloaded.Close(false);
			File.Delete(sFile);
		}

		[Fact]
		public void ReportSavedAsIntoAChosenFolderIsListedThere()
		{
			AddinSession oSession = AddinSession.SignedIn();
			// Six hex digits of a new Guid make the name distinct on each run, so WaitForNode
			// cannot find a copy left by an earlier run.
			string sName = "P&L copy " + Guid.NewGuid().ToString("N").Substring(0, 6);
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
			using (new ErrorSuppressor())
			{
				oSession.Click("FormattedReport", true);
				oSession.Click("DesignFormattedReport", true);
				// The report is chosen by name, and its index in the loaded report list is passed
				// as the selection index.
				oSession.Ribbon.OnReportSelection(new AddinSession.RibbonControl("SelectReport"), "P&L Summary", ZenroRa.NeonGlobals.currentReports.FindIndex(r => r.name == "P&L Summary"));
				WhenShown(f => f is RepositoryBrowserDlg, oDlg =>
				{
					// Fills in the new name, switches the dialog to folder choice, and picks HR as
					// the destination through OpenItem's buttonOpen press.
					All(oDlg).OfType<TextBox>().First(t => t.Name == "textName").Text = sName;
					All(oDlg).OfType<Button>().First(b => b.Name == "buttonSelectFolder").PerformClick();
					OpenItem(oDlg, "HR");
				}, () => oSession.Click("PressSaveAs"));
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
			TreeView oTree = OpenDropdown(RepositoryBrowserDlg.RepositoryType.Reports);
			// Reopening the Reports dropdown must list the copy directly under HR.
			Assert.Equal("HR", WaitForNode(oTree, sName, "HR").Parent.Text);
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
		}

		[Fact]
		public void SearchFavouritesAndDeleteInTheDropdownLastOnReopening()
		{
			AddinSession.SignedIn();
			TreeView oTree = OpenDropdown(RepositoryBrowserDlg.RepositoryType.Views);
			using (new ErrorSuppressor())
			{
				// The search selects the first hit, unfolding its folders.
				All(oTree.FindForm()).OfType<TextBox>().First(t => t.Name == "textSearch").Text = "quarter";
				// WaitFor polls until the search has selected the expected hit.
				Assert.Equal("Revenue by Quarter", WaitFor(() => oTree.SelectedNode?.Text == "Revenue by Quarter" ? oTree.SelectedNode : null).Text);
				Menu(oTree, "Add To Favorites");
				// FullPath joins node texts with the tree's separator, so the favourite must
				// appear as a child of Favorites.
				Assert.Contains("Favorites\\Revenue by Quarter", Nodes(oTree.Nodes).Select(n => n.FullPath));

				string sFolder = "Old " + Guid.NewGuid().ToString("N").Substring(0, 6);
				oTree.SelectedNode = Nodes(oTree.Nodes).First(n => n.Text == "Shared");
				WhenShown(f => f is EnterName, oDlg => { All(oDlg).OfType<TextBox>().First().Text = sFolder; All(oDlg).OfType<Button>().First(b => b.Text == "OK").PerformClick(); },
					() => All(oTree.FindForm()).OfType<Button>().First(b => b.Name == "buttonAddFolder").PerformClick());
				oTree.SelectedNode = Nodes(oTree.Nodes).First(n => n.Text == sFolder);
				// Any message raised by the delete is captured here, and the list must stay empty.
				Menu(oTree, "Delete...");
				Assert.Empty(ErrorSuppressor.GetErrors());

				// Reopening lists the tree afresh, so the checks below see what lasted rather than
				// the old form's state.
				oTree = OpenDropdown(RepositoryBrowserDlg.RepositoryType.Views);
				Assert.DoesNotContain(sFolder, Nodes(oTree.Nodes).Select(n => n.Text));
				oTree.SelectedNode = WaitForNode(oTree, "Revenue by Quarter", "Favorites");
				Menu(oTree, "Remove From Favorites");
				Assert.DoesNotContain(Nodes(oTree.Nodes), n => n.Parent?.Text == "Favorites");
			}
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
		}

		/// <summary>Opens the repository dropdown as the ribbon does (a click elsewhere closes an open one), over a window standing in for Excel's.</summary>
		private static TreeView OpenDropdown(RepositoryBrowserDlg.RepositoryType eType)
		{
			RepositoryBrowserDlg.OnClick(new System.Drawing.Point(-5000, -5000));
			// unchecked keeps the narrowing cast of the handle from throwing, even if the project
			// compiles with overflow checks.
			AddinSession.Get().Excel.Hwnd = unchecked((int)new Form { ShowInTaskbar = false }.Handle.ToInt64());
			// The callbacks accept every item and ignore every change, so only the browser's own
			// behaviour is exercised.
			RepositoryBrowserDlg.DisplayDropdown(eType, "", new System.Drawing.Rectangle(10, 10, 100, 20), (t, i, n) => true, s => { }, b => { });
			TreeView oTree = All(Application.OpenForms.OfType<RepositoryBrowserDlg>().First()).OfType<TreeView>().First();
			// The Shared node appearing marks the first listing as loaded.
			WaitFor(() => Nodes(oTree.Nodes).FirstOrDefault(n => n.Text == "Shared"));
			return oTree;
		}

		/// <summary>The named node, once listed, with the folder sParent (or every folder) unfolded.</summary>
		private static TreeNode WaitForNode(TreeView oTree, string sName, string sParent) => WaitFor(() =>
		{
			// Each poll expands the collapsed nodes that sParent allows, and Shared always, so
			// folders listed after one expansion unfold on a later poll; with sParent null every
			// folder unfolds.
			Nodes(oTree.Nodes).Where(n => !n.IsExpanded && (sParent == null || n.Text == sParent || n.Text == "Shared")).ToList().ForEach(n => n.Expand());
			return Nodes(oTree.Nodes).FirstOrDefault(n => n.Text == sName && (sParent == null || n.Parent?.Text == sParent));
		});

		private static TreeNode WaitFor(Func<TreeNode> fnFind)
		{
			TreeNode oNode = null;
			// Polls every 20 ms for up to 10 seconds, about 500 tries, pumping messages before
			// each look.
			for (DateTime dtEnd = DateTime.Now.AddSeconds(10); DateTime.Now < dtEnd && oNode == null; System.Threading.Thread.Sleep(20))
			{
				Application.DoEvents();
				oNode = fnFind();
			}
			// A timeout fails the test here, so callers never get null.
			Assert.NotNull(oNode);
			return oNode;
		}

		/// <summary>
		/// Clicks the context-menu item without showing the menu; a caption that is not found
		/// throws.
		/// </summary>
		private static void Menu(TreeView oTree, string sItem) => oTree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.Text == sItem).PerformClick();

		private static Document2ContentBinding.SharedDocumentContent Binding(Workbook oBook)
		{
			// Fails the test for a workbook with no shared-document binding.
			Assert.True(Document2ContentBinding.GetSharedDocumentBinding(out Document2ContentBinding.SharedDocumentContent oBinding, oBook));
			return oBinding;
		}

		/// <summary>Selects the named item in the browser's tree, once listed, and presses its open (upload, download) button.</summary>
		private static void OpenItem(Form oDlg, string sItem)
		{
			TreeView oTree = All(oDlg).OfType<TreeView>().First();
			// A null parent unfolds every folder and takes the first node with that name anywhere
			// in the tree.
			oTree.SelectedNode = WaitForNode(oTree, sItem, null);
			All(oDlg).OfType<Button>().First(b => b.Name == "buttonOpen").PerformClick();
		}
	}
}
