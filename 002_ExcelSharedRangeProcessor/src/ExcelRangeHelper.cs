using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;

using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelShared.RangeProcessor
{
	public class ExcelRangeHelper
	{
		#region // Познаю Эксель

		#region // Способ двадцать восьмой: работа с несколькими диапазонами

		public List<RangeRect> RangeRects
		{
			get { return m_arRangeRects; }
		}
		private List<RangeRect> m_arRangeRects = null;

		private List<string> m_ar255ChunkRangeStrings = null;	// Ренджи в диапазоне 30'ого объекта (28 true-ренджей) по 255 символов. Формат A1.
		private const int m_iMaxUnionParamCountMinusOne = 29;	// Ренджей в диапазоне 30'ого объекта.

		public ExcelRangeHelper()
		{
			m_arRangeRects = new List<RangeRect>();
			m_ar255ChunkRangeStrings = new List<string>();
		}

		/// <summary>
		///		Adds diapason by rectangle.
		/// </summary>
		/// 
		/// <param name="iRowStart">Початкова строчка</param>
		/// <param name="iColStart">Початковий стовбик</param>
		/// <param name="iRowEnd">Кінцева строчка</param>
		/// <param name="iColEnd">Кінцевий стовбик</param>
		public void AddRange(int iRowStart, int iColStart, int iRowEnd, int iColEnd)
		{
			AddRange(new RangeRect(iRowStart, iColStart, iRowEnd, iColEnd));
		}

		/// <summary>
		///		Adds single diapason
		/// </summary>
		/// 
		/// <param name="iRow">Номер строки</param>
		/// <param name="iCol">Номер стовбика</param>
		public void AddRange(int iRow, int iCol)
		{
			AddRange(new RangeRect(iRow, iCol, iRow, iCol));
		}

		/// <summary>
		///		Adds diapason of any type: single, linear or rectangular
		/// </summary>
		/// 
		/// <param name="oRect">The rect.</param>
		public void AddRange(RangeRect oRect)
		{
			// Null or invalid rectangles are dropped silently. Duplicates are still added.
			if (oRect.IsNull() || !oRect.IsValid())
			{
				return; 
			}

			m_arRangeRects.Add(oRect);
		}

		public void AddRange(List<GridCell> arCells)
		{
			// Each cell becomes a one-cell rectangle. A null list throws.
			arCells.ForEach(oCell => AddRange(oCell.R, oCell.C, oCell.R, oCell.C));
		}

		/// <summary>
		///		Contains the specified diapason is present in the object.
		/// </summary>
		/// 
		/// <param name="oRect">The diapason.</param>
		/// 
		/// <returns>
		///		<see cref="true" /> or <see cref="false" />.
		/// </returns>
		public bool Contains(RangeRect oRect)
		{
			return m_arRangeRects.Contains(oRect);
		}

		/// <summary>
		///		Получает ренддж целиком.
		/// </summary>
		/// 
		/// <param name="oSheet">The sheet.</param>
		/// 
		/// <returns>
		///		<see cref="Range"/>.
		/// </returns>
		public Range GetEntireRange(Worksheet oSheet)
		{
			Range oEntireRange = null;
			StringBuilder s255Chunk = new StringBuilder();
			// Multi-area addresses passed through COM always use ',', whatever the locale list
			// separator is.
			string sSeparator = ",";

			foreach (RangeRect oRect in m_arRangeRects)
			{
				string sRange = oRect.GetA1();
				// Worksheet range addresses are limited to 255 characters. The current chunk is
				// flushed before adding this rectangle plus a separator would pass that limit.
				if (s255Chunk.Length + sRange.Length + sSeparator.Length > 255)
				{
					Append255ChunkToEntireRange(ref oEntireRange, ref s255Chunk, oSheet);
				}

				// A separator goes only between rectangles, never before the first one in a chunk.
				if ((s255Chunk).NotNull() && s255Chunk.Length > 0)
				{
					s255Chunk.Append(sSeparator);
				}

				s255Chunk.Append(sRange);
			}
			// The last partial chunk is flushed, then every queued chunk is unioned. Returns null
			// when no rectangles were added.
			Append255ChunkToEntireRange(ref oEntireRange, ref s255Chunk, oSheet);
			UnionChunkedRanges(ref oEntireRange, oSheet);

			return oEntireRange;
		}

		/// <summary>
		///		Получает легитимный ренддж целиком. Если диапазоны объединение прерывистое то прав./од. грани ренджа есть наибольшие / наименьшие значения из всех диапазонов.
		/// </summary>
		/// 
		/// <returns></returns>
		public Range GetContiniousRange(Worksheet oSheet)
		{
			if (m_arRangeRects.Count == 0)
			{
				return null;
			}

			// Starts at int.MaxValue for the minimums and 0 for the maximums, so the first
			// rectangle always replaces them.
			RangeRect oRect = new RangeRect(int.MaxValue, int.MaxValue, 0, 0);
			foreach (RangeRect oRectCurr in m_arRangeRects)
			{
				if (oRectCurr.m_iRowStart < oRect.m_iRowStart)
				{ oRect.m_iRowStart = oRectCurr.m_iRowStart; }

				if (oRectCurr.m_iRowEnd > oRect.m_iRowEnd)
				{ oRect.m_iRowEnd = oRectCurr.m_iRowEnd; }

				if (oRectCurr.m_iColStart < oRect.m_iColStart)
				{ oRect.m_iColStart = oRectCurr.m_iColStart; }

				if (oRectCurr.m_iColEnd > oRect.m_iColEnd)
				{ oRect.m_iColEnd = oRectCurr.m_iColEnd; }
			}

			return oSheet[oRect.GetA1()];
		}

		/// <summary>
		///		Получает диапазон листа, образованный присутствующей в листе информацией.
		/// </summary>
		/// 
		/// <param name="oSheet">The sheet.</param>
		/// 
		/// <returns>
		///		<see cref="Range"/>.
		/// </returns>
		public static Range GetTrueUsedRange(Worksheet oSheet, bool bAlignWithA1 = true)
		{
			Range oRange = oSheet.UsedRange;
			// Searching backwards for "*" from the first cell wraps to the last non-empty cell. By
			// columns this gives the rightmost column, by rows the bottom row. Formulas count even
			// when they show nothing.
			var c1 = FindLastValue(oRange, XlSearchOrder.xlByColumns);
			var r1 = FindLastValue(oRange, XlSearchOrder.xlByRows);
			// When the sheet has no values, Find returns null and UsedRange is kept as reported,
			// formatted cells included.
			if (null != c1 && null != r1)
			{
				oRange = oSheet.Range[oRange[1], oSheet.Cells[r1.Row, c1.Column]];
			}
			if(bAlignWithA1)
			{
				// The corner is the range's own bottom-right cell, so the range is widened to start at A1.
				// Example: with the data range at C3:D4, the result is A1:D4.
				oRange = oSheet.Range[oSheet.Cells[1, 1], oRange.Cells[oRange.Rows.Count, oRange.Columns.Count]];
			}
			return oRange;
		}

		/// <summary>
		///		Получает сформированный относительно первой ячейки листа [A1] используемый диапазон листа.
		/// </summary>
		/// 
		/// <param name="oSheet">The sheet.</param>
		/// 
		/// <returns>
		///		<see cref="Range"/>.
		/// </returns>
		public static Range GetExcelUsedRangeAlignedWithA1(Worksheet oSheet)
		{
			// Same corner arithmetic as above: the used range's row and column counts, counted
			// from A1.
			Range oRange = oSheet.UsedRange;
			oRange = oSheet.Range[oSheet.Cells[1, 1], oRange.Cells[oRange.Rows.Count, oRange.Columns.Count]];
			return oRange;
		}

		/// <summary>
		///		Searches for the last value in the specified range.
		/// </summary>
		/// 
		/// <param name="oRange">The range.</param>
		/// <param name="eSearchOrder">The search order.</param>
		/// 
		/// <returns>
		///		<see cref="Range"/>.
		/// </returns>
		private static Range FindLastValue(Range oRange, XlSearchOrder eSearchOrder)
		{
			return oRange
				.Find("*", oRange[1], XlFindLookIn.xlFormulas, XlLookAt.xlPart, eSearchOrder, XlSearchDirection.xlPrevious, false, false);
		}

		#endregion Способ двадцать восьмой: работа с несколькими диапазонами

		/// <summary>
		///		Получает текст диапазона по прямоугольнику.
		/// </summary>
		/// 
		/// <param name="rcRect">The rc rect.</param>
		/// 
		/// <returns>
		///		<see cref="string"/>.
		/// </returns>
		public static string getRange(Rectangle rcRect)
		{
			// Rectangle X is the column and Y is the row, so the arguments are swapped into
			// row-first order here.
			return getRange(rcRect.Y, rcRect.X, rcRect.Height, rcRect.Width);
		}

		/// <summary>
		///		Получает текст диапазона по растояниям и размерам.
		/// </summary>
		/// 
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="rowCount">The row count.</param>
		/// <param name="colCount">The col count.</param>
		/// 
		/// <returns>
		///		<see cref="string"/>.
		/// </returns>
		public static string getRange(int row, int column, int rowCount, int colCount)
		{
			// Counts become inclusive end indexes. Example: row 2, column 3, 4 rows, 2 columns
			// gives rows 2–5 and columns 3–4.
			return (new RangeRect(row, column, row + rowCount - 1, column + colCount - 1)).GetA1();
		}

		/// <summary>
		///		Получает Excel ренндж по прямоугольнику.
		/// </summary>
		/// 
		/// <param name="oSheet">The sheet.</param>
		/// <param name="rcRange">The rc range.</param>
		/// 
		/// <returns>
		///		<see cref="Range"/>.
		/// </returns>
		public static Range Rectangle2Range(Worksheet oSheet, Rectangle rcRange)
		{
			// An empty rectangle gives null, not a zero-size range.
			if (rcRange.IsEmpty)
				return null;

			return oSheet[getRange(rcRange.Y, rcRange.X, rcRange.Height, rcRange.Width)];
		}
		
		/// <summary>
		///		Получает прямоугольник по Excel ренддж.
		/// </summary>
		/// 
		/// <param name="oRange">The range.</param>
		/// 
		/// <returns>
		///		<see cref="Rectangle"/>.
		/// </returns>
		public static Rectangle Range2Rectangle(Range oRange)
		{
			if (oRange == null)
				return Rectangle.Empty;

			// Only the top-left and size of the first area are read. Pass single areas, as
			// Range2Areas does.
			return new Rectangle(oRange.Column, oRange.Row, oRange.Columns.Count, oRange.Rows.Count);
		}		
		
		/// <summary>
		///		Получает список ячеек GridLib из Excel-диапазона
		/// </summary>
		/// 
		/// <param name="oExcelRange">The Excel range.</param>
		/// 
		/// <returns>
		///		<see cref="List{GridCell}"/>.
		/// </returns>
		public static List<GridCell> Range2List(Range oExcelRange)
		{
			List<GridCell> arGridCells = new List<GridCell>();

			if (oExcelRange != null)
			{
				foreach (Range oRange in oExcelRange.Areas)
				{
					foreach (Range oCell in oRange.Cells)
					{
						GridCell oGridCell = new GridCell();

						oGridCell.R = oCell.Row;
						oGridCell.C = oCell.Column;
						// Empty cells stay in the list with Value unset.
						if (oCell.Value2 != null)
						{
							oGridCell.Value = oCell.Value2.ToString();
						}

						arGridCells.Add(oGridCell);
					}
				}
			}
			return arGridCells;
		}

		/// <summary>
		///		Получает диапазоны для каждой из областей Excel-диапазона
		/// </summary>
		/// 
		/// <param name="oExcelRange">The Excel range.</param>
		/// 
		/// <returns>
		///		<see cref="List{Rectangle}"/>.
		/// </returns>
		public static List<Rectangle> Range2Areas(Range oExcelRange)
		{
			List<Rectangle> arRects = new List<Rectangle>();
			// A null range throws here, unlike Range2List.
			foreach (Range oRange in oExcelRange.Areas)
			{
				arRects.Add(Range2Rectangle(oRange));
			}
			return arRects;
		}		
		#endregion

		#region // В процессе.

		/// <summary>
		///		Converts Excel row and column numbers to Excel 'A1' notation.
		/// </summary>
		/// 
		/// <param name="iRow">The row number.</param>
		/// <param name="iCol">The column number.</param>
		/// 
		/// <returns>
		///		<see cref="string" />.
		/// </returns>
		public static string ConvertExcelRowColumnNumbersToA1(int iRow, int iCol)
		{
			return string.Format($"{ConvertExcelColumnNumberToAA(iCol)}{iRow}");
		}

		/// <summary>
		/// Converts Excel column number to Excel 'A' notation.
		/// </summary>
		/// 
		/// <param name="iColumnNumber">The column number.</param>
		/// 
		/// <returns>
		///		<see cref="string" />.
		/// </returns>
		public static string ConvertExcelColumnNumberToAA(int iColumnNumber)
		{
			int iColNumb = iColumnNumber, iMod = 0;
			string sR1C1 = string.Empty;

			// Zero or negative column numbers give an empty string.
			while (iColNumb > 0)
			{
				// Column letters are bijective base 26 with no zero digit, so each step shifts by
				// 1. Example: 28 gives mod 1, so "B", then (28-1)/26=1 gives "A", so "AB".
				iMod = (iColNumb - 1) % 26;
				sR1C1 = System.Convert.ToChar(65 + iMod) + sR1C1;             
				iColNumb = (iColNumb - iMod) / 26;
			}
			return sR1C1;
		}

		/// <summary>
		/// Moves the current chunk text into the queue and empties the builder. An empty builder
		/// adds nothing.
		/// </summary>
		private void Append255ChunkToEntireRange(ref Range oEntireRange, ref StringBuilder s255Chunk, Worksheet oSheet)
		{
			// At 29 queued chunks, the queue is first folded into the entire range. The range then
			// takes slot 0 of the next Union, which leaves 29 slots for chunks.
			if (m_ar255ChunkRangeStrings.Count == m_iMaxUnionParamCountMinusOne)
			{
				UnionChunkedRanges(ref oEntireRange, oSheet);
			}
			if ((s255Chunk).NotNull() && s255Chunk.Length > 0)
			{
				m_ar255ChunkRangeStrings.Add(s255Chunk.ToString());
				s255Chunk.Clear();
			}
		}

		/// <summary>
		/// Resolves each queued A1 string to a Range, clears the queue, and unions them into the
		/// entire range.
		/// </summary>
		private void UnionChunkedRanges(ref Range oEntireRange, Worksheet oSheet)
		{
			if (m_ar255ChunkRangeStrings.Count > 0)
			{
				List<Range> arRanges = new List<Range>();
				foreach (string sRange in m_ar255ChunkRangeStrings)
				{
					arRanges.Add(oSheet[sRange]);
				}
				m_ar255ChunkRangeStrings.Clear();

				// Union needs at least two ranges. A single first chunk is paired with its own
				// first cell, so the result is the same area.
				if (oEntireRange == null && arRanges.Count == 1)
				{
					arRanges.Add(arRanges[0][1] as Range);
				}

				// Excel's Union takes at most 30 arguments, so every slot starts as Type.Missing
				// and the trailing ones stay unused.
				object[] aoRanges = new object[30];
				for (int i = 0, j = 0; i < 30; i++)
				{
					aoRanges[i] = Type.Missing;
					// Once a union has been built, it goes first and j shifts the queued chunks
					// one slot right. This keeps the total at or under 30.
					if (i == 0 && !oEntireRange.IsNull())
					{
						aoRanges[i] = oEntireRange;
						j = 1;
					}
					else
					{
						int iRangeIndex = i - j;
						if (iRangeIndex < arRanges.Count)
						{ aoRanges[i] = arRanges[iRangeIndex]; }
					}
				}
				oEntireRange = oSheet.Application.Union(aoRanges[0] as Range, aoRanges[1] as Range, aoRanges[2], aoRanges[3], aoRanges[4], aoRanges[5], aoRanges[6], aoRanges[7], aoRanges[8], aoRanges[9], aoRanges[10], aoRanges[11], aoRanges[12], aoRanges[13], aoRanges[14], aoRanges[15], aoRanges[16], aoRanges[17], aoRanges[18], aoRanges[19], aoRanges[20], aoRanges[21], aoRanges[22], aoRanges[23], aoRanges[24], aoRanges[25], aoRanges[26], aoRanges[27], aoRanges[28], aoRanges[29]);

			}
		}
		#endregion // В процессе.
	}
}
