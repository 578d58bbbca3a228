/*
 * Converts report designs between the server's UiObject/UiRange form and the ExcelRanges model the
 * add-in renders, and captures a design worksheet back into UiRanges for saving. On load,
 * GetReport fetches a report through ReportDesignMethodApi and stores it in NeonGlobals.
 * setExcelRange then sorts each UiRange by its type string into one of the ExcelRanges lists. On
 * save, the sheet is captured in this order: a GLOBAL range of page setup, manual page breaks,
 * row/column groups and freeze panes (each held as a JSON string), then the formatted cells,
 * NEON_FORMULA cells, charts, images and, optionally, cascade named ranges. UpdatePageSettings and
 * its helpers apply the GLOBAL keys back to a sheet, so the capture and apply key names must stay
 * in step. The properties save path re-reads table columns from the sheet and pads every range of
 * one table to that table's longest column before sending.
 */
using ExcelShared;
using ExcelShared.RangeProcessor;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.RangeProcessorExcelFormat;
using ZenroRa.UiApi;
using NorvoNor;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;
using Point = Microsoft.Office.Interop.Excel.Point;
using Rectangle = System.Drawing.Rectangle;
using UiDataPoint = ZenroRa.UiApi.UiDataPoint;
using UiRange = ZenroRa.UiApi.UiRange;
using UiObject = ZenroRa.UiApi.UiObject;

namespace ZenroRa.ReportDesignApi
{
	/// <summary>
	/// Every member shown is static; state that must survive between calls is kept in NeonGlobals
	/// fields such as reportObject, reportPropertiesObject, designPropertiesExcelRanges and
	/// cascadeRangeValues.
	/// </summary>
	public class ReportDesignProcessor
	{
		/// <summary>
		/// Serialized with JsonConvert by CaptureRowColumnGroups into the GLOBAL map and
		/// deserialized by SetRowColumnGroups, so the public field names are the JSON keys and
		/// renaming one stops older saved strings from binding.
		/// </summary>
		private class ExcelRowColumnGroups
		{
			/// <summary>
			/// One contiguous span of rows or columns at a single outline level; m_iStart and
			/// m_iEnd are inclusive sheet row or column numbers.
			/// </summary>
			public class RowColumnGroup
			{
				public int							m_iStart;
				public int							m_iEnd;
				/// <summary>
				/// Captured from the ShowDetail of the group's summary row and written back to the
				/// same row, so it only means something together with m_bSummaryOnTheRightOrBelow.
				/// </summary>
				public bool							m_bExpanded;
				/// <summary>
				/// True when the summary sits below a row group or to the right of a column group;
				/// GetGroupSummaryRow uses it to pick which row or column holds the expand/collapse
				/// state.
				/// </summary>
				public bool							m_bSummaryOnTheRightOrBelow;

				/// <summary>
				/// Defaults match Excel's usual outline: expanded, with summaries below and to the
				/// right.
				/// </summary>
				public RowColumnGroup()
				{
					m_iStart = m_iEnd = 0;
					m_bExpanded = true;
					m_bSummaryOnTheRightOrBelow = true;
				}
			}

			#region Public Members

			/// <summary>
			/// Keyed by outline level. Only levels above 1 ever get entries, because CaptureGroup
			/// ignores level-1 spans, and one level can hold several separate spans.
			/// </summary>
			public Dictionary <int, List <RowColumnGroup>>		m_mapRowGroups;
			public Dictionary <int, List <RowColumnGroup>>		m_mapColumnGroups;

			#endregion

			public ExcelRowColumnGroups()
			{
				m_mapRowGroups = new Dictionary <int, List <RowColumnGroup>>();
				m_mapColumnGroups = new Dictionary <int, List <RowColumnGroup>>();
			}
		}

		#region Design Report Api

		/// <summary>
		/// POSTs to the design endpoint under applicationUrl and deserializes the reply as a
		/// UiObject describing a blank report.
		/// </summary>
		public static UiObject GetNewReport (string applicationUrl, string authToken)
		{ 
			return ApiHelper.Execute <UiObject> (string.Format ("{0}{1}", applicationUrl, "/api/ui/report/design"), 
				"POST", authToken, false);
		}

		public static UiObject GetNewAdhocReport (string applicationUrl, string authToken)
		{ 
			return ApiHelper.Execute <UiObject> (string.Format ("{0}{1}", applicationUrl, "/api/ui/adhocDesigner"), 
				"POST", authToken, false);
		}

		/// <summary>
		/// bGetProperties picks which global receives the server object. The properties object is
		/// converted wholesale by RangeProcessorUi, while the layout object goes through
		/// setExcelRange, which also repopulates cascadeRangeValues. The result is null only if
		/// neither branch assigns it.
		/// </summary>
		public static ExcelRanges GetReport (string applicationUrl, string authToken, string sReportId, string reportName, bool bGetProperties)
		{
			ExcelRanges excelRanges = null;
			// Cleared first so that the properties branch, which never sets it, does not leave
			// cascade values from a previously loaded report.
			NeonGlobals.cascadeRangeValues = new Dictionary<string, object>();
			if (bGetProperties)
			{
				NeonGlobals.reportPropertiesObject = ReportDesignMethodApi.GetReport (applicationUrl, authToken, sReportId, reportName, true);
				// Convert from UIObject to ExcelRanges
				excelRanges = RangeProcessorUi.UiRangesToExcelRanges (NeonGlobals.reportPropertiesObject);
			}
			else
			{
				NeonGlobals.reportObject = ReportDesignMethodApi.GetReport (applicationUrl, authToken, sReportId, reportName, false);
				setExcelRange(out excelRanges, NeonGlobals.reportObject);
			}

			return excelRanges;
		}

		/// <summary>
		/// Each UiRange carries inclusive bounds, so sizes are derived as end - start + 1. For
		/// example, startRow 3 and endRow 5 give a rowCount of 3. The supplemental maps dictionary
		/// is passed on as the same instance, not copied.
		/// </summary>
		public static void setExcelRange(out ExcelRanges excelRanges, UiObject reportObject)
		{
			excelRanges = new ExcelRanges();
			Dictionary<string, object> cascadeRangeValues = new Dictionary<string, object>();

			foreach (var range in reportObject.ranges)
			{
				switch (range.type)
				{
					case "LABEL":
					case "FIXED":
					case "EXCEL_FORMULA":
					case "FLOATING_ROW":
					case "DYNAMIC_ROW":
						// LABEL is folded into FIXED and FLOATING_ROW into DYNAMIC_ROW, so
						// downstream rendering only has to handle FIXED, EXCEL_FORMULA and
						// DYNAMIC_ROW in this group.
						string sType = range.type;
						if (range.type == "LABEL")
						{
							sType = "FIXED";
						}
						else if (range.type == "FLOATING_ROW")
						{
							sType = "DYNAMIC_ROW";
						}

						SetRangeValues (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, range.values, sType, range.tableId,
							range.maps);
						break;
					// NEON_FORMULA cells are turned into formula text, one string per cell in
					// range.cells order, and stored as FIXED comments. SaveDesignReportDesign
					// reverses this with UiDataPoint.FromNeonFormula.
					case "NEON_FORMULA":
						List <string> comments = new List <string> ();
						foreach (UiDataPoint cell in range.cells)
						{
							comments.Add (cell.ToNeonFormula());
						}
						SetRangeComments (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, comments, "FIXED");
						break;
					case "DROPDOWN":
						SetRangeDropDown (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, range.values, "DROPDOWN", range.tableId,
							range.maps);
						break;
					case "FORMAT":
						// Shared across every key of this one range, so that numeric_format,
						// decimal_place and numeric_format_type together yield a single
						// numberformatcell entry instead of three.
						bool bSkipNext = false;

						// Return all the formatting information
						foreach (string sKey in range.maps.Keys)
						{
							Tuple <string, List <string>> fmt = getFormatInfo (range, sKey, ref bSkipNext);

							// An empty style comes back for keys getFormatInfo does not recognise
							// and for the skipped second and third numeric keys; those keys add no
							// format.
							if (!string.IsNullOrEmpty (fmt.Item1))
							{
								SetRangeFormats (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, fmt.Item2, fmt.Item1, null);
							}
						}
						break;

					// Defaults are used when the map lacks the key: a Line chart, no title and a
					// one-cell range.
					case "CHART":
						string chartType = "Line";
						string title = "";
						string rangeA1 = "A1:A1";

						if (range.maps.ContainsKey ("type"))
						{
							var t = range.maps["type"];

							if (t != null)
							{
								chartType = t.ToString();
							}
						}

						if (range.maps.ContainsKey ("title"))
						{
							title = range.maps["title"].ToString();
						}

						// The presence of "range" only gates the read. The bounds come from the
						// four rangeStart/rangeEnd keys, which must then all exist, or the
						// dictionary indexer throws.
						if (range.maps.ContainsKey ("range"))
						{
							int rangeStartRow = Convert.ToInt32(range.maps["rangeStartRow"]);
							int rangeStartColumn = Convert.ToInt32(range.maps["rangeStartColumn"]);
							int rangeEndRow = Convert.ToInt32(range.maps["rangeEndRow"]);
							int rangeEndColumn = Convert.ToInt32(range.maps["rangeEndColumn"]);

							string sStart = RangeProcessorCommon.getCellLabel(rangeStartRow, rangeStartColumn);
							string sEnd = RangeProcessorCommon.getCellLabel(rangeEndRow, rangeEndColumn);
							rangeA1 = sStart + ":" + sEnd;
						}

						// A chart map without "type" is dropped entirely, even though its title
						// and range were already parsed above.
						if (!range.maps.ContainsKey ("type"))
						{
							continue;
						}

						// Chart entries ride in Formats with the fixed value order [chartType,
						// title, rangeA1] under the style "chartcell", together with the full maps
						// for the renderer.
						SetRangeFormats (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
							new List<string> {chartType, title, rangeA1}, "chartcell", range.maps);

						break;
					case "IMAGE":
						SetRangeFormats (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
							range.values, "IMAGE", range.maps);
						break;

					case "ATTACHMENT":
						SetRangeAttachments (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
							range.values, "ATTACHMENT", range.maps);
						break;

					case "FORMULA_ATTACHMENT":
						SetFormulaRangeAttachments (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
							range.values, "FORMULA_ATTACHMENT", range.maps);
						break;

					case "GLOBAL":
						SetRangeFormats (excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, range.values, "GLOBAL", range.maps);
						break;

					case "SIGNAL":
						SetSignalsRange(excelRanges, range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
							range.values, "SIGNAL", range.maps);
						break;

					// PREDICT_CHART ranges are built without going through a Set* helper and
					// appended straight to PredictChart.
					case "PREDICT_CHART":
						ExcelRangeObject rangeObject = GetExcelRange (range.startRow, range.startColumn, range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1,
						range.values, "PREDICT_CHART", range.maps);
						excelRanges.PredictChart.Add(rangeObject);
						break;

					case "CASCADE_RANGE":
						// The map itself replaces the local dictionary, so if several
						// CASCADE_RANGE entries exist the last one wins. A report with none ends
						// up publishing an empty dictionary below.
						cascadeRangeValues = range.maps;
						break;

					default:
						break;
				}
			}

			NeonGlobals.cascadeRangeValues = cascadeRangeValues;

			// Both flags default to false when the option is absent.
			excelRanges.HideGridlines = reportObject.options.GetOption<bool>("hide_gridlines", false);
			excelRanges.HideHeaders = reportObject.options.GetOption<bool>("hide_headers", false);
			excelRanges.m_Options = reportObject.options;
			// formulasInfo is expected to be a JSON array of strings. When it is missing, an empty
			// list results rather than null.
			excelRanges.m_formulaInfo = reportObject.@params.GetOption<JArray>("formulasInfo", new JArray()).ToObject<List<string>>();
		}

