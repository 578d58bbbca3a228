/*
 * Runs a COM add-in that has the prog id "SpotlightXL" inside a chart's embedded data workbook,
 * either to refresh the chart's data or to paste data into it. Each method activates the chart's
 * ChartData, takes its Workbook, and finds the add-in through that workbook's
 * Application.COMAddIns. It then passes JSON-serialized arguments to the add-in, refreshes the
 * chart and closes the workbook.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using static NorvoNor.UI.Substitution_Variables.Run.SubVarRun;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;

namespace NorvoNor.Helpers
{
	public class ChartHelper
	{
		public static void RefreshChartDataInExcel(dynamic oChart, List<UiDataPoint> listPOVs, List<SubVarRunInfo> listSubVars)
		{
			using (new ExcelWindowSuppressor()) {
				using (new SpotlightLoader()) {
					dynamic chartData = oChart.ChartData;
					Workbook workbook = null;
					string progId = "SpotlightXL";
					try {
						// A chart without ChartData returns here; finally still runs, but workbook
						// is null, so nothing is closed.
						if (chartData == null) {
							return;
						}
						chartData.Activate();
						workbook = chartData.Workbook;
						dynamic oSpotlightObject = InterprocHelper.FindSpotlightObject(workbook.Application.COMAddIns, progId);
						workbook.Activate();

						// Both lists are serialized to JSON strings for the add-in.
						oSpotlightObject.RefreshData(JsonConvert.SerializeObject(listPOVs), JsonConvert.SerializeObject(listSubVars), false);

						if (oChart != null) {
							oChart.Refresh();
						}
					} catch (Exception ex) {
						// Errors are logged, not rethrown, so the caller gets no failure signal.
						Logger.Log(ex.ToString(), LogLevel.Error);
					} finally {
						if (workbook != null) {
							workbook.Close(Type.Missing, Type.Missing, Type.Missing); //don't save the chart workbook, wouldn't want to ruin it
						}
					}
				}
			}
		}

		public static void PasteChartData(dynamic oChart, CopyPaste.FormulasInfo oFormulasInfo)
		{
			using (new SpotlightLoader()) {
				using (new ExcelWindowSuppressor()) {
					using (new ProgressScope(true, "Pasting Chart Data...")) {
						dynamic chartData = oChart.ChartData;
						chartData.Activate();
						Workbook workbook = chartData.Workbook;
						string progId = "SpotlightXL";
						dynamic oSpotlightObject = InterprocHelper.FindSpotlightObject(workbook.Application.COMAddIns, progId);
						workbook.Activate();

						string sFormulasInfo = oSpotlightObject.PasteChartData(JsonConvert.SerializeObject(oFormulasInfo));
						// The add-in's returned string becomes the chart's source data, with
						// series read by columns.
						oChart.SetSourceData(sFormulasInfo, Microsoft.Office.Interop.Excel.XlRowCol.xlColumns);
						oChart.Refresh();

						// An exception above skips this close and propagates to the caller.
						workbook.Close(Type.Missing, Type.Missing, Type.Missing); //don't save the chart workbook, wouldn't want to ruin it
					}
				}
			}
		}

		/// <summary>
		/// Only activates the chart data; the workbook is left open for the caller.
		/// </summary>
		public static void ActivateChartWorkbook(dynamic oChart)
		{
			using (new SpotlightLoader()) {
				dynamic chartData = oChart.ChartData;
				chartData.Activate();
			}
		}
	}
}
