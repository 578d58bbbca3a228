using ExcelShared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Office.Core;
using ZenroRa.ReportDesignApi;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using ZenroRa.UiApi;
using ZenroRa.RangeProcessor;
using System.Linq;
using ModelType = NorvoNor.RepositoryBrowserDlg.RepositoryType;
using NorvoNor;
using NorvoNor.UiApi;
using UiObject = ZenroRa.UiApi.UiObject;
using ReportObject = NorvoNor.UiApi.ReportObject;
using AdhocAnalysisApi = ZenroRa.UiApi.AdhocAnalysisApi;
using static ExcelShared.RangeProcessor.ExcelRangeHelper;
using static ExcelShared.NeonExtensions;

namespace ZenroRa
{
    /// <summary>
    /// This is the ribbon provider. It just informs the "host" (the Excel instance) that it will
    /// define a custom ribbon UI. That user interface is defined in a different file.
    /// </summary>
    public partial class Ribbon : IRibbonExtensibility
    {
        // ReportDesign API
        public static void DeleteFormattedReport()
        {
            ReportObject oReport = NeonGlobals.currentReport;
            // A report that has never been saved has no server copy, so there is nothing to
            // remove.
            if (oReport.IsNull() || oReport.IsNew())
            {
                // nothing is there to delete
                return;
            }
            // Remove the formatted report
            NorvoNor.UiApi.RepositoryApi.DeleteReport(NeonGlobals.serverUrl, NeonGlobals.authToken, oReport.id, oReport.name);

            // refresh the current reports
            NeonGlobals.currentReports = ReportDesignMethodApi.GetReports(NeonGlobals.serverUrl, NeonGlobals.authToken, true);
            // After a delete the selection falls back to the first report of the refreshed list,
            // because the deleted report's index no longer exists.
            NeonGlobals.currentReportIndex = 0;

            RefreshReportDesign(true, "", "");
        }

        private static void SaveFormattedReport(bool bSaveAs)
        {
            ReportObject oReport = NeonGlobals.currentReport;
            // Only null is checked here, unlike the delete path, which also checks IsNull.
            if (oReport == null)
            {
                return;
            }

            // Save-as and never-saved reports go through the repository browser to pick a name;
            // otherwise the report is saved in place under its current id and name.
            if (bSaveAs || oReport.IsNew())
            {
                RepositoryBrowserDlg.DisplayModal(ModelType.Reports, true
                    , oReport.name
                    , ""
                    , NeonGlobals.currentModel
                    , OnReportDesignNameSaveEx
                    , OnReportDesignClose);
            }
            else
            {
                SaveFormattedReport(oReport.id, oReport.name, "");
            }
        }

        /// <summary>
        /// Callback for the repository browser dialog; the name is trimmed before validation so
        /// that surrounding spaces do not make a name look unique or non-empty.
        /// </summary>
        public static bool OnReportDesignNameSaveEx(RepositoryBrowserDlg.RepositoryType eRepoType, RepositoryTreeItem oSelectedItem, string sNewName)
        {
            // Trim leading and trailing spaces
            sNewName = sNewName.TrimAll();

            // A null selection becomes empty strings for name, id and artifact id, so the save
            // path never dereferences a missing tree item.
            return OnReportDesignNameSave(oSelectedItem.IsNull() ? "" : oSelectedItem.name, oSelectedItem.IsNull() ? "" : oSelectedItem.id, oSelectedItem.IsNull() ? "" : oSelectedItem.artifactId, sNewName);
        }

