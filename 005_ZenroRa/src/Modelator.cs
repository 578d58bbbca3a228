/*
 * Declares the state of a COM-visible Modelator: it is exposed to COM under a fixed GUID with no
 * generated class interface, so COM clients reach it only through IModelator. Instances hold an
 * injected ICommon, connection settings, comparison switches and Excel interop workbook and
 * worksheet references.
 */
using System;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ZenroRa
{
    [ComVisible(true)]
    [Guid("3A813E29-7842-4357-B41C-CF800004B7F8")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class Modelator : IModelator
    {
        private ICommon common;
        private const string CREDENTIALS_FILENAME = "credentials.txt";
        private const string VARIABLES_FILENAME = "variables.txt";
        private const int TESTCASE_STARTROW = 24;
        private const string TESTCASE_NAME = "Test";

        private string api;
        private string username;
        private string password;
        private string application;
        private Object variables;
        private bool compareCellFormats;
        private bool compareColumnWidths;
        private bool compareRowHeights;
        private bool compareCharts;
        private bool compareWorksheetProperties;
        private bool isOffline;
        /// <summary>
        /// Starts at -1 rather than the int default of 0, so an unset precision stays distinct from
        /// a precision of zero.
        /// </summary>
        private int compareDoublePrecision = -1;
        /// <summary>
        /// These four interop references start null and remain null until something assigns them.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Workbook testCaseWorkbook = null;
        private Microsoft.Office.Interop.Excel.Worksheet testCaseWorksheet = null;
        private Microsoft.Office.Interop.Excel.Workbook workingWorkbook = null;
        private Microsoft.Office.Interop.Excel.Worksheet workingWorksheet = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Modelator(ICommon common)
        {
            // Stored as given, with no null check.
            this.common = common;
        }
    }
}
