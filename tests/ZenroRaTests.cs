/*
 * Round-trip tests for the range processor. A data point written as a cell formula is parsed back,
 * and sheet bindings are written and read. A member typed into an ad hoc grid is read from the
 * sheet into the UI object.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using NorvoNor.UiApi;
using ExcelShared;
using Xunit;
using ZenroRa;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;

namespace Tests
{
	public class ZenroRaTests
	{
		[Fact]
		public void CellFormulaDecodesToTheDataPointWritten()
		{
			Range oCell = AddinSession.Get().ActiveSheet.Range["F2"];
			UiDataPoint oPoint = new UiDataPoint { model = "Sales" };
			oPoint.members["Account"] = "Revenue";
			oPoint.members["Period"] = "Q1";

			// The formula is read back as definition text, which FromNeonFormula parses into model
			// and members.
			RangeProcessorExcel.SetRangeNeonFormula(oCell, oPoint, "");
			UiDataPoint oRead = UiDataPoint.FromNeonFormula(RangeProcessorExcel.GetRangeNeonFormulaDefinition(oCell));

			Assert.StartsWith("=", (string)oCell.Formula);
			Assert.Equal("Sales", oRead.model);
			Assert.Equal(oPoint.members, oRead.members);
			Assert.Equal(UiDataPoint.Type.DataPoint, oRead.GetFormulaType());
		}

		[Fact]
		public void SheetBindingIsReadBackAfterEachWrite()
		{
			Workbook oBook = AddinSession.Get().Excel.ActiveWorkbook;
			// Only oSheet gets a binding, so oOther shows that an unbound sheet reads as null.
			Worksheet oSheet = oBook.Worksheets.Add(), oOther = oBook.Worksheets.Add();

			SetBinding(new WorksheetContent { m_eType = WorksheetContentTypes.Adhoc, m_oViewContent = new ViewContent { m_sViewName = "First" } }, oSheet);
			Assert.Equal("First", GetBinding<WorksheetContent>(oSheet).m_oViewContent.m_sViewName);
			// A second write replaces the first rather than adding to it.
			SetBinding(new WorksheetContent { m_eType = WorksheetContentTypes.Adhoc, m_oViewContent = new ViewContent { m_sViewName = "Second" } }, oSheet);
			Assert.Equal("Second", GetBinding<WorksheetContent>(oSheet).m_oViewContent.m_sViewName);
			Assert.Null(GetBinding<WorksheetContent>(oOther));
		}

		[Fact]
		public void GridReadFromTheSheetCarriesTheUsersMemberEdit()
		{
			AddinSession oSession = AddinSession.SignedIn();
			oSession.Click(Ribbon.RibbonIdAdhocAnalysis, true);
			ExcelRanges oRanges = NeonGlobals.analysisExcelRanges;
			ExcelRangeObject oRows = oRanges.Members.First(r => r.Type == "DYNAMIC_ROW");
			// The first cell of the row-member range in A1 form, e.g. row 5, column 2 gives B5.
			string sAddress = ExcelShared.RangeProcessor.ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(oRows.StartRow, oRows.StartColumn);

			oSession.Type(sAddress, "Expenses");
			// The sheet is read back into oRanges before converting, and the conversion fills a
			// clone rather than the global analysis object.
			RangeProcessorExcel.getGridRange(oRanges);
			ZenroRa.UiApi.UiObject oGrid = NeonGlobals.analysisObject.Clone();
			RangeProcessorUi.ExcelRangesToUiRanges(oGrid, oRanges);

			Assert.Equal("Expenses", oGrid.ranges.First(r => r.type == "DYNAMIC_ROW").values[0]);
		}
	}
}