        public static bool OnReportDesignNameSave(string sSelectedItemName, string sSelectedItemId, string sSelectedItemArtefactId, string sNewName)
        {
            string sReportName = sNewName;
            string sSaveAsReportName = "";
            // ValidateName shows a message and throws on an empty or duplicate name, so the save
            // stops there.
            ValidateName(sReportName, NeonGlobals.currentReports);
            ReportObject oReport = NeonGlobals.currentReport;
            // For an existing report the save keeps its current name and passes the entered name
            // as the save-as name; for a new report the entered name is the report name and the
            // save-as name stays empty.
            if (!oReport.IsNew())
            {
                sReportName = oReport.name;
                sSaveAsReportName = sNewName;
            }
            
            // The selected item's artifact id is passed as the report id; with no selection it is
            // an empty string.
            SaveFormattedReport(sSelectedItemArtefactId, sReportName, sSaveAsReportName);

            // refresh the current reports
            NeonGlobals.currentReports = ReportDesignMethodApi.GetReports(NeonGlobals.serverUrl, NeonGlobals.authToken, true);

            // locate the new report
            for (int nIndex = 0; nIndex < NeonGlobals.currentReports.Count; nIndex++)
            {
                // The lookup uses a case-sensitive match on the entered name, while ValidateName
                // compares without case, so a report that differs only in case is not found here
                // and the method returns false.
                if (NeonGlobals.currentReports[nIndex].name == sNewName)
                {
                    NeonGlobals.currentReportIndex = nIndex;
                    RefreshReportDesign(true, "", "");
                    return true;
                }
            }
            // Reached when the refreshed list holds no report with the entered name; the current
            // report index and the sheet are then left unchanged.
            return false;
        }
        private static void OnReportDesignClose(bool bMemberSelected)
        {
        }

        public static void ValidateName(string sName, List<ReportObject> listItems)
        {
            if (sName.Trim().Equals(""))
            {
                UserNotification.ShowMessage(Properties.Resources.DataForm_OnSave_Enter_a_valid_name_to_proceed_, null, true);
            }
            if (listItems.Any(oReport => string.Compare(oReport.name, sName, true) == 0))
            {
                UserNotification.ShowMessage(Properties.Resources.DataForm_OnSave_Enter_a_unique_name_to_proceed_, null, true);
            }
        }

        /// <summary>
        /// Layout and properties are both captured from their sheets before the single server save,
        /// so one call carries both parts.
        /// </summary>
        public static void SaveFormattedReport(string sReportId, string sReportName, string sSaveAsReportName)
        {
            // The progress scope is disposed even when a save call throws.
            using (new ProgressScope(true, Properties.Resources.Progress_Title_FormattedReportDesign_Save, false))
            {
                ReportDesignMethodApi.LayoutProps oLayoutProps = new ReportDesignMethodApi.LayoutProps();
                oLayoutProps.layout = ReportDesignProcessor.SaveDesignReportLayout(NeonGlobals.serverUrl, NeonGlobals.authToken, sReportId, sReportName, sSaveAsReportName);
                oLayoutProps.properties = ReportDesignProcessor.SaveDesignReportPropeties(NeonGlobals.serverUrl, NeonGlobals.authToken, sReportId, sReportName, sSaveAsReportName);
                ReportDesignMethodApi.SaveFormatReport(NeonGlobals.serverUrl, NeonGlobals.authToken, oLayoutProps, sSaveAsReportName);
                // The design is redrawn from the server copy after the save.
                RefreshReportDesign(true, "", "");
            }
        }

        /// <summary>
        /// Gets out of the return design properties mode and shall delete the propeties sheet
        /// which will automatically change back visibility to true and main design sheet will be the active sheet
        /// </summary>
        public static void GetOutOfReportDesignPropertiesModeAndDeletePropertiesSheet()
        {
            // Passing false means a missing sheet is not created; with no properties sheet, mode
            // and state flags are left as they are.
            Excel.Worksheet oReportPropertiesSheet = getWorkSheet(NeonSheetIDs.SheetIdReportProperties, false);
            if (oReportPropertiesSheet != null)
            {
                // The sheet is deleted before the properties mode is cleared and its ranges
                // dropped, so nothing later reads ranges that point at a deleted sheet.
                oReportPropertiesSheet.Delete();
                NeonGlobals.bReportDesignPropertiesMode = false;
                NeonGlobals.reportPropertiesObject = new UiObject();
                NeonGlobals.designPropertiesExcelRanges = null;
                SetActiveWorksheet(null);
            }
        }
        #region View Design API
        /// <summary>
        /// Deletes the view, resets the view design sheet and refreshes the view names in the ribbon
        /// </summary>
        public static void DeleteView()
        {
            ReportObject oView = NeonGlobals.currentView;
            // A view that has never been saved has no server copy, so there is nothing to remove.
            if (oView.IsNull() || oView.IsNew())
            {
                // nothing is there to delete
                return;
            }

            // Remove the view
            if (oView.IsEsmView())
            {
                NorvoNor.UiApi.RepositoryApi.DeleteESMView(NeonGlobals.serverUrl
                                                 , NeonGlobals.authToken
                                                 , oView.id
                                                 , NeonGlobals.currentModel
                                                 , oView.name);
            }
            else
            {
                NorvoNor.UiApi.RepositoryApi.DeleteView(NeonGlobals.serverUrl
                                                 , NeonGlobals.authToken
                                                 , oView.id
                                                 , NeonGlobals.currentModel
                                                 , oView.name);
            }

            // Reset the view design sheet
            ClearViewDesignSheet();

            // refresh the current views
            RefreshViewsAndRefreshSheet();
        }

