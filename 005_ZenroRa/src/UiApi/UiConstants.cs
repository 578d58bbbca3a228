/*
 * Holds the shared string and number values that name ribbon events, range kinds, map keys for
 * range, chart, image, page-setup, dropdown and comment settings, format types and values, user
 * roles, notification options and sheet names, plus a set of hex color codes. Most members are
 * const, so their values are copied into the code that uses them at compile time; the others are
 * static fields read at run time. The only member built from other members is RiskColorCodeMap,
 * which is filled once when the type first initializes, using the severity keys, the
 * ignored-reason keys and the color codes.
 */
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
	/// <summary>
	/// Every member is const or static, so callers reach all values through the type name and
	/// nothing depends on an instance.
	/// </summary>
	public class UiConstants
	{
		#region regions for ribbon events.
		/// <summary>
		/// Event tokens are wrapped in braces, the same form the PARAM_ tokens below use.
		/// </summary>
		public const string EVENT_DOUBLE_CLICK = "{DOUBLE_CLICK}";
		public const string EVENT_DRAG_DROP = "{DRAG_DROP}";
		#endregion

		#region region for range info structures
		public const string RANGE_FLAT_LIST = "isFlatList";

		/// <summary>
		/// Range type names are compared as exact strings, so changing the case or spelling of one
		/// breaks any stored data that holds the old text.
		/// </summary>
		public const string RANGE_TYPE_FIXED = "FIXED";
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
		public const string RANGE_TYPE_CELL_ATTACHMENT = "ATTACHMENT";
		public const string RANGE_TYPE_FORMULA_ATTACHMENT = "FORMULA_ATTACHMENT";
		public const string RANGE_TYPE_HYPERLINK = "HYPERLINK";
		public const string RANGE_TYPE_SIGNAL = "SIGNAL";
		public const string RANGE_TYPE_PREDICT_CHART = "PREDICT_CHART";

		public const string RANGE_TYPE_CASCADE_RANGE = "CASCADE_RANGE";

		/// <summary>
		/// A mutable static int rather than a const: any code may reassign it at run time, and
		/// every later reader in the process then sees the new value.
		/// </summary>
		public static int FormulaTextThreshold = 255;

		/// <summary>
		/// Parameter tokens share the brace-wrapped form of the event tokens, so a new token should
		/// keep the same shape.
		/// </summary>
		public const string PARAM_SELECTED_CELL = "{SELECTED_CELL}";
		public const string PARAM_DRAGGED_CELL = "{DRAGGED_CELL}";
		public const string PARAM_DROPPED_CELL = "{DROPPED_CELL}";
		public const string PARAM_SELECTED_DROPDOWNS = "{SELECTED_DROPDOWNS}";

		public const string OPTION_MEMBER_DISPLAY = "display";
		public const string OPTION_USED_RANGE = "usedRange";
		public const string OPTION_ADHOC_DISPLAY_OPTIONS_RUNTIME = "runtimeDisplayOptions";
		public const string OPTION_RANGE_SELECTION = "rangeSelection";
		public const string OPTION_SIGNAL_SELECTED_LINES = "signalSelectedLines";
		/// <summary>
		/// From here the key names are static fields rather than consts, so they are read at run
		/// time and are not copied into callers as the consts are.
		/// </summary>
		public static string SignalInfoKey = "SignalInfo";
        public static string IsSignalKey = "IsSignal";
        public static string RiskSeverityKey = "RiskSeverity";
        /// <summary>
        /// The three severity strings double as keys in RiskColorCodeMap, so each of them must stay
        /// distinct from the others and from the two ignored-reason consts.
        /// </summary>
        public static string HighRiskSeverityKey = "HIGH";
		public static string MediumRiskSeverityKey = "MEDIUM";
		public static string LowRiskSeverityKey = "LOW";
        /// <summary>
        /// This is the name of a key, not one of the reason values; the reason values themselves
        /// are the CellIgnoredReason_ consts at the end of the class.
        /// </summary>
        public static string CellIgnoredReason = "CellIgnoredReason";


		public const string FORMAT_TYPE_HYPERLINK = "hyperlink";
		public const string FORMAT_TYPE_HYPERLINK_NO_ADDRESS = "hyperlink_NoAddress";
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
		public const string FORMAT_TYPE_TEXT_FORMAT = "text_format";
		public const string FORMAT_TYPE_WIDTH = "width";
		public const string FORMAT_TYPE_UNDERLINE = "underline";
		/// <summary>
		/// Unlike its neighbors this is a FORMAT_OPTION name, not a FORMAT_TYPE.
		/// </summary>
		public const string FORMAT_OPTION__APPLY_TO_COLUMN = "apply_to_column";
		public const string FORMAT_TYPE_READ_ONLY = "read_only";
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
		public const string FORMAT_VALUE_FREEZEPANE = "freezePane";

		/// <summary>
		/// Map keys are written as camelCase text; RANGE_MAPKEY_TYPE and RANGE_MAPKEY_DROPDOWN_TYPE
		/// hold the same text "type", so both name a single entry whenever they are used on the
		/// same map.
		/// </summary>
		public const string RANGE_MAPKEY_TYPE = "type";
		public const string RANGE_MAPKEY_TITLE = "title";
		public const string RANGE_MAPKEY_RANGE = "range";
		public const string RANGE_MAPKEY_RANGE_START_ROW = "rangeStartRow";
		public const string RANGE_MAPKEY_RANGE_START_COLUMN = "rangeStartColumn";
		public const string RANGE_MAPKEY_RANGE_END_ROW = "rangeEndRow";
		public const string RANGE_MAPKEY_RANGE_END_COLUMN = "rangeEndColumn";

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
		/// <summary>
		/// The series properties and their version are stored under two separate keys.
		/// </summary>
		public const string RANGE_MAPKEY_CHART_SERIES_PROPS_VERSION = "seriesPropertiesVersion";

		public const string RANGE_MAPKEY_IMAGE_HEIGHT = "imageHeight";
		public const string RANGE_MAPKEY_IMAGE_WIDTH = "imageWidth";
		public const string RANGE_MAPKEY_IMAGE_LEFT = "imageLeft";
		public const string RANGE_MAPKEY_IMAGE_TOP = "imageTop";
		public const string RANGE_MAPKEY_IMAGE_BYTES = "imageBytes";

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
		/// <summary>
		/// The constant name says manual page breaks, but the stored key text is
		/// pageSetupPageBreaks, and only that text is what reaches any map.
		/// </summary>
		public const string RANGE_MAPKEY_PAGESETUP_MANUAL_PAGEBREAKS = "pageSetupPageBreaks";
		public const string RANGE_MAPKEY_PAGESETUP_PRINTAREA = "pageSetupPrintArea";
		public const string RANGE_MAPKEY_PAGESETUP_FREEZEPANES = "pageSetupFreezePanes";
		public const string RANGE_MAPKEY_PAGESETUP_ROWCOLUMNGROUPS = "pageSetupRowColumnGroups";

		public const string RANGE_MAPKEY_DROPDOWN_AUTO_REFRESH = "autoRefresh";
		public const string RANGE_MAPKEY_DROPDOWN_AUTO_REFRESH_TRISTATE = "autoRefreshTristate";

		/// <summary>
		/// Dropdown keys are short generic words such as type, model and selection, so they are
		/// matched only within the dropdown settings and not against the range keys above.
		/// </summary>
		public const string RANGE_MAPKEY_DROPDOWN_TYPE = "type";
		public const string RANGE_MAPKEY_DROPDOWN_MODEL = "model";
		public const string RANGE_MAPKEY_DROPDOWN_DIMENSION = "dimension";
		public const string RANGE_MAPKEY_DROPDOWN_ALLOW_MULTISELECT = "allowMultiselect";
		public const string RANGE_MAPKEY_DROPDOWN_MULTISELECTION = "selection";

		public const string RANGE_MAPKEY_COMMENTS = "commentsInfo";
		/// <summary>
		/// The comment id and summary keys are plain words that may also appear in other maps.
		/// </summary>
		public const string RANGE_MAPKEY_COMMENTS_ID = "id";
		public const string RANGE_MAPKEY_COMMENTS_SUMMARY = "summary";

		public const string RANGE_MAPKEY_AUTOREFRESH_LOCATION_ROW = "autoRefreshRow";
		public const string RANGE_MAPKEY_AUTOREFRESH_LOCATION_COLUMN = "autoRefreshColumn";

		public const string RANGE_MAPKEY_SCAN_ON_SAVE_ONLY = "scanOnSaveOnly";

		public const string RANGE_MAPKEY_DROPDOWN_MESSAGE = "message";

        /// <summary>
        /// Each color is a six-digit hex string with a leading #; these fields are mutable statics,
        /// and RiskColorCodeMap takes their values once, during type initialization.
        /// </summary>
        public static string HighRiskColorCode = "#F4BBBE";
        public static string MediumRiskColorCode = "#FBDFCB";
        public static string LowRiskColorCode= "#CCF0EF";
        public static string ExcludeGLColorCode = "#BAAFCB";
        public static string InsufficientHistoryColorCode = "#B8CDEA";

        /// <summary>
        /// Static field initializers run in textual order, so the severity keys and color codes
        /// above are already set when this runs; moving this field above them would pass null keys,
        /// which Dictionary rejects and which would fail type initialization. The collection
        /// initializer calls Add, so two equal keys would also throw. Reassigning a key or color
        /// field later does not change the entries already stored here.
        /// </summary>
        public static Dictionary<string, string> RiskColorCodeMap = new Dictionary<string, string> {
            { HighRiskSeverityKey, HighRiskColorCode },
            { MediumRiskSeverityKey, MediumRiskColorCode  },
            { LowRiskSeverityKey, LowRiskColorCode },
            { CellIgnoredReason_Exclude_GL , ExcludeGLColorCode },
            { CellIgnoredReason_InSufficient_History , InsufficientHistoryColorCode }
        };

		#endregion

		#region declarations for different roles
		/// <summary>
		/// Unlike the consts around it this sheet name is a static field, so its value is read at
		/// run time.
		/// </summary>
		public static string UISHEET_CALCULATION = "Calculation";
		public const string USER_ROLE_ADMIN = "Admin";
		public const string USER_ROLE_DESIGNER = "Designer";
		public const string USER_ROLE_REVIEWER = "Reviewer";
		public const string VIEW_DEFAULT = "Default";
		#endregion

		#region declarations for notifications
		/// <summary>
		/// These values match the standard HTTP method names.
		/// </summary>
		public const string NOTIFICATION_METHOD_POST = "POST";
		public const string NOTIFICATION_METHOD_GET = "GET";

		public const string NOTIFICATION_TYPE_CONFIRMATION = "CONFIRMATION";
		public const string NOTIFICATION_TYPE_WARNING = "WARNING";
		#endregion

		#region constants used across modules and files

		/// <summary>
		/// Sheet names are matched as exact strings, so renaming one changes which sheet it refers
		/// to.
		/// </summary>
		public const string UISHEET_SCOPES = "Scope";
		public const string UISHEET_MAP = "Map";
		public const string UISHEET_FORMULA_DESIGNER = "Formula";
		public const string UISHEET_EXTERNAL_SOURCEMAP = "SourceMap";
		public const string UISHEET_EXTERNAL_SOURCEMODEL = "SourceModel";
		public const string HYPERLINK_ARTIFACT_NAME = "artifactName_9C7FA1BED05149DBAA3FDE364B7A1C75";
		public static string SignalsGraph_GreyArea = "#DEDEDE";
		/// <summary>
		/// An array of six color strings; being a static array, its elements can be overwritten by
		/// any caller, and the change is seen everywhere.
		/// </summary>
		public static string[] SignalsGraph_CurrBudget = { "#404041", "#357CD2", "#E56590", "#F8B883", "#70AD47", "#DD8ABD" };
		public const string Comment_Event_COMMENT_HIGHLIGHT = "COMMENT_HIGHLIGHT";

		/// <summary>
		/// These consts serve as keys in RiskColorCodeMap above; because they are compile-time
		/// constants, their place after the map does not affect its initialization.
		/// </summary>
		public const string CellIgnoredReason_Exclude_GL  = "Exclude_GL";
		public const string CellIgnoredReason_InSufficient_History  = "InSufficient_History";
		#endregion

	}
}
