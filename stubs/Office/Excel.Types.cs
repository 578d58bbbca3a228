// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): the formatting, chart,
// window and property types the add-in names. Only the members the project's code calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
	public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
	public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlLineStyleNone = -4142 }
	public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
	public enum XlFileFormat { xlExcel8 = 56, xlOpenXMLWorkbookMacroEnabled = 52, xlOpenXMLWorkbook = 51, xlExcel12 = 50 }

	public interface _Worksheet
	{
	}

	public interface _Chart
	{
	}

	public partial class Font
	{
	}

	public partial class Border
	{
	}

	public partial class Window
	{
	}

	public partial class Shape
	{
	}

	public partial class ChartObject
	{
	}

	public partial class Series
	{
	}

	public partial class Point
	{
	}

	public partial class ChartFormat
	{
	}

	public partial class Hyperlink
	{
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
