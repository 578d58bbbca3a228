/*
 * Checks the range helper against a new Excel sheet: collecting rectangles into one multi-area
 * range, joining many separate cells, the used range from A1 or from the first value, and
 * conversion of column numbers to letters.
 */
using ExcelShared.RangeProcessor;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace Tests
{
	public class ExcelRangeHelperTests
	{
		/// <summary>
		/// Starts a new Excel application on each call and returns the active sheet of a fresh
		/// workbook.
		/// </summary>
		private static Worksheet NewSheet()
		{
			return new Application().Workbooks.Add().ActiveSheet;
		}

		[Fact]
		public void EntireRangeHoldsEveryAddedRectangleAsAnArea()
		{
			Worksheet oSheet = NewSheet();
			ExcelRangeHelper oHelper = new ExcelRangeHelper();
			oHelper.AddRange(1, 1, 2, 2);
			oHelper.AddRange(5, 3);
			// Arguments are top row, left column, bottom row, right column: rows 4 to 6 and
			// columns 28 to 30 give $AB$4:$AD$6. The next rectangle has its bottom above its top
			// and is left out of the areas.
			oHelper.AddRange(new RangeRect(4, 28, 6, 30));
			oHelper.AddRange(new RangeRect(3, 3, 1, 1));	// invalid: dropped

			Range oRange = oHelper.GetEntireRange(oSheet);

			Assert.Equal(3, oRange.Areas.Count);
			Assert.Equal("$A$1:$B$2,$C$5,$AB$4:$AD$6", oRange.get_Address());
			Assert.Equal("$A$1:$AD$6", oHelper.GetContiniousRange(oSheet).get_Address());
		}

		[Fact]
		public void EntireRangeJoinsChunksPastTheAddressLimit()
		{
			Worksheet oSheet = NewSheet();
			ExcelRangeHelper oHelper = new ExcelRangeHelper();
			// Adds 500 cells in column A on the odd rows 1 to 999. No two are adjacent, so each
			// stays its own area, and the last area must be $A$999.
			for (int i = 1; i <= 1000; i += 2)
			{
				oHelper.AddRange(i, 1);
			}

			Range oRange = oHelper.GetEntireRange(oSheet);

			Assert.Equal(500, oRange.Count);
			Assert.Equal("$A$999", oRange.Areas[oRange.Areas.Count].get_Address());
		}

		[Fact]
		public void TrueUsedRangeEndsAtTheLastValue()
		{
			Worksheet oSheet = NewSheet();
			oSheet.Range["C3", "D4"].Value2 = 7;

			Assert.Equal("$A$1:$D$4", ExcelRangeHelper.GetTrueUsedRange(oSheet).get_Address());
			// With false, the range starts at the first used cell instead of A1.
			Assert.Equal("$C$3:$D$4", ExcelRangeHelper.GetTrueUsedRange(oSheet, false).get_Address());
		}

		[Fact]
		public void ColumnNumbersConvertToLetters()
		{
			Assert.Equal("Z", ExcelRangeHelper.ConvertExcelColumnNumberToAA(26));
			Assert.Equal("AZ", ExcelRangeHelper.ConvertExcelColumnNumberToAA(52));
			Assert.Equal("XFD", ExcelRangeHelper.ConvertExcelColumnNumberToAA(16384));
			Assert.Equal("B7", ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(7, 2));
		}
	}
}
