// The host example: stands in for Excel as the add-in's host (Excel is not on these machines). It makes the Excel
// Application stand-in with a workbook, creates ZenroRa.ThisAddIn as VSTO would, shows its ribbon (each callback
// called by name on the ribbon object), the active sheet as an editable grid with sheet tabs, task panes and the status bar,
// connects SpotlightXL.ExcelFormulas as the automation add-in that computes the =Spotlight…(…) cells, and answers
// Application.InputBox with a dialog. Given a script file it plays user actions, one a line ('#' comments):
//   ExcelHost.exe [--addin PATH] [SCRIPT]
//   select A1[:B2] | type A1 TEXT | click ID | toggle ID true|false | choose ID INDEX | edit ID TEXT (editBox/comboBox)
//   macro MEMBER[.MEMBER…] ARGS… | answer [TEXT] (the next InputBox's reply; none: Cancel) | sheet NAME | calc | dump (status bar and sheet) | wait MS | quit
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Tools = Microsoft.Office.Tools;

namespace ExcelHost
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] asArgs)
		{
			string sAddIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenroRa.dll"), sScript = null;
			for (int i = 0; i < asArgs.Length; i++)
			{
				if (asArgs[i] == "--addin" && i + 1 < asArgs.Length)
					sAddIn = Path.GetFullPath(asArgs[++i]);
				else
					sScript = asArgs[i];
			}
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			System.Windows.Forms.Application.ThreadException += (s, e) => Report("unhandled", e.Exception);
			HostForm oForm = new HostForm(sAddIn, sScript);
			System.Windows.Forms.Application.Run(oForm);
			Console.Out.Flush();
			// The add-in may leave foreground threads behind; the host's exit ends them as Excel's would.
			Environment.Exit(oForm.ExitCode);
		}

		internal static Exception Unwrap(Exception ex) => ex is TargetInvocationException && ex.InnerException != null ? Unwrap(ex.InnerException) : ex;

		internal static void Report(string sWhat, Exception ex)
		{
			ex = Unwrap(ex);
			Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
			Console.Error.WriteLine(sWhat + ": " + ex);
		}

		/// <summary>Converts a value to a parameter's type as COM's VARIANT coercion would.</summary>
		internal static object Coerce(object o, Type t)
		{
			t = t.IsByRef ? t.GetElementType() : t;
			if (o == null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(o))
				return o;
			if (o is Array a && !t.IsArray)
				return Coerce(a.Length > 0 ? a.Cast<object>().First() : null, t);
			if (t.IsEnum)
				return Enum.Parse(t, Convert.ToString(o, CultureInfo.InvariantCulture), true);
			return Convert.ChangeType(o, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.InvariantCulture);
		}

		/// <summary>A value as text: numbers invariant, TRUE/FALSE, a 2-D array as rows of tab-separated values.</summary>
		internal static string Show(object o)
		{
			switch (o)
			{
				case null: return "";
				case bool b: return b ? "TRUE" : "FALSE";
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				case Array a when a.Rank == 2:
					return string.Join("\n", Enumerable.Range(a.GetLowerBound(0), a.GetLength(0)).Select(r =>
						string.Join("\t", Enumerable.Range(a.GetLowerBound(1), a.GetLength(1)).Select(c => Show(a.GetValue(r, c))))));
				case Array a: return string.Join("\t", a.Cast<object>().Select(Show));
				default: return o.ToString();
			}
		}

		/// <summary>What a cell shows: its value; the formula while it has none.</summary>
		internal static string Show(Excel.Cell oCell) => oCell == null ? "" : oCell.Value == null && oCell.Formula != null ? oCell.Formula : Show(oCell.Value);
	}

	/// <summary>What the add-in's callbacks get as IRibbonControl: the control's id and tag.</summary>
	public sealed class RibbonControl : IRibbonControl
	{
		public RibbonControl(string sId, string sTag) { Id = sId; Tag = sTag; }
		public string Id { get; }
		public string Tag { get; }
		public object Context => null;
	}

	/// <summary>A task pane: a panel docked at the right of the grid holding the add-in's control under its title; hidden until made visible.</summary>
	internal sealed class TaskPane : Tools.CustomTaskPane
	{
		internal readonly Panel m_oPanel = new Panel { Dock = DockStyle.Right, Width = 300, Visible = false };

		public TaskPane(UserControl oControl, string sTitle)
		{
			Control = oControl;
			oControl.Dock = DockStyle.Fill;
			m_oPanel.Controls.Add(oControl);
			m_oPanel.Controls.Add(new Label { Text = sTitle, Dock = DockStyle.Top, Height = 22, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText });
		}

		public UserControl Control { get; }
		public int Width { get => m_oPanel.Width; set => m_oPanel.Width = value; }
		public bool Visible { get => m_oPanel.Visible; set => m_oPanel.Visible = value; }
		public void Dispose() => m_oPanel.Parent?.Controls.Remove(m_oPanel);
	}

	internal sealed class TaskPanes : List<Tools.CustomTaskPane>, Tools.CustomTaskPaneCollection
	{
		private readonly Control m_oBody;

		public TaskPanes(Control oBody) { m_oBody = oBody; }

		public Tools.CustomTaskPane Add(UserControl control, string title)
		{
			TaskPane oPane = new TaskPane(control, title);
			m_oBody.Controls.Add(oPane.m_oPanel);
			Add(oPane);
			return oPane;
		}

		public void Dispose() => ForEach(p => p.Dispose());
	}

	/// <summary>
	///		The ribbon from the add-in's customUI XML: a row of tabs over a bar with the active tab's groups, and the cell
	///		context menu. Each get… attribute and onAction/onChange is called by name on the ribbon object with the Office
	///		signature for it; Invalidate/InvalidateControl rebuild the bar once, on the next message.
	/// </summary>
	public sealed class RibbonHost : IRibbonUI
	{
		private readonly HostForm m_oForm;
		private readonly object m_oRibbon;
		private readonly XElement m_xUI;
		private readonly HashSet<string> m_setReported = new HashSet<string>();
		internal readonly ToolStrip m_oTabRow = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
		internal readonly ToolStrip m_oBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow };
		private string m_sActiveTab;
		private bool m_bDirty, m_bBuilding;

		/// <summary>The Windows stand-in (stubs/NativeWin) activates a window as Windows does: the CBT hooks are called.</summary>
		[DllImport("winstub", EntryPoint = "winstub_activate", CharSet = CharSet.Unicode)]
		private static extern void ActivateWindow(IntPtr hWnd, string sClass);

		internal RibbonHost(HostForm oForm, object oRibbon, string sXml)
		{
			m_oForm = oForm;
			m_oRibbon = oRibbon;
			m_xUI = XElement.Parse(sXml);
		}

		internal void Load()
		{
			if (m_xUI.Attribute("onLoad") is XAttribute aOnLoad)
				Call(aOnLoad.Value, false, this);
			Rebuild();
		}

		public void Invalidate() => MarkDirty();
		public void InvalidateControl(string ControlID) => MarkDirty();
		public void InvalidateControlMso(string ControlID) { }
		public void ActivateTab(string ControlID) { m_sActiveTab = ControlID; MarkDirty(); }

		private void MarkDirty()
		{
			if (m_bDirty || m_bBuilding)
				return;
			m_bDirty = true;
			if (m_oForm.IsHandleCreated)
				m_oForm.BeginInvoke((Action)RefreshIfDirty);
		}

		internal void RefreshIfDirty()
		{
			if (m_bDirty)
				Rebuild();
		}

		private static string N(XElement x) => x.Name.LocalName;
		private static bool IsList(XElement x) => N(x) == "dropDown" || N(x) == "comboBox" || N(x) == "gallery";
		private static string IdOf(XElement x) => (string)x.Attribute("id") ?? ((string)x.Attribute("idQ"))?.Split(':').Last() ?? (string)x.Attribute("idMso");
		private static IRibbonControl Ctl(XElement x) => new RibbonControl(IdOf(x), (string)x.Attribute("tag"));

		/// <summary>Calls a callback by name; a missing one is reported once on stderr; a getter's exception is reported, an action's thrown.</summary>
		private object Call(string sMethod, bool bAction, params object[] aoArgs)
		{
			MethodInfo mi = m_oRibbon.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
				.Where(m => m.Name.Equals(sMethod, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == aoArgs.Length)
				.OrderBy(m => m.Name == sMethod ? 0 : 1).FirstOrDefault();
			if (mi == null)
			{
				if (m_setReported.Add(sMethod + "/" + aoArgs.Length))
					Console.Error.WriteLine($"ribbon: {m_oRibbon.GetType().FullName} has no callback {sMethod} with {aoArgs.Length} parameter(s)");
				return null;
			}
			ParameterInfo[] aParams = mi.GetParameters();
			try
			{
				return mi.Invoke(mi.IsStatic ? null : m_oRibbon, aoArgs.Select((o, i) => Program.Coerce(o, aParams[i].ParameterType)).ToArray());
			}
			catch (Exception ex) when (!bAction)
			{
				Console.Error.WriteLine($"ribbon: {sMethod} threw {Program.Unwrap(ex)}");
				return null;
			}
		}

		/// <summary>The attribute's static value, else what its get… callback answers (aoMore after the control).</summary>
		private object Get(XElement x, string sName, params object[] aoMore)
		{
			if (x.Attribute(sName) is XAttribute a)
				return a.Value;
			XAttribute aGet = x.Attribute("get" + char.ToUpperInvariant(sName[0]) + sName.Substring(1));
			return aGet == null ? null : Call(aGet.Value, false, new object[] { Ctl(x) }.Concat(aoMore).ToArray());
		}

		private string Text(XElement x, string sName, params object[] aoMore) => Get(x, sName, aoMore) is object o ? Convert.ToString(o, CultureInfo.InvariantCulture) : null;

		private bool Flag(XElement x, string sName, bool bDefault)
		{
			object o = Get(x, sName);
			return o == null ? bDefault : o is bool b ? b : "true".Equals(Convert.ToString(o), StringComparison.OrdinalIgnoreCase) || Convert.ToString(o) == "1";
		}

		private Image GetImage(XElement x)
		{
			object o = x.Attribute("getImage") is XAttribute aGet ? Call(aGet.Value, false, Ctl(x)) : null;
			if (o == null && x.Attribute("image") is XAttribute aImage && m_xUI.Attribute("loadImage") is XAttribute aLoad)
				o = Call(aLoad.Value, false, aImage.Value);
			return o as Image;
		}

		/// <summary>A list's items (id, label): its item elements, then getItemCount × getItemID/getItemLabel.</summary>
		private List<KeyValuePair<string, string>> Items(XElement x)
		{
			List<KeyValuePair<string, string>> arItems = x.Elements().Where(c => N(c) == "item")
				.Select(c => new KeyValuePair<string, string>(IdOf(c), (string)c.Attribute("label") ?? IdOf(c))).ToList();
			int iCount = x.Attribute("getItemCount") != null ? Convert.ToInt32(Get(x, "itemCount") ?? 0) : 0;
			for (int i = 0; i < iCount; i++)
				arItems.Add(new KeyValuePair<string, string>(Text(x, "itemID", i) ?? i.ToString(), Text(x, "itemLabel", i) ?? ""));
			return arItems;
		}

		private int SelectedIndex(XElement x, List<KeyValuePair<string, string>> arItems)
		{
			if (x.Attribute("getSelectedItemIndex") != null)
				return Convert.ToInt32(Get(x, "selectedItemIndex") ?? -1);
			string sId = Text(x, "selectedItemID"), sText = sId == null ? Text(x, "text") : null;
			return arItems.FindIndex(kv => sId != null ? kv.Key == sId : kv.Value == sText);
		}

		private XElement Content(XElement xDynamic) => Text(xDynamic, "content") is string sXml && sXml.Trim().Length > 0 ? XElement.Parse(sXml) : null;

		/// <summary>The control with that id, also inside the content of dynamic menus.</summary>
		internal XElement Find(string sId) => Find(m_xUI, sId, 0) ?? throw new ArgumentException("no ribbon control " + sId);

		private XElement Find(XElement xRoot, string sId, int iDepth)
		{
			XElement x = xRoot.Descendants().FirstOrDefault(d => N(d) != "item" && IdOf(d) == sId);
			foreach (XElement xDynamic in x != null || iDepth > 4 ? new List<XElement>() : xRoot.Descendants().Where(d => N(d) == "dynamicMenu").ToList())
			{
				XElement xContent = Content(xDynamic);
				if (xContent != null && (x = Find(xContent, sId, iDepth + 1)) != null)
					break;
			}
			return x;
		}

		/// <summary>Calls the control's callback; Excel shows no control of a hidden tab, group or menu, so that counts as hidden.</summary>
		private void Action(XElement x, string sAttribute, params object[] aoMore)
		{
			if (x.AncestorsAndSelf().Any(a => !Flag(a, "visible", true)) || !Flag(x, "enabled", true))
				throw new InvalidOperationException($"ribbon control {IdOf(x)} is hidden or disabled");
			if (x.Attribute(sAttribute) is XAttribute a)
				Call(a.Value, true, new object[] { Ctl(x) }.Concat(aoMore).ToArray());
			else
				Console.Error.WriteLine($"ribbon: control {IdOf(x)} has no {sAttribute}");
		}

		/// <summary>A click: onAction(control); a toggle button flips its pressed state; a splitButton clicks its button.</summary>
		internal void Click(XElement x)
		{
			x = N(x) == "splitButton" ? x.Elements().FirstOrDefault(c => N(c) == "button" || N(c) == "toggleButton") ?? x : x;
			if (N(x) == "toggleButton" || N(x) == "checkBox")
				Toggle(x, !Flag(x, "pressed", false));
			else
				Action(x, "onAction");
		}

		internal void Toggle(XElement x, bool bPressed) => Action(x, "onAction", bPressed);

		/// <summary>A dropDown or gallery item: onAction(control, selectedId, selectedIndex); a comboBox item: onChange(control, text).</summary>
		internal void Choose(XElement x, int iIndex)
		{
			List<KeyValuePair<string, string>> arItems = Items(x);
			if (iIndex < 0 || iIndex >= arItems.Count)
				throw new ArgumentOutOfRangeException(nameof(iIndex), $"{IdOf(x)} has {arItems.Count} item(s)");
			if (N(x) == "comboBox")
				Action(x, "onChange", arItems[iIndex].Value);
			else
				Action(x, "onAction", arItems[iIndex].Key, iIndex);
		}

		internal void Edit(XElement x, string sText) => Action(x, "onChange", sText);

		internal void Rebuild()
		{
			m_bDirty = false;
			m_bBuilding = true;
			m_oBar.SuspendLayout();
			try
			{
				m_oTabRow.Items.Clear();
				m_oBar.Items.Clear();
				List<XElement> arTabs = m_xUI.Descendants().Where(x => N(x) == "tab" && Flag(x, "visible", true)).ToList();
				m_sActiveTab = arTabs.Any(t => IdOf(t) == m_sActiveTab) ? m_sActiveTab : arTabs.Select(IdOf).FirstOrDefault();
				foreach (XElement xTab in arTabs)
				{
					string sId = IdOf(xTab);
					m_oTabRow.Items.Add(new ToolStripButton(Text(xTab, "label") ?? sId, null, (s, e) => { m_sActiveTab = sId; Rebuild(); }) { Checked = sId == m_sActiveTab });
				}
				foreach (XElement xGroup in arTabs.FirstOrDefault(t => IdOf(t) == m_sActiveTab)?.Elements() ?? Enumerable.Empty<XElement>())
				{
					if (N(xGroup) != "group")
						m_oBar.Items.AddRange(MakeItems(xGroup, false).ToArray());
					else if (xGroup.Attribute("idMso") == null && Flag(xGroup, "visible", true))
					{
						m_oBar.Items.Add(new ToolStripLabel(Text(xGroup, "label") ?? IdOf(xGroup)) { ForeColor = Color.DimGray, Font = new Font(m_oBar.Font, FontStyle.Bold) });
						m_oBar.Items.AddRange(xGroup.Elements().SelectMany(c => MakeItems(c, false)).ToArray());
						m_oBar.Items.Add(new ToolStripSeparator());
					}
				}
			}
			finally
			{
				m_bBuilding = false;
				m_oBar.ResumeLayout();
			}
		}

		/// <summary>The cell context menu: the children of contextMenu idMso="ContextMenuCell".</summary>
		internal void FillContextMenu(ContextMenuStrip oMenu)
		{
			oMenu.Items.Clear();
			oMenu.Items.AddRange(m_xUI.Descendants().Where(d => N(d) == "contextMenu" && (string)d.Attribute("idMso") == "ContextMenuCell")
				.Elements().SelectMany(x => MakeItems(x, true)).ToArray());
		}

		private IEnumerable<ToolStripItem> MakeItems(XElement x, bool bInMenu)
		{
			if (!Flag(x, "visible", true) || (x.Attribute("idMso") != null && !N(x).EndsWith("eparator")))
				return new ToolStripItem[0];
			if (N(x) == "box" || N(x) == "buttonGroup")
				return x.Elements().SelectMany(c => MakeItems(c, bInMenu)).ToList();
			ToolStripItem oItem = MakeItem(x, bInMenu);
			return oItem == null ? new ToolStripItem[0] : new[] { oItem };
		}

		private ToolStripItem MakeItem(XElement x, bool bInMenu)
		{
			ToolStripItem oItem;
			XElement xFace = x;
			switch (N(x))
			{
				case "button":
					oItem = bInMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
					oItem.Click += (s, e) => m_oForm.UserAction(() => Click(x));
					break;
				case "toggleButton":
				case "checkBox":
					bool bPressed = Flag(x, "pressed", false);
					oItem = bInMenu ? new ToolStripMenuItem { Checked = bPressed } : (ToolStripItem)new ToolStripButton { Checked = bPressed };
					oItem.Click += (s, e) => m_oForm.UserAction(() => Toggle(x, !bPressed));
					break;
				case "menu":
				case "dynamicMenu":
				case "splitButton":
				case string _ when bInMenu && IsList(x):
					XElement xMain = N(x) == "splitButton" ? x.Elements().FirstOrDefault(c => N(c) == "button" || N(c) == "toggleButton") : null;
					XElement xMenu = N(x) == "splitButton" ? x.Elements().FirstOrDefault(c => N(c) == "menu") : x;
					xFace = xMain ?? x;
					ToolStripDropDownItem oDrop = bInMenu ? new ToolStripMenuItem() : xMain != null ? new ToolStripSplitButton() : (ToolStripDropDownItem)new ToolStripDropDownButton();
					if (oDrop is ToolStripSplitButton oSplit)
						oSplit.ButtonClick += (s, e) => m_oForm.UserAction(() => Click(xMain));
					// Filled when opened: Office asks for a menu's content and its items' state then.
					oDrop.DropDownItems.Add("…");
					oDrop.DropDownOpening += (s, e) => FillMenu(oDrop, xMenu, bInMenu ? xMain : null);
					// Office shows a dynamic menu in a popup window of its class, which Windows activates (CBT hooks see it);
					// a menu left empty is closed again, as the add-in's Escape to it does.
					if (N(x) == "dynamicMenu")
						oDrop.DropDown.Opened += (s, e) => m_oForm.UserAction(() =>
						{
							ActivateWindow(oDrop.DropDown.Handle, "Net UI Tool Window");
							for (ToolStrip o = oDrop.DropDown; oDrop.DropDownItems.Count == 1 && !oDrop.DropDownItems[0].Enabled && o is ToolStripDropDown oOpen; o = oOpen.OwnerItem?.Owner)
								oOpen.Close();
						});
					oItem = oDrop;
					break;
				case string _ when IsList(x):
					List<KeyValuePair<string, string>> arItems = Items(x);
					ToolStripComboBox oCombo = new ToolStripComboBox { DropDownStyle = N(x) == "comboBox" ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList, Width = 160 };
					oCombo.Items.AddRange(arItems.Select(kv => (object)kv.Value).ToArray());
					oCombo.SelectedIndex = SelectedIndex(x, arItems);
					if (oCombo.SelectedIndex < 0 && N(x) == "comboBox")
						oCombo.Text = Text(x, "text") ?? "";
					oCombo.SelectedIndexChanged += (s, e) => { if (!m_bBuilding && oCombo.SelectedIndex >= 0) m_oForm.UserAction(() => Choose(x, oCombo.SelectedIndex)); };
					oCombo.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter && N(x) == "comboBox") m_oForm.UserAction(() => Edit(x, oCombo.Text)); };
					oItem = oCombo;
					break;
				case "editBox":
					ToolStripTextBox oEdit = new ToolStripTextBox { Text = Text(x, "text") ?? "", Width = 120 };
					oEdit.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) m_oForm.UserAction(() => Edit(x, oEdit.Text)); };
					oItem = oEdit;
					break;
				case "labelControl":
					oItem = new ToolStripLabel();
					break;
				case "separator":
				case "menuSeparator":
					return new ToolStripSeparator();
				default:
					return null;
			}
			oItem.Name = IdOf(x);
			oItem.Enabled = Flag(xFace, "enabled", true) && Flag(x, "enabled", true);
			string sLabel = Text(xFace, "label") ?? "";
			if (!(oItem is ToolStripControlHost))
				oItem.Text = sLabel;
			oItem.Image = GetImage(xFace);
			if (oItem.Image != null && !Flag(xFace, "showLabel", true))
				oItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
			if (Text(xFace, "size") == "large")
				oItem.TextImageRelation = TextImageRelation.ImageAboveText;
			oItem.ToolTipText = string.Join("\n", new[] { Text(xFace, "screentip") ?? sLabel, Text(xFace, "supertip") }.Where(s => !string.IsNullOrEmpty(s)));
			return oItem;
		}

		private void FillMenu(ToolStripDropDownItem oDrop, XElement xMenu, XElement xMain)
		{
			m_bBuilding = true;
			try
			{
				oDrop.DropDownItems.Clear();
				if (xMain != null)
					oDrop.DropDownItems.AddRange(MakeItems(xMain, true).ToArray());
				if (IsList(xMenu))
				{
					List<KeyValuePair<string, string>> arItems = Items(xMenu);
					int iSelected = SelectedIndex(xMenu, arItems);
					for (int i = 0, iIndex = 0; i < arItems.Count; iIndex = ++i)
						oDrop.DropDownItems.Add(new ToolStripMenuItem(arItems[i].Value, null, (s, e) => m_oForm.UserAction(() => Choose(xMenu, iIndex))) { Checked = i == iSelected });
				}
				else
					oDrop.DropDownItems.AddRange(((N(xMenu) == "dynamicMenu" ? Content(xMenu) : xMenu)?.Elements() ?? Enumerable.Empty<XElement>()).SelectMany(c => MakeItems(c, true)).ToArray());
				if (oDrop.DropDownItems.Count == 0)
					oDrop.DropDownItems.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
			}
			finally
			{
				m_bBuilding = false;
			}
		}
	}

	/// <summary>The main window: the ribbon, the active sheet's grid with the task panes at its right, the sheet tabs.</summary>
	public sealed class HostForm : Form
	{
		private static readonly Regex s_rxSpotlight = new Regex(@"^=\s*(SpotlightData|SpotlightMetadata|SpotlightComments|SpotlightFormula)\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private const string RefPattern = @"(?:(?:'[^']+'|[A-Za-z_][\w.]*)!)?\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?";
		private static readonly Regex s_rxTerm = new Regex(@"\G(?:(?<char>(?i:CHAR)\((?<code>\d+)\))|(?<cell>(?i:CELL)\(\s*""address""\s*,\s*(?<addr>" + RefPattern + @")\s*\))|(?<num>-?\d+(?:\.\d+)?(?:[eE][-+]?\d+)?)|(?<bool>(?i:TRUE|FALSE))(?![\w(!])|(?<ref>" + RefPattern + "))");
		private static readonly Regex s_rxRef = new Regex(RefPattern), s_rxString = new Regex("\"(?:[^\"]|\"\")*\"");

		private readonly string m_sAddInPath, m_sScript;
		private readonly Excel.Application m_oApp = new Excel.Application();
		private Tools.AddInBase m_oAddIn;
		private object m_oAutomation;
		private SpotlightXL.ExcelFormulas m_oFormulas;
		private RibbonHost m_oRibbon;
		private readonly DataGridView m_oGrid = new DataGridView
		{
			Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false, RowHeadersWidth = 60,
			SelectionMode = DataGridViewSelectionMode.CellSelect, EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2, ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
		};
		private readonly Panel m_oBody = new Panel { Dock = DockStyle.Fill };
		private readonly ToolStrip m_oSheetTabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
		private readonly StatusStrip m_oStatusBar = new StatusStrip { SizingGrip = false };
		private readonly ContextMenuStrip m_oCellMenu = new ContextMenuStrip();
		private readonly Dictionary<Excel.Cell, string> m_mapComputed = new Dictionary<Excel.Cell, string>();
		private readonly Queue<string> m_qAnswers = new Queue<string>();
		private string m_sEditOriginal, m_sShownSelection;
		private bool m_bSyncing, m_bSelectionPending, m_bClosed, m_bStartFailed, m_bWatching;
		public int ExitCode;

		public HostForm(string sAddInPath, string sScript)
		{
			m_sAddInPath = sAddInPath;
			m_sScript = sScript;
			Size = new Size(1200, 760);
			m_oApp.Workbooks.Add();
			m_oApp.InputBoxHandler = InputBox;
			m_oApp.CalculateHandler = oSheet => Recalc(null, true, oSheet);
			m_oBody.Controls.Add(m_oGrid);
			Controls.Add(m_oBody);
			Controls.Add(m_oSheetTabs);
			Controls.Add(m_oStatusBar);
			m_oStatusBar.Items.Add("Ready");

			// An edit shows the formula; what was typed is written when the edit ends.
			m_oGrid.CellBeginEdit += (s, e) =>
			{
				Excel.Cell oCell = Sheet.GetCell(e.RowIndex + 1, e.ColumnIndex + 1);
				m_oGrid[e.ColumnIndex, e.RowIndex].Value = m_sEditOriginal = oCell?.Formula ?? Program.Show(oCell?.Value);
			};
			m_oGrid.CellEndEdit += (s, e) =>
			{
				string sText = Convert.ToString(m_oGrid[e.ColumnIndex, e.RowIndex].Value) ?? "";
				Excel.Range oTarget = new Excel.Range(Sheet, new Rectangle(e.ColumnIndex + 1, e.RowIndex + 1, 1, 1));
				BeginInvoke((Action)(() => UserAction(() => { if (sText != m_sEditOriginal) WriteCell(oTarget, sText); })));
			};
			// The grid changes its selection in steps while the mouse acts: the host reads it once the grid is done.
			m_oGrid.SelectionChanged += (s, e) =>
			{
				if (m_bSyncing || m_bSelectionPending)
					return;
				m_bSelectionPending = true;
				BeginInvoke((Action)(() => { m_bSelectionPending = false; UserAction(SelectFromGrid); }));
			};
			m_oGrid.CellMouseDown += (s, e) =>
			{
				if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0 && !m_oGrid[e.ColumnIndex, e.RowIndex].Selected)
					m_oGrid.CurrentCell = m_oGrid[e.ColumnIndex, e.RowIndex];
			};
			m_oGrid.ContextMenuStrip = m_oCellMenu;
			m_oCellMenu.Opening += (s, e) =>
			{
				m_oRibbon?.FillContextMenu(m_oCellMenu);
				e.Cancel = m_oCellMenu.Items.Count == 0;
			};
			// The add-in may also write to the workbook from timers: the grid follows what the workbook holds. What it queues
			// from its own windows (an item chosen in its dropdown) runs here too, as Excel's message loop runs it.
			Timer oWatch = new Timer { Interval = 1000 };
			// Excel's status bar shows the add-in's message (Application.StatusBar), its own while that is false.
			oWatch.Tick += (s, e) => { if (!m_bWatching) { m_bWatching = true; try { PumpDispatcher(); } finally { m_bWatching = false; } } m_oRibbon?.RefreshIfDirty(); RefreshGrid(); m_oStatusBar.Items[0].Text = m_oApp.StatusBar is string sStatus ? sStatus : "Ready"; };
			oWatch.Start();
		}

		private Excel.Workbook Book => m_oApp.ActiveWorkbook;
		private Excel.Worksheet Sheet => m_oApp.ActiveWorkbook?.ActiveSheet;

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			m_oApp.Hwnd = unchecked((int)Handle.ToInt64());
			Startup();
			Select(new Excel.Range(Sheet, new Rectangle(1, 1, 1, 1)));
			RefreshGrid();
			if (m_sScript != null)
			{
				Timer oStart = new Timer { Interval = 200 };
				oStart.Tick += (s, a) => { oStart.Stop(); RunScript(); };
				oStart.Start();
			}
		}

		/// <summary>Connects the automation add-in, then loads the COM add-in as VSTO would and shows its ribbon.</summary>
		private void Startup()
		{
			try
			{
				// Excel's install makes its options key, under which the automation add-ins it loads are named.
				Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + m_oApp.Version + @"\Excel\Options").Close();
				m_oFormulas = new SpotlightXL.ExcelFormulas();
				Array aCustom = new object[0];
				((Extensibility.IDTExtensibility2)m_oFormulas).OnConnection(m_oApp, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref aCustom);
				if (!File.Exists(m_sAddInPath))
					throw new FileNotFoundException("no add-in at " + m_sAddInPath + " (give its path with --addin PATH)");
				string sDir = Path.GetDirectoryName(m_sAddInPath);
				AppDomain.CurrentDomain.AssemblyResolve += (s, a) =>
				{
					string sPath = Path.Combine(sDir, new AssemblyName(a.Name).Name + ".dll");
					return File.Exists(sPath) ? Assembly.LoadFrom(sPath) : null;
				};
				Type tAddIn = Assembly.LoadFrom(m_sAddInPath).GetType("ZenroRa.ThisAddIn", true);
				m_oAddIn = (Tools.AddInBase)Activator.CreateInstance(tAddIn, m_oApp, new TaskPanes(m_oBody));
				m_oAddIn.OnStartup();
				IRibbonExtensibility oRibbon = m_oAddIn.GetRibbonExtensibility();
				m_oAutomation = m_oAddIn.GetAutomationObject();
				COMAddIn oComAddIn = m_oApp.COMAddIns.Add("SpotlightXL");
				oComAddIn.Object = m_oAutomation;
				oComAddIn.Connect = true;
				string sXml = oRibbon?.GetCustomUI("Microsoft.Excel.Workbook");
				if (!string.IsNullOrWhiteSpace(sXml))
				{
					m_oRibbon = new RibbonHost(this, oRibbon, sXml);
					Controls.Add(m_oRibbon.m_oBar);
					Controls.Add(m_oRibbon.m_oTabRow);
					m_oRibbon.Load();
				}
				if (m_oApp.EnableEvents)
					m_oApp.RaiseWorkbookActivate(Book);
			}
			catch (Exception ex)
			{
				m_bStartFailed = true;
				Program.Report("add-in startup (" + m_sAddInPath + ")", ex);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			try
			{
				if (!m_bClosed && m_oApp.EnableEvents && m_oApp.Workbooks.Cast<Excel.Workbook>().ToList().Any(b => m_oApp.RaiseWorkbookBeforeClose(b))
					&& m_sScript == null && e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					return;
				}
				if (!m_bClosed)
				{
					m_bClosed = true;
					m_oAddIn?.OnShutdown();
					Array aCustom = new object[0];
					((Extensibility.IDTExtensibility2)m_oFormulas)?.OnBeginShutdown(ref aCustom);
				}
			}
			catch (Exception ex)
			{
				Program.Report("shutdown", ex);
			}
			base.OnFormClosing(e);
		}

		/// <summary>Runs what the user did; a failure is printed (and shown when a person is there); then the window follows the workbook.</summary>
		internal void UserAction(Action fnAction)
		{
			try
			{
				fnAction();
			}
			catch (Exception ex)
			{
				Program.Report("action", ex);
				if (m_sScript == null)
					MessageBox.Show(this, Program.Unwrap(ex).Message, "ExcelHost", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			AfterAction();
		}

		private void AfterAction()
		{
			PumpDispatcher();
			m_oRibbon?.RefreshIfDirty();
			Recalc(null, false);
			RefreshGrid();
		}

		/// <summary>Runs what the add-in queued on the WPF dispatcher, as Excel's Windows message loop does (Mono's WinForms loop does not).</summary>
		private static void PumpDispatcher()
		{
			System.Windows.Threading.DispatcherFrame oFrame = new System.Windows.Threading.DispatcherFrame();
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => oFrame.Continue = false));
			System.Windows.Threading.Dispatcher.PushFrame(oFrame);
		}

		/// <summary>An A1 reference: on the named sheet when it has a sheet prefix, else on oSheet (by default the active sheet).</summary>
		private Excel.Range ParseRef(string sRef, Excel.Worksheet oSheet = null)
		{
			sRef = sRef.Trim().TrimStart('=');
			int iBang = sRef.LastIndexOf('!');
			string sName = iBang > 0 ? sRef.Substring(0, iBang).Trim('\'') : null;
			if (sName != null)
				oSheet = Book.Worksheets.Cast<Excel.Worksheet>().FirstOrDefault(w => w.Name.Equals(sName, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no sheet " + sName);
			return Excel.Range.Parse(oSheet ?? Sheet, sRef);
		}

		/// <summary>Writes what the user typed (a leading '=' makes a formula), recalculates, then raises SheetChange as Excel does.</summary>
		private void WriteCell(Excel.Range oTarget, string sText)
		{
			if (sText.StartsWith("="))
				oTarget.Formula = sText;
			else
				oTarget.Value2 = sText.Length == 0 ? null : double.TryParse(sText, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d
					: bool.TryParse(sText, out bool b) ? (object)b : sText;
			Recalc(oTarget, false);
			if (m_oApp.EnableEvents)
				m_oApp.RaiseSheetChange(oTarget.Worksheet, oTarget);
		}

		private void Select(Excel.Range oRange)
		{
			ActivateSheet(oRange.Worksheet);
			m_oApp.Selection = oRange;
			SetContext("ActiveCell", new Excel.Range(oRange.Worksheet, new Rectangle(oRange.Column, oRange.Row, 1, 1)));
			if (m_oApp.EnableEvents)
				m_oApp.RaiseSheetSelectionChange(oRange.Worksheet, oRange);
		}

		private void SelectFromGrid()
		{
			List<DataGridViewCell> arCells = m_oGrid.SelectedCells.Cast<DataGridViewCell>().ToList();
			if (arCells.Count == 0 || Sheet == null)
				return;
			int iTop = arCells.Min(c => c.RowIndex), iLeft = arCells.Min(c => c.ColumnIndex);
			Excel.Range oRange = new Excel.Range(Sheet, new Rectangle(iLeft + 1, iTop + 1, arCells.Max(c => c.ColumnIndex) - iLeft + 1, arCells.Max(c => c.RowIndex) - iTop + 1));
			if (oRange.get_Address(oExternal: true) != m_sShownSelection)
			{
				m_sShownSelection = oRange.get_Address(oExternal: true);
				Select(oRange);
			}
		}

		private void ActivateSheet(Excel.Worksheet oSheet)
		{
			if (Sheet == oSheet)
				return;
			Book.ActiveSheet = oSheet;
			m_oApp.Selection = new Excel.Range(oSheet, new Rectangle(1, 1, 1, 1));
			if (m_oApp.EnableEvents)
				m_oApp.RaiseSheetActivate(oSheet);
		}

		/// <summary>Sets a member of the Application stand-in that gives a call its context (Caller, ActiveCell), when the stand-in has it.</summary>
		private void SetContext(string sProperty, object oValue)
		{
			PropertyInfo pi = typeof(Excel.Application).GetProperty(sProperty);
			if (pi != null && pi.CanWrite)
				pi.SetValue(m_oApp, oValue);
		}

		/// <summary>Computes the workbook's (or one sheet's) =Spotlight…(…) cells: all, or those whose formula is new, that were edited, or that refer to the edited range.</summary>
		private void Recalc(Excel.Range oEdited, bool bAll, Excel.Worksheet oOnly = null)
		{
			foreach (Excel.Worksheet oSheet in m_oFormulas == null ? new List<Excel.Worksheet>() : Book.Worksheets.Cast<Excel.Worksheet>().Where(w => oOnly == null || w == oOnly).ToList())
			{
				Excel.Range oUsed = oSheet.UsedRange;
				for (int r = oUsed.Row; r < oUsed.Row + oUsed.Rows.Count; r++)
				{
					for (int c = oUsed.Column; c < oUsed.Column + oUsed.Columns.Count; c++)
					{
						Excel.Cell oCell = oSheet.GetCell(r, c);
						Match m = oCell?.Formula == null ? Match.Empty : s_rxSpotlight.Match(oCell.Formula);
						Excel.Range oHere = new Excel.Range(oSheet, new Rectangle(c, r, 1, 1));
						if (m.Success && (bAll || !m_mapComputed.TryGetValue(oCell, out string sDone) || sDone != oCell.Formula
							|| (oEdited != null && (Touches(oEdited, oHere) || s_rxRef.Matches(s_rxString.Replace(m.Groups[2].Value, "")).Cast<Match>()
								.Any(mRef => Touches(oEdited, ParseRef(mRef.Value, oSheet)))))))
						{
							m_mapComputed[oCell] = oCell.Formula;
							oCell.Value = Compute(oHere, m.Groups[1].Value, m.Groups[2].Value);
						}
					}
				}
			}
		}

		private bool Touches(Excel.Range oRange1, Excel.Range oRange2) => oRange1.Worksheet == oRange2.Worksheet && m_oApp.Intersect(oRange1, oRange2) != null;

		/// <summary>Calls the automation add-in's function of that name with the parsed arguments, as Excel calls a worksheet function.</summary>
		private object Compute(Excel.Range oCaller, string sFunction, string sArgs)
		{
			MethodInfo mi = typeof(SpotlightXL.ISpotlightXLFormulas).GetMethods().First(m => m.Name.Equals(sFunction, StringComparison.OrdinalIgnoreCase));
			ParameterInfo[] aParams = mi.GetParameters();
			List<object> arArgs;
			try
			{
				arArgs = ParseArgs(sArgs, oCaller.Worksheet);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"formula {sFunction}({sArgs}): {ex.Message}");
				return ex is ArgumentOutOfRangeException ? "#VALUE!" : "#NAME?";
			}
			if (arArgs.Count > aParams.Length)
				return "#VALUE!";
			SetContext("Caller", oCaller);
			try
			{
				object oResult = mi.Invoke(m_oFormulas, aParams.Select((p, i) => Program.Coerce(i < arArgs.Count ? arArgs[i] : null, p.ParameterType)).ToArray());
				return oResult is Array a ? a.Cast<object>().FirstOrDefault() : oResult;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"formula {sFunction}: {Program.Unwrap(ex)}");
				return "#VALUE!";
			}
			finally
			{
				SetContext("Caller", null);
			}
		}

		/// <summary>The argument list: "strings", numbers, TRUE/FALSE, CHAR(n), SUBSTITUTE(…), references (a cell's value, a range's object[,]), joined by &amp;.</summary>
		private List<object> ParseArgs(string s, Excel.Worksheet oSheet)
		{
			int i = 0;
			List<object> arArgs = ParseArgs(s, ref i, oSheet);
			if (i < s.Length)
				throw new FormatException($"unexpected '{s[i]}' at {i}");
			return arArgs;
		}

		/// <summary>The arguments from i on, up to the end or to the ')' that closes a function's list (i is left on it).</summary>
		private List<object> ParseArgs(string s, ref int i, Excel.Worksheet oSheet)
		{
			List<object> arArgs = new List<object>();
			for (; s.Trim().Length > 0; i++)
			{
				SkipSpace(s, ref i);
				object o = i >= s.Length || s[i] == ',' || s[i] == ')' ? null : ParseTerm(s, ref i, oSheet);
				for (SkipSpace(s, ref i); i < s.Length && s[i] == '&'; SkipSpace(s, ref i))
				{
					i++;
					o = Program.Show(o) + Program.Show(ParseTerm(s, ref i, oSheet));
				}
				arArgs.Add(o);
				if (i >= s.Length || s[i] == ')')
					break;
				if (s[i] != ',')
					throw new FormatException($"unexpected '{s[i]}' at {i}");
			}
			return arArgs;
		}

		/// <summary>Excel's SUBSTITUTE(text, old_text, new_text[, instance_num]) on the arguments as text: every occurrence of old_text
		/// (case-sensitive) replaced, or only the instance_num-th; an empty old_text leaves the text as it is.</summary>
		private static string Substitute(List<string> arArgs)
		{
			string sText = arArgs[0], sOld = arArgs[1], sNew = arArgs[2];
			if (sOld.Length == 0)
				return sText;
			if (arArgs.Count < 4)
				return sText.Replace(sOld, sNew);
			int iInstance = (int)double.Parse(arArgs[3], CultureInfo.InvariantCulture);
			if (iInstance < 1)
				throw new ArgumentOutOfRangeException("instance_num");
			for (int iAt = sText.IndexOf(sOld, StringComparison.Ordinal); iAt >= 0; iAt = sText.IndexOf(sOld, iAt + sOld.Length, StringComparison.Ordinal))
			{
				if (--iInstance == 0)
					return sText.Substring(0, iAt) + sNew + sText.Substring(iAt + sOld.Length);
			}
			return sText;
		}

		private static void SkipSpace(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
				i++;
		}

		private object ParseTerm(string s, ref int i, Excel.Worksheet oSheet)
		{
			SkipSpace(s, ref i);
			if (i < s.Length && s[i] == '"')
			{
				StringBuilder sb = new StringBuilder();
				for (i++; i < s.Length; i++)
				{
					if (s[i] != '"')
						sb.Append(s[i]);
					else if (i + 1 < s.Length && s[i + 1] == '"')
						sb.Append(s[++i]);
					else
					{
						i++;
						return sb.ToString();
					}
				}
				throw new FormatException("unterminated string");
			}
			if (string.Compare(s, i, "SUBSTITUTE(", 0, 11, StringComparison.OrdinalIgnoreCase) == 0)
			{
				i += 11;
				List<string> arArgs = ParseArgs(s, ref i, oSheet).Select(Program.Show).ToList();
				if (i >= s.Length || arArgs.Count < 3 || arArgs.Count > 4)
					throw new FormatException("SUBSTITUTE takes text, old_text, new_text and an optional instance_num");
				i++;
				return Substitute(arArgs);
			}
			Match m = s_rxTerm.Match(s, i);
			if (!m.Success)
				throw new FormatException("#NAME? at " + s.Substring(i));
			i += m.Length;
			if (m.Groups["char"].Success)
				return ((char)int.Parse(m.Groups["code"].Value)).ToString();
			if (m.Groups["cell"].Success)
				return ParseRef(m.Groups["addr"].Value, oSheet).get_Address();
			if (m.Groups["num"].Success)
				return double.Parse(m.Value, CultureInfo.InvariantCulture);
			if (m.Groups["bool"].Success)
				return m.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
			return (object)ParseRef(m.Value, oSheet).Value2;
		}

		/// <summary>Shows the active workbook's sheet tabs and the active sheet's cells, and a selection the add-in or the script made.</summary>
		private void RefreshGrid()
		{
			Excel.Worksheet oSheet = Sheet;
			if (oSheet == null || m_oGrid.IsCurrentCellInEditMode)
				return;
			m_bSyncing = true;
			try
			{
				Text = Book.Name + " - ExcelHost";
				List<Excel.Worksheet> arSheets = Book.Worksheets.Cast<Excel.Worksheet>().ToList();
				if (m_oSheetTabs.Items.Count != arSheets.Count + 1 || arSheets.Where((w, i) => m_oSheetTabs.Items[i].Tag != w).Any())
				{
					m_oSheetTabs.Items.Clear();
					foreach (Excel.Worksheet oTab in arSheets)
						m_oSheetTabs.Items.Add(new ToolStripButton(oTab.Name, null, (s, e) => UserAction(() => ActivateSheet(oTab))) { Tag = oTab });
					m_oSheetTabs.Items.Add(new ToolStripButton("+", null, (s, e) => UserAction(() => { Excel.Worksheet oActive = Sheet, oNew = Book.Worksheets.Add(); Book.ActiveSheet = oActive; ActivateSheet(oNew); })));
				}
				for (int i = 0; i < arSheets.Count; i++)
				{
					((ToolStripButton)m_oSheetTabs.Items[i]).Checked = arSheets[i] == oSheet;
					m_oSheetTabs.Items[i].Text = arSheets[i].Name;
				}

				Excel.Range oUsed = oSheet.UsedRange;
				int iRows = Math.Max(100, oUsed.Row + oUsed.Rows.Count + 20), iCols = Math.Max(26, oUsed.Column + oUsed.Columns.Count + 5);
				while (m_oGrid.ColumnCount < iCols)
					m_oGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Excel.Range.ColumnName(m_oGrid.ColumnCount + 1), SortMode = DataGridViewColumnSortMode.NotSortable, Width = 90 });
				int iShownRows = m_oGrid.RowCount;
				m_oGrid.RowCount = Math.Max(iRows, iShownRows);
				for (int r = iShownRows; r < m_oGrid.RowCount; r++)
					m_oGrid.Rows[r].HeaderCell.Value = (r + 1).ToString();
				for (int r = 0; r < m_oGrid.RowCount; r++)
				{
					for (int c = 0; c < m_oGrid.ColumnCount; c++)
					{
						string sShow = Program.Show(oSheet.GetCell(r + 1, c + 1));
						if (!Equals(m_oGrid[c, r].Value ?? "", sShow))
							m_oGrid[c, r].Value = sShow;
					}
				}

				if (m_oApp.Selection is Excel.Range oSel && oSel.Worksheet == oSheet && oSel.get_Address(oExternal: true) != m_sShownSelection
					&& oSel.Row <= m_oGrid.RowCount && oSel.Column <= m_oGrid.ColumnCount)
				{
					m_sShownSelection = oSel.get_Address(oExternal: true);
					m_oGrid.CurrentCell = m_oGrid[oSel.Column - 1, oSel.Row - 1];
					m_oGrid.ClearSelection();
					for (int r = oSel.Row - 1; r < Math.Min(oSel.Row - 1 + oSel.Rows.Count, m_oGrid.RowCount); r++)
						for (int c = oSel.Column - 1; c < Math.Min(oSel.Column - 1 + oSel.Columns.Count, m_oGrid.ColumnCount); c++)
							m_oGrid[c, r].Selected = true;
				}
			}
			finally
			{
				m_bSyncing = false;
			}
		}

		/// <summary>Application.InputBox: a modal dialog; Type 8 gives a Range, 1 a number, 4 a bool; Cancel gives False.</summary>
		private object InputBox(string sPrompt, string sTitle, object oDefault, int iType)
		{
			while (true)
			{
				bool bQueued = m_qAnswers.Count > 0;
				string sText = AskText(sPrompt, sTitle ?? "Input", Convert.ToString(oDefault, CultureInfo.InvariantCulture) ?? "");
				try
				{
					return sText == null ? false : (iType & 8) != 0 ? ParseRef(sText) : (iType & 1) != 0 ? double.Parse(sText, CultureInfo.InvariantCulture)
						: (iType & 4) != 0 ? bool.Parse(sText) : (object)sText;
				}
				catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
				{
					Console.Error.WriteLine("InputBox: " + ex.Message);
					if (bQueued)
						return false;
					MessageBox.Show(this, "The value is not valid: " + ex.Message, "ExcelHost");
				}
			}
		}

		/// <summary>The InputBox dialog; with a script's answer queued it fills that in and closes itself.</summary>
		private string AskText(string sPrompt, string sTitle, string sDefault)
		{
			bool bQueued = m_qAnswers.Count > 0;
			string sQueued = bQueued ? m_qAnswers.Dequeue() : null;
			using (Form oDialog = new Form { Text = sTitle, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(400, 130) })
			{
				TextBox oText = new TextBox { Text = bQueued ? sQueued ?? "" : sDefault, Location = new System.Drawing.Point(10, 60), Width = 380 };
				Button oOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(230, 95) };
				Button oCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(315, 95) };
				oDialog.Controls.AddRange(new Control[] { new Label { Text = sPrompt, Location = new System.Drawing.Point(10, 10), Size = new Size(380, 45) }, oText, oOK, oCancel });
				oDialog.AcceptButton = oOK;
				oDialog.CancelButton = oCancel;
				Timer oAnswer = new Timer { Interval = 300 };
				oAnswer.Tick += (s, e) => { oAnswer.Stop(); oDialog.DialogResult = sQueued == null ? DialogResult.Cancel : DialogResult.OK; };
				oDialog.Shown += (s, e) => { if (bQueued) oAnswer.Start(); };
				bool bOK = oDialog.ShowDialog(this) == DialogResult.OK;
				if (bQueued)
					Console.WriteLine($"  InputBox \"{sPrompt}\" <- {(bOK ? oText.Text : "(Cancel)")}");
				return bOK ? oText.Text : null;
			}
		}

		/// <summary>Plays the script, one user action a line, printing each and any exception; the exit code is 1 when a step threw.</summary>
		private void RunScript()
		{
			int iFailed = m_bStartFailed ? 1 : 0;
			try
			{
				foreach (string sLine in File.ReadAllLines(m_sScript).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
				{
					Console.WriteLine("> " + sLine);
					bool bGoOn = true;
					try
					{
						bGoOn = Step(sLine);
						AfterAction();
					}
					catch (Exception ex)
					{
						iFailed++;
						Program.Report(sLine, ex);
						UserAction(() => { });
					}
					Console.Out.Flush();
					if (!bGoOn)
						break;
				}
			}
			catch (Exception ex)
			{
				iFailed++;
				Program.Report(m_sScript, ex);
			}
			ExitCode = iFailed > 0 ? 1 : 0;
			Close();
		}

		private bool Step(string sLine)
		{
			string[] asWords = sLine.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string sCommand = asWords[0].ToLowerInvariant(), sArg = asWords.Length > 1 ? asWords[1] : "", sRest = asWords.Length > 2 ? asWords[2] : "";
			string sAfterCommand = sLine.Substring(asWords[0].Length).Trim();
			RibbonHost oRibbon = m_oRibbon;
			if (oRibbon == null && new[] { "click", "toggle", "choose", "edit" }.Contains(sCommand))
				throw new InvalidOperationException("the add-in has no ribbon");
			switch (sCommand)
			{
				case "select": Select(ParseRef(sArg)); break;
				case "type": WriteCell(ParseRef(sArg), sRest); break;
				case "click": oRibbon.Click(oRibbon.Find(sArg)); break;
				case "toggle": oRibbon.Toggle(oRibbon.Find(sArg), bool.Parse(sRest)); break;
				case "choose": oRibbon.Choose(oRibbon.Find(sArg), int.Parse(sRest)); break;
				case "edit": oRibbon.Edit(oRibbon.Find(sArg), sRest); break;
				case "macro": Console.WriteLine("= " + Program.Show(Macro(sArg, SplitArgs(sRest))).Replace("\n", "\n  ")); break;
				case "answer": m_qAnswers.Enqueue(sAfterCommand.Length > 0 ? sAfterCommand : null); break;
				case "sheet":
					Excel.Worksheet oActive = Sheet, oSheet = Book.Worksheets.Cast<Excel.Worksheet>().FirstOrDefault(w => w.Name == sAfterCommand);
					if (oSheet == null)
					{
						oSheet = Book.Worksheets.Add();
						oSheet.Name = sAfterCommand;
						Book.ActiveSheet = oActive;
					}
					ActivateSheet(oSheet);
					break;
				case "calc": Recalc(null, true); break;
				case "dump": Dump(); break;
				case "wait":
					for (Stopwatch oWatch = Stopwatch.StartNew(); oWatch.ElapsedMilliseconds < int.Parse(sArg); System.Threading.Thread.Sleep(10))
						System.Windows.Forms.Application.DoEvents();
					break;
				case "quit": return false;
				default: throw new ArgumentException("unknown command: " + asWords[0]);
			}
			return true;
		}

		private static List<string> SplitArgs(string s) => Regex.Matches(s, "\"((?:[^\"]|\"\")*)\"|(\\S+)").Cast<Match>()
			.Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\"\"", "\"") : m.Groups[2].Value).ToList();

		/// <summary>Calls a member of the automation object by reflection, as a VBA macro calls it late-bound; in A.B the member B of what A returned.</summary>
		private object Macro(string sMember, List<string> arArgs)
		{
			object oTarget = m_oAutomation ?? throw new InvalidOperationException("the add-in has no automation object");
			string[] asPath = sMember.Split('.');
			for (int i = 0; i < asPath.Length - 1; i++)
				oTarget = Call(oTarget, asPath[i], new List<string>()) ?? throw new InvalidOperationException(asPath[i] + " returned Nothing");
			return Call(oTarget, asPath.Last(), arArgs);
		}

		private static object Call(object oTarget, string sMember, List<string> arArgs)
		{
			Type t = oTarget.GetType();
			MethodInfo mi = t.GetMethods(BindingFlags.Public | BindingFlags.Instance).Concat(t.GetInterfaces().SelectMany(i => i.GetMethods()))
				.Where(m => m.Name.Equals(sMember, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length >= arArgs.Count && m.GetParameters().Skip(arArgs.Count).All(p => p.IsOptional))
				.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			if (mi != null)
				return mi.Invoke(oTarget, mi.GetParameters().Select((p, i) => i < arArgs.Count ? Program.Coerce(arArgs[i], p.ParameterType) : p.DefaultValue is DBNull ? Type.Missing : p.DefaultValue).ToArray());
			PropertyInfo pi = t.GetProperty(sMember, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) ?? throw new MissingMemberException(t.FullName, sMember);
			if (arArgs.Count == 0)
				return pi.GetValue(oTarget);
			pi.SetValue(oTarget, Program.Coerce(arArgs[0], pi.PropertyType));
			return null;
		}

		/// <summary>Prints the active sheet's used range: the address of its top-left cell, then its rows, tab-separated.</summary>
		private void Dump()
		{
			Excel.Worksheet oSheet = Sheet;
			Excel.Range oUsed = oSheet.UsedRange;
			if (m_oApp.StatusBar is string sStatus)
				Console.WriteLine("status: " + sStatus);
			Console.WriteLine($"{oSheet.Name}!{Excel.Range.ColumnName(oUsed.Column)}{oUsed.Row}");
			for (int r = oUsed.Row; r < oUsed.Row + oUsed.Rows.Count; r++)
				Console.WriteLine(string.Join("\t", Enumerable.Range(oUsed.Column, oUsed.Columns.Count).Select(c => Program.Show(oSheet.GetCell(r, c)).Replace("\t", "\\t").Replace("\n", "\\n"))));
		}
	}
}
