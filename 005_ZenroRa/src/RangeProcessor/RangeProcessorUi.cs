/*
 * Converts a UI range payload (a UiObject holding UiRange items) into an ExcelRanges container,
 * and back again, and reads and writes display options kept in an options map.
 * UiRangesToExcelRanges copies each UiRange into an ExcelRangeObject and passes every typed range
 * to getExcelRangeType. That method files the range into the list of ExcelRanges that matches its
 * type, or, for HYPERLINK and FORMAT, turns it into separate Formats entries through
 * SetRangeFormats. ExcelRangesToUiRanges rebuilds uiObject.ranges from four of those lists and
 * copies dirty cells and options back. The AdhocDisplayOptions helpers store their values as a
 * string map under the "runtimeDisplayOptions" key of an options dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenroRa.UiApi;
using NorvoNor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using static NorvoNor.MemberSelectorTreeDlg;
using ZenroRa.ReportDesignApi;
using ExcelShared.RangeProcessor;

namespace ZenroRa.RangeProcessor {
	public class RangeProcessorUi {
		/// <summary>
		/// Copies geometry, values, type, dimension name, table id, maps and hierarchy roots from
		/// each UiRange, in list order. Only getExcelRangeType decides which ExcelRanges list
		/// receives the new object.
		/// </summary>
		public static ExcelRanges UiRangesToExcelRanges(UiObject uiObject) {

			ExcelRanges excelRanges = new ExcelRanges();
			excelRanges.m_Options = uiObject.options;
			// A missing "formulasInfo" entry falls back to an empty JArray, so m_formulaInfo
			// becomes an empty list rather than null.
			excelRanges.m_formulaInfo = uiObject.@params.GetOption("formulasInfo", new JArray()).ToObject<List<string>>();
			for(int iRangeIndex = 0; iRangeIndex < uiObject.ranges.Count; iRangeIndex++) {
				UiRange uiRange = uiObject.ranges[iRangeIndex];
				ExcelRangeObject excelRange = new ExcelRangeObject();
				// End coordinates are inclusive. For example, startColumn 2 and endColumn 4 give
				// ColumnCount 3, and rows are counted the same way.
				excelRange.ColumnCount = uiRange.endColumn - uiRange.startColumn + 1;
				excelRange.RowCount = uiRange.endRow - uiRange.startRow + 1;
				excelRange.StartColumn = uiRange.startColumn;
				excelRange.StartRow = uiRange.startRow;
				excelRange.Values = uiRange.values;
				excelRange.Type = uiRange.type;
				excelRange.Name = uiRange.dimension;
				excelRange.TableId = uiRange.tableId;
				// The supplemental map is assigned straight from the UI range, so the Is…Dropdown
				// and Get…Members helpers read the keys the UI sent.
				excelRange.m_mapSupplementalInfo = uiRange.maps;
                
                excelRange.hierarchyRoots = uiRange.hierarchyRoots;

				// A range whose type is null or empty is built but never added to any list, so it
				// is dropped from the result.
				if(!string.IsNullOrEmpty(excelRange.Type)) {
                    getExcelRangeType(excelRanges, uiRange, excelRange);
				}
			}
			
			return excelRanges;
		}

        /// <summary>
        /// Matches Type case-sensitively against fixed names, and any unmatched non-empty type goes
        /// to Members. HYPERLINK and FORMAT never store the range itself; they only add new entries
        /// to Formats.
        /// </summary>
        private static void getExcelRangeType(ExcelRanges excelRanges, UiRange oUIRange, ExcelRangeObject excelRange)
        {
            string type = excelRange.Type;
            switch (type)
            {
                case "SIGNAL":
                    excelRanges.Signals.Add(excelRange);
                    return;
                case "PREDICT_CHART":
                    excelRanges.PredictChart.Add(excelRange);
                    return;
                case "DROPDOWN":
                    excelRanges.DropDowns.Add(excelRange);
                    return;
                case "COMMENT":
                    excelRanges.Comments.Add(excelRange);
                    return;
                case "HYPERLINK":
                    // Adds one Formats entry over the whole range, with the single value
                    // "hyperlink_NoAddress" and apply_to_column false.
                    SetRangeFormats(excelRanges, excelRange.StartRow, excelRange.StartColumn, excelRange.RowCount, excelRange.ColumnCount, new List<string>() { "hyperlink_NoAddress" }, "hyperlinkcell", false);
                    return;
                case "FORMAT":
                {
                    //applying the format
                    int iNumOfColumn = oUIRange.endColumn - oUIRange.startColumn + 1;
                    int iNumOfRow = oUIRange.endRow - oUIRange.startRow + 1;
                    int startCol = oUIRange.startColumn;
                    int startRow = oUIRange.startRow;
                    UiRange range = oUIRange;
                    // Every format key found in maps adds its own Formats entry over the same
                    // cells. A range carrying both "bold" and "italic" yields two entries. maps
                    // must be non-null here, or ContainsKey throws.
                    if (range.maps.ContainsKey("bold"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { "true" }, "boldcell");
                    }
                    if (range.maps.ContainsKey("italic"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { "true" }, "italiccell");
                    }
                    if (range.maps.ContainsKey("hyperlink"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { "true" }, "hyperlinkcell");
                    }
                    if (range.maps.ContainsKey("background_long"))
                    {
                        // Colour values are passed on as the ToString text of whatever object the
                        // map holds.
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["background_long"].ToString() }, "bkcolorcell");
                    }
                    if (range.maps.ContainsKey("color_long"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["color_long"].ToString() }, "fontcolorcell");
                    }
                    if (range.maps.ContainsKey("indent"))
                    {
                        // "indent" must be a JArray of ints, one per row. Each row gets a one-row
                        // entry whose value is the indent minus one. For example, [1,3] at
                        // startRow 5 gives row 5 value "0" and row 6 value "2".
                        List<int> lstIndent = ((JArray)range.maps["indent"]).ToObject<List<int>>();
                        for (int indentCount = 0; indentCount < lstIndent.Count; indentCount++)
                        {
                            RangeProcessorUi.SetRangeFormats(excelRanges, startRow + indentCount, startCol, 1, iNumOfColumn, new List<string>() { (lstIndent[indentCount] - 1).ToString() }, "indentcell");
                        }
                    }
                    if (range.maps.ContainsKey("width"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["width"].ToString() }, "columnwidthcell");
                    }
                    if (range.maps.ContainsKey("underline"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["underline"].ToString() }, "underlinecell");
                    }
                    // A number format is added only when both "numeric_format" and "decimal_place"
                    // are present. The format string comes from
                    // ReportDesignProcessor.ExtractExcelNumberFormat applied to the whole range.
                    if (range.maps.ContainsKey("numeric_format") && oUIRange.maps.ContainsKey("decimal_place"))
                    {
                        // When "apply_to_column" is absent it defaults to false, and the value is
                        // stored on the entry through SetRangeFormats.
                        bool bApplyToColumn = range.maps.GetOption("apply_to_column", false);
                        string strNumberFormat = ReportDesignProcessor.ExtractExcelNumberFormat(range);
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { strNumberFormat }, "numberformatcell", bApplyToColumn);
                    }
                    if (range.maps.ContainsKey("align"))
                    {
                        bool bApplyToColumn = range.maps.GetOption("apply_to_column", false);
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["align"].ToString() }, "aligncell", bApplyToColumn);
                    }
                    if (range.maps.ContainsKey("text_format"))
                    {
                        bool bApplyToColumn = range.maps.GetOption("apply_to_column", false);
                        // "@" is the Excel number format that marks cells as text.
                        string strFormat = "@";
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { strFormat }, "textformatcell", bApplyToColumn);
                    }
                    if (range.maps.ContainsKey("read_only"))
                    {
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { range.maps["read_only"].ToString() }, "read_only");
                    }
                    // Convert.ToBoolean accepts only "True" or "False", in any case, so any other
                    // text in "freezePane" throws FormatException.
                    if (range.maps.ContainsKey("freezePane") && System.Convert.ToBoolean(range.maps["freezePane"].ToString()))
                    {
                        // The Rectangle receives endColumn and endRow as X and Y, and startColumn
                        // and startRow as Width and Height. Whatever reads this serialized value
                        // must use the same field order.
                        string strRectangleInfo = JsonConvert.SerializeObject(new Rectangle(range.endColumn, range.endRow, range.startColumn, range.startRow));
                        SetRangeFormats(excelRanges, startRow, startCol, iNumOfRow, iNumOfColumn, new List<string>() { strRectangleInfo }, "freezepane");
                    }
                    return;
                }
                case "ATTACHMENT":
                    excelRanges.Attachments.Add(excelRange);
                    return;
                case "FORMULA_ATTACHMENT":
                    excelRanges.FormulaAttachment.Add(excelRange);
                    return;
                default:
                    excelRanges.Members.Add(excelRange);
                    return;
            }
        }

        /// <summary>
        /// Replaces uiObject.ranges with a new list and appends Members, Comments, DropDowns and
        /// Signals in that order. Formats, Attachments, FormulaAttachment and PredictChart are not
        /// sent back to the UI.
        /// </summary>
        public static void ExcelRangesToUiRanges(UiObject uiObject, ExcelRanges excelRanges) {

			// Clear the existing ranges that were passed from Tm1 Neon.
			uiObject.ranges = new List<UiRange>();

			// Put the excel ranges in the ui ranges object.
			uiObject.AddExcelRange(excelRanges.Members);
            uiObject.AddExcelRange(excelRanges.Comments);
            uiObject.AddExcelRange(excelRanges.DropDowns);
            uiObject.AddExcelRange(excelRanges.Signals);

            // Dirty cells and options are assigned from excelRanges, replacing whatever the UI
            // object held before.
            uiObject.dirtyCells = excelRanges.m_arDirtyCells;

            // params is replaced by the value AutoRefreshLocation.SetAutoRefreshLocation returns
            // for it.
            uiObject.@params = AutoRefreshLocation.SetAutoRefreshLocation(uiObject.@params);

            // Send the extra options back to the UI.
            uiObject.options = excelRanges.m_Options;
		}


        /// <summary>
		/// Set the format and apply to the excelrange object..
		/// </summary>
		/// <param name="excelRanges">ExcelRanges object where formats need to set.</param>
		/// <param name="startRow">StartRow for formatted Values.</param>
		/// <param name="startColumn">StartColumn for formatted Values.</param>
		/// <param name="rowCount">Number of row needs to formatted.</param>
		/// <param name="columnCount">Number of column needs to formatted.</param>
		/// <param name="values">List of string that has all Values need to set.</param>
		/// <param name="type">Format type to apply.</param>
		private static void SetRangeFormats(ExcelRanges excelRanges, int startRow, int startColumn, int rowCount, int columnCount, List<string> values, string type, bool bApplyToColumn = false) {
			ExcelRangeObject excelRangeObject = new ExcelRangeObject();
			excelRangeObject.ColumnCount = columnCount;
			excelRangeObject.RowCount = rowCount;
			excelRangeObject.StartColumn = startColumn;
			excelRangeObject.StartRow = startRow;
			excelRangeObject.Values = values;
			excelRangeObject.Type = type;
			// The object is new, so the Add inside setMapSupplementalInfo cannot meet a duplicate
			// key here. Name and TableId stay unset on format entries.
			excelRangeObject.setMapSupplementalInfo("apply_to_column", bApplyToColumn);
			excelRanges.Formats.Add(excelRangeObject);
		}

        /// <summary>
        /// Does nothing when excelRanges is null; otherwise it updates excelRanges.m_Options in
        /// place.
        /// </summary>
        public static void SetAdhocDisplayOptions(ExcelRanges excelRanges, AdhocDisplayOptions eDisplayOption, string sValue)
        {
            if (excelRanges.IsNull())
            {
                return;
            }
            SetAdhocDisplayOptions(excelRanges.m_Options, eDisplayOption, sValue);
        }

        public static void SetAdhocDisplayOptions(Dictionary<string, object> mapOptions, AdhocDisplayOptions eDisplayOption, string sValue)
        {
            if (mapOptions.IsNull())
            {
                return;
            }
            // Read-modify-write. The nested map is read, with an empty default, the enum name is
            // set as the key, and the result is stored back as a new JObject, so other display
            // options are kept.
            var dictObject = mapOptions.GetOption("runtimeDisplayOptions", new JObject()).ToObject<Dictionary<string, string>>();
            dictObject[eDisplayOption.ToString()] = sValue;
            mapOptions["runtimeDisplayOptions"] = JObject.FromObject(dictObject);
        }

        public static string GetAdhocDisplayOptions(ExcelRanges excelRanges, AdhocDisplayOptions eDisplayOption, string sDefaultValue)
        {
            string sValue = sDefaultValue;
            if (excelRanges.NotNull())
            {
                sValue = GetAdhocDisplayOptions(excelRanges.m_Options, eDisplayOption, sDefaultValue);
            }
            return sValue;
        }
        /// <summary>
        /// Returns the caller's default when the map is null, when it has no
        /// "runtimeDisplayOptions" entry, or when that entry lacks this option's key.
        /// </summary>
        public static string GetAdhocDisplayOptions(Dictionary<string, object> mapOptions, AdhocDisplayOptions eDisplayOption, string sDefaultValue)
        {
            if (mapOptions.NotNull())
            {
                var dictObject = mapOptions.GetOption("runtimeDisplayOptions", new JObject()).ToObject<Dictionary<string, string>>();
                if(dictObject.ContainsKey(eDisplayOption.ToString()))
                {
                    sDefaultValue = dictObject[eDisplayOption.ToString()];
                }
            }
            return sDefaultValue;
        }
        /// <summary>
        /// Member names are used verbatim, case included, as keys in "runtimeDisplayOptions".
        /// Renaming a member changes the stored key, and values saved under the old name are no
        /// longer found.
        /// </summary>
        public enum AdhocDisplayOptions
        {
            Decimal,
            dimensionNumberFormat,
            displayOption,
            format,
            indent,
            repeatMembers,
            showHidden,
            suppressColumns,
            suppressRows,
            width,
        }
    }
}
