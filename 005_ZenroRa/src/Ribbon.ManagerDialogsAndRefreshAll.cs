/*
 * These are ribbon command handlers that move data between worksheet grids and server calls. Most
 * server-backed handlers follow one round trip: read the grid into a range set with getGridRange,
 * copy it into a UI object, send it with the global server URL and auth token, turn the returned
 * object back into ranges, and repopulate the sheet. State is shared through static NeonGlobals
 * fields and through m_oDrillThroughOriginSheet, which OnDrillThrough sets and OnGoBack reads.
 * Longer work runs inside ProgressScope using blocks, and RefreshAll walks every sheet of every
 * open workbook, dispatching to the refresh handlers defined here.
 */
using ExcelShared.RangeProcessor; 
using Microsoft.Office.Core; 
using Microsoft.Office.Interop.Excel; 
using ZenroRa.RangeProcessor; 
using ZenroRa.UiApi; 
using Newtonsoft.Json.Linq; 
using NorvoNor; 
using NorvoNor.UI.Substitution_Variables.Run; 
using System; 
using System.Collections.Generic; 
using System.Drawing; 
using System.Linq; 
using System.Windows.Forms; 

namespace ZenroRa { 
    public partial class Ribbon : IRibbonExtensibility { 
        /// <summary>
        /// Writes each normalized formula data point into its cell. The sheet is unprotected first,
        /// and all points are normalized in one batch call. Afterwards it resets the binding,
        /// optionally renames the sheet, clears the tab color and stores the substitution-variable
        /// runs on the sheet.
        /// </summary>
        static void ConvertNeonFormulas2ExcelFormulas(Worksheet oActiveSheet, List<NeonFormulaInfo> listNeonFormulas = null, List<SubVarRun.SubVarRunInfo> oSubVars = null, bool bClearComments = false, bool bRenameSheet = false, string sSheetName = "") { 
            RangeProcessorExcel.ProtectSheet(oActiveSheet, false); 

            // The projection keeps list order, so index i of this list pairs with index i of
            // listNeonFormulas in the loop below.
            List<NorvoNor.UiApi.UiDataPoint> listFormulaDataPoint = listNeonFormulas.Select(oFormulaInfo => oFormulaInfo.NeonFormula).ToList();

            // Normalization takes the list by ref with the UseTarget option, so the list variable
            // may come back as a different list.
            NorvoNor.UiApi.AdhocAnalysisApi.NormalizeMembers(ref listFormulaDataPoint, NorvoNor.UiApi.AdhocAnalysisApi.NormalizationOptions.UseTarget); 

            // The loop pairs the two lists by index, so a count mismatch throws here before any
            // cell is written.
            if (listNeonFormulas.Count() != listFormulaDataPoint.Count()) { 
                throw new Exception("OnConvertReport2ExcelFormulas() - listNeonFormulas.Count() != listNormalizedFormulas.Count()"); 
            } 

            for (int index = 0; index < listNeonFormulas.Count(); index++) { 
                // Progress text is updated only at multiples of 500; for 1200 formulas it updates
                // at indexes 0, 500 and 1000.
                if (index % 500 == 0) { 
                    ProgressScope.UpdateSummary(string.Format(Properties.Resources.Progress_Summary_PasteNeonFormulas_Counter, index, listNeonFormulas.Count())); 
                } 

                NeonFormulaInfo neonFormulaInfo = listNeonFormulas[index]; 
                NorvoNor.UiApi.UiDataPoint formulaDataPoint = listFormulaDataPoint[index]; 

                // Entries that CheckNullFormula flags are skipped entirely, so their cells keep
                // their formula and comment.
                if (NeonFormulaDecoding.CheckNullFormula(formulaDataPoint, true)) { 
                    continue; 
                } 

                Range oRange = (Range)neonFormulaInfo.Range; 
                string sFormulaString = ""; 

                // Any existing formula text is passed to SetRangeNeonFormula without its leading
                // '='. For example, "=SUM(A1:A3) " becomes "SUM(A1:A3)". A cell without a formula
                // passes an empty string.
                if (oRange.HasFormula == true) { 
                    sFormulaString = (string)oRange.Formula; 
                    sFormulaString = sFormulaString.Trim(); 

                    if (sFormulaString.First() == '=') { 
                        sFormulaString = sFormulaString.Remove(0, 1); 
                    } 
                } 

                RangeProcessorExcel.SetRangeNeonFormula(oRange, formulaDataPoint, sFormulaString); 

                // The comment is deleted only when the caller asked for it and the cell actually
                // has one.
                if (bClearComments && oRange.Comment.NotNull()) { 
                    oRange.Comment.Delete(); 
                } 
            } 

            // These sheet-level steps run once, after all cells are written.
            Worksheet2ContentBinding.ResetBinding(false); 

            if (bRenameSheet) { 
                Worksheet2ContentBinding.SetSheetName(oActiveSheet, sSheetName, "{0}"); 
            } 

            RangeProcessorExcel.SetSheetTabColor(oActiveSheet, ""); 

            SetEBRTaskSubtask(); 

            // When runs are given, they are saved as a JSON array under the SubVarRun options key
            // in a fresh options map. When oSubVars is null, nothing is saved.
            if (oSubVars.NotNull()) { 
                NeonFormulaDataStorage.NeonFormulasData neonFormulasOptionData = new NeonFormulaDataStorage.NeonFormulasData(); 
                neonFormulasOptionData.m_mapOptions = new Dictionary<string, object>(); 
                neonFormulasOptionData.m_mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(oSubVars); 
                neonFormulasOptionData.SaveToSheet(oActiveSheet); 
            } 
        } 

