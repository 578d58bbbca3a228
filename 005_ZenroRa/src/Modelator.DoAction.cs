/*
 * Translates a named UI action from a test step into work on the add-in, mostly by mapping it to a
 * ribbon button command that is pressed once at the end. The three string arguments play different
 * roles: the action picks the case, the model names a server model, and the object name carries
 * either a plain name or a JSON payload that some cases parse for cell positions, breakback
 * settings or login data. Several cases read NeonGlobals.currentSubMenuSelection, so the result of
 * one action depends on which sub-menu earlier steps left open. Some cases update workingWorksheet
 * so later steps act on the sheet Excel now shows.
 */
namespace ZenroRa
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Excel = Microsoft.Office.Interop.Excel;
    using Office = Microsoft.Office.Core;

    using System.Runtime.CompilerServices;
    using Newtonsoft.Json;
    using RestSharp;
    using System.Diagnostics.Eventing.Reader;
    using ZenroRa.UI.Breakback;
    using Newtonsoft.Json.Linq;
    using ZenroRa.UiApi;
    using ZenroRa.ReportDesignApi;
    using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;

    public partial class Modelator : IModelator
    {
        /// <summary>
        /// Any exception, including the ones thrown on purpose below, is passed as a message to the
        /// error suppressor instead of reaching the caller, so a failing step is recorded and the
        /// run goes on.
        /// </summary>
        private void doAction(string action, string objectModel, string objectName)
        {
            try
            {
                // Lowercasing lets callers write "Refresh" or "REFRESH" and still match the
                // lowercase case labels.
                action = action.ToLower();
                // Cases that only set this and break reach the single OnButtonActionEx call after
                // the switch; cases that set nothing and break still reach that call, with this
                // value left empty.
                string btnAction = "";

                switch (action)
                {
                    case "refresh":
                        btnAction = "PressRefresh"; break;
                    case "save":
                        btnAction = "PressSave";
                        // Saving from the SourceDataLoad sub-menu uses a different button command;
                        // the break after the if runs in both branches.
                        if (NeonGlobals.currentSubMenuSelection == "SourceDataLoad") btnAction = "PressSaveSplitMain"; break;
                    case "delete":
                        btnAction = "PressDelete"; break;
                    case "generate":
                        btnAction = "PressCreateModel"; break;
                    case "clear":
                        btnAction = "PressDeleteModel"; break;
                    case "run":
                        btnAction = "PressRun"; break;
                    case "lock":
                    case "unlock":
                        // Lock and unlock press the same toggle, so the action name does not
                        // choose a direction; the outcome depends on the current toggle state.
                        Ribbon.OnRibbonItemToggleActionEx("PressModelLockUnlock"); return;
                    case "drag drop":
                        if (!string.IsNullOrWhiteSpace(objectName))
                        {
                            // The object name is JSON here, for example
                            // {"sourceRow":2,"sourceCol":3,"targetRow":5,"targetCol":1}, which
                            // would pivot the header at row 2, column 3 to row 5, column 1.
                            dynamic dataToDrop = Newtonsoft.Json.JsonConvert.DeserializeObject(objectName);

                            // The pivot runs only when all four positions are present; otherwise
                            // the step does nothing and still returns without a button press.
                            if (dataToDrop.sourceRow != null && dataToDrop.sourceCol != null && dataToDrop.targetRow != null && dataToDrop.targetCol != null)
                            {
                                DragdropWnd.DoPivot((int)dataToDrop.sourceRow.Value, (int)dataToDrop.sourceCol.Value, (int)dataToDrop.targetRow.Value, (int)dataToDrop.targetCol.Value);
                            }
                        }
                        return;
                    case "zoom in next":
                    case "zoom in leaf":
                    case "zoom in all":
                    case "zoom out":
                    case "keep only":
                    case "remove only":
                        // The cells named in the JSON are selected first, because the zoom, keep
                        // and remove commands act on the current selection.
                        selectCellsFromJsonObject(objectName);
                        switch (action)
                        {
                            case "zoom in next": btnAction = "PressZoomIn"; break;
                            case "zoom in leaf": btnAction = "PressZoomIn2Leaf"; break;
                            case "zoom in all": btnAction = "PressZoomInAll"; break;
                            case "zoom out": btnAction = "PressZoomOut"; break;
                            case "keep only": btnAction = "PressKeepOnly"; break;
                            case "remove only": btnAction = "PressRemoveOnly"; break;
                        }
                        break;
                    case "pivot":
                        btnAction = "PressPivot"; break;
                    case "capture data":
                        btnAction = "PressLabelAsComments"; break;
                    case "open design":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "DesignAdhocView":
                                // Views are reloaded from the server for the given model before
                                // the lookup, so a view created by an earlier step can be found.
                                NeonGlobals.currentViews = AdhocAnalysisApi.GetViews(NeonGlobals.serverUrl, NeonGlobals.authToken, objectModel, true);
                                // A missing view raises an exception that the catch below turns
                                // into a recorded error.
                                if (NeonGlobals.GetViewIndex("", objectName) < 0) { throw new Exception(string.Format("View: {0} not found.", objectName)); }
                                else { NeonGlobals.ChangeCurrentView(null, objectName, objectModel); Ribbon.GetDefaultView(true); } return;
                            case "DesignFormattedReport":
                                // Unlike views, reports are not reloaded first; the lookup uses
                                // whatever report list is already held in NeonGlobals.
                                if (NeonGlobals.GetReportIndex("", objectName) < 0) { throw new Exception(string.Format("Report: {0} not found", objectName)); }
                                else { NeonGlobals.ChangeCurrentReport(null, objectName); Ribbon.RefreshReportDesign(true); } return;
                            default: break;
                        }
                        break;
                    case "properties":
                        Ribbon.OnSubMenuToggleActionEx("DesignReportProperties");
                        // The properties sub-menu can change the active sheet, so the working
                        // sheet is taken from Excel again.
                        workingWorksheet = workingWorkbook.ActiveSheet;
                        break;
                    case "save design":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "DesignAdhocView":
                                // An empty object name saves under the current view's name; any
                                // other value saves the design under that new name.
                                if (objectName.Equals("")) { Ribbon.SaveViewDesign(NeonGlobals.currentView.name, ""); }
                                else { Ribbon.OnViewDesignNameSave("", "", "", objectName); }
                                workingWorksheet = workingWorkbook.ActiveSheet;
                                return;
                            case "DesignFormattedReport":
                                // The same rule applies to reports: empty keeps the current id and
                                // name, otherwise the object name becomes the new name.
                                if (objectName.Equals("")) { Ribbon.SaveFormattedReport(NeonGlobals.currentReport.id, NeonGlobals.currentReport.name, ""); }
                                else { Ribbon.OnReportDesignNameSave("", "", "", objectName); }
                                return;
                            default: break;
                        }
                        break;
                    case "delete design":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            // Deletion targets whatever view or report is current; the object name
                            // is not used.
                            case "DesignAdhocView": Ribbon.DeleteView(); return;
                            case "DesignFormattedReport": Ribbon.DeleteFormattedReport(); return;
                            default: break;
                        }
                        break;
                    case "open run":
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            // Opening in run mode makes the named view or report current and then
                            // loads or runs it, without the existence check used in design mode.
                            case "RunAdhocView": NeonGlobals.ChangeCurrentView(null, objectName, objectModel); Ribbon.GetDefaultView(true); return;
                            case "RunFormattedReport": NeonGlobals.ChangeCurrentReport(null, objectName); Ribbon.RunSelectedReport(false); return;
                            default: break;
                        }
                        break;
                    case "convert to ebr":
                        // Which conversion command applies depends on the open sub-menu; in any
                        // other sub-menu no command is chosen.
                        switch (NeonGlobals.currentSubMenuSelection)
                        {
                            case "RunAdhocView": btnAction = "PressLabelAsFormulas"; break;
                            case "RunFormattedReport":
                            case "DesignFormattedReport": btnAction = "PressConvertReport2ExcelFormulas"; break;
                            default: break;
                        }
                        break;
                    case "refresh data":
                        btnAction = "PressRefreshDropdown";
                        // In formula mode this step returns without pressing the refresh command;
                        // the "refresh data ebr" action below presses it in every mode.
                        if (Ribbon.IsNeonExcelFormulasMode()) return;
                        break;
                    case "drill through":
                        // Drill-through acts on the selected cells, so they are selected before
                        // the button is pressed.
                        selectCellsFromJsonObject(objectName);
                        Ribbon.OnButtonActionEx("PressDrillThrough");
                        // The active sheet is read again after the drill-through command.
                        workingWorksheet = workingWorkbook.ActiveSheet;
                        break;
                    case "refresh drill through":
                        Ribbon.RefreshDrillThrough();
                        break;
                    case "breakback":
                        // The sheet content is read before the payload is checked; the cell
                        // information and names gathered below come from it.
                        WorksheetContent wsContent = Ribbon.GetNeonSheetContent();
                        Dictionary<string, object> cellInfo = new Dictionary<string, object>();
                        Dictionary<string, string> cellInfoNew = new Dictionary<string, string>();
                        Dictionary<string, List<string>> rowAttributes = new Dictionary<string, List<string>>();
                        Dictionary<string, Dictionary<string, string>> colAttributes = new Dictionary<string, Dictionary<string, string>>();

                        string modelName = "";
                        string viewOrReportName = "";
                        string viewOrReportId = "";

                        // These defaults are kept when the sub-menu is neither run case; the
                        // breakback call below still happens then, with empty names and a null
                        // object.
                        bool runCalc = true;
                        bool isWorking = true;

                        if (!string.IsNullOrEmpty(objectName))
                        {
                            // The JSON also names the target cell; selecting it first makes the
                            // Excel selection the cell whose value is broken back.
                            selectCellsFromJsonObject(objectName);

                            Excel.Range activeRange = NeonGlobals.excelApplication.Selection as Excel.Range;

                            dynamic dropInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(objectName);

                            // All four of spread, valueType, value and runCalculation must be
                            // present, for example
                            // {"spread":"…","valueType":"…","value":"100","runCalculation":true};
                            // if any is missing nothing is sent.
                            if (dropInfo.spread != null && dropInfo.valueType != null && dropInfo.value != null && dropInfo.runCalculation != null)
                            {
                                BreakbackManager.Value vType = getValueTypeFromString((string)dropInfo.valueType);
                                BreakbackManager.Spread spread = getSpreadFromString((string)dropInfo.spread);
                                string value = (string)dropInfo.value;
                                // The value string is converted according to the parsed value type
                                // before it is sent.
                                value = convertValueFromValueType(value, vType);

                                runCalc = (bool)dropInfo.runCalculation;

                                if (dropInfo.hold != null)
                                {
                                    // The optional "hold" entry becomes the row attributes, a map
                                    // from a key to a list of strings.
                                    rowAttributes = dropInfo.hold.ToObject<Dictionary<string, List<string>>>();
                                }

                                if(dropInfo.reference != null)
                                {
                                    // The optional "reference" entry becomes the column
                                    // attributes, a map from a key to a map of strings.
                                    colAttributes = dropInfo.reference.ToObject<Dictionary<string, Dictionary<string, string>>>();
                                }

                                UiApi.UiObject currentObject = null;

                                switch (NeonGlobals.currentSubMenuSelection)
                                {
                                    case "RunAdhocView":
                                        ZenroRa.RangeProcessor.Worksheet2ContentBinding.ViewContent viewContent = wsContent.GetViewContent();
                                        // The row and column of the selection's first cell locate
                                        // it inside the view's UI ranges.
                                        cellInfo = ReportDesignMethodApi.GetCellInfo(viewContent.m_sViewName, viewContent.m_oUIRanges, activeRange.Row, activeRange.Column, true);
                                        foreach (string key in cellInfo.Keys)
                                        {
                                            // Every value is turned into its string form because
                                            // the breakback call takes a string-to-string map.
                                            cellInfoNew.Add(key, cellInfo[key].ToString());
                                        }                                        
                                        modelName = viewContent.m_sModelName;
                                        viewOrReportName = viewContent.m_sViewName;
                                        viewOrReportId = viewContent.m_sId;
                                        isWorking = true;
                                        currentObject = viewContent.m_oUIRanges;
                                        break;
                                    case "RunFormattedReport":
                                        ZenroRa.RangeProcessor.Worksheet2ContentBinding.ReportingContent reportContent = wsContent.GetReportingContent();
                                        cellInfo = ReportDesignMethodApi.GetCellInfo(reportContent.m_sReportName, reportContent.m_oUIRanges, activeRange.Row, activeRange.Column, false);
                                        // For reports the cell details sit under a "cell" entry
                                        // and the model name under "model"; a missing "cell" entry
                                        // yields an empty map.
                                        cellInfoNew = cellInfo.GetOption("cell", new JObject()).ToObject<Dictionary<string, string>>();
                                        modelName = cellInfo.GetOption("model", "");
                                        viewOrReportName = reportContent.m_sReportName;
                                        viewOrReportId = reportContent.m_sReportId;
                                        // This flag is true for views and false for reports and is
                                        // passed to the breakback call with the rest.
                                        isWorking = false;
                                        currentObject = reportContent.m_oUIRanges;
                                        break;
                                    default:
                                        break;
                                }

                                // Breakback is called directly rather than through a ribbon
                                // button.
                                BreakbackApi.Breakback(modelName, viewOrReportId, viewOrReportName, isWorking, currentObject, cellInfoNew, spread, vType, value, rowAttributes, colAttributes, runCalc);
                            }                            
                        }                        
                        break;
                        
                    case "refresh data ebr":
                        btnAction = "PressRefreshDropdown";
                        break;
                    case "refresh all data":
                        btnAction = "PressRefreshAll";
                        break;
                    case "new app":
                        btnAction = "PressCreateApp";
                        break;
                    case "save new app":
                        btnAction = "PressSaveApp";
                        break;
                    case "delete app":
                        btnAction = "PressDeleteApp";
                        break;
                    case "confirm delete app":
                        btnAction = "PressConfirmDeleteApp";
                        break;
                    case "timer start":
                        // Reset before Start makes the stopwatch count from zero, so the elapsed
                        // time covers only the steps up to "timer stop".
                        stopwatch.Reset();
                        stopwatch.Start();
                        break;
                    case "timer stop":
                        // Stopping keeps the elapsed time fixed so it can be read after later
                        // steps.
                        stopwatch.Stop();
                        break;
                    case "wait":
                        // The object name is a delay in milliseconds, so "500" pauses this thread
                        // for half a second; text that is not a whole number throws and is
                        // recorded by the catch.
                        Thread.Sleep(int.Parse(objectName));
                        break;
                    case "insert sheet":
                        // The new sheet becomes the working sheet and takes the object name; Excel
                        // rejects a name already in the workbook, and that exception is recorded
                        // by the catch.
                        workingWorksheet = workingWorkbook.Worksheets.Add();
                        workingWorksheet.Name = objectName;
                        break;
                    case "copy sheet":
                        // The source sheet comes from the test-case workbook, and the copy is
                        // placed after the last sheet of the working workbook.
                        var wsFrom = getWorksheetByName(testCaseWorkbook, objectName);
                        wsFrom.Copy(After: workingWorkbook.Worksheets[workingWorkbook.Worksheets.Count]);
                        // The copy becomes the active sheet, which is why the working sheet is
                        // read from ActiveSheet.
                        workingWorksheet = workingWorkbook.ActiveSheet;
                        break;
                    case "login":
                        if (!string.IsNullOrWhiteSpace(objectName))
                        {
                            // Only the fields present in the JSON replace the stored connection
                            // settings; absent ones keep their earlier values before connect is
                            // called.
                            dynamic dataToLogin = Newtonsoft.Json.JsonConvert.DeserializeObject(objectName);
                            if (dataToLogin.api != null) api = (string)dataToLogin.api;
                            if (dataToLogin.username != null) username = (string)dataToLogin.username;
                            if (dataToLogin.password != null) password = (string)dataToLogin.password;
                            if (dataToLogin.application != null) application = (string)dataToLogin.application;
                            connect();
                        }
                        return;
                    default: break;
                }

                // Reached by every case that breaks rather than returns, including ones that set
                // no command.
                Ribbon.OnButtonActionEx(btnAction);
            }
            catch (Exception ex) { NorvoNor.ErrorSuppressor.AddError(ex.Message); }
        }
    }
}
