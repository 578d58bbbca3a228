/*
 * Declares plain data holders used when loading manual tests: TestStep carries one step's text
 * fields plus an integer row, SheetNamesConstant gathers sheet names as constants, and
 * SelectionRange turns an Excel range into inclusive start and end row and column numbers.
 * Undefining DEBUG here turns off #if DEBUG blocks and [Conditional("DEBUG")] calls within this
 * file only.
 */
#undef DEBUG

namespace ZenroRa
{
    using ExcelApp = Microsoft.Office.Interop.Excel;
    using System;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.IO.Compression;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Linq;

    #region ..modelator class..
    public partial class Modelator : IModelator
    {
    }
    #endregion

    #region Manual Test Load  
    // -------------------------------------------------------------------------------------------------- 
    public class TestStep
    {
        /// <summary>
        /// Public fields rather than properties: the string fields start as null and row starts at
        /// 0 until something assigns them.
        /// </summary>
        public string name;
        public string task;
        public string subTask;
        public string requestSheet;
        public string objectModel;
        public string objectName;
        public string action;
        public string responseSheet;
        public string assert;
        public string result;
        public string info;
        public int row;
    }

    /// <summary>
    /// Each constant's text matches its identifier; because they are const, the strings are
    /// compiled into every caller that uses them.
    /// </summary>
    internal class SheetNamesConstant
    {
        internal const string Analyze = "Analyze";
        internal const string Manage = "Manage";
        internal const string DrillThrough = "DrillThrough";
        internal const string Model = "Model";
        internal const string Report = "Report";
        internal const string ReportProperties = "ReportProperties";
        internal const string ViewProperties = "ViewProperties";
        internal const string Setup = "Setup";
        internal const string Map = "Map";
        internal const string Dimension = "Dimension";
        internal const string Attribute = "Attribute";
        internal const string Formula = "Formula";
        internal const string Scope = "Scope";
        internal const string Calculation = "Calculation";
        internal const string Validation = "Validation";
        internal const string Lookup = "Lookup";
        internal const string Variables = "Variables";
        internal const string VariablesManagement = "VariablesManagement";
        internal const string Locking = "Locking";
        internal const string SourceDataLoad = "SourceDataLoad";
        internal const string SourceMap = "SourceMap";
        internal const string SourceModel = "SourceModel";
        internal const string Data = "Data";
        internal const string UserManagement = "UserManagement";
        internal const string ManageGroup = "ManageGroup";
        internal const string UserGroup = "UserGroup";
        internal const string GroupAccess = "GroupAccess";
        internal const string NavigationAccess = "NavigationAccess";
        internal const string ReportSetup = "ReportSetup";
        internal const string MetaDownload = "MetaDownload";
        internal const string ApplicationSettings = "ApplicationSettings";
        internal const string ApplicationStats = "ApplicationStats";
        internal const string AuditLog = "AuditLog";
        internal const string ManageProcess = "ManageProcess";
        internal const string ScheduleManagement = "ScheduleManagement";
        internal const string ModelPermission = "ModelPermission";
        internal const string Status = "Status";
        internal const string ManageAccessToken = "ManageAccessToken";
        internal const string AccessToken = "AccessToken";
        internal const string ImportExportData = "ImportExportData";
        internal const string PredictSignalContext = "PredictSignalContext";
    }

    /// <summary>
    /// Holds a rectangular selection as Excel row and column numbers, with both end values
    /// inclusive.
    /// </summary>
    public class SelectionRange
    {
        #region Properties
        /// <summary>
        /// Setters are public, so the bounds can be changed after construction and are not kept
        /// consistent with any range.
        /// </summary>
        public int startRow { get; set; }

        public int startColumn { get; set; }

        public int endRow { get; set; }

        public int endColumn { get; set; }

        /// <summary>
        /// Reads the position and size of the given range once; later changes to the range are not
        /// reflected.
        /// </summary>
        public SelectionRange(ExcelApp.Range range)
        {
            this.startRow = range.Row;
            this.startColumn = range.Column;
            // The minus one makes the end inclusive: for B3:D7, Row is 3 and Rows.Count is 5, so 3
            // + 5 - 1 = 7.
            this.endRow = (range.Row + range.Rows.Count) - 1;
            // For B3:D7, Column is 2 and Columns.Count is 3, so endColumn is 2 + 3 - 1 = 4, which
            // is column D.
            this.endColumn = (range.Column + range.Columns.Count) - 1;
        }

        #endregion
    }
    #endregion
}