		/// <summary>
		/// Translates one key of a FORMAT range's maps into a (style, values) pair for
		/// SetRangeFormats. Unrecognised keys return an empty style with null values, which the
		/// caller skips. bold and italic ignore the stored value and always emit "true".
		/// </summary>
		private static Tuple <string, List <string>> getFormatInfo (UiRange uiRange, string sKey, ref bool bSkipNext)
		{
			string sFormatStyle = string.Empty;
			List <string> value = null;

			switch (sKey)
			{
				case "bold":
					value = new List <string> { "true" };
					sFormatStyle = "boldcell";
					break;

				case "italic":
					value = new List <string> { "true" };
					sFormatStyle = "italiccell";
					break;

				case "background_long":
					value = new List <string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "bkcolorcell";
					break;

				case "color_long":
					value = new List <string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "fontcolorcell";
					break;

				case "numeric_format":
				case "decimal_place":
				case "numeric_format_type":
					// Whichever numeric key is met first emits the combined format. The other two
					// then return empty, because ExtractExcelNumberFormat already read all three.
					if (bSkipNext)
					{
						return new Tuple <string, List <string>> (string.Empty, null);
					}

					bSkipNext = true;
					// ExtractExcelNumberFormat reads decimal_place and numeric_format directly, so
					// both must be in the map whichever of the three keys triggered this call.
					string format = ExtractExcelNumberFormat(uiRange);

					value = new List<string> { format };
					sFormatStyle = "numberformatcell";
					break;

				case "border_bottom":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "bordercell_bottom";
					break;

				case "border_top":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "bordercell_top";
					break;

				case "border_left":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "bordercell_left";
					break;
				case "border_right":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "bordercell_right";
					break;

				case "width":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "columnwidthcell";
					break;

				case "height":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "rowheigthcell";
					break;

				case "font_size":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "fontsizecell";
					break;

				case "underline":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "underlinecell";
					break;

				case "indent":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "indentcell";
					break;

				case "align":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "aligncell";
					break;

				case "read_only":
					value = new List<string> { uiRange.maps[sKey].ToString() };
					sFormatStyle = "read_only";
					break;

				// A null merge value becomes an empty string instead of throwing on ToString.
				case "merge":
					var v = "";
					var cellMerge = uiRange.maps[sKey];
					if ((cellMerge.IsNull()) == false)
					{
						v = uiRange.maps[sKey].ToString();
					}

					value = new List<string> { v };
					sFormatStyle = "mergecell";
					break;
			}

			return new Tuple <string, List <string>> (sFormatStyle, value);
		}

		/// <summary>
		/// Builds the descriptor "format='&lt;numeric_format&gt;' decimals='&lt;decimal_place&gt;'"
		/// and lets ExcelFormatDecoder turn it into an Excel number format. For example,
		/// numeric_format "#,##0" with decimal_place 2 produces "format='#,##0' decimals='2'".
		/// numeric_format_type is optional and defaults to "".
		/// </summary>
		public static string ExtractExcelNumberFormat(UiRange reportObjectRange)
		{
			string excelFormat;

			int iDecimalPlaces = Convert.ToInt32(reportObjectRange.maps["decimal_place"]);
			string sNumberFormat = reportObjectRange.maps["numeric_format"].ToString();
			string sNumericFormatType = "";
			if (reportObjectRange.maps.ContainsKey("numeric_format_type"))
			{
				sNumericFormatType = reportObjectRange.maps["numeric_format_type"].ToString();
			}
			string numberFormat = "format='" + sNumberFormat + "'" +
				" decimals='" + iDecimalPlaces.ToString() + "'";

			ExcelFormatDecoder.DecodeHAFormat(
				numberFormat,
				sNumericFormatType,
				false,
				out excelFormat);
			return excelFormat;
		}

