// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): the formatting, chart,
// window and property types the add-in names. Only the members the project's code calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Only the four outer edges are here; Excel also has the inside and diagonal edges.
	/// </summary>
	public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
	public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
	public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlLineStyleNone = -4142 }
	public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
	public enum XlFileFormat { xlExcel8 = 56, xlOpenXMLWorkbookMacroEnabled = 52, xlOpenXMLWorkbook = 51, xlExcel12 = 50 }
	public enum XlCalculationInterruptKey { xlNoKey = 0, xlEscKey = 1, xlAnyKey = 2 }
	public enum XlCellType { xlCellTypeAllValidation = -4174, xlCellTypeComments = -4144, xlCellTypeFormulas = -4123, xlCellTypeLastCell = 11 }
	public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
	public enum Constants { xlNone = -4142 }
	public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
	public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignTop = -4160 }
	public enum XlUnderlineStyle { xlUnderlineStyleDouble = -4119, xlUnderlineStyleNone = -4142, xlUnderlineStyleSingle = 2 }
	public enum XlDVType { xlValidateInputOnly = 0, xlValidateList = 3 }
	public enum XlDVAlertStyle { xlValidAlertStop = 1, xlValidAlertWarning = 2, xlValidAlertInformation = 3 }
	public enum XlFormatConditionOperator { xlBetween = 1, xlEqual = 3 }
	public enum XlPasteType { xlPasteAll = -4104, xlPasteFormats = -4122, xlPasteValues = -4163 }
	public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
	public enum XlAutoFillType { xlFillDefault = 0 }
	public enum XlRangeValueDataType { xlRangeValueDefault = 10, xlRangeValueXMLSpreadsheet = 11 }
	public enum XlSheetVisibility { xlSheetHidden = 0, xlSheetVeryHidden = 2, xlSheetVisible = -1 }
	public enum XlSummaryRow { xlSummaryAbove = 0, xlSummaryBelow = 1 }
	public enum XlSummaryColumn { xlSummaryOnLeft = -4131, xlSummaryOnRight = -4152 }
	public enum XlPageBreak { xlPageBreakAutomatic = -4105, xlPageBreakManual = -4135, xlPageBreakNone = -4142 }
	public enum XlWindowView { xlNormalView = 1, xlPageBreakPreview = 2, xlPageLayoutView = 3 }
	public enum XlChartType
	{
		xlArea = 1, xlLine = 4, xlPie = 5, xlColumnClustered = 51, xlBarClustered = 57, xlBarStacked = 58, xlBarStacked100 = 59, xl3DBarStacked = 61,
		xlLineMarkers = 65, xlLineMarkersStacked = 66, xlPieOfPie = 68, xlPieExploded = 69, xl3DPieExploded = 70, xlBarOfPie = 71, xl3DLine = -4101, xl3DPie = -4102
	}
	public enum XlAxisType { xlCategory = 1, xlValue = 2 }
	public enum XlAxisGroup { xlPrimary = 1, xlSecondary = 2 }
	public enum XlLegendPosition { xlLegendPositionBottom = -4107, xlLegendPositionRight = -4152 }
	public enum XlMarkerStyle { xlMarkerStyleAutomatic = -4105, xlMarkerStyleCircle = 8 }
	public enum XlTickLabelPosition { xlTickLabelPositionLow = -4134, xlTickLabelPositionNextToAxis = 4 }
	public enum XlPictureAppearance { xlScreen = 1, xlPrinter = 2 }
	public enum XlCopyPictureFormat { xlBitmap = 2, xlPicture = -4147 }

	public interface _Worksheet
	{
		Range Cells { get; }
		RangeAccessor Range { get; }
	}

	public partial interface _Workbook
	{
		Windows Windows { get; }
	}

	/// <summary>A name and value kept on a sheet.</summary>
	public partial class CustomProperty
	{
		public string Name { get; set; }
		public dynamic Value { get; set; }
		internal CustomProperties m_oProperties;

		public void Delete() => m_oProperties.m_arProperties.Remove(this);
	}

	public partial class CustomProperties : IEnumerable
	{
		internal readonly List<CustomProperty> m_arProperties = new List<CustomProperty>();

		public int Count => m_arProperties.Count;
		public CustomProperty this[object oIndex] => oIndex is string s ? m_arProperties.First(p => p.Name == s) : m_arProperties[Convert.ToInt32(oIndex) - 1];

		public CustomProperty Add(string Name, object Value)
		{
			CustomProperty oProperty = new CustomProperty { Name = Name, Value = Value, m_oProperties = this };
			m_arProperties.Add(oProperty);
			return oProperty;
		}

		public IEnumerator GetEnumerator() => m_arProperties.GetEnumerator();
	}
}
