/*
 * Defines the string keys and values used by the UI's JSON payloads, and the classes those
 * payloads map to through Newtonsoft.Json. UiObject carries a list of UiRange blocks, and each
 * UiRange can hold UiDataPoint cells. UiDataPoint is one formula cell that round-trips as JSON
 * text through ToNeonFormula and FromNeonFormula, or through the shorter members-only form of
 * ToFormulaReference and FromFormulaReference. For cascade members, the filter list is zipped into
 * filtersCompressed only while the JSON is written or read. Extra flags live in the attributes
 * map, either as lowercase "true"/"false" strings or as a JArray for excluded POV dimensions.
 */
using ExcelShared;
using static NorvoNor.MemberSelectorTreeDlg;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using System;
using System.Drawing;
using System.Linq;

namespace NorvoNor.UiApi
{
    /// <summary>
    /// Holds only constants, and callers compare them by exact, case-sensitive string match. For
    /// example, UiObject.GetDimensionFromRC tests UiRange.type against RANGE_TYPE_DYNAMIC_ROW,
    /// RANGE_TYPE_DYNAMIC_COLUMN and RANGE_TYPE_FIXED.
    /// </summary>
    public class UiConstants
    {
        //events
        public const string EVENT_DOUBLE_CLICK = "{DOUBLE_CLICK}";
        public const string EVENT_DRAG_DROP = "{DRAG_DROP}";

        // RANGE TYPES
        public const string RANGE_TYPE_FIXED = "FIXED";
        /// <summary>
        /// Only DYNAMIC_ROW, DYNAMIC_COLUMN and FIXED ranges are treated as dimension ranges by
        /// UiObject.GetDimensionFromRC. The other types are skipped there.
        /// </summary>
        public const string RANGE_TYPE_DYNAMIC_ROW = "DYNAMIC_ROW";
        public const string RANGE_TYPE_FLOATING_ROW = "FLOATING_ROW";
        public const string RANGE_TYPE_DYNAMIC_COLUMN = "DYNAMIC_COLUMN";
        public const string RANGE_TYPE_DYNAMIC_GRID = "DYNAMIC_GRID";
        public const string RANGE_TYPE_NEON_FORMULA = "NEON_FORMULA";
        public const string RANGE_TYPE_EXCEL_FORMULA = "EXCEL_FORMULA";
        public const string RANGE_TYPE_LABEL = "LABEL";
        public const string RANGE_TYPE_FORMAT = "FORMAT";
        public const string RANGE_TYPE_CHART = "CHART";
        public const string RANGE_TYPE_IMAGE = "IMAGE";
        public const string RANGE_TYPE_PAGE_GLOBAL = "GLOBAL";
        public const string RANGE_TYPE_DROPDOWN = "DROPDOWN";
        public const string RANGE_TYPE_COMMENT = "COMMENT";
        public const string RANGE_TYPE_FORMATTED_RANGE = "FORMATTED_RANGE";

        // UI PARAMS
        public const string PARAM_SELECTED_CELL = "{SELECTED_CELL}";
        public const string PARAM_DRAGGED_CELL = "{DRAGGED_CELL}";
        public const string PARAM_DROPPED_CELL = "{DROPPED_CELL}";
        public const string PARAM_SELECTED_DROPDOWNS = "{SELECTED_DROPDOWNS}";

        // UI OPTION KEYS
        public const string OPTION_MEMBER_DISPLAY = "display";
        public const string OPTION_POV_OVERRIDE = "overridePOV";
        public const string OPTION_MEMBER_FILTER_HIERARCHY = "filter";
        public const string OPTION_ENABLE_COMMENTS = "enableComments";
        public const string OPTION_FETCH_COMMENTS = "fetchComments";
        public const string OPTION_POV_DETAILS = "povDetails";
        public const string OPTION_DYNAMIC_COMMENTARY_CELL_COUNT = "DynamicCommentaryCellCount";

        // UI OPTIONS REQUEST KEYS
        public const string REQUEST_ID_KEY = "RequestId";
        public const string WORKBOOK_NAME_KEY = "WorkbookName";
        public const string WORKSHEET_NAME_KEY = "WorksheetName";
        public const string SEQUENCE_NUMBER = "SequenceNumber";

        /// <summary>
        /// These three keys sit outside the grouped sections above and below, and are spelled in
        /// camelCase like the option keys.
        /// </summary>
        public const string ENABLE_AXIS_QUERY_API_FOR_EBR = "enableAxisQueryApiForEbr";
        public const string ENABLE_DATA_CELL_TRACKING = "enableDataCellTracking";
        public const string ENABLE_MULTI_CASCADE_BLOCKS = "enableMultiCascadeBlocks";

