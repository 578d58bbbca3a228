// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): Excel is not on these machines.
// The formats, validation, sizes and outline of the in-memory sheet, and the Range members that set and read them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
	public partial class Cell
	{
		internal static readonly Cell Default = new Cell();

		public bool Bold, Italic, Locked = true, FormulaHidden, WrapText, ShrinkToFit;
		public int Underline = (int)XlUnderlineStyle.xlUnderlineStyleNone, IndentLevel;
		public int HorizontalAlignment = (int)XlHAlign.xlHAlignGeneral, VerticalAlignment = (int)XlVAlign.xlVAlignBottom;
		public double FontColor, FontSize = 11;
		public double? InteriorColor;
		public Rectangle? MergeArea;
		public Dictionary<XlBordersIndex, Edge> Borders = new Dictionary<XlBordersIndex, Edge>();
		internal Validation.Rule ValidationRule;

		public sealed class Edge
		{
			public int LineStyle = (int)XlLineStyle.xlLineStyleNone, Weight = (int)XlBorderWeight.xlThin;
			public double Color;
		}

		internal Cell Clone()
		{
			Cell oCell = (Cell)MemberwiseClone();
			oCell.Borders = Borders.ToDictionary(kv => kv.Key, kv => new Edge { LineStyle = kv.Value.LineStyle, Weight = kv.Value.Weight, Color = kv.Value.Color });
			return oCell;
		}

		internal Edge GetEdge(XlBordersIndex eIndex, bool bCreate) => Borders.TryGetValue(eIndex, out Edge oEdge) ? oEdge : bCreate ? Borders[eIndex] = new Edge() : new Edge();

		/// <summary>
		/// Only indexes 1 to 8 have a color here. PaletteColor gives null beyond them, and
		/// PaletteIndex gives 0 for any color not in the table. Excel's palette has 56 entries, and
		/// its ColorIndex gives the nearest one.
		/// </summary>
		private static readonly int[] s_aiPalette = { 0x000000, 0xFFFFFF, 0x0000FF, 0x00FF00, 0xFF0000, 0x00FFFF, 0xFF00FF, 0xFFFF00 };

		internal static double ToOle(object oColor) => oColor is Color c ? ColorTranslator.ToOle(c) : Convert.ToDouble(oColor);
		internal static double? PaletteColor(object oIndex) => Convert.ToInt32(oIndex) is int i && i >= 1 && i <= s_aiPalette.Length ? s_aiPalette[i - 1] : (double?)null;
		internal static int PaletteIndex(double? dColor) => dColor == null ? (int)XlColorIndex.xlColorIndexNone : Array.IndexOf(s_aiPalette, (int)dColor) + 1;
	}

	/// <summary>The font, fill or border edge of a range's cells, or of a chart part when it has no range.</summary>
	public abstract class CellPart
	{
		private readonly Range m_oRange;

		internal CellPart(Range oRange) { m_oRange = oRange ?? new Range(new Worksheet(null, ""), new Rectangle(1, 1, 1, 1)); }

		internal dynamic Get(Func<Cell, object> fnGet) => m_oRange.GetFormat(fnGet);
		internal void Set(Action<Cell> fnSet) => m_oRange.SetFormat(fnSet);
	}

	public partial class Font : CellPart
	{
		internal Font(Range oRange) : base(oRange) { }

		public dynamic Bold { get => Get(c => c.Bold); set => Set(c => c.Bold = Convert.ToBoolean(value)); }
		public dynamic Italic { get => Get(c => c.Italic); set => Set(c => c.Italic = Convert.ToBoolean(value)); }
		public dynamic Underline { get => Get(c => c.Underline); set => Set(c => c.Underline = Convert.ToInt32(value)); }
		public dynamic Color { get => Get(c => c.FontColor); set => Set(c => c.FontColor = Cell.ToOle(value)); }
		public dynamic Size { get => Get(c => c.FontSize); set => Set(c => c.FontSize = Convert.ToDouble(value)); }
	}

	public partial class Interior : CellPart
	{
		internal Interior(Range oRange) : base(oRange) { }

		public dynamic Color { get => Get(c => c.InteriorColor ?? 16777215.0); set => Set(c => c.InteriorColor = Cell.ToOle(value)); }
		public dynamic ColorIndex { get => Get(c => Cell.PaletteIndex(c.InteriorColor)); set => Set(c => c.InteriorColor = Cell.PaletteColor(value)); }
	}

	public partial class Border : CellPart
	{
		private readonly XlBordersIndex m_eIndex;

		internal Border(Range oRange, XlBordersIndex eIndex) : base(oRange?.Edge(eIndex)) { m_eIndex = eIndex; }

		private dynamic GetEdge(Func<Cell.Edge, object> fnGet) => Get(c => fnGet(c.GetEdge(m_eIndex, false)));
		private void SetEdge(Action<Cell.Edge> fnSet) => Set(c => fnSet(c.GetEdge(m_eIndex, true)));

		public dynamic LineStyle { get => GetEdge(e => e.LineStyle); set => SetEdge(e => e.LineStyle = Convert.ToInt32(value)); }
		public dynamic Weight { get => GetEdge(e => e.Weight); set => SetEdge(e => e.Weight = Convert.ToInt32(value)); }
		public dynamic Color { get => GetEdge(e => e.Color); set => SetEdge(e => e.Color = Cell.ToOle(value)); }
		public dynamic ColorIndex { get => GetEdge(e => Cell.PaletteIndex(e.Color)); set => SetEdge(e => e.Color = Cell.PaletteColor(value) ?? 0); }
		public dynamic TintAndShade { get; set; } = 0;
	}

	public partial class Borders
	{
		private readonly Range m_oRange;
		private static readonly XlBordersIndex[] s_aeEdges = { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight };

		internal Borders(Range oRange) { m_oRange = oRange; }

		public Border this[XlBordersIndex Index] => new Border(m_oRange, Index);

		public dynamic LineStyle
		{
			get => this[XlBordersIndex.xlEdgeLeft].LineStyle;
			set => s_aeEdges.ToList().ForEach(e => this[e].LineStyle = value);
		}
	}

	/// <summary>The data validation of a range's cells; reading a rule where there is none throws as Excel does.</summary>
	public partial class Validation
	{
		internal sealed class Rule
		{
			public XlDVType Type;
			public string Formula1;
			public bool InCellDropdown = true, ShowError = true;
		}

		private readonly Range m_oRange;

		internal Validation(Range oRange) { m_oRange = oRange; }

		private Rule Current => (m_oRange.Worksheet.GetCell(m_oRange.Row, m_oRange.Column) ?? Cell.Default).ValidationRule ?? throw new COMException("The cell has no validation.");
		private void Set(Action<Rule> fnSet) => m_oRange.ExistingCells().Select(kv => kv.Value.ValidationRule).Where(r => r != null).Distinct().ToList().ForEach(fnSet);

		/// <summary>
		/// AlertStyle, Operator and Formula2 are ignored, and Formula1 is kept only when it is a
		/// string; Excel applies all of them.
		/// </summary>
		public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
		{
			if (m_oRange.ExistingCells().Any(kv => kv.Value.ValidationRule != null))
			{
				throw new COMException("The range already has validation.");
			}
			Rule oRule = new Rule { Type = Type, Formula1 = Formula1 as string };
			m_oRange.SetFormat(c => c.ValidationRule = oRule);
		}

		public void Delete() => m_oRange.ExistingCells().ForEach(kv => kv.Value.ValidationRule = null);

		public XlDVType Type => Current.Type;
		public string Formula1 => Current.Formula1;
		public bool InCellDropdown { get => Current.InCellDropdown; set => Set(r => r.InCellDropdown = value); }
		public bool ShowError { get => Current.ShowError; set => Set(r => r.ShowError = value); }
	}

	/// <summary>Size, visibility and outline of one row or column.</summary>
	internal sealed class Line
	{
		public double? Size;
		public int OutlineLevel = 1;
		public bool Hidden, ShowDetail = true;

		internal Line Clone() => (Line)MemberwiseClone();
	}

	public partial class Worksheet
	{
		internal const double DefaultColumnPoints = 48, DefaultRowPoints = 15;

		internal readonly Dictionary<int, Line>[] m_aLines = { new Dictionary<int, Line>(), new Dictionary<int, Line>() };

		internal Line GetLine(bool bColumns, int i, bool bCreate = false)
			=> m_aLines[bColumns ? 1 : 0].TryGetValue(i, out Line oLine) ? oLine : bCreate ? m_aLines[bColumns ? 1 : 0][i] = new Line() : null;

		private static double DefaultPoints(bool bColumns) => bColumns ? DefaultColumnPoints : DefaultRowPoints;

		internal double LinePoints(bool bColumns, int i) => GetLine(bColumns, i) is Line oLine && oLine.Hidden ? 0 : GetLine(bColumns, i)?.Size ?? DefaultPoints(bColumns);

		internal double LinesPoints(bool bColumns, int iFrom, int iTo)
			=> (iTo - iFrom) * DefaultPoints(bColumns) + m_aLines[bColumns ? 1 : 0].Keys.Where(i => i >= iFrom && i < iTo).Sum(i => LinePoints(bColumns, i) - DefaultPoints(bColumns));

		internal int LineAt(bool bColumns, double dPoints)
		{
			int i = 1;
			for (double d = LinePoints(bColumns, 1); d <= dPoints && i < (bColumns ? MaxColumns : MaxRows); d += LinePoints(bColumns, ++i))
			{
			}
			return i;
		}

		internal Range LastCell => UsedRange is Range oUsed ? new Range(this, new Rectangle(oUsed.First.Right - 1, oUsed.First.Bottom - 1, 1, 1)) : null;
	}

	public partial class Range
	{
		/// <summary>
		/// Reads only the top-left cell of the first area, so a range whose cells differ gives that
		/// one cell's setting. Excel instead gives null for such a mixed range.
		/// </summary>
		internal dynamic GetFormat(Func<Cell, object> fnGet) => fnGet(Worksheet.GetCell(Row, Column) ?? Cell.Default);

		internal void SetFormat(Action<Cell> fnSet) => WritableCells().ForEach(kv => fnSet(kv.Value));

		internal Range Edge(XlBordersIndex eIndex) => new Range(Worksheet, m_arAreas.Select(rc =>
			eIndex == XlBordersIndex.xlEdgeLeft ? new Rectangle(rc.X, rc.Y, 1, rc.Height)
			: eIndex == XlBordersIndex.xlEdgeRight ? new Rectangle(rc.Right - 1, rc.Y, 1, rc.Height)
			: eIndex == XlBordersIndex.xlEdgeTop ? new Rectangle(rc.X, rc.Y, rc.Width, 1)
			: eIndex == XlBordersIndex.xlEdgeBottom ? new Rectangle(rc.X, rc.Bottom - 1, rc.Width, 1) : rc).ToList());

		public Font Font => new Font(this);
		public Interior Interior => new Interior(this);
		public Borders Borders => new Borders(this);
		public Validation Validation => new Validation(this);
		/// <summary>
		/// Gives every hyperlink of the sheet, not only those in this range as Excel does.
		/// </summary>
		public Hyperlinks Hyperlinks => Worksheet.Hyperlinks;

		public dynamic HorizontalAlignment { get => GetFormat(c => c.HorizontalAlignment); set => SetFormat(c => c.HorizontalAlignment = Convert.ToInt32(value)); }
		public dynamic VerticalAlignment { get => GetFormat(c => c.VerticalAlignment); set => SetFormat(c => c.VerticalAlignment = Convert.ToInt32(value)); }
		public dynamic IndentLevel { get => GetFormat(c => c.IndentLevel); set => SetFormat(c => c.IndentLevel = Convert.ToInt32(value)); }
		public dynamic WrapText { get => GetFormat(c => c.WrapText); set => SetFormat(c => c.WrapText = Convert.ToBoolean(value)); }
		public dynamic ShrinkToFit { get => GetFormat(c => c.ShrinkToFit); set => SetFormat(c => c.ShrinkToFit = Convert.ToBoolean(value)); }
		public dynamic Locked { get => GetFormat(c => c.Locked); set => SetFormat(c => c.Locked = Convert.ToBoolean(value)); }
		public dynamic FormulaHidden { get => GetFormat(c => c.FormulaHidden); set => SetFormat(c => c.FormulaHidden = Convert.ToBoolean(value)); }

		public dynamic HasFormula => ExistingCells().Count(kv => kv.Value.Formula != null) is int i ? (i == 0 ? false : i == CellCount ? true : (bool?)null) : null;

		/// <summary>
		/// Same as Formula here; Excel reads and writes the formula in the user's language.
		/// </summary>
		public dynamic FormulaLocal { get => Formula; set => Formula = value; }

		public dynamic FormulaR1C1
		{
			get => GetCellValues((c, p) => c.Formula == null ? Convert.ToString(c.Value ?? "") : ToR1C1(c.Formula, p));
			set => SetCellValues((object)value, (c, v, p) =>
			{
				string s = Convert.ToString(v);
				c.Formula = s.StartsWith("=") ? ToA1(s, p) : null;
				c.Value = c.Formula != null ? c.Value : s == "" ? null : v;
			});
		}

		private static readonly Regex s_rxA1 = new Regex(@"(?<![\w.])(\$?)([A-Za-z]{1,3})(\$?)(\d+)(?![\w(])");
		private static readonly Regex s_rxR1C1 = new Regex(@"(?<![\w.])R(\[-?\d+\]|\d+)?C(\[-?\d+\]|\d+)?(?![\w(])");

		internal static string ToR1C1(string sFormula, System.Drawing.Point pt) => s_rxA1.Replace(sFormula, m =>
		{
			int iRow = int.Parse(m.Groups[4].Value), iCol = ColumnNumber(m.Groups[2].Value);
			return "R" + (m.Groups[3].Value != "" ? iRow.ToString() : iRow == pt.Y ? "" : $"[{iRow - pt.Y}]")
				+ "C" + (m.Groups[1].Value != "" ? iCol.ToString() : iCol == pt.X ? "" : $"[{iCol - pt.X}]");
		});

		internal static string ToA1(string sFormula, System.Drawing.Point pt) => s_rxR1C1.Replace(sFormula, m =>
		{
			string Part(string s, int iBase, out bool bAbs) => (bAbs = s != "" && s[0] != '[') ? s : (iBase + (s == "" ? 0 : int.Parse(s.Trim('[', ']')))).ToString();
			string sRow = Part(m.Groups[1].Value, pt.Y, out bool bRowAbs), sCol = Part(m.Groups[2].Value, pt.X, out bool bColAbs);
			return (bColAbs ? "$" : "") + ColumnName(int.Parse(sCol)) + (bRowAbs ? "$" : "") + sRow;
		});

		/// <summary>
		/// Same as get_Address here; Excel gives the address in the user's language.
		/// </summary>
		public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
			=> get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

		public dynamic Name { set => (Worksheet.Book?.Names ?? Worksheet.Names).Add(Convert.ToString(value), this); }

		public void Activate() => Select();
		/// <summary>
		/// Does nothing here; Excel recalculates the formulas of the range.
		/// </summary>
		public void Calculate() { }

		/// <summary>The indexed properties Offset[RowOffset, ColumnOffset] and Resize[RowSize, ColumnSize].</summary>
		public sealed class Shift
		{
			private readonly Func<int?, int?, Range> m_fnShift;

			internal Shift(Func<int?, int?, Range> fnShift) { m_fnShift = fnShift; }

			private static int? Arg(object o) => o == null || o == Type.Missing ? (int?)null : Convert.ToInt32(o);

			public Range this[object Row = null, object Column = null] => m_fnShift(Arg(Row), Arg(Column));
		}

		public Shift Offset => new Shift((r, c) => new Range(Worksheet, new Rectangle(First.X + (c ?? 0), First.Y + (r ?? 0), First.Width, First.Height)));
		public Shift Resize => new Shift((r, c) => new Range(Worksheet, new Rectangle(First.X, First.Y, c ?? First.Width, r ?? First.Height)));

		public Range MergeArea => new Range(Worksheet, (Worksheet.GetCell(Row, Column) ?? Cell.Default).MergeArea ?? new Rectangle(Column, Row, 1, 1));

		/// <summary>
		/// Across is ignored, so each area becomes one merged block, and the cells other than the
		/// top-left keep their values. In Excel, Across true merges each row on its own, and
		/// merging keeps only the top-left value.
		/// </summary>
		public void Merge(object Across = null) => m_arAreas.ForEach(rc => new Range(Worksheet, rc).SetFormat(c => c.MergeArea = rc));

		public void ClearFormats() => ExistingCells().ForEach(kv => Worksheet.m_mapCells[kv.Key] = new Cell { Value = kv.Value.Value, Formula = kv.Value.Formula, Comment = kv.Value.Comment });

		public Range SpecialCells(XlCellType Type, object Value = null)
		{
			if (Type == XlCellType.xlCellTypeLastCell)
			{
				return Worksheet.LastCell;
			}
			// Any type other than formulas and comments selects the cells with validation, and
			// Value is ignored. Excel has more cell types and filters formulas and constants by
			// Value.
			List<Rectangle> arAreas = (CellCount == 1 ? Worksheet.UsedRange : this).ExistingCells().Where(kv => Type == XlCellType.xlCellTypeFormulas ? kv.Value.Formula != null
				: Type == XlCellType.xlCellTypeComments ? kv.Value.Comment != null : kv.Value.ValidationRule != null)
				.OrderBy(kv => kv.Key.Y).ThenBy(kv => kv.Key.X).Select(kv => new Rectangle(kv.Key, new Size(1, 1))).ToList();
			if (arAreas.Count == 0)
			{
				throw new COMException("No cells were found.");
			}
			return new Range(Worksheet, arAreas);
		}

		public dynamic Copy(object Destination = null)
		{
			if (Destination is Range oDestination)
			{
				CopyCells(this, oDestination, XlPasteType.xlPasteAll);
			}
			else
			{
				Application.m_oClipboard = this;
			}
			return true;
		}

		/// <summary>
		/// Operation, SkipBlanks and Transpose are ignored here; Excel applies them.
		/// </summary>
		public dynamic PasteSpecial(object Paste = null, object Operation = null, object SkipBlanks = null, object Transpose = null)
		{
			if (Application.m_oClipboard is Range oSource)
			{
				CopyCells(oSource, this, Paste is XlPasteType e ? e : XlPasteType.xlPasteAll);
			}
			return true;
		}

		/// <summary>
		/// Type is ignored and the source block is only repeated; Excel's default fill can extend a
		/// series, so 1 and 2 continue as 3 and 4.
		/// </summary>
		public dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
		{
			Rectangle rc = First;
			Dictionary<System.Drawing.Point, Cell> mapSource = new Range(Worksheet, rc).ExistingCells().ToDictionary(kv => kv.Key, kv => kv.Value.Clone());
			foreach (System.Drawing.Point p in Destination.CellPoints().ToList())
			{
				System.Drawing.Point ptFrom = new System.Drawing.Point(rc.X + ((p.X - rc.X) % rc.Width + rc.Width) % rc.Width, rc.Y + ((p.Y - rc.Y) % rc.Height + rc.Height) % rc.Height);
				CopyCell(mapSource.TryGetValue(ptFrom, out Cell oCell) ? oCell : new Cell(), ptFrom, Destination.Worksheet, p, XlPasteType.xlPasteAll);
			}
			return true;
		}

		internal static void CopyCells(Range oSource, Range oDestination, XlPasteType eType)
		{
			Rectangle rcSource = oSource.First, rcDest = oDestination.First;
			List<KeyValuePair<System.Drawing.Point, Cell>> arSource = new Range(oSource.Worksheet, rcSource).ExistingCells().Select(kv => new KeyValuePair<System.Drawing.Point, Cell>(kv.Key, kv.Value.Clone())).ToList();
			if (eType == XlPasteType.xlPasteAll && (oSource.Worksheet != oDestination.Worksheet || rcSource.Location != rcDest.Location))
			{
				new Range(oDestination.Worksheet, new Rectangle(rcDest.Location, rcSource.Size)).Clear();
			}
			foreach (var kv in arSource)
			{
				CopyCell(kv.Value, kv.Key, oDestination.Worksheet, new System.Drawing.Point(kv.Key.X - rcSource.X + rcDest.X, kv.Key.Y - rcSource.Y + rcDest.Y), eType);
			}
		}

		private static void CopyCell(Cell oSource, System.Drawing.Point ptFrom, Worksheet oTo, System.Drawing.Point ptTo, XlPasteType eType)
		{
			Cell oOld = oTo.GetCell(ptTo.Y, ptTo.X) ?? new Cell(), oNew = (eType == XlPasteType.xlPasteValues ? oOld : oSource).Clone();
			if (eType == XlPasteType.xlPasteFormats)
			{
				oNew.Value = oOld.Value;
				oNew.Formula = oOld.Formula;
				oNew.Comment = oOld.Comment;
			}
			else
			{
				oNew.Value = oSource.Value;
				oNew.Formula = eType == XlPasteType.xlPasteValues || oSource.Formula == null ? null : ToA1(ToR1C1(oSource.Formula, ptFrom), ptTo);
			}
			oTo.m_mapCells[ptTo] = oNew;
		}

		private long CellCount => m_arAreas.Sum(rc => (long)rc.Width * rc.Height);

		private bool IsColumns => m_eKind == Kind.Columns || m_eKind == Kind.Cells && First.Height == Worksheet.MaxRows && First.Width < Worksheet.MaxColumns;

		private List<Line> Lines(bool bColumns) => m_arAreas.SelectMany(rc => bColumns ? Enumerable.Range(rc.X, rc.Width) : Enumerable.Range(rc.Y, rc.Height))
			.Distinct().Select(i => Worksheet.GetLine(bColumns, i, true)).ToList();

		private dynamic SizeOf(bool bColumns, Func<double, double> fnConvert)
		{
			int iFrom = bColumns ? First.X : First.Y, iTo = bColumns ? First.Right : First.Bottom;
			List<double> arSizes = Worksheet.m_aLines[bColumns ? 1 : 0].Keys.Where(i => i >= iFrom && i < iTo).Select(i => Worksheet.LinePoints(bColumns, i)).ToList();
			arSizes.AddRange(Enumerable.Repeat(bColumns ? Worksheet.DefaultColumnPoints : Worksheet.DefaultRowPoints, arSizes.Count < iTo - iFrom ? 1 : 0));
			return arSizes.Distinct().Count() == 1 ? fnConvert(arSizes[0]) : (object)DBNull.Value;
		}

		private static double ColumnPoints(double dChars) => dChars <= 0 ? 0 : Math.Round(dChars * 7 + 5) * 0.75;
		private static double ColumnChars(double dPoints) => dPoints <= 0 ? 0 : Math.Round((dPoints / 0.75 - 5) / 7, 2);

		public dynamic ColumnWidth
		{
			get => SizeOf(true, ColumnChars);
			set => EntireColumn.Lines(true).ForEach(l => l.Size = ColumnPoints(Convert.ToDouble((object)value)));
		}

		public dynamic RowHeight
		{
			get => SizeOf(false, d => d);
			set => EntireRow.Lines(false).ForEach(l => l.Size = Convert.ToDouble((object)value));
		}

		public dynamic Left => Worksheet.LinesPoints(true, 1, First.X);
		public dynamic Top => Worksheet.LinesPoints(false, 1, First.Y);
		public dynamic Width => Worksheet.LinesPoints(true, First.X, First.Right);
		public dynamic Height => Worksheet.LinesPoints(false, First.Y, First.Bottom);

		private Line FirstLine => Worksheet.GetLine(IsColumns, IsColumns ? Column : Row) ?? new Line();

		public dynamic Hidden { get => FirstLine.Hidden; set => Lines(IsColumns).ForEach(l => l.Hidden = Convert.ToBoolean((object)value)); }
		public dynamic OutlineLevel { get => FirstLine.OutlineLevel; set => Lines(IsColumns).ForEach(l => l.OutlineLevel = Convert.ToInt32((object)value)); }
		public dynamic ShowDetail { get => FirstLine.ShowDetail; set => Lines(IsColumns).ForEach(l => l.ShowDetail = Convert.ToBoolean((object)value)); }

		public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
		{
			Lines(IsColumns).ForEach(l => l.OutlineLevel = Math.Min(l.OutlineLevel + 1, 8));
			return true;
		}

		public dynamic Ungroup(object Start = null, object End = null, object By = null, object Periods = null)
		{
			List<Line> arLines = Lines(IsColumns);
			if (arLines.Any(l => l.OutlineLevel <= 1))
			{
				throw new COMException("Cannot ungroup: the range is not grouped.");
			}
			arLines.ForEach(l => l.OutlineLevel--);
			return true;
		}

		public dynamic ClearOutline()
		{
			for (int i = 0; i < 2; i++)
			{
				int iFrom = i == 1 ? First.X : First.Y, iTo = i == 1 ? First.Right : First.Bottom;
				Worksheet.m_aLines[i].Where(kv => kv.Key >= iFrom && kv.Key < iTo).ToList().ForEach(kv => kv.Value.OutlineLevel = 1);
			}
			return true;
		}

		/// <summary>
		/// A column gets the longest line's character count plus one, and a row gets 15 points per
		/// line of text. Excel measures the text in each cell's font.
		/// </summary>
		public dynamic AutoFit()
		{
			bool bColumns = IsColumns;
			foreach (var group in ExistingCells().Where(kv => !kv.Value.IsEmpty).GroupBy(kv => bColumns ? kv.Key.X : kv.Key.Y))
			{
				List<string> arTexts = group.Select(kv => Convert.ToString(kv.Value.Value) ?? "").ToList();
				Worksheet.GetLine(bColumns, group.Key, true).Size = bColumns
					? ColumnPoints(arTexts.Max(s => s.Split('\n').Max(l => l.Length)) + 1)
					: Worksheet.DefaultRowPoints * arTexts.Max(s => s.Split('\n').Length);
			}
			return true;
		}

		/// <summary>
		/// The XML form writes one Style per cell, with the Cell fields as attributes and a Borders
		/// list. This is a layout of this stub, not Excel's SpreadsheetML, and set_Value reads only
		/// this layout back.
		/// </summary>
		public dynamic get_Value(object RangeValueDataType = null)
		{
			if (!(RangeValueDataType is XlRangeValueDataType e) || e != XlRangeValueDataType.xlRangeValueXMLSpreadsheet)
			{
				return Value2;
			}
			XElement xStyles = new XElement(s_ns + "Styles"), xTable = new XElement(s_ns + "Table");
			for (int r = First.Y; r < First.Bottom; r++)
			{
				XElement xRow = new XElement(s_ns + "Row");
				for (int c = First.X; c < First.Right; c++)
				{
					Cell oCell = Worksheet.GetCell(r, c) ?? Cell.Default;
					string sID = "s" + (xStyles.Elements().Count() + 1);
					xStyles.Add(new XElement(s_ns + "Style", new XAttribute(s_ns + "ID", sID), s_aoFormatFields.Select(f => new XAttribute(s_ns + f.Name, Convert.ToString(f.GetValue(oCell)))),
						new XAttribute(s_ns + "Borders", string.Join(";", oCell.Borders.Select(kv => $"{(int)kv.Key},{kv.Value.LineStyle},{kv.Value.Weight},{kv.Value.Color}")))));
					xRow.Add(new XElement(s_ns + "Cell", new XAttribute(s_ns + "StyleID", sID),
						oCell.Formula == null ? null : new XAttribute(s_ns + "Formula", oCell.Formula),
						oCell.Value == null ? null : new XElement(s_ns + "Data", new XAttribute(s_ns + "Type", oCell.Value is double ? "Number" : oCell.Value is bool ? "Boolean" : "String"), Convert.ToString(oCell.Value))));
				}
				xTable.Add(xRow);
			}
			return new XElement(s_ns + "Workbook", xStyles, new XElement(s_ns + "Worksheet", new XAttribute(s_ns + "Name", Worksheet.Name), xTable)).ToString();
		}

		public void set_Value(object RangeValueDataType = null, object value = null)
		{
			if (!(RangeValueDataType is XlRangeValueDataType e) || e != XlRangeValueDataType.xlRangeValueXMLSpreadsheet)
			{
				Value2 = value;
				return;
			}
			XDocument xDoc = XDocument.Parse(Convert.ToString(value));
			Dictionary<string, XElement> mapStyles = xDoc.Descendants(s_ns + "Style").ToDictionary(x => x.Attribute(s_ns + "ID").Value);
			int r = First.Y;
			foreach (XElement xRow in xDoc.Descendants(s_ns + "Row"))
			{
				int c = First.X;
				foreach (XElement xCell in xRow.Elements(s_ns + "Cell"))
				{
					Cell oCell = new Cell { Formula = (string)xCell.Attribute(s_ns + "Formula") };
					XElement xData = xCell.Element(s_ns + "Data"), xStyle = mapStyles.TryGetValue((string)xCell.Attribute(s_ns + "StyleID") ?? "", out XElement x) ? x : null;
					string sType = (string)xData?.Attribute(s_ns + "Type");
					oCell.Value = xData == null ? null : sType == "Number" ? double.Parse(xData.Value) : sType == "Boolean" ? bool.Parse(xData.Value) : (object)xData.Value;
					foreach (var f in xStyle == null ? new System.Reflection.FieldInfo[0] : s_aoFormatFields)
					{
						string s = (string)xStyle.Attribute(s_ns + f.Name);
						Type t = Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType;
						f.SetValue(oCell, string.IsNullOrEmpty(s) ? f.GetValue(Cell.Default) : t == typeof(object) ? s : Convert.ChangeType(s, t));
					}
					foreach (string[] asEdge in ((string)xStyle?.Attribute(s_ns + "Borders") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(',')))
					{
						oCell.Borders[(XlBordersIndex)int.Parse(asEdge[0])] = new Cell.Edge { LineStyle = int.Parse(asEdge[1]), Weight = int.Parse(asEdge[2]), Color = double.Parse(asEdge[3]) };
					}
					oCell.Comment = Worksheet.GetCell(r, c)?.Comment;
					Worksheet.m_mapCells[new System.Drawing.Point(c++, r)] = oCell;
				}
				r++;
			}
		}

		private static readonly XNamespace s_ns = "urn:schemas-microsoft-com:office:spreadsheet";
		private static readonly System.Reflection.FieldInfo[] s_aoFormatFields = typeof(Cell).GetFields().Where(f => f.FieldType.IsValueType || f.FieldType == typeof(string))
			.Where(f => f.Name != nameof(Cell.Formula) && f.Name != nameof(Cell.Comment) && f.Name != nameof(Cell.MergeArea)).Concat(new[] { typeof(Cell).GetField(nameof(Cell.NumberFormat)) }).ToArray();
	}
}