        private static void SaveViewDesign(bool bSaveAs)
        {
            ReportObject oView = NeonGlobals.currentView;
            if (oView == null)
            {
                return;
            }

            // Default views are also routed through the name dialog, so saving one always creates
            // a named copy rather than writing over the default.
            if (bSaveAs || oView.IsNew() || oView.IsDefault())
            {
                RepositoryBrowserDlg.DisplayModal(ModelType.Views, true
                    , oView.name
                    , ""
                    , NeonGlobals.currentModel
                    , OnViewDesignNameSaveEx
                    , OnViewDesignClose);
            }
            else
            {
                SaveViewDesign(oView.name, "");
            }
        }

        public static bool OnViewDesignNameSaveEx(RepositoryBrowserDlg.RepositoryType eRepoType, RepositoryTreeItem oSelectedItem, string sNewName)
        {
            // Trim leading and trailing spaces
            sNewName = sNewName.TrimAll();

            return OnViewDesignNameSave(oSelectedItem.IsNull() ? "" : oSelectedItem.name, oSelectedItem.IsNull() ? "" : oSelectedItem.id, oSelectedItem.IsNull() ? "" : oSelectedItem.artifactId, sNewName);
        }

        public static bool OnViewDesignNameSave(string sSelectedItemName, string sSelectedItemId, string sSelectedItemArtefactId, string sNewName)
        {
            string sViewName = sNewName;
            string sSaveAsViewName = "";
            // As with reports, an empty or duplicate name stops the save.
            ValidateName(sViewName, NeonGlobals.currentViews);
            ReportObject oView = NeonGlobals.currentView;
            if (oView == null)
            {
                return false;
            }
            // Unlike the report path, the current view name and the entered save-as name are
            // always used, even for a new view.
            sViewName = oView.name;
            sSaveAsViewName = sNewName;
            SaveViewDesign(sViewName, sSaveAsViewName);

            // refresh the current report source definitions
            NeonGlobals.currentViews = AdhocAnalysisApi.GetViews(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModelInfo.m_sName, true, NeonGlobals.currentModelInfo.m_bEsmModel);

            // locate the new view
            for (int nIndex = 0; nIndex < NeonGlobals.currentViews.Count; nIndex++)
            {
                // Case-sensitive match on the entered name; a view that differs only in case is
                // not found and the method returns false.
                if (NeonGlobals.currentViews[nIndex].name == sNewName)
                {
                    NeonGlobals.currentViewIndex = nIndex;
                    RefreshViewDesign(RefreshDesignViewModes.GetDefaultViewLayout, true);
                    return true;
                }
            }
            return false;
        }
        private static void OnViewDesignClose(bool bMemberSelected)
        {
        }
        public static void SaveViewDesign(string sViewName, string sSaveAsViewName)
        {
            // Tracks whether the layout sheet is present; the later read-back and the error case
            // depend on it.
            bool bViewDesignSheetExists = false;
            if (getWorkSheet(NeonSheetIDs.SheetIdAdhoc, false) != null)
            {
                // the view design worksheet exists
                bViewDesignSheetExists = true;

                // Change the binding of the view layout
                NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
                // The binding is refreshed before any sheet is switched, so the captured ranges
                // belong to the analysis object being saved. The last argument is true only when
                // neither the Adhoc nor the view properties sheet is the active sheet.
                Worksheet2ContentBinding.SetViewBinding(NeonGlobals.analysisObject.IsNull() ? "" : NeonGlobals.analysisObject.id
                    , NeonGlobals.currentView.name, NeonGlobals.currentModel, NeonGlobals.currentModelInfo.m_bEsmModel
                    , Worksheet2ContentBinding.WorksheetContentTypes.AdhocDesign, NeonGlobals.analysisExcelRanges, NeonGlobals.analysisObject
                    , GetNeonSheetId() != NeonSheetIDs.SheetIdAdhoc
                    && GetNeonSheetId() != NeonSheetIDs.SheetIdViewProperties
                );

                // Activate the property sheet (or the Adhoc sheet if the property sheet is missing)
                ActivateSheetAndRestoreContext(getWorkSheet(NeonGlobals.bViewDesignPropertiesMode ? NeonSheetIDs.SheetIdViewProperties : NeonSheetIDs.SheetIdAdhoc, true));
                
                // Work around Excel Bug in Excel 2013 (12.0), where the Excel main window repaints the Visual
                // Basic sheet not selected after clicking on the Ribbon.  Sheet was painted a random bad color.
                // This does not seem to be a problem in Excel 2016, but it does no harm to add the same workaround
                // in Excel 2016.
                ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(getWorkSheet(NeonSheetIDs.SheetIdAdhoc, true));

                // Views of the other model kind skip this refresh of the current layout before the
                // read-back.
                if (!NeonGlobals.currentView.IsEsmView())
                {
                    RefreshViewDesign(RefreshDesignViewModes.RefreshCurrentViewLayout, false);
                }
            }

            // Detect ViewPropertiesDesign sheet
            // ReportProperies sheet must not be changed when saving the design of view,
            // although the new version of saving mechanism shall take the propeties sheet 
            // (ViewProperties) into consideration.
            bool bViewDesignPropertiesSheetExists = false;
            if (getWorkSheet(NeonSheetIDs.SheetIdViewProperties, false) != null)
            {
                // the view design propertiew worksheet exists
                bViewDesignPropertiesSheetExists = true;
            }

            // A properties sheet without a layout sheet cannot be saved because a view needs its
            // layout; the user is warned and nothing is sent.
            if (bViewDesignPropertiesSheetExists && !bViewDesignSheetExists)
            {
                // can't save because the view design sheet is not there
                // warn the user we can't save
                UserNotification.ShowMessage(Properties.Resources.Ribbon_SaveViewDesign_Can_not_Save_because_View_layout_sheet_is_missing___, null, true);
                return;
            }

            // A save-as with no properties sheet opens one first, so the new copy also carries
            // properties.
            if (!bViewDesignPropertiesSheetExists && !string.IsNullOrWhiteSpace(sSaveAsViewName))
            {
                // Turn on the view design propeties view
                ToggleViewDesignProperties(true);
                bViewDesignPropertiesSheetExists = true;
            }

            ReportDesignMethodApi.LayoutProps oLayoutProps = new ReportDesignMethodApi.LayoutProps();

            // The Adhoc sheet must be active before its grid is read back into the analysis
            // object.
            if (bViewDesignSheetExists)
            {
                // Read back the excel analysis values
                ActivateSheetAndRestoreContext(getWorkSheet(NeonSheetIDs.SheetIdAdhoc, true));
                RangeProcessorExcel.getGridRangeEx(NeonGlobals.analysisExcelRanges, true, false, false, false);
                RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.analysisObject, NeonGlobals.analysisExcelRanges);
                RangeProcessorCapture.captureFormatForESMView();

                // Save the View Design
                oLayoutProps.layout = NeonExtensions.Clone(AdhocAnalysisApi.SaveViewLayout(NeonGlobals.analysisObject, NeonGlobals.currentModel, sViewName, sSaveAsViewName, false));
            }

