/*
 * Finds cells in an Excel range that carry Neon data-point declarations and returns them as lists
 * of info objects, and sends ribbon dropdown requests to the repository, member and zoom popups.
 * The workbook finders follow one pattern: narrow the selection with SpecialCells (formula or
 * comment cells) while redraws and events are paused, clip the result back to the selection with
 * Intersect, then parse each cell and keep matches of the requested type. The report-run finder
 * works differently, mapping each cell into comment blocks built from report metadata. The
 * repository dropdown takes its repository type and current artifact id from the active sub-menu,
 * and its callbacks either open the chosen item or reset the sheet when the bound artifact is
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZenroRa.RangeProcessor;
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NorvoNor;
using NorvoNor.UiApi;
using ExcelShared.RangeProcessor;
using Newtonsoft.Json;
using ZenroRa.UI.Comments;
using NorvoNor.Helpers;
using static NorvoNor.Helpers.CopyPaste;
using static NorvoNor.Helpers.Document2ContentBinding;
using ZenroRa.UI.Zoom_Options;
using ZenroRa.ReportDesignApi;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using static ZenroRa.Properties.Resources;

namespace ZenroRa
{
    /// <summary>
    /// Has only static members and no fields; the state it reads and changes lives in NeonGlobals,
    /// Ribbon and the worksheet content bindings.
    /// </summary>
    class CommonImplHelper
    {
        /// <summary>
        /// Returns the selected formula cells whose Neon definition parses into a data point,
        /// filtered by eDataPointType, in the order the range enumerates its cells; each failure
        /// path returns an empty list rather than null.
        /// </summary>
        public static List<NeonFormulaInfo> FindNeonFormulasInEBR(Excel.Range oSelection,
            UiDataPoint.Type eDataPointType)
        {
            var neonFormulas = new List<NeonFormulaInfo>();
            Excel.Range xlSpecialCells = null;

            try
            {
                // Redraws and selection events are suspended only around the SpecialCells and POV
                // narrowing; the per-cell parsing loop below runs after the scope is disposed.
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
                {
                    // CountLarge is read dynamically because Excel returns it as an object, and it
                    // stays valid for ranges too large for an int count.
                    dynamic oCellCount = oSelection.CountLarge;
                    if (oCellCount == 1)
                    {
                        // When selection is a range with only 1 cell, no need to extract formulas since range is already that single cell
                        xlSpecialCells = oSelection;
                    }
                    else
                    {
                        ProgressScope.UpdateSummary(FindEBRFormulas_Extracting_Excel_Formulas);
                        // SpecialCells raises an error when the selection holds no formula cells;
                        // the catch below turns that into an empty result.
                        xlSpecialCells = oSelection.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);
                    }

                    // POV narrowing runs on the already reduced formula range, so only formula
                    // cells that also match the text are searched.
                    if (eDataPointType == UiDataPoint.Type.POV)
                    {
                        ProgressScope.UpdateSummary(FindEBRFormulas_Locating_POV_Formulas);
                        Excel.Range xlSpecialCellsWithPOV = null;
                        // Only cells whose content contains "@POV" are kept for POV
                        // formulas. When none match, the result is an empty list, not an error.
                        if (!RangeProcessorExcel.FindAll(xlSpecialCells, ref xlSpecialCellsWithPOV, "@POV"))
                        {
                            return neonFormulas;
                        }
                        xlSpecialCells = xlSpecialCellsWithPOV;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
                return neonFormulas;
            }

            ProgressScope.UpdateSummary(FindEBRFormulas_Locating_EBR_Formulas);
            // Intersect clips the special cells back to the user's selection; it returns null when
            // the ranges do not overlap, which the next check catches.
            if (xlSpecialCells.IsNull()) { }
            else xlSpecialCells = NeonGlobals.excelApplication.Intersect(xlSpecialCells, oSelection);

            if (xlSpecialCells.IsNull())
            {
                return neonFormulas;
            }

            // The total and counters only feed the progress message; filtering never depends on
            // them.
            long iCellCount = xlSpecialCells.CountLarge;
            long iProcessed = 0;
            long iFormulasFound = 0;
            foreach (Excel.Range xlCell in xlSpecialCells)
            {
                UiDataPoint oDataPoint = null;
                // Cells whose definition does not parse are counted as processed but never added.
                if (IsExcelFormulaCell(xlCell, out oDataPoint))
                {
                    // With Type.Any every recognised formula is kept. Any other type keeps
                    // only formulas whose type matches exactly.
                    if (eDataPointType != UiDataPoint.Type.Any && eDataPointType != oDataPoint.GetFormulaType())
                    {
                        //Filter all other formulas that don't match the type
                        continue;
                    }

                    // return neon formulas
                    neonFormulas.Add(new NeonFormulaInfo(oDataPoint, xlCell, bSelectedByUser: true));
                    iFormulasFound++;
                }
                iProcessed++;

                // Progress is posted once every 10,000 cells, e.g. a 25,000-cell range reports at
                // 10,000 and 20,000 and stays silent for the last 5,000.
                if (iProcessed % 10000 == 0)
                {
                    ProgressScope.UpdateSummary(String.Format(FindEBRFormulas_Processed_Cells_Found_EBR_Formulas, 
                        iProcessed, iCellCount, iFormulasFound));
                }
            }

            return neonFormulas;
        }

        /// <summary>
        /// Reads the cell's Neon definition and parses it; returns false and leaves oDataPoint null
        /// when parsing yields nothing, otherwise returns true with the data point flagged for
        /// old-format storage.
        /// </summary>
        public static bool IsExcelFormulaCell(Excel.Range oCell, out NorvoNor.UiApi.UiDataPoint oDataPoint)
        {
            oDataPoint = null;

            bool oldFormat = false;
            // oldFormat is set by the reader when the definition was found in the older storage
            // form, and is carried onto the parsed data point.
            string sNeonFormula = RangeProcessorExcel.GetRangeNeonFormulaDefinition(oCell, ref oldFormat);

            oDataPoint = UiDataPoint.FromNeonFormula(sNeonFormula);
            if (oDataPoint.IsNull())
            {
                return false;
            }

            oDataPoint.oldFormatFound = oldFormat;
            return true;
        }

        /// <summary>
        /// Same lookup as the workbook finder, but definitions are read from cell comments and
        /// there is no single-cell shortcut, no POV narrowing and no progress reporting.
        /// </summary>
        public static List<NeonFormulaInfo> FindNeonFormulasInFormattedReportDesign(Excel.Range oSelection, 
            UiDataPoint.Type eDataPointType)
        {
            var neonFormulas = new List<NeonFormulaInfo>();
            Excel.Range xlSpecialCells = null;

            try
            {
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
                {
                    // SpecialCells with the comments type raises when no cell in the selection has
                    // a comment; the catch returns the empty list.
                    xlSpecialCells = oSelection.SpecialCells(Excel.XlCellType.xlCellTypeComments);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
                return neonFormulas;
            }

            // Intersect keeps only commented cells inside the selection and returns null when none
            // are left.
            if (xlSpecialCells.IsNull()) { }
            else xlSpecialCells = NeonGlobals.excelApplication.Intersect(xlSpecialCells, oSelection);

            if (!xlSpecialCells.IsNull())
            {
                foreach (Excel.Range cell in xlSpecialCells)
                {
                    UiDataPoint oDataPoint = null;
                    // Parsing is done by IsCommentFormulaCell; the type test passes for Type.Any
                    // or an exact type match.
                    if (IsCommentFormulaCell(cell, out oDataPoint))
                    {
                        if (eDataPointType == UiDataPoint.Type.Any ||
                            eDataPointType == oDataPoint.GetFormulaType())
                        {
                            // return neon formulas
                            neonFormulas.Add(new NeonFormulaInfo(oDataPoint, cell, bSelectedByUser: true));
                        }
                    }
                }
            }

            return neonFormulas;
        }

        /// <summary>
        /// Parses the cell's comment text as a Neon formula; true only when a data point comes
        /// back, and oDataPoint is left null otherwise.
        /// </summary>
        public static bool IsCommentFormulaCell(Excel.Range oCell, out UiDataPoint oDataPoint)
        {
            oDataPoint = UiDataPoint.FromNeonFormula(RangeProcessorExcel.GetRangeComment(oCell));
            if (oDataPoint.IsNull())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Locates declarations for a run formatted report, where they live in comment blocks
        /// described by the report metadata and not in the cells themselves. Each sheet cell is
        /// matched to the first comment block whose rectangle contains it, and the block's value
        /// for that position is parsed.
        /// </summary>
        public static List<NeonFormulaInfo> FindNeonFormulasInFormattedReportRun(Excel.Range oSelection, 
            Worksheet2ContentBinding.ReportingContent oReportingContent, UiDataPoint.Type eDataPointType)
        {
            var neonFormulas = new List<NeonFormulaInfo>();

            ExcelRanges oExcelRanges = null;

            // The scan covers the range returned for the active sheet's used range, which replaces
            // the passed-in selection value; when that range is null the result is empty.
            oSelection = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(
                NeonGlobals.excelApplication.ActiveSheet) as Excel.Range;
            if (oSelection.IsNull()) return neonFormulas;

            ProgressScope.UpdateSummary(NeonFormulaManager_ProgressUpdate_GettingReportMetadata);
            // Metadata is fetched using the report id, name and UI ranges stored in the sheet
            // binding, then converted into ExcelRanges whose Comments list drives the lookup
            // below.
            UiApi.UiObject oReportInstance = ReportDesignMethodApi.GetReportMetadata(oReportingContent.m_sReportId,
                oReportingContent.m_sReportName, oReportingContent.m_oUIRanges);
            ProgressScope.UpdateSummary(NeonFormulaManager_ProgressUpdate_ProcessingReportMetadata);

            ReportDesignProcessor.setExcelRange(out oExcelRanges, oReportInstance);

            long iRow = 0, iSelectionCount = oSelection.CountLarge;
            foreach (Excel.Range cell in oSelection)
            {
                // iRow is post-incremented, so progress is posted at the first cell and then every
                // 1,000 cells, showing the count including the current cell: "1 / N", then "1001 /
                // N".
                if (iRow++ % 1000 == 0)
                {
                    ProgressScope.UpdateSummary(String.Format(NeonFormulaManager_ProgressUpdate_ExtractingSelection,
                        iRow, iSelectionCount));
                }

                int iCellRow = cell.Row;
                int iCellColumn = cell.Column;
                // The rectangle test takes column as x and row as y; a cell covered by several
                // comment blocks is resolved to the first one in list order.
                var oCommentsFound = oExcelRanges.Comments.FindAll(oComment =>
                {
                    if (oComment.GetRectangle().Contains(iCellColumn, iCellRow)) return true;
                    return false;
                });
                if (oCommentsFound.Count == 0) continue;

                ExcelRangeObject oFoundComment = oCommentsFound[0];

                int iCommentRow = iCellRow - oFoundComment.StartRow;
                int iCommentColumn = iCellColumn - oFoundComment.StartColumn;
                // Values are stored row by row within the block, e.g. a block starting at row 5,
                // column 2 with 3 columns maps cell (row 6, column 4) to 1 * 3 + 2 = 5.
                int iCommentIndex = iCommentRow * oFoundComment.ColumnCount + iCommentColumn;

                // An index past the end of the block's values means that position has no
                // declaration and is skipped instead of read.
                if (oFoundComment.Values.Count() <= iCommentIndex) continue;

                string sNeonJson = oFoundComment.Values[iCommentIndex];
                if (String.IsNullOrWhiteSpace(sNeonJson)) continue; // No Neon declaration in this cell

                //Data point detected in Cell
                UiDataPoint oDataPoint = UiDataPoint.FromNeonFormula(sNeonJson);

                // A declaration that fails to parse is skipped before its type is read.
                if (oDataPoint.IsNull()) continue;
                if (eDataPointType != UiDataPoint.Type.Any && eDataPointType != oDataPoint.GetFormulaType())
                {
                    continue;
                }

                // return neon formulas
                neonFormulas.Add(new NeonFormulaInfo(oDataPoint, cell, bSelectedByUser: true));
            }

            return neonFormulas;
        }

        /// <summary>
        /// Writes a set of stored Neon formulas into the sheet at offsets relative to the top-left
        /// cell of the current selection, setting each target cell's formula and number format;
        /// with no selection it does nothing.
        /// </summary>
        internal static void PasteFormulas(FormulasInfo oFormulasInfo)
        {
            Excel.Range xlTopCell = Ribbon.GetSelectedRange(false);
            if (xlTopCell.IsNull())
            {
                return;
            }
            // Only the first cell of the selection is used as the anchor, however many cells are
            // selected.
            xlTopCell = xlTopCell.Cells[1, 1] as Excel.Range;
            // Targets are taken from the worksheet's full Cells collection so offsets can reach
            // past the selection's edges.
            var xlCells = xlTopCell.Parent.Cells as Excel.Range;

            int iCount = oFormulasInfo.m_listFormulas.Count;
            int iIndex = -1;
            foreach (NeonFormula oInfo in oFormulasInfo.m_listFormulas)
            {
                // The pre-incremented index is zero-based, so progress shows "0 / N" first and
                // then every 100 formulas.
                if (++iIndex % 100 == 0)
                {
                    ProgressScope.UpdateSummary(String.Format("Inserting Formulas {0} / {1}", iIndex, iCount));
                }
                // m_rcCellRange.X is the column offset and Y the row offset, e.g. an anchor at row
                // 10, column 3 and offset (X 2, Y 4) writes to row 14, column 5.
                Excel.Range xlTargetCell = xlCells[xlTopCell.Row + oInfo.m_rcCellRange.Y,
                    xlTopCell.Column + oInfo.m_rcCellRange.X] as Excel.Range;
                // Each stored formula is serialized and parsed again into a fresh data point
                // before it is written.
                RangeProcessorExcel.SetRangeNeonFormula(xlTargetCell,
                    UiDataPoint.FromNeonFormula(oInfo.m_oNeonFormula.ToNeonFormula(true)), "");
                xlTargetCell.NumberFormat = oInfo.m_sNumberFormat;
            }
        }

        /// <summary>
        /// Converts a cell range to its rectangle by delegating to
        /// ExcelRangeHelper.Range2Rectangle.
        /// </summary>
        internal static Rectangle GetFormulaRect(Excel.Range oCellRange)
        {
            return ExcelRangeHelper.Range2Rectangle(oCellRange);
        }

        /// <summary>
        /// Routes a ribbon dropdown request by its id to the matching popup, placed at rcDropdown;
        /// an id matching none of the four branches does nothing.
        /// </summary>
        public static void ShowRibbonDropdown(string sDropdownID, Rectangle rcDropdown)
        {
            if (sDropdownID == "PressShowMembers")
            {
                DisplayMemberDialog.ShowDropDownFromRibbon();
            }
            else if (sDropdownID == "RepositoryDropdown")
            {
                String sArtifactId = "";
                RepositoryBrowserDlg.RepositoryType eRepoType = RepositoryBrowserDlg.RepositoryType.Views;

                // The active sub-menu decides both which repository list is shown and which
                // current artifact id is passed in, which the dropdown receives along with the
                // list.
                switch (NeonGlobals.currentSubMenuSelection)
                {
                    case "RunAdhocView":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.Views;
                        sArtifactId = GetCurrentViewId();
                        break;
                    case "DesignAdhocView":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.DesignView;
                        sArtifactId = GetCurrentViewId();
                        break;
                    case "RunFormattedReport":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.Reports;
                        sArtifactId = GetCurrentReportId();
                        break;
                    case "DesignFormattedReport":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.DesignReport;
                        sArtifactId = GetCurrentReportId();
                        break;
                    case "DesignModelCalculation":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.CalcScript;
                        sArtifactId = GetCurrentCalcScriptId();
                        break;
                    case "DesignModelFormula":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.Formula;
                        sArtifactId = GetCurrentFormulaId();
                        break;
                    case "DesignModelMap":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.Map;
                        sArtifactId = GetCurrentMapId();
                        break;
                    case "SourceModelMap":
                        eRepoType = RepositoryBrowserDlg.RepositoryType.EsmMap;
                        sArtifactId = GetCurrentMapId();
                        break;
                    default:

                        // For any other sub-menu the shared-document list is shown only in Neon
                        // Excel formulas mode; otherwise the request throws.
                        if (Ribbon.IsNeonExcelFormulasMode())
                        {
                            eRepoType = RepositoryBrowserDlg.RepositoryType.DocumentDownload;
                            sArtifactId = GetCurrentDocumentId();
                        }
                        else
                            throw new Exception("ShowRibbonDropdown() - incorrect subtask");
                        break;
                }

                // Three callbacks are registered: selection opens the item, deletion resets a
                // sheet bound to the removed artifact, and close does nothing.
                RepositoryBrowserDlg.DisplayDropdown(eRepoType, sArtifactId, rcDropdown, OnRepoDropdownSelected,
                    OnRepoItemDeleted, OnRepoDropdownClosed);
            }
            else if (sDropdownID == "ComprehensiveZoomInDropdown")
            {
                ZoomOptionsForm.DisplayDropdown(true, rcDropdown);
            }
            else if (sDropdownID == "ComprehensiveZoomOutDropdown")
            {
                ZoomOptionsForm.DisplayDropdown(false, rcDropdown);
            }
        }

        /// <summary>
        /// Opens the repository item the user picked, according to the repository type the dropdown
        /// was shown for, with redraws and events paused and a progress scope titled with the item
        /// name. Returns true whenever it finishes; a missing model throws out of both scopes.
        /// </summary>
        private static bool OnRepoDropdownSelected(RepositoryBrowserDlg.RepositoryType eRepoType,
            RepositoryTreeItem oSelectedItem, String sNewName)
        {
            using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
            {
                // The sheet's changed state is handled for views and run reports before the item
                // is opened, since opening replaces what the sheet shows.
                switch (eRepoType)
                {
                    case RepositoryBrowserDlg.RepositoryType.Views:
                    case RepositoryBrowserDlg.RepositoryType.DesignView:
                        Ribbon.ProcessSheetChangedStateOnAdhocAction();
                        break;
                    case RepositoryBrowserDlg.RepositoryType.Reports:
                        Ribbon.ProcessSheetChangedStateOnFormattedReportAction(null);
                        break;
                    default:
                        break;
                }

                using (new ProgressScope(false,
                    string.Format(Progress_Title_Opening_Repository_Item, oSelectedItem.name)))
                {
                    // Only the first model id is used; types that need a model throw when the list
                    // is empty.
                    List<String> modelIds = oSelectedItem.GetModels();
                    switch (eRepoType)
                    {
                        case RepositoryBrowserDlg.RepositoryType.Views:
                        case RepositoryBrowserDlg.RepositoryType.DesignView:
                            if (modelIds.Count == 0)
                            {
                                throw new Exception(string.Format("Item {0} doesn't have an associated model",
                                    oSelectedItem.name));
                            }
                            String modelId = modelIds[0];
                            NeonGlobals.ChangeCurrentView(oSelectedItem.artifactId, oSelectedItem.name, modelId, 
                                false, oSelectedItem.IsEsmItem());
                            // When changing the view leaves no current view, a placeholder view is
                            // added and selected with the same id, name and model, so
                            // GetDefaultView has a view to work with.
                            if (NeonGlobals.currentView.IsNull())
                            {
                                NeonGlobals.AddAndSelectDummyView(oSelectedItem.artifactId, oSelectedItem.name, modelId, 
                                    oSelectedItem.IsEsmItem(), null);
                            }
                            Ribbon.GetDefaultView(true);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.Reports:
                            NeonGlobals.ChangeCurrentReport(oSelectedItem.artifactId, oSelectedItem.name, false);
                            Ribbon.RunSelectedReport(false);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.DesignReport:
                            // The design-change warning runs before the current report is
                            // switched, while the old design is still the current one.
                            Ribbon.WarnOnReportDesignChange();
                            NeonGlobals.ChangeCurrentReport(oSelectedItem.artifactId, oSelectedItem.name, false);
                            Ribbon.RefreshReportDesign(true);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.CalcScript:
                            if (modelIds.Count == 0)
                            {
                                throw new Exception(String.Format("Item {0} doesn't have an associated model",
                                    oSelectedItem.name));
                            }
                            Ribbon.OpenModelCalculation(oSelectedItem.name, modelIds[0]);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.Formula:
                            if (modelIds.Count == 0)
                            {
                                throw new Exception(String.Format("Item {0} doesn't have an associated model",
                                    oSelectedItem.name));
                            }
                            Ribbon.OpenModelFormula(oSelectedItem.name, modelIds[0]);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.Map:
                            if (modelIds.Count == 0)
                            {
                                throw new Exception(String.Format("Item {0} doesn't have an associated model",
                                    oSelectedItem.name));
                            }
                            Ribbon.OpenModelMap(oSelectedItem.name, modelIds[0]);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.EsmMap:
                            if (modelIds.Count == 0)
                            {
                                throw new Exception(String.Format("Item {0} doesn't have an associated model",
                                    oSelectedItem.name));
                            }
                            Ribbon.OpenDataSourceMap(oSelectedItem.name, modelIds[0]);
                            break;
                        case RepositoryBrowserDlg.RepositoryType.DocumentDownload:
                            // Document downloads pass the tree item's id, not its artifactId as
                            // the other types do.
                            NorvoNor.Helpers.ReportSharing.OnDocumentDownload(oSelectedItem.id, oSelectedItem.name);
                            break;
                        default:
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the active sheet when the repository item just deleted is the artifact it is
        /// bound to. Run sheets are cleared, unbound and re-run; design sheets are cleared or
        /// refreshed instead.
        /// </summary>
        public static void OnRepoItemDeleted(String sDeletedItemArtifactId)
        {
            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();
            if (oWorksheetContent.NotNull())
            {
                switch (oWorksheetContent.m_eType)
                {
                    // Model and formula ad hoc sheets are never reset, and unlisted content types
                    // return without action.
                    case WorksheetContentTypes.AdhocModel:
                    case WorksheetContentTypes.AdhocFormula:
                        return;
                    case WorksheetContentTypes.Adhoc:
                    case WorksheetContentTypes.AdhocDesign:
                    case WorksheetContentTypes.AdhocDesignProperties:
                        ViewContent oViewContent = oWorksheetContent.GetViewContent();
                        if (oViewContent.NotNull() && oViewContent.m_sId == sDeletedItemArtifactId)
                        {
                            using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
                            {
                                // A run view sheet is wiped and unbound before the ad hoc sub-task
                                // restarts; design and properties sheets keep their binding and
                                // only refresh.
                                if (oWorksheetContent.m_eType == WorksheetContentTypes.Adhoc)
                                {
                                    RangeProcessorExcel.ClearSheet(NeonGlobals.excelApplication.ActiveSheet, true);
                                    Worksheet2ContentBinding.ResetBinding(false);
                                    Ribbon.RunAdhocSubTask();
                                }
                                else
                                {
                                    Ribbon.ClearViewDesignSheet();
                                    Ribbon.RefreshViewsAndRefreshSheet();
                                }
                            }
                        }
                        return;
                    case WorksheetContentTypes.FormattedReport:
                    case WorksheetContentTypes.FormattedReportDesign:
                    case WorksheetContentTypes.FormattedReportDesignProperties:
                        ReportingContent oReportingContent = oWorksheetContent.GetReportingContent();
                        if (oReportingContent.NotNull() && oReportingContent.m_sReportId == sDeletedItemArtifactId)
                        {
                            using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
                            {
                                if (oWorksheetContent.m_eType == WorksheetContentTypes.FormattedReport)
                                {
                                    RangeProcessorExcel.ClearSheet(NeonGlobals.excelApplication.ActiveSheet, true);
                                    Worksheet2ContentBinding.ResetBinding(false);
                                    Ribbon.RunReportSubTask();
                                }
                                else
                                {
                                    // Clearing the current report with empty id and name is what
                                    // lets the design refresh drop the deleted report.
                                    NeonGlobals.ChangeCurrentReport("", "");
                                    Ribbon.RefreshReportDesign(true);
                                }
                            }
                        }
                        return;
                    // Only worksheet UI content breaks out of the switch to reach the calculation
                    // check below.
                    case WorksheetContentTypes.WorksheetUI:
                        break;
                    default:
                        return;
                }

                // Check if current calc is deleted
                var worksheetUIContent = oWorksheetContent.GetWorksheetUIContent();
                if (worksheetUIContent.NotNull())
                {
                    if (worksheetUIContent.m_eWorksheetUI == Ribbon.NeonSheetIDs.SheetIdModelCalculation &&
                        worksheetUIContent.m_oUIRanges.NotNull() && worksheetUIContent.m_oUIRanges.state.NotNull())
                    {
                        // The deleted id is compared with the "source._id" value in the
                        // calculation sheet's saved state; on a match the default calculation is
                        // opened.
                        var sourceArtifactId = NeonExtensions.GetJsonValue<string>(worksheetUIContent.m_oUIRanges.state, "source._id");
                        if (sourceArtifactId == sDeletedItemArtifactId)
                        {
                            Ribbon.OpenDefaultCalculation();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Close handler for the repository dropdown; it deliberately has no action.
        /// </summary>
        private static void OnRepoDropdownClosed(bool bMemberSelected)
        {
            
        }

        /// <summary>
        /// Builds a map id from the current worksheet UI descriptor as targetModel and name, each
        /// trimmed, lower-cased and with spaces replaced by underscores, joined by "_": "Sales
        /// Plan" and "Region Map" give "sales_plan_region_map". Without a descriptor it returns "".
        /// </summary>
        private static string GetCurrentMapId()
        {
            Dictionary<String, Object> oDescriptor = NeonGlobals.currentWorksheetUIDescriptor;
            if (!oDescriptor.IsNull())
            {
                return (oDescriptor.GetOption("targetModel", "").Trim().ToLower().Replace(" ", "_") + "_" +
                    oDescriptor.GetOption("name", "").Trim().ToLower().Replace(" ", "_"));
            }
            return "";
        }

        /// <summary>
        /// Returns the bound report id only when the workbook has a shared document binding that is
        /// a shared report; every other case returns "".
        /// </summary>
        private static string GetCurrentDocumentId()
        {
            SharedDocumentContent oDocumentBinding = null;
            if (Document2ContentBinding.GetSharedDocumentBinding(out oDocumentBinding, null))
            {
                if (oDocumentBinding.IsSharedReportEx())
                {
                    return oDocumentBinding.m_sReportId;
                }
            }
            return "";
        }

        /// <summary>
        /// Same id rule as the map id, but the first part comes from the descriptor's "model"
        /// option instead of "targetModel".
        /// </summary>
        private static string GetCurrentFormulaId()
        {
            Dictionary<String, Object> oDescriptor = NeonGlobals.currentWorksheetUIDescriptor;
            if (!oDescriptor.IsNull())
            {
                return (oDescriptor.GetOption("model", "").Trim().ToLower().Replace(" ", "_") + "_" +
                    oDescriptor.GetOption("name", "").Trim().ToLower().Replace(" ", "_"));
            }
            return "";
        }

        /// <summary>
        /// Builds its id exactly like GetCurrentFormulaId, from the "model" and "name" options.
        /// </summary>
        public static string GetCurrentCalcScriptId()
        {
            Dictionary<String, Object> oDescriptor = NeonGlobals.currentWorksheetUIDescriptor;
            if (!oDescriptor.IsNull())
            {
                return (oDescriptor.GetOption("model", "").Trim().ToLower().Replace(" ", "_") + "_" +
                    oDescriptor.GetOption("name", "").Trim().ToLower().Replace(" ", "_"));
            }
            return "";
        }

        /// <summary>
        /// A view id is returned only when both a current model and a current view are set;
        /// otherwise "".
        /// </summary>
        public static string GetCurrentViewId()
        {
            if (!NeonGlobals.currentModel.IsNull() && !NeonGlobals.currentView.IsNull())
            {
                return NeonGlobals.currentView.id;
            }
            return "";
        }

        /// <summary>
        /// Returns the current report's id, or "" when no report is current.
        /// </summary>
        public static string GetCurrentReportId()
        {
            if(!NeonGlobals.currentReport.IsNull())
            {
                return NeonGlobals.currentReport.id;
            }
            return "";
        }

        /// <summary>
        /// Collects comment-extraction formulas from the selection's formula cells, with the same
        /// narrowing, intersection and progress steps as the Neon formula finder but no type
        /// filter; failures give an empty list.
        /// </summary>
        public static List<CommentExtractionFormulaInfo> FindCEFormulasInEBR(Excel.Range oSelection)
        {
            var oCEFormulaInfos = new List<CommentExtractionFormulaInfo>();
            Excel.Range xlSpecialCells = null;

            try
            {
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: true))
                {
                    dynamic oCellCount = oSelection.CountLarge;
                    if (oCellCount == 1)
                    {
                        // When selection is a range with only 1 cell, no need to extract formulas since range is already that single cell
                        xlSpecialCells = oSelection;
                    }
                    else
                    {
                        ProgressScope.UpdateSummary(FindEBRFormulas_Extracting_Excel_Formulas);
                        xlSpecialCells = oSelection.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
                return oCEFormulaInfos;
            }

            ProgressScope.UpdateSummary(FindEBRFormulas_Locating_EBR_Formulas);
            if (xlSpecialCells.IsNull()) { }
            else xlSpecialCells = NeonGlobals.excelApplication.Intersect(xlSpecialCells, oSelection);

            if (!xlSpecialCells.IsNull())
            {
                long iCellCount = xlSpecialCells.CountLarge;
                long iProcessed = 0;
                long iFormulasFound = 0;
                // Every parsed cell is kept, since comment-extraction formulas have no type to
                // filter on.
                foreach (Excel.Range xlCell in xlSpecialCells)
                {
                    CommentExtractionFormula oDataPoint = null;
                    if (IsExcelCEFormulaCell(xlCell, out oDataPoint))
                    {
                        // return neon formulas
                        oCEFormulaInfos.Add(new CommentExtractionFormulaInfo(oDataPoint, xlCell));
                        iFormulasFound++;
                    }
                    iProcessed++;

                    if (iProcessed % 10000 == 0)
                    {
                        ProgressScope.UpdateSummary(String.Format(FindEBRFormulas_Processed_Cells_Found_EBR_Formulas,
                                iProcessed, iCellCount, iFormulasFound));
                    }
                }
            }

            return oCEFormulaInfos;
        }

        /// <summary>
        /// Reads the cell's comment-formula definition and parses it together with the cell's
        /// address; returns false with oDataPoint null when nothing parses.
        /// </summary>
        public static bool IsExcelCEFormulaCell(Excel.Range oCell, out CommentExtractionFormula oDataPoint)
        {
            oDataPoint = null;

            string sNeonFormula = RangeProcessorExcel.GetRangeCommentFormulaDefinition(oCell);
            // Type.Missing leaves row and column absolute by default, so the address passed along
            // takes the form "$B$3".
            oDataPoint = CommentExtractionFormula.FromNeonFormula(sNeonFormula, oCell.get_Address(Type.Missing, Type.Missing,
                Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing));
            if (oDataPoint.IsNull())
            {
                return false;
            }

            return true;
        }
    }
}