        // LABEL/FORMAT TYPES
        public const string FORMAT_TYPE_BACKGROUND = "background";
        public const string FORMAT_TYPE_BACKGROUND_LONG = "background_long";
        public const string FORMAT_TYPE_BOLD = "bold";
        public const string FORMAT_TYPE_BORDER_LEFT = "border_left";
        public const string FORMAT_TYPE_BORDER_RIGHT = "border_right";
        public const string FORMAT_TYPE_BORDER_TOP = "border_top";
        public const string FORMAT_TYPE_BORDER_BOTTOM = "border_bottom";
        public const string FORMAT_TYPE_FONTCOLOR = "color";
        public const string FORMAT_TYPE_FONTCOLOR_LONG = "color_long";
        public const string FORMAT_TYPE_FONTSIZE = "font_size";
        public const string FORMAT_TYPE_HEIGTH = "height";
        public const string FORMAT_TYPE_INDENT = "indent";
        public const string FORMAT_TYPE_ITALIC = "italic";
        public const string FORMAT_TYPE_ALIGN = "align";
        public const string FORMAT_TYPE_MERGE = "merge";
        public const string FORMAT_TYPE_NUMBERIC_FORMAT = "numeric_format";
        public const string FORMAT_TYPE_NUMBERIC_FORMAT_TYPE = "numeric_format_type";
        public const string FORMAT_TYPE_NUMBERIC_DECIMAL = "decimal_place";
        public const string FORMAT_TYPE_WIDTH = "width";
        public const string FORMAT_TYPE_UNDERLINE = "underline";
        public const string FORMAT_TYPE_READ_ONLY = "read_only"; //  custom one, to make a cell read-only

        // LABEL/FORMAT VALUES
        public const string FORMAT_VALUE_TRUE = "true";
        public const string FORMAT_VALUE_ALL = "all";
        public const string FORMAT_VALUE_TOPANDBOTTOM = "top_and_bottom";
        public const string FORMAT_VALUE_LEFTANDRIGHT = "left_and_right";
        public const string FORMAT_VALUE_TOP = "top";
        public const string FORMAT_VALUE_BOTTOM = "bottom";
        public const string FORMAT_VALUE_LEFT = "left";
        public const string FORMAT_VALUE_RIGHT = "right";
        public const string FORMAT_VALUE_CENTER = "center";
        public const string FORMAT_VALUE_SINGLE = "single";
        public const string FORMAT_VALUE_DOUBLE = "double";

        // RANGE MAP KEYS
        public const string RANGE_MAPKEY_TYPE = "type";
        public const string RANGE_MAPKEY_TITLE = "title";
        public const string RANGE_MAPKEY_RANGE = "range";
        public const string RANGE_MAPKEY_RANGE_START_ROW = "rangeStartRow";
        public const string RANGE_MAPKEY_RANGE_START_COLUMN = "rangeStartColumn";
        public const string RANGE_MAPKEY_RANGE_END_ROW = "rangeEndRow";
        public const string RANGE_MAPKEY_RANGE_END_COLUMN = "rangeEndColumn";

        /// <summary>
        /// Chart keys share the "rangeChart" prefix except the two series-property keys, whose
        /// values have no prefix.
        /// </summary>
        public const string RANGE_MAPKEY_CHART_TITLE = "rangeChartTitle";
        public const string RANGE_MAPKEY_CHART_TYPE = "rangeChartType";
        public const string RANGE_MAPKEY_CHART_STYLE = "rangeChartStyle";
        public const string RANGE_MAPKEY_CHART_COLOR = "rangeChartColor";
        public const string RANGE_MAPKEY_CHART_PLOT_BY = "rangeChartPlotBy";
        public const string RANGE_MAPKEY_CHART_WIDTH = "rangeChartWidth";
        public const string RANGE_MAPKEY_CHART_HEIGHT = "rangeChartHeight";
        public const string RANGE_MAPKEY_CHART_TOP = "rangeChartTop";
        public const string RANGE_MAPKEY_CHART_LEFT = "rangeChartLeft";
        public const string RANGE_MAPKEY_CHART_SERIES_PROPS = "seriesProperties";
        public const string RANGE_MAPKEY_CHART_SERIES_PROPS_VERSION = "seriesPropertiesVersion";

       public const string RANGE_MAPKEY_IMAGE_HEIGHT = "imageHeight";
        public const string RANGE_MAPKEY_IMAGE_WIDTH = "imageWidth";
        public const string RANGE_MAPKEY_IMAGE_LEFT = "imageLeft";
        public const string RANGE_MAPKEY_IMAGE_TOP = "imageTop";
        public const string RANGE_MAPKEY_IMAGE_BYTES = "imageBytes";