            // The properties sheet is read and saved before it is deleted, since deleting it drops
            // its ranges.
            if (bViewDesignPropertiesSheetExists)
            {
                // Read back the excel ViewPropertiesDesign values
                ActivateSheetAndRestoreContext(getWorkSheet(NeonSheetIDs.SheetIdViewProperties, true));
                RangeProcessorExcel.getGridRange(NeonGlobals.designViewPropertiesExcelRanges, true, false, false);
                RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.viewPropertiesDesignObject, NeonGlobals.designViewPropertiesExcelRanges);

                // Save the Basic propeties
                oLayoutProps.properties = NeonExtensions.Clone(AdhocAnalysisApi.SaveViewLayout(NeonGlobals.viewPropertiesDesignObject, NeonGlobals.currentModel, sViewName, sSaveAsViewName, true));

                // Get out of ViewPropertiesDesign Mode
                GetOutOfViewPropertiesModeAndDeletePropertiesSheet();
            }

            // Which server API gets the save depends on the model kind of the current model, not
            // of the view.
            if (NeonGlobals.currentModelInfo.m_bEsmModel)
            {
                ESMViewApi.SaveView(NeonGlobals.serverUrl
                                    , NeonGlobals.authToken
                                    , oLayoutProps
                                    , sSaveAsViewName);
            }
            else
            {
                AdhocAnalysisApi.SaveView(NeonGlobals.serverUrl
                                        , NeonGlobals.authToken
                                        , oLayoutProps
                                        , sSaveAsViewName);
            }
            // The backup is cleared after a save so the saved state is not restored later.
            NeonGlobals.analysisObjectBackup = null;
            RefreshViewDesign(RefreshDesignViewModes.GetDefaultViewLayout, true);
        }

        /// <summary>
        /// Works like the report version: the sheet is deleted first, then the mode is cleared and
        /// its ranges are dropped. With no sheet, nothing changes.
        /// </summary>
        public static  void GetOutOfViewPropertiesModeAndDeletePropertiesSheet()
        {
            Excel.Worksheet oViewPropertiesSheet = getWorkSheet(NeonSheetIDs.SheetIdViewProperties, false);
            if (oViewPropertiesSheet != null)
            {
                oViewPropertiesSheet.Delete();
                NeonGlobals.bViewDesignPropertiesMode = false;
                NeonGlobals.viewPropertiesDesignObject = new UiObject();
                NeonGlobals.designViewPropertiesExcelRanges = null;
                SetActiveWorksheet(null);
            }
        }


