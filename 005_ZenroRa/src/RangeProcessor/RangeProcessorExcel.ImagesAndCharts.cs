using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvoNor;
using ZenroRa.ReportDesignApi;

namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        private static void UpdateImage(Excel.Worksheet excelSheet, ExcelRangeObject rangeObject)
        {
            try
            {
                // All three saved values are required; without any one of them nothing is pasted.
                if (!rangeObject.m_mapSupplementalInfo.ContainsKey("imageBytes")
                    || !rangeObject.m_mapSupplementalInfo.ContainsKey("imageTop")
                    || !rangeObject.m_mapSupplementalInfo.ContainsKey("imageLeft"))
                    return;
                byte[] imageBytes = Convert.FromBase64String((string)rangeObject.m_mapSupplementalInfo["imageBytes"]);
                System.Drawing.Image i = System.Drawing.Image.FromStream(new System.IO.MemoryStream(imageBytes));
                // The user's selection is captured before pasting so it can be restored once the
                // picture has been placed.
                dynamic oldSelection = excelSheet.Application.Selection;
                // The paste is tried at most ten times because the clipboard can be held by
                // another process; a failed attempt is logged and retried, and after ten failures
                // the code goes on with whatever is selected.
                for (int n = 0; n < 10; ++n)
                {
                    try
                    {
                        Clipboard.SetDataObject(i, false);


                        excelSheet.Paste(Type.Missing, i);
                        Clipboard.Clear();
                        break;
                    }
                    catch (Exception e2)
                    {
                        Logger.Log(e2);
                    }
                }
                // A successful paste leaves the new picture selected, so it is read back from the
                // selection; if the selection is anything else, the cast yields null and the
                // position is not applied.
                Excel.Picture picture = excelSheet.Application.Selection as Excel.Picture;
                if (!picture.IsNull())
                {
                    double orgImageTop = Convert.ToDouble(rangeObject.m_mapSupplementalInfo["imageTop"]);
                    double orgImageLeft = Convert.ToDouble(rangeObject.m_mapSupplementalInfo["imageLeft"]);
                    picture.Left = orgImageLeft;
                    picture.Top = orgImageTop;
                }

                if (oldSelection != null)
                    oldSelection.Select();
            }
            catch (Exception e) { UserNotification.ShowMessage(e); }
        }

        private static void UpdateChart(Excel.Worksheet excelSheet, ExcelRangeObject rangeObject)
        {
            try
            {
                Excel.XlChartType chartType = Excel.XlChartType.xl3DLine;
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartType"))
                    chartType = (Excel.XlChartType)Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartType"]);
                else
                {
                    // Without a saved chart type, Values[0] picks a type; any value other than Bar
                    // or Pie keeps the 3D line default.
                    switch (rangeObject.Values[0])
                    {
                        case "Bar":
                            chartType = Excel.XlChartType.xl3DBarStacked;
                            break;
                        case "Pie":
                            chartType = Excel.XlChartType.xl3DPie;
                            break;
                    }
                }

                bool bChartStyleSpecified = false;
                int iChartStyle = 0;
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartStyle"))
                {
                    iChartStyle = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartStyle"]);
                    bChartStyleSpecified = true;
                }
                bool bChartColorSpecified = false;
                int iChartColor = 0;
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartColor"))
                {
                    iChartColor = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartColor"]);
                    bChartColorSpecified = true;
                }
                Excel.XlRowCol enPlotBy = Excel.XlRowCol.xlColumns;
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartPlotBy"))
                    enPlotBy = (Excel.XlRowCol)Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartPlotBy"]);

                Excel.Shape theChart = null;
                try
                {
                    // If the chart cannot be added, nothing else is done and the error is only
                    // logged.
                    theChart = excelSheet.Shapes.AddChart(chartType, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    if (theChart.IsNull())
                        return;
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    return;
                }
                Excel._Chart realChart = theChart.Chart;
                string sTitle = "";
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("title"))
                    sTitle = (string)rangeObject.m_mapSupplementalInfo["title"];
                realChart.HasLegend = true;
                if (bChartStyleSpecified)
                {
                    try
                    {
                        realChart.ChartStyle = iChartStyle;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
                if (bChartColorSpecified)
                {
                    try
                    {
                        // ChartColor is checked for first because the property is absent in some
                        // Excel versions.
                        if (NeonExtensions.COMPropertyExists(realChart, "ChartColor", true))
                            realChart.ChartColor = iChartColor;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
                //second rendering version of series change processing 2/4/2020
                long seriesPropertiesVersion = 1; // rendering version 1 threw an exception if the data range had changed. We try to eliminate that on newer versions of the designer.
                // The stored value is cast straight to long, so it must be boxed as a long; any
                // other numeric type throws here and the chart is abandoned through the outer
                // handler.
                if(rangeObject.m_mapSupplementalInfo.ContainsKey("seriesPropertiesVersion"))
                    seriesPropertiesVersion = (long)rangeObject.m_mapSupplementalInfo["seriesPropertiesVersion"];

                try
                {
                    //if the properties version is >= revision 2, we don't need to do anything here other than set the data range
                    //the series properties don't include the series name or the x-axis series individual values any longer.
                    if (seriesPropertiesVersion == 1)
                    { 
                        Excel.Range range = null;
                        if (rangeObject.StartRow > 0 && rangeObject.StartColumn > 0)
                        {
                            string chartDataRangeStart = getCellLabel(rangeObject.StartRow, rangeObject.StartColumn);
                            string chartDataRangeLast = getCellLabel(rangeObject.StartRow + rangeObject.RowCount - 1, rangeObject.StartColumn);
                            string chartDataRangeItemFirst = getCellLabel(rangeObject.StartRow, rangeObject.StartColumn + rangeObject.ColumnCount - 1);
                            string chartDataRangeItemlast = getCellLabel(rangeObject.StartRow + rangeObject.RowCount - 1, rangeObject.StartColumn + rangeObject.ColumnCount - 1);
                            range = excelSheet.Range[chartDataRangeStart, chartDataRangeItemlast];
                        }

                        // When the start row or column is not positive, range stays null and the
                        // chart keeps whatever data Excel chose on insertion.
                        if (!range.IsNull())
                            realChart.SetSourceData(range, (int)enPlotBy == 0 ? Type.Missing : (object)enPlotBy);

                    }
                }
                catch (Exception)
                {
                    // When the data range is invalid, the chart is selected so the user can see
                    // which one the message is about.
                    realChart.Select(Type.Missing);
                    UserNotification.ShowMessage(Properties.Resources.Chart_Data_Range_Is_Invalid);
                }

                //update the series properties
                Dictionary<string, ChartSeriesProps> mapSeriesProps = null;
                try
                {
                    // A missing or malformed seriesProperties entry is only logged; mapSeriesProps
                    // then stays null and UpdateSeries returns without doing anything.
                    JObject obj = (JObject)rangeObject.m_mapSupplementalInfo["seriesProperties"];
                    mapSeriesProps = obj.ToObject<Dictionary<string, ChartSeriesProps>>();
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
                // Existing series are updated in place only for version 1, where the data range
                // was set above; newer versions build every series from the saved properties.
                UpdateSeries(excelSheet, realChart, mapSeriesProps, seriesPropertiesVersion == 1);
                //update the chart title
                //its important to do this after the series processing because in Excel for Windows it seems that
                //the chart.ChartTitle becomes null if you call chart.SetSourceData (in series preprocessing);
                if (sTitle.Length > 0)
                {
                    // Turning the title off and on again recreates the title element before its
                    // text is set.
                    realChart.HasTitle = false; //this will add the chart title shape.
                    realChart.HasTitle = true;
                    realChart.ChartTitle.Text = sTitle;
                }
                else
                {
                    // An empty title removes any title Excel added by default.
                    if(realChart.HasTitle)
                        realChart.SetElement(Microsoft.Office.Core.MsoChartElementType.msoElementChartTitleNone);
                }
                //now we have to set the position and size of the chart
                string cellLocation = rangeObject.Values[2];
                // Values[2] holds the anchor cell address of the chart.
                Excel.Range rangeChart = excelSheet.Range[cellLocation, Type.Missing];
                //when saving and reloading the original chart position has to be cached because row/col sizes are not stored in the DB
                //(plus width&height for initial insert before the size was saved)
                //added left/top/width/height supplemental props: 9/30/2020
                string cellName = getCellLabel(rangeChart.Row, rangeChart.Column);
                // Both saved coordinates must be present; otherwise the chart is placed at the
                // top-left corner of its anchor cell.
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartLeft") 
                    && rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartTop"))
                {
                    theChart.Left = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartLeft"]);
                    theChart.Top = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartTop"]);
                }
                else
                {
                    // The cast goes through double first because the interop Top returns a boxed
                    // double, and unboxing straight to float would throw.
                    theChart.Top = (float)(double)excelSheet.Range[cellName, cellName].Top;
                    theChart.Left = (float)(double)excelSheet.Range[cellName, cellName].Left;
                }

                // These defaults are always overwritten below, either from the saved size or from
                // the cell-based estimate.
                int width = 300;
                int height = 150;
                // The saved size is used only when both height and width are present.
                if (rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartHeight")
                    && rangeObject.m_mapSupplementalInfo.ContainsKey("rangeChartWidth"))
                {
                    height = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartHeight"]);
                    width = Convert.ToInt32(rangeObject.m_mapSupplementalInfo["rangeChartWidth"]);
                }
                else
                {
                    float defaultColWidth = 18.0f;// the approximate default width of Excel columns
                    // ColumnWidth and RowHeight come back as DBNull when the cells in the range
                    // differ in size; the defaults are used then.
                    if (!ReferenceEquals(rangeChart.ColumnWidth, DBNull.Value))
                        defaultColWidth = (float)(double)rangeChart.ColumnWidth;
                    // Columns are about 5.5 points per width unit, so one column of 18 units gives
                    // (int)(1 * 18 * 5.5) = 99 points.
                    width = (int)(rangeChart.Columns.Count * defaultColWidth * 5.5);// the approximate number of points per column
                    float defaultRowHeight = 15.0f;
                    if (!ReferenceEquals(rangeChart.RowHeight, DBNull.Value))
                        defaultRowHeight = (float)(double)rangeChart.RowHeight;
                    // With the 15 point default, a range of 10 rows gives a height of 150 points.
                    height = (int)(rangeChart.Rows.Count * defaultRowHeight);
                }

                theChart.Width = width;
                theChart.Height = height;
                // Activating A1 moves focus off the new chart, which otherwise can keep the
                // dropdown formulas from being applied.
                excelSheet.Range["A1", "A1"].Activate(); //bugfix: after the new chart is inserted focus is changed to the chart and the dropdown formulas are sometimes not applied.
                //important: the name will be the same for new and updated charts so when we view the newly inserted chart
                //we know its the same chart as before regardless of what the name is later on. This fixes a win1709 problem replacing columns.
                NeonGlobals.chartName = theChart.Name;
                
            }
            catch (Exception e) { UserNotification.ShowMessage(e); }

        }
        /// <summary>
        /// bDataRangeSet chooses between updating the series Excel created from the data range and
        /// building new series from the saved properties.
        /// </summary>
        private static void UpdateSeries(Excel.Worksheet excelSheet, Excel._Chart chart1, Dictionary<string,ChartSeriesProps> mapSeriesProps, bool bDataRangeSet)
        {
            if (mapSeriesProps.IsNull())
                return;
            //if the data range is set normally (except for exceptional circumstances) we need to actually
            //process the existing series. if not, we need to generate the new series using the data on the server.
            
            if (bDataRangeSet)
            {
                //handle object types: ChartSeries
                foreach (Excel.Series isc in chart1.SeriesCollection(Type.Missing) as IEnumerable)
                {
                    // Series with no entry in the map are left untouched.
                    if (mapSeriesProps.ContainsKey(isc.Name))
                        UpdateSeriesPoints(mapSeriesProps[isc.Name], isc);
                }
                //end iteration for type: ChartSeries
            }
            else
            {
                // Clearing the chart area first avoids the too-many-data-labels exception on pie
                // charts when series are replaced.
                chart1.ChartArea.ClearContents(); 
                //Setting 'Clear contents of chart area' to TRUE is important because when replacing the series and you have
                //a pie chart with labels it will raise an exception about having too many
                //data labels for the number of series (after you delete the previous one).
                // NOTE: THIS IS ONLY THE CLEAN BUT THE SERIES HAVE TO BE CLEARED IN A SPECIFIC SET OF STEPS.
                foreach (ChartSeriesProps csp in mapSeriesProps.Values)
                {
                    // Every entry in the map adds a new series, so a duplicate entry yields a
                    // duplicate series.
                    Excel.Series isc = chart1.SeriesCollection(Type.Missing).NewSeries();
                    UpdateSeriesRanges(csp, isc, excelSheet);
                    UpdateSeriesPoints(csp, isc);

                }
            }
        }
    }
}
