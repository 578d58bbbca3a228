/*
 * Builds, reads and clears the worksheet artefacts behind NEON Excel cells: column autofit, list
 * validation, sheet protection, cell comments, multiselect dropdown text and the NEON formula text
 * stored in cell formulas. Mode checks read the menu selections held in NeonGlobals, and
 * sheet-level work goes through NeonGlobals.excelApplication.ActiveSheet. EncodeNeonFormula turns
 * a UiDataPoint into a wrapper formula. For data points it keeps any cached data and splices the
 * wrapper into the cell's existing formula via MergeExcelFormulaWithNeonFormula.
 * SetRangeNeonFormula writes that text, locks the cell and attaches the matching dropdown
 * validation. The show and hide methods swallow and log exceptions, so a failing cell does not
 * stop the rest.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelShared;
using NorvoNor;
using ZenroRa.UiApi;
using static NorvoNor.MemberSelectorTreeDlg;
using ExcelShared.RangeProcessor;

// NEON Excel semantic of Excel ranges.
namespace ZenroRa.RangeProcessor
{
    public partial class RangeProcessorExcel
    {
        /// <summary>
        /// Autofits every used column of the active sheet, but only when both menu selections are
        /// non-empty, none of the adhoc view/modeling/formula, formatted report or EBR modes is
        /// active, the sheet has no NEON formulas and the chosen ranges do not set disableAutofit.
        /// </summary>
        public static void ApplyColumnAutoFit()
        {
            // Turn off autofit if sheet contains NEON POV/Data formula since original column width is already properly set by NEON

            bool bAutoFitOptimizationDisabled = false;
            ExcelRanges excelRanges = null;
            // Because && binds tighter than ||, this is true for RunAdhocView on its own, or for
            // DesignAdhocView only when view design properties mode is off.
            bool bIsAdhocViewDesignMode = NeonGlobals.currentMenuSelection == "AdhocAnalysis"
                                          && (NeonGlobals.currentSubMenuSelection == "RunAdhocView" ||
                                              NeonGlobals.currentSubMenuSelection == "DesignAdhocView" &&
                                              !NeonGlobals.bViewDesignPropertiesMode);

            if (NeonGlobals.currentMenuSelection == "DesignModel")
            {
                excelRanges = NeonGlobals.modelExcelRanges;
            }

            if (NeonGlobals.currentMenuSelection == "AdminApplication")
            {
                excelRanges = NeonGlobals.adminExcelRanges;
            }

            // Checked last, so the drill-through ranges override the model or admin ranges picked
            // above.
            if (NeonGlobals.currentSubMenuSelection == "RunAdhocDrillThrough")
            {
                excelRanges = NeonGlobals.drillThroughExcelRanges;
            }

            bool bIsAdhocModelingMode = NeonGlobals.currentMenuSelection == "AdhocAnalysis" &&
                                        (NeonGlobals.currentSubMenuSelection == "RunAdhocModeling");

            bool bIsAdhocFormulaMode = NeonGlobals.currentMenuSelection == "AdhocAnalysis" &&
                                       (NeonGlobals.currentSubMenuSelection == "RunAdhocFormula");

            bool bIsFormattedReportMode = NeonGlobals.currentMenuSelection == "FormattedReport" &&
                                          NeonGlobals.currentSubMenuSelection == "RunFormattedReport";

            bool bIsFormattedReportDesignMode = NeonGlobals.currentMenuSelection == "FormattedReport" &&
                                                NeonGlobals.currentSubMenuSelection == "DesignFormattedReport" &&
                                                !NeonGlobals.bReportDesignPropertiesMode;

            bool bIsEBRTaskMode = NeonGlobals.currentMenuSelection == "EBRTask" &&
                                  NeonGlobals.currentSubMenuSelection == "EBRSubtask";

            // EBR task mode counts as having NEON formulas, and the || short-circuits, so the
            // sheet is not scanned in that mode.
            bool bAnyNeonFormulaOnSheet = bIsEBRTaskMode ||
                                          RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet);

            if (NeonExtensions.NotNull(excelRanges) && excelRanges.m_Options.ContainsKey("disableAutofit"))
            {
                // The option must hold a boxed bool; any other value makes this cast throw.
                bAutoFitOptimizationDisabled = (bool) excelRanges.m_Options["disableAutofit"];
            }

            if (NeonGlobals.currentMenuSelection != null && NeonGlobals.currentMenuSelection != "" &&
                NeonGlobals.currentSubMenuSelection != null && NeonGlobals.currentSubMenuSelection != "" &&
                !bIsAdhocViewDesignMode && !bIsAdhocModelingMode && !bIsAdhocFormulaMode && !bIsFormattedReportMode &&
                !bIsFormattedReportDesignMode && !bAnyNeonFormulaOnSheet &&
                !bAutoFitOptimizationDisabled)
            {
                NeonGlobals.excelApplication.ActiveSheet.UsedRange.EntireColumn.AutoFit();
            }
        }

        public static void SetCellDropdown(Range oDropdownRange, string validationValue)
        {
            // Existing validation is always removed first, so a null value leaves the cell with no
            // dropdown at all.
            oDropdownRange.Validation.Delete();
            if (validationValue == null)
                return;

            Validation validation = oDropdownRange.Validation;
            try
            {
                // The value is the list source, and the information alert style with ShowError off
                // lets the user type entries that are not in the list without any prompt.
                validation.Add(XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertInformation,
                    XlFormatConditionOperator.xlEqual,
                    validationValue, "");
                validation.ShowError = false;
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the cell is then left without validation because
                // it was deleted above.
                Logger.Log(ex, LogLevel.Error);
            }
        }

        public static void ProtectSheet(Worksheet oSheet, bool bProtect)
        {
            if (bProtect)
            {
                // Positional Protect arguments: contents are protected and UserInterfaceOnly is
                // true, so code can still write to locked cells while user edits are blocked.
                // Formatting, inserting and deleting rows and columns, sorting, filtering and
                // pivot tables stay allowed, while drawing objects, scenarios and hyperlink
                // insertion are not.
                oSheet.Protect("", false, true, false, true, true, true, true, true, true, false, true, true, true,
                    true, true);
                // enable excel editing features
                oSheet.EnableAutoFilter = true;
                oSheet.EnablePivotTable = true;
                oSheet.EnableOutlining = true;
            }
            else
            {
                // The password string must match the one passed to Protect above, or Unprotect
                // fails.
                oSheet.Unprotect("");
            }
        }

        //<summary>
        //Returns NEON Excel spreadsheet object definition if it has one or "" otherwise.
        //</summary>
        //<remarks>
        //Currenty object definitions are just comments attached to the good old Excel ranges with NEON Excel keywords and parameters embededded.
        //</remarks>
        public static string GetRangeComment(Range oRange)
        {
            // Stays "" when the range or its comment is null, so callers never receive null.
            string sComment = "";

            if (NeonExtensions.NotNull(oRange) && NeonExtensions.NotNull(oRange.Comment))
            {
                sComment = oRange.Comment.Text();
            }

            return sComment;
        }

        public static void SetRangeComment(Range oRange, string sComment, bool bClearOldComments = true)
        {
            // Int16.MaxValue is 32767, so the longest comment accepted is 32766 characters; a
            // 32767-character string throws here before the sheet is touched.
            if (sComment.Length >= Int16.MaxValue)
            {
                throw new System.Exception("SetRangeComment() - cell comment maximum number of characters is exceeded");
                // Ref: https://msdn.microsoft.com/en-us/library/office/ff838892.aspx
            }

            // When bClearOldComments is false and the cell already has a comment, AddComment is
            // still called on it.
            if (bClearOldComments && NeonExtensions.NotNull(oRange.Comment))
            {
                oRange.ClearComments();
            }

            oRange.AddComment(sComment);
        }

        //Show/hide attachments
        public static void ShowAttachments(ExcelRanges oExcelRanges, bool bShow)
        {
            // A null collection is ignored; otherwise each attachment is handled on the active
            // sheet.
            if (NeonExtensions.IsNull(oExcelRanges))
            {
                return;
            }

            Worksheet excelSheet = NeonGlobals.excelApplication.ActiveSheet;

            foreach (ExcelRangeObject rangeObject in oExcelRanges.Attachments)
            {
                ShowAttachments(bShow, excelSheet, rangeObject);
            }
        }

        public static void ShowAttachments(bool bShow, Worksheet excelSheet, ExcelRangeObject rangeObject)
        {
            try
            {
                // Only the top-left cell of the attachment gets the comment, addressed by its
                // start row and column.
                Range oCell = excelSheet.Range[getCellLabel(rangeObject.StartRow, rangeObject.StartColumn)];
                if (bShow)
                {
                    // Showing replaces any existing comment with the attachment's summary option,
                    // or an empty comment when no summary is set.
                    string summaryComment = rangeObject.GetComments().GetOption("summary", "");
                    SetRangeComment(oCell, summaryComment, true);
                }
                else
                {
                    oCell.ClearComments();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        public static void ShowProperties(bool bShow)
        {
            try
            {
                Range oSheetRange = null;

                // Scans only the sheet's true used range for NEON data-point formulas and shows or
                // hides each one's stored comment.
                Range oRange = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(NeonGlobals.excelApplication.ActiveSheet);

                using (new PauseExcelWindowRedrawsAndEvents(false, true))
                {
                    if (oRange.CountLarge == 1)
                    {
                        // A single-cell used range is used directly instead of SpecialCells.
                        oSheetRange = oRange; //Cannot find any formula in this case so simply use this cell as target
                    }
                    else
                    {
                        // SpecialCells raises a COM exception when the range holds no formula
                        // cells; the outer catch then logs it and nothing is changed.
                        oSheetRange = oRange.SpecialCells(XlCellType.xlCellTypeFormulas);
                    }
                }

                if (NeonExtensions.NotNull(oSheetRange))
                {
                    // Restricts the formula cells to the true used range; Intersect returns null
                    // when the two do not overlap, which skips the loop.
                    oSheetRange = NeonGlobals.excelApplication.Intersect(oSheetRange, oRange);
                }

                if (NeonExtensions.NotNull(oSheetRange))
                {
                    foreach (Range oCell in oSheetRange)
                    {
                        UiDataPoint oPOVFormula = UiDataPoint.GetSelectedCellDataPoint(oCell);

                        // Only cells whose NEON formula is a DataPoint are handled; POV and member
                        // cells are left alone.
                        if (NeonExtensions.NotNull(oPOVFormula) &&
                            oPOVFormula.GetFormulaType() == UiDataPoint.Type.DataPoint)
                        {
                            ShowProperties(bShow, oCell, oPOVFormula);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        //Show/hide cell properties (comments, styles, etc.)
        public static void ShowProperties(bool bShow, Range oCell, UiDataPoint oPOVFormula)
        {
            try
            {
                if (bShow == true)
                {
                    NeonFormulaDataStorage.NeonFormulaData data = NeonFormulaDataStorage.LocateData(oCell, oPOVFormula);

                    // The comment is written only when stored data exists and carries a
                    // commentsInfo property; otherwise any current cell comment is left untouched.
                    if (NeonExtensions.NotNull(data) && data.GetProperties().ContainsKey("commentsInfo"))
                    {
                        var dicCommentInfo = data.GetComments();
                        string summaryComment = dicCommentInfo.GetOption("summary", "");
                        SetRangeComment(oCell, summaryComment, true);
                    }
                }
                else
                {
                    // Hiding clears the comment whatever its source, including comments typed by
                    // the user.
                    oCell.ClearComments();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        //Populate cell value with multiselect members
        public static void PopulateMultiselectCells(ExcelRanges excelRanges, Worksheet excelSheet, 
                                                        bool bBlankOut = true)
        {
            //Select only dropdown object that have multiple member selected y the user
            var multiSelectDropdowns = excelRanges.DropDowns.Where(
                            oDropDown => (oDropDown.IsMultiselectDropdown())).ToList();
            // Dropdowns with fewer than two selected members are skipped, so single selections
            // keep their own cell text.
            multiSelectDropdowns.ForEach(oMultiSelectDropDown =>
            {
                List<SelectedMember> selectedMembers = oMultiSelectDropDown.GetMultiselectMembers();
                if (selectedMembers.Count >= 2)
                { 
                    string cellValue = "";
                    // With bBlankOut true (the default) the cell receives just the apostrophe,
                    // which Excel shows as empty text.
                    if(!bBlankOut)
                    {
                        cellValue = SelectedMember.ToString(selectedMembers, false, 100);
                    }
                    Range excelRange = excelSheet.Rectangle2Range((oMultiSelectDropDown.GetRectangle()));
                    // The leading apostrophe makes Excel store the value as text; it is not shown
                    // in the cell.
                    excelRange.Value2 = "'" + cellValue; //workaround for cell getting cleared on click that doesn't reset colors
                }
            });
        }

        //-----------------------------------------------------NEON Excel formula------------------------------------------------------

        public static string GetNeonExcelDefinitionDelimiter()
        {
            // The delimiter that MergeExcelFormulaWithNeonFormula searches for to find an embedded
            // NEON definition.
            return m_sNeonExcelDefinitionDelimiter;
        }

        //Set NEON Excel formula in Excel cell
        public static void SetRangeNeonFormula(Range oRange, NorvoNor.UiApi.UiDataPoint oNeonFormula, string sSaveData)
        {
            // Merging is on, so an existing compound Excel formula around the NEON call is kept.
            string sNeonFormula = EncodeNeonFormula(oRange, oNeonFormula, sSaveData, true);

            // First() never sees an empty string here because EncodeNeonFormula throws on a blank
            // result; the "=" is needed because the DataPoint wrapper may come back without one.
            if (sNeonFormula.First() != '=')
            {
                sNeonFormula = "=" + sNeonFormula;
            }

            oRange.Formula = sNeonFormula;

            oRange.Validation.Delete();
            //See https://docs.microsoft.com/en-us/previous-versions/office/developer/office-2003/aa140040(v=office.11)
            Range oMergeArea = oRange.MergeArea;
            // A merged cell is locked through its whole merge area, since Excel rejects changing
            // part of a merged cell; the lock takes effect only while the sheet is protected (see
            // ProtectSheet).
            if (oMergeArea.Count > 1)
            {
                oMergeArea.Locked = true;
            }
            else
            {
                oRange.Locked = true;
            }

            // POV cells get the POV list ID as their validation source, DataPoint and
            // CascadeMember cells get the data ID, and Member cells get no dropdown.
            switch (oNeonFormula.GetFormulaType())
            {
                case NorvoNor.UiApi.UiDataPoint.Type.POV:
                    SetCellDropdown(oRange, DisplayMemberDialog.m_sNeonPOVFormulaID);
                    break;
                case NorvoNor.UiApi.UiDataPoint.Type.DataPoint:
                case NorvoNor.UiApi.UiDataPoint.Type.CascadeMember:
                    // Will still keep using NeonDataFormulaID as its doc ID for option 
                    // XL_RANGE_COMMENT_OPTION_EXCEL_DATA_VALIDATION_DEFAULT.
                    SetCellDropdown(oRange, DisplayMemberDialog.m_sNeonDataFormulaID);
                    break;
                // else -- just leave it unprotected
                default:
                    break;
            };
        }
        
        // encodes and return full neon formula
        public static string EncodeNeonFormula(Range oRange, NorvoNor.UiApi.UiDataPoint oNeonFormula, string sSaveData, bool bMergeWithExistingFormula)
        {
            // Builds the cell formula text for a data point; it depends on the constant delimiters
            // and encodings and on the range's current formula when merging.
            string sNeonFormula = oNeonFormula.ToNeonFormula(true);

            //Add delimiters around full NEON formula definition and encode single quotes so complete NEON definition is safe to embed into another set of single quotes
            sNeonFormula = String.Format("{0}{1}{0}", m_sNeonExcelDefinitionDelimiterCRLF, sNeonFormula);
            // Each double quote becomes the encoding string, so the definition can sit inside the
            // "…" string argument of the wrapper call built below.
            sNeonFormula = sNeonFormula.Replace("\"", m_sNeonExcelFormulaSingleQuoteEncoding);

            //Encode NEON excel formula reference expression indicator used for parameter cells
            sNeonFormula = NeonGlobals.IsEnableDoubleQuoteEncoding4EBR() ? sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker, m_sNeonExcelParameterCellReferenceBeginnigNew):
                sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker, m_sNeonExcelParameterCellReferenceBeginnig);

            // Parameter cell reference markers are swapped for the new or the old ending form,
            // depending on the EBR double-quote setting, matching the choice made for the
            // beginning markers just above.
            sNeonFormula = NeonGlobals.IsEnableDoubleQuoteEncoding4EBR() ? sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker, m_sNeonExcelParameterCellReferenceEndingNew) :
                sNeonFormula.Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker, m_sNeonExcelParameterCellReferenceEnding);

            //Add data tag
            string sFullNeonExcelFormula = "";

            // generate the wrapper Neon formula for the different cell types.
            switch (oNeonFormula.GetFormulaType())
            {
                case NorvoNor.UiApi.UiDataPoint.Type.DataPoint:
                    //Use sSaveData saved in scanned Excel formula if not empty
                    string sCachedData = sSaveData;
                    // Cached data order: sSaveData if it is not blank, otherwise the set-data
                    // expression read from the range, otherwise a literal "" so the wrapper still
                    // has its two-argument form.
                    if (string.IsNullOrWhiteSpace(sCachedData))
                    {
                        sCachedData = RangeProcessorExcel.GetRangeNeonFormulaSetDataExpression(oRange);
                    }

                    //Add empty string expression if formula cache expression is empty so Neon will recognize this as tag with cached data
                    if (string.IsNullOrWhiteSpace(sCachedData))
                        sCachedData = "\"\"";

                    // Result shape: data formula name, then "(", the cached data, a comma and the
                    // quoted encoded definition, then ")", with no leading "=".
                    sFullNeonExcelFormula = string.Format("{0}({1}, \"{2}\")", m_sNeonExcelDataFormula, sCachedData, sNeonFormula);

                    //Reuse existing formula cache if any if flag is on
                    if (bMergeWithExistingFormula)
                    {
                        bool bIsCompoundExcelFormula = false;
                        sFullNeonExcelFormula = RangeProcessorExcel.MergeExcelFormulaWithNeonFormula(oRange.Formula,
                            sFullNeonExcelFormula, out bIsCompoundExcelFormula);
                    }
                    break;
                case NorvoNor.UiApi.UiDataPoint.Type.Member:
                case NorvoNor.UiApi.UiDataPoint.Type.CascadeMember:
                case NorvoNor.UiApi.UiDataPoint.Type.POV:
                    // Metadata cell types (member, cascade member, POV) carry only the definition
                    // and already include the leading "=".
                    sFullNeonExcelFormula = string.Format("={0}(\"{1}\")", m_sNeonExcelMetadataFormula, sNeonFormula);
                    break;
                // Every formula type other than DataPoint, Member, CascadeMember and POV throws
                // here.
                default:
                    // Only DataPoint, Member, RepeatingDataPointRow and DataGridPOVProperties can
                    // be encoded; any other type throws.
                    throw new System.Exception("SetRangeNeonFormula() - wrong formula type");
            };

            sFullNeonExcelFormula = sFullNeonExcelFormula.Trim();
            if (string.IsNullOrWhiteSpace(sFullNeonExcelFormula))
            {
                throw new System.Exception("SetRangeNeonFormula() - sNeonFormula is empty");
            }

            return sFullNeonExcelFormula;
        }

        //Append Neon formula to existing Excel formula, merging it so no duplicate embedded Neon Excel formula is added
        public static string MergeExcelFormulaWithNeonFormula(string sExcelFormula, string sNeonFormula,
            out bool bIsCompoundExcelFormula)
        {
            // Splices the new NEON wrapper into an existing cell formula, replacing the old NEON
            // call and keeping the Excel text around it.
            sNeonFormula = sNeonFormula.Trim();
            bIsCompoundExcelFormula = false;

            //Reuse saved formula cache if any
            sExcelFormula = sExcelFormula.Replace(m_sNeonExcelFormulaSingleQuoteEncoding, "\"");
            if (sExcelFormula.Contains(m_sNeonExcelDefinitionDelimiter))
            {
                int iExcelDataFormulaStartIndex = sExcelFormula.IndexOf(m_sNeonExcelDataFormula);
                // The old call is taken to run from the first occurrence of the data formula name
                // to the first ")" after the last delimiter.
                int iNeonDefEndIndex = sExcelFormula.LastIndexOf(m_sNeonExcelDefinitionDelimiter);

                //Search the next parenthesis ")" starting from the end of Neon Excel formula query expression
                if (iNeonDefEndIndex >= 0)
                {
                    iNeonDefEndIndex = sExcelFormula.IndexOf(")", iNeonDefEndIndex);
                }

                if (iExcelDataFormulaStartIndex >= 0 && iNeonDefEndIndex >= 0)
                {
                    //Insert into the compound Excel formula the new Neon Excel formula exoression
                    string sLeftExcelFormulaSide = sExcelFormula.Substring(0, iExcelDataFormulaStartIndex);
                    // Example: existing "=A1+" followed by the old call and then "*2" gives left
                    // "=A1+", right "*2", and the result is "=A1+" then the new call then "*2".
                    string sRightExcelFormulaSide = sExcelFormula.Substring(iNeonDefEndIndex + 1);

                    sNeonFormula = sLeftExcelFormulaSide + sNeonFormula + sRightExcelFormulaSide;

                    string sLeftSideTrimmed = sLeftExcelFormulaSide.Trim();
                    string sRightSideTrimmed = sRightExcelFormulaSide.Trim();

                    // Compound means the old call had more around it than a bare "=", as in the
                    // example above; "=" alone with only whitespace after the call gives false.
                    bIsCompoundExcelFormula = !(sLeftSideTrimmed.Equals("=") && string.IsNullOrWhiteSpace(sRightSideTrimmed));
                }
            }

            return sNeonFormula;
        }

        public static string GetRangeNeonFormulaDefinition(Range oRange)
        {
            //transparent mode on Parser: we want all the NeonFormula from the Excel range.  we need to reduce it in Parser.
            bool bIsCompoundExcelFormula = false;
            // Delegates to the ref overload and discards the compound-formula flag it reports.
            return GetRangeNeonFormulaDefinition(oRange, ref bIsCompoundExcelFormula);
        }
    }
}
