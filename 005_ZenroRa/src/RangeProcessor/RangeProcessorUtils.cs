/*
 * Defines the data model the range processor works with, plus a small string tokenizer.
 * ExcelRanges groups ExcelRangeObject entries into per-kind lists and carries shared options,
 * dirty cells and formula info. ExcelRangeObject holds a position and size, cell values and a
 * supplemental map. Keys in that map such as "type", "allowMultiselect", "selection",
 * "commentsInfo" and "data" drive its dropdown, comment and data-cell helpers. RangeTokenizer
 * splits a string on any of a set of delimiter characters and can also return the delimiters
 * themselves as tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using NorvoNor;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ExcelShared;
using ExcelShared.RangeProcessor;
using static NorvoNor.MemberSelectorTreeDlg;

namespace ZenroRa.RangeProcessor {
	/// <summary>
	/// Consumes curString from the front. hasMoreTokens stays true until the last segment has been
	/// returned and curString is set to null. For example, "a,b" with "," gives "a" then "b", and
	/// "a," gives "a" then an empty token.
	/// </summary>
	class RangeTokenizer {
		// The current String
		private string curString;

		// The existing tokens
		private char[] tokens;
		/// <summary>
		/// Stays false under the two-argument constructor, so delimiters are dropped rather than
		/// returned.
		/// </summary>
		private Boolean isDelim;

		/* Constructors */

		// constructor without the delimiter-as-token flag
		public RangeTokenizer(String str, String tk) {
			curString = str;
			tokens = tk.ToCharArray();
		}

		// constructor with the delimiter-as-token flag
		public RangeTokenizer(String str, String tk, Boolean isDelimToken) {
			curString = str;
			tokens = tk.ToCharArray();
			isDelim = isDelimToken;
		}

		public Boolean hasMoreTokens() {
			if(curString != null)
				return true;

			return false;
		}

		/// <summary>
		/// Call only while hasMoreTokens is true, because once curString is null, IndexOfAny
		/// throws. With isDelim set, "a,b" yields "a", then ",", then "b".
		/// </summary>
		public String nextToken() {
			String returnString;

			int firstPosition = curString.IndexOfAny(tokens);
			// A delimiter at the front is returned as its own one-character token, but only in
			// delimiter-as-token mode.
			if(firstPosition == 0 && isDelim) {
				returnString = curString.Substring(0, 1);
				// truncate the current string
				curString = curString.Substring(1, curString.Length - 1);
			} else if(firstPosition >= 0 && firstPosition < curString.Length) {
				// In delimiter-as-token mode the delimiter stays at the front of curString, so the
				// next call returns it through the branch above.
				returnString = curString.Substring(0, firstPosition);
				// truncate the current string
				if(!isDelim)
					curString = curString.Substring(firstPosition + 1, curString.Length - firstPosition - 1);
				else
					curString = curString.Substring(firstPosition, curString.Length - firstPosition);
			} else {
				// With no delimiter left, the rest of the string is the final token. An empty
				// input therefore yields a single empty token.
				returnString = curString;
				curString = null;
			}

			return returnString;
		}
	}

	/// <summary>
	/// The constructor creates every list, the options map and the dirty cells as non-null.
	/// m_formulaInfo stays null until it is assigned.
	/// </summary>
	public class ExcelRanges {
		public List<GridCell> m_arDirtyCells;
        public string m_sLastExcelSessionID;
        public ExcelRanges() {
			Formats = new List<ExcelRangeObject>();
			Members = new List<ExcelRangeObject>();
			DropDowns = new List<ExcelRangeObject>();
			Comments = new List<ExcelRangeObject>();
			Attachments = new List<ExcelRangeObject>();
			FormulaAttachment = new List<ExcelRangeObject>();
            Signals = new List<ExcelRangeObject>();
            PredictChart = new List<ExcelRangeObject>();
            m_arDirtyCells = new List<GridCell>();
			m_Options = new Dictionary<string, object>();
			HideGridlines = false;
			HideHeaders = false;
            m_sLastExcelSessionID = "";

		}

		public List<ExcelRangeObject> Members { get; set; }

		public List<ExcelRangeObject> DropDowns { get; set; }

		public List<ExcelRangeObject> Formats { get; set; }

        public List<ExcelRangeObject> Comments { get; set; }

        public List<ExcelRangeObject> Attachments { get; set; }
		public List<ExcelRangeObject> FormulaAttachment { get; set; }
        
        public List<ExcelRangeObject> Signals { get; set; }

        public List<ExcelRangeObject> PredictChart { get; set; }
        public bool HideGridlines { get; set; }
		public bool HideHeaders { get; set; }
		public Dictionary<string, object> m_Options { get; set; }
		//this is used to send formula information
		//from chart wizad/view objects
		public List<string> m_formulaInfo { get; set; }
	}


	public class FormulaAttachentCell {
		public object value { get; set; }
		public string formula { get; set; }
	}

	/// <summary>
	/// One rectangular block of cells, with a type, values and a free-form supplemental map that
	/// the helper methods read and write.
	/// </summary>
	public class ExcelRangeObject {
		private string m_sId;
		internal List<string> hierarchyRoots;

		/// <summary>
		/// The first read generates a GUID with its hyphens removed, which gives 32 hexadecimal
		/// characters, and keeps it. Setting null makes the next read generate a fresh id.
		/// </summary>
		public string Id {
			get {
				if(m_sId == null) {
					m_sId = Guid.NewGuid().ToString();
					m_sId = new string(m_sId.Where(c => Char.IsLetterOrDigit(c)).ToArray());
				}

				return m_sId;
			}
			set {
				m_sId = value;
			}
		}
        public string Name { get; set; }

        public string TableId { get; set; }

		public string Type { get; set; }

		public List<string> Values { get; set; }

        public Dictionary<string, object> m_mapSupplementalInfo { get; set; }
         
		public int StartRow { get; set; }
		public int StartColumn { get; set; }
		public int RowCount { get; set; }
		public int ColumnCount { get; set; }
        public bool IsDataCellRange
		{
			get {
				// "data" must hold a boxed bool. Any other stored type makes this cast throw
				// InvalidCastException.
				return m_mapSupplementalInfo != null && m_mapSupplementalInfo.ContainsKey("data") && (bool)m_mapSupplementalInfo["data"];
			}
		}

		public Rectangle GetRectangle() {
			// Columns map to X and rows to Y.
			return new Rectangle(StartColumn, StartRow, ColumnCount, RowCount);
		}

		public bool Contains(int iRow, int iCol) {
			// Rectangle.Contains excludes the far edge. StartRow 2 with RowCount 3 matches rows 2,
			// 3 and 4 but not 5.
			return GetRectangle().Contains(iCol, iRow);
		}

		public bool IsMultiselectDropdown() {
			return IsMultiselectDropdown(m_mapSupplementalInfo);
		}

		public bool IsSingleSelectDropdown() {
			return IsSingleSelectDropdown(m_mapSupplementalInfo);
		}

		/// <summary>
		/// Multiselect requires "type" to equal "member" and "allowMultiselect" to be true.
		/// </summary>
		public static bool IsMultiselectDropdown(Dictionary<string, object> mapOptions) {
			return mapOptions.NotNull() && mapOptions.GetOption("type", "") == "member" && mapOptions.GetOption("allowMultiselect", false);
		}

		public List<SelectedMember> GetMultiselectMembers() {
			return GetMultiselectMembers(m_mapSupplementalInfo);
		}

        public List<DropDownMemberInfo> GetDropDownMultiselectMembers() {
            return GetDropDownMultiselectMembers(m_mapSupplementalInfo);
        }

        /// <summary>
        /// Returns an empty list unless the map describes a multiselect dropdown. Otherwise
        /// "selection" is deserialized, with an empty array as its default.
        /// </summary>
        public static List<DropDownMemberInfo> GetDropDownMultiselectMembers(Dictionary<string, object> mapOptions) {
            var selectedMembers = new List<DropDownMemberInfo>();
            if (IsMultiselectDropdown(mapOptions)) {
                selectedMembers = mapOptions.GetOption("selection", new JArray()).ToObject<List<DropDownMemberInfo>>();
            }

            return selectedMembers;
        }
        public static List<SelectedMember> GetMultiselectMembers(Dictionary<string, object> mapOptions) {
			var selectedMembers = new List<SelectedMember>();
			if(IsMultiselectDropdown(mapOptions)) {
				selectedMembers = mapOptions.GetOption("selection", new JArray()).ToObject<List<SelectedMember>>();
			}

			return selectedMembers;
		}
		//Single Select
		public static bool IsSingleSelectDropdown(Dictionary<string, object> mapOptions)
		{
            // Tests only "type", so a multiselect dropdown also passes this check.
            return mapOptions.NotNull() && mapOptions.GetOption("type", "") == "member";
		}

		public List<SelectedMember> GetSingleSelectMembers()
		{
			return GetSingleSelectMembers(m_mapSupplementalInfo);
		}

        public List<DropDownMemberInfo> GetDropDownSingleSelectMembers()
        {
            return GetDropDownSingleSelectMembers(m_mapSupplementalInfo);
        }

        public static List<DropDownMemberInfo> GetDropDownSingleSelectMembers(Dictionary<string, object> mapOptions)
        {
            var selectedMembers = new List<DropDownMemberInfo>();
            if (IsSingleSelectDropdown(mapOptions))
            {
                selectedMembers = mapOptions.GetOption("selection", new JArray()).ToObject<List<DropDownMemberInfo>>();
            }

            return selectedMembers;
        }
        public static List<SelectedMember> GetSingleSelectMembers(Dictionary<string, object> mapOptions)
		{
			var selectedMembers = new List<SelectedMember>();
			if(IsSingleSelectDropdown(mapOptions))
			{
				selectedMembers = mapOptions.GetOption("selection", new JArray()).ToObject<List<SelectedMember>>();
			}

			return selectedMembers;
		}
        /// <summary>
        /// These setters overwrite "selection" and silently do nothing when the range is not a
        /// dropdown of the matching kind. The single-select setters also accept multiselect ranges.
        /// </summary>
        public void SetMultiselectMembers(List<DropDownMemberInfo> listMembers) {
            if (this.IsMultiselectDropdown()) {
                m_mapSupplementalInfo["selection"] = JArray.FromObject(listMembers);
            }
        }

        public void SetMultiselectMembers(List<SelectedMember> listMembers)
		{
			if(this.IsMultiselectDropdown()) {
				m_mapSupplementalInfo["selection"] = JArray.FromObject(listMembers);
			}
		}

        public void SetSingleSelectMembers(List<SelectedMember> listMember)
		{
			if(this.IsSingleSelectDropdown())
			{
				m_mapSupplementalInfo["selection"] = JArray.FromObject(listMember);
			}
		}

        public void SetDropDownSingleSelectMembers(List<DropDownMemberInfo> listMember)
        {
            if (this.IsSingleSelectDropdown())
            {
                m_mapSupplementalInfo["selection"] = JArray.FromObject(listMember);
            }
        }


        public Dictionary<string,object> GetComments() {
            // Returns the "commentsInfo" entry as a new dictionary, or an empty one when the key
            // is absent.
            return m_mapSupplementalInfo.GetOption("commentsInfo", new JObject()).ToObject<Dictionary<string, object>>();
        }

        /// <summary>
        /// Creates the supplemental map if needed and replaces "commentsInfo" with a JObject
        /// holding only "id" and "summary".
        /// </summary>
        public void SetComments(string sId, string sSummary) {
            if (m_mapSupplementalInfo.IsNull()) {
                m_mapSupplementalInfo = new Dictionary<string, object>();
            }

            Dictionary<string, object> mapInfo = new Dictionary<string, object>();
            mapInfo["id"] = sId;
            mapInfo["summary"] = sSummary;
            m_mapSupplementalInfo["commentsInfo"] = JObject.FromObject(mapInfo);
        }
        
        public void setMapSupplementalInfo(string key, object value) {
			if(m_mapSupplementalInfo.IsNull()) {
				m_mapSupplementalInfo = new Dictionary<string, object>();
			}

			// Dictionary.Add throws ArgumentException when the key already exists, so each key can
			// be set only once through this method.
			m_mapSupplementalInfo.Add(key, value);
		}
	}

	public class ExcelDimensionObject {
		public string Model { get; set; }

		public string Name { get; set; }

		public string Level { get; set; }

		public ExcelRangeObject rangeObject { get; set; }
	}
}
