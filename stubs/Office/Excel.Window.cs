// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): Excel is not on these machines.
// Windows, workbook files, and the sheet-level parts (protection, page setup, outline, hyperlinks, list objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
	public partial class Application
	{
		internal object m_oClipboard;

		/// <summary>
		/// Gives the top-left cell of the selection; Excel's active cell can be any cell inside the
		/// selection.
		/// </summary>
		public Excel.Range ActiveCell => Selection is Excel.Range oRange && oRange.Worksheet == ActiveWorkbook?.ActiveSheet ? oRange[1, 1] : ((Worksheet)ActiveSheet)?.Range["A1"];
		public Window ActiveWindow => ActiveWorkbook?.Windows[1];
		public Windows Windows => new Windows(Workbooks.Cast<Workbook>().SelectMany(b => b.Windows.m_arWindows));
		public Workbook ThisWorkbook => ActiveWorkbook;
		public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
		public XlCalculationInterruptKey CalculationInterruptKey { get; set; } = XlCalculationInterruptKey.xlAnyKey;
		public bool Interactive { get; set; } = true;
		public bool Ready { get; set; } = true;
		/// <summary>The status bar's message; false while Excel shows its own.</summary>
		public dynamic StatusBar { get; set; } = false;
		public string Version { get; set; } = "16.0";

		public dynamic Caller { get; set; }

		public double InchesToPoints(double Inches) => Inches * 72;

		public dynamic this[string sAddress] => Excel.Range.Parse(sAddress.Contains("!") ? ActiveWorkbook.Worksheets[sAddress.Substring(0, sAddress.LastIndexOf('!')).Trim('\'')] : ActiveSheet, sAddress);

		/// <summary>
		/// Only a Range is handled, and Scroll is ignored. Excel also takes a reference string, and
		/// with Scroll true it scrolls the range to the window's top-left.
		/// </summary>
		public void Goto(object Reference = null, object Scroll = null)
		{
			if (Reference is Excel.Range oRange)
			{
				oRange.Worksheet.Activate();
				oRange.Select();
			}
		}
	}

	/// <summary>The registered automation add-ins, found by name; Add puts one in the list.</summary>
	public partial class AddIns : List<AddIn>
	{
		internal AddIns(IEnumerable<AddIn> arAddIns) : base(arAddIns) { }

		/// <summary>A name Excel does not list raises an error, as Excel's collection does.</summary>
		public AddIn this[string Index] => Find(Index) ?? throw new COMException("Exception from HRESULT: 0x8002000B (DISP_E_BADINDEX)", unchecked((int)0x8002000B));

		private AddIn Find(string sName) => this.FirstOrDefault(a => string.Equals(a.Name, sName, StringComparison.OrdinalIgnoreCase));

		public AddIn Add(string Filename, object CopyFile = null)
		{
			AddIn oAddIn = Find(Filename) ?? new AddIn { ProgID = Filename };
			RemoveAll(a => a == oAddIn);
			base.Add(oAddIn);
			return oAddIn;
		}
	}

	public partial class Workbooks
	{
		/// <summary>
		/// Reads only the XML layout that SaveCopyAs writes. A file that does not parse as XML
		/// opens as an empty workbook, and UpdateLinks, ReadOnly, Format and Password are ignored.
		/// Excel opens its own file formats and raises an error on an unreadable file.
		/// </summary>
		public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null)
		{
			XElement xBook;
			try
			{
				xBook = XElement.Load(Filename);
			}
			catch (System.Xml.XmlException)
			{
				xBook = new XElement("Book");
			}
			Workbook oBook = Add();
			oBook.Name = System.IO.Path.GetFileName(Filename);
			oBook.m_sFullName = System.IO.Path.GetFullPath(Filename);
			Worksheet oFirst = oBook.ActiveSheet;
			foreach (XElement xSheet in xBook.Elements("Sheet"))
			{
				Worksheet oSheet = xSheet.ElementsBeforeSelf().Any() ? oBook.Worksheets.Add() : oFirst;
				oSheet.Name = (string)xSheet.Attribute("Name");
				oSheet.Range[(string)xSheet.Attribute("At")].set_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet, xSheet.Elements().First().ToString());
				foreach (XElement xProperty in xSheet.Elements("Property"))
				{
					oSheet.CustomProperties.Add((string)xProperty.Attribute("Name"), xProperty.Value);
				}
			}
			// The workbook's document properties and custom XML parts come back with the ids they were saved with.
			foreach (XElement xProperty in xBook.Elements("Property"))
			{
				oBook.CustomDocumentProperties.Add((string)xProperty.Attribute("Name"), false, null, xProperty.Value);
			}
			foreach (XElement xPart in xBook.Elements("Part"))
			{
				oBook.CustomXMLParts.m_arParts.Add(new Microsoft.Office.Core.CustomXMLPart(oBook.CustomXMLParts, xPart.Value, (string)xPart.Attribute("Id")));
			}
			oBook.ActiveSheet = oBook.Worksheets.Cast<Worksheet>().FirstOrDefault(w => w.Name == (string)xBook.Attribute("Active")) ?? oFirst;
			return oBook;
		}
	}

	public partial class Workbook
	{
		private Windows m_oWindows;
		internal string m_sFullName;

		public Windows Windows => m_oWindows ?? (m_oWindows = new Windows(new[] { new Window(this) }));
		public string FullName => m_sFullName ?? Name;
		public string Path => System.IO.Path.GetDirectoryName(m_sFullName ?? "") ?? "";
		public XlFileFormat FileFormat { get; set; } = XlFileFormat.xlOpenXMLWorkbook;
		public bool IsInplace { get; set; }

		public void Save()
		{
			if (m_sFullName != null)
			{
				SaveCopyAs(m_sFullName);
			}
			Saved = true;
		}

		/// <summary>
		/// The format is only remembered; the file is always written in the XML layout of
		/// SaveCopyAs, while Excel writes the format asked for.
		/// </summary>
		public void SaveAs(object Filename = null, object FileFormat = null)
		{
			m_sFullName = System.IO.Path.GetFullPath(Convert.ToString(Filename));
			Name = System.IO.Path.GetFileName(m_sFullName);
			this.FileFormat = FileFormat is XlFileFormat e ? e : this.FileFormat;
			Save();
		}

		public void SaveCopyAs(object Filename = null) => new XElement("Book", new XAttribute("Active", ActiveSheet?.Name ?? ""), Worksheets.Cast<Worksheet>().Select(w => new XElement("Sheet",
			new XAttribute("Name", w.Name), new XAttribute("At", w.UsedRange.get_Address(false, false)),
			XElement.Parse((string)w.UsedRange.get_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet)),
			w.CustomProperties.Cast<CustomProperty>().Select(p => new XElement("Property", new XAttribute("Name", p.Name), Convert.ToString(p.Value))))),
			((Microsoft.Office.Core.DocumentProperties)CustomDocumentProperties).Cast<Microsoft.Office.Core.DocumentProperty>().Select(p => new XElement("Property", new XAttribute("Name", p.Name), Convert.ToString(p.Value))),
			CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>().Select(p => new XElement("Part", new XAttribute("Id", p.Id), p.XML))).Save(Convert.ToString(Filename));
	}

	public partial class Sheets
	{
		internal int IndexOf(Worksheet oSheet) => m_arSheets.IndexOf(oSheet);
		internal void Insert(Worksheet oSheet, int iIndex) => m_arSheets.Insert(Math.Min(iIndex, m_arSheets.Count), oSheet);

		internal void Remove(Worksheet oSheet)
		{
			m_arSheets.Remove(oSheet);
			if (m_oBook.ActiveSheet == oSheet)
			{
				m_oBook.ActiveSheet = m_arSheets.FirstOrDefault();
			}
		}
	}

	public partial class Worksheet
	{
		internal readonly List<Shape> m_arShapes = new List<Shape>();
		private string m_sPassword;

		public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
		public bool ProtectContents { get; private set; }
		public bool EnableAutoFilter { get; set; }
		public bool EnablePivotTable { get; set; }
		public bool EnableOutlining { get; set; }
		private bool m_bEnableCalculation = true;

		/// <summary>Turning calculation back on recalculates the sheet, as Excel does.</summary>
		public bool EnableCalculation
		{
			get { return m_bEnableCalculation; }
			set
			{
				bool bRecalc = value && !m_bEnableCalculation;
				m_bEnableCalculation = value;
				if (bRecalc)
					Application?.CalculateHandler?.Invoke(this);
			}
		}
		public bool DisplayPageBreaks { get; set; }
		public Hyperlinks Hyperlinks { get; } = new Hyperlinks();
		public ListObjects ListObjects { get; } = new ListObjects();
		public Outline Outline { get; } = new Outline();
		public PageSetup PageSetup { get; } = new PageSetup();
		public Tab Tab { get; } = new Tab();
		public PageBreakList<HPageBreak> HPageBreaks { get; } = new PageBreakList<HPageBreak>();
		public PageBreakList<VPageBreak> VPageBreaks { get; } = new PageBreakList<VPageBreak>();
		public List<Comment> Comments => m_mapCells.Values.Where(c => c.Comment != null).Select(c => new Comment(c)).ToList();
		public Shapes Shapes => new Shapes(this);

		public dynamic ChartObjects(object Index = null) => Index == null || Index == Type.Missing ? new Excel.ChartObjects(this) : (object)new Excel.ChartObjects(this).Item(Index);
		public Excel.DrawingObjects DrawingObjects() => new Excel.DrawingObjects(m_arShapes.ToList());

		internal ChartObject AddChartObject(double dLeft, double dTop, double dWidth, double dHeight)
		{
			ChartObject oChart = new ChartObject(this) { Name = "Chart " + (m_arShapes.Count + 1), Left = dLeft, Top = dTop, Width = dWidth, Height = dHeight };
			m_arShapes.Add(oChart);
			return oChart;
		}

		public void Activate()
		{
			Book.ActiveSheet = this;
			Book.Activate();
		}

		/// <summary>
		/// Removes even the last sheet; Excel refuses to delete a workbook's only visible sheet.
		/// </summary>
		public void Delete() => Book?.Worksheets.Remove(this);

		/// <summary>
		/// DrawingObjects and the Allow arguments are ignored here; Excel applies them to what the
		/// protected sheet lets users do.
		/// </summary>
		public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, params object[] aoAllow)
		{
			ProtectContents = !(Contents is bool b) || b;
			m_sPassword = Password as string ?? "";
		}

		public void Unprotect(object Password = null)
		{
			if (ProtectContents && (Password as string ?? "") != m_sPassword)
			{
				throw new COMException("The password you supplied is not correct.");
			}
			ProtectContents = false;
		}

		public void ResetAllPageBreaks()
		{
			HPageBreaks.m_arBreaks.Clear();
			VPageBreaks.m_arBreaks.Clear();
		}

		public void Copy(object Before = null, object After = null)
		{
			Worksheet oAt = Before as Worksheet ?? After as Worksheet;
			Workbook oBook = oAt?.Book ?? Application.Workbooks.Add();
			Worksheet oCopy = new Worksheet(oBook, Name + (oAt != null && oBook.Worksheets.Cast<Worksheet>().Any(w => w.Name == Name) ? " (2)" : ""));
			m_mapCells.ToList().ForEach(kv => oCopy.m_mapCells[kv.Key] = kv.Value.Clone());
			Enumerable.Range(0, 2).SelectMany(i => m_aLines[i].Select(kv => (i, kv))).ToList().ForEach(t => oCopy.m_aLines[t.i][t.kv.Key] = t.kv.Value.Clone());
			if (oAt == null)
			{
				oBook.Worksheets.Remove(oBook.ActiveSheet);
			}
			oBook.Worksheets.Insert(oCopy, oAt == null ? 0 : oBook.Worksheets.IndexOf(oAt) + (Before is Worksheet ? 0 : 1));
			oCopy.Activate();
		}

		/// <summary>
		/// Link is ignored. Anything on the clipboard other than a copied shape or range, including
		/// nothing, pastes a 100 by 100 point picture; Excel pastes what the system clipboard
		/// holds.
		/// </summary>
		public void Paste(object Destination = null, object Link = null)
		{
			object oClipboard = Application.m_oClipboard;
			if (oClipboard is Shape oShape)
			{
				Application.Selection = oShape.CloneTo(this);
			}
			else if (oClipboard is Excel.Range oRange)
			{
				Excel.Range.CopyCells(oRange, Destination as Excel.Range ?? Application.Selection as Excel.Range ?? Range["A1"], XlPasteType.xlPasteAll);
			}
			else
			{
				Picture oPicture = new Picture(this) { Name = "Picture " + (m_arShapes.Count + 1), Width = 100, Height = 100 };
				m_arShapes.Add(oPicture);
				Application.Selection = oPicture;
			}
		}
	}

	public partial class Windows : IEnumerable
	{
		internal readonly List<Window> m_arWindows;

		internal Windows(IEnumerable<Window> arWindows) { m_arWindows = arWindows.ToList(); }

		public int Count => m_arWindows.Count;
		public Window this[object Index] => m_arWindows[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator() => m_arWindows.GetEnumerator();
	}

	/// <summary>A window's grid: it starts at ScreenOrigin (pixels, set by a host) and is ScreenSize pixels large.</summary>
	public partial class Pane
	{
		internal readonly Workbook m_oBook;

		internal Pane(Workbook oBook) { m_oBook = oBook; }

		public System.Drawing.Point ScreenOrigin { get; set; }
		public Size ScreenSize { get; set; } = new Size(1024, 640);
		public int ScrollRow { get; set; } = 1;
		public int ScrollColumn { get; set; } = 1;

		/// <summary>
		/// Converts at a fixed 96 pixels per inch and ignores Zoom, as do VisibleRange and
		/// RangeFromPoint below; Excel uses the window's zoom and the screen's resolution.
		/// </summary>
		public int PointsToScreenPixelsX(int Points) => ScreenOrigin.X + (int)(Points * 96 / 72.0);
		public int PointsToScreenPixelsY(int Points) => ScreenOrigin.Y + (int)(Points * 96 / 72.0);

		private Worksheet Sheet => m_oBook.ActiveSheet;
		private int LineAt(bool bColumns, double dPixels) => Sheet.LineAt(bColumns, Sheet.LinesPoints(bColumns, 1, bColumns ? ScrollColumn : ScrollRow) + dPixels * 72 / 96);

		public Range VisibleRange => new Range(Sheet, Rectangle.FromLTRB(ScrollColumn, ScrollRow, LineAt(true, ScreenSize.Width) + 1, LineAt(false, ScreenSize.Height) + 1));

		public dynamic RangeFromPoint(int x, int y) => new Rectangle(ScreenOrigin, ScreenSize).Contains(x, y)
			? new Range(Sheet, new Rectangle(LineAt(true, x - ScreenOrigin.X), LineAt(false, y - ScreenOrigin.Y), 1, 1)) : null;
	}

	public partial class Window : Pane
	{
		private bool m_bFreezePanes;

		internal Window(Workbook oBook) : base(oBook) { }

		public Application Application => m_oBook.Application;
		public int Hwnd { get; set; }
		public dynamic Zoom { get; set; } = 100.0;
		public bool Visible { get; set; } = true;
		public bool DisplayGridlines { get; set; } = true;
		public bool DisplayHeadings { get; set; } = true;
		public bool Split { get; set; }
		public int SplitRow { get; set; }
		public int SplitColumn { get; set; }
		public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;
		public XlWindowView View { get; set; } = XlWindowView.xlNormalView;
		public dynamic Selection => Application.Selection;
		public Pane ActivePane => this;
		public Windows Panes => new Windows(new[] { this });

		public bool FreezePanes
		{
			get => m_bFreezePanes;
			set
			{
				m_bFreezePanes = value;
				Range oAt = value ? Application.Selection as Range : null;
				SplitRow = oAt == null ? 0 : oAt.Row - 1;
				SplitColumn = oAt == null ? 0 : oAt.Column - 1;
			}
		}
	}

	public partial class Outline
	{
		public XlSummaryRow SummaryRow { get; set; } = XlSummaryRow.xlSummaryBelow;
		public XlSummaryColumn SummaryColumn { get; set; } = XlSummaryColumn.xlSummaryOnRight;
	}

	/// <summary>Page settings, read and written by name through reflection as well.</summary>
	public partial class PageSetup
	{
		public dynamic AlignMarginsHeaderFooter { get; set; } = true;
		public dynamic BlackAndWhite { get; set; } = false;
		public dynamic BottomMargin { get; set; } = 54.0;
		public dynamic CenterFooter { get; set; } = "";
		public dynamic CenterHeader { get; set; } = "";
		public dynamic CenterHorizontally { get; set; } = false;
		public dynamic CenterVertically { get; set; } = false;
		public dynamic DifferentFirstPageHeaderFooter { get; set; } = false;
		public dynamic Draft { get; set; } = false;
		public dynamic FirstPageNumber { get; set; } = -4105;
		public dynamic FooterMargin { get; set; } = 21.6;
		public dynamic HeaderMargin { get; set; } = 21.6;
		public dynamic LeftFooter { get; set; } = "";
		public dynamic LeftHeader { get; set; } = "";
		public dynamic LeftMargin { get; set; } = 50.4;
		public dynamic OddAndEvenPagesHeaderFooter { get; set; } = false;
		public dynamic Order { get; set; } = 1;
		public dynamic Orientation { get; set; } = 1;
		public dynamic PaperSize { get; set; } = 1;
		public dynamic PrintComments { get; set; } = -4142;
		public dynamic PrintErrors { get; set; } = 0;
		public dynamic PrintGridlines { get; set; } = false;
		public dynamic PrintHeadings { get; set; } = false;
		public dynamic RightFooter { get; set; } = "";
		public dynamic RightHeader { get; set; } = "";
		public dynamic RightMargin { get; set; } = 50.4;
		public dynamic ScaleWithDocHeaderFooter { get; set; } = true;
		public dynamic TopMargin { get; set; } = 54.0;
		public dynamic Zoom { get; set; } = 100;
		public dynamic PrintTitleRows { get; set; } = "";
		public dynamic PrintTitleColumns { get; set; } = "";
		public dynamic PrintArea { get; set; } = "";
	}

	/// <summary>The sheet's tab; Color is false while the tab has none.</summary>
	public partial class Tab
	{
		private dynamic m_oColor = false, m_oColorIndex = XlColorIndex.xlColorIndexNone;

		public dynamic Color { get => m_oColor; set { m_oColor = Cell.ToOle(value); m_oColorIndex = (XlColorIndex)1; } }
		public dynamic ColorIndex { get => m_oColorIndex; set { m_oColorIndex = value; m_oColor = value is XlColorIndex e && e == XlColorIndex.xlColorIndexNone ? false : m_oColor; } }
		public dynamic TintAndShade { get; set; } = 0;
	}

	public partial class Hyperlink
	{
		internal Hyperlinks m_oLinks;

		public Range Range { get; internal set; }
		public dynamic Parent => Range;
		public string Address { get; set; }
		public string SubAddress { get; set; }
		public string ScreenTip { get; set; }
		public string TextToDisplay { get; set; }

		public void Delete() => m_oLinks.m_arLinks.Remove(this);
	}

	public partial class Hyperlinks : IEnumerable
	{
		internal readonly List<Hyperlink> m_arLinks = new List<Hyperlink>();

		public dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
		{
			Hyperlink oLink = new Hyperlink { m_oLinks = this, Range = Anchor as Range, Address = Address, SubAddress = SubAddress as string, ScreenTip = ScreenTip as string, TextToDisplay = TextToDisplay as string };
			m_arLinks.RemoveAll(h => h.Range?.get_Address() == oLink.Range?.get_Address());
			m_arLinks.Add(oLink);
			if (oLink.TextToDisplay != null && oLink.Range != null)
			{
				oLink.Range.Value2 = oLink.TextToDisplay;
			}
			return oLink;
		}

		public IEnumerator GetEnumerator() => m_arLinks.ToList().GetEnumerator();
	}

	public partial class ListObject
	{
		public string Name { get; set; }
		public Range Range { get; private set; }

		public void Resize(Range Range) => this.Range = Range;
	}

	/// <summary>The sheet's tables by name; naming one that is not there adds it.</summary>
	public partial class ListObjects : IEnumerable
	{
		private readonly List<ListObject> m_arLists = new List<ListObject>();

		/// <summary>
		/// A missing name adds an empty table here; Excel raises an error.
		/// </summary>
		public ListObject this[string Index] => m_arLists.FirstOrDefault(l => l.Name == Index) ?? Add(new ListObject { Name = Index });

		private ListObject Add(ListObject oList)
		{
			m_arLists.Add(oList);
			return oList;
		}

		public IEnumerator GetEnumerator() => m_arLists.GetEnumerator();
	}

	public partial class HPageBreak
	{
		public XlPageBreak Type { get; set; } = XlPageBreak.xlPageBreakManual;
		public Range Location { get; set; }
	}

	public partial class VPageBreak : HPageBreak
	{
	}

	public partial class PageBreakList<T> : IEnumerable where T : HPageBreak, new()
	{
		internal readonly List<T> m_arBreaks = new List<T>();

		public T Add(object Before)
		{
			T oBreak = new T { Location = Before as Range };
			m_arBreaks.Add(oBreak);
			return oBreak;
		}

		public IEnumerator GetEnumerator() => m_arBreaks.GetEnumerator();
	}
}