#endregion



        #region Admin
        /// <summary>
        /// Replaces the admin object with a fresh server state; no edits are read back from the
        /// sheet first.
        /// </summary>
        public static void RunRequestStatus()
        {
            // pull it up
            NeonGlobals.adminObject = ModelManager.RequestStatus(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            // and display it
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Cell edits are read back first so the server refresh sees what the user typed; the
        /// server's result then replaces the admin object and its ranges.
        /// </summary>
        public static void RefreshDBStats()
        {
            // get the ui ranges from excel in case the user has modified the config editing area
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            // push them to the UiRanges
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // perform the refresh
            NeonGlobals.adminObject = ModelManager.RefreshDBStats(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        // unexposed back end call for the Admin Report
        private static void GetDBStats()
        {
            NeonGlobals.adminObject = ModelManager.GetDBStats(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        public static void RefreshAuditLog()
        {
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // perform the refresh
            NeonGlobals.adminObject = AuditLogManager.RefreshAuditLog(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        // unexposed back end call for the Admin Report
        private static void GetAuditLog()
        {
            NeonGlobals.adminObject = AuditLogManager.GetAuditLog(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        public static void RefreshTenantAdmin()
        {
            // The last action is recorded as a refresh before the server call.
            NeonGlobals.lastActionSelection = RibbonIdPressRefresh;
            NeonGlobals.adminObject = UserManager.RefreshTenantAdmin(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        public static void RefreshSupportUser()
        {
            NeonGlobals.adminObject = UserManager.RefreshSuportUser(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        /// <summary>
        /// This is the only admin read-back that passes true as the second argument to
        /// getGridRange, unlike the refresh paths.
        /// </summary>
        public static void SaveTenantAdmin()
        {
            // get the ui ranges from excel in case the user has modified the config editing area
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, true, false, false);
            // push them to the UiRanges
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // save changes
            NeonGlobals.adminObject = UserManager.SaveTenantAdmin(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        /// <summary>
        /// Reads the sheet back so the server confirmation works on what the user edited.
        /// </summary>
        private static void ConfirmDeleteApp()
        {
            // get the ui ranges from excel in case the user has modified the config editing area
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            // push them to the UiRanges
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // save changes
            NeonGlobals.adminObject = UserManager.ConfirmDeleteApp(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
        /// <summary>
        /// Calls the server without reading the sheet back, so edits on the admin sheet are not
        /// sent.
        /// </summary>
        private static void DeleteApp()
        {
            NeonGlobals.adminObject = UserManager.DeleteApp(NeonGlobals.serverUrl, NeonGlobals.authToken);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }
#endregion


        #region Model Designer

        /// <summary>
        /// Each model designer refresh follows the same order: read the sheet, update the UI
        /// object, call the server, rebuild the ranges, then redraw. Skipping the read-back would
        /// drop the user's edits.
        /// </summary>
        public static void RefreshModelData()
        {
            // Push fromspreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = ModelDataDesign.GetModelData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshModelLookup()
        {
            // Push fromspreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = ModelLookupDesign.GetModelLookup(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshModelVariables()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = (UiObject)VariableMembersApi.GetModelVariables(NeonGlobals.serverUrl, NeonGlobals.authToken, (NorvoNor.UiApi.UiObject)NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshVariables()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, true);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = (UiObject)VariableManagementApi.RefreshVariables(NeonGlobals.serverUrl, NeonGlobals.authToken, (NorvoNor.UiApi.UiObject)NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshModelLocking()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = ModelLockingDesign.Refresh(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        /// <summary>
        /// Unlike the other model designer actions, this one works on the admin object and admin
        /// ranges.
        /// </summary>
        public static void RefreshModelPermission()
        {
            // get the ui ranges from excel in case the user has modified the config editing area
            RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges, false, false, false);
            // push them to the UiRanges
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
            // refresh the rights
            NeonGlobals.adminObject = ModelPermissionDesign.GetModelPermission(NeonGlobals.serverUrl
                                                                                , NeonGlobals.authToken
                                                                                , NeonGlobals.adminObject);
            NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
        }

        /// <summary>
        /// Opens a calculation by name and model with no read-back, so the previous model object is
        /// replaced outright.
        /// </summary>
        public static void OpenModelCalculation(string sName, string sModel)
        {
            // refresh calcualtion
            NeonGlobals.modelObject = ModelCalculationDesigner.OpenModelCalculation(NeonGlobals.serverUrl
                                                                                , NeonGlobals.authToken
                                                                                , sName
                                                                                , sModel);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }
        
        public static void RefreshModelCalculation()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh calcualtion
            NeonGlobals.modelObject = ModelCalculationDesigner.GetModelCalculation(NeonGlobals.serverUrl
                                                                                , NeonGlobals.authToken
                                                                                , NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshModelMap()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = ModelMapDesign.GetModelMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        public static void RefreshModelImportExportData()
        {
            // Push from spreadsheet into the ui objects
            RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false, false);
            RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);

            // refresh tables
            NeonGlobals.modelObject = ModelImportExportDataManager.GetModelImportExportData(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
            // get the excel ranges
            NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
            // and display them
            RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
        }

        #endregion

        /// <summary>
        /// Returns an empty list when nothing is selected, never null.
        /// </summary>
        public static List<ExcelShared.RangeProcessor.GridCell> GetMultipleSelectedCells()
        {
            List<ExcelShared.RangeProcessor.GridCell> lSelectedCells = new List<ExcelShared.RangeProcessor.GridCell>();
            Excel.Range oSelectedRange = GetSelectedRange(true);
            if (oSelectedRange.IsNull())
            {
                return lSelectedCells;
            }

            // every selected cell is flagged as chosen
            lSelectedCells = Range2List(oSelectedRange);
            foreach (ExcelShared.RangeProcessor.GridCell oCell in lSelectedCells)
            {
                // Each selected cell gets the value "1" to mark it as chosen, whatever the cell
                // held before.
                oCell.Value = "1";
            }
            return lSelectedCells;
        }
    }
}