        /// <summary>
        /// Every page-setup key carries the "pageSetup" prefix, so these keys cannot collide with
        /// the chart or image keys in the same maps dictionary.
        /// </summary>
        public const string RANGE_MAPKEY_PAGESETUP_LEFTHEADER = "pageSetupLeftHeader";
        public const string RANGE_MAPKEY_PAGESETUP_CENTERHEADER = "pageSetupCenterHeader";
        public const string RANGE_MAPKEY_PAGESETUP_RIGHTHEADER = "pageSetupRightHeader";
        public const string RANGE_MAPKEY_PAGESETUP_LEFTFOOTER = "pageSetupLeftFooter";
        public const string RANGE_MAPKEY_PAGESETUP_CENTERFOOTER = "pageSetupCenterFooter";
        public const string RANGE_MAPKEY_PAGESETUP_RIGHTFOOTER = "pageSetupRightFooter";
        public const string RANGE_MAPKEY_PAGESETUP_LEFTMARGIN = "pageSetupLeftMargin";
        public const string RANGE_MAPKEY_PAGESETUP_RIGHTMARGIN = "pageSetupRightMargin";
        public const string RANGE_MAPKEY_PAGESETUP_TOPMARGIN = "pageSetupTopMargin";
        public const string RANGE_MAPKEY_PAGESETUP_BOTTOMMARGIN = "pageSetupBottomMargin";
        public const string RANGE_MAPKEY_PAGESETUP_HEADERMARGIN = "pageSetupHeaderMargin";
        public const string RANGE_MAPKEY_PAGESETUP_FOOTERMARGIN = "pageSetupFooterMargin";
        public const string RANGE_MAPKEY_PAGESETUP_PRINTHEADINGS = "pageSetupPrintHeadings";
        public const string RANGE_MAPKEY_PAGESETUP_PRINTGRIDLINES = "pageSetupPrintGridlines";
        public const string RANGE_MAPKEY_PAGESETUP_PRINTCOMMENTS = "pageSetupPrintComments";
        public const string RANGE_MAPKEY_PAGESETUP_PRINTQUALITY = "pageSetupPrintQuality";
        public const string RANGE_MAPKEY_PAGESETUP_CENTERHORIZONTALLY = "pageSetupCenterHorizontally";
        public const string RANGE_MAPKEY_PAGESETUP_CENTERVERTICALLY = "pageSetupCenterVertically";
        public const string RANGE_MAPKEY_PAGESETUP_ORIENTATION = "pageSetupOrientation";
        public const string RANGE_MAPKEY_PAGESETUP_DRAFT = "pageSetupDraft";
        public const string RANGE_MAPKEY_PAGESETUP_PAPERSIZE = "pageSetupPaperSize";
        public const string RANGE_MAPKEY_PAGESETUP_FIRSTPAGENUMBER = "pageSetupFirstPageNumber";
        public const string RANGE_MAPKEY_PAGESETUP_ORDER = "pageSetupOrder";
        public const string RANGE_MAPKEY_PAGESETUP_BLACKANDWHITE = "pageSetupBlackAndWhite";
        public const string RANGE_MAPKEY_PAGESETUP_ZOOM = "pageSetupZoom";
        public const string RANGE_MAPKEY_PAGESETUP_TITLE_ROWS = "pageSetupTitleRows";
        public const string RANGE_MAPKEY_PAGESETUP_TITLE_COLUMNS = "pageSetupTitleColumns";
        public const string RANGE_MAPKEY_PAGESETUP_PRINTERRORS = "pageSetupPrintErrors";
        public const string RANGE_MAPKEY_PAGESETUP_ODDANDEVENPAGESHEADERFOOTER = "pageSetupOddAndEvenPagesHeaderFooter";
        public const string RANGE_MAPKEY_PAGESETUP_DIFFERENTFIRSTPAGEHEADERFOOTER = "pageSetupDifferentFirstPageHeaderFooter";
        public const string RANGE_MAPKEY_PAGESETUP_SCALEWITHDOCHEADERFOOTER = "pageSetupScaleWithDocHeaderFooter";
        public const string RANGE_MAPKEY_PAGESETUP_ALIGNMARGINSHEADERFOOTER = "pageSetupAlignMarginsHeaderFooter";
        public const string RANGE_MAPKEY_PAGESETUP_MANUAL_PAGEBREAKS = "pageSetupPageBreaks"; // HorizontalPageBreaks & VerticalPageBreaks
        public const string RANGE_MAPKEY_PAGESETUP_PRINTAREA = "pageSetupPrintArea";
        public const string RANGE_MAPKEY_PAGESETUP_FREEZEPANES = "pageSetupFreezePanes";
        public const string RANGE_MAPKEY_PAGESETUP_ROWCOLUMNGROUPS = "pageSetupRowColumnGroups";

        public const string RANGE_MAPKEY_DROPDOWN_AUTO_REFRESH = "autoRefresh";
        /// <summary>
        /// Has the same value, "type", as RANGE_MAPKEY_TYPE, so in a single map both constants read
        /// and write the same entry.
        /// </summary>
        public const string RANGE_MAPKEY_DROPDOWN_TYPE = "type";
        public const string RANGE_MAPKEY_DROPDOWN_MODEL = "model";
        public const string RANGE_MAPKEY_DROPDOWN_DIMENSION = "dimension";
        public const string RANGE_MAPKEY_AUTOREFRESH_LOCATION_ROW = "autoRefreshRow";
        public const string RANGE_MAPKEY_AUTOREFRESH_LOCATION_COLUMN = "autoRefreshColumn";
        public const string RANGE_MAPKEY_DROPDOWN_AUTO_REFRESH_TRISTATE = "autoRefreshTristate";
        public const string RANGE_MAPKEY_DROPDOWN_COMMENT_SETTING_STATE = "commentSettingState";

        // USER ROLES
        public const string USER_ROLE_ADMIN = "Admin";
        public const string USER_ROLE_DESIGNER = "Designer";
        public const string USER_ROLE_REVIEWER = "Reviewer";

