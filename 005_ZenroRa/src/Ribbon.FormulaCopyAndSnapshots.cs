/*
 * Ribbon command handlers for pivoting, cascade-name checks, opening an attached calculation,
 * copying and pasting formulas, report snapshots, workbook-level refresh and comment settings,
 * schedule management, and converting reports to Excel formulas. Most handlers first find out what
 * kind of content the active sheet holds through GetNeonSheetContent or GetNeonSheetContentType,
 * then branch on that type. Formula copying collects NeonFormula entries (cell rectangle, formula,
 * number format) into one list from the adhoc, report or EBR path and passes it to CopyPaste.Copy.
 * Schedule management reads the grid from the sheet, sends it to the server and writes the
 * server's answer back to the sheet. Shared state lives in NeonGlobals: server URL, auth token,
 * active sheet, selection and admin objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.UI.Breakback;
using ZenroRa.UiApi;
using NorvoNor;
using NorvoNor.Helpers;
using System.Linq.Expressions;
using ExcelShared.RangeProcessor;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using ZenroRa.Properties;


using ExcelShared;
using NorvoNor.UI.Substitution_Variables.Run;

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {
        #region date @Pivot
        /// <summary>
        /// Pivots the view along the given axis. The RetainColumnsWidth scope is disposed after
        /// PivotView returns or throws.
        /// </summary>
        private static void HandlePivot(string axis)
        {
            using (new RetainColumnsWidth())
            {
                // A value of -1 in either coordinate means no cell is recorded as selected, and
                // then the pivot is skipped without a message.
                if (NeonGlobals.selectCellRow != -1 && NeonGlobals.selectCellColumn != -1)
                {
                    AdhocAnalysisApi.PivotView(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.selectCellRow,
                        NeonGlobals.selectCellColumn, NeonGlobals.IsViewDesignerMode, axis);
                }
            }
        }
        #endregion

        #region date @Validations regarding Cascade Name
        /// <summary>
        /// Returns false at the first saved cascade key that does not match the pattern, showing
        /// the message once. An empty collection returns true. For example, "Cascade12" passes,
        /// while "Cascade" and "MyCascade1" fail.
        /// </summary>
        private static bool validateCascadeName()
        {
            
            foreach (var cascadeName in NorvoNorCF.Get.saveCascadeRangeValues)
            {
                // The pattern is anchored at both ends and needs at least one digit after
                // "Cascade".
                string p = @"^Cascade\d+$";
                if (!Regex.IsMatch(cascadeName.Key, p))
                {
                    UserNotification.ShowMessage(Properties.Resources.Cascade_Name_Cannot_Be_Modified);
                    return false;
                }
            }
            
            return true;
        }

        #endregion

        #region date @RMF

        /// <summary>
        /// Only formatted reports and adhoc sheets carry UI params here. Any other content type, or
        /// a missing m_oUIRanges, leaves p null and returns silently.
        /// </summary>
        private static void OpenAttachedCalculation()
        {
            string calc = "calculation";
            WorksheetContent oContent = GetNeonSheetContent();
            if (oContent.IsNull())
            {
                return;
            }
            Dictionary<string, object> p = null;
            switch (oContent.m_eType)
            {
                case WorksheetContentTypes.FormattedReport:
                    if (oContent.GetReportingContent().m_oUIRanges.NotNull())
                    {
                        p = oContent.GetReportingContent().m_oUIRanges.@params;
                    }
                    break;
                case WorksheetContentTypes.Adhoc:
                    if (oContent.GetViewContent().m_oUIRanges.NotNull())
                    {
                        p = oContent.GetViewContent().m_oUIRanges.@params;
                    }
                    break;
            }
            if (p.IsNull())
            {
                return;
            }
            // The UI state stored under the "calculation" key supplies the options for the
            // subtask. If there is no such state, nothing opens.
            var us = UiState.GetUiState(p, calc);
            if (us.NotNull())
            {
                OpenSubTask(us.options);
            }
        }
        #endregion

        #region @Paste Formulas

        private static void PasteFormulas()
        {
            CopyPaste.PasteFormulas();
        }
        #endregion

        #region @Copy Formulas

        /// <summary>
        /// The collector is filled by one of three paths, chosen by sheet type. CopyPaste.Copy is
        /// reached even when no formulas were collected. Only an invalid selection returns before
        /// the copy.
        /// </summary>
        private static void CopyFormulas()
        {
            CopyPaste.FormulasInfo info = new CopyPaste.FormulasInfo();

            using (new NorvoNor.ProgressScope(false, Properties.Resources.Progress_Title_ConvertAdhoc2EBR))
            {
                Range oSelection = GetSelectedRange(true);
                if (oSelection.IsNull())
                {
                    NorvoNor.UserNotification.ShowMessage(
                        Properties.Resources
                            .NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid);
                    return;
                }

                var oSheet = (Worksheet) NeonGlobals.excelApplication.ActiveSheet;
                WorksheetContentTypes eType = GetNeonSheetContentType(oSheet);
                switch (eType)
                {
                    case WorksheetContentTypes.FormattedReport:
                        CopyFormulasFromReport(oSelection, info.m_listFormulas);
                        break;

                    case WorksheetContentTypes.Adhoc:
                        CopyFormulasFromAdhoc(oSelection, info.m_listFormulas);
                        break;

                    case WorksheetContentTypes.NoNeonContent:
                        // Sheets with no Neon content are read as EBR only when Excel-formulas
                        // mode is on and the sheet actually contains Neon Excel formulas.
                        // Otherwise the list stays empty.
                        if (IsNeonExcelFormulasMode() &&  RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(oSheet))
                            CopyFormulasFromEBR(oSelection, info.m_listFormulas);
                        break;
                }

                CopyPaste.Copy(info);
            }
        }

        /// <summary>
        /// Walks every analysis range of a formula-bearing type that touches the selection. The
        /// server returns its formulas as a flat list, row by row, and each one is mapped back to
        /// its sheet cell. Only cells lying fully inside a selected area are kept.
        /// </summary>
        private static void CopyFormulasFromAdhoc(Range oSelection, List<NeonFormula> listFormulas4Copy)
        {
            var listAreas = ExcelRangeHelper.Range2Areas(oSelection);
            var oSheet = (Worksheet) NeonGlobals.excelApplication.ActiveSheet;

            // metadata might have changed. In this case user has to refresh adhoc before being able to use Copy/Paste Formulas feature
            if (NeonGlobals.m_oSheetChangedState.MetadataChanged)
            {
                // A refresh comes first so that the analysis ranges and their rectangles match the
                // sheet before formulas are extracted from them.
                AdhocRefresh();
            }

            // Dimension names are fetched once per copy and reused for every range extraction
            // below.
            List<string> dimensionNames = NorvoNor.ModelApi.getDimensionNames(
                NeonGlobals.serverUrl,
                NeonGlobals.authToken,
                NeonGlobals.currentModel);

            for (int i = 0; i < NeonGlobals.analysisObject.ranges.Count; i++)
            {
                UiRange oSourceRange = NeonGlobals.analysisObject.ranges[i];

                // FIXED ranges count only when they are tied to a dimension. Other types are
                // ignored.
                if (oSourceRange.type == "DYNAMIC_GRID" ||
                    (oSourceRange.type == "FIXED" && !string.IsNullOrWhiteSpace(oSourceRange.dimension)) ||
                    oSourceRange.type == "DYNAMIC_COLUMN" ||
                    oSourceRange.type == "DYNAMIC_ROW")
                {
                    // Ranges that do not touch any selected area are skipped, which avoids a
                    // server extraction for them.
                    if (listAreas.Any(rcArea => rcArea.IntersectsWith(oSourceRange.Rectangle)))
                    {
                        NeonGlobals.NeonFormulaRange rangeFormulas =
                            AdhocAnalysisApi.ExtractCellFormulas(oSourceRange, NeonGlobals.analysisObject,
                                NeonGlobals.currentModel, dimensionNames);


                        // These counters turn the flat index f into a row/column offset, wrapping
                        // at m_iColumnCount. For example, with 3 columns and the range starting at
                        // column 2, row 5, f=4 gives a column offset of 1 and a row offset of 1,
                        // so the cell is X=3, Y=6.
                        int iRowCnt = 0;
                        int iColumnCnt = 0;

                        for (int f = 0; f < rangeFormulas.m_arFormulas.Count; f++)
                        {
                            // The Rectangle uses X for the column and Y for the row, with a size
                            // of one cell.
                            Rectangle rcCell = new Rectangle(
                                oSourceRange.startColumn + iColumnCnt,
                                oSourceRange.startRow + iRowCnt,
                                1, 1);

                            // Contains is used here rather than IntersectsWith, so a range that is
                            // only partly selected gives only its selected cells.
                            if (listAreas.Any(rcArea => rcArea.Contains(rcCell)))
                            {
                                NorvoNor.UiApi.UiDataPoint formula = rangeFormulas.m_arFormulas[f];
                                // The cell's current number format is stored with the formula so
                                // that the paste side has it alongside the formula.
                                listFormulas4Copy.Add(new NeonFormula()
                                {
                                    m_rcCellRange = rcCell,
                                    m_oNeonFormula = formula,
                                    m_sNumberFormat = (ExcelShared.RangeProcessor.ExcelRangeHelper
                                        .Rectangle2Range(oSheet, rcCell)).NumberFormat
                                });
                            }

                            // The counters advance for every formula, copied or not, so that later
                            // cells keep their correct positions.
                            iColumnCnt++;
                            if (iColumnCnt == rangeFormulas.m_iColumnCount)
                            {
                                iColumnCnt = 0;
                                iRowCnt++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds formulas of any type inside the selection of the formatted report. It returns
        /// without adding anything if there is no sheet content or the search gives null.
        /// </summary>
        private static void CopyFormulasFromReport(Range oSelection, List<NeonFormula> listFormulas4Copy)
        {
            WorksheetContent oContent = GetNeonSheetContent();
            if (oContent.IsNull())
                return;

            var listFormulas = CommonImplHelper.FindNeonFormulasInFormattedReportRun(
                oSelection,
                oContent.GetReportingContent(),
                NorvoNor.UiApi.UiDataPoint.Type.Any);

            if (listFormulas.IsNull())
                return;

            Copy(listFormulas, listFormulas4Copy);
        }

        /// <summary>
        /// Searches the selection for EBR formulas of any type and appends them through Copy.
        /// </summary>
        private static void CopyFormulasFromEBR(Range oSelection, List<NeonFormula> listFormulas4Copy)
        {
            var listFormulas = CommonImplHelper.FindNeonFormulasInEBR(oSelection, NorvoNor.UiApi.UiDataPoint.Type.Any);
            Copy(listFormulas, listFormulas4Copy);
        }

        /// <summary>
        /// Appends, and does not replace: each info becomes a NeonFormula with its range's
        /// rectangle, formula and number format, added to the caller's list.
        /// </summary>
        public static void Copy(List<NeonFormulaInfo> listFormulaInfo, List<NeonFormula> listFormula)
        {
            foreach (NeonFormulaInfo oFormulaInfo in listFormulaInfo)
            {
                listFormula.Add(new NeonFormula()
                {
                    m_rcCellRange = ExcelRangeHelper.Range2Rectangle(oFormulaInfo.Range),
                    m_oNeonFormula = oFormulaInfo.NeonFormula,
                    m_sNumberFormat = oFormulaInfo.Range.NumberFormat
                });
            }
        }
        #endregion

        #region @SV Event Handlers
        private static void OnSubVarRun()
        {
            SubVarRun.ShowSubstVarsRun();
        }
        #endregion
        
        #region date @Breakback Manager
        private static void ShowBreakbackManager()
        {
            BreakbackManager.ShowBreakback();
        }
        #endregion

        #region date @SnapShots

        /// <summary>
        /// Builds a server payload from the report's UI ranges and either emails it or saves it
        /// under a name the user enters. It works only on formatted reports. The changes below are
        /// made to the object returned by Clone, not to m_oUIRanges itself.
        /// </summary>
        private static void TakeReportSnapshot(bool bEmail)
        {
            WorksheetContent oNeonSheetContent= GetNeonSheetContent();
            if (oNeonSheetContent.IsNull() || oNeonSheetContent.m_eType!= WorksheetContentTypes.FormattedReport)
            {
                return;
            }

            Worksheet oSheet = (Worksheet) NeonGlobals.excelApplication.ActiveSheet;
            ReportingContent oReportContent = oNeonSheetContent.GetReportingContent();
            UiObject oServerRanges = oReportContent.m_oUIRanges.Clone();

            // for PREVIEW, it is necessery to pass values for Dynamic Cells but NOT send BACK 
            // in this case, we set set type to FIXED
            // and to avoid sending back, we set param.data = true
            foreach (UiRange range in oServerRanges.ranges)
            {
                // Excel-formula ranges send the values now on the sheet. The size is end minus
                // start plus one, so rows 4 to 6 read 3 rows.
                if (range.type == "EXCEL_FORMULA")
                {
                    range.values = RangeProcessorExcel.getGridValues(oSheet, range.startRow, range.startColumn,
                        range.endRow - range.startRow + 1, range.endColumn - range.startColumn + 1, false);
                    range.type = "FIXED";
                    range.maps = new Dictionary<string, object>();
                    range.maps.Add("data", true);
                }
            }
            // Dropdown ranges are removed from the snapshot payload.
            oServerRanges.ranges.RemoveAll(oDropdown => oDropdown.type == "DROPDOWN");

            // reset status
            oServerRanges.status = null;
            // The default name is the report name followed by the current local time in the
            // default DateTime format.
            string sName = (String.Format("{0} {1}", oReportContent.m_sReportName, DateTime.Now));
            // Email sends at once with the default name. Saving first asks the user for a name.
            if (bEmail)
            {
                ReportDesignApi.ReportDesignMethodApi.EmailSnapshot(oServerRanges, sName, oReportContent.m_sReportName);
            }
            else
            {
                EnterName.DisplayModalDialog(Resources.EnterName_SaveSnapshot_Title,
                Resources.EnterName_SaveSnapshot_Caption, sName,
                delegate (String sNewName)
                {
                    // The callback returns true only after SaveSnapshot succeeds. An empty name or
                    // a thrown exception shows a message and returns false.
                    try
                    {
                        if (sNewName.Equals(""))
                        {
                            UserNotification.ShowMessage(
                   Resources.DataForm_OnSave_Enter_a_valid_name_to_proceed_);
                            return false;
                        }
                        ReportDesignApi.ReportDesignMethodApi.SaveSnapshot(oServerRanges, sNewName, oReportContent.m_sReportName);

                        return true;
                    }
                    catch (System.Exception exc)
                    {
                        UserNotification.ShowMessage(exc);
                    }
                    return false;
                }
                );
                }
            
        }
        #endregion        
        
        #region date @Refresh/AutoRefresh
        /// <summary>
        /// Loads the workbook's shared settings, or creates new ones if there are none, and changes
        /// only the POV auto-refresh value. It then stores the object back on the active workbook
        /// and calls invalidateControls.
        /// </summary>
        private static void OnEBRAutorefresh(Document2ContentBinding.SharedDocumentContent.POVAutoRefresh ePOVAutoRefresh)
        {
            Document2ContentBinding.SharedDocumentContent oContent = null;

            // Reading the existing binding first keeps the other settings held in the same object
            // when it is written back.
            Document2ContentBinding.GetSharedDocumentBinding(out oContent);
            if ( null == oContent)
            {
                oContent = new Document2ContentBinding.SharedDocumentContent();
            }
            oContent.SetPOVAutorefresh(ePOVAutoRefresh);
            Document2ContentBinding.SetBinding(oContent, NeonGlobals.excelApplication.ActiveWorkbook);
            invalidateControls();
        }

        /// <summary>
        /// Uses the same read, modify and store pattern as the auto-refresh setting. After storing,
        /// it updates the comment display and shows or hides comments according to the current
        /// Enabled flag.
        /// </summary>
        private static void OnCommentSettingChange(Document2ContentBinding.SharedDocumentContent.CommentSetting eCommentSetting)
        {
            Document2ContentBinding.SharedDocumentContent oContent = null;

            Document2ContentBinding.GetSharedDocumentBinding(out oContent);
            if (null == oContent)
            {
                oContent = new Document2ContentBinding.SharedDocumentContent();
            }
            oContent.SetCommentSetting(eCommentSetting);
            Document2ContentBinding.SetBinding(oContent, NeonGlobals.excelApplication.ActiveWorkbook);
            invalidateControls();
            NorvoNor.Ribbon.UpdateCommentsDisplay();
            NorvoNorCF.Get.Comments.ShowComments(NorvoNorCF.Get.Comments.Enabled);
        }
        #endregion

        #region date @Scheduler

        /// <summary>
        /// Does a full round trip. It reads the grid from the sheet into the Excel ranges, copies
        /// them into the admin UI object, saves on the server, then rebuilds the ranges from the
        /// returned object and writes them back to the sheet. The read has to come before Save, or
        /// edits made on the sheet would not be sent.
        /// </summary>
        private static void SaveScheduleManagement()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);

            NeonGlobals.adminObject =
                ScheduleManagement.Save(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);

            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);

            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// The selected lines are gathered first. The same read, server call and repopulate cycle
        /// as the save then runs with Delete, and the sheet is rebuilt from the object the server
        /// returns.
        /// </summary>
        private static void DeleteScheduleManagement()
        {
            List<int> listLines = GetSelectedLines(Resources.TaskCancel_Wrong_Selection);

            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);

            NeonGlobals.adminObject = ScheduleManagement.Delete(NeonGlobals.serverUrl, NeonGlobals.authToken,
                NeonGlobals.adminObject, listLines);

            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);

            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        #endregion

        #region date @Convert 2 EBR
        /// <summary>
        /// After the user confirms, each worksheet is activated in turn and converted, then the
        /// sheet that was active at the start is activated again. Sheets without Neon content are
        /// left unchanged, because the per-sheet conversion returns early for them.
        /// </summary>
        private static void OnConvertWorkbook2ExcelFormulas()
        {
            if (!UserNotification.Confirm(Resources.Convert_Workbook_2_Formulas_Warning))
            {
                return;
            }
            using (new ProgressScope(false, Properties.Resources.Progress_Title_Convert2EBR_WholeWorkbook))
            {
                // remember current sheet
                Worksheet oActiveSheet = (Worksheet)NeonGlobals.excelApplication.ActiveSheet;

                foreach (Worksheet oSheet in NeonGlobals.excelApplication.ActiveWorkbook.Worksheets)
                {
                    ActivateSheetAndRestoreContext(oSheet);
                    OnConvertReport2ExcelFormulas();
                }
                // activate sheet remebered
                ActivateSheetAndRestoreContext(oActiveSheet);
            }
        }

        private static void OnConvertReport2ExcelFormulas()
        {
            ProcessSheetChangedStateOnFormattedReportAction(null);

            using (new ProgressScope(false, Properties.Resources.Progress_Title_Convert2EBR_Sheet))
            {

                var oSheet = (Worksheet) NeonGlobals.excelApplication.ActiveSheet;
                WorksheetContent oContent = GetNeonSheetContent();
                if (oContent.IsNull())
                {
                    return;
                }
                switch (oContent.m_eType)
                {
                    // Designs are converted straight from the sheet's cells, after the
                    // design-change warning, with no substitution-variable list.
                    case WorksheetContentTypes.FormattedReportDesign:
                        WarnOnReportDesignChange("");
                        ConvertNeonFormulas2ExcelFormulas(oSheet,
                            CommonImplHelper.FindNeonFormulasInFormattedReportDesign(oSheet.Cells, NorvoNor.UiApi.UiDataPoint.Type.Any),
                            null);

                        break;

                    case WorksheetContentTypes.FormattedReport:
                        ReportingContent oReportContent = oContent.GetReportingContent();


                        List<NeonFormulaInfo> listFormulaInfo = new List<NeonFormulaInfo>();

                        // extracting NEON POV
                        ExcelRanges rgs = null;

                        // Report metadata is fetched from the server and turned into Excel ranges.
                        // Their Comments hold the formula text for each cell.
                        UiObject oServerReportMetadata = ReportDesignApi.ReportDesignMethodApi.GetReportMetadata(
                            oReportContent.m_sReportId,
                            oReportContent.m_sReportName,
                            oReportContent.m_oUIRanges);

                        ReportDesignApi.ReportDesignProcessor.setExcelRange(out rgs, oServerReportMetadata);

                        foreach (ExcelRangeObject comment in rgs.Comments)
                        {
                            // Entry i of a comment range belongs to the cell in row StartRow+i of
                            // its start column. For example, with StartRow 3, i=2 maps to row 5.
                            // Blank entries are skipped.
                            for (int i = 0; i < comment.Values.Count; i++)
                            {
                                string s = comment.Values[i];
                                if (!string.IsNullOrWhiteSpace(s))
                                {
                                    Range r = oSheet.Range[
                                            RangeProcessorCommon.getRange(comment.StartRow + i, comment.StartColumn, 1,
                                                1)];
                                    var uiFormula = UiDataPoint.FromNeonFormula(s);
                                    // POV formulas take the cell's current value as their
                                    // selection, so the selection matches what the report shows.
                                    if (uiFormula.GetFormulaType() == UiDataPoint.Type.POV)
                                    {
                                        uiFormula.SetSelection(Convert.ToString(r.Value2));
                                    }
                                    listFormulaInfo.Add(new NeonFormulaInfo(uiFormula, r, true));
                                    
                                }
                            }
                        }

                        // extracting @Run SV
                        var listSubVarRun = new List<SubVarRun.SubVarRunInfo>();
                        // IsSubstVarsRun fills the list through ref. The label it returns is not
                        // used here.
                        string sActivateLabel = "";
                        SubVarRun.IsSubstVarsRun(ref listSubVarRun, ref sActivateLabel);

                        ConvertNeonFormulas2ExcelFormulas(
                            oSheet,
                            listFormulaInfo,
                            listSubVarRun
                            );
                        break;
                }

            }
        }
        #endregion
    }

}
