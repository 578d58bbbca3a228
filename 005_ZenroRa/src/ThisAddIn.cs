namespace ZenroRa
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ExcelShared.RangeProcessor;
    using Microsoft.Office.Tools;
    using NorvoNor;
    using ZenroRa.RangeProcessor;
    using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The add-in's start: Excel's add-in loader creates it with the Excel Application, asks it for
    /// its ribbon and its automation object, and raises Startup, which sets up the NorvoNor host
    /// and subscribes to the Excel events.
    /// </summary>
    public partial class ThisAddIn : AddInBase
    {
        /// <summary>Fill of data cells changed on the sheet and not yet saved.</summary>
        private const int DirtyCellColor = 0x99FFFF;

        private Common m_oCommon;

        /// <summary>The sub-task that was current when the drill-through sheet was activated.</summary>
        private static string s_sSubtaskBeforeDrillThrough;

        public ThisAddIn(Excel.Application oApplication, CustomTaskPaneCollection oCustomTaskPanes)
        {
            Application = oApplication;
            CustomTaskPanes = oCustomTaskPanes;
            Globals.ThisAddIn = this;
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        public Excel.Application Application { get; private set; }

        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        /// <summary>The object that COMAddIns.Item("SpotlightXL").Object hands to the worksheet functions and macros.</summary>
        protected override object RequestComAddInAutomationService()
        {
            if (m_oCommon == null)
            {
                m_oCommon = new Common();
            }
            return m_oCommon;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Logger.SetApplication("ZenroRa", LogLevel.Warning);
            NorvoNorCF.Set(new CommonImpl());
            NorvoNorCF.OnStartup();
            NorvoNor.UI.CTP.CTPHandler.InitContent(() => new UI.CTP.CTPContent(), NorvoNor.UI.CTP.CTPHandler.ContentTypes.TASK_LIST, Properties.Resources.Ribbon_GetLabelEx_Tasks);

            Application.WorkbookActivate += oBook => OnNeonSheetActivate(true);
            Application.SheetActivate += oSheet => OnNeonSheetActivate(true);
            Application.SheetChange += (oSheet, oTarget) => OnSheetChangeGrid(oTarget, oSheet);
            Application.SheetSelectionChange += (oSheet, oTarget) =>
            {
                NeonFormulaAttributes.OnExcelSelectionChanged(oTarget);
                NorvoNor.Ribbon.OnSelectionChange();
                NorvoNor.Ribbon.OnDocumentSelectionChange();
            };
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            NorvoNorCF.OnShutdown();
        }

        /// <summary>
        /// Brings the add-in's state in line with the active sheet: the drill-through sheet has the
        /// drill-through sub-task, which gives way to the sub-task it was opened from on leaving it;
        /// under the EBR task a formula sheet (blank of other add-in content) has the EBR sub-task;
        /// with bReloadContent, the ad hoc view bound to the sheet becomes the current view and
        /// analysis; the ribbon is redrawn.
        /// </summary>
        public static void OnNeonSheetActivate(bool bReloadContent = true)
        {
            try
            {
                bool bDrillThroughSheet = !Ribbon.IsActiveWorkbookNull() && Ribbon.GetNeonSheetId() == Ribbon.NeonSheetIDs.SheetIdDrillThrough;
                if (bDrillThroughSheet && NeonGlobals.currentSubMenuSelection != Ribbon.RibbonIdRunAdhocDrillThrough)
                {
                    s_sSubtaskBeforeDrillThrough = NeonGlobals.currentSubMenuSelection;
                    NeonGlobals.currentSubMenuSelection = Ribbon.RibbonIdRunAdhocDrillThrough;
                }
                else if (!bDrillThroughSheet && NeonGlobals.currentSubMenuSelection == Ribbon.RibbonIdRunAdhocDrillThrough)
                {
                    NeonGlobals.currentSubMenuSelection = s_sSubtaskBeforeDrillThrough;
                }
                if (NeonGlobals.currentMenuSelection == Ribbon.RibbonIdEBRTask && !Ribbon.IsActiveWorkbookNull() && Ribbon.IsBlankSheet(null))
                {
                    Ribbon.SetEBRTaskSubtask();
                }
                if (bReloadContent && Ribbon.GetNeonSheetContentType() == WorksheetContentTypes.Adhoc)
                {
                    ViewContent oView = Ribbon.GetNeonSheetContent()?.GetViewContent();
                    if (oView.NotNull() && oView.m_oUIRanges.NotNull())
                    {
                        NeonGlobals.ChangeCurrentView(oView.m_sId, oView.m_sViewName, oView.m_sModelName, false, oView.m_bEsmView);
                        NeonGlobals.analysisObject = oView.m_oUIRanges.Clone();
                        NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);
                    }
                }
                Ribbon.invalidateControls();
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// A user edit on an ad hoc grid: changed data cells are kept as dirty cells (sent with the
        /// next save) and shown in the dirty format; an edited member cell marks the metadata as changed.
        /// </summary>
        public static void OnSheetChangeGrid(Excel.Range oTarget, object oSheet)
        {
            try
            {
                Excel.Worksheet oWorksheet = oSheet as Excel.Worksheet;
                ExcelRanges oRanges = NeonGlobals.analysisExcelRanges;
                if (DisableUIEvents.IsDisableUIEvents() || oWorksheet.IsNull() || oRanges.IsNull()
                    || Ribbon.GetNeonSheetContentType(oWorksheet) != WorksheetContentTypes.Adhoc)
                {
                    return;
                }

                List<GridCell> arDirtyCells = new List<GridCell>();
                bool bMetadataChanged = false;
                foreach (Excel.Range oCell in oTarget.Cells)
                {
                    List<ExcelRangeObject> arRanges = oRanges.Members.Where(r => r.Contains(oCell.Row, oCell.Column)).ToList();
                    if (arRanges.Any(r => r.Type == "DYNAMIC_GRID"))
                    {
                        arDirtyCells.Add(new GridCell { R = oCell.Row, C = oCell.Column, Value = Convert.ToString(oCell.Value2) });
                    }
                    else if (arRanges.Count > 0)
                    {
                        bMetadataChanged = true;
                    }
                }

                SheetChangedState oState = new SheetChangedState(oWorksheet);
                if (arDirtyCells.Count > 0)
                {
                    oRanges.m_arDirtyCells.RemoveAll(c => arDirtyCells.Any(d => d.R == c.R && d.C == c.C));
                    oRanges.m_arDirtyCells.AddRange(arDirtyCells);
                    oState.SetChangedDataCells(arDirtyCells);
                    oState.DataChanged = true;
                    ApplyDirtyCellFormat(oTarget, true);
                }
                if (bMetadataChanged)
                {
                    oState.MetadataChanged = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        /// <summary>Shows cells as changed and not saved (bDirty) or clears that look again.</summary>
        public static void ApplyDirtyCellFormat(Excel.Range oRange, bool bDirty = false)
        {
            if (bDirty)
            {
                oRange.Interior.Color = DirtyCellColor;
            }
            else
            {
                oRange.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
            }
        }

        /// <summary>
        /// Loads or unloads the worksheet functions of SpotlightXL for a workbook embedded in
        /// another Office document, where Excel does not load automation add-ins by itself.
        /// </summary>
        public static void EnableNeonUDFAddinInEmbeddedMode(bool bEnable = true)
        {
            try
            {
                Excel.AddIn oAddin = NeonGlobals.excelApplication.AddIns.FirstOrDefault(a => a.ProgID == NeonGlobals.SpotlightFormulaTxt);
                if (oAddin.NotNull() && IsEmbeddedContainer())
                {
                    oAddin.Installed = bEnable;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// True while the workbook (the active one by default) is shown in place inside another
        /// document; with pbTestForInvisibleRibbon, also when its ribbon cannot be seen there.
        /// </summary>
        public static bool IsEmbeddedContainer(Excel.Workbook oWorkbook = null, bool pbTestForInvisibleRibbon = false)
        {
            try
            {
                Excel.Workbook oBook = oWorkbook ?? NeonGlobals.excelApplication.ActiveWorkbook;
                return oBook.NotNull() && oBook.IsInplace;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs before this ClickOnce install is uninstalled for the new one: the worksheet-function
        /// add-in registered from this install's files is unregistered (the new install registers its own).
        /// </summary>
        public static void OnClickonceCleanup()
        {
            new SpotlightXL.ExcelFormulas().UnregisterAutomationAddin();
        }
    }

    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; set; }
    }
}