        /// <summary>
        /// The plain name of the default view, distinct from the role names above.
        /// </summary>
        public const string VIEW_DEFAULT = "Default";

        // NOTIFICATION FROM HOST
        public const string NOTIFICATION_METHOD_POST = "POST";
        public const string NOTIFICATION_METHOD_GET = "GET";
       
        public const string NOTIFICATION_TYPE_CONFIRMATION = "CONFIRMATION";
        public const string NOTIFICATION_TYPE_WARNING = "WARNING";       
    }

    /// <summary>
    /// One formula cell, written as JSON from its public properties and also its public fields
    /// (members, selection, sharedModels), since Json.NET serializes both. Two points are equal
    /// when their type, model, dimension, display, targetDisplay, members, selection and excluded
    /// POVs match.
    /// </summary>
    public class UiDataPoint
    {
        // --------- ENUMS --------
        //  If new member/fields added to UiDataPoints
        //	 	a) New attribute can be set as part of attributes map
        public enum Type
        {
            /// <summary>
            /// Any and Invalid have no string form: SetType throws for both. GetFormulaType returns
            /// Invalid for every type string outside the seven constants below, and never returns
            /// Any.
            /// </summary>
            Any = -1,
            Invalid = 0,
            DataPoint = 1,
            Member = 2,
            POV = 3,
            CascadeMember = 4,
            FormulaReference = 5,
            CascadeSubtotal = 6,
            CascadeSubtotalCaption = 7
        }

        // --------- CONSTANTS --------
        public const string StringTypeDataPoint = "@Data";
        /// <summary>
        /// The only values the type property is expected to hold. GetFormulaType and SetType map
        /// each one to exactly one enum value.
        /// </summary>
        public const string StringTypeMember = "@Member";
        public const string StringTypePOV = "@POV";
        public const string StringTypeCascadeMember = "@CascadeMember";
        public const string StringTypeFormulaReference = "@FormulaReference";
        public const string StringTypeCascadeSubtotal = "@CascadeSubtotal";
        public const string StringTypeCascadeSubtotalCaption = "@CascadeSubtotalCaption";
        /// <summary>
        /// Values chosen by GetDisplayString and used as the last fallback of GetTargetDisplay.
        /// </summary>
        public const string StringDisplayOptionCode = "code";
        public const string StringDisplayOptionName = "name";
        /// <summary>
        /// Private keys into the attributes map, read and written only by the Get/Set helper pairs
        /// below.
        /// </summary>
        private const string m_sExcludePOVsPropertyName = "excludePOVs";
        private const string m_sRepeatingDimensionPropertyName = "repeating";
        private const string m_sIndentRowMembersPropertyName = "indentRowMembers";
        private const string m_sRemoveInnerBlockRowsPropertyName = "removeInnerBlockRows";

        /// <summary>
        /// Gives every collection a non-null empty value, so members, attributes and filters can be
        /// indexed without null checks. display, dimension, targetDisplay, filtersCompressed and
        /// sharedModels stay null, and ToNeonFormula then leaves them out of the JSON.
        /// </summary>
        public UiDataPoint()
        {
            model = "";
            members = new Dictionary<string, string>();
            selection = new List<MemberSelectorTreeDlg.SelectedMember>();
            filters = new List<MemberFilter>();
            orientationVertical = false;
            attributes = new Dictionary<string, object>();
            oldFormatFound = false;
            SetType(Type.DataPoint);
        }

        // --------- FIELDS --------
        public string type { get; set; }
        public string model { get; set; }
        public Dictionary<string, object> attributes { get; set; } //  custom one, to append any new formula attributes
        public string display { get; set; }
        public string targetDisplay { get; set; }
        public string dimension { get; set; }
        public bool orientationVertical { get; set; }
        /// <summary>
        /// In memory this is the live filter list for every type; only for cascade members is it
        /// swapped for filtersCompressed during serialization.
        /// </summary>
        public List<MemberFilter> filters { get; set; }
        /// <summary>
        /// This holds the filters only for cascade members while they are serialized. In memory it
        /// is cleared again by ToNeonFormula and FromNeonFormula.
        /// </summary>
        public string filtersCompressed { get; set; }
        /// <summary>
        /// A public field rather than a property, yet still serialized. Nothing shown here sets it,
        /// so it stays null unless the JSON supplies it.
        /// </summary>
        public List<string> sharedModels;
        public Dictionary<string, string> members;
        /// <summary>
        /// A non-empty list marks the point as multi-select (see IsMultiselect). GetSelection then
        /// reads from here instead of from members.
        /// </summary>
        public List<SelectedMember> selection;
        public bool oldFormatFound { get; set; }

