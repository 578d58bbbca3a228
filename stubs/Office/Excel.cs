// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): Excel is not on these
// machines. It holds an in-memory workbook so that what the add-in writes can be read back. Only the
// members that the project's code calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Keeps Excel workbooks in memory: an application holds workbooks, each workbook holds sheets,
	/// and each sheet holds a dictionary of cells keyed by column and row. A Range is a list of
	/// rectangles over that dictionary, through which values, formulas, number formats and comments
	/// are read and written.
	/// </summary>
	public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
	public enum XlFindLookIn { xlFormulas = -4123, xlComments = -4144, xlValues = -4163 }
	public enum XlLookAt { xlWhole = 1, xlPart = 2 }
	public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
	public enum XlReferenceStyle { xlR1C1 = -4150, xlA1 = 1 }
	public enum XlReferenceType { xlAbsolute = 1, xlAbsRowRelColumn = 2, xlRelRowAbsColumn = 3, xlRelative = 4 }
	public enum XlRowCol { xlRows = 1, xlColumns = 2 }
	public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }
	public enum XlInsertShiftDirection { xlShiftToRight = -4161, xlShiftDown = -4121 }
	public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }
	public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
	public enum XlBuiltInDialog { xlDialogFormatNumber = 42 }

	/// <summary>One cell of the in-memory sheet.</summary>
	public partial class Cell
	{
		public object Value;
		public string Formula;
		public object NumberFormat;
		public string Comment;

		public bool IsEmpty => Value == null && string.IsNullOrEmpty(Formula);

		/// <summary>A leading apostrophe only marks text, as in Excel: it is not part of the value.</summary>
		internal static object WithoutPrefix(object oValue) => oValue is string s && s.StartsWith("'") ? s.Substring(1) : oValue;
	}

	/// <summary>The note on one cell.</summary>
	public partial class Comment
	{
		private readonly Cell m_oCell;

		internal Comment(Cell oCell) { m_oCell = oCell; }

		/// <summary>Reads the text; with Text given, sets it (or adds to it when Overwrite is false).</summary>
		public string Text(object Text = null, object Start = null, object Overwrite = null)
		{
			if (Text is string sText)
			{
				// Start is ignored: with Overwrite false the text is always appended at the end,
				// whereas Excel inserts it at position Start.
				m_oCell.Comment = Overwrite is bool bOverwrite && !bOverwrite ? m_oCell.Comment + sText : sText;
			}
			return m_oCell.Comment;
		}

		public void Delete()
		{
			m_oCell.Comment = null;
		}
	}

	public partial interface _Application
	{
		dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null);
	}

	public partial class Application : _Application
	{
		public Application()
		{
			Workbooks = new Workbooks(this);
		}

		public Workbooks Workbooks { get; }
		public Workbook ActiveWorkbook { get; set; }
		public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;
		public dynamic Selection { get; set; }

		public bool Visible { get; set; } = true;
		public bool DisplayAlerts { get; set; } = true;
		public bool ScreenUpdating { get; set; } = true;
		public bool EnableEvents { get; set; } = true;
		public bool UserControl { get; set; } = true;
		public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;
		public int Hwnd { get; set; }

		public Range Cells => ((Worksheet)ActiveSheet).Cells;
		public RangeAccessor Range => ((Worksheet)ActiveSheet).Range;
		public WorksheetFunction WorksheetFunction => new WorksheetFunction();
		public Dialogs Dialogs { get; } = new Dialogs();
		public Microsoft.Office.Core.COMAddIns COMAddIns { get; } = new Microsoft.Office.Core.COMAddIns();
		public AddIns AddIns => new AddIns(AddIn.ReadRegistered());

		/// <summary>The host computes a sheet's worksheet functions (the add-in's UDFs) when Excel recalculates it.</summary>
		public Action<Worksheet> CalculateHandler { get; set; }

		/// <summary>The host shows the InputBox dialog; without a host the default answer is returned.</summary>
		public Func<string, string, object, int, object> InputBoxHandler { get; set; }

		/// <summary>
		/// With no handler set, no dialog appears: the call returns Default (as a parsed Range for
		/// Type 8), or false when Default is null, whereas Excel waits for the user's input.
		/// </summary>
		public dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
		{
			int iType = Type == null ? 2 : Convert.ToInt32(Type);
			if (InputBoxHandler != null)
			{
				return InputBoxHandler(Prompt, Title as string, Default, iType);
			}
			if (iType == 8 && ActiveWorkbook != null && Default is string sAddress)
			{
				return Excel.Range.Parse(ActiveWorkbook.ActiveSheet, sAddress);
			}
			return Default ?? false;
		}

		/// <summary>Rewrites the A1 references of a formula as absolute or relative.</summary>
		public dynamic ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle = null, object ToAbsolute = null, object RelativeTo = null)
		{
			// FromReferenceStyle, ToReferenceStyle and RelativeTo are ignored and only A1
			// references are rewritten, whereas Excel also converts to and from R1C1.
			XlReferenceType eType = ToAbsolute is XlReferenceType e ? e : XlReferenceType.xlAbsolute;
			bool bRowAbs = eType == XlReferenceType.xlAbsolute || eType == XlReferenceType.xlAbsRowRelColumn;
			bool bColAbs = eType == XlReferenceType.xlAbsolute || eType == XlReferenceType.xlRelRowAbsColumn;
			return Regex.Replace(Convert.ToString(Formula), @"\$?([A-Za-z]{1,3})\$?(\d+)", m =>
				(bColAbs ? "$" : "") + m.Groups[1].Value.ToUpperInvariant() + (bRowAbs ? "$" : "") + m.Groups[2].Value);
		}

		/// <summary>
		/// Does nothing, unlike Excel, which closes the application.
		/// </summary>
		public void Quit()
		{
		}

		/// <summary>The cells that both ranges hold; null when they share none.</summary>
		public Range Intersect(Range oArg1, Range oArg2, params object[] aoArgs)
		{
			// Only the first two ranges are intersected and aoArgs is ignored, unlike Excel, which
			// intersects every range given.
			List<Rectangle> arAreas = new List<Rectangle>();
			foreach (Rectangle rc1 in oArg1.m_arAreas)
			{
				foreach (Rectangle rc2 in oArg2.m_arAreas)
				{
					Rectangle rc = Rectangle.Intersect(rc1, rc2);
					if (rc.Width > 0 && rc.Height > 0)
					{
						arAreas.Add(rc);
					}
				}
			}
			return arAreas.Count == 0 ? null : new Range(oArg1.Worksheet, arAreas);
		}

		public Range Union(Range oArg1, Range oArg2, params object[] aoArgs)
		{
			List<Range> arRanges = new List<Range> { oArg1, oArg2 };
			arRanges.AddRange(aoArgs.OfType<Range>());
			arRanges.RemoveAll(r => r == null);
			List<Rectangle> arAreas = new List<Rectangle>();
			foreach (Rectangle rc in arRanges.SelectMany(r => r.m_arAreas))
			{
				// An area that another one already holds adds nothing.
				if (!arAreas.Any(rcHeld => rcHeld.Contains(rc)))
				{
					arAreas.Add(rc);
				}
			}
			return new Range(arRanges[0].Worksheet, arAreas);
		}
	}

	public partial class Workbooks : IEnumerable
	{
		private readonly Application m_oApp;
		private readonly List<Workbook> m_arBooks = new List<Workbook>();

		internal Workbooks(Application oApp) { m_oApp = oApp; }

		public int Count => m_arBooks.Count;
		public Workbook this[object oIndex] => oIndex is string s ? m_arBooks.First(b => b.Name == s) : m_arBooks[Convert.ToInt32(oIndex) - 1];

		public Workbook Add(object oTemplate = null)
		{
			Workbook oBook = new Workbook(m_oApp, "Book" + (m_arBooks.Count + 1));
			m_arBooks.Add(oBook);
			m_oApp.ActiveWorkbook = oBook;
			return oBook;
		}

		internal void Remove(Workbook oBook)
		{
			m_arBooks.Remove(oBook);
			if (m_oApp.ActiveWorkbook == oBook)
			{
				m_oApp.ActiveWorkbook = m_arBooks.LastOrDefault();
			}
		}

		public IEnumerator GetEnumerator() => m_arBooks.GetEnumerator();
	}

	public partial interface _Workbook
	{
		void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
	}

	/// <summary>
	///		An automation add-in as Excel lists it: the ProgIDs of the current user's Office versions'
	///		"Add-in Manager" values and "Options" OPEN values, each with the CLSID of its registered class.
	/// </summary>
	public partial class AddIn
	{
		private const string OfficeKey = @"Software\Microsoft\Office";

		public string ProgID { get; internal set; }
		public string Name => ProgID;
		public string CLSID { get; private set; }

		/// <summary>Loaded at startup: an OPEN value of some Office version names it.</summary>
		public bool Installed
		{
			get { return OptionKeys().Any(k => k.GetValueNames().Any(v => v.StartsWith("OPEN") && Convert.ToString(k.GetValue(v)).Contains(ProgID))); }
			set
			{
				foreach (Microsoft.Win32.RegistryKey oOptions in OptionKeys(true))
				{
					List<string> arOpen = oOptions.GetValueNames().Where(v => v.StartsWith("OPEN")).ToList();
					if (value && !arOpen.Any(v => Convert.ToString(oOptions.GetValue(v)).Contains(ProgID)))
					{
						oOptions.SetValue(arOpen.Count == 0 ? "OPEN" : "OPEN" + arOpen.Count, "/A \"" + ProgID + "\"");
					}
					foreach (string sValue in arOpen.Where(v => !value && Convert.ToString(oOptions.GetValue(v)).Contains(ProgID)))
					{
						oOptions.DeleteValue(sValue);
					}
				}
			}
		}

		private static IEnumerable<Microsoft.Win32.RegistryKey> VersionKeys(string sSubKey, bool bWritable = false)
		{
			using (Microsoft.Win32.RegistryKey oOffice = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(OfficeKey))
			{
				foreach (string sVersion in oOffice?.GetSubKeyNames() ?? new string[0])
				{
					Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(OfficeKey + "\\" + sVersion + "\\Excel\\" + sSubKey, bWritable);
					if (oKey != null)
					{
						yield return oKey;
					}
				}
			}
		}

		private static IEnumerable<Microsoft.Win32.RegistryKey> OptionKeys(bool bWritable = false) => VersionKeys("Options", bWritable);

		internal static List<AddIn> ReadRegistered()
		{
			HashSet<string> setProgIDs = new HashSet<string>(VersionKeys("Add-in Manager").SelectMany(k => k.GetValueNames()));
			foreach (Microsoft.Win32.RegistryKey oOptions in OptionKeys())
			{
				foreach (string sValue in oOptions.GetValueNames().Where(v => v.StartsWith("OPEN")))
				{
					Match m = Regex.Match(Convert.ToString(oOptions.GetValue(sValue)), "\"([^\"]+)\"");
					if (m.Success)
					{
						setProgIDs.Add(m.Groups[1].Value);
					}
				}
			}
			return setProgIDs.Select(sProgID =>
			{
				using (Microsoft.Win32.RegistryKey oClsid = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + sProgID + @"\CLSID"))
				{
					return new AddIn { ProgID = sProgID, CLSID = Convert.ToString(oClsid?.GetValue("")) };
				}
			}).ToList();
		}
	}

	public partial class WorksheetFunction
	{
		/// <summary>
		/// Takes only two arguments, whereas Excel's CountA accepts up to 255.
		/// </summary>
		public double CountA(object Arg1, object Arg2 = null) => new[] { Arg1, Arg2 }.Sum(o => o is Range r ? r.ExistingCells().Count(kv => !kv.Value.IsEmpty) : o == null || o == Type.Missing ? 0 : 1);

		/// <summary>The value formatted by a number format; the plain number when the format is General.</summary>
		public string Text(object Arg1, string Arg2)
		{
			double dValue = Convert.ToDouble(Arg1);
			if (string.IsNullOrEmpty(Arg2) || Arg2 == "General")
			{
				return dValue.ToString();
			}
			// The format goes to .NET's double.ToString with quotes removed, so it follows .NET
			// format strings rather than Excel's number format codes.
			return dValue.ToString(Arg2.Replace("\"", ""));
		}
	}

	public partial class Dialog
	{
		/// <summary>
		/// Always returns false without showing anything, unlike Excel, which shows the dialog and
		/// returns true unless the user cancels.
		/// </summary>
		public bool Show() => false;
	}

	public partial class Dialogs
	{
		public Dialog this[XlBuiltInDialog eDialog] => new Dialog();
	}

	public partial class Name
	{
		public string NameLocal { get; set; }
		public Range RefersToRange { get; set; }
		public string RefersTo => "=" + RefersToRange.get_Address(null, null, null, true);
		public void Delete() => m_oNames.m_arNames.Remove(this);
		internal Names m_oNames;
	}

	public partial class Names : IEnumerable
	{
		internal readonly List<Name> m_arNames = new List<Name>();

		public int Count => m_arNames.Count;
		public Name Item(object oIndex) => oIndex is string s ? m_arNames.First(n => n.NameLocal == s) : m_arNames[Convert.ToInt32(oIndex) - 1];

		public Name Add(object Name, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null,
			object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
		{
			m_arNames.RemoveAll(n => n.NameLocal == (string)Name);
			// Only a Range is kept as RefersTo, so a formula string, which Excel accepts, leaves
			// RefersToRange null.
			Name oName = new Name { NameLocal = (string)Name, RefersToRange = RefersTo as Range, m_oNames = this };
			m_arNames.Add(oName);
			return oName;
		}

		public IEnumerator GetEnumerator() => m_arNames.GetEnumerator();
	}

	public partial class Workbook : _Workbook
	{
		internal Workbook(Application oApp, string sName)
		{
			Application = oApp;
			Name = sName;
			Worksheets = new Sheets(this);
			ActiveSheet = Worksheets.Add();
		}

		public Application Application { get; }
		public string Name { get; set; }
		public Sheets Worksheets { get; }
		public Sheets Sheets => Worksheets;
		public Worksheet ActiveSheet { get; set; }
		public Names Names { get; } = new Names();
		public bool Saved { get; set; } = true;
		public Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; } = new Microsoft.Office.Core.CustomXMLParts();
		public dynamic CustomDocumentProperties { get; } = new Microsoft.Office.Core.DocumentProperties();

		public void Activate()
		{
			Application.ActiveWorkbook = this;
		}

		public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
		{
			// Without SaveChanges set to true, the workbook closes with no prompt, whereas Excel
			// asks about unsaved changes when alerts are on.
			if (SaveChanges is bool bSave && bSave)
			{
				Save();
			}
			Application.Workbooks.Remove(this);
		}
	}

	public partial class Sheets : IEnumerable
	{
		private readonly Workbook m_oBook;
		private readonly List<Worksheet> m_arSheets = new List<Worksheet>();

		internal Sheets(Workbook oBook) { m_oBook = oBook; }

		public int Count => m_arSheets.Count;
		public dynamic this[object oIndex] => oIndex is string s ? m_arSheets.First(w => w.Name == s) : m_arSheets[Convert.ToInt32(oIndex) - 1];

		public Worksheet Add(object oBefore = null, object oAfter = null, object oCount = null, object oType = null)
		{
			// The arguments are ignored and the new sheet is always appended last, whereas Excel
			// puts it before the active sheet by default.
			Worksheet oSheet = new Worksheet(m_oBook, "Sheet" + (m_arSheets.Count + 1));
			m_arSheets.Add(oSheet);
			m_oBook.ActiveSheet = oSheet;
			return oSheet;
		}

		public IEnumerator GetEnumerator() => m_arSheets.GetEnumerator();
	}

	public partial class Worksheet : _Worksheet
	{
		public const int MaxRows = 1048576;
		public const int MaxColumns = 16384;

		internal readonly Dictionary<System.Drawing.Point, Cell> m_mapCells = new Dictionary<System.Drawing.Point, Cell>();

		public Worksheet(Workbook oBook, string sName)
		{
			Book = oBook;
			Name = sName;
		}

		internal Workbook Book { get; }
		public dynamic Parent => Book;
		public Application Application => Book?.Application;
		public string Name { get; set; }

		/// <summary>The cell at a column (X) and row (Y); null when nothing was ever written there.</summary>
		public Cell GetCell(int iRow, int iCol, bool bCreate = false)
		{
			System.Drawing.Point pt = new System.Drawing.Point(iCol, iRow);
			if (!m_mapCells.TryGetValue(pt, out Cell oCell) && bCreate)
			{
				oCell = new Cell();
				m_mapCells[pt] = oCell;
			}
			return oCell;
		}

		/// <summary>The rectangle around every cell that holds something; A1 when the sheet is empty.</summary>
		public Excel.Range UsedRange
		{
			get
			{
				// Only cells that hold a value or formula count here, whereas Excel's used range
				// also covers cells that only hold formatting.
				List<System.Drawing.Point> arUsed = m_mapCells.Where(kv => !kv.Value.IsEmpty).Select(kv => kv.Key).ToList();
				if (arUsed.Count == 0)
				{
					return new Excel.Range(this, new Rectangle(1, 1, 1, 1));
				}
				int iLeft = arUsed.Min(p => p.X), iTop = arUsed.Min(p => p.Y);
				return new Excel.Range(this, new Rectangle(iLeft, iTop, arUsed.Max(p => p.X) - iLeft + 1, arUsed.Max(p => p.Y) - iTop + 1));
			}
		}

		public Excel.Range Cells => new Excel.Range(this, new Rectangle(1, 1, MaxColumns, MaxRows));
		public Excel.Range Rows => new Excel.Range(this, new List<Rectangle> { new Rectangle(1, 1, MaxColumns, MaxRows) }, Excel.Range.Kind.Rows);
		public Excel.Range Columns => new Excel.Range(this, new List<Rectangle> { new Rectangle(1, 1, MaxColumns, MaxRows) }, Excel.Range.Kind.Columns);
		public Names Names { get; } = new Names();
		public CustomProperties CustomProperties { get; } = new CustomProperties();

		/// <summary>Moves the cells at or past iFrom (rows when bRows, else columns) that lie inside the band by iBy.</summary>
		internal void ShiftCells(bool bRows, int iFrom, int iBy, int iBandStart, int iBandEnd)
		{
			List<KeyValuePair<System.Drawing.Point, Cell>> arMoved = m_mapCells.Where(kv => (bRows ? kv.Key.Y : kv.Key.X) >= iFrom
				&& (bRows ? kv.Key.X : kv.Key.Y) >= iBandStart && (bRows ? kv.Key.X : kv.Key.Y) <= iBandEnd).ToList();
			foreach (var kv in arMoved)
			{
				m_mapCells.Remove(kv.Key);
			}
			foreach (var kv in arMoved)
			{
				System.Drawing.Point pt = bRows ? new System.Drawing.Point(kv.Key.X, kv.Key.Y + iBy) : new System.Drawing.Point(kv.Key.X + iBy, kv.Key.Y);
				if (pt.X >= 1 && pt.Y >= 1)
				{
					m_mapCells[pt] = kv.Value;
				}
			}
		}

		public RangeAccessor Range => new RangeAccessor(this);

		public Excel.Range this[string sAddress] => Excel.Range.Parse(this, sAddress);
	}

	/// <summary>The indexed property Worksheet.Range[Cell1, Cell2].</summary>
	public partial class RangeAccessor
	{
		private readonly Worksheet m_oSheet;

		internal RangeAccessor(Worksheet oSheet) { m_oSheet = oSheet; }

		public Range this[object oCell1, object oCell2 = null]
		{
			get
			{
				Range oFirst = oCell1 as Range ?? Range.Parse(m_oSheet, oCell1.ToString());
				if (oCell2 == null || oCell2 == Type.Missing)
				{
					return oFirst;
				}
				Range oSecond = oCell2 as Range ?? Range.Parse(m_oSheet, oCell2.ToString());
				Rectangle rc1 = oFirst.m_arAreas[0], rc2 = oSecond.m_arAreas[0];
				Rectangle rc = Rectangle.Union(rc1, rc2);
				return new Range(m_oSheet, rc);
			}
		}
	}

	/// <summary>The indexed property Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].</summary>
	public partial class AddressAccessor
	{
		private readonly Range m_oRange;

		internal AddressAccessor(Range oRange) { m_oRange = oRange; }

		public string this[object oRowAbsolute = null, object oColumnAbsolute = null, object oReferenceStyle = null, object oExternal = null, object oRelativeTo = null]
			=> m_oRange.get_Address(oRowAbsolute, oColumnAbsolute, oReferenceStyle, oExternal, oRelativeTo);

		public override string ToString() => m_oRange.get_Address();

		public static implicit operator string(AddressAccessor oAddress) => oAddress.ToString();
	}

	public partial class Areas : IEnumerable
	{
		private readonly Range m_oRange;

		internal Areas(Range oRange) { m_oRange = oRange; }

		public int Count => m_oRange.m_arAreas.Count;
		public Range this[int iIndex] => new Range(m_oRange.Worksheet, m_oRange.m_arAreas[iIndex - 1]);

		public IEnumerator GetEnumerator() => m_oRange.m_arAreas.Select(rc => new Range(m_oRange.Worksheet, rc)).GetEnumerator();
	}

	/// <summary>
	///		A set of rectangular areas on a sheet. Rectangles hold the column in X and the row in Y, 1-based.
	///		A range of rows or columns (Range.Rows, Range.Columns) counts and enumerates whole rows or columns.
	/// </summary>
	public partial class Range : IEnumerable
	{
		public enum Kind { Cells, Rows, Columns }

		internal readonly List<Rectangle> m_arAreas;
		private readonly Kind m_eKind;

		public Range(Worksheet oSheet, Rectangle rcArea) : this(oSheet, new List<Rectangle> { rcArea }) { }

		public Range(Worksheet oSheet, List<Rectangle> arAreas, Kind eKind = Kind.Cells)
		{
			Worksheet = oSheet;
			m_arAreas = arAreas;
			m_eKind = eKind;
		}

		public Worksheet Worksheet { get; }
		public Worksheet Parent => Worksheet;
		public Application Application => Worksheet.Application;

		internal Rectangle First => m_arAreas[0];

		public int Row => First.Y;
		public int Column => First.X;

		public int Count
		{
			get
			{
				switch (m_eKind)
				{
					case Kind.Rows: return First.Height;
					case Kind.Columns: return First.Width;
					default: return m_arAreas.Sum(rc => rc.Width * rc.Height);
				}
			}
		}

		public long CountLarge => Count;
		public Areas Areas => new Areas(this);
		public Range EntireRow => new Range(Worksheet, m_arAreas.Select(rc => new Rectangle(1, rc.Y, Worksheet.MaxColumns, rc.Height)).ToList());
		public Range EntireColumn => new Range(Worksheet, m_arAreas.Select(rc => new Rectangle(rc.X, 1, rc.Width, Worksheet.MaxRows)).ToList());

		public void Select()
		{
			Application.Selection = this;
		}

		public void Clear()
		{
			foreach (var kv in ExistingCells())
			{
				Worksheet.m_mapCells.Remove(kv.Key);
			}
		}

		public void ClearContents()
		{
			SetCellValues(null, (c, v) => { c.Value = null; c.Formula = null; });
		}

		public void ClearComments()
		{
			foreach (var kv in ExistingCells())
			{
				kv.Value.Comment = null;
			}
		}

		public Comment Comment
		{
			get
			{
				Cell oCell = Worksheet.GetCell(Row, Column);
				return oCell?.Comment == null ? null : new Comment(oCell);
			}
		}

		public Comment AddComment(object Text = null)
		{
			Cell oCell = Worksheet.GetCell(Row, Column, true);
			if (oCell.Comment != null)
			{
				throw new InvalidOperationException("The cell already has a comment.");
			}
			oCell.Comment = Text as string ?? "";
			return new Comment(oCell);
		}

		/// <summary>Inserts blank cells in place of the range, shifting the cells there down (or right).</summary>
		public object Insert(object Shift = null, object CopyOrigin = null)
		{
			// With Shift omitted, the cells always move down and CopyOrigin is ignored, whereas
			// Excel picks the direction from the range's shape.
			bool bDown = !(Shift is XlInsertShiftDirection e) || e == XlInsertShiftDirection.xlShiftDown;
			Rectangle rc = First;
			Worksheet.ShiftCells(bDown, bDown ? rc.Y : rc.X, bDown ? rc.Height : rc.Width, bDown ? rc.X : rc.Y, bDown ? rc.Right - 1 : rc.Bottom - 1);
			return true;
		}

		/// <summary>Deletes the range's cells, shifting the cells below up (or from the right left).</summary>
		public object Delete(object Shift = null)
		{
			// With Shift omitted, the cells always move up, whereas Excel picks the direction from
			// the range's shape.
			bool bUp = !(Shift is XlDeleteShiftDirection e) || e == XlDeleteShiftDirection.xlShiftUp;
			Rectangle rc = First;
			Clear();
			Worksheet.ShiftCells(bUp, bUp ? rc.Bottom : rc.Right, bUp ? -rc.Height : -rc.Width, bUp ? rc.X : rc.Y, bUp ? rc.Right - 1 : rc.Bottom - 1);
			return true;
		}
		public Range Cells => new Range(Worksheet, m_arAreas);
		public Range Rows => new Range(Worksheet, m_arAreas, Kind.Rows);
		public Range Columns => new Range(Worksheet, m_arAreas, Kind.Columns);

		/// <summary>
		///		[i]: the i-th cell (row by row in the first area; the i-th row or column for Rows/Columns);
		///		[r, c]: the cell at row r and column c counted from the range's top-left corner.
		/// </summary>
		public dynamic this[object oRowIndex, object oColumnIndex = null]
		{
			get
			{
				if (oRowIndex is string sAddress && (oColumnIndex == null || oColumnIndex == Type.Missing))
				{
					return Parse(Worksheet, sAddress);
				}
				int i = Convert.ToInt32(oRowIndex);
				if (oColumnIndex != null && oColumnIndex != Type.Missing)
				{
					int c = oColumnIndex is string sColumn ? ColumnNumber(sColumn) : Convert.ToInt32(oColumnIndex);
					return new Range(Worksheet, new Rectangle(First.X + c - 1, First.Y + i - 1, 1, 1));
				}
				switch (m_eKind)
				{
					case Kind.Rows: return new Range(Worksheet, new Rectangle(First.X, First.Y + i - 1, First.Width, 1));
					case Kind.Columns: return new Range(Worksheet, new Rectangle(First.X + i - 1, First.Y, 1, First.Height));
					default:
						return new Range(Worksheet, new Rectangle(First.X + (i - 1) % First.Width, First.Y + (i - 1) / First.Width, 1, 1));
				}
			}
		}

		internal List<KeyValuePair<System.Drawing.Point, Cell>> ExistingCells() => Worksheet.m_mapCells.Where(kv => m_arAreas.Any(rc => rc.Contains(kv.Key))).ToList();

		internal List<KeyValuePair<System.Drawing.Point, Cell>> WritableCells() => m_arAreas.Sum(rc => (long)rc.Width * rc.Height) > 65536 ? ExistingCells()
			: CellPoints().Select(p => new KeyValuePair<System.Drawing.Point, Cell>(p, Worksheet.GetCell(p.Y, p.X, true))).ToList();

		internal IEnumerable<System.Drawing.Point> CellPoints()
		{
			foreach (Rectangle rc in m_arAreas)
			{
				for (int r = rc.Top; r < rc.Bottom; r++)
				{
					for (int c = rc.Left; c < rc.Right; c++)
					{
						yield return new System.Drawing.Point(c, r);
					}
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			switch (m_eKind)
			{
				case Kind.Rows:
					return m_arAreas.SelectMany(rc => Enumerable.Range(rc.Top, rc.Height).Select(r => new Range(Worksheet, new Rectangle(rc.X, r, rc.Width, 1)))).GetEnumerator();
				case Kind.Columns:
					return m_arAreas.SelectMany(rc => Enumerable.Range(rc.Left, rc.Width).Select(c => new Range(Worksheet, new Rectangle(c, rc.Y, 1, rc.Height)))).GetEnumerator();
				default:
					return CellPoints().Select(p => new Range(Worksheet, new Rectangle(p.X, p.Y, 1, 1))).GetEnumerator();
			}
		}

		private object GetCellValues(Func<Cell, object> fnGet) => GetCellValues((c, p) => fnGet(c));

		private object GetCellValues(Func<Cell, System.Drawing.Point, object> fnGet)
		{
			if (First.Width == 1 && First.Height == 1)
			{
				Cell oCell = Worksheet.GetCell(First.Y, First.X);
				return fnGet(oCell ?? new Cell(), First.Location);
			}
			object[,] aoValues = (object[,])Array.CreateInstance(typeof(object), new[] { First.Height, First.Width }, new[] { 1, 1 });
			for (int r = 0; r < First.Height; r++)
			{
				for (int c = 0; c < First.Width; c++)
				{
					Cell oCell = Worksheet.GetCell(First.Y + r, First.X + c);
					aoValues[r + 1, c + 1] = fnGet(oCell ?? new Cell(), new System.Drawing.Point(First.X + c, First.Y + r));
				}
			}
			return aoValues;
		}

		private void SetCellValues(object oValue, Action<Cell, object> fnSet) => SetCellValues(oValue, (c, v, p) => fnSet(c, v));

		private void SetCellValues(object oValue, Action<Cell, object, System.Drawing.Point> fnSet)
		{
			if (oValue is object[,] aoValues)
			{
				int iRowBase = aoValues.GetLowerBound(0), iColBase = aoValues.GetLowerBound(1);
				for (int r = 0; r < First.Height && r < aoValues.GetLength(0); r++)
				{
					for (int c = 0; c < First.Width && c < aoValues.GetLength(1); c++)
					{
						fnSet(Worksheet.GetCell(First.Y + r, First.X + c, true), aoValues[iRowBase + r, iColBase + c], new System.Drawing.Point(First.X + c, First.Y + r));
					}
				}
				return;
			}
			foreach (var kv in WritableCells())
			{
				fnSet(kv.Value, oValue, kv.Key);
			}
		}

		public dynamic Value2
		{
			get { return GetCellValues(c => c.Value); }
			set { SetCellValues((object)value, (c, v) => { c.Value = Cell.WithoutPrefix(v); c.Formula = null; }); }
		}

		public dynamic Value
		{
			// Returns the same as Value2, unlike Excel, where Value gives dates and currency as
			// Date and Decimal.
			get { return Value2; }
			set { Value2 = value; }
		}

		public dynamic Formula
		{
			get { return GetCellValues(c => c.Formula ?? (c.Value == null ? "" : Convert.ToString(c.Value))) ?? ""; }	// an empty cell's formula is "", as in Excel
			set
			{
				SetCellValues((object)value, (c, v) =>
				{
					string s = v == null ? null : Convert.ToString(v);
					if (s != null && s.StartsWith("="))
					{
						c.Formula = s;
					}
					else
					{
						c.Formula = null;
						c.Value = string.IsNullOrEmpty(s) ? null : Cell.WithoutPrefix(v);
					}
				});
			}
		}

		public dynamic NumberFormat
		{
			get { return GetCellValues(c => c.NumberFormat ?? "General"); }
			set { SetCellValues((object)value, (c, v) => c.NumberFormat = v); }
		}

		/// <summary>
		/// NumberFormat is ignored here, unlike Excel's Text, which returns the cell as it is
		/// formatted.
		/// </summary>
		public dynamic Text => GetCellValues(c => c.Value == null ? "" : Convert.ToString(c.Value));

		public AddressAccessor Address => new AddressAccessor(this);

		public string get_Address(object oRowAbsolute = null, object oColumnAbsolute = null, object oReferenceStyle = null, object oExternal = null, object oRelativeTo = null)
		{
			// ReferenceStyle and RelativeTo are ignored and the address is always in A1 style,
			// whereas Excel can also return R1C1.
			bool bRowAbs = !(oRowAbsolute is bool b1) || b1;
			bool bColAbs = !(oColumnAbsolute is bool b2) || b2;
			string sAddress = string.Join(",", m_arAreas.Select(rc => AreaAddress(rc, bRowAbs, bColAbs)));
			if (oExternal is bool bExternal && bExternal)
			{
				sAddress = $"[{Worksheet.Book?.Name}]{Worksheet.Name}!{sAddress}";
			}
			return sAddress;
		}

		private static string AreaAddress(Rectangle rc, bool bRowAbs, bool bColAbs)
		{
			string sRow = bRowAbs ? "$" : "", sCol = bColAbs ? "$" : "";
			string sStart = $"{sCol}{ColumnName(rc.X)}{sRow}{rc.Y}";
			if (rc.Width == 1 && rc.Height == 1)
			{
				return sStart;
			}
			return $"{sStart}:{sCol}{ColumnName(rc.Right - 1)}{sRow}{rc.Bottom - 1}";
		}

		public static string ColumnName(int iCol)
		{
			string s = "";
			for (; iCol > 0; iCol = (iCol - 1) / 26)
			{
				s = (char)('A' + (iCol - 1) % 26) + s;
			}
			return s;
		}

		public static int ColumnNumber(string sColumn) => sColumn.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

		private static readonly Regex s_rxCell = new Regex(@"^\$?([A-Za-z]{1,3})?\$?(\d+)?$");

		/// <summary>Parses an A1 address: cells, areas, whole rows or columns, joined by ',' or ';', an optional sheet prefix.</summary>
		public static Range Parse(Worksheet oSheet, string sAddress)
		{
			int iBang = sAddress.LastIndexOf('!');
			if (iBang >= 0)
			{
				sAddress = sAddress.Substring(iBang + 1);
			}
			List<Rectangle> arAreas = new List<Rectangle>();
			foreach (string sArea in sAddress.Split(',', ';'))
			{
				string[] asCorners = sArea.Trim().Split(':');
				System.Drawing.Point pt1 = ParseCorner(asCorners[0], true), pt2 = ParseCorner(asCorners.Length > 1 ? asCorners[1] : asCorners[0], false);
				int iLeft = Math.Min(pt1.X, pt2.X), iTop = Math.Min(pt1.Y, pt2.Y);
				arAreas.Add(new Rectangle(iLeft, iTop, Math.Max(pt1.X, pt2.X) - iLeft + 1, Math.Max(pt1.Y, pt2.Y) - iTop + 1));
			}
			return new Range(oSheet, arAreas);
		}

		private static System.Drawing.Point ParseCorner(string sCorner, bool bStart)
		{
			Match m = s_rxCell.Match(sCorner);
			if (!m.Success || (!m.Groups[1].Success && !m.Groups[2].Success))
			{
				throw new ArgumentException("Not an A1 reference: " + sCorner);
			}
			int iCol = bStart ? 1 : Worksheet.MaxColumns, iRow = bStart ? 1 : Worksheet.MaxRows;
			if (m.Groups[1].Success)
			{
				iCol = ColumnNumber(m.Groups[1].Value);
			}
			if (m.Groups[2].Success)
			{
				iRow = int.Parse(m.Groups[2].Value);
			}
			return new System.Drawing.Point(iCol, iRow);
		}

		/// <summary>
		///		Finds the first cell after oAfter whose formula (or value) matches sWhat, '*' and '?' as wildcards,
		///		going by rows or by columns, forwards or backwards, wrapping around; null when none matches.
		/// </summary>
		public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
			XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
		{
			bool bByColumns = SearchOrder is XlSearchOrder e && e == XlSearchOrder.xlByColumns;
			bool bWhole = LookAt is XlLookAt eLook && eLook == XlLookAt.xlWhole;
			bool bMatchCase = MatchCase is bool bCase && bCase;
			bool bValues = LookIn is XlFindLookIn eIn && eIn == XlFindLookIn.xlValues;
			XlSearchDirection eSearchDirection = SearchDirection;
			string sPattern = Regex.Escape(Convert.ToString(What)).Replace(@"\*", ".*").Replace(@"\?", ".");
			sPattern = bWhole ? "^" + sPattern + "$" : sPattern;
			Regex rx = new Regex(sPattern, bMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);

			List<System.Drawing.Point> arPoints = ExistingCells().Where(kv => !kv.Value.IsEmpty
				&& rx.IsMatch(!bValues && kv.Value.Formula != null ? kv.Value.Formula : Convert.ToString(kv.Value.Value))).Select(kv => kv.Key).ToList();
			if (arPoints.Count == 0)
			{
				return null;
			}
			Func<System.Drawing.Point, long> fnOrder = bByColumns ? (Func<System.Drawing.Point, long>)(p => (long)p.X * Worksheet.MaxRows + p.Y) : (p => (long)p.Y * Worksheet.MaxColumns + p.X);
			arPoints = arPoints.OrderBy(fnOrder).ToList();
			// With After omitted, the top-left cell can be the first match, whereas Excel starts
			// after it and reaches it last. Excel also remembers LookIn, LookAt and SearchOrder
			// between calls; here, each omitted argument falls back to a fixed default.
			long lAfter = After is Range oAfterRange ? fnOrder(new System.Drawing.Point(oAfterRange.Column, oAfterRange.Row)) : (eSearchDirection == XlSearchDirection.xlNext ? -1 : long.MaxValue);
			List<System.Drawing.Point> arCandidates = eSearchDirection == XlSearchDirection.xlPrevious
				? arPoints.Where(p => fnOrder(p) < lAfter).ToList()
				: arPoints.Where(p => fnOrder(p) > lAfter).ToList();
			System.Drawing.Point ptFound = eSearchDirection == XlSearchDirection.xlPrevious
				? (arCandidates.Count > 0 ? arCandidates.Last() : arPoints.Last())
				: (arCandidates.Count > 0 ? arCandidates.First() : arPoints.First());
			return new Range(Worksheet, new Rectangle(ptFound.X, ptFound.Y, 1, 1));
		}
	}
}
