/*
 * Describes the JSON objects exchanged with the shared NorvoNor UI layer and converts between the
 * local and shared types. UiDataPoint is a cell formula made of a type tag, model,
 * dimension-to-member map, selection, filters and attributes. ToNeonFormula writes it and
 * FromNeonFormula reads it back, compressing and restoring cascade-member filters on the way.
 * UiObject bundles a command with its ranges, params and options. UiRange locates a dimension
 * block on the sheet, and UiState looks up a ribbon item's state in a sheet's params under
 * ribbonItems.
 */
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa.UiApi
{
	public class UiDataPoint
	{
		/// <summary>
		/// Invalid is what GetFormulaType returns for any unrecognised tag; SetType throws if given
		/// it.
		/// </summary>
		public enum Type
		{
			Invalid = 0,

			DataPoint,
			Member,
			POV,
			CascadeMember,
			FormulaReference,
		}

		/// <summary>
		/// Goes through the formula text, so it runs ToNeonFormula with its side effects: the
		/// global last model is set and a cascade member's filters move into filtersCompressed.
		/// </summary>
		public static implicit operator NorvoNor.UiApi.UiDataPoint (UiDataPoint oDP)
		{
			return NorvoNor.UiApi.UiDataPoint.FromNeonFormula(oDP.ToNeonFormula());
		}

		public UiDataPoint()
		{
			this.model = "";
			this.members = new Dictionary<string, string>();
			this.selection = new List<NorvoNor.MemberSelectorTreeDlg.SelectedMember>();
			this.filters = new List<MemberFilter>();
			this.orientationVertical = false;
			this.attributes = new Dictionary<string, object>();

			SetType(Type.DataPoint);
		}

		public const string StringTypeDataPoint 			= "@Data";
		public const string StringTypeMember				= "@Member";
		public const string StringTypePOV					= "@POV";
		public const string StringTypeCascadeMember			= "@CascadeMember";
		public const string StringTypeFormulaReference		= "@FormulaReference";

        public string type { get; set; }
		public string model { get; set; }

        public List<string> sharedModels;

		public Dictionary<string, object> attributes { get; set; }

		public string display { get; set; }

		public string targetDisplay { get; set; }

		public string dimension { get; set; }

		public bool orientationVertical { get; set; }

		// member filters
		public List<MemberFilter> filters { get; set; }
		/// <summary>
		/// Set only while in serialized form: the filters of a cascade member as zipped JSON text.
		/// </summary>
		public string filtersCompressed { get; set; }

		/// <summary>
		/// Changes this object before writing it: for a cascade member with filters, they are
		/// zipped into filtersCompressed and filters becomes null, so the JSON carries one compact
		/// string. Null properties are left out of the indented output.
		/// </summary>
		public string ToNeonFormula()
		{	
			NeonGlobals.m_sLastFormulaModel = model;
			if (GetFormulaType() == Type.CascadeMember && filters != null)
			{
				filtersCompressed = NorvoNor.StringCompression.Zip(JsonConvert.SerializeObject(filters));
				filters = null;
			}

			var oSettings = new JsonSerializerSettings();
			oSettings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, oSettings);
		}

		/// <summary>
		/// Gives null when the text fails to parse, with the exception logged, or when it parses to
		/// null. A formula with no type tag is read as a data point, and compressed cascade filters
		/// are unzipped back into filters.
		/// </summary>
		public static UiDataPoint FromNeonFormula(string sFormula)
		{
			try
			{
				UiDataPoint oDP = JsonConvert.DeserializeObject<UiDataPoint>(sFormula);

				if (false == oDP.IsNull())
				{
					if (oDP.type.IsNull())
					{
						oDP.SetType(Type.DataPoint);
					}
                     
                    if (oDP.GetFormulaType() == Type.CascadeMember &&
						false == string.IsNullOrWhiteSpace(oDP.filtersCompressed))
                    {
                        oDP.filters = JsonConvert.DeserializeObject<List<MemberFilter>>(NorvoNor.StringCompression.Unzip(oDP.filtersCompressed));
                        oDP.filtersCompressed = null;
                    }
				}

				return oDP;
			}
			catch (Exception e)
			{
				NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Error);
			}

			return null;
		}

		/// <summary>
		/// Reads the formula stored for the selection and parses it. Each member value recognised
		/// as a cell reference is replaced by that cell's current Value2 as text, or null for an
		/// empty cell. Errors are logged and give null.
		/// </summary>
		public static UiDataPoint GetSelectedCellDataPoint(Excel.Range oSelection)
		{
			try
			{
				string sCellRef;
				bool bReturnCellValue;
				UiDataPoint oAdhocCell = FromNeonFormula(RangeProcessorExcel.GetRangeNeonFormulaDefinition(oSelection));
				if (oAdhocCell.NotNull() && oAdhocCell.members.NotNull())
				{
			   		// Overwriting a value keeps the key set, so the count and the key at each
			   		// index stay fixed during the loop.
			   		for (int i=0; i<oAdhocCell.members.Values.Count; i++)
					{
						string sMemberValue = oAdhocCell.members.ElementAt(i).Value;
						if (NorvoNor.NeonFormulaManager.MemberData.IsValueCellRef(sMemberValue, out sCellRef, out bReturnCellValue))
						{
							sMemberValue = NeonGlobals.excelApplication.Range[sCellRef].Value2?.ToString();
							oAdhocCell.members[oAdhocCell.members.ElementAt(i).Key] = sMemberValue;
						}
					}
				}
				return oAdhocCell;
			}
			catch (Exception e)
			{
				NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Error);
			}
			return null;
		}

		/// <summary>
		/// Writes only the members map as compact JSON, e.g. {"Account":"A","Period":"Jan"};
		/// FromFormulaReference reads that form back.
		/// </summary>
		public string ToFormulaReference()
		{
			var oSettings = new JsonSerializerSettings();
			oSettings.NullValueHandling = NullValueHandling.Ignore;
			return JsonConvert.SerializeObject(this.members, Newtonsoft.Json.Formatting.None, oSettings);
		}

		public static UiDataPoint FromFormulaReference(string sFormulaReference)
		{
			try
			{
				Dictionary<string, string> mapMembers = JsonConvert.DeserializeObject<Dictionary<string, string>>(sFormulaReference);

				if (false == mapMembers.IsNull())
				{
					UiDataPoint oDP = new UiDataPoint();
					oDP.members = mapMembers;
					oDP.SetType(Type.FormulaReference);
					return oDP;
				}
			}
			catch (Exception e)
			{
				NorvoNor.Logger.Log(e, NorvoNor.LogLevel.Error);
			}

			return null;
		}

		public Type GetFormulaType()
		{
			switch (type)
			{
				case StringTypeDataPoint:			return Type.DataPoint;
				case StringTypeMember:				return Type.Member;
				case StringTypePOV:					return Type.POV;
				case StringTypeCascadeMember:		return Type.CascadeMember;
				case StringTypeFormulaReference:	return Type.FormulaReference;
			}

			return Type.Invalid;
		}

		public void SetType(Type eType)
		{
			switch (eType)
			{
				case Type.DataPoint:			type = StringTypeDataPoint;		break;
				case Type.Member:				type = StringTypeMember;		break;
				case Type.POV:					type = StringTypePOV;			break;
				case Type.CascadeMember:		type = StringTypeCascadeMember; break;
				case Type.FormulaReference:		type = StringTypeFormulaReference; break;
				default:						throw new Exception("UiDataPoint.SetType() - unknown type");
			}
		}

		/// <summary>
		/// Returns null both for a missing attribute and for one stored as null.
		/// </summary>
		public object GetAttributeValue (string sName)
		{
            if (attributes.ContainsKey(sName))
			{
				return attributes[sName];
			}
			return null;
		}

		public void SetAttributeValue (string sName, object oVal)
		{
			attributes[sName] = oVal;
		}

		/// <summary>
		/// Removing first means repeated true calls do not add the dimension again. The list is
		/// stored as a JArray, the same shape an object-valued attribute has after JSON
		/// deserialization, so GetExcludeFromPOV reads both alike.
		/// </summary>
		public void SetExcludeFromPOV(string sDimension, bool bExcludeFromPOV)
		{
			List<string> listExcludePOVs = GetExcludeFromPOV();

			listExcludePOVs.Remove(sDimension);

			if (bExcludeFromPOV)
			{
				listExcludePOVs.Add(sDimension);
			}

			var oExcludePOVs = JArray.FromObject(listExcludePOVs);
			SetAttributeValue(m_sExcludePOVsPropertyName, oExcludePOVs);
		}

		/// <summary>
		/// Converts the stored attribute through a dynamic ToObject call, which needs a value such
		/// as the JArray SetExcludeFromPOV stores; with no attribute the list is empty.
		/// </summary>
		public List<string> GetExcludeFromPOV()
		{
			List<string> listExcludePOV = new List<string>();

			object oExcludePOV = GetAttributeValue(m_sExcludePOVsPropertyName);
			if (oExcludePOV.NotNull())
			{
				listExcludePOV = ((dynamic)oExcludePOV).ToObject<List<string>>();
			}

			return listExcludePOV;
		}

		private const string m_sExcludePOVsPropertyName = "excludePOVs";

		/// <summary>
		/// Looks up the stored data for this formula, passing oSetData through, and returns its
		/// Excel value, or null when storage has nothing.
		/// </summary>
		internal object GetData(object oSetData)
		{
			NeonFormulaDataStorage.NeonFormulaData oData = NeonFormulaDataStorage.GetData(this, oSetData);

			if (oData.NotNull())
			{
				return oData.GetExcelValue();
			}
			return null;
		}

		/// <summary>
		/// Ignores order: with equal counts, each key of the second map must exist in the first
		/// with an ordinally equal value. {A:1, B:2} and {B:2, A:1} match; {A:1} and {A:2} do not.
		/// </summary>
		public static bool CompareMembers(Dictionary<string, string> mapMembers1, Dictionary<string, string> mapMembers2)
		{
			if (mapMembers1.Count == mapMembers2.Count)
			{
				foreach (string sDimension in mapMembers2.Keys)
				{
					string sMember1 = "";
					if (!mapMembers1.TryGetValue(sDimension, out sMember1) || sMember1 != mapMembers2[sDimension])
						return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Also ignores order: [A, B] and [B, A] match, while [A] and [A, B] fail on count.
		/// </summary>
		public static bool CompareExcludePOV(List<string> listExcludePOV1, List<string> listExcludePOV2)
		{
			if (listExcludePOV1.Count == listExcludePOV2.Count)
			{
				foreach (string sDimension in listExcludePOV2)
				{
					if (!listExcludePOV1.Contains(sDimension))
						return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Value equality covers the tag, model, dimension, both display settings, members,
		/// selection and excluded POVs. Filters, orientation, shared models and other attributes
		/// are not compared. If any compared part differs, it falls back to reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null && obj is UiDataPoint)
			{
				UiDataPoint oDPOther = (UiDataPoint)obj;

				if (oDPOther.type == this.type &&
					oDPOther.model == this.model &&
					oDPOther.dimension == this.dimension &&
					oDPOther.display == this.display &&
					oDPOther.targetDisplay == this.targetDisplay &&
					CompareMembers(this.members, oDPOther.members) &&
					CompareSelection(this.selection, oDPOther.selection) &&
					CompareExcludePOV(this.GetExcludeFromPOV(), oDPOther.GetExcludeFromPOV()))
				{ 
					return true;
				}
			}

			return base.Equals(obj);
		}

		private bool CompareSelection(List<NorvoNor.MemberSelectorTreeDlg.SelectedMember> selection1, List<NorvoNor.MemberSelectorTreeDlg.SelectedMember> selection2)
        {
			return NorvoNor.MemberSelectorTreeDlg.SelectedMember.Compare(selection1, selection2);
        }

        /// <summary>
        /// Sums the hashes of the compared fields, so dictionary and list order do not change the
        /// result, matching the order-free comparisons. Selection is left out, which still gives
        /// equal points equal sums.
        /// </summary>
        public override int GetHashCode()
		{
			int iHashCode = 0;
			IncrementHashCode(type, ref iHashCode);
			IncrementHashCode(model, ref iHashCode);
			IncrementHashCode(dimension, ref iHashCode);
			IncrementHashCode(display, ref iHashCode);
			IncrementHashCode(targetDisplay, ref iHashCode);

			foreach (KeyValuePair<string, string> oPair in members)
			{
				IncrementHashCode(oPair.Key, ref iHashCode);
				IncrementHashCode(oPair.Value, ref iHashCode);
			}

			foreach (string s in GetExcludeFromPOV())
			{
				IncrementHashCode(s, ref iHashCode);
			}

			return iHashCode;
		}

		/// <summary>
		/// Null values add nothing to the running total.
		/// </summary>
		private void IncrementHashCode<T>(T oT, ref int iHashCode)
		{
			if (oT != null)
				iHashCode += oT.GetHashCode();
		}

		/// <summary>
		/// The cast to the shared type serializes and reparses this point just to ask whether it is
		/// a multiselect. A multiselect gives the formatted selection list, a single member gives
		/// its value, and anything else gives an empty string.
		/// </summary>
		public string GetSelection()
		{
			if (((NorvoNor.UiApi.UiDataPoint)this).IsMultiselect())
			{
				return NorvoNor.MemberSelectorTreeDlg.SelectedMember.ToString(this.selection, true);
			}
			else if (this.members.Count == 1)
			{
				return this.members[this.members.Keys.First()];
			}
			return "";
		}

        /// <summary>
        /// Does nothing unless there is exactly one member, whose value is then overwritten.
        /// </summary>
        public void SetSelection(string sSelectedMember)
        {
            if (this.members.Count == 1)
            {
				this.members[this.members.Keys.First()] = sSelectedMember;
			}
		}

		public static string GetDisplayString(bool bCode)
		{
			return bCode? "code" : "name";
		}

		/// <summary>
		/// Precedence is targetDisplay, then display, then "code"; empty strings count as unset.
		/// </summary>
		public string GetTargetDisplay()
		{
			if (false == string.IsNullOrEmpty(targetDisplay))
			{
				return targetDisplay;
			}
			else if (false == string.IsNullOrEmpty(display))
			{
				return display;
			}

			return GetDisplayString(true);
		}

		/// <summary>
		/// A data point starts with empty data; other types start from the text GetSelection
		/// returns.
		/// </summary>
		public NeonFormulaDataStorage.NeonFormulaData GetDefaultValue()
		{
			if (GetFormulaType() == Type.DataPoint)
			 {
				return new NeonFormulaDataStorage.NeonFormulaData();
			}
			else
			{
				return new NeonFormulaDataStorage.NeonFormulaData(GetSelection());
			}
		}


		/* Data Point */
		public Dictionary<string, string> members;
		public List<NorvoNor.MemberSelectorTreeDlg.SelectedMember> selection;
	}

	public class UiObject
	{
		public string id;

		/// <summary>
		/// Copies by a JSON round trip with nulls omitted, so only properties whose names exist in
		/// both types carry over.
		/// </summary>
		public static implicit operator NorvoNor.UiApi.UiObject (UiObject oUiObject)
		{
			var oSettings = new JsonSerializerSettings();
			oSettings.NullValueHandling = NullValueHandling.Ignore;
			string sSerializedObj = JsonConvert.SerializeObject(oUiObject, oSettings);
			var oSharedUiObject = JsonConvert.DeserializeObject <NorvoNor.UiApi.UiObject> (sSerializedObj, oSettings);
			return oSharedUiObject;
		}

		/// <summary>
		/// Same JSON round trip in the other direction, from the shared type back to this one.
		/// </summary>
		public static implicit operator UiObject(NorvoNor.UiApi.UiObject oUiObject)
		{
			JsonSerializerSettings oSettings = new JsonSerializerSettings();
			oSettings.NullValueHandling = NullValueHandling.Ignore;

			string sSerializedObj = JsonConvert.SerializeObject(oUiObject, oSettings);
			var oUiObj = JsonConvert.DeserializeObject<UiObject>(sSerializedObj, oSettings);

			return oUiObj;
		}

        public string command { get; set; }
		public UiStatus status { get; set; }
		public JObject state { get; set; }
		public List<UiRange> ranges { get; set; }
		public List<UiAction> actions { get; set; }
		public Dictionary<string, UiEvent> events { get; set; }
		public Dictionary<string, System.Object> options { get; set; }
		public Dictionary<string, System.Object> @params { get; set; }
        public List<ExcelShared.RangeProcessor.GridCell> dirtyCells { get; set; }

		public string model { get; set; }
        public string view { get; set; }

        public string GetDimensionFromRC(int iRow, int iCol)
		{
			UiRange oDimRange;
			return GetDimensionFromRC(iRow, iCol, out oDimRange);
		}

		/// <summary>
		/// Returns the dimension of the first DYNAMIC_ROW, DYNAMIC_COLUMN or FIXED range that
		/// contains the cell, with that range in oDimRange. Other range types are skipped, and no
		/// match or no ranges gives an empty string and null. Rectangle uses the column as x, hence
		/// Contains(iCol, iRow).
		/// </summary>
		public string GetDimensionFromRC(int iRow, int iCol, out UiRange oDimRange)
		{
			oDimRange = null;
			if (ranges.IsNull())
			{
				return "";
			}

			foreach (UiRange oRange in ranges)
			{
				string sRangeType = oRange.type;

				switch (sRangeType)
				{
					case "DYNAMIC_ROW":
					case "DYNAMIC_COLUMN":
					case "FIXED":
						{
							// Example: rows 5 to 7 and columns 2 to 4 give Rectangle(2, 5, 3, 3);
							// row 6, column 4 is inside, while column 5 is not.
							if (oRange.Rectangle.Contains(iCol, iRow))
							{
								oDimRange = oRange;
								return oRange.dimension;
							}
						}
						break;
				}
			}

			return "";
		}

		/// <summary>
		/// Appends to ranges, which must already exist, because this method never creates the list.
		/// </summary>
		public void AddExcelRange (System.Collections.Generic.List<ExcelRangeObject> excelRanges)
		{
			foreach (ExcelRangeObject excelRange in excelRanges)
			{
				UiRange uiRange = new UiRange();
				uiRange.dimension  = excelRange.Name;
				uiRange.type = excelRange.Type;
				uiRange.tableId = excelRange.TableId;
				uiRange.startRow = excelRange.StartRow;
				uiRange.startColumn = excelRange.StartColumn;
				// Counts become inclusive ends: StartRow 5 with RowCount 3 gives endRow 7.
				uiRange.endRow = excelRange.StartRow + excelRange.RowCount - 1;
				uiRange.endColumn = excelRange.StartColumn + excelRange.ColumnCount - 1;
				uiRange.values = excelRange.Values;
				uiRange.maps = excelRange.m_mapSupplementalInfo;
				uiRange.hierarchyRoots = excelRange.hierarchyRoots;

				ranges.Add(uiRange);
			}
		}

		/// <summary>Adds or replaces one entry of params, keeping the others.</summary>
		public void AddParam(string sName, object oValue)
		{
			if (@params == null)
			{
				@params = new Dictionary<string, object>();
			}
			@params[sName] = oValue;
		}

		/// <summary>Adds or replaces one entry of options, keeping the others.</summary>
		public void AddOption(string sName, object oValue)
		{
			if (options == null)
			{
				options = new Dictionary<string, object>();
			}
			options[sName] = oValue;
		}
	}

	/// <summary>
	/// One block of a sheet layout, with inclusive start and end rows and columns, the dimension it
	/// shows and its values or cells.
	/// </summary>
	public class UiRange
	{
		public int startRow { get; set; }
		public int startColumn { get; set; }
		public int endRow { get; set; }
		public int endColumn { get; set; }

		public string type { get; set; }
		public string model { get; set; }
		public string dimension { get; set; }
        public string tableId { get; set; }
        public List<string> hierarchyRoots { get; set; }
        public Dictionary<string, object> maps { get; set; }
		public List<string> values { get; set; }
		public List<UiDataPoint> cells { get; set; }

		/// <summary>
		/// The ends are inclusive, so width and height add one; a System.Drawing rectangle treats
		/// its right and bottom edges as exclusive.
		/// </summary>
		public System.Drawing.Rectangle Rectangle
		{
			get
			{
				return new System.Drawing.Rectangle(this.startColumn, this.startRow, this.endColumn - this.startColumn + 1, this.endRow - this.startRow + 1);
			}
		}
	}

	/// <summary>
	/// A ribbon item as read from params; each entry carries a label, method, url and state.
	/// </summary>
	public class UiState
	{
		public string label;
		public string method;
		public string state;
		public string url;

		public Dictionary<string, object> options;

		/// <summary>
		/// True only when the sheet has adhoc, formatted report or worksheet UI content whose UI
		/// ranges carry non-empty params with a ribbon item for this URL in state DISABLED. A blank
		/// URL or any missing piece gives false.
		/// </summary>
		public static bool IsDisabled(string sUrl, Excel.Worksheet oSheet=null)
		{
			if (string.IsNullOrWhiteSpace(sUrl)) return false;

			Worksheet2ContentBinding.WorksheetContent oContent = Ribbon.GetNeonSheetContent(oSheet);
			if (oContent.IsNull())
			{
				return false;
			}
			Dictionary<string, object> oParams = null;
            switch (oContent.m_eType)
            {
				case Worksheet2ContentBinding.WorksheetContentTypes.Adhoc: if (oContent.GetViewContent().m_oUIRanges.NotNull()) { oParams = oContent.GetViewContent().m_oUIRanges.@params; } break;
				case Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport: if (oContent.GetReportingContent().m_oUIRanges.NotNull()) { oParams = oContent.GetReportingContent().m_oUIRanges.@params; } break;
				case Worksheet2ContentBinding.WorksheetContentTypes.WorksheetUI: if (oContent.GetWorksheetUIContent().m_oUIRanges.NotNull()) { oParams = oContent.GetWorksheetUIContent().m_oUIRanges.@params; } break;
				default: break;
			}
			if (oParams.NotNull() && oParams.Count > 0 && IsDisabled(oParams, sUrl))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the ribbonItems option, defaulting to an empty JSON array, as a list of UiState.
		/// </summary>
		internal static List<UiState> GetRibbonItemsList(Dictionary<string, object> oParams)
		{
			return oParams.GetOption("ribbonItems", new JArray()).ToObject<List<UiState>>();
		}
		/// <summary>
		/// Returns the first ribbon item whose url occurs anywhere in sUrl, ignoring case; for
		/// example, url refresh matches app/Refresh?x=1. No match gives null.
		/// </summary>
		public static UiState GetUiState(Dictionary<string, object> @params, string sUrl)
		{
			List<UiState> listRibbonItems = GetRibbonItemsList(@params);

			if (listRibbonItems.NotNull())
			{
				foreach (var uiState in listRibbonItems)
				{
					if (sUrl.ToLower().Contains(uiState.url.ToLower()))  // should be just URL comparison as menu is populated from config file
					{
						return uiState;
					}
				}
			}
			return null;
		}

		private static bool IsDisabled(Dictionary<string, object> oParams, string sUrl)
		{
			UiState oUiState = GetUiState(oParams, sUrl);

			// The state must be exactly DISABLED; any other value or casing counts as enabled.
			if (oUiState.NotNull() && oUiState.state == "DISABLED")
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Plain data for a user's role, tenants, version information and display settings, with no
	/// behaviour of its own.
	/// </summary>
	public class UiUser
	{
		public bool attributes { get; set; }
		public string role { get; set; }
		public string roleDescription { get; set; }
		public string groups { get; set; }
		public string tenant { get; set; }
		public List<string> tenants { get; set; }
		public string email { get; set; }
		public bool sys { get; set; }
		public string version { get; set; }
		public string spotlightXLSupport { get; set; }
		public string clickonceVersionInfo { get; set; }
		public List<string> restrict { get; set; }

		/// <summary>
		/// Public fields rather than properties; Newtonsoft serializes both alike.
		/// </summary>
		public string adhocTabColorHex;
		public string reportTabColorHex;
		public bool autoRetry;
		public bool excelReporting;
		public bool excelReportingSaveData;
		public bool excelReportingDisplayBlankCellsWithZeros;
		public int progressBarSetting;
	}
}
