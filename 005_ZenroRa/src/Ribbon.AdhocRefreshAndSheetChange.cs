using System;
using System.Deployment.Application;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using NorvoNor;
using static NorvoNor.ModelApi;
using ZenroRa.Properties;
using NorvoNor.Helpers;

namespace ZenroRa
{
    public partial class Ribbon
    {
        /// <summary>
        /// Checks one worksheet for unsaved data and asks before discarding it. If the sheet is
        /// null, the active sheet is used. A declined prompt throws an exception with an empty
        /// message, which aborts the caller's refresh.
        /// </summary>
        public static void ProcessSheetChangedStateOnAdhocAction(Worksheet oSheet)
        {
            if (oSheet.IsNull())
            {
                oSheet = NeonGlobals.excelApplication.ActiveSheet;
            }

            // The confirmation is skipped when saving is disabled for the sheet. In that case the
            // changed state is reset without asking, so any pending edits are dropped silently.
            var oSheetState = new SheetChangedState(oSheet);

            if (!IsSaveDataDisabled(oSheet) && oSheetState.DataChanged)
            {
                if (!NorvoNor.UserNotification.Confirm(string.Format(ZenroRa.Properties.Resources.Do_you_want_discard_the_unsaved_changes_SheetName,
                        oSheet.Parent.Name, oSheet.Name)))
                {
                    // The empty message means this exception acts as a cancel signal rather than
                    // an error. Callers must let it propagate without reporting it.
                    throw new Exception("");
                }
            }

            // This reset runs only after the user has accepted the discard or no prompt was
            // needed. A refresh that follows then starts from a clean state.
            oSheetState.Reset(false);
        }

        /// <summary>
        /// This overload works on the global sheet state rather than a given worksheet. Its order
        /// is fixed: the formula check comes first, then the discard prompt, then metadata capture
        /// into the grid, then the reset.
        /// </summary>
        public static void ProcessSheetChangedStateOnAdhocAction(UiObject oUIGrid = null)
        {
            // If the sheet holds add-in formulas and the user agrees to lose them, the stored
            // formula data is deleted. The grid is then rewritten from the current ranges. If the
            // user declines, an exception is thrown before anything else runs.
            CheckForNeonFormulas(() =>
            {
                if (NeonGlobals.excelApplication.ActiveSheet != null)
                {
                    NeonFormulaDataStorage.NeonFormulasData.Delete(NeonGlobals.excelApplication.ActiveSheet);
                }

                RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges);
            });

            if (!IsSaveDataDisabled() && NeonGlobals.m_oSheetChangedState.DataChanged)
            {
                if (!NorvoNor.UserNotification.Confirm(ZenroRa.Properties.Resources.Ribbon_ProcessSheetChangedStateOnAdhocAction_Adhoc_Analysis_data_changes_were_not_saved__Do_you_want_discard_the_unsaved_changes_))
                {
                    throw new Exception("");
                }
            }

            // Edited member metadata is pulled from the sheet into the UiObject before the reset
            // clears the flag. Without this step, the server refresh would send a grid that does
            // not match the sheet. This is skipped when no grid is passed in.
            if (NeonGlobals.m_oSheetChangedState.MetadataChanged && oUIGrid.NotNull())
            {
                var oExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(oUIGrid);
                RangeProcessorExcel.getGridRangeEx(oExcelRanges, isSkipDataGrid: true);

                RangeProcessorUi.ExcelRangesToUiRanges(oUIGrid, oExcelRanges);
            }
            // After this reset, MetadataChanged reads false. Anything that needs the flag must
            // read it before this call.
            NeonGlobals.m_oSheetChangedState.Reset(false);
        }

        //
        // Helper function to perform a refresh with additional steps for ADHOC Analysis, specifically
        //   1. Check for and handle any unapplied EBR data
        //   2. Retrieve the grid and POV data from workbook
        //   3. Update the UiObject with grid and pov info
        //   4. Handle Metadata Changed
        //   5. Issue Refresh to server
        //   6. Handle Metadata Changed
        //   7. Save grid and POV info to workbook
        //   8. Populate the workbook grid and pov
        //

