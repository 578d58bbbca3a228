/*
 * Plain data holders for chart series: per-point fill and line colors with their transparencies,
 * and each series' index, points and the grid rectangles of its name, labels and values.
 */
using ExcelShared.RangeProcessor;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace ZenroRa.ReportDesignApi
{
    public class ChartSeriesPointProps
    {
        public int m_rgbFormatFillForecolor;
        public float m_iFormatFillTransparency;
        public int m_rgbFormatLineForecolor;
        public float m_iFormatLineTransparency;

        public ChartSeriesPointProps()
        {
            // Both colors start at -1 and both transparencies at 0, so a point whose color was
            // never set carries -1.
            m_rgbFormatLineForecolor = -1;
            m_rgbFormatFillForecolor = -1;
        }
    }

    public class ChartSeriesProps
    {
        public long iIndex;
        public List<ChartSeriesPointProps> m_arPoints;
        public RectJS rcName;
        public List<RectJS> arLabels;
        public List<RectJS> arValues;
        public ChartSeriesProps()
        {
            m_arPoints = new List<ChartSeriesPointProps>();
        }
    }

    public class RectJS
    {
        /// <summary>
        /// Arguments come row first and start before end: new RectJS(2, 1, 5, 3) covers rows 2 to 5
        /// and columns 1 to 3.
        /// </summary>
        public RectJS(int iRowStartValue, int iColStartValue, int iRowEndValue, int iColEndValue)
        {
            iColStart = iColStartValue;
            iColEnd = iColEndValue;
            iRowStart = iRowStartValue;
            iRowEnd = iRowEndValue;
        }

        public int iColStart { get; set; }
        public int iRowStart { get; set; }
        public int iColEnd { get; set; }
        public int iRowEnd { get; set; }
    }
}
