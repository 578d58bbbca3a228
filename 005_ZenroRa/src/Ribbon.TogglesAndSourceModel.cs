/*
 * Ribbon button handlers for a partial Ribbon class: a model lock toggle, choosing or creating a
 * sheet for the EBR subtask, exporting an adhoc grid to a new sheet or to PowerPoint or Word, and
 * the admin and source-model grid screens. Most admin and source-model handlers follow one round
 * trip. They read the edited grid from the sheet, copy it into the UI object, send that object to
 * a server API with NeonGlobals.serverUrl and authToken, convert the reply back into ranges and
 * repopulate the sheet. That state lives in NeonGlobals as pairs (adminObject/adminExcelRanges,
 * modelObject/modelExcelRanges, worksheetUIObject/worksheetExcelRanges), so a Get or Open call
 * must fill a pair before a Refresh, Save or Delete reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Tools = Microsoft.Office.Tools;
using System.Xml.XPath;
using System.Xml.Xsl;
using NorvoNor;
using NorvoNor.Helpers;
using ZenroRa.UiApi;
using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using ExcelShared.RangeProcessor;
using Newtonsoft.Json;
using ExcelShared;
using NorvoNor.UI.CTP;

namespace ZenroRa
{
  public partial class Ribbon : Office.IRibbonExtensibility
  {
    /// <summary>
    /// Returns without acting while Check4EditMode reports true. Otherwise the toggle runs inside a
    /// scope that pauses redraws and events, and that scope is disposed at the end of the using
    /// block even if the toggle throws. Only the model lock/unlock ID is handled, and any other
    /// control ID does nothing.
    /// </summary>
    internal static void OnRibbonItemToggleActionEx(string sControlID)
    {
      if (Check4EditMode())
      {
        return;
      }

      using (new PauseExcelWindowRedrawsAndEvents())
      {
        switch (sControlID)
        {
          case RibbonIdPressModelLockUnlock:
            ToggleModelLockUnlock();
            break;
        }
      }
    }

    /// <summary>
    /// Flips the task-list pane between shown and hidden, based on its current IsVisible state.
    /// Nothing happens when GetCTP returns null.
    /// </summary>
    private static void ToggleCTP()
    {
      CTPHandler ctpInstance = CTPHandler.GetCTP(CTPHandler.ContentTypes.TASK_LIST);
      if (ctpInstance.NotNull())
      {
        ctpInstance.Show(!ctpInstance.IsVisible());
      }

    }

    /// <summary>
    /// Event fired when the EBR Subtask menu button is pressed
    /// </summary>
    private static void OnEBRSubtask()
    {
      // Returns before touching any sheet when EBR access is Disabled.
      if (NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Disabled)
      {
        return;
      }

        // Sheets are tried in a fixed order: the active sheet if it is blank, then a blank sheet
        // that still holds Neon formulas, then any blank sheet, and last a newly added sheet.
        if (IsBlankSheet(NeonGlobals.excelApplication.ActiveSheet))
        {
            // Current sheet is blank, using it rather than navigating through the other sheets.
            SetEBRTaskSubtask();
            return;

        }

        // Second loop looking for other sheets without Neon content that still contain Neon formulas
        foreach (Excel.Worksheet worksheet in NeonGlobals.excelApplication.ActiveWorkbook.Worksheets)
        {
            // Check if Neon formulas exist around here , if they do navigate otherwise skip to Blank Sheet search.
            if (IsBlankSheet(worksheet) && RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(worksheet))
            {
                // Unlike the other branches, this one only activates the sheet and leaves the menu
                // and submenu selections unchanged.
                ActivateSheetAndRestoreContext(worksheet);
                return;
            }
        }

        // Third loop, looking for other blank sheets
        foreach (Excel.Worksheet worksheet in NeonGlobals.excelApplication.ActiveWorkbook.Worksheets)
        {
            if (IsBlankSheet(worksheet))
            {
                    ActivateSheetAndRestoreContext(worksheet);
                    SetEBRTaskSubtask();
                    return;
            }
        }

        // Worksheets.Add with no arguments inserts the new sheet before the active one.
        ActivateSheetAndRestoreContext(NeonGlobals.excelApplication.ActiveWorkbook.Worksheets.Add());
        SetEBRTaskSubtask();
        return;

    }

    // This will set EBR menu and submenu correctly on the blank sheet NO_CONTENT.
    internal static void SetEBRTaskSubtask()
    {
      // Both globals are set together, so the task and its subtask always name the EBR pair after
      // this call.
      NeonGlobals.currentMenuSelection = RibbonIdEBRTask;
      NeonGlobals.currentSubMenuSelection = RibbonIdEBRSubtask;
    }

    internal static bool IsBlankSheet(Excel.Worksheet oSheet)
    {
      // A sheet counts as blank only when both tests pass. A regular Excel sheet that holds any
      // Neon content type is not blank, and neither is a Neon-identified sheet with no content.
      return GetNeonSheetId(oSheet) == NeonSheetIDs.SheetIdRegularExcel &&
              GetNeonSheetContentType(oSheet) == WorksheetContentTypes.NoNeonContent;
    }

    ///////////////////////////////////////////////////////////////////////////
    // Adhoc ribbon actions

    /// <summary>
    /// Event fired when the DesignViewFromAdhoc menu button is pressed
    /// </summary>
    private static void DesignEBRFromAdhocGrid()
    {
      RestoreAdhocContext(RibbonIdRunAdhocEBR, false); // in case we are not on the adhoc worksheet anymore (cell moved)

      if (GetNeonSheetContentType() != WorksheetContentTypes.Adhoc)
      {
        return; // should never happen
      }

      // Stays empty when the content or its view content is missing, and the empty name is still
      // passed to SetSheetName.
      string sDocumentName = "";

      WorksheetContent content = GetNeonSheetContent();
      if (content.NotNull() &&
          content.m_eType == WorksheetContentTypes.Adhoc &&
          content.GetViewContent().NotNull())
      {
        // For example, model "Sales" and view "Q1" give "Sales Q1". The object casts select the
        // two-argument object overload of string.Format.
        sDocumentName = string.Format("{0} {1}", (object)content.GetViewContent().m_sModelName, (object)content.GetViewContent().m_sViewName); // only used for the source document's name
      }

      // Add the new spotlight worksheet
      Excel.Worksheet wsAdhoc = NeonGlobals.excelApplication.ActiveSheet;
      // Adding a worksheet makes the new sheet active. The adhoc sheet is re-activated on the next
      // line so that it is the active sheet again when CaptureAdhocData fills the template.
      Excel.Worksheet spotlightTemplate = NeonGlobals.excelApplication.ActiveWorkbook.Worksheets.Add(); // Always adding before current sheet
      wsAdhoc.Activate();

      CaptureAdhocData(spotlightTemplate, true);
      Worksheet2ContentBinding.SetSheetName(spotlightTemplate, sDocumentName);

      // The spotlight template is activated only after its data and name are set.
      ActivateSheetAndRestoreContext(spotlightTemplate);
    }

    private static void SendAdhocGridToPPTorWord(bool bPPT)
    {
      RestoreAdhocContext(RibbonIdRunAdhocEBR, false); // in case we are not on the adhoc worksheet anymore (cell moved)

      if (GetNeonSheetContentType() != WorksheetContentTypes.Adhoc)
      {
        return; // should never happen
      }

      // Starts with a default payload. When no adhoc view content is found, m_sName keeps its
      // default value.
      ImportCellsInfo importInfo = new ImportCellsInfo();

      WorksheetContent content = GetNeonSheetContent();
      if (content.NotNull() &&
          content.m_eType == WorksheetContentTypes.Adhoc &&
          content.GetViewContent().NotNull())
      {
        importInfo.m_sName = string.Format("{0} {1}", (object)content.GetViewContent().m_sModelName, (object)content.GetViewContent().m_sViewName); // only used for the source document's name
      }
      // Formulas are taken from the true used range of the active sheet, which RestoreAdhocContext
      // has just made the adhoc sheet.
      CopyFormulasFromAdhoc(ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(NeonGlobals.excelApplication.ActiveSheet), importInfo.m_listFormulas);

      bool bOpenedPPTorWord = false;
      // The result is dynamic, so ImportCells is bound at run time. The PowerPoint and Word
      // objects only need to share that one member name. The out flag reports whether the call
      // opened the application.
      dynamic spotlight = bPPT ? (object)InterprocHelper.GetSpotlightInPPT(out bOpenedPPTorWord) : InterprocHelper.GetSpotlightInWord(out bOpenedPPTorWord);
      // The payload tells the receiving application to use its active document exactly when the
      // helper call opened that application.
      importInfo.m_bUseActiveDocument = bOpenedPPTorWord;
      // The payload is sent as a JSON string rather than as an object.
      spotlight.ImportCells(JsonConvert.SerializeObject(importInfo));
    }      

    /// <summary>
    /// Replaces adminObject and adminExcelRanges with a fresh server result and draws it. Refresh
    /// relies on this pair already being filled.
    /// </summary>
    private static void GetScheduleManagement()
    {
        NeonGlobals.adminObject = ScheduleManagement.Get(NeonGlobals.serverUrl, NeonGlobals.authToken);
        NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }

    private static void RefreshScheduleManagement()
    {
        // The sheet's current grid is read back first, so any edits made on the sheet are included
        // in what the server refresh receives.
        RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
        RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
        NeonGlobals.adminObject = ScheduleManagement.Refresh(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject);
        NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }

    /////////////////////////////////////////////////////////////////////
    // Report Design ribbon actions

    /// <summary>
    /// Turn on or off the report design task subtask's report design properties mode
    /// </summary>
    /// <param name="bActivateReportDesignPropertiesMode">true if properties mode wants to be activated</param>
    public static void ToggleReportDesignProperties(bool bActivateReportDesignPropertiesMode)
    {
      // Getting/Setting in different orders appears to cause weird mode capture
      NeonGlobals.bReportDesignPropertiesMode = bActivateReportDesignPropertiesMode;

      // True when the target sheet already exists, because the lookup with false returns non-null.
      // In that case the refresh at the end is skipped, and only the activation on the next line
      // runs.
      bool bUIChangesCausedByFunctionActivation = false;
      if (NeonGlobals.bReportDesignPropertiesMode)
      {
        bUIChangesCausedByFunctionActivation = (getWorkSheet(NeonSheetIDs.SheetIdReportProperties, false) != null);
        ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(getWorkSheet(NeonSheetIDs.SheetIdReportProperties));
      }
      else
      {
        bUIChangesCausedByFunctionActivation = (getWorkSheet(NeonSheetIDs.SheetIdReport, false) != null);
        ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(getWorkSheet(NeonSheetIDs.SheetIdReport));
      }

      if (!bUIChangesCausedByFunctionActivation)
      {
        // Runs only when the properties or report sheet did not exist before this call.
        RefreshReportDesign(false, "");
      }
    }

    /// <summary>
    /// Centralizing the refresh logic around which dialog is active.
    /// </summary>
    public static void RefreshContentType(WorksheetContentTypes contentType)
    {
      // Blocks any refresh while a cell is in edit mode. Otherwise RefreshAll runs with redraws
      // and events paused.
      if (Check4EditMode())
      {
        return;	// Don't allow a refresh during edit mode.
      }

      using (new PauseExcelWindowRedrawsAndEvents())
      {
        RefreshAll(contentType);
      }
    }

    /// <summary>
    /// Activate or desactivate the view design task subtask's properties
    /// </summary>
    /// <param name="bActivateViewDesignPropertiesMode">true if we dezire an activation, false if deactivation</param>
    public static void ToggleViewDesignProperties(bool bActivateViewDesignPropertiesMode)
    {
      // The mode flag is stored before any sheet lookup, the same order used by
      // ToggleReportDesignProperties.
      NeonGlobals.bViewDesignPropertiesMode = bActivateViewDesignPropertiesMode;

      bool bUIChangesCausedByFunctionActivation = false;
      if (NeonGlobals.bViewDesignPropertiesMode)
      {
        bUIChangesCausedByFunctionActivation = (getWorkSheet(NeonSheetIDs.SheetIdViewProperties, false) != null);
        ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(getWorkSheet(NeonSheetIDs.SheetIdViewProperties));
      }
      else
      {
        bUIChangesCausedByFunctionActivation = (getWorkSheet(NeonSheetIDs.SheetIdAdhoc, false) != null);
        ActivateSheetAndWorkaroundExcel2013VBASheetActivationBug(getWorkSheet(NeonSheetIDs.SheetIdAdhoc));
      }

      if (!bUIChangesCausedByFunctionActivation) // didnt the UI already caused a refresh via one of the article/style worksheets "activate" function ?
      {
        // Rebuilds the view design from the grid already on the adhoc sheet instead of fetching a
        // new one.
        RefreshViewDesign(RefreshDesignViewModes.ReuseCurrentAdhocGrid, false);
      }
    }

    // Helper function used to detect which content is displayed when the admin menu items are activated
    // There is a match between ribbon ID, submenu ID and content ID. Sheet names are detected reliably in spotlight !!
    private static bool IsSheetContentConsistentWithSubtask(bool bRestoreContentIfConsistent = true)
    {
      // Returns true only when the active sheet holds WorksheetUI content, that content and its UI
      // part are non-null, the sheet info is found, and its subtask ID equals
      // currentSubMenuSelection. When bRestoreContentIfConsistent is true, that same case also
      // reloads the sheet's content.
      if (GetNeonSheetContentType() == WorksheetContentTypes.WorksheetUI)
      {
        WorksheetContent content = GetNeonSheetContent();
        if (!content.IsNull())
        {
          WorksheetUIContent worksheetUI = content.GetWorksheetUIContent();
          if (!worksheetUI.IsNull())
          {
            // content types of Worksheet & worksheetUI are not mutually exclusive so further req to check correct subtask.
            NeonSheets.NeonSheetInfo oSheetInfo = oNeonSheets.ById(worksheetUI.m_eWorksheetUI);
            if (!oSheetInfo.IsNull() && oSheetInfo.m_sSubtaskID == NeonGlobals.currentSubMenuSelection)
            {
              if (bRestoreContentIfConsistent)
              {
                ThisAddIn.OnNeonSheetActivate(); // reload content	
              }
              return true; // yes !
            }
          }
        }
      }
      return false; // no !
    }

    /////////////////////////////////////////////////////////////////////
    // Admin task button actions

    private static void AdminTaskRefresh()
    {
      // Unlike Cancel, this does not read the grid first, so edits on the sheet are not sent. The
      // task list is replaced with the server's copy.
      NeonGlobals.adminObject = TaskManagement.GetTasks(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }

    private static void AdminTaskCancel()
    {
      // With no selection, the user sees the given message and an empty list comes back. The
      // cancel round trip still runs with that empty list.
      List<int> listLines = GetSelectedLines(Properties.Resources.TaskCancel_Wrong_Selection);

      RangeProcessorExcel.getGridRange(NeonGlobals.adminExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.adminObject, NeonGlobals.adminExcelRanges);
      NeonGlobals.adminObject = TaskManagement.CancelTask(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.adminObject, listLines);
      NeonGlobals.adminExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.adminObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.adminExcelRanges);
    }

    private static List<int> GetSelectedLines(string sErrorMessage)
    {
      // Each row of the selection contributes its worksheet row number. For example, selecting
      // B3:D5 gives [3, 4, 5], whatever the columns.
      Excel.Range range = GetSelectedRange(false);

      if (range.IsNull())
      {
        UserNotification.ShowMessage(sErrorMessage);
        return new List<int>();
      }

      List<int> listLines = new List<int>();
      foreach (Excel.Range row in range.Rows)
      {
        listLines.Add(row.Row);
      }

      return listLines;
    }

    /////////////////////////////////////////////////////////////////////
    // Admin model button actions

    private static void GetModelValidation()
    {
        // Fills the modelObject/modelExcelRanges pair that RefreshModelValidation reads back.
        NeonGlobals.modelObject = ModelValidationAPI.GetModelValidation(NeonGlobals.serverUrl, NeonGlobals.authToken);
        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
    }

    public static void RefreshModelValidation()
    {
        // Same round trip as the other refreshes, but on the model pair and with two extra false
        // arguments to getGridRange.
        RangeProcessorExcel.getGridRange(NeonGlobals.modelExcelRanges, false, false);
        RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.modelObject, NeonGlobals.modelExcelRanges);
        NeonGlobals.modelObject = ModelValidationAPI.RefreshModelValidation(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.modelObject);
        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
    }

    private static void ModelImportExport()
    {
        // display dialog that is dependent on click source : export or import
        ImportExport dialog = new ImportExport();
        // Modal: the call blocks until the user closes the dialog.
        dialog.ShowDialog();
    }

    public static void RefreshSourceModelSetup()
    {
      // The worksheetUIObject/worksheetExcelRanges pair is shared by source model setup, source
      // data load and data source map. Whichever Get or Open ran last decides what this round trip
      // sends.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceModelAPI.RefreshDataSourceModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void GetSourceModelSetup()
    {
      // Loads the source model into the shared worksheet pair and draws it, replacing whatever
      // screen was loaded there before.
      NeonGlobals.worksheetUIObject = DataSourceModelAPI.GetDataSourceModel(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void DeleteSourceModelSetup()
    {
      // The current grid is read and merged into the UI object before the delete call, so the
      // server receives the sheet as shown. The reply is then drawn in its place.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceModelAPI.DeleteDataSourceModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void SaveSourceModelSetup()
    {
      // Same as the refresh except for the true passed to getGridRange and the save API called.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges, true);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceModelAPI.SaveDataSourceModel(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void RefreshSourceDataLoad()
    {
      // Only this round trip catches exceptions: it logs them as errors and returns normally. If
      // the failure comes after the server call, worksheetUIObject already holds the new result
      // while worksheetExcelRanges still holds the old ranges.
      try
      {
        RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges, false, false, true);
        RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
        NeonGlobals.worksheetUIObject = SourceDataLoadAPI.RefreshSourceDataLoad(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
        NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
      }
      catch (Exception ex)
      {
        Logger.Log(ex.ToString(), LogLevel.Error);
      }
    }

    public static void GetSourceDataLoad()
    {
      // Loads the source data load screen into the shared worksheet pair, replacing any other
      // screen held there.
      NeonGlobals.worksheetUIObject = SourceDataLoadAPI.GetSourceDataLoad(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void SaveSourceDataLoad()
    {
      // Passes true for both flags of getGridRange, unlike the refresh call, which passes false,
      // false, true.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges, true, true);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = SourceDataLoadAPI.SaveSourceDataLoad(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void SaveSourceDataLoadFile()
    {
      // Imports refresh the worksheet before saving to file
      RefreshSourceDataLoad();

      // Because RefreshSourceDataLoad swallows errors, this check runs even after a failed
      // refresh, using whatever object is stored.
      if (!NeonGlobals.worksheetUIObject.IsNull())
      {
        // The dialog opens only when the refreshed state holds a non-null "source.name" value.
        string sSource = NeonGlobals.worksheetUIObject.state.GetJsonValue<string>("source.name");
        if (!sSource.IsNull())
        {
          ExternalDataLoad dialog = new ExternalDataLoad();
          // The source model is set on the static field after the dialog is constructed but before
          // it is shown. That ordering keeps it available while the modal dialog runs.
          ExternalDataLoad.m_sSourceModel = sSource;
          dialog.ShowDialog();
        }
      }
    }


    public static void RefreshDataSourceMap()
    {
      // Same round trip as the other worksheet refreshes, sending the shared worksheet object to
      // the data source map API.
      RangeProcessorExcel.getGridRange(NeonGlobals.worksheetExcelRanges);
      RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.worksheetUIObject, NeonGlobals.worksheetExcelRanges);
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.RefreshDataSourceMap(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.worksheetUIObject);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    internal static void OpenDataSourceMap(string sName, string sModel)
    {
      // Loads the map identified by name and model into the shared worksheet pair, just as
      // GetDataSourceMap loads the default map.
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.OpenDataSourceMap(NeonGlobals.serverUrl, NeonGlobals.authToken, sName, sModel);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }

    public static void GetDataSourceMap()
    {
      NeonGlobals.worksheetUIObject = DataSourceMapAPI.GetDataSourceMap(NeonGlobals.serverUrl, NeonGlobals.authToken);
      NeonGlobals.worksheetExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.worksheetUIObject);
      RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.worksheetExcelRanges);
    }
  }
}