        /// <summary>
        /// In the ESM branch, the design view is refetched in design mode for any mode other than
        /// the current view layout. Every other combination does a normal refresh of the grid read from the
        /// sheet.
        /// </summary>
        private static void AdhocRefreshEx(bool bDesignViewMode, RefreshDesignViewModes eRefreshMode = RefreshDesignViewModes.RefreshCurrentViewLayout)
        {
            UiObject oUIGrid;

            if (NeonGlobals.currentView.IsEsmView())
            {
                RangeProcessorExcel.getGridRangeEx(NeonGlobals.analysisExcelRanges, isSkipDataGrid: true);
                // The global object is cloned so that the stored analysis stays intact if the
                // server call throws.
                oUIGrid = NeonGlobals.analysisObject.Clone();
                RangeProcessorUi.ExcelRangesToUiRanges(oUIGrid, NeonGlobals.analysisExcelRanges);

                // The design view fetch replaces the grid read from the sheet, so any edits the
                // user made on the sheet are not sent to the server in this case.
                if (bDesignViewMode && eRefreshMode != RefreshDesignViewModes.RefreshCurrentViewLayout)
                {
                    //
                    // Returns a view design under the current view name
                    //
                    oUIGrid = ESMViewApi.GetViewDesign(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentView.id,
                        NeonGlobals.currentModel, NeonGlobals.currentView.name, false);
                }
                else
                {
                    //
                    // Performs a conventional Refresh
                    //
                    oUIGrid = ESMViewApi.RefreshView(NeonGlobals.serverUrl, NeonGlobals.authToken, oUIGrid, bDesignViewMode);
                }

                // The global object and ranges are replaced only after the server call succeeds. A
                // failed call leaves the previous state in place.
                NeonGlobals.analysisObject = oUIGrid;
                NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);

                RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges);
            }
            else
            {
                // Determine our retention state, as this is critical to how the formatting will be applied to the resulting grid
                var bReapplyFormatting = AdhocFormatting.GetRetentionMode() switch
                {
                    AdhocFormatting.RetentionModes.Static => false,
                    AdhocFormatting.RetentionModes.Dynamic => NeonGlobals.m_oSheetChangedState.MetadataChanged,
                    _ => true
                };

                // Check for and handle any unapplied EBR data
                ProcessSheetChangedStateOnAdhocAction(NeonGlobals.analysisObject);

                // Retrieve the grid / pov from the workbook
                RangeProcessorExcel.getGridRangeEx(NeonGlobals.analysisExcelRanges, isSkipDataGrid: true);

                // Clone the existing UiObject and populate it with the grid / pov from the workbook
                oUIGrid = NeonGlobals.analysisObject.Clone();
                // The retention mode must be read before this point.
                // ProcessSheetChangedStateOnAdhocAction resets the changed state, so in Dynamic
                // mode bReapplyFormatting reads MetadataChanged before that reset.
                RangeProcessorUi.ExcelRangesToUiRanges(oUIGrid, NeonGlobals.analysisExcelRanges);

                // Issue the Refresh to the server
                oUIGrid = AdhocAnalysisApi.RefreshView(NeonGlobals.serverUrl, NeonGlobals.authToken, oUIGrid, bDesignViewMode);

                // Re-populate our in-memory ADHOC Analysis object
                NeonGlobals.analysisObject = oUIGrid;
                // Formatting is captured from the refreshed object, before it is converted to
                // ranges, so that populate can reapply it with the same flag.
                if (bReapplyFormatting) AdhocFormatting.Capture(NeonGlobals.analysisObject, AdhocFormatting.AdhocOps.Refresh);

                // Convert from UiObject to Excel's ranges format
                NeonGlobals.analysisExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject);

                // Populate the workbook grid / pov
                RangeProcessorExcel.populateGridRangeAndSetViewBinding(NeonGlobals.analysisExcelRanges, false, bReapplyFormatting);
            }


        }

        /// <summary>
        /// Prompts only when add-in formulas are present on the active sheet. If the user confirms,
        /// the optional override action runs. If the user declines, an exception with an empty
        /// message cancels the caller. When no such formulas are present, nothing happens.
        /// </summary>
        private static void CheckForNeonFormulas(Action oOnExcelFormulasOverride = null)
        {
            if (RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet))
            {
                if (UserNotification.Confirm(ZenroRa.Properties.Resources.Neon_Formulas_Present_On_Sheet_Warning))
                {
                    oOnExcelFormulasOverride?.Invoke();
                }
                else
                {
                    throw new Exception("");
                }
            }
        }
    }
}