        /// <summary>
        /// The model name comes from the "name" option of the current worksheet descriptor; with no
        /// name, no dialog opens. The model setup is refreshed only when the dialog reports that
        /// dimensions were added or removed.
        /// </summary>
        static void OnManageDimensions() { 
            string sModelName = NeonGlobals.currentWorksheetUIDescriptor.GetOption<string>("name", ""); 

            if (string.IsNullOrEmpty(sModelName) == false) { 
                AddRemoveDimension addRemoveDimension = new AddRemoveDimension(sModelName); 
                addRemoveDimension.ShowDialog(); 

                if (addRemoveDimension.WereDimensionsAddedRemoved()) { 
                    RefreshModelSetup(); 
                } 
            } 
        } 

        /// <summary>
        /// Sheet edits are read into modelObject first, so the server publishes what is on screen.
        /// The returned object replaces the global, and the grid is rebuilt and rebound from it.
        /// </summary>
        public static void OnPublishDimensionHierarchy() { 
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges); 
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges); 
            NeonGlobals.modelObject = ModelSetupDesign.PublishHierarchies(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject); 
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject); 
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges); 
        } 

        /// <summary>
        /// Follows the same round trip as publishing, with the server's delete call in the middle.
        /// </summary>
        public static void OnDeleteDimensionHierarchy() { 
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges); 
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges); 
            NeonGlobals.modelObject = ModelSetupDesign.DeleteDimensionHierarchy(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject); 
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject); 
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges); 
        } 

        /// <summary>
        /// Does nothing outside formulas mode. Otherwise it refreshes stored formula data, then
        /// reruns the selection-change handler so selection-dependent state reflects the new data.
        /// </summary>
        public static void RefreshNeonFormulas() { 
            if (!Ribbon.IsNeonExcelFormulasMode()) { 
                return; 
            } 

            using (new ProgressScope(false, Properties.Resources.Progress_Title_Formulas_Refresh)) { 
                NeonFormulaDataStorage.Refresh(); 

                NorvoNor.Ribbon.OnSelectionChange(); 
            } 
        } 

        /// <summary>
        /// Does nothing outside formulas mode; the save runs inside a progress scope created with
        /// true as its first argument, unlike the refresh.
        /// </summary>
        private static void SaveDataNeonFormulas() { 
            if (!Ribbon.IsNeonExcelFormulasMode()) { 
                return; 
            } 

            using (new ProgressScope(true, Properties.Resources.Progress_Title_Formulas_Save)) { 
                NeonFormulaDataStorage.SaveData(); 
            } 
        } 

        /// <summary>
        /// Builds a getter and a setter for the scheduler dialog based on the current submenu. Both
        /// lambdas capture oWorksheetUI, so the setter sends the clone that the getter last built
        /// and relies on the getter having run first. For any other submenu, both delegates stay at
        /// their default value and are passed on as is.
        /// </summary>
        static void ShowSchedulerManager() { 
            var oGetCurrentSchedule = default(SchedulerManager.GetCurrentSchedule); 
            var oSetCurrentSchedule = default(SchedulerManager.SetCurrentSchedule); 

            UiObject oWorksheetUI = null; 

            if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation) { 
                oGetCurrentSchedule = () => { 
                    // The grid is read into a clone of modelObject, so the global model is changed
                    // only when the setter stores the server's result.
                    RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false); 
                    oWorksheetUI = NeonGlobals.modelObject.Clone(); 
                    RangeProcessorUi.ExcelRangesToUiRanges(oWorksheetUI, NeonGlobals.modelExcelRanges); 

                    return ModelCalculationDesigner.GetSchedulerMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, "calcScript", oWorksheetUI, null); 
                }; 

                oSetCurrentSchedule = (oNewSchedule) => { 
                    // The server result replaces the global model, and the ranges and sheet
                    // binding are rebuilt from it.
                    NeonGlobals.modelObject = ModelCalculationDesigner.SetSchedulerMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, "calcScript", oWorksheetUI, oNewSchedule, null); 
                    NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject); 
                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges); 
                }; 
            } else if (NeonGlobals.currentSubMenuSelection == RibbonIdScheduleManagement) { 
                // Selected lines are read once, when the dialog opens, and both delegates reuse
                // them for every get and set call.
                var arLines = GetSelectedLines(Properties.Resources.TaskCancel_Wrong_Selection); 

                oGetCurrentSchedule = () => { 
                    RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false); 
                    oWorksheetUI = NeonGlobals.adminObject.Clone(); 
                    RangeProcessorUi.ExcelRangesToUiRanges(oWorksheetUI, NeonGlobals.adminExcelRanges); 

                    return ModelCalculationDesigner.GetSchedulerMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, "scheduleManager", oWorksheetUI, arLines); 
                }; 

                oSetCurrentSchedule = (oNewSchedule) => { 
                    NeonGlobals.adminObject = ModelCalculationDesigner.SetSchedulerMetadata(NeonGlobals.serverUrl, NeonGlobals.authToken, "scheduleManager", oWorksheetUI, oNewSchedule, arLines); 
                    NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject); 
                    RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges); 
                }; 
            } 

            SchedulerManager.ShowSchedulerManager(oGetCurrentSchedule, oSetCurrentSchedule); 
        } 

        /// <summary>
        /// AdhocRefresh runs inside a RetainColumnsWidth scope, whose disposal at the end of the
        /// using block follows the refresh.
        /// </summary>
        static void AdhocRefreshRetainColumnWidth() { 
            using (new RetainColumnsWidth()) { 
                AdhocRefresh(); 
            } 
        } 

        static void ShowDimensionFormulaReferencesManager() { 
            // The fixed rectangle is converted to a range on the active sheet, and its value goes
            // to the manager only when a range is returned.
            Range oMappedDimsRange = ExcelShared.RangeProcessor.ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, new System.Drawing.Rectangle(2, 2, 1, 1)); 

            if (!oMappedDimsRange.IsNull()) { 
                NeonFormulaManager.ShowDimensionFormulaReferencesManager(oMappedDimsRange.Value); 
            } 
        } 

        static void ShowParametersManager() { 
            ParametersManager.ShowParametersManager(); 
        } 

        /// <summary>
        /// Works in three passes over all open workbooks. The first pass handles changed state on
        /// sheets whose type matches the requested type. The second registers every sheet in the
        /// progress details. The third activates each sheet, refreshes it by type and records its
        /// status, and the originally active sheet is reactivated at the end.
        /// </summary>
        static void RefreshAll(Worksheet2ContentBinding.WorksheetContentTypes eContentType2Refresh) { 
            Worksheet oOriginSheet = NeonGlobals.excelApplication.ActiveSheet; 

            using (new ProgressScope(false, Properties.Resources.Progress_Title_RefreshAll, true)) { 
                foreach (Workbook oActiveWorkbook in NeonGlobals.excelApplication.Workbooks) { 
                    foreach (Worksheet oSheet in oActiveWorkbook.Worksheets) { 
                        var eContentType = GetNeonSheetContentType(oSheet); 

                        // Only the formatted-report and ad hoc types have first-pass handling; any
                        // other requested type does nothing here.
                        switch (eContentType2Refresh) { 
                            case Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport: 
                                if (eContentType2Refresh == eContentType) { 
                                    ProcessSheetChangedStateOnFormattedReportAction(oSheet); 
                                } 
                                break; 
                            case Worksheet2ContentBinding.WorksheetContentTypes.Adhoc: 
                                if (eContentType2Refresh == eContentType) { 
                                    ProcessSheetChangedStateOnAdhocAction(oSheet); 
                                } 
                                break; 
                            default: 
                                break; 
                        } 
                    } 
                } 

                foreach (Workbook oActiveWorkbook in NeonGlobals.excelApplication.Workbooks) { 
                    foreach (Worksheet oSheet in oActiveWorkbook.Worksheets) { 
                        ProgressScope.AddDetailsItem(oSheet); 
                    } 
                } 

                ProgressScope.UpdateDetails(); 

                foreach (Workbook oActiveWorkbook in NeonGlobals.excelApplication.Workbooks) { 
                    foreach (Worksheet oSheet in oActiveWorkbook.Worksheets) { 
                        // Each sheet gets its own ErrorSuppressor, so the errors read in finally
                        // belong to that sheet alone.
                        using (new ErrorSuppressor()) { 
                            var bRefreshContent = false; 

                            // Visibility is saved and the sheet is made visible so it can be
                            // activated; finally restores the saved value even if the refresh
                            // throws.
                            var eSheetVisibility = oSheet.Visible; 
                            oSheet.Visible = XlSheetVisibility.xlSheetVisible; 

                            try { 
                                // On cancel, break leaves only the current workbook's sheet loop,
                                // and finally still marks that sheet. The next workbook's first
                                // sheet sees the same flag and stops there too.
                                if (ProgressScope.IsCancelled) { 
                                    break; 
                                } 

                                ProgressScope.UpdateSummary(string.Format(Properties.Resources.Progress_Summary_RefreshAll_Sheet, oSheet.Name)); 
                                ProgressScope.SetDetailStatus(oSheet, WorksheetStatus.StatusEnum.BeginCompleted); 

                                ActivateSheetAndRestoreContext(oSheet); 

                                // The type is read again after activation rather than reused from
                                // the first pass.
                                var eContentType = GetNeonSheetContentType();

                                switch (eContentType2Refresh) { 
                                    case Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport: 
                                        if (eContentType2Refresh == eContentType) { 
                                            RunFormattedReport(true); 
                                            bRefreshContent = true; 
                                        } 
                                        break; 
                                    case Worksheet2ContentBinding.WorksheetContentTypes.Adhoc: 
                                        if (eContentType2Refresh == eContentType) { 
                                            AdhocRefreshRetainColumnWidth(); 
                                            bRefreshContent = true; 
                                        } 
                                        break; 
                                    // This case does not compare against the sheet's own type, so
                                    // when NoNeonContent is requested in formulas mode, every
                                    // sheet gets a formula refresh.
                                    case Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent: 
                                        if (IsNeonExcelFormulasMode()) { 
                                            RefreshNeonFormulas(); 
                                            bRefreshContent = true; 
                                        } 
                                        break; 
                                    default: 
                                        break; 
                                } 
                            } catch (Exception oException) { 
                                UserNotification.ShowMessage(oException); 
                            } finally { 
                                var errors = ErrorSuppressor.GetErrors(); 

                                // Collected errors take priority. Otherwise the status is
                                // Completed if a refresh ran, or NotApplicable if none did.
                                if (errors.NotNull() && (errors.Count > 0) ) { 
                                    ProgressScope.SetDetailErrorStatus(oSheet, errors); 
                                } else { 
                                    ProgressScope.SetDetailStatus(oSheet, (bRefreshContent ? WorksheetStatus.StatusEnum.Completed : WorksheetStatus.StatusEnum.NotApplicable)); 
                                } 

                                oSheet.Visible = eSheetVisibility; 
                            } 
                        } 
                    } 
                } 
            } 

            // This runs after the progress scope closes, returning the user to the sheet that was
            // active when RefreshAll started.
            ActivateSheetAndRestoreContext(oOriginSheet); 
        } 

        /// <summary>
        /// The grid is read into modelObject before export, so unsaved sheet edits are included.
        /// </summary>
        static void OnExportData() { 
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges); 
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges); 
            ModelImportExportDataManager.ExportModelData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject); 
        } 

        /// <summary>
        /// The refresh and success message happen only when the import call returns true.
        /// </summary>
        static void OnImportData() { 
            var bImportData = ModelImportExportDataManager.ImportModelData(NeonGlobals.serverUrl, NeonGlobals.authToken); 

            if (bImportData) { 
                RefreshModelImportExportData(); 
                UserNotification.ShowMessage(Properties.Resources.ModelDataImportWasSuccessful); 
            } 
        } 

        /// <summary>
        /// Returns true when the global setting allows saving without refresh, or when report
        /// ranges exist and were recorded in the current Excel session ID.
        /// </summary>
        static bool IsValidExcelSession4SaveWithoutRefresh() { 
            return NeonGlobals.IsSaveWithoutRefreshEnabled() || (!NeonGlobals.reportExcelRanges.IsNull() && (NeonGlobals.reportExcelRanges.m_sLastExcelSessionID == NeonGlobals.sCurrentExcelSessionID) ); 
        } 

        /// <summary>
        /// Does nothing when no drill-through origin is recorded; any exception while activating it
        /// becomes a user message.
        /// </summary>
        static void OnGoBack() { 
            if (m_oDrillThroughOriginSheet.NotNull()) { 
                try { 
                    ActivateSheetAndRestoreContext(m_oDrillThroughOriginSheet); 
                } catch (Exception) { 
                    UserNotification.ShowMessage(Properties.Resources.DrillThrough_Origin_Sheet_IsNot_Available); 
                } 
            } 
        } 

        /// <summary>
        /// Exits early when no cells are selected. Otherwise it clears the previous drill-through
        /// object and picks the source from the submenu, or failing that from the sheet ID. Results
        /// appear on the drill-through sheet only when the server returns an object.
        /// </summary>
        public static void OnDrillThrough() 
        { 
            using (new ProgressScope(true, Properties.Resources.Progress_Title_DrillThrough_Open, false)) 
            { 
                List<GridCell> listSelectedCells = GetMultipleSelectedCells(); 

                if ( ! listSelectedCells.Any() ) 
                { 
                   return; 
                } 

                NeonGlobals.drillThroughObject = null; 

                if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView) 
                { 
                    NeonGlobals.drillThroughObject = AdhocAnalysisApi.DrillThrough(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject.id, NeonGlobals.analysisObject.Clone(), listSelectedCells); 
                } 
                else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport) 
                { 
                    // Working on a clone keeps getGridRange from changing the global report
                    // ranges; the grid is then copied into a fresh UiObject.
                    ExcelRanges reportExcelRanges = NeonGlobals.reportExcelRanges.Clone(); 

                    RangeProcessorExcel.getGridRange(reportExcelRanges); 

                    UiObject uiObject = new UiObject(); 

                    RangeProcessorUi.ExcelRangesToUiRanges(uiObject, reportExcelRanges); 

                    NeonGlobals.drillThroughObject = ReportDesignApi.ReportDesignMethodApi.DrillThrough(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, uiObject, listSelectedCells); 
                } 
                else if (GetNeonSheetId() == NeonSheetIDs.SheetIdPredictSignalContext) { 
                    // The predict-context path sends only the first selected cell, even when
                    // several cells are selected.
                    NeonGlobals.drillThroughObject = ReportDesignApi.ReportDesignMethodApi.DrillThroughFromPredictContext(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentReport.id, NeonGlobals.viewPredictSignalContextObject, listSelectedCells[0]); 
                } 

                if (NeonGlobals.drillThroughObject.NotNull()) { 
                    // The origin must be captured before activation, because activating the
                    // drill-through sheet changes ActiveSheet.
                    m_oDrillThroughOriginSheet = NeonGlobals.excelApplication.ActiveSheet; 
                    ActivateSheetAndRestoreContext(getWorkSheet(NeonSheetIDs.SheetIdDrillThrough)); 
                    NeonGlobals.drillThroughExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.drillThroughObject); 
                    RangeProcessorExcel.populateGridRange(NeonGlobals.drillThroughExcelRanges, true); 
                } 
            } 
        } 

        /// <summary>
        /// Uses the drill-through globals set by OnDrillThrough. It reads the sheet into them,
        /// refreshes them on the server, and repopulates the sheet from the result.
        /// </summary>
        public static void RefreshDrillThrough() { 
            using (new ProgressScope(true, Properties.Resources.Progress_Title_DrillThrough_Refresh, false)) { 
                RangeProcessorExcel.getGridRange(NeonGlobals.drillThroughExcelRanges); 

                RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.drillThroughObject, NeonGlobals.drillThroughExcelRanges); 

                NeonGlobals.drillThroughObject = (UiObject)NorvoNor.UiApi.DrillThroughApi.RefreshDrillThrough(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.drillThroughObject); 

                NeonGlobals.drillThroughExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.drillThroughObject); 

                RangeProcessorExcel.populateGridRange(NeonGlobals.drillThroughExcelRanges, true); 
            } 
        } 

        /// <summary>
        /// A null sheet is ignored. Otherwise the sheet is activated through the workaround helper,
        /// and the add-in's sheet-activate handler runs with false.
        /// </summary>
        public static void ActivateSheetAndRestoreContext(Worksheet oSheet) { 
            if (oSheet.IsNull()) { 
                return; 
            } 

            ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(oSheet); 

            ThisAddIn.OnNeonSheetActivate(false); 
        } 

        public static NeonFormulaManager ShowNeonFormulaManager() { 
            string sDisplayOption = ""; 

            // The design display option is used only while designing a formatted report outside
            // properties mode and when design ranges exist.
            if ((NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport) && (NeonGlobals.bReportDesignPropertiesMode == false) && NeonGlobals.designExcelRanges.NotNull()) { 
                sDisplayOption = NeonGlobals.designExcelRanges.m_Options.GetOption<string>("display", ""); 
            } 

            // An empty or whitespace option falls back to the default display option for new
            // report designs.
            if (string.IsNullOrWhiteSpace(sDisplayOption)) { 
                sDisplayOption = NeonGlobals.m_sNewReportDesignDisplayOption; 
            } 

            return NeonFormulaManager.ShowFormulaManager(sDisplayOption); 
        } 

        static void ShowNeonFormulaAttributesManager() { 
            NeonFormulaAttributes.ShowAttributesManager(); 
        } 
    } 
} 
