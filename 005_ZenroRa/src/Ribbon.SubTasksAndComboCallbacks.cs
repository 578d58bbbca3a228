/*
 * Connects Excel ribbon commands to the add-in's workflows: data source maps, source models, adhoc
 * views, formatted reports, model setup and admin grids, plus the adhoc option dropdowns and combo
 * box. Every workflow reads and replaces state held in the static NeonGlobals object: the current
 * menu and submenu, the current model, view and report, and each area's UI object with its
 * matching Excel ranges. Server-backed handlers follow one round trip. They read the grid from the
 * sheet, copy it into the UI object and send that to the server. The reply replaces the UI object,
 * and the Excel ranges rebuilt from it are written back to the sheet. Ribbon callbacks wrap an Ex
 * method and show any exception to the user.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using ZenroRa.UiApi;
using RestSharp;
using NorvoNor;
using Color = System.Drawing.Color;
using Font = Microsoft.Office.Interop.Excel.Font;
using Range = Microsoft.Office.Interop.Excel.Range;
using ReportObject = NorvoNor.UiApi.ReportObject;
using StackFrame = System.Diagnostics.StackFrame;
using Task = System.Threading.Tasks.Task;
using NorvoNor.UiApi;
using ModelSetupDesign = ZenroRa.UiApi.ModelSetupDesign;

namespace ZenroRa
{
  public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility	
  {
    #region Data Source Map

    /// <summary>
    /// Runs the shared round trip against the delete endpoint. The UI object is refreshed from the
    /// sheet before the call so the server receives the user's current grid. The Excel ranges are
    /// rebuilt from the reply, so the sheet shows what the server returned rather than what was
    /// sent.
    /// </summary>
    public static void DeleteDataSourceMap()
    {
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.DeleteDataSourceMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    /// <summary>
    /// Same round trip as DeleteDataSourceMap, sent to the save endpoint.
    /// </summary>
    public static void SaveDataSourceMap()
    {
      // Unlike the delete and create handlers, this call passes true as the second argument of
      // getGridRange.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges, true);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.SaveDataSourceMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    /// <summary>
    /// Same round trip as the other map handlers, sent to the create-model endpoint; the returned
    /// worksheet object becomes the new global.
    /// </summary>
    public static void CreateSourceMapModel()
    {
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.CreateModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    #endregion Data Source Map

    #region Data Source Model

    /// <summary>
    /// Runs the round trip on the model globals rather than the worksheet globals.
    /// </summary>
    public static void ClearSourceModel()
    {
      RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
      NeonGlobals.modelObject = DataSourceModelAPI.ClearDataSourceModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
      NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
      // Runs only after the cleared model has been written to the sheet; no other round-trip
      // handler here calls RefreshModels.
      RefreshModels();
    }

    #endregion Data Source Model

    #region Sub Tasks

    /// <summary>
    /// Prepares adhoc state before another subtask takes over. It leaves view-properties mode and
    /// can first move a multi-sheet adhoc onto the default adhoc sheet. If a run-adhoc view is
    /// live, it saves that view. When the caller's context is not already active it switches back
    /// to the run-adhoc subtask. The backup taken here is what RunAdhocSubTask restores later.
    /// </summary>
    private static void RestoreAdhocContext(string sAdhocDependentContext, bool bMoveMultiSheetAdhoc2DefaultSheet)
    {
      GetOutOfViewPropertiesModeAndDeletePropertiesSheet();
      // The move sets currentSubMenuSelection to the run-adhoc id, so the backup condition below
      // can then be true even if it was not on entry.
      if (bMoveMultiSheetAdhoc2DefaultSheet)
        MoveMultiSheetAdhoc2DefaultSheet();
      if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView && !NeonGlobals.IsViewDesignerMode && NeonGlobals.analysisObject.NotNull())
      {
        // The clone is stamped with the current model and view name; RunAdhocSubTask restores it
        // only when both still match.
        NeonGlobals.analysisObjectBackup = NeonGlobals.analysisObject.Clone();
        NeonGlobals.analysisObjectBackup.model = NeonGlobals.currentModel;
        // An empty string stands in for "no view", which is the same value RunAdhocSubTask
        // compares against.
        NeonGlobals.analysisObjectBackup.view = NeonGlobals.currentView.IsNull() ? "" : NeonGlobals.currentView.name;
      }
      // For example, DesignView passes the design-view id, so a user already in design view is not
      // pulled back into a run-adhoc refresh.
      if (NeonGlobals.currentSubMenuSelection != RibbonIdRunAdhocView && NeonGlobals.currentSubMenuSelection != sAdhocDependentContext)
        RunAdhocSubTask();
    }

    /// <summary>
    /// Acts only when the active sheet holds adhoc content and its sheet id is 0, and only when
    /// that content carries view content with UI ranges. It then rebuilds the adhoc grid on the
    /// dedicated adhoc sheet from those ranges, and sets the current view and submenu to match.
    /// </summary>
    private static void MoveMultiSheetAdhoc2DefaultSheet()
    {
      if (GetNeonSheetContentType() == WorksheetContentTypes.Adhoc && GetNeonSheetId() == 0)
      {
        var wc = GetNeonSheetContent();
        if (wc.NotNull() && wc.m_eType == WorksheetContentTypes.Adhoc)
        {
          var ac = wc.GetViewContent();
          if (ac.NotNull() && ac.m_oUIRanges.NotNull())
          {
            // The adhoc sheet is activated first, so the submenu change, view change and grid
            // population below run with it as the active sheet.
            ActivateSheetAndRestoreContext(getWorkSheet(NeonSheetIDs.SheetIdAdhoc));
            NeonGlobals.currentSubMenuSelection = RibbonIdRunAdhocView;
            NeonGlobals.ChangeCurrentView(ac.m_sId, ac.m_sViewName, ac.m_sModelName, false, ac.m_bEsmView);
            // The global receives a clone rather than the object stored in the sheet content.
            NeonGlobals.analysisObject = ac.m_oUIRanges.Clone();
            NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
            RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false);
          }
        }
      }
    }

    #endregion Sub Tasks

    #region Design View

    /// <summary>
    /// Switches to adhoc view design. It saves any pending sheet change and restores the adhoc
    /// context, moving a multi-sheet adhoc to the default sheet. Then it clears the view-properties
    /// design object and marks design as the current submenu. The designer reuses the current adhoc
    /// grid, and the ribbon controls are invalidated so Office re-queries their state.
    /// </summary>
    public static void DesignView()
    {
      ProcessSheetChangedStateOnAdhocAction(NeonGlobals.analysisObject);
      RestoreAdhocContext(RibbonIdDesignAdhocView, true);
      NeonGlobals.viewPropertiesDesignObject = null;
      NeonGlobals.currentSubMenuSelection = RibbonIdDesignAdhocView;
      NeonGlobals.interactiveAnalysisSubMenu = RibbonIdDesignAdhocView;
      ReportObject v = NeonGlobals.currentView;
      string sId = v.id;
      string sViewName = v.name;
      // A default or new view has no saved identity to design against, so its id and name are
      // blanked. The model and the ESM flag are kept.
      if (v.IsDefault() || v.IsNew())
      {
        sId = "";
        sViewName = "";
      }
      NeonGlobals.ChangeCurrentView(sId, sViewName, NeonGlobals.currentModel, true, v.IsEsmView());
      RefreshViewDesign(RefreshDesignViewModes.ReuseCurrentAdhocGrid, true);
      invalidateControls();
    }

    #endregion Design View

    #region Design Report

    /// <summary>
    /// Builds a formatted report design from the adhoc grid on the active sheet. It stops if, after
    /// the adhoc context is restored, the active sheet is not adhoc content. The adhoc display and
    /// comment options are carried into the new design. The adhoc data is then captured into the
    /// report sheet, which ends up active with its columns autofit.
    /// </summary>
    private static void DesignReportFromAdhocGrid()
    {
      WarnOnReportDesignChange();
      RestoreAdhocContext(RibbonIdRunAdhocReport, false);
      if (GetNeonSheetContentType() != WorksheetContentTypes.Adhoc)
        return;
      Microsoft.Office.Interop.Excel.Worksheet wsAdhoc = NeonGlobals.excelApplication.ActiveSheet;
      // Both options fall back to an empty string when there is no analysis object or it has no
      // options, so DesignReportSubTask always receives non-null strings.
      string sAdhocDisplayOption = NeonGlobals.analysisObject.IsNull() || NeonGlobals.analysisObject.options.IsNull() ? "" : NeonGlobals.analysisObject.options.GetOption<string>("display", "");
      string sEnableComments = NeonGlobals.analysisObject.IsNull() || NeonGlobals.analysisObject.options.IsNull() ? "" : NeonGlobals.analysisObject.options.GetOption<string>("enableComments", "");
      DesignReportSubTask(true, sAdhocDisplayOption, sEnableComments);
      // The adhoc sheet is made active again, because DesignReportSubTask may have switched
      // sheets, before CaptureAdhocData is given the report sheet.
      ActivateSheetAndRestoreContext(wsAdhoc);
      Microsoft.Office.Interop.Excel.Worksheet wsReport = getWorkSheet(NeonSheetIDs.SheetIdReport);
      CaptureAdhocData(wsReport, false);
      ActivateSheetAndRestoreContext(wsReport);
      wsReport.Columns.AutoFit();
    }

    /// <summary>
    /// Opens the formatted report designer. With bClearDesign set, it always starts an empty
    /// design. Otherwise it keeps the current report, or the report stored in a report-design
    /// sheet. It only redraws the design when the sheet does not already show that report by name.
    /// </summary>
    private static void DesignReportSubTask(bool bClearDesign, string sDisplayOption = "", string sEnableComments = "")
    {
      ProcessSheetChangedStateOnFormattedReportAction();
      // A current report that is the selection entry is not a real report, so it forces the
      // clearing path.
      if (NeonGlobals.currentReport.NotNull() && NeonGlobals.currentReport.IsSelect())
        bClearDesign = true;
      if (bClearDesign)
      {
        NeonGlobals.currentMenuSelection = RibbonIdFormattedReport;
        NeonGlobals.currentSubMenuSelection = RibbonIdDesignFormattedReport;
        SetActiveWorksheet();
        NeonGlobals.ChangeCurrentReport("", "", false);
        RefreshReportDesign(true, sDisplayOption, sEnableComments);
      }
      else
      {
        string sReport = "";
        if (NeonGlobals.currentReport.NotNull() && !NeonGlobals.currentReport.IsSelect())
        {
          sReport = NeonGlobals.currentReport.id;
          WarnOnReportDesignChange(sReport);
        }
        NeonGlobals.currentSubMenuSelection = RibbonIdDesignFormattedReport;
        NeonGlobals.formattedReportSubMenu = RibbonIdDesignFormattedReport;
        SetActiveWorksheet();
        var wc = GetNeonSheetContent();
        // With no current report, the id recorded in the sheet's report-design content is used
        // instead.
        if (string.IsNullOrEmpty(sReport) && wc.NotNull() && wc.m_eType == WorksheetContentTypes.FormattedReportDesign)
          sReport = wc.GetReportingContent().m_sReportId;
        NeonGlobals.ChangeCurrentReport(sReport, "", false);
        // For example, a design sheet already holding report "Q1" while the current report is "Q1"
        // is left untouched. A different name, another content type or no content triggers a
        // refresh.
        if (wc.IsNull() || wc.m_eType != WorksheetContentTypes.FormattedReportDesign || wc.GetReportingContent().m_sReportName != NeonGlobals.currentReport.name)
          RefreshReportDesign(true, sDisplayOption, sEnableComments);
      }
      invalidateControls();
    }

    /// <summary>
    /// Switches to running formatted reports and either starts a new run or reactivates an existing
    /// one.
    /// </summary>
    public static void RunReportSubTask()
    {
      ProcessSheetChangedStateOnFormattedReportAction();
      NeonGlobals.currentSubMenuSelection = RibbonIdRunFormattedReport;
      NeonGlobals.formattedReportSubMenu = RibbonIdRunFormattedReport;
      SetActiveWorksheet();
      // On the report sheet, report-design properties mode is exited before the sheet content is
      // inspected.
      if (GetNeonSheetId() == NeonSheetIDs.SheetIdReport)
        GetOutOfReportDesignPropertiesModeAndDeletePropertiesSheet();
      var wc = GetNeonSheetContent();
      // A sheet that already shows a formatted report (a run or the report selection) is just
      // reactivated. Any other sheet clears the current report and starts a new run.
      if (wc.IsNull() || wc.m_eType != WorksheetContentTypes.FormattedReport)
      {
        NeonGlobals.ChangeCurrentReport("", "", false);
        RunFormattedReport(false);
      }
      else
      {
        ThisAddIn.OnNeonSheetActivate(false);
      }
    }

    #endregion Design Report

    #region Design Model

    #region Default Calculation

    /// <summary>
    /// Switches to the model calculation subtask. It always fetches the calculation request from
    /// the server and writes it to the sheet, and the consistency check's result is not used here.
    /// </summary>
    public static void OpenDefaultCalculation()
    {
      NeonGlobals.currentSubMenuSelection = RibbonIdDesignModelCalculation;
      NeonGlobals.designModelSubMenu = RibbonIdDesignModelCalculation;
      IsSheetContentConsistentWithSubtask();
      NeonGlobals.modelObject = ModelCalculationDesigner.GetModelCalculationRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
    }

    #endregion Default Calculation

    #endregion Design Model

    #region Interactive Analysis

    /// <summary>
    /// Switches to running adhoc views. bChange is true when either the current submenu or the
    /// remembered interactive-analysis submenu was something else.
    /// </summary>
    public static void RunAdhocSubTask()
    {
      bool bChange = NeonGlobals.currentSubMenuSelection != RibbonIdRunAdhocView || NeonGlobals.interactiveAnalysisSubMenu != RibbonIdRunAdhocView;
      NeonGlobals.currentSubMenuSelection = RibbonIdRunAdhocView;
      NeonGlobals.interactiveAnalysisSubMenu = RibbonIdRunAdhocView;
      SetActiveWorksheet();

      // A regular sheet, not connected to a Neon sheet, resets model and view to empty and loads
      // the default view from scratch.
      if (GetNeonSheetId() == NeonSheetIDs.SheetIdRegularExcel)
      {
        NeonGlobals.ChangeCurrentView("", "", "", false, false);
        GetDefaultView(true);
      }
      else
      {
        GetOutOfViewPropertiesModeAndDeletePropertiesSheet();
        // Model and view are recorded before RefreshModels, which may replace them, so any change
        // can be detected afterwards.
        string sModel = NeonGlobals.currentModel;
        string sView = NeonGlobals.currentView.IsNull() ? "" : NeonGlobals.currentView.name;
        RefreshModels(sModel);
        string sCurrentModel = NeonGlobals.currentModel;
        string sCurrentView = NeonGlobals.currentView.IsNull() ? "" : NeonGlobals.currentView.name;
        // Nothing is reloaded when the subtask was already active and neither model nor view
        // changed.
        if (bChange || sCurrentModel != sModel || sCurrentView != sView)
        {
          // The backup saved by RestoreAdhocContext is restored, then refreshed, only for the same
          // model and view name. For example, a backup taken on model "A" with view "V1" is
          // ignored after switching to view "V2", and the default view loads instead.
          if (NeonGlobals.analysisObjectBackup.NotNull() && NeonGlobals.analysisObjectBackup.model == NeonGlobals.currentModel && NeonGlobals.currentView.NotNull() &&
              NeonGlobals.analysisObjectBackup.view == NeonGlobals.currentView.name)
          {
            NeonGlobals.analysisObject = NeonGlobals.analysisObjectBackup.Clone();
            NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
            RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false);
            AdhocRefresh();
          }
          else
            GetDefaultView(false);
        }
      }
    }

    #endregion Interactive Analysis

    #region Admin

    /// <summary>
    /// Replaces the admin object with the server's reply and redraws the admin grid from it.
    /// </summary>
    public static void RefreshCPMFormula()
    {
      NeonGlobals.adminObject = UserManager.RefreshCPMFormula(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }

    /// <summary>
    /// Same flow as RefreshCPMFormula, against the settings request.
    /// </summary>
    public static void RefreshCPMSettings()
    {
      NeonGlobals.adminObject = UserManager.RefreshCPMSettings(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }
    #endregion Admin

    #region Commands - Design

    /// <summary>
    /// Switches to model setup. Without bForceRefresh it returns early when the sheet content
    /// already matches the subtask. With bForceRefresh the check still runs, but the setup request
    /// is always fetched and written.
    /// </summary>
    private static void DesignModelSetup(bool bForceRefresh = false)
    {
      NeonGlobals.currentSubMenuSelection = RibbonIdDesignModelSetup;
      NeonGlobals.designModelSubMenu = RibbonIdDesignModelSetup;
      if (bForceRefresh)
        IsSheetContentConsistentWithSubtask();
      else if (IsSheetContentConsistentWithSubtask())
        return;
      NeonGlobals.modelObject = ModelSetupDesign.GetModelSetupRequest(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
    }

    #endregion Commands - Design

    #region Commands - Ribbon Adhoc Option Tab

    /// <summary>
    /// Ribbon dropdown callback. Any exception is shown to the user instead of propagating back to
    /// Office.
    /// </summary>
    public void OnDropdownAction(Microsoft.Office.Core.IRibbonControl control, string selectedID, int selectedIndex)
    {
      try
      {
        OnDropdownActionEx(selectedID);
      }
      catch (Exception ex)
      {
        UserNotification.ShowMessage(ex);
      }
    }

    /// <summary>
    /// Does nothing while Check4EditMode returns true. Otherwise, with redraws and events paused
    /// for the duration, it routes each dropdown item to the handler of its matching toggle, so
    /// both controls share one code path. Unknown ids fall through with no action.
    /// </summary>
    public void OnDropdownActionEx(string sControlID)
    {
      if(Check4EditMode())
        return;

      using (new PauseExcelWindowRedrawsAndEvents(false, true))
      {
        string sMessage = "";
        switch (sControlID)
        {
          case RibbonIdAdhocOptionDisplayCode:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionDisplayCodeToggle);
            break;
          case RibbonIdAdhocOptionDisplayLabel:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionDisplayLabelToggle);
            break;
          case RibbonIdAdhocOptionSuppressRowsNone:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressRowsNoneToggle);
            break;
          case RibbonIdAdhocOptionSuppressRowsZeros:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressRowsZerosToggle);
            break;
          case RibbonIdAdhocOptionSuppressRowsBlanks:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressRowsBlanksToggle);
            break;
          case RibbonIdAdhocOptionSuppressRowsBoth:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressRowsBothToggle);
            break;
          case RibbonIdAdhocOptionSuppressColsNone:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressColsNoneToggle);
            break;
          case RibbonIdAdhocOptionSuppressColsZeros:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressColsZerosToggle);
            break;
          case RibbonIdAdhocOptionSuppressColsBlanks:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressColsBlanksToggle);
            break;
          case RibbonIdAdhocOptionSuppressColsBoth:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionSuppressColsBothToggle);
            break;
          case RibbonIdAdhocOptionIndentOff:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionIndentOffToggle);
            break;
          case RibbonIdAdhocOptionIndentOn:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionIndentOnToggle);
            break;
          case RibbonIdAdhocOptionNumberFormatCurrency:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionNumberFormatCurrencyToggle);
            break;
          case RibbonIdAdhocOptionNumberFormatNumeric:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionNumberFormatNumericToggle);
            break;
          case RibbonIdAdhocOptionNumberFormatPercentage:
            OnSubMenuToggleActionEx(RibbonIdAdhocOptionNumberFormatPercentageToggle);
            break;
        }
        UserNotification.ShowNonModalMessage(sMessage, 4000);
      }
    }

    /// <summary>
    /// Ribbon combo box callback that passes the control id and typed text on, reporting exceptions
    /// to the user.
    /// </summary>
    public void OnComboChange(Microsoft.Office.Core.IRibbonControl control, string text)
    {
      try
      {
        OnComboChangeEx(control.Id, text);
      }
      catch (Exception ex)
      {
        UserNotification.ShowMessage(ex);
      }
    }

    /// <summary>
    /// Handles the column-width combo box. The localized Autofit label, compared
    /// case-insensitively, maps to -1. Any other text must parse as an integer that is neither 0
    /// nor below -1. For example, "25" stores "25" and "-1" stores autofit, while "0" or "abc"
    /// shows a warning and leaves the option and grid unchanged.
    /// </summary>
    private void OnComboChangeEx(string controlId, string text)
    {
      if(Check4EditMode())
        return;
      using (new PauseExcelWindowRedrawsAndEvents(false, true))
      {
        string sMessage = "";
        switch (controlId)
        {
          case RibbonIdAdhocOptionColumnWidth:
            int iWidth = -1;
            if (string.Compare(text, Properties.Resources.Ribbon_GetLabelEx_AdhocOptionColumnWidthAutofit, true) == 0)
              iWidth = -1;
            else if (!int.TryParse(text, out iWidth) || iWidth == 0 || iWidth < -1)
            {
              UserNotification.ShowMessage("Please enter a valid Column Width value or choose Autofit", (IWin32Window)null, true);
              break;
            }
            // The validated width is stored as a string in the adhoc ranges' display options, and
            // the adhoc refresh then applies it.
            RangeProcessorUi.SetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.width, iWidth.ToString());
            AdhocRefresh();
            break;
        }
        UserNotification.ShowNonModalMessage(sMessage, 4000);
      }
    }

    /// <summary>
    /// Ribbon getSelectedItemID callback; it shows the exception message and returns an empty id if
    /// lookup fails.
    /// </summary>
    public string GetSelectedItemId(Microsoft.Office.Core.IRibbonControl control)
    {
      try
      {
        return GetSelectedItemIdEx(control.Id);
      }
      catch (Exception ex)
      {
        UserNotification.ShowMessage(ex.Message);
      }
      return "";
    }

    /// <summary>
    /// Maps each stored adhoc display option code to the dropdown item id Office should show as
    /// selected. Missing options take the defaults passed here: code display, no row or column
    /// suppression, indent off, and numeric format. A stored value outside each listed set yields
    /// an empty id.
    /// </summary>
    private static string GetSelectedItemIdEx(string controlId)
    {
      string sResult = "";
      switch (controlId)
      {
        case RibbonIdAdhocOptionDisplay:
          switch (RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.displayOption, "1"))
          {
            case "1":
              sResult = RibbonIdAdhocOptionDisplayCode;
              break;
            case "2":
              sResult = RibbonIdAdhocOptionDisplayLabel;
              break;
          }
          break;
        case RibbonIdAdhocOptionSuppressRows:
          switch (RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.suppressRows, "1"))
          {
            case "1":
              sResult = RibbonIdAdhocOptionSuppressRowsNone;
              break;
            case "2":
              sResult = RibbonIdAdhocOptionSuppressRowsZeros;
              break;
            case "3":
              sResult = RibbonIdAdhocOptionSuppressRowsBlanks;
              break;
            case "4":
              sResult = RibbonIdAdhocOptionSuppressRowsBoth;
              break;
          }
          break;
        case RibbonIdAdhocOptionSuppressCols:
          switch (RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.suppressColumns, "1"))
          {
            case "1":
              sResult = RibbonIdAdhocOptionSuppressColsNone;
              break;
            case "2":
              sResult = RibbonIdAdhocOptionSuppressColsZeros;
              break;
            case "3":
              sResult = RibbonIdAdhocOptionSuppressColsBlanks;
              break;
            case "4":
              sResult = RibbonIdAdhocOptionSuppressColsBoth;
              break;
          }
          break;
        case RibbonIdAdhocOptionIndent:
          switch (RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.indent, "False"))
          {
            case "False":
              sResult = RibbonIdAdhocOptionIndentOff;
              break;
            case "True":
              sResult = RibbonIdAdhocOptionIndentOn;
              break;
          }
          break;
        case RibbonIdAdhocOptionNumberFormat:
          // Format codes are 1 currency, 2 percentage and 3 numeric, which is not the order the
          // dropdown cases are listed in OnDropdownActionEx.
          switch (RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.format, "3"))
          {
            case "1":
              sResult = RibbonIdAdhocOptionNumberFormatCurrency;
              break;
            case "2":
              sResult = RibbonIdAdhocOptionNumberFormatPercentage;
              break;
            case "3":
              sResult = RibbonIdAdhocOptionNumberFormatNumeric;
              break;
          }
          break;
      }
      return sResult;
    }

    /// <summary>
    /// Ribbon getText callback for the column-width combo box. It mirrors OnComboChangeEx: a
    /// missing or -1 width shows the Autofit label, and any other stored width is shown as stored.
    /// Other controls and exceptions yield an empty string.
    /// </summary>
    public string GetComboText(Microsoft.Office.Core.IRibbonControl control)
    {
      string sResult = "";
      try
      {
        string controlId = control.Id;
        if (controlId == RibbonIdAdhocOptionColumnWidth)
        {
          string sWidth = RangeProcessorUi.GetAdhocDisplayOptions(NeonGlobals.analysisExcelRanges, RangeProcessorUi.AdhocDisplayOptions.width, "-1");
          if (sWidth == "-1")
            sResult = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionColumnWidthAutofit;
          else
            sResult = sWidth;
        }
      }
      catch (Exception ex)
      {
        UserNotification.ShowMessage(ex.Message);
      }
      return sResult;
    }

    /// <summary>
    /// Ribbon button callback that forwards the control id to OnButtonActionEx and shows any
    /// exception to the user.
    /// </summary>
    public void OnButtonAction(Microsoft.Office.Core.IRibbonControl control)
    {
      try
      {
        OnButtonActionEx(control.Id);
      }
      catch (Exception ex)
      {
        UserNotification.ShowMessage(ex);
      }
    }

    #endregion Commands - Ribbon Adhoc Option Tab
  }
}