		/// <summary>
		/// The report sheet must be activated before capturing, because SaveDesignReportDesign
		/// reads the workbook's ActiveSheet. The server reply is cloned before it is returned.
		/// </summary>
		public static UiObject SaveDesignReportLayout(string applicationUrl, string authToken, string sReportId, string sReportName, string sSaveAsReportName)
		{
			// First verify that you are dealing with the formatted report sheet, or return null = > so the web will hide the dialog with no error.
			if (Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdReport, false) != null)
			{
				Ribbon.ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdReport, true));
			}
			else
			{
				return null;
			}

			// Convert from ExcelRanges to UiObject
			UiObject reportObject = new UiObject();
			// The sheet is captured from the active sheet just activated above; the applicationUrl
			// and authToken parameters of this method are not used for it.
			List <UiRange> ranges = SaveDesignReportDesign(NeonGlobals.serverUrl, NeonGlobals.authToken);
			reportObject.ranges = ranges;

			// Send to Server
			return ReportDesignMethodApi.SaveFormatReportLayout (reportObject, sReportId, sReportName, sSaveAsReportName).Clone();
		}

		/// <summary>
		/// Saves only the table-bound ranges of the properties sheet. Without a save-as name, the
		/// method refuses unless properties mode is already on; with one, it switches that mode on.
		/// The ranges are re-scanned from the sheet, the properties object's ranges are rebuilt,
		/// the object is sent, and the mode is then left and its sheet deleted.
		/// </summary>
		public static UiObject SaveDesignReportPropeties(string applicationUrl, string authToken, string sReportId, string sReportName, string sSaveAsReportName)
		{
			// First verify that you are dealing with the report properties sheet. If not return null = > so the web will hide the dialog with no error.
			if (Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdReportProperties, false) == null)
			{
				if (string.IsNullOrWhiteSpace (sSaveAsReportName))
				{
					// The orig button should save only the design props, and present an error if not in design props mode.
					return null;
				}
				else
				{
					// Get to the save properties mode.
					Ribbon.ToggleReportDesignProperties (true);
				}
			}

			// Deal with the case when there is no properties range in the sheet.
			if (NeonGlobals.designPropertiesExcelRanges == null) { return null; }

			Microsoft.Office.Interop.Excel.Worksheet existingSheet = Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdReportProperties, true);
			ExcelRanges excelRanges = NeonGlobals.designPropertiesExcelRanges;
			// With verification on, this can throw when the blank-line layout differs and the user
			// declines. In that case nothing is sent and the properties sheet stays.
			ScanRangesWithTableID (existingSheet, excelRanges, bVerifySheet: true);

			// The previous ranges are discarded, so the server receives only what this scan
			// produced.
			NeonGlobals.reportPropertiesObject.ranges = new List<UiRange>();
			var membersWithTableIds = excelRanges.Members.Where(x => x.TableId != null);
			foreach (var rx in membersWithTableIds)
			{
				UiRange uiRange = new UiRange();

				uiRange.values = new List<string>();

				uiRange.type = "FLOATING_ROW";
				uiRange.startRow = rx.StartRow;
				uiRange.startColumn = rx.StartColumn;
				uiRange.endRow = rx.StartRow + rx.RowCount - 1;
				// Every range is sent as a single column at its start column, whatever ColumnCount
				// it had.
				uiRange.endColumn = rx.StartColumn;
				uiRange.values = rx.Values;
				uiRange.tableId = rx.TableId;

				NeonGlobals.reportPropertiesObject.ranges.Add(uiRange);
			}

			// Send to Server
			UiObject uiObject = ReportDesignMethodApi.SaveFormatReportLayout (NeonGlobals.reportPropertiesObject, sReportId, sReportName, sSaveAsReportName).Clone();

			// This runs only after the server call returns, so a failed save leaves the user in
			// properties mode.
			Ribbon.GetOutOfReportDesignPropertiesModeAndDeletePropertiesSheet ();

			return uiObject;
		}

		/// <summary>
		/// Re-reads every table-bound column from the sheet and realigns the ranges. Ranges are
		/// sorted by StartRow, and those sharing a TableId are padded to that table's longest
		/// column. Each later table is pushed down by the rows added to the tables before it. For
		/// example, if table T1's last range had RowCount 4 but the sheet now shows 6 rows, T1
		/// grows by 2, and a T2 range stored at row 12 moves to row 14.
		/// </summary>
		public static void ScanRangesWithTableID (Microsoft.Office.Interop.Excel.Worksheet excelSheet, ExcelRanges excelRanges, 
			bool bVerifySheet = false)
		{
			string sTableId = null;
			int iTableStartRow = -1;
			int iLastTableRowCount = -1;
			int iLastTableMaxRowCount = 0;
			int iPrevTableBlankLinesShifted = 0;

			// Verification runs before sorting and mutation, so it compares the ranges as they
			// were loaded.
			if (bVerifySheet) { VerifySheet (excelSheet, excelRanges); }

			// OrderBy is stable, so ranges with equal StartRow keep their earlier relative order;
			// the list is replaced, not sorted in place.
			excelRanges.Members = excelRanges.Members.OrderBy (oRange => oRange.StartRow).ToList();
			foreach (var oRange in excelRanges.Members.Where (x => x.TableId != null))
			{
				if (sTableId != null)
				{
					// For the first table, iTableStartRow is still -1, so its later ranges keep
					// their own rows. For every later table, all ranges snap to the shifted start
					// row of that table's first range.
					if (sTableId == oRange.TableId)
					{
						// Only set when we are processing the second range of the table
						if (iTableStartRow != -1)
						{
							// Push up the start row by the size of the previous ranges, so all the ranges of the table will be shifted and preserve the spaces between.
							oRange.StartRow = iTableStartRow;
						}
					}
					else
					{
						// if we are moving to a new table normalize all of the previous table to the max lines.
						iPrevTableBlankLinesShifted += NormalizeTableRanges (excelSheet, excelRanges.Members, sTableId, ref iLastTableMaxRowCount);
						sTableId = oRange.TableId;

						// push up to the next table the accumulated lines of all the prev tables.
						iTableStartRow = oRange.StartRow + iPrevTableBlankLinesShifted;
						oRange.StartRow = iTableStartRow;
					}
				}
				else
				{
					sTableId = oRange.TableId;
				}

				// A row count of -1 leaves RangeProcessorExcel to decide how far down to read;
				// only the number of values returned matters here.
				List<string> values = RangeProcessorExcel.getGridValues(excelSheet, oRange.StartRow, oRange.StartColumn, -1, 1, true);
				if (values != null && values.Count > 0)
				{
					int iTableRows = values.Count;
					// Tracks the longest column of the current table; NormalizeTableRanges resets
					// it to 0 for the next table.
					if (iTableRows > iLastTableMaxRowCount) { iLastTableMaxRowCount = iTableRows; }

					if (iLastTableRowCount == -1)
					{
						iLastTableRowCount = oRange.StartRow + iTableRows;
					}
					else
					{
						if (oRange.StartRow + values.Count > iLastTableRowCount)
						{
							iLastTableRowCount = oRange.StartRow + iTableRows;
						}
					}
				}
			}

			// Normalize the last table
			if (sTableId != null)
			{
				// The last table never sees a table change inside the loop, so it is normalised
				// here; its shift is not needed afterwards.
				NormalizeTableRanges (excelSheet, excelRanges.Members, sTableId, ref iLastTableMaxRowCount);
			}
		}


		/// <summary>
		/// Compares how many separate blank-row gaps the loaded ranges imply with how many the
		/// sheet now has. On a mismatch the user is asked to confirm, and declining throws an
		/// exception with an empty message to abort the calling save.
		/// </summary>
		public static void VerifySheet (Microsoft.Office.Interop.Excel.Worksheet excelSheet, ExcelRanges excelRanges)
		{
			if (CalcNumberOfBlankLines (excelRanges) != CalcNumberOfBlankLines (excelSheet))
			{
				if (!UserNotification.Confirm (Properties.Resources.WorksheetUI_Blank_Lines_Validation_Failed))
				{
					// Cancel Throw exception
					throw new Exception ("");
				}

			}
		}

		/// <summary>
		/// Starts from every row 1..lastRow and removes the rows that hold content, so the rows
		/// left are blank. A range with all values filled removes its whole span. A range with any
		/// blank value, or with fewer or more values than rows, removes only the rows whose value
		/// is non-blank; despite its name, listRangeBlankRows holds those filled rows. For example,
		/// ranges over rows 1-2 and 5-6 with no blanks leave {3,4}, which counts as one gap. A null
		/// or empty model gives 0.
		/// </summary>
		private static int CalcNumberOfBlankLines (ExcelRanges excelRanges)
		{
			if (excelRanges.IsNull() || excelRanges.Members.IsNull() ||
				excelRanges.Members.Count == 0)
			{
				return 0;
			}

			// The highest inclusive end row among all ranges sets the size of the candidate row
			// list.
			int iLastRow = excelRanges.Members.Max (oRange => (oRange.StartRow + oRange.RowCount - 1));
			List<int> listAllRows = new List<int>(Enumerable.Range (1, iLastRow));

			foreach (var oRange in excelRanges.Members)
			{
				if (oRange.Values.Any(sValue => String.IsNullOrWhiteSpace (sValue)) ||
					oRange.Values.Count != oRange.RowCount)
				{
					List<int> listRangeBlankRows = new List<int> ();

					for (int i = 0; i < oRange.Values.Count; i++)
					{
						if (!String.IsNullOrWhiteSpace (oRange.Values[i]))
						{
							listRangeBlankRows.Add (oRange.StartRow + i);
						}
					}

					listAllRows.RemoveAll (iRow => listRangeBlankRows.Contains (iRow));
				}
				else
				{
					listAllRows.RemoveAll (iRow => iRow >= oRange.StartRow &&
												  iRow < (oRange.StartRow + oRange.RowCount));
				}
			}

			return GetBlankCount (listAllRows, iLastRow);
		}

		/// <summary>
		/// Counts runs of consecutive row numbers after sorting, then drops one run if the last
		/// blank row equals iTotalRows, so a trailing blank block is not counted. For example,
		/// {3,4,7,8} with total 8 forms two runs, and the run ending at 8 is dropped, giving 1. An
		/// empty list gives 0.
		/// </summary>
		private static int GetBlankCount (List<int> listBlankRows, int iTotalRows)
		{
			listBlankRows.Sort();

			int iBlankRanges = 0;
			for (int i = 0; i < listBlankRows.Count(); i++)
			{
				if (i > 0)
				{
					if (listBlankRows[i] != listBlankRows[i - 1] + 1)
					{
						iBlankRanges += 1;
					}
				}
				else
				{
					iBlankRanges += 1;
				}
			}
			if (listBlankRows.Count > 0 && 
				listBlankRows.Last() == iTotalRows)
			{
				iBlankRanges -= 1;
			}

			return iBlankRanges;
		}

		/// <summary>
		/// A row of the used range counts as blank when COUNTA finds no non-empty cell in it.
		/// </summary>
		private static int CalcNumberOfBlankLines (Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			List<int> listBlankRows = new List<int> ();
			Range usedRange = ExcelRangeHelper.GetTrueUsedRange (excelSheet, true);
			var function = excelSheet.Application.WorksheetFunction;
			foreach (Range rowRange in usedRange.Rows)
			{
				if (function.CountA (rowRange) == 0)
				{
					listBlankRows.Add (rowRange.Row);
				}
			}

			return GetBlankCount (listBlankRows, usedRange.Rows.Count);
		}

		/// <summary>
		/// Sets every range of sTableId to lastTableRowCount rows and re-reads its values at that
		/// height. The return value is lastTableRowCount minus the old RowCount of the last
		/// matching range only, because it is overwritten on each pass. For example, with a max of
		/// 6 and a last range of 4 rows, it returns 2. The ref argument is reset to 0 so the next
		/// table starts its own maximum.
		/// </summary>
		public static int NormalizeTableRanges (Microsoft.Office.Interop.Excel.Worksheet excelSheet, List<ExcelRangeObject> arTableRanges, string sTableId, ref int lastTableRowCount)
		{
			// Normalize the last table size
			int iCurrentTableBlankLinesShifted = 0;
			foreach (var oRange in arTableRanges.Where (x => x.TableId == sTableId))
			{
				iCurrentTableBlankLinesShifted = lastTableRowCount - oRange.RowCount;
				oRange.RowCount = lastTableRowCount;
				oRange.Values = RangeProcessorExcel.getGridValues (excelSheet, oRange.StartRow, oRange.StartColumn, lastTableRowCount, 1, true);
			}

			lastTableRowCount = 0;

			return iCurrentTableBlankLinesShifted;
		}

		/// <summary>
		/// Captures the active sheet into UiRanges for the server. The GLOBAL properties range
		/// comes first, then the formatted ranges, then NEON_FORMULA ranges, charts, images and,
		/// when enabled, the cascade range.
		/// </summary>
		public static List <UiRange> SaveDesignReportDesign (string applicationUrl, string authToken)
		{
			Application excelApp = NeonGlobals.excelApplication;
			Microsoft.Office.Interop.Excel.Worksheet existingSheet = excelApp.ActiveWorkbook.ActiveSheet;

			Range usedRange = ExcelRangeHelper.GetExcelUsedRangeAlignedWithA1 (existingSheet);

			var excelSheetObject = new ExcelRangeObject();
			excelSheetObject.StartRow = usedRange.Row;
			excelSheetObject.StartColumn = usedRange.Column;
			excelSheetObject.RowCount = usedRange.Rows.Count;
			excelSheetObject.ColumnCount = usedRange.Columns.Count;

			List<UiRange> ranges = new List<UiRange> ();

			// This must run before ResetRowColumnGroups: it serializes the outline groups into the
			// GLOBAL map, and the next call clears that outline from the live sheet.
			CaptureSheetProperties (existingSheet, ranges);
			ResetRowColumnGroups (existingSheet);

			// The capture covers the used range aligned with A1, as recorded in excelSheetObject
			// above.
			List <ExcelRangeObject> formattedReportExcelRanges = RangeProcessorCapture.CaptureReport (excelSheetObject, existingSheet, false);
			RangeProcessorExcel.ConvertExcelRangesToFormatUiRanges (formattedReportExcelRanges, ranges);

			// Capture user defined excel formulas as UiRanges
			for (int i = 0; i < formattedReportExcelRanges.Count; i++)
			{
				ExcelRangeObject excelRange = formattedReportExcelRanges[i];
				// NEON_FORMULA ranges get their own UiRange on top of whatever the conversion
				// above produced, with one parsed UiDataPoint per cell.
				if (excelRange.Type != "NEON_FORMULA")
				{
					continue;
				}

				UiRange range = new UiRange();
				range.type = "NEON_FORMULA";
				range.maps = new Dictionary<string, object> ();
				range.cells = new List<UiDataPoint> ();
				range.values = new List <string> ();
				range.startRow = excelRange.StartRow;
				range.endRow = excelRange.StartRow + excelRange.RowCount - 1;
				range.startColumn = excelRange.StartColumn;
				range.endColumn = excelRange.StartColumn + excelRange.ColumnCount - 1;
				int index = -1;
				for (int j = 0; j < excelRange.RowCount; j++)
				{
					for (int k = 0; k < excelRange.ColumnCount; k++)
					{
						index += 1;
						// Values are read row-major: cell (j, k) sits at index j * ColumnCount +
						// k. In a 2x3 range, the cell at row 1, column 2 uses index 5. Values
						// therefore needs at least RowCount * ColumnCount entries.
						UiDataPoint cell = UiDataPoint.FromNeonFormula(excelRange.Values[index]);
						range.cells.Add(cell);
					}
				}
				ranges.Add(range);
			}

			// Add Chart objects
			captureChartsAndImageObject (existingSheet, ranges);
			
			// Add Ctreg/Cascade/Naics/UNSPSC objects
			if (NeonGlobals.currentSubMenuSelection == "DesignFormattedReport" 
				&& NorvoNor.NeonGlobals.EnableMultiCascadeBlocks)
			{
				captureCascadeRangeValues(ranges);
			}

			return ranges;
		}

		/// <summary>
		/// Adds a CASCADE_RANGE with zero bounds, and only when at least one qualifying name
		/// exists. Any failure is logged and swallowed, so the save continues without it.
		/// </summary>
		public static void captureCascadeRangeValues(List<UiRange> uiRanges)
		{
			try
			{
				UiRange rangeObject = new UiRange();
				rangeObject.type = "CASCADE_RANGE";
				rangeObject.maps = getCascadeRangeValues();
				rangeObject.startRow = rangeObject.endRow = rangeObject.startColumn = rangeObject.endColumn = 0;
				if (rangeObject.maps.Count > 0)
				{
					uiRanges.Add(rangeObject);
				}
			}
			catch (Exception x)
			{
				Logger.Log(x, LogLevel.Error);
			}
		}

		/// <summary>
		/// Collects the active sheet's names whose reference is still valid and whose name starts
		/// with "&lt;sheet name&gt;!". The prefix is stripped, and each kept name maps to its "row,
		/// column, lastRow, lastColumn" text. setExcelRange later publishes this map again as
		/// NeonGlobals.cascadeRangeValues on load.
		/// </summary>
		public static Dictionary<string, object> getCascadeRangeValues()
		{
			Worksheet existingSheet = (Worksheet)NeonGlobals.excelApplication.ActiveSheet;
			dynamic names = existingSheet.Names;

			Dictionary<string, object> mapCascadeRangeValues = new Dictionary<string, object>();

			foreach (var name in names)
			{
				if (name != null &&
					name.RefersTo != null)
				{
					string rangeA1 = name.RefersTo;
					// References containing Excel's #REF! or #NAME? error markers are skipped,
					// because resolving them as a range would fail.
					if (!rangeA1.Contains ("#REF!") && !rangeA1.Contains ("#NAME?"))
					{
						Range existingRange = existingSheet.Range[rangeA1];
						if (existingRange.NotNull())
						{
							string localName = name.Name;
							string sheetPrefix = string.Format ("{0}!", existingSheet.Name.Trim());
							if (localName.StartsWith (sheetPrefix))
							{
								string locaNameAfterRemove = localName.Substring (sheetPrefix.Length);
								mapCascadeRangeValues[locaNameAfterRemove] = ReportDesignProcessor.convert_A1toRC (existingRange);
							}
						}
					}
				}
			}
			return mapCascadeRangeValues;
		}

		/// <summary>
		/// Produces 1-based inclusive bounds as text. For example, B3:D7 gives "3, 2, 7, 4": rows
		/// 3..7 and columns 2..4.
		/// </summary>
		public static String convert_A1toRC(Range oRange)
		{

			int firstRow = oRange.Row;
			int firstColumn = oRange.Column;
			int lastRow = oRange.Row + oRange.Rows.Count - 1;
			int lastColumn = oRange.Column + oRange.Columns.Count - 1;

			return string.Format("{0}, {1}, {2}, {3}", 
				firstRow, firstColumn, lastRow, lastColumn);
		}

		/// <summary>
		/// Charts are captured through ChartObjects and pictures through DrawingObjects. The
		/// drawing collection is 1-based, and CaptureImage ignores any shape that is not a picture,
		/// so chart shapes met in that loop add nothing.
		/// </summary>
		public static void captureChartsAndImageObject(Worksheet excelSheet, List <UiRange> uiRanges)
		{
			// Capture charts
			if (excelSheet.ChartObjects() != null &&
				excelSheet.ChartObjects().Count > 0)
			{
				foreach (ChartObject chart in excelSheet.ChartObjects())
				{
					CaptureChart (chart, uiRanges);
				}
			}


			// Capture image
			DrawingObjects oDO = excelSheet.DrawingObjects();
			int shapeCount = oDO.Count;
			for (int i = 1; i <= shapeCount; i++)
			{
				Shape currentShape = oDO.Item(i).ShapeRange[1];
				CaptureImage (currentShape, uiRanges);
			}
		}

		/// <summary>
		/// Builds the single GLOBAL range whose map keys mirror the ones UpdatePageSettings reads;
		/// a new page setting needs a key on both sides. Dictionary.Add would throw on a repeated
		/// key, so each key appears once.
		/// </summary>
		public static void CaptureSheetProperties (Microsoft.Office.Interop.Excel.Worksheet excelSheet, List <UiRange> uiRanges)
		{
			UiRange neonRange = new UiRange ();
			neonRange.maps = new Dictionary<string, object> ();
			neonRange.values = new List <string> ();

			// Capture Page stetup parameters
			PageSetup pageSetup = excelSheet.PageSetup;
			neonRange.maps.Add("pageSetupAlignMarginsHeaderFooter", pageSetup.AlignMarginsHeaderFooter);

			neonRange.maps.Add("pageSetupBlackAndWhite", pageSetup.BlackAndWhite);
			neonRange.maps.Add("pageSetupBottomMargin", pageSetup.BottomMargin);
			neonRange.maps.Add("pageSetupCenterFooter", pageSetup.CenterFooter);
			neonRange.maps.Add("pageSetupCenterHeader", pageSetup.CenterHeader);
			neonRange.maps.Add("pageSetupCenterHorizontally", pageSetup.CenterHorizontally);
			neonRange.maps.Add("pageSetupCenterVertically", pageSetup.CenterVertically);
			neonRange.maps.Add("pageSetupDifferentFirstPageHeaderFooter", pageSetup.DifferentFirstPageHeaderFooter);
			neonRange.maps.Add("pageSetupDraft", pageSetup.Draft);
			neonRange.maps.Add("pageSetupFirstPageNumber", pageSetup.FirstPageNumber);
			neonRange.maps.Add("pageSetupFooterMargin", pageSetup.FooterMargin);
			neonRange.maps.Add("pageSetupHeaderMargin", pageSetup.HeaderMargin);
			neonRange.maps.Add("pageSetupLeftFooter", pageSetup.LeftFooter);
			neonRange.maps.Add("pageSetupLeftHeader", pageSetup.LeftHeader);
			neonRange.maps.Add("pageSetupLeftMargin", pageSetup.LeftMargin);
			neonRange.maps.Add("pageSetupOddAndEvenPagesHeaderFooter", pageSetup.OddAndEvenPagesHeaderFooter);
			neonRange.maps.Add("pageSetupOrder", pageSetup.Order);
			neonRange.maps.Add("pageSetupOrientation", pageSetup.Orientation);
			neonRange.maps.Add("pageSetupPaperSize", pageSetup.PaperSize);
			neonRange.maps.Add("pageSetupPrintComments", pageSetup.PrintComments);
			neonRange.maps.Add("pageSetupPrintErrors", pageSetup.PrintErrors);
			neonRange.maps.Add("pageSetupPrintGridlines", pageSetup.PrintGridlines);
			neonRange.maps.Add("pageSetupPrintHeadings", pageSetup.PrintHeadings);
			neonRange.maps.Add("pageSetupRightFooter", pageSetup.RightFooter);
			neonRange.maps.Add("pageSetupRightHeader", pageSetup.RightHeader);
			neonRange.maps.Add("pageSetupRightMargin", pageSetup.RightMargin);
			neonRange.maps.Add("pageSetupScaleWithDocHeaderFooter", pageSetup.ScaleWithDocHeaderFooter);
			neonRange.maps.Add("pageSetupTopMargin", pageSetup.TopMargin);
			neonRange.maps.Add("pageSetupZoom", pageSetup.Zoom);
			neonRange.maps.Add("pageSetupTitleRows", pageSetup.PrintTitleRows);
			neonRange.maps.Add("pageSetupTitleColumns", pageSetup.PrintTitleColumns);
			neonRange.maps.Add("pageSetupPrintArea", pageSetup.PrintArea);
			// Stored as a JSON string; capturing it briefly changes the selection, screen updating
			// and window view, and restores them.
			neonRange.maps.Add("pageSetupPageBreaks", CaptureManualPageBreaks(excelSheet));
			CaptureFreezePanesAndGroups (excelSheet, neonRange);

			neonRange.type = "GLOBAL";
		   
			uiRanges.Add(neonRange);
		}

		/// <summary>
		/// Groups are captured before freeze panes on purpose: CaptureFreezePanes clears the
		/// sheet's outline when panes are frozen.
		/// </summary>
		private static void CaptureFreezePanesAndGroups (Microsoft.Office.Interop.Excel.Worksheet excelSheet, 
			UiRange neonRange)
		{
			neonRange.maps.Add("pageSetupRowColumnGroups", CaptureRowColumnGroups (excelSheet));
			neonRange.maps.Add("pageSetupFreezePanes", CaptureFreezePanes(excelSheet));
		}

		/// <summary>
		/// Reapplies the GLOBAL keys to a sheet. Each page setup property falls back to the default
		/// shown when its key is missing. Any exception is logged and skips the remaining steps,
		/// including page breaks and freeze panes. Page-break display is turned off while applying,
		/// and afterwards turned on only in the formatted-report designer.
		/// </summary>
		public static void UpdatePageSettings(Microsoft.Office.Interop.Excel.Worksheet excelSheet, ExcelRangeObject rangeObject)
		{
			Microsoft.Office.Interop.Excel.Application excelApp = NeonGlobals.excelApplication;

			excelSheet.DisplayPageBreaks = false;
			try
			{
				// Get Page stetup parameters
				PageSetup pageSetup = excelSheet.PageSetup;
				// SetPageSetupProperty unboxes the stored value as the default's type. A stored
				// value of any other type makes the cast throw, which is swallowed, and that
				// property is left unchanged.
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "AlignMarginsHeaderFooter", "pageSetupAlignMarginsHeaderFooter", true);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "BlackAndWhite", "pageSetupBlackAndWhite", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "BottomMargin", "pageSetupBottomMargin", excelApp.InchesToPoints(0.75));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "CenterFooter", "pageSetupCenterFooter", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "CenterHeader", "pageSetupCenterHeader", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "CenterHorizontally", "pageSetupCenterHorizontally", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "CenterVertically", "pageSetupCenterVertically", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "DifferentFirstPageHeaderFooter", "pageSetupDifferentFirstPageHeaderFooter", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "Draft", "pageSetupDraft", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "FirstPageNumber", "pageSetupFirstPageNumber", -4105L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "FooterMargin", "pageSetupFooterMargin", excelApp.InchesToPoints(0.3));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "HeaderMargin", "pageSetupHeaderMargin", excelApp.InchesToPoints(0.3));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "LeftFooter", "pageSetupLeftFooter", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "LeftHeader", "pageSetupLeftHeader", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "LeftMargin", "pageSetupLeftMargin", excelApp.InchesToPoints(0.7));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "OddAndEvenPagesHeaderFooter", "pageSetupOddAndEvenPagesHeaderFooter", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "Order", "pageSetupOrder", 1L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "Orientation", "pageSetupOrientation", 1L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PaperSize", "pageSetupPaperSize", 1L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintComments", "pageSetupPrintComments", -4142L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintErrors", "pageSetupPrintErrors", 0L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintGridlines", "pageSetupPrintGridlines", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintHeadings", "pageSetupPrintHeadings", false);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "RightFooter", "pageSetupRightFooter", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "RightHeader", "pageSetupRightHeader", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "RightMargin", "pageSetupRightMargin", excelApp.InchesToPoints(0.7));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "ScaleWithDocHeaderFooter", "pageSetupScaleWithDocHeaderFooter", true);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "TopMargin", "pageSetupTopMargin", excelApp.InchesToPoints(0.75));
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "Zoom", "pageSetupZoom", 100L);
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintTitleRows", "pageSetupTitleRows", "");
				SetPageSetupProperty (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintTitleColumns", "pageSetupTitleColumns", "");
				// The type argument is explicit because a null default carries no type; a null
				// PrintArea clears an existing print area.
				SetPageSetupProperty <string> (pageSetup, rangeObject.m_mapSupplementalInfo, "PrintArea", "pageSetupPrintArea", null);
				if (rangeObject.m_mapSupplementalInfo.ContainsKey("pageSetupPageBreaks"))
				{
					SetManualPageBreaks((string)rangeObject.m_mapSupplementalInfo["pageSetupPageBreaks"], excelSheet);
				}

				ApplyFreezePaneAndGroups (excelSheet, rangeObject);
			}
			catch (Exception x)
			{
				Logger.Log (x, LogLevel.Error);
			}

			excelSheet.DisplayPageBreaks = NeonGlobals.currentSubMenuSelection == "DesignFormattedReport";
		}

		/// <summary>
		/// Groups are set before freeze panes, and they receive the freeze position so that groups
		/// touching the split are forced open.
		/// </summary>
		private static void ApplyFreezePaneAndGroups (Microsoft.Office.Interop.Excel.Worksheet excelSheet, ExcelRangeObject rangeObject)
		{
			string sFreezePanes = string.Empty;
			if (rangeObject.m_mapSupplementalInfo.ContainsKey("pageSetupFreezePanes"))
			{
				sFreezePanes = (string)rangeObject.m_mapSupplementalInfo["pageSetupFreezePanes"];
			}

			if (rangeObject.m_mapSupplementalInfo.ContainsKey("pageSetupRowColumnGroups"))
			{
				SetRowColumnGroups((string)rangeObject.m_mapSupplementalInfo["pageSetupRowColumnGroups"], sFreezePanes, excelSheet);
			}

			SetFreezePanes(sFreezePanes, excelSheet);
		}

		/// <summary>
		/// Records the top-left cell of the scrolling pane as a 1x1 rectangle, with the column in X
		/// and the row in Y. For example, two frozen rows and one frozen column give X=2, Y=3,
		/// which is cell B3. As a side effect, frozen panes clear the sheet's outline. The result
		/// is an empty string when nothing is frozen.
		/// </summary>
		private static string CaptureFreezePanes (Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			Window oWindow = excelSheet.Parent.Windows[1];

			if (oWindow.FreezePanes)
			{
				ResetRowColumnGroups (excelSheet);

				return JsonConvert.SerializeObject (new Rectangle (oWindow.SplitColumn + 1, 
					oWindow.SplitRow + 1, 1, 1));
			}

			return string.Empty;
		}

		/// <summary>
		/// An empty or null string yields an empty rectangle, which the callers treat as "no freeze
		/// panes".
		/// </summary>
		private static Rectangle GetFreezePanesRect (string sFreezePanes)
		{
			if (!string.IsNullOrEmpty (sFreezePanes))
			{
				return JsonConvert.DeserializeObject <Rectangle> (sFreezePanes);
			}

			return new Rectangle();
		}

		/// <summary>
		/// Excel freezes at the selected cell relative to the visible window. The method therefore
		/// clears any existing freeze, scrolls A1 to the top-left, selects the stored cell,
		/// freezes, and restores the previous selection in finally, even if a step throws.
		/// </summary>
		public static void SetFreezePanes(string sFreezePanes, Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			Rectangle rcFreezePanes = GetFreezePanesRect (sFreezePanes);
			if (rcFreezePanes.IsNull() || rcFreezePanes.IsEmpty) { return; }

			Range freezeRange = ExcelRangeHelper.Rectangle2Range (excelSheet, rcFreezePanes);
			if (!freezeRange.IsNull())
			{
				// Reset the freeze panes of the window if any are set.
				Window oWin = excelSheet.Parent.Windows[1];
				ResetFreezePanes(oWin);

				// Activate the sheet and Select a range that is not where the freeze panes should be so when setting them they will be remained selected. 
				// Select the new range that should be frozen.
				var selection = excelSheet.Application.Selection;
				try
				{
					// Goto with scroll set to true puts A1 at the window's top-left, so the split
					// lands on the stored row and column instead of being offset by the current
					// scroll position.
					freezeRange.Application.Goto (excelSheet.Cells[1, 1], true);
					freezeRange.Select();
					oWin.FreezePanes = true;
				}
				finally
				{
					if (selection != null) { selection.Select(); }
				}
			}
		}

		/// <summary>
		/// Any exception from switching freeze panes off is swallowed, so this can be called
		/// whether or not panes were frozen.
		/// </summary>
		public static void ResetFreezePanes (Window oWindow)
		{
			try
			{
				oWindow.FreezePanes = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Scans rows and then columns of the used range aligned with A1, and returns the groups as
		/// JSON for the GLOBAL map.
		/// </summary>
		private static string CaptureRowColumnGroups (Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			ExcelRowColumnGroups groups = new ExcelRowColumnGroups();
			Range captureRange = ExcelRangeHelper.GetExcelUsedRangeAlignedWithA1 (excelSheet);

			CaptureGroups (groups.m_mapRowGroups, captureRange, true);
			CaptureGroups (groups.m_mapColumnGroups, captureRange, false);

			return JsonConvert.SerializeObject (groups);
		}

		/// <summary>
		/// Walks the lines in order and closes a span whenever the outline level changes, so nested
		/// levels are stored as separate spans per level. For example, row levels 1,2,3,3,2,1 on
		/// rows 1..6 yield level 2 spans {2..2} and {5..5} and level 3 span {3..4}. Applying them
		/// in ascending level order in SetGroups rebuilds the same nesting.
		/// </summary>
		private static void CaptureGroups (Dictionary <int, List <ExcelRowColumnGroups.RowColumnGroup>> mapRowGroups, 
			Range oCaptureRange, bool bByRows)
		{
			int iPrevLevel = 1;
			int iGroupStart = 1;
			int iLine = 1;
			var oRows = bByRows ? oCaptureRange.Rows : oCaptureRange.Columns;

			foreach (Range oRow in oRows)
			{
				iLine = bByRows ? oRow.Row : oRow.Column;
				int iOutlineLevel = (int)oRow.OutlineLevel;
				if (iOutlineLevel != iPrevLevel)
				{
					// Closes the span at the previous level ending on the line before this one;
					// CaptureGroup ignores it when that level is 1.
					CaptureGroup (mapRowGroups, oRows, 1, iPrevLevel, ref iGroupStart, iLine - 1, bByRows);

					// The prev line ended the last group
					if (iOutlineLevel > 1)
					{
						iGroupStart = iLine;
					}

					iPrevLevel = iOutlineLevel;
				}
			}

			// Closes a span that runs to the last line of the capture range, which has no level
			// change after it.
			CaptureGroup (mapRowGroups, oRows, 1, iPrevLevel, ref iGroupStart, iLine, bByRows);
		}

		/// <summary>
		/// Saves a span only when it is above the default level, is currently open (iGroupStart 0
		/// marks "not inside a group") and is not inverted. Saving resets iGroupStart to 0 through
		/// the ref parameter.
		/// </summary>
		private static void CaptureGroup (Dictionary <int, List <ExcelRowColumnGroups.RowColumnGroup>> mapRowGroups, Range oRows, 
			int iDefaultLevel, int iPrevLevel, ref int iGroupStart, int iGroupEnd, bool bByRows)
		{
			if (iPrevLevel > iDefaultLevel && iGroupStart > 0 && iGroupEnd >= iGroupStart)
			{
				// Save the prev group
				if (!mapRowGroups.ContainsKey(iPrevLevel))
				{
					mapRowGroups.Add (iPrevLevel, new List <ExcelRowColumnGroups.RowColumnGroup> ());
				}

				ExcelRowColumnGroups.RowColumnGroup group = new ExcelRowColumnGroups.RowColumnGroup ();
				group.m_iStart = iGroupStart;
				// Not inside Group
				iGroupStart = 0;
				group.m_iEnd = iGroupEnd;
				CaptureGroupSummaryRow (oRows, bByRows, ref group);
				mapRowGroups[iPrevLevel].Add (group);
			}
		}

		/// <summary>
		/// The summary side is read from the sheet's Outline settings, so every group captured in
		/// one pass gets the same value. Expansion is then read from that summary line's
		/// ShowDetail.
		/// </summary>
		private static void CaptureGroupSummaryRow (Range oRows, bool bByRows, ref ExcelRowColumnGroups.RowColumnGroup oGroup)
		{
			oGroup.m_bSummaryOnTheRightOrBelow = (bByRows && oRows.Worksheet.Outline.SummaryRow == XlSummaryRow.xlSummaryBelow ||
				!bByRows && oRows.Worksheet.Outline.SummaryColumn == XlSummaryColumn.xlSummaryOnRight);

			oGroup.m_bExpanded = (bool) oRows[GetGroupSummaryRow (oGroup)].ShowDetail;
		}

		/// <summary>
		/// A summary below or to the right sits at end + 1; otherwise it sits at start - 1, floored
		/// at 1. For example, span 5..8 gives 9 below and 4 above, and a span starting at 1 with
		/// the summary above gives 1.
		/// </summary>
		private static int GetGroupSummaryRow (ExcelRowColumnGroups.RowColumnGroup oGroup)
		{
			int iSummaryRow = oGroup.m_iEnd + 1;
			if (!oGroup.m_bSummaryOnTheRightOrBelow)
			{
				iSummaryRow = oGroup.m_iStart;
				iSummaryRow = (iSummaryRow > 1 ? iSummaryRow - 1 : iSummaryRow);
			}

			return iSummaryRow;
		}

		/// <summary>
		/// Deserializes the stored groups and clears any outline already on the sheet when there is
		/// something to apply. Rows are addressed as "start:end", and columns are converted to
		/// letter form before the same call. The freeze row and column come from the rectangle's Y
		/// and X, or -1 when there is no freeze.
		/// </summary>
		private static void SetRowColumnGroups(string sGroupsInfo, string sFreezePaneInfo, Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			if (string.IsNullOrEmpty (sGroupsInfo)) { return; }

			ExcelRowColumnGroups excelGroups = JsonConvert.DeserializeObject <ExcelRowColumnGroups> (sGroupsInfo);
			if (excelGroups.IsNull()) { return; }

			/////  need this call if we are not begining with fresh and empty sheet and then setting the groups. 
			if ((excelGroups.m_mapColumnGroups.Count > 0 || excelGroups.m_mapRowGroups.Count > 0))
			{
				ResetRowColumnGroups (excelSheet);
			}

			int iFreezePaneRow = -1;
			int iFreezePaneColumn = -1;
			Rectangle rcFreezePane = GetFreezePanesRect (sFreezePaneInfo);
			if (!rcFreezePane.IsNull() && !rcFreezePane.IsEmpty)
			{
				iFreezePaneRow = rcFreezePane.Y;
				iFreezePaneColumn = rcFreezePane.X;
			}

			SetGroups (excelGroups.m_mapRowGroups, excelSheet.Rows, 
				(iStart, iEnd) =>  string.Format("{0}:{1}", iStart, iEnd), 
				bSummaryOnRight => excelSheet.Outline.SummaryRow = (bSummaryOnRight ? XlSummaryRow.xlSummaryBelow : XlSummaryRow.xlSummaryAbove), 
				iFreezePaneRow);

			SetGroups (excelGroups.m_mapColumnGroups, excelSheet.Columns, 
				(iStart, iEnd) => string.Format("{0}:{1}", 
					ExcelRangeHelper.ConvertExcelColumnNumberToAA(iStart), 
					ExcelRangeHelper.ConvertExcelColumnNumberToAA(iEnd)), 
				bSummaryOnRight => excelSheet.Outline.SummaryColumn = (bSummaryOnRight ? XlSummaryColumn.xlSummaryOnRight : XlSummaryColumn.xlSummaryOnLeft), 
				iFreezePaneColumn);
		}

		/// <summary>
		/// These let one SetGroups routine serve rows and columns: one builds the range address,
		/// and the other sets the sheet's summary-side setting.
		/// </summary>
		private delegate string GetIndex_(int iStart, int iEnd);
		private delegate void SetOutlineSummaryLocation_ (bool bSummaryOnRight);
		/// <summary>
		/// Two passes: every outline level is set first, and only then are details shown or hidden,
		/// so that expanding a group never acts on an outline that does not exist yet.
		/// </summary>
		private static void SetGroups (Dictionary <int, List <ExcelRowColumnGroups.RowColumnGroup>> oRowGroups, Range oRows,
			GetIndex_ GetIndex, 
			SetOutlineSummaryLocation_ SetOutlineSummaryLocation, 
			int iFreezePaneRow)
		{
			// Since we should not expand groups out of the sheet dimension we must set all outlines before setting the details.
			SetGroups (oRowGroups, oRows, GetIndex, SetOutlineSummaryLocation, iFreezePaneRow, true);
			SetGroups (oRowGroups, oRows, GetIndex, SetOutlineSummaryLocation, iFreezePaneRow, false);
		}

		private static void SetGroups (Dictionary <int, List <ExcelRowColumnGroups.RowColumnGroup>> oRowGroups, Range oRows, 
			GetIndex_ GetIndex, 
			SetOutlineSummaryLocation_ SetOutlineSummaryLocation, int iFreezePaneRow,
			bool bSetOutline)
		{
			// Levels are applied in ascending order, so deeper spans are set after, and inside,
			// their shallower parents.
			foreach (var sKey in oRowGroups.Keys.OrderBy (sKey => sKey))
			{
				foreach (var oGroup in oRowGroups[sKey])
				{
					Range oGroupRange = oRows[GetIndex (oGroup.m_iStart, oGroup.m_iEnd)];
					if (!oGroupRange.IsNull())
					{
						if (bSetOutline)
						{
							oGroupRange.OutlineLevel = sKey;
						}
						else
						{
							try
							{
								bool bExpanded = oGroup.m_bExpanded;
								// The freeze position forces a group open when the split sits at
								// its start, just past its end, or strictly inside it. For
								// example, with split row 5, groups 5..8, 2..4 and 3..7 are
								// opened, while group 6..9 keeps its stored state. With no freeze
								// the value is -1, which matches no group.
								if (oGroup.m_iStart == iFreezePaneRow || // If the group starts at the freezepane split then it should be expanded, it is also ok from the UI aspect.
									oGroup.m_iEnd + 1 == iFreezePaneRow || // If the groups starts at the right of the split then it should be expanded due to excel.
									(oGroup.m_iStart < iFreezePaneRow && oGroup.m_iEnd > iFreezePaneRow) // If the split is in the middle the group should be expanded so the UI will show a properly shown property.
									)
								{
									bExpanded = true;
								}

								// The summary side is set per group before ShowDetail, because
								// GetGroupSummaryRow and Excel both depend on it. A failure on one
								// group is logged and the loop moves on.
								SetOutlineSummaryLocation (oGroup.m_bSummaryOnTheRightOrBelow);
								// Since Excel expands groups according to the location of summaries we do not need to invert the bExpanded value like in the UI.
								oRows[GetGroupSummaryRow (oGroup)].ShowDetail = bExpanded;
							}
							catch (Exception x)
							{
								Logger.Log (x, LogLevel.Error);
							}
						}
					}
				}
			}
		}

		public static void ResetRowColumnGroups(Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			// Clear the outline of all ranges to remove last design groups (will not work when page freeze is selected)
			excelSheet.Cells.ClearOutline();
		}

		/// <summary>
		/// This clears formats on every cell of the sheet, not only on the used range.
		/// </summary>
		public static void clearSheetFormatting(Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			// Clear the formats of all cells
			excelSheet.Cells.ClearFormats();
		}

		/// <summary>
		/// Reads the named property of the COM PageSetup by reflection and writes the source value
		/// only when it differs from the current one. A null source clears a non-null target. Any
		/// failure, such as a missing property, a cast of the wrong type or a COM error, is
		/// swallowed and leaves the property as it was.
		/// </summary>
		private static void SetPageSetupProperty <T> (object oPageSetup, Dictionary <string, object> mapSourceProps, string sPropertyName, string sSourcePropKey, T oSourcePropDefaultValue)
		{
			try
			{
				T oSourcePropValue = oSourcePropDefaultValue;

				if (mapSourceProps.ContainsKey(sSourcePropKey))
				{
					oSourcePropValue = (T)mapSourceProps[sSourcePropKey];
				}

				object oTargetPropValue = oPageSetup.GetType().InvokeMember (sPropertyName, 
					System.Reflection.BindingFlags.GetProperty, null, oPageSetup, null);

				if ((oSourcePropValue == null && oTargetPropValue != null) ||
					(oSourcePropValue != null && !oSourcePropValue.Equals(oTargetPropValue)))
				{
					oPageSetup.GetType().InvokeMember(sPropertyName, System.Reflection.BindingFlags.SetProperty, null, oPageSetup, 
						new object[] { oSourcePropValue });
				}
			}
			catch (Exception)
			{
			}
		}

		#region Manual Page Breaks

		/// <summary>
		/// This is the JSON shape stored under pageSetupPageBreaks; the property names are the JSON
		/// keys.
		/// </summary>
		public class PageBreaks
		{
			public PageBreaks()
			{
				m_arVerticalPageBreaks = new List<PageBreak>();
				m_arHorizontalPageBreaks = new List<PageBreak>();
			}

			public List <PageBreak> m_arVerticalPageBreaks { get; set; }
			public List <PageBreak> m_arHorizontalPageBreaks { get; set; }
		}

		/// <summary>
		/// The location is a rectangle from ExcelRangeHelper.Range2Rectangle and is turned back
		/// into a range with Rectangle2Range when applied.
		/// </summary>
		public class PageBreak
		{
			public PageBreak()
			{
				m_rcLocation = new Rectangle();
			}

			public Rectangle m_rcLocation { get; set; }
		}

		/// <summary>
		/// Returns only manual page breaks as JSON. While it runs, the cell one past the used
		/// range's column and row counts is selected, screen updating is switched on if it was off,
		/// and horizontal breaks are read in page-break preview. The selection, view and screen
		/// updating are restored afterwards.
		/// </summary>
		public static string CaptureManualPageBreaks (Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			dynamic oOriginalSelection = excelSheet.Application.Selection;
			Range trueUsedRange = excelSheet.UsedRange;
			Range lastCellToSelect = ExcelRangeHelper.Rectangle2Range (excelSheet, 
				new Rectangle (trueUsedRange.Columns.Count + 1, trueUsedRange.Rows.Count + 1, 1, 1));

			bool bScreenUpdating = excelSheet.Application.ScreenUpdating;
			if (!bScreenUpdating)
			{
				excelSheet.Application.ScreenUpdating = true;
			}

			lastCellToSelect.Select();

			PageBreaks pageBreaks = new PageBreaks ();

			// capture the vertical page breaks
			foreach (VPageBreak oVPageBreak in excelSheet.VPageBreaks)
			{
				if (oVPageBreak.Type == XlPageBreak.xlPageBreakManual)
				{
					PageBreak pageBreak = new PageBreak();
					pageBreak.m_rcLocation = ExcelRangeHelper.Range2Rectangle (oVPageBreak.Location);
					pageBreaks.m_arVerticalPageBreaks.Add (pageBreak);
				}
			}

			// capture the horizontal page breaks
			Microsoft.Office.Interop.Excel.XlWindowView oOriginalView = Globals.ThisAddIn.Application.ActiveWindow.View;
			// Switch to page break mode
			Globals.ThisAddIn.Application.ActiveWindow.View = XlWindowView.xlPageBreakPreview;
				// The window view was switched to page-break preview just before this loop and is
				// set back right after it.
				foreach (HPageBreak oHPageBreak in excelSheet.HPageBreaks)
				{
					if (oHPageBreak.Type == XlPageBreak.xlPageBreakManual)
					{
						PageBreak pageBreak = new PageBreak ();
						pageBreak.m_rcLocation = ExcelRangeHelper.Range2Rectangle (oHPageBreak.Location);
						pageBreaks.m_arHorizontalPageBreaks.Add (pageBreak);
					}
				}

				// Reset the view to what it was
				Globals.ThisAddIn.Application.ActiveWindow.View = oOriginalView;

			// Set the original selection.
			if (oOriginalSelection != null)
			{
				oOriginalSelection.Select();
			}

			if (!bScreenUpdating)
			{
				excelSheet.Application.ScreenUpdating = false;
			}

			return JsonConvert.SerializeObject (pageBreaks);
		}

		/// <summary>
		/// Adds each stored vertical and horizontal break as a manual break; breaks already on the
		/// sheet are not removed first. A JSON "null" yields a null object and returns without
		/// changes.
		/// </summary>
		private static void SetManualPageBreaks (string sPageBreaks, Microsoft.Office.Interop.Excel.Worksheet excelSheet)
		{
			PageBreaks pageBreaks = JsonConvert.DeserializeObject <PageBreaks> (sPageBreaks);
			if (pageBreaks.IsNull()) { return; }

			foreach (var pageBreak in pageBreaks.m_arVerticalPageBreaks)
			{
				excelSheet.VPageBreaks.Add (ExcelRangeHelper.Rectangle2Range (excelSheet, pageBreak.m_rcLocation)).Type =XlPageBreak.xlPageBreakManual;
			}

			foreach (var pageBreak in pageBreaks.m_arHorizontalPageBreaks)
			{
				excelSheet.HPageBreaks.Add(ExcelRangeHelper.Rectangle2Range(excelSheet, pageBreak.m_rcLocation)).Type = XlPageBreak.xlPageBreakManual;
			}
		}

		#endregion

		/// <summary>
		/// Only picture shapes are kept. Size and position are stored as shape points, and the
		/// picture goes through the clipboard as a bitmap, replacing whatever the clipboard held.
		/// It is then re-encoded as PNG and stored as base64 under imageBytes. If the clipboard has
		/// no image afterwards, the picture is silently dropped.
		/// </summary>
		public static void CaptureImage(Shape oImageShape, List <UiRange> uiRanges)
		{
			if (oImageShape.IsNull() || oImageShape.Type != Microsoft.Office.Core.MsoShapeType.msoPicture)
			{
				return;
			}

			// Store the Photos
			UiRange neonRange = new UiRange ();
			neonRange.maps = new Dictionary<string, object> ();
			neonRange.values = new List<string> ();

			neonRange.maps.Add("imageWidth", oImageShape.Width);
			neonRange.maps.Add("imageHeight", oImageShape.Height);
			neonRange.maps.Add("imageLeft", oImageShape.Left);
			neonRange.maps.Add("imageTop", oImageShape.Top);

			oImageShape.CopyPicture (Microsoft.Office.Interop.Excel.XlPictureAppearance.xlScreen, Microsoft.Office.Interop.Excel.XlCopyPictureFormat.xlBitmap);

			if (!Clipboard.ContainsImage ())
			{
				return;
			}

			Image image = Clipboard.GetImage();
			MemoryStream imageStreamSource = new MemoryStream();
			image.Save (imageStreamSource, ImageFormat.Png);

			neonRange.maps.Add ("imageBytes", Convert.ToBase64String (imageStreamSource.ToArray ()));
			neonRange.type = "IMAGE";

			uiRanges.Add (neonRange);
		}

		/// <summary>
		/// Records the chart's anchor cells, widget type, title, style, plot orientation, geometry
		/// and per-series properties. The range bounds come from the cells its series formulas
		/// reference. A chart whose data range cannot be resolved is skipped. Any exception shows a
		/// message naming the chart type, selects the chart, logs, and rethrows, which aborts the
		/// whole capture.
		/// </summary>
		public static void CaptureChart(ChartObject chart1, List <UiRange> uiRanges)
		{
			try
			{
				XlChartType chartType = chart1.Chart.ChartType;

				UiRange neonRange = new UiRange ();
				neonRange.maps = new Dictionary<string, object> ();
				neonRange.values = new List<string> ();

				neonRange.maps.Add("rangeEndRow", chart1.BottomRightCell.Row);
				neonRange.maps.Add("rangeStartColumn", chart1.TopLeftCell.Column);
				neonRange.maps.Add("rangeStartRow", chart1.TopLeftCell.Row);
				neonRange.maps.Add("rangeEndColumn", chart1.BottomRightCell.Column);

				
				// Defines the right Neon Widget to be used for this type.
				switch (chartType)
				{
					// Only the listed bar and pie types are mapped explicitly; every other type,
					// column charts included, is sent as Line.
					case XlChartType.xlBarClustered:
					case XlChartType.xlBarOfPie:
					case XlChartType.xlBarStacked:
					case XlChartType.xlBarStacked100:
						neonRange.maps.Add("type", "Bar");
						break;

					case XlChartType.xl3DPie:
					case XlChartType.xlPie:
					case XlChartType.xl3DPieExploded:
					case XlChartType.xlPieExploded:
					case XlChartType.xlPieOfPie:
						neonRange.maps.Add("type", "Pie");
						break;

					default:
						neonRange.maps.Add("type", "Line");
						break;
				}

				// Take the title of the chart
				string title = "";
				if (chart1.Chart.HasTitle)
				{
					title = chart1.Chart.ChartTitle.Text;
				}

				neonRange.maps.Add("title", title);
				neonRange.maps.Add("rangeChartType", chart1.Chart.ChartType);
				neonRange.maps.Add("rangeChartStyle", chart1.Chart.ChartStyle);

				// ChartColor is read only when the COM chart exposes it, so rangeChartColor may be
				// missing from the map.
				if (NeonExtensions.COMPropertyExists(chart1.Chart, "ChartColor", true))
				{
					neonRange.maps.Add("rangeChartColor", chart1.Chart.ChartColor);
				}

				neonRange.maps.Add("rangeChartPlotBy", chart1.Chart.PlotBy);
				neonRange.maps.Add("rangeChartWidth", chart1.Width);
				neonRange.maps.Add("rangeChartHeight", chart1.Height);
				neonRange.maps.Add("rangeChartLeft", chart1.Left);
				neonRange.maps.Add("rangeChartTop", chart1.Top);

				// Activate the chart so it will capture the correct active trendlines
				chart1.Activate();
				ExtractSeriesInfo (chart1, neonRange);

				Range chartDataRange = GetChartDataRange (chart1);
				if (chartDataRange.IsNull()) { return; }

				neonRange.startRow = chartDataRange.Row;
				neonRange.startColumn = chartDataRange.Column;
				neonRange.endRow = chartDataRange.Row + chartDataRange.Rows.Count - 1;
				neonRange.endColumn = chartDataRange.Column + chartDataRange.Columns.Count - 1; 
				neonRange.type = "CHART";

				uiRanges.Add (neonRange);
			}
			catch (Exception ex)
			{
				Chart chart = chart1.Chart;
				UserNotification.ShowMessage (string.Format(Properties.Resources.Capture_Chart_Not_Supported, chart.ChartType.ToString()));
				chart.ChartArea.Select();
				Logger.Log(ex, LogLevel.Error);
				throw new Exception ("");
			}
		}

		/// <summary>
		/// Keyed by series name, so a later series with the same name overwrites an earlier one.
		/// The version marker goes in with the map. If any series fails, the error is logged and
		/// neither key is written.
		/// </summary>
		private static void ExtractSeriesInfo (ChartObject chart1, UiRange neonRange)
		{
			Dictionary <string, ChartSeriesProps> mapSeriesProps = new Dictionary<string, ChartSeriesProps> ();

			// Extract series properties, foreach series take the color and position
			try
			{
				// Series are printed or supported by Excel Reader in a specific order and so they must be extracted so.
				foreach (Series curSeries in chart1.Chart.SeriesCollection (Type.Missing))
				{
					ChartSeriesProps seriesProps = new ChartSeriesProps ();
					ExtractPointsInfo (curSeries, seriesProps);
					ExtractSeriesRanges (curSeries, seriesProps);
					mapSeriesProps[curSeries.Name] = seriesProps;
				}

				neonRange.maps ["seriesProperties"] = mapSeriesProps;
				neonRange.maps ["seriesPropertiesVersion"] = 2;
			}
			catch (Exception x)
			{
				Logger.Log (x, LogLevel.Error);
			}
		}

		/// <summary>
		/// Line series take their colour from each point's border. Other series take the fill and
		/// line foreground colours only when Excel reports them as RGB; any other colour type
		/// leaves that field at its default.
		/// </summary>
		private static void ExtractPointsInfo (Series oSeries, ChartSeriesProps oSeriesProps)
		{
			bool bIsLine = (XlChartType.xlLine == oSeries.ChartType);
			foreach (Point oPoint in oSeries.Points (Type.Missing))
			{
				ChartSeriesPointProps seriesPointProps = new ChartSeriesPointProps ();
				if (bIsLine)
				{
					seriesPointProps.m_rgbFormatLineForecolor = (int)oPoint.Border.Color;
				}
				else
				{
					FillFormat theFill = oPoint.Format.Fill;
					LineFormat theLine = oPoint.Format.Line;

					if (theFill.ForeColor.Type == Microsoft.Office.Core.MsoColorType.msoColorTypeRGB)
					{
						seriesPointProps.m_rgbFormatFillForecolor = theFill.ForeColor.RGB;
					}

					if (theLine.ForeColor.Type == Microsoft.Office.Core.MsoColorType.msoColorTypeRGB)
					{
						seriesPointProps.m_rgbFormatLineForecolor = theLine.ForeColor.RGB;
					}
				}

				oSeriesProps.m_arPoints.Add (seriesPointProps);
			}
		}

		/// <summary>
		/// Feeds every parsed reference (name, categories and values) of every series into
		/// ExcelRangeHelper and asks it for one continuous range on the chart's sheet. A series
		/// whose formula does not parse contributes nothing.
		/// </summary>
		public static Range GetChartDataRange(ChartObject oChart)
		{
			ExcelRangeHelper rngFinder = new ExcelRangeHelper();
			foreach (Series curSeries in oChart.Chart.SeriesCollection (Type.Missing))
			{
				RangeRect[] oRanges = new RangeRect[3];

				if (ExtractRangesFromSeriesFormula (curSeries, out oRanges))
				{
					foreach (RangeRect oSeriesRange in oRanges)
					{
						rngFinder.AddRange (oSeriesRange);
					}
				}
			}

			Range rcRanges = rngFinder.GetContiniousRange (oChart.Parent);

			return rcRanges;
		}

		/// <summary>
		/// Parses a SERIES formula into up to three rectangles, for name, categories and values.
		/// Each argument is either plain text without commas or parentheses, or a parenthesised
		/// group. For example, "=SERIES(Sheet1!R1C2,Sheet1!R2C1:R5C1,Sheet1!R2C2:R5C2,1)" gives
		/// (1,2,1,2), (2,1,5,1) and (2,2,5,2). An empty argument leaves its slot at the default,
		/// and an unparsable reference returns false.
		/// </summary>
		public static bool ExtractRangesFromSeriesFormula (Series oSeries, out RangeRect[] oRanges)
		{
			oRanges = new RangeRect[3];
			Match match = Regex.Match(oSeries.FormulaR1C1.Trim(), @"^=SERIES\(([^\(\),]*|\(.+\)),([^\(\),]*|\(.+\)),([^\(\),]*|\(.+\)),\d+\)$");

			if (match.Success && match.Groups.Count == 4)
			{
				for (int i = 0; i < 3; i++)
				{
					string sR1C1 = match.Groups[i + 1].Value;
					sR1C1 = sR1C1.Trim();

					if (sR1C1.Length > 0)
					{
						// The pattern is not anchored, so a sheet prefix is ignored and only the
						// first cell or cell-to-cell reference in the argument is used.
						Match match2 = Regex.Match(sR1C1, @"(R\d+C\d+):{0,1}(R\d+C\d+){0,1}");

						if (match2.Success && match2.Groups.Count == 3)
						{
							int iRow1;
							int iCol1;
							int iRow2;
							int iCol2;
							RangeRect oRange;

							if (match2.Groups[2].Value.Length == 0)
							{
								if (ExtractRowColFromR1C1 (match2.Groups[1].Value, out iRow1, out iCol1))
								{
									oRange = new RangeRect (iRow1, iCol1, iRow1, iCol1);
								}
								else
								{
									return false;
								}
							}
							else if (ExtractRowColFromR1C1 (match2.Groups[1].Value, out iRow1, out iCol1) &&
									 ExtractRowColFromR1C1 (match2.Groups[2].Value, out iRow2, out iCol2))
							{
									oRange = new RangeRect(iRow1, iCol1, iRow2, iCol2);
							}
							else
							{
								return false;
							}

							oRanges[i] = oRange;
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Like ExtractRangesFromSeriesFormula, but it keeps every part of a parenthesised union by
		/// stripping the parentheses and splitting on commas. For example,
		/// "(Sheet1!R2C2:R3C2,Sheet1!R5C2)" yields (2,2,3,2) and (5,2,5,2). Slot 0 becomes rcName
		/// (its first rectangle or null), slot 1 arLabels, slot 2 arValues, and the trailing number
		/// becomes iIndex.
		/// </summary>
		public static bool ExtractSeriesRanges (Series oSeries, ChartSeriesProps oSeriesProps)
		{			
			Match match = Regex.Match(oSeries.FormulaR1C1.Trim(), @"^=SERIES\(([^\(\),]*|\(.+\)),([^\(\),]*|\(.+\)),([^\(\),]*|\(.+\)),(\d+)\)$");

			if (match.Success && match.Groups.Count == 5)
			{
				for (int i = 0; i < 3; i++)
				{
					List <RectJS> arRanges = new List<RectJS>();
					string sR1C1 = match.Groups[i + 1].Value;
					sR1C1 = sR1C1.Trim();

					if (sR1C1.Length > 0)
					{
						sR1C1 = sR1C1.Replace ("(", "");
						sR1C1 = sR1C1.Replace(")", "");
						foreach (var singleRangeR1C1 in sR1C1.Split (',').ToList())
						{
							Match match2 = Regex.Match(singleRangeR1C1, @"(R\d+C\d+):{0,1}(R\d+C\d+){0,1}");

							if (match2.Success && match2.Groups.Count == 3)
							{
								int iRow1;
								int iCol1;

								if (match2.Groups[2].Value.Length == 0)
								{
									if (ExtractRowColFromR1C1(match2.Groups[1].Value, out iRow1, out iCol1))
									{
										arRanges.Add (new RectJS (iRow1, iCol1, iRow1, iCol1));
									}
								}
								else
								{
									int iRow2;
									int iCol2;
									if (ExtractRowColFromR1C1(match2.Groups[1].Value, out iRow1, out iCol1) &&
											 ExtractRowColFromR1C1(match2.Groups[2].Value, out iRow2, out iCol2))
									{
										arRanges.Add (new RectJS(iRow1, iCol1, iRow2, iCol2));
									}
								}

								// These assignments repeat after each part is parsed, so the final
								// state reflects all parts of the argument.
								if (i == 0) { oSeriesProps.rcName = arRanges.Count > 0 ? arRanges[0] : null; }
								else if (i == 1) { oSeriesProps.arLabels = arRanges; }
								else if (i == 2) { oSeriesProps.arValues = arRanges; }
							}
						}
					}
				}

				oSeriesProps.iIndex =Convert.ToInt32(match.Groups[4].Value);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes the first R&lt;digits&gt;C&lt;digits&gt; in the text; for example, "R12C3" gives
		/// row 12 and column 3. Without a match, both outputs are 0 and the result is false. Digits
		/// beyond the int range make Convert.ToInt32 throw.
		/// </summary>
		public static bool ExtractRowColFromR1C1 (string sR1C1, out int iRow, out int iCol)
		{
			iRow = iCol = 0;
			Match match = Regex.Match(sR1C1, @"R(\d+)C(\d+)");

			if (match.Success && match.Groups.Count == 3)
			{
				iRow = Convert.ToInt32(match.Groups[1].Value);
				iCol = Convert.ToInt32(match.Groups[2].Value);
				return true;
			}

			return false;
		}

		/// <summary>
		/// For example, row 4 and column 2 give "R4C2".
		/// </summary>
		public static string R1C1FromRowCol (int iRow, int iCol)
		{
			return string.Format ("R{0}C{1}", iRow, iCol);
		}

		/// <summary>
		/// A single cell is written as "R4C2" and a larger block as "R4C2:R9C3". With a sheet, the
		/// name is wrapped in single quotes, giving for example "'Data'!R4C2:R9C3".
		/// </summary>
		public static string R1C1FromRectJS (RectJS rcRectJS, Microsoft.Office.Interop.Excel.Worksheet oSheet)
		{
			string sR1C1 = "";

			if (rcRectJS.iRowStart == rcRectJS.iRowEnd && 
				rcRectJS.iColStart == rcRectJS.iColEnd)
			{
				sR1C1 = R1C1FromRowCol (rcRectJS.iRowStart, rcRectJS.iColStart);
			}
			else
			{
				sR1C1 = string.Format ("{0}:{1}", R1C1FromRowCol (rcRectJS.iRowStart, rcRectJS.iColStart), R1C1FromRowCol (rcRectJS.iRowEnd, rcRectJS.iColEnd));
			}

			if (!oSheet.IsNull())
			{
				sR1C1 = string.Format ("'{0}'!{1}", oSheet.Name, sR1C1);
			}

			return sR1C1;
		}

		/// <summary>
		/// Lays the flat formula list out row-major, m_iColumnCount cells per row, starting at the
		/// given cell. For example, with 3 columns, item 4 lands one row down and one column right.
		/// Each item is written either as a live formula, after ProtectSheet is called with false,
		/// or as comment text. Progress is reported every 500 items.
		/// </summary>
		public static void PasteCellFormulas (Microsoft.Office.Interop.Excel.Application excelApp, 
			Microsoft.Office.Interop.Excel.Worksheet excelSheet, int selectCellRow, int selectCellColumn, 
			NeonGlobals.NeonFormulaRange oCellFormulas, bool bOutputExcelFormulas)
		{
			ProgressScope.UpdateSummary (Properties.Resources.Progress_Summary_PasteNeonFormulas);
			if (bOutputExcelFormulas)
			{
				RangeProcessorExcel.ProtectSheet (excelSheet, false);
			}

			int iRow = 0;
			int iCol = 0;
			
			int iTotalCount = oCellFormulas.m_arFormulas.Count;
			for (int i = 0; i < iTotalCount; i++)
			{
				if (i % 500 == 0)
				{
					ProgressScope.UpdateSummary (string.Format (Properties.Resources.Progress_Summary_PasteNeonFormulas_Counter, i, iTotalCount));
				}

				string sCellLabel = RangeProcessorExcel.getCellLabel(selectCellRow + iRow, selectCellColumn + iCol);
				Range range = excelSheet.Range[sCellLabel, sCellLabel];

				var dataPoint = oCellFormulas.m_arFormulas[i];

				if (bOutputExcelFormulas)
				{
					RangeProcessorExcel.SetRangeNeonFormula(range, dataPoint, "");
				}
				else
				{
					RangeProcessorExcel.SetRangeComment (range, dataPoint.ToNeonFormula(), true);
				}

				iCol++;

				// The wrap test runs after the increment, so an m_iColumnCount of 0 never wraps
				// and every item goes on one row.
				if (iCol == oCellFormulas.m_iColumnCount)
				{
					iCol = 0;
					iRow++;
				}
			}
		}

		/// <summary>
		/// Each Set* helper below builds one ExcelRangeObject from 1-based start coordinates and
		/// counts, and appends it to a different ExcelRanges list. The maps dictionary is stored as
		/// the same instance the UiRange holds. This one feeds Members, the list
		/// ScanRangesWithTableID and CalcNumberOfBlankLines work on.
		/// </summary>
		public static void SetRangeValues(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, string tableId, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();
			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.TableId = tableId;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;
			excelRanges.Members.Add(excelRangeObject);
		}

		public static void SetRangeDropDown(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, string tableId, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();
			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.TableId = tableId;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;
			excelRanges.DropDowns.Add(excelRangeObject);
		}

        /// <summary>
        /// The Formats list carries more than cell formats: chart, image and GLOBAL page-setup
        /// entries arrive here too, told apart by their type string.
        /// </summary>
        public static void SetRangeFormats(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, Dictionary<string, object> mapSupplementalInfo)
        {
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();

			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;

			excelRanges.Formats.Add(excelRangeObject);
		}

		public static void SetRangeAttachments(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();

			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;

			excelRanges.Attachments.Add(excelRangeObject);
		}

		/// <summary>
		/// Comment ranges get no TableId and no supplemental map; Values holds one formula text per
		/// cell.
		/// </summary>
		public static void SetRangeComments(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();
			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRanges.Comments.Add(excelRangeObject);
		}

		public static void SetFormulaRangeAttachments(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();

			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;

			excelRanges.FormulaAttachment.Add(excelRangeObject);
		}

		public static void SetSignalsRange(ExcelRanges excelRanges, 
			int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = GetExcelRange (startRow, startColumn, rowCount, columnCount, values, type, mapSupplementalInfo);
			excelRanges.Signals.Add(excelRangeObject);
		}

		/// <summary>
		/// Builds a range object without adding it to any list. SIGNAL and PREDICT_CHART entries
		/// use it, and their TableId stays unset.
		/// </summary>
		private static ExcelRangeObject GetExcelRange (int startRow, int startColumn, int rowCount, int columnCount, 
			List<string> values, string type, Dictionary<string, object> mapSupplementalInfo)
		{
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();
			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			excelRangeObject.m_mapSupplementalInfo = mapSupplementalInfo;
			return excelRangeObject;
		}

		#endregion
	}
}
