using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using NorvoNor;
using Xunit;
using ZenroRa;
using WinForms = System.Windows.Forms;
using Ribbon = ZenroRa.Ribbon;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	///		The add-in started as the host example starts it: an Excel stand-in with a workbook, ThisAddIn,
	///		its ribbon and its automation object; the API server stand-in runs at ZENRORA_API_URL.
	/// </summary>
	public sealed class AddinSession
	{
		public static readonly string ApiUrl = Environment.GetEnvironmentVariable("ZENRORA_API_URL") ?? "http://127.0.0.1:5123";

		private static AddinSession s_oSession;

		public Application Excel { get; }
		public Ribbon Ribbon { get; }
		public dynamic Automation { get; }
		public XDocument RibbonXml { get; }

		private AddinSession()
		{
			// A new user: no session kept from an earlier run.
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software").DeleteSubKeyTree("ObnoNia", false);
			Excel = new Application();
			Excel.Workbooks.Add();
			ThisAddIn oAddIn = new ThisAddIn(Excel, null);
			oAddIn.OnStartup();
			Ribbon = (Ribbon)oAddIn.GetRibbonExtensibility();
			Automation = oAddIn.GetAutomationObject();
			Excel.COMAddIns.Add("SpotlightXL").Object = Automation;
			RibbonXml = XDocument.Parse(Ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
			Ribbon.Ribbon_Load(new RibbonUI());
		}

		public static AddinSession Get() => s_oSession ?? (s_oSession = new AddinSession());

		/// <summary>Signs in as the stand-in's user (or keeps the session), with dialogs turned into collected errors.</summary>
		public static AddinSession SignedIn()
		{
			AddinSession oSession = Get();
			using (new ErrorSuppressor())
			{
				oSession.Automation.Connect(ApiUrl, "demo", "demo123", "ACME");
			}
			Assert.True(ServerConnectivity.IsConnected(false));
			return oSession;
		}

		/// <summary>Clicks a ribbon control: calls its onAction callback by name, as Office does.</summary>
		public void Click(string sControlId, params object[] aoArgs)
		{
			XElement oControl = RibbonXml.Descendants().First(e => (string)e.Attribute("id") == sControlId);
			MethodInfo oMethod = typeof(Ribbon).GetMethods().First(m => m.Name == (string)oControl.Attribute("onAction") && m.GetParameters().Length == aoArgs.Length + 1);
			oMethod.Invoke(oMethod.IsStatic ? null : Ribbon, new object[] { new RibbonControl(sControlId) }.Concat(aoArgs).ToArray());
		}

		public Worksheet ActiveSheet => (Worksheet)Excel.ActiveSheet;

		/// <summary>Selects cells as the user does: the selection moves and Excel raises SelectionChange.</summary>
		public Range Select(string sAddress)
		{
			Range oRange = ActiveSheet.Range[sAddress];
			oRange.Select();
			Excel.RaiseSheetSelectionChange(ActiveSheet, oRange);
			return oRange;
		}

		/// <summary>Types a value into a cell as the user does: the cell changes and Excel raises SheetChange.</summary>
		public void Type(string sAddress, object oValue)
		{
			Range oRange = ActiveSheet.Range[sAddress];
			oRange.Formula = oValue;
			Excel.RaiseSheetChange(ActiveSheet, oRange);
		}

		public object Value(string sAddress) => ActiveSheet.Range[sAddress].Value2;

		/// <summary>Runs what the add-in queued on the dispatcher, as Excel's message loop does.</summary>
		public static void Pump()
		{
			DispatcherFrame oFrame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => oFrame.Continue = false));
			Dispatcher.PushFrame(oFrame);
			WinForms.Application.DoEvents();
		}

		/// <summary>Runs fnDrive on the first shown form that fnMatch picks, while the action that shows it modally runs.</summary>
		public static void WhenShown(Func<WinForms.Form, bool> fnMatch, Action<WinForms.Form> fnDrive, Action fnShow)
		{
			WinForms.Timer oTimer = new WinForms.Timer { Interval = 100 };
			oTimer.Tick += (s, e) =>
			{
				WinForms.Form oForm = WinForms.Application.OpenForms.Cast<WinForms.Form>().FirstOrDefault(f => f.Visible && fnMatch(f));
				if (oForm != null)
				{
					oTimer.Stop();
					try
					{
						fnDrive(oForm);
					}
					catch (Exception)
					{
						oTimer.Start();	// the dialog was not ready yet: try again on the next tick
					}
				}
			};
			oTimer.Start();
			fnShow();
			oTimer.Stop();
		}

		/// <summary>Every control inside oParent, each before its own children.</summary>
		public static IEnumerable<WinForms.Control> All(WinForms.Control oParent) =>
			oParent.Controls.Cast<WinForms.Control>().SelectMany(c => All(c).Prepend(c));

		/// <summary>Every node of a tree, each before its own children.</summary>
		public static IEnumerable<WinForms.TreeNode> Nodes(WinForms.TreeNodeCollection aoNodes) =>
			aoNodes.Cast<WinForms.TreeNode>().SelectMany(n => Nodes(n.Nodes).Prepend(n));

		private sealed class RibbonUI : IRibbonUI
		{
			public void InvalidateControl(string ControlID) { }
			public void ActivateTab(string ControlID) { }
		}

		public sealed class RibbonControl : IRibbonControl
		{
			public RibbonControl(string sId) { Id = sId; }
			public string Id { get; }
		}
	}
}
