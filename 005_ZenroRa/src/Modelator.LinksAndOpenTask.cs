/*
 * Helpers for the Modelator class that work on the active Excel workbook and on the ribbon.
 * populateLinks rebuilds the in-workbook hyperlinks in columns 4 and 8 from the test case start
 * row down. It uses getTrueUsedRange to find the last row and getWorksheetByName to check that
 * each named sheet exists. Other members return a relative range address, read a cell's style out
 * of its SpreadsheetML value, append cell comments, and select a cell named in a JSON profile.
 * openTask maps a task and subtask pair to a ribbon menu key and passes exception messages to
 * ErrorSuppressor instead of letting them propagate.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ExcelShared;
using ExcelShared.RangeProcessor;
using NorvoNor;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using RestSharp;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        /// <summary>
        /// Deletes the old links before adding new ones, so a cell that no longer names an existing
        /// sheet loses its link and a rerun does not leave stale links behind.
        /// </summary>
        private void populateLinks()
        {
            Worksheet currentSheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
            Range usedRange = getTrueUsedRange(currentSheet);
            int rowStart = TESTCASE_STARTROW;
            // rowEnd is an absolute sheet row, not a count. For a used range of B3:H40, Rows.Count
            // is 38, and Rows[38].Row gives 40.
            int rowEnd = usedRange.Rows[usedRange.Rows.Count].Row;

            // Only links at or below TESTCASE_STARTROW in columns D (4) and H (8) are removed.
            // Hyperlinks anywhere else on the sheet are kept.
            foreach (Hyperlink hyperLink in currentSheet.Hyperlinks)
            {
                if (hyperLink.Range.Row >= TESTCASE_STARTROW)
                {
                    if (hyperLink.Range.Column == 4 || hyperLink.Range.Column == 8)
                    {
                        hyperLink.Delete();
                    }
                }
            }

            // Each row is handled on its own: column 4 and column 8 each get a link only when
            // their text matches an existing sheet.
            for (int row = rowStart; row <= rowEnd; row++)
            {
                // Value2 is converted to text here, so a numeric cell in column 4 or 8 is matched
                // by its digits.
                string currentSheetName = Convert.ToString((object)currentSheet.Cells[row, 4].Value2);
                // The lookup also runs for empty cells. getWorksheetByName then returns null, and
                // the guard below skips the cell.
                Worksheet currentSheetObj = getWorksheetByName(Globals.ThisAddIn.Application.ActiveWorkbook, currentSheetName);
                if (!string.IsNullOrWhiteSpace(currentSheetName) && currentSheetObj != null)
                {
                    // The empty address with a SubAddress makes an internal link. Quoting the name
                    // keeps sheet names with spaces valid; a sheet named Q1 Data gives 'Q1
                    // Data'!A1.
                    currentSheet.Hyperlinks.Add(currentSheet.Cells[row, 4], "", SubAddress: $"'{currentSheetName}'!A1");
                }
                // Column 8 follows the same steps as column 4, so one row can carry two
                // independent links.
                string referenceSheetName = Convert.ToString((object)currentSheet.Cells[row, 8].Value2);
                Worksheet referenceSheetObj = getWorksheetByName(Globals.ThisAddIn.Application.ActiveWorkbook, referenceSheetName);
                if (!string.IsNullOrWhiteSpace(referenceSheetName) && referenceSheetObj != null)
                {
                    currentSheet.Hyperlinks.Add(currentSheet.Cells[row, 8], "", SubAddress: $"'{referenceSheetName}'!A1");
                }
            }

        }

        /// <summary>
        /// Returns the first sheet whose name matches, ignoring case, or null when none does. A
        /// null name matches nothing, so it also returns null.
        /// </summary>
        private Worksheet getWorksheetByName(Workbook workbook, string name)
        {
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return worksheet;
                }
            }
            return null;
        }

        private Range getTrueUsedRange(Worksheet worksheet)
        {
            return ExcelRangeHelper.GetTrueUsedRange(worksheet, true);
        }

        private string getRangeAddress(Range range)
        {
            // A null range yields the literal "?" instead of throwing, so callers can embed the
            // result in messages.
            if (range == null) return "?";
            // The false flags give a relative A1 address such as B7 instead of $B$7.
            return range.get_Address(false,
                false,
                XlReferenceStyle.xlA1,
                Type.Missing,
                Type.Missing);
        }

        private string[] getErrors()
        {
            // Returns the messages collected by ErrorSuppressor as an array, such as those added
            // in openTask's catch block.
            return ErrorSuppressor.GetErrors().ToArray();
        }

        private string getRangeStyle(Range range)
        {
            // The xlRangeValueXMLSpreadsheet form returns the range as a SpreadsheetML document.
            // That document holds both the Style definitions and the Cell elements that point at
            // them by StyleID.
            string style = range.get_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet);
            XDocument doc = XDocument.Parse(style);
            // Only the first Cell element is used, so for a multi-cell range the style of the
            // top-left cell stands for the whole range. The Select passes each element through
            // unchanged.
            var cellStyle = doc
                .Descendants(doc.Root.Name.Namespace + "Cell")
                .Select(cells =>
                { 
                    return cells;
                })
                .FirstOrDefault()
                .Attributes()
                .Where(attr =>
                {
                    return attr.Name.Equals(doc.Root.Name.Namespace + "StyleID");
                })
                .FirstOrDefault();
            // A cell with no StyleID attribute uses the default style, and the method returns an
            // empty string.
            if (cellStyle == null) return "";
            // Finds the Style whose ID equals the cell's StyleID, ignoring case. It then joins the
            // XML text of each descendant that has attributes or child elements, such as Font or
            // Interior, so two cells can be compared by the resulting string.
            string cellStyleStyles = string.Concat(
                doc.Descendants(doc.Root.Name.Namespace + "Style")
                .Where(styles =>
                {
                    return styles
                        .Attribute(doc.Root.Name.Namespace + "ID").Value.Equals(cellStyle.Value, StringComparison.InvariantCultureIgnoreCase);
                })
                .FirstOrDefault()
                .Descendants()
                .Where(x =>
                {
                    return x.HasAttributes || x.HasElements;
                })
                .Select(x =>
                {
                    return x.ToString();
                })
                .ToArray());
            return cellStyleStyles;
        }

        private void appendComment(Range range, string comment)
        {
            // A cell holds one comment. To append, the old text is read, the comment cleared, and
            // a combined comment added with a dashed line between old and new text.
            if (range.Comment == null)
            {
                range.AddComment(comment);
            }
            else
            {
                string oldComment = range.Comment.Text();
                range.ClearComments();
                range.AddComment($"{oldComment}{Environment.NewLine}--------------------{Environment.NewLine}{comment}");
            }

        }

        /// <summary>
        /// Expects JSON with an optional selectCell property holding an address such as "B5", and
        /// selects that cell on workingWorksheet. Null, empty or whitespace input does nothing.
        /// </summary>
        private void selectCellsFromJsonObject(string jsonObject)
        {
            if (!string.IsNullOrWhiteSpace(jsonObject))
            {
                dynamic profileObject = JsonConvert.DeserializeObject(jsonObject);
                if (profileObject.selectCell != null)
                {
                    ((_Worksheet)workingWorksheet).Range[(string)profileObject.selectCell.Value].Select();
                }
            }
        }

        private void openTask(string task, string subtask)
        {
            // Any exception in the block is caught below and recorded through
            // ErrorSuppressor.AddError, so a bad task name never reaches the caller as an
            // exception.
            using (var suppressor = new ErrorSuppressor())
            {
                try
                {
                    // Lowercasing makes all matches case-insensitive. A null task or subtask
                    // throws here, and the catch block records the error.
                    task = task.ToLower();
                    subtask = subtask.ToLower();
                    string menu = "";
                    // The task sets NeonGlobals.currentMenuSelection, then the subtask picks the
                    // menu key. For example, "Model" with "Source Map" sets DesignModel and
                    // SourceModelMap.
                    switch (task)
                    {
                        case "analyze":
                            NeonGlobals.currentMenuSelection = "AdhocAnalysis";
                            switch (subtask)
                            {
                                case "data":
                                    menu = "RunAdhocView";
                                    break;
                                case "design view":
                                    menu = "DesignAdhocView";
                                    break;
                            }
                            break;
                        case "report":
                            NeonGlobals.currentMenuSelection = "FormattedReport";
                            switch (subtask)
                            {
                                case "run":
                                    menu = "RunFormattedReport";
                                    break;
                                case "design":
                                    menu = "DesignFormattedReport";
                                    break;
                            }
                            break;
                        case "model":
                            NeonGlobals.currentMenuSelection = "DesignModel";
                            switch (subtask)
                            {
                                case "setup":
                                    menu = "DesignModelSetup";
                                    break;
                                case "dimension":
                                    menu = "DesignModelDimension";
                                    break;
                                case "attribute":
                                    menu = "DesignModelAttribute";
                                    break;
                                case "map":
                                    menu = "DesignModelMap";
                                    break;
                                case "scope":
                                    menu = "DesignModelScope";
                                    break;
                                case "formula":
                                    menu = "DesignModelFormula";
                                    break;
                                case "calculation":
                                    menu = "DesignModelCalculation";
                                    break;
                                case "data":
                                    menu = "DesignModelData";
                                    break;
                                case "export data":
                                    menu = "ModelImportExportData";
                                    break;
                                case "source model":
                                    menu = "SourceModelSetup";
                                    break;
                                case "source map":
                                    menu = "SourceModelMap";
                                    break;
                                case "source data":
                                    menu = "SourceDataLoad";
                                    break;
                                case "validation":
                                    menu = "DesignModelValidation";
                                    break;
                                case "lookup":
                                    menu = "DesignModelLookup";
                                    break;
                                case "substitution variables":
                                    menu = "DesignModelVariables";
                                    break;
                            }
                            break;
                        case "manage":
                            NeonGlobals.currentMenuSelection = "AdminApplication";
                            switch (subtask)
                            {
                                case "user":
                                    menu = "AdminUser";
                                    break;
                                case "group":
                                    menu = "AdminGroup";
                                    break;
                                case "user group":
                                    menu = "AdminUserGroup";
                                    break;
                                case "group access":
                                    menu = "AdminGroupAccess";
                                    break;
                                case "navigation access":
                                    menu = "NavigationAccess";
                                    break;
                                case "metadata download":
                                    menu = "DownloadMetadata";
                                    break;
                                case "application settings":
                                    menu = "CPMSettings";
                                    break;
                                case "application statistics":
                                    menu = "DBStats";
                                    break;
                                case "audit log":
                                    menu = "AuditLog";
                                    break;
                                case "process management":
                                    menu = "AdminTaskCancel";
                                    break;
                                case "model permissions":
                                    menu = "DesignModelPermission";
                                    break;
                                case "request status":
                                    menu = "RequestStatus";
                                    break;
                                case "manage access token":
                                    menu = "AdminAccessTokenGenerateRemove";
                                    break;
                                case "access token":
                                    menu = "AdminAccessToken";
                                    break;
                                case "applications":
                                    menu = "AdminApplication";
                                    break;
                            }
                            break;
                    }
                    // An unknown subtask leaves menu as an empty string, and an unknown task also
                    // leaves currentMenuSelection unchanged. This call still runs with that empty
                    // key.
                    Ribbon.OnSubMenuToggleActionEx(menu);
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept; the exception type and stack trace are
                    // dropped.
                    ErrorSuppressor.AddError(ex.Message);
                }
            }
        }
    }
}