        public string ToNeonFormula(bool bIndented = true)
        {
            // Side effect: every serialization records this point's model in a global, even when
            // the model is an empty string.
            NeonGlobals.m_sLastFormulaModel = model;

            // Keeps the original reference so that the in-memory list can be put back after the
            // JSON is written.
            List<MemberFilter> listFilters = filters;
            // convert filters to JSON and compress
            if (GetFormulaType() == Type.CascadeMember)
            {
                // The filters are zipped as JSON text; a null list is serialized as "null" and
                // zipped like any other text.
                filtersCompressed = StringCompression.Zip(JsonConvert.SerializeObject(filters));
                // Setting filters to null makes NullValueHandling.Ignore drop the property
                // entirely, so only filtersCompressed appears in the output for cascade members.
                filters = null;
            }

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Leaves out every null property or field, such as an unset display or dimension, and
            // filtersCompressed for non-cascade points.
            settings.NullValueHandling = NullValueHandling.Ignore;
            // bIndented only changes the layout: true writes multi-line JSON, false writes a
            // single line with the same content.
            string sFormula = JsonConvert.SerializeObject(this, bIndented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None, settings);
            // restore the in-memory filters
            if (GetFormulaType() == Type.CascadeMember)
            {
                // The type has not changed since the first check, so the same branch runs and
                // restores the exact original list object.
                filters = listFilters;
                filtersCompressed = null;
            }
            return sFormula;
        }
        /// <summary>
        /// Inverse of ToNeonFormula. It returns the deserialized point with a missing type
        /// defaulted and cascade filters unzipped, or null when parsing or unzipping fails.
        /// </summary>
        public static UiDataPoint FromNeonFormula(string sFormula)
        {
            try
            {
                UiDataPoint newUiDataPoint = JsonConvert.DeserializeObject<UiDataPoint>(sFormula);
                if (!newUiDataPoint.IsNull())
                {
                    // The constructor already sets "@Data", so this catches JSON whose type is
                    // explicitly null and resets it to a data point.
                    if (newUiDataPoint.type.IsNull())
                    {
                        // reset type
                        newUiDataPoint.SetType(Type.DataPoint);
                    }

                    // check for compressed filters and uncompress
                    if ((newUiDataPoint.GetFormulaType() == Type.CascadeMember) && !String.IsNullOrWhiteSpace(newUiDataPoint.filtersCompressed))
                    {
                        // Unzips and parses back into the live filter list, then clears the
                        // compressed copy. This keeps the in-memory state the same as after
                        // ToNeonFormula.
                        newUiDataPoint.filters = JsonConvert.DeserializeObject<List<MemberFilter>>(StringCompression.Unzip(newUiDataPoint.filtersCompressed));
                        newUiDataPoint.filtersCompressed = null;
                    }
                }
                return newUiDataPoint;
            }
            catch (Exception ex)
            {
                // Every parse or decompression error is logged and falls through to return null,
                // so callers must handle a null result.
                Logger.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Writes only the members map as compact JSON. For example, members
        /// {"Account":"Sales","Period":"Jan"} become the one-line text
        /// {"Account":"Sales","Period":"Jan"}.
        /// </summary>
        public string ToFormulaReference()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(members, Newtonsoft.Json.Formatting.None, settings);
        }
        /// <summary>
        /// Builds a fresh point from the members-only JSON written by ToFormulaReference. Every
        /// other field keeps its constructor default, and the type becomes FormulaReference.
        /// </summary>
        public static UiDataPoint FromFormulaReference(string sFormulaReference)
        {
            try
            {
                Dictionary<string, string> newMembersMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(sFormulaReference);
                if (!newMembersMap.IsNull())
                {
                    UiDataPoint newUiDataPoint = new UiDataPoint();
                    newUiDataPoint.members = newMembersMap;
                    newUiDataPoint.SetType(Type.FormulaReference);
                    return newUiDataPoint;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Matches the exact, case-sensitive type string. A null or unknown string falls out of the
        /// switch and yields Invalid.
        /// </summary>
        public Type GetFormulaType()
        {
            switch (type)
            {
                case StringTypeDataPoint:
                    return Type.DataPoint;
                case StringTypeMember:
                    return Type.Member;
                case StringTypePOV:
                    return Type.POV;
                case StringTypeCascadeMember:
                    return Type.CascadeMember;
                case StringTypeCascadeSubtotal:
                    return Type.CascadeSubtotal;
                case StringTypeCascadeSubtotalCaption:
                    return Type.CascadeSubtotalCaption;
                case StringTypeFormulaReference:
                    return Type.FormulaReference;

            }
            return Type.Invalid;
        }
        /// <summary>
        /// Throws for Any, Invalid and any undefined enum value, so only the seven real types can
        /// ever be stored in type.
        /// </summary>
        public void SetType(Type eType)
        {
            switch (eType)
            {
                case Type.DataPoint:
                    type = StringTypeDataPoint;
                    break;
                case Type.Member:
                    type = StringTypeMember;
                    break;
                case Type.POV:
                    type = StringTypePOV;
                    break;
                case Type.CascadeMember:
                    type = StringTypeCascadeMember;
                    break;
                case Type.CascadeSubtotal:
                    type = StringTypeCascadeSubtotal;
                    break;
                case Type.CascadeSubtotalCaption:
                    type = StringTypeCascadeSubtotalCaption;
                    break;
                case Type.FormulaReference:
                    type = StringTypeFormulaReference;
                    break;
                default:
                    throw new Exception("UiDataPoint.SetType() - unknown type");
            }
        }

        // ------------ UiDataPoint::SetAttributeValue(), UiDataPoint::GetAttributeValue(), ----------
        /* 
		 *	ADD ATTRIBUTE:
         *  If Custom Attribute: Use SetAttributeValue() api, saves any non-null attribute as part of attributes map
		 *	REMOVE ATTRIBUTE (Optional):
		 *		Normal/Custom Attribute: Set that attribute to null.
         */
        
        public object GetAttributeValue(string sName)
        {
            // Returns null both for a missing key and for a key stored with a null value. Values
            // read from JSON arrive as Json.NET types, such as a JArray for lists, not as the
            // objects that were first set.
            if(attributes.ContainsKey(sName))
            {
                return attributes[sName];
            }
            return null;
        }

        //  If Custom Attribute: Use SetAttributeValue() api, saves any non-null attribute as part of attributes map
        public void SetAttributeValue(string sName, object oVal)
        {
            // The indexer adds a new key or overwrites an existing one; it never throws on a
            // duplicate.
            attributes[sName] = oVal;
        }
        // ------------ UiDataPoint::SetAttributeValue(), UiDataPoint::GetAttributeValue(), END ----------

        public void SetExcludeFromPOV(string sDimension, bool bExcludeFromPOV)
        {
            // Removes the dimension if present, then adds it at the end when excluded, so this
            // path never duplicates it. For example, ["Entity","Period"] with ("Entity", true)
            // becomes ["Period","Entity"], and then ("Period", false) becomes ["Entity"].
            List<string> listJsonExcludePOVs = GetExcludeFromPOV();
            listJsonExcludePOVs.Remove(sDimension);
            if (bExcludeFromPOV)
            {
                listJsonExcludePOVs.Add(sDimension);
            }
            // Stored as a JArray, so the in-memory value has the same shape as one deserialized
            // from JSON, and GetExcludeFromPOV reads both the same way.
            JArray jExcludePOVs = JArray.FromObject(listJsonExcludePOVs);
            SetAttributeValue(m_sExcludePOVsPropertyName, jExcludePOVs);
        }
        /// <summary>
        /// Returns a new list each call, empty when the attribute is absent. Changing the returned
        /// list has no effect until it is passed back through SetExcludeFromPOV.
        /// </summary>
        public List<string> GetExcludeFromPOV()
        {
            List<string> listJsonExcludePOVs = new List<string>();
            object oJsonExcludePOVs = GetAttributeValue(m_sExcludePOVsPropertyName);
            if (!oJsonExcludePOVs.IsNull())
            {
                // The dynamic call works when the stored value is a JToken such as a JArray. Any
                // other stored type makes the runtime binder throw.
                listJsonExcludePOVs = ((dynamic)oJsonExcludePOVs).ToObject<List<string>>();
            }
            return listJsonExcludePOVs;
        }

        public void SetRepeatingDimension(bool bRepeatDimension)
        {
            // Stored as the lowercase string "true" or "false", since bool.ToString gives
            // "True"/"False".
            SetAttributeValue(m_sRepeatingDimensionPropertyName, bRepeatDimension.ToString().ToLower());
        }

        public bool GetRepeatingDimension()
        {
            bool bRepeatDimensionOption = false;
            object oRepeatDimensionOption = GetAttributeValue(m_sRepeatingDimensionPropertyName);
            if (!oRepeatDimensionOption.IsNull())
            {
                // Convert.ToBoolean on the text accepts both "true" and "True", so a JSON boolean
                // or the stored string both work; any other text throws a FormatException.
                bRepeatDimensionOption = Convert.ToBoolean(oRepeatDimensionOption.ToString());
            }
            return bRepeatDimensionOption;
        }

        public void SetRemoveInnerBlockRows(bool bSuppressInnerBlock)
        {
            // Same lowercase-string storage as SetRepeatingDimension, under its own key.
            SetAttributeValue(m_sRemoveInnerBlockRowsPropertyName, bSuppressInnerBlock.ToString().ToLower());
        }

        /// <summary>
        /// Defaults to false when the attribute is absent, and otherwise parses its text as in
        /// GetRepeatingDimension.
        /// </summary>
        public bool GetRemoveInnerBlockRows()
        {
            bool bSuppressInnerBlockOption = false;
            object oSuppressInnerBlockOption = GetAttributeValue(m_sRemoveInnerBlockRowsPropertyName);
            if (!oSuppressInnerBlockOption.IsNull())
            {
                bSuppressInnerBlockOption = Convert.ToBoolean(oSuppressInnerBlockOption.ToString());
            }
            return bSuppressInnerBlockOption;
        }

        public void SetIndentRow(bool bIndentRowMembers)
        {
            // Same lowercase-string storage as SetRepeatingDimension, under the indentRowMembers
            // key.
            SetAttributeValue(m_sIndentRowMembersPropertyName, bIndentRowMembers.ToString().ToLower());
        }

        /// <summary>
        /// Defaults to false when absent; the text is parsed with Convert.ToBoolean like the other
        /// flag getters.
        /// </summary>
        public bool GetIndentRow()
        {
            bool bIndentRowMembers = false;
            object oIndentRowMembers = GetAttributeValue(m_sIndentRowMembersPropertyName);
            if (!oIndentRowMembers.IsNull())
            {
                bIndentRowMembers = Convert.ToBoolean(oIndentRowMembers.ToString());
            }
            return bIndentRowMembers;
        }

        /// <summary>
        /// Equal counts, plus each key of map 2 being present in map 1 with the same value, means
        /// the key sets are identical. For example, {"A":"x","B":"y"} matches {"B":"y","A":"x"} but
        /// not {"A":"x","B":"z"}. Values are compared by exact string equality, and neither map may
        /// be null.
        /// </summary>
        public static bool CompareMembers(Dictionary<string, string> mapMembers1, Dictionary<string, string> mapMembers2)
        {
            // is equal if both have same set of dimensions and their members as well
            if (mapMembers1.Count == mapMembers2.Count)
            {
                foreach(string sKey in mapMembers2.Keys)
                {
                    string sMember1 = "";
                    if(mapMembers1.TryGetValue(sKey,out sMember1))
                    {
                        if (sMember1 != mapMembers2[sKey])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores order: ["Entity","Period"] matches ["Period","Entity"]. Lists of different
        /// lengths never match.
        /// </summary>
        public static bool CompareExcludePOV(List<string> listExcludePOV1, List<string> listExcludePOV2)
        {
            // is equal if both have same set of excludePOVs
            if (listExcludePOV1.Count == listExcludePOV2.Count)
            {
                foreach (string sKey in listExcludePOV2)
                {
                    if(!listExcludePOV1.Contains(sKey))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// filters, attributes other than excludePOVs, orientationVertical and sharedModels play no
        /// part in equality. Any object that is not a UiDataPoint falls back to the base equality
        /// check.
        /// </summary>
        public override bool Equals(object obj)
        {
            UiDataPoint dataPoint = obj as UiDataPoint;
            if (dataPoint != null)
            {
                if (dataPoint.type != type)
                {
                    return false;
                }
                if (dataPoint.model != model)
                {
                    return false;
                }
                if (dataPoint.dimension != dimension)
                {
                    return false;
                }
                if (dataPoint.display != display)
                {
                    return false;
                }
                if (dataPoint.targetDisplay != targetDisplay)
                {
                    return false;
                }
                if (!CompareMembers(members, dataPoint.members))
                {
                    return false;
                }
                if (!CompareSelection(selection, dataPoint.selection))
                {
                    return false;
                }
                if (!CompareExcludePOV(GetExcludeFromPOV(), dataPoint.GetExcludeFromPOV()))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Delegates to the member-selector comparison, and is kept separate from CompareMembers
        /// because selections are lists of SelectedMember.
        /// </summary>
        private bool CompareSelection(List<SelectedMember> selection1, List<SelectedMember> selection2)
        {
            return MemberSelectorTreeDlg.SelectedMember.Compare(selection1, selection2);
        }
        /// <summary>
        /// Sums the hash codes of the fields Equals compares, except selection. Addition does not
        /// depend on order, so equal maps or exclude lists iterated in different orders still give
        /// the same hash. Overflow wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            IncrementHashCode<string>(type, ref hashCode);
            IncrementHashCode<string>(model, ref hashCode);
            IncrementHashCode<string>(dimension, ref hashCode);
            IncrementHashCode<string>(display, ref hashCode);
            IncrementHashCode<string>(targetDisplay, ref hashCode);
            foreach (KeyValuePair<string, string> member in members)
            {
                IncrementHashCode<string>(member.Key, ref hashCode);
                IncrementHashCode<string>(member.Value, ref hashCode);
            }
            foreach (string sExcludePOV in GetExcludeFromPOV())
            {
                IncrementHashCode<string>(sExcludePOV, ref hashCode);
            }
            return hashCode;
        }

        /// <summary>
        /// A null value adds nothing, so a null field and a field whose hash is zero contribute the
        /// same.
        /// </summary>
        private void IncrementHashCode<T>(T oT, ref int iHashCode)
        {
            if (oT != null)
            {
                iHashCode += oT.GetHashCode();
            }
        }

        /// <summary>
        /// Multi-select points return their selection as one string; otherwise a point with exactly
        /// one dimension returns that member. No members, or several members without a selection,
        /// gives an empty string.
        /// </summary>
        public string GetSelection()
        {
            if (IsMultiselect())
            {
                return MemberSelectorTreeDlg.SelectedMember.ToString(this.selection, true, 100);
            }
            else if (this.members.Count == 1)
            {
                return this.members[this.members.Keys.First()];
            }
            return "";
        }

        // sSelectedMember - format accepted as a member in neonformula
        // for cascade/multi-select - call SetSelection(List) instead
        public void SetSelection(string sSelectedMember)
        {
            // for multi-select - don't know how to set a ;; seperated string as a selection, hence only allow single-select case here
            if (members.Count == 1)
            {
                // Only a single-dimension point is updated. With zero or several members the call
                // does nothing, and no error is raised.
                this.members[this.members.Keys.First()] = sSelectedMember;
            }
        }


        // selection - Member Selection Tree API
        public void SetSelection(List<SelectedMember> listSelectedMembers)
        {
            // add selection in members (handles single-select case only - updating all the members is not supported for multi-select/cascade)
            if (this.members.Count == 1)
            {
                // convert the selection to the neonformula acceptable format
                this.members[this.members.Keys.First()] = MemberSelectorTreeDlg.SelectedMember.ToString(listSelectedMembers, true, 100);
            }

            // save selection for rapid post edit
            selection = listSelectedMembers;
        }
       
        /// <summary>
        /// true gives "code" and false gives "name".
        /// </summary>
        public static string GetDisplayString(bool bCode)
        {
            return bCode ? StringDisplayOptionCode : StringDisplayOptionName;
        }


        /// <summary>
        /// Falls back from targetDisplay to display to "code", treating an empty string like null.
        /// For example, a null targetDisplay with display "name" returns "name".
        /// </summary>
        public string GetTargetDisplay()
        {
            return !String.IsNullOrEmpty(targetDisplay) ? targetDisplay : (!String.IsNullOrEmpty(display) ? display : GetDisplayString(true));
        }

        /// <summary>
        /// Only a non-null, non-empty selection counts; members is not consulted.
        /// </summary>
        public bool IsMultiselect()
        {
            return selection.NotNull() && (selection.Count > 0);
        }
    }

    /// <summary>
    /// One UI payload: a command and status plus the ranges, actions, events, options and params
    /// that travel with it. GetDimensionFromRC maps a sheet cell to the dimension range that covers
    /// it.
    /// </summary>
    public class UiObject
    {
        // --------- FIELDS --------
        public string id;
        public string command { get; set; }
        public UiStatus status { get; set; }
        public JObject state { get; set; }
        public List<UiRange> ranges { get; set; }
        public List<UiAction> actions { get; set; }
        public Dictionary<string, UiEvent> events { get; set; }
        /// <summary>
        /// Keyed by the OPTION_* constants in UiConstants.
        /// </summary>
        public Dictionary<string, object> options { get; set; }
        public Dictionary<string, object> @params { get; set; }
        public List<ExcelShared.RangeProcessor.GridCell> dirtyCells { get; set; }
        public string model { get; set; }
        public string view { get; set; }

        /// <summary>Adds or replaces one entry of params, keeping the others.</summary>
        public void AddParam(string sName, object oValue)
        {
            // Created on first use, so AddParam also works on objects whose JSON had no params.
            if (@params == null)
            {
                @params = new Dictionary<string, object>();
            }
            @params[sName] = oValue;
        }

        /// <summary>
        /// Convenience form for callers that need only the dimension name and not the range.
        /// </summary>
        public string GetDimensionFromRC(int iRow, int iCol)
        {
            UiRange oDimRange;
            return GetDimensionFromRC(iRow, iCol, out oDimRange);
        }

        /// <summary>
        /// Scans ranges in list order and returns the first match, setting oDimRange to it. When
        /// ranges is null or no range covers the cell, it returns an empty string with oDimRange
        /// null.
        /// </summary>
        public string GetDimensionFromRC(int iRow, int iCol, out UiRange oDimRange)
        {
            oDimRange = null;

            if (ranges.IsNull())
            {
                return "";
            }

            foreach (UiRange R in ranges)
            {
                switch (R.type)
                {
                    case UiConstants.RANGE_TYPE_DYNAMIC_ROW:
                    case UiConstants.RANGE_TYPE_DYNAMIC_COLUMN:
                    case UiConstants.RANGE_TYPE_FIXED:
                        {
                            // Rectangle.Contains takes x first, so the column goes before the row.
                            // For example, a range over rows 3-5 and columns 2-4 gives
                            // Rectangle(2,3,3,3), and the cell at row 5, column 4 is inside
                            // because 4 < 5 and 5 < 6.
                            if (R.Rectangle.Contains(iCol, iRow))
                            {
                                oDimRange = R;
                                return R.dimension;
                            }
                        }
                        break;
                }
            }

            return "";
        }
    }

    /// <summary>
    /// A block of cells whose start and end rows and columns are all inclusive, with its range
    /// type, model, dimension and per-type settings.
    /// </summary>
    public class UiRange
    {
        // --------- FIELDS --------
        public int startRow { get; set; }
        public int startColumn { get; set; }
        public int endRow { get; set; }
        public int endColumn { get; set; }
        public string type { get; set; }
        public string model { get; set; }
        public string dimension { get; set; }
        public string tableId { get; set; }
        public List<string> hierarchyRoots { get; set; }
        /// <summary>
        /// Keyed by the RANGE_MAPKEY_* constants. Note that the general type key and the dropdown
        /// type key share the key "type".
        /// </summary>
        public Dictionary<string, object> maps { get; set; }
        public List<string> values { get; set; }
        public List<UiDataPoint> cells { get; set; }

        // --------- PROPERTIES --------
        public Rectangle Rectangle
        {
            get
            {
                // Adds 1 to turn inclusive end indexes into a width and height, so a single cell
                // at row 7, column 7 becomes a 1x1 rectangle. An end before its start gives a size
                // of zero or less, and Contains then never matches.
                return new Rectangle(startColumn, startRow, endColumn - startColumn + 1, endRow - startRow + 1);
            }
        }
    }
}
