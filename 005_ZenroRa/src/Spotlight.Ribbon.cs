/*
 * Handles ribbon callbacks in an Excel add-in and brings the add-in worksheet that matches the
 * current menu and submenu selection to the front. A top-level menu toggle first checks edit mode,
 * server login and formulas. It then sets NeonGlobals.currentMenuSelection and picks a subtask
 * from the sheet type and the remembered submenu, and hands that subtask to
 * OnSubMenuToggleActionEx. SetActiveWorksheet later reads the same global selections to choose and
 * activate a sheet, restoring a minimized window first. Every toggle handler shows exceptions to
 * the user and invalidates the ribbon controls in finally. isSheetChange and compareObjects test
 * whether the active sheet's global properties, charts or images differ from a clone of
 * NeonGlobals.reportObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using ZenroRa.UiApi;
using Newtonsoft.Json;
using ZenroRa.ReportDesignApi;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenroRa
{
    // Menu/Ribbon Definitions Moved here to support aliases
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Chooses the sheet from NeonGlobals.currentMenuSelection and currentSubMenuSelection;
        /// sNewSubtask is used only under the design-model and admin menus. When no case matches,
        /// oSheet2Activate stays null and nothing is activated or restored.
        /// </summary>
        public static void  SetActiveWorksheet(string sNewSubtask = null)
        {
            Excel.Worksheet oSheet2Activate = null;

            switch (NeonGlobals.currentMenuSelection)
            {
                case RibbonIdAdhocAnalysis:
                    switch (NeonGlobals.currentSubMenuSelection)
                    {
                        case RibbonIdRunAdhocDrillThrough:
                            oSheet2Activate = getWorkSheet(NeonSheetIDs.SheetIdDrillThrough, true);
                            break;
                        case RibbonIdDesignAdhocView:
                            // While bViewDesignPropertiesMode is set, designing a view opens the
                            // view-properties sheet instead of the adhoc sheet.
                            oSheet2Activate = getWorkSheet(NeonGlobals.bViewDesignPropertiesMode ? NeonSheetIDs.SheetIdViewProperties : NeonSheetIDs.SheetIdAdhoc, true);
                            break;
                        case RibbonIdRunAdhocView:
                            // When an adhoc sheet already exists and the active sheet is a plain
                            // Excel sheet, running the view returns early and leaves the current
                            // sheet active.
                            if (!getWorkSheet(NeonSheetIDs.SheetIdAdhoc, false).IsNull()  && GetNeonSheetId() == NeonSheetIDs.SheetIdRegularExcel)    return;
                            oSheet2Activate = getWorkSheet(NeonSheetIDs.SheetIdAdhoc, true);
                            break;
                        case RibbonIdRunAdhocModeling:
                        case RibbonIdRunAdhocFormula:
                        case RibbonIdRunAdhocReport:
                            oSheet2Activate = getWorkSheet(NeonSheetIDs.SheetIdAdhoc, true);
                            break;
                    }
                    break;
                case RibbonIdFormattedReport:
                    if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                    {
                        // Formatted report design mirrors the adhoc design case, with
                        // bReportDesignPropertiesMode choosing the report-properties sheet over
                        // the report sheet.
                        oSheet2Activate = getWorkSheet(NeonGlobals.bReportDesignPropertiesMode ? NeonSheetIDs.SheetIdReportProperties : NeonSheetIDs.SheetIdReport, true);
                    }
                    else
                    {
                        // Any submenu other than design or run returns without activating
                        // anything. The run submenu also returns early when a report sheet exists
                        // and the active sheet is a regular Excel sheet, like the adhoc run case.
                        if (NeonGlobals.currentSubMenuSelection != RibbonIdRunFormattedReport || (!getWorkSheet(NeonSheetIDs.SheetIdReport, false).IsNull() && GetNeonSheetId() == NeonSheetIDs.SheetIdRegularExcel)) return;
                        oSheet2Activate = getWorkSheet(NeonSheetIDs.SheetIdReport, true);
                    }
                    break;
                case RibbonIdDesignModel:
                    // The subtask is resolved to a sheet ID through GetNeonSheetIdBySubtask, with
                    // the model sheet as the fallback when no sheet info matches.
                    oSheet2Activate = getWorkSheet(GetNeonSheetIdBySubtask(sNewSubtask, NeonSheetIDs.SheetIdModel), true);
                    break;
                case RibbonIdAdminApplication:
                    oSheet2Activate = getWorkSheet(GetNeonSheetIdBySubtask(sNewSubtask, NeonSheetIDs.SheetIdAdminApplication), true);
                    break;
            }
            if (!oSheet2Activate.IsNull())
            {
                // If the workbook was opened from the repository browser then it will be minimized.
                // So we need to restore the window so that the spotlight query modal dialog shows.
                Excel.Window win = oSheet2Activate.Parent.Windows[1];
                if (!win.IsNull() && win.WindowState == Excel.XlWindowState.xlMinimized)
                {
                    win.WindowState = Excel.XlWindowState.xlNormal;
                }
                ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(oSheet2Activate);
            }
        }
        /// <summary>
        /// Looks up sheet info by sSubtask, or by currentSubMenuSelection when sSubtask is null,
        /// and returns the entry's m_eID if one is found, else eDefaultSheetID unchanged. Example:
        /// SetActiveWorksheet() under the admin menu passes null, so the current submenu is looked
        /// up; if BySubtask finds nothing, SheetIdAdminApplication is returned.
        /// </summary>
        private static NeonSheetIDs GetNeonSheetIdBySubtask(string sSubtask, NeonSheetIDs eDefaultSheetID)
        {
            NeonSheets.NeonSheetInfo oSheetInfo = oNeonSheets.BySubtask((sSubtask.IsNull()) ? NeonGlobals.currentSubMenuSelection : sSubtask);
            if (!oSheetInfo.IsNull())
            {
                eDefaultSheetID = oSheetInfo.m_eID;
            }
            return eDefaultSheetID;
        }
        /// <summary>
        /// A null sheet returns at once. Otherwise the sheet is activated first. The
        /// temporary-workbook step runs afterwards, only when the application's Version string
        /// equals "15.0" and the repository browser dialog is not open.
        /// </summary>
        public static void ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(Excel.Worksheet oSheet2Activate)
        {
            if (oSheet2Activate.IsNull())   return;
            oSheet2Activate.Activate();
            //Excel 2013 appears to have a VBA issue wherein activating a sheet in a workbook that does not have any sheets active can cause Excel to crash 
            // (if you repeatedly activate a sheet in the same workbook Excel will not crash, only if you switch to a different workbook).  This will safeguard against
            // that by always leaving at least one workbook open. We will close it on exit.
            if (NeonGlobals.excelApplication.Version == "15.0" && !RepositoryBrowserDlg.IsOpen())
            {
                // Screen updating and events are off while the temporary workbook is added and
                // closed, so it never shows.
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: false, bDisableAutoCalculation: false))
                {
                    Excel.Window oWin = NeonGlobals.excelApplication.ActiveWindow;
                    // The temporary workbook is added, hidden and closed with Close(false), so it
                    // is discarded without saving, all inside the paused block.
                    Excel._Workbook oWorkbook = NeonGlobals.excelApplication.Workbooks.Add();
                    oWorkbook.Windows[1].Visible = false;//Need to first hide it and then close it to avoid the attached VBA code from being executed.
                    oWorkbook.Close(false);
                }
            }
        }
        
        // menu item selected
        public void OnMenuToggleAction(Microsoft.Office.Core.IRibbonControl control, bool bPressed)
        {
            // The checks run in order: edit mode, then connectivity with a login prompt, then the
            // formula check. A failing check returns before currentMenuSelection changes. A
            // successful DoLogin falls through and continues the menu switch.
            try
            {
                if (InEditMode())
                {
                    bPressed = false;
                    UserNotification.ShowMessage(Properties.Resources.Ribbon_OnSubMenuToggleAction_Exit_the_Edit_mode_to_proceed);
                    return;
                }

                if (!ServerConnectivity.IsConnected(true))
                {
                    bPressed = false;
                    if (!ServerConnectivity.DoLogin())
                    {
                        return;
                    }
                }
				
                bool bCheckForNeonFormulas = false;

                // Only the EBR task skips the formula check.
                if (control.Id != RibbonIdEBRTask)
                {
                   // The formula check runs for every menu except the EBR task, and it runs before
                   // redraws and events are paused.
                   CheckForNeonFormulas();
                    
                    bCheckForNeonFormulas = true;
                }
                // Redraws, events and automatic calculation stay paused for the whole switch,
                // including OnSubMenuToggleActionEx. They are restored when the using block
                // disposes, even if an exception is thrown.
                using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: false, bDisableAutoCalculation: true))
                {
                    // On a plain Excel sheet, the adhoc and report menus jump straight to their
                    // run subtasks. The design and admin menus instead clear
                    // currentSubMenuSelection and leave sSubtask empty. On an add-in sheet, each
                    // menu resumes its submenu remembered in NeonGlobals.
                    bool bRegularSheet = GetNeonSheetId() == NeonSheetIDs.SheetIdRegularExcel;
                    String sSubtask = String.Empty;
                    switch (control.Id)
                    {
                        case RibbonIdAdhocAnalysis:
                            NeonGlobals.currentMenuSelection = RibbonIdAdhocAnalysis;
                            if (bRegularSheet)
                            {
                                sSubtask = RibbonIdRunAdhocView;
                            }
                            else
                            {
                                sSubtask = NeonGlobals.interactiveAnalysisSubMenu;
                            }
                            break;

                        case RibbonIdFormattedReport:                            
                            NeonGlobals.currentMenuSelection = RibbonIdFormattedReport;
                            if (bRegularSheet)
                            {                                
                                sSubtask = RibbonIdRunFormattedReport;
                            }
                            else
                            {
                                sSubtask = NeonGlobals.formattedReportSubMenu;
                            }
                            break;

                        // The EBR task always uses its fixed subtask, ensures the formula add-in
                        // through EnableUDF, and resets the formula data context to null.
                        case RibbonIdEBRTask:
                            NeonGlobals.currentMenuSelection = RibbonIdEBRTask;
                            sSubtask = RibbonIdEBRSubtask;
                            EnableUDF();
                            NeonFormulaDataStorage.NeonFormulasData.SetContext(null);
                            break;

                        case RibbonIdDesignModel:
                            NeonGlobals.currentMenuSelection = RibbonIdDesignModel;
                            if (bRegularSheet)
                            {
                                NeonGlobals.currentSubMenuSelection = String.Empty;
                            }
                            else
                            {
                                sSubtask = NeonGlobals.designModelSubMenu;
                            }
                            break;

                        case RibbonIdAdminApplication:
                            NeonGlobals.currentMenuSelection = RibbonIdAdminApplication;
                            if (bRegularSheet)
                            {
                                NeonGlobals.currentSubMenuSelection = String.Empty;
                            }
                            else
                            {
                                sSubtask = NeonGlobals.adminSubMenu;
                            }
                            break;
                    }

                    // mask an unnecessary exception when selecting Neon>Design Model on a regular excel spreadsheet.
                    if (CanUpdateSubMenu(control, bRegularSheet, sSubtask))
                    {
                        // Design Model or Admin on a regular sheet leave sSubtask empty, so
                        // CanUpdateSubMenu returns false and this call is skipped. The other menus
                        // reach it even with an empty subtask.
                        OnSubMenuToggleActionEx(sSubtask);
                    }
                }
           }

            catch (Exception exp)
            {
                // Errors are only shown to the user. The finally block refreshes the ribbon on
                // every exit, including the early returns above.
                UserNotification.ShowMessage(exp);
            }
            finally
            {
                // Refresh all ribbon items to reflect actual state
                invalidateControls();
            }
        }
        
        /// <summary>
        /// Looks up the formula add-in by name in the AddIns collection and sets Installed when it
        /// is off. An exception from the lookup or the install falls back to InstallNeonUDFs and is
        /// logged.
        /// </summary>
        private static void EnableUDF()
        {
            try
            {
                Excel.AddIn oAddIn = NeonGlobals.excelApplication.AddIns[NeonGlobals.SpotlightFormulaTxt];
                if (oAddIn == null)
                {
                    // A null lookup result is logged as a warning and triggers InstallNeonUDFs.
                    Logger.Log("EnableUDF: No SpotlightFormula Shim Found", LogLevel.Warning);
                    InstallNeonUDFs();
                }
                if (!oAddIn.Installed)
                {
                    oAddIn.Installed = true;
                }
            }
            catch (System.Exception exp)
            {
                InstallNeonUDFs();
                Logger.Log(exp);
            }
        }

        /// <summary>
        /// Registers the add-in only when IsRegistered reports it missing. Any existing
        /// registration is removed first; then RegisterAutomationAddin returns the add-in file
        /// path, which is added to AddIns and marked installed. Failures are logged and not
        /// rethrown, so callers carry on.
        /// </summary>
        private static void InstallNeonUDFs()
        {
            Logger.Log("Installing Neon User Defined Formula Shim");
            try
            {
                SpotlightXL.ExcelFormulas oExcelFuncs = new SpotlightXL.ExcelFormulas();

                if (!oExcelFuncs.IsRegistered(NeonGlobals.excelApplication))
                {
                    Logger.Log("Registering UDF Shim");
                    oExcelFuncs.UnregisterAutomationAddin();

                    string sNewXLAFullPath = oExcelFuncs.RegisterAutomationAddin();

                    Excel.AddIn oAddIn = NeonGlobals.excelApplication.AddIns.Add(sNewXLAFullPath);
                    if (!oAddIn.Installed)
                    {
                        oAddIn.Installed = true;
                    }
                }
            }
            catch (System.Exception exp)
            {
                Logger.Log(exp);
            }
        }
        

        /// <summary>
        /// Returns false only for the design-model or admin menu on a regular sheet with a null or
        /// empty subtask; every other combination returns true. Example: Design Model on a plain
        /// sheet leaves sSubtask empty, which gives false.
        /// </summary>
        private static bool CanUpdateSubMenu(Microsoft.Office.Core.IRibbonControl control, bool IsRegularSheet, String sSubTask)
        {
            if (IsRegularSheet && (control.Id == RibbonIdDesignModel || control.Id == RibbonIdAdminApplication))
            {
                return (!String.IsNullOrEmpty(sSubTask));
            }
            return true;
        }
        
        /// <summary>
        /// Uses the same edit-mode guard and error handling as the menu toggle, but skips the login
        /// and formula checks. The control ID goes straight to OnRibbonItemToggleActionEx.
        /// </summary>
        public void OnRibbonItemToggleAction(Microsoft.Office.Core.IRibbonControl control, bool bPressed)
        {
            try
            {
                if (InEditMode())
                {
                    UserNotification.ShowMessage(Properties.Resources.Ribbon_OnSubMenuToggleAction_Exit_the_Edit_mode_to_proceed);
                    bPressed = false;
                    return;
                }                
                OnRibbonItemToggleActionEx(control.Id);
            }

            catch (Exception exp)
            {
                UserNotification.ShowMessage(exp);
            }
            finally
            {
                // Refresh all ribbon items to reflect actual state
                invalidateControls();
            }
        }

        // sub-menu item selected
        public void OnSubMenuToggleAction(Microsoft.Office.Core.IRibbonControl control, bool bPressed)
        {
            try
            {
                if (InEditMode())
                {
                    UserNotification.ShowMessage(Properties.Resources.Ribbon_OnSubMenuToggleAction_Exit_the_Edit_mode_to_proceed);
                    bPressed = false;
                    return;
                }

                // Passes control.Id as the subtask to OnSubMenuToggleActionEx, the same method the
                // top-level toggle calls with a computed subtask.
                OnSubMenuToggleActionEx(control.Id);
            }

            catch (Exception exp)
            {
                UserNotification.ShowMessage(exp);
            }
            finally
            {                
                // Refresh all ribbon items to reflect actual state
                invalidateControls();
            }
        }

        /// <summary>
        /// Returns true when the active sheet differs from a clone of NeonGlobals.reportObject.
        /// Each GLOBAL range is compared against freshly captured sheet properties; CHART and IMAGE
        /// ranges are collected, and the sheet's current charts and images are then matched against
        /// them. Any exception ends in false.
        /// </summary>
        public static bool  isSheetChange()
        {
            try
            {
                UiObject uiObject = NeonGlobals.reportObject.Clone();
                Excel.Worksheet activeSheet = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;
                

                List<UiRange> listUiSheetProperties = new List<UiRange>();
                List<UiRange> listUiCharts = new List<UiRange>();
               
                foreach (UiRange uiRange in uiObject.ranges)
                {
                    
                    if (uiRange.type == "GLOBAL")
                    {
                        ReportDesignProcessor.CaptureSheetProperties(activeSheet, listUiSheetProperties);
                        // Only the first captured entry is compared. A difference in any key they
                        // share returns true immediately, skipping the chart and image checks.
                        if (compareObjects(listUiSheetProperties[0].maps.Clone(), uiRange.maps))
                        {
                            return true;// if global sheet property change
                        }
                        listUiSheetProperties.Clear();    
                    }
                    else if (uiRange.type == "CHART" || uiRange.type == "IMAGE")
                    {
                        listUiCharts.Add(uiRange);
                    }
                }
             
                // listUiSheetProperties was cleared after each GLOBAL comparison that found no
                // change, so it is reused here to receive the sheet's current charts and images.
                ReportDesignProcessor.captureChartsAndImageObject(activeSheet, listUiSheetProperties);
                foreach(UiRange currUiSheetObject in listUiSheetProperties)
                {
                    // found starts true and turns false only when a stored entry with the same
                    // type and Rectangle has maps that compareObjects reports unchanged. A
                    // captured object with no such match counts as new or changed and makes the
                    // method return true. Example: a chart moved to a new Rectangle matches no
                    // stored entry, so it is reported as a change.
                    bool found = true;
                    foreach(UiRange uiChartAndImage in listUiCharts)
                    {
                        if(currUiSheetObject.type == uiChartAndImage.type && currUiSheetObject.Rectangle == uiChartAndImage.Rectangle)
                        {
                            if(!compareObjects(currUiSheetObject.maps.Clone(), uiChartAndImage.maps))
                            {
                                found = false; //If object did not change
                                break;
                            }
                        }
                    }
                    if (found == true)
                    {
                        return found;//if any new object is added
                    }
                }

                
            }
            catch(Exception excp)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first key present in both dictionaries whose values differ. The
        /// "type" key and keys missing from either side are ignored.
        /// </summary>
        private static bool compareObjects(Dictionary<string, object> currObj, Dictionary<string,object> prevObj)
        {
           
            foreach(string key in currObj.Keys)
            {
                if (prevObj.ContainsKey(key))
                {
                    if (key != "type")
                    {
                        object currVal = currObj[key];
                        // The stored value is converted to the current value's runtime type before
                        // Equals. Example: a stored long 12 becomes int 12 when the current value
                        // is int 12, so the two compare equal.
                        object prevVal = Convert.ChangeType(prevObj[key], currVal.GetType());
                        

                        if (!currVal.Equals(prevVal))
                        {
                            // When Equals still fails, for example for objects without value
                            // equality, both values are serialized to JSON. Only differing JSON
                            // counts as a change.
                            string currJsonVal = JsonConvert.SerializeObject(currVal);
                            string prevJsonVal = JsonConvert.SerializeObject(prevVal);
                            if (currJsonVal != prevJsonVal)
                            {
                                return true;
                            }
                        }
                    }
                }           
            }
            // Reached when no shared key changed, which includes an empty currObj.
            return false;
        }
    }
}
