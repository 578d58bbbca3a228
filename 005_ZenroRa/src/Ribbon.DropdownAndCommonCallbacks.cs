/*
 * Supplies the Excel ribbon callbacks for this add-in. It covers dropdown item labels and ids, a
 * repository dropdown label built from the current selection state in NeonGlobals, and info texts.
 * The shared text, visible, enabled, image, supertip and toggle callbacks mostly forward the
 * control id to NorvoNor.Ribbon. The in-cell dropdown buttons are handled here: OnCommonAction
 * maps each of six ids to a scope (selection, active sheet or active workbook) and an on/off flag.
 * Each scope method queues its work on the current dispatcher, which ends in UpdateDropDownRange
 * collecting the matching formula cells and changing their validation dropdown. Most callbacks
 * catch exceptions and return a neutral value: some show the error to the user and others drop it.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.Hooks;
using ZenroRa.RangeProcessor;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NorvoNor;
using NorvoNor.Helpers;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {
        #region ZenroRa callbacks

        /// <summary>
        /// Ribbon getItemLabel callback that passes the control id to GetDropdownItemLabelEx. On
        /// any exception it shows the error and returns an empty label, so the ribbon still
        /// receives a string.
        /// </summary>
        public string GetDropdownItemLabel(IRibbonControl control, string iItemIndex)
        {
            try
            {
                return GetDropdownItemLabelEx(control.Id, iItemIndex);
            }
            catch (Exception e)
            {
                UserNotification.ShowMessage(e);
            }
            return "";
        }

        /// <summary>
        /// Only item "0" of the adhoc column width dropdown has a label, the autofit text. Any
        /// other control id or item index gets an empty string. The index arrives as text, so it is
        /// compared with "0" rather than parsed.
        /// </summary>
        public string GetDropdownItemLabelEx(string sControlID, string iItemIndex)
        {
            var strLabel = "";

            if (sControlID == RibbonIdAdhocOptionColumnWidth)
            {
                if (iItemIndex == "0")
                {
                    strLabel = Properties.Resources.Ribbon_GetLabelEx_AdhocOptionColumnWidthAutofit;
                }
            }
            return strLabel;
        }

        /// <summary>
        /// Ribbon getItemID callback with the same error handling as GetDropdownItemLabel.
        /// </summary>
        public string GetDropdownItemId(IRibbonControl control, string iItemIndex)
        {
            try
            {
                return GetDropdownItemIdEx(control.Id, iItemIndex);
            }
            catch (Exception e)
            {
                UserNotification.ShowMessage(e);
            }
            return "";
        }

        /// <summary>
        /// Mirrors GetDropdownItemLabelEx: the same control and index pair yields the autofit item
        /// id, and every other pair yields an empty string.
        /// </summary>
        public string GetDropdownItemIdEx(string sControlID, string iItemIndex)
        {
            var strID = "";

            if (sControlID == RibbonIdAdhocOptionColumnWidth)
            {
                if (iItemIndex == "0")
                {
                    strID = RibbonIdAdhocOptionColumnWidthAutofit;
                }
            }
            return strID;
        }

        /// <summary>
        /// Builds the repository dropdown caption from NeonGlobals.currentSubMenuSelection and the
        /// current model, view, report or worksheet descriptor options. When bTruncateLabel is
        /// true, each inserted name is capped through TruncateString. The result stays empty when
        /// the objects a case needs are not set.
        /// </summary>
        private static string GetCustomRepositoryDropdownLabel(bool bTruncateLabel)
        {
            var strLabel = "";

            switch (NeonGlobals.currentSubMenuSelection)
            {
                case RibbonIdRunAdhocView:
                case RibbonIdDesignAdhocView:
                    // Both a model name and a view must be present; otherwise no label is produced
                    // for the adhoc cases.
                    if (!String.IsNullOrEmpty(NeonGlobals.currentModel) &&
                        !NeonGlobals.currentView.IsNull())
                    {
                        strLabel = String.Format(
                            Properties.Resources.Ribbon_GetLabelEx_Repository_ModelView,
                            TruncateString(NeonGlobals.currentModel, bTruncateLabel),
                            TruncateString(NeonGlobals.currentView.name, bTruncateLabel));
                    }
                    break;
                case RibbonIdRunFormattedReport:
                case RibbonIdDesignFormattedReport:
                    if (!NeonGlobals.currentReport.IsNull())
                    {
                        // Snapshots and ordinary reports use different format strings but insert
                        // the same truncated report name.
                        strLabel = String.Format(
                            NeonGlobals.currentReport.IsSnapshot()
                                ? Properties.Resources.Ribbon_GetLabelEx_Repository_Snapshots
                                : Properties.Resources.Ribbon_GetLabelEx_Repository_Reports,
                            TruncateString(NeonGlobals.currentReport.name, bTruncateLabel));
                    }
                    break;
                case RibbonIdDesignModelCalculation:
                    // The model calculation and formula cases insert the descriptor's "model" and
                    // "name" options. The two map cases differ only in reading "targetModel" or
                    // "sourceModel" into the same map format.
                    strLabel = String.Format(Properties.Resources.Ribbon_GetLabelEx_Repository_ModelCalcScript,
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("model", ""), bTruncateLabel),
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("name", ""), bTruncateLabel));
                    break;
                case RibbonIdDesignModelFormula:
                    strLabel = String.Format(Properties.Resources.Ribbon_GetLabelEx_Repository_Formula,
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("model", ""), bTruncateLabel),
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("name", ""), bTruncateLabel));
                    break;
                case RibbonIdDesignModelMap:
                    strLabel = String.Format(Properties.Resources.Ribbon_GetLabelEx_Repository_Map,
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("targetModel", ""), bTruncateLabel),
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("name", ""), bTruncateLabel));
                    break;
                case RibbonIdSourceModelMap:
                    strLabel = String.Format(Properties.Resources.Ribbon_GetLabelEx_Repository_Map,
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("sourceModel", ""), bTruncateLabel),
                                             TruncateString(NeonGlobals.currentWorksheetUIDescriptor.GetOption("name", ""), bTruncateLabel));
                    break;
                default:
                    // Other selections get a caption only in formula mode. It starts as the
                    // generic open-report text and becomes the shared report's name when the
                    // workbook has a shared document binding that is a shared report.
                    if (IsNeonExcelFormulasMode())
                    {
                        strLabel = Properties.Resources.EBR_Dropdown_Open_Report;
                        Document2ContentBinding.SharedDocumentContent descriptor;
                        if (Document2ContentBinding.GetSharedDocumentBinding(out descriptor) && descriptor.IsSharedReportEx())
                        {
                            strLabel = descriptor.m_sReportName;
                        }
                    }
                    break;
            }
            return strLabel;
        }

        /// <summary>
        /// Shortens a label only when bTruncate is set and Truncate actually changed it, then
        /// appends "..". For example, a 45-character name with the default 40 becomes the Truncate
        /// result plus "..". A name Truncate leaves unchanged is returned as is.
        /// </summary>
        private static string TruncateString(string sLabel, bool bTruncate, int iMaxLength = 40)
        {
            if (bTruncate)
            {
                var sTrunc = sLabel.Truncate(iMaxLength);
                if (sLabel != sTrunc)
                {
                    sLabel = sTrunc + "..";
                }
            }
            return sLabel;
        }

        /// <summary>
        /// True only for the two run sub-menus, adhoc view and formatted report; design sub-menus
        /// return false.
        /// </summary>
        public static bool IsDataSave()
        {
            return NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
                NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport;
        }

        public static bool IsAdminTaskCancel()
        {
            return NeonGlobals.currentSubMenuSelection == RibbonIdAdminTaskCancel;
        }

        /// <summary>
        /// getText callback for the info controls. It has no exception guard, and an unknown
        /// control id returns an empty string.
        /// </summary>
        public string GetText(IRibbonControl control)
        {
            var strLabel = "";

            switch (control.Id)
            {
                case RibbonIdInfoMsg1:
                    strLabel = string.Format(Properties.Resources.Ribbon_GetText_User___0_, NeonGlobals.userName);
                    break;

                case RibbonIdInfoMsg2:
                    strLabel = string.Format(Properties.Resources.Ribbon_GetText_Role___0___Group___1_, NeonGlobals.userRoleDescription, NeonGlobals.userGroups);
                    break;

                case RibbonIdInfoMsg3:
                    strLabel = string.Format(Properties.Resources.Ribbon_GetText_Version__, NeonGlobals.GetVersion4Display());
                    break;

                case RibbonIdSelectedTenant:
                    string selectedTenant = NeonGlobals.selectedTenant;

                    // A blank selected tenant falls back to the first entry of the tenant list. If
                    // both are missing, the format receives the blank or null value, which
                    // string.Format renders as empty text.
                    if (string.IsNullOrWhiteSpace(selectedTenant) && NeonGlobals.tenants != null && NeonGlobals.tenants.Count > 0)
                    {
                        selectedTenant = NeonGlobals.tenants[0];
                    }

                    strLabel = string.Format(Properties.Resources.Ribbon_GetText_App___0_,
                        selectedTenant);
                    break;

                case RibbonIdInfoWarning:
                    strLabel = NorvoNor.Properties.Resources.NetFrameworkWarningShort;
                    break;
                case RibbonIdPressInfoWarningMore:
                    strLabel = NorvoNor.Properties.Resources.NetFrameworkWarningPressMore;
                    break;
            }
            return strLabel;
        }

        /// <summary>
        /// Label callback for shared controls. The in-cell dropdown ids use this add-in's
        /// resources, and all other ids come from NorvoNor.Ribbon.GetLabelEx. Any exception is
        /// swallowed and an empty label returned.
        /// </summary>
        public string GetCommonText(IRibbonControl control)
        {
            string strLabel;

            try
            {
                switch (control.Id)
                {
                    case RibbonIdPressInCellDropDownBox:
                    case RibbonIdPressInCellDropDownGroup:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_InCellDropDown;
                        break;
                    case RibbonIdPressDisableInCellDropDownDataCellWorkbook:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_DisableDataCellDropDownEBRWorkbook;
                        break;
                    case RibbonIdPressDisableInCellDropDownDataCellWorksheet:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_DisableDataCellDropDownEBRWorksheet;
                        break;
                    case RibbonIdPressDisableInCellDropDownDataCellSelection:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_DisableDataCellDropDownEBRSelection;
                        break;
                    case RibbonIdPressEnableInCellDropDownDataCellWorkbook:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_EnableDataCellDropDownEBRWorkbook;
                        break;
                    case RibbonIdPressEnableInCellDropDownDataCellWorksheet:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_EnableDataCellDropDownEBRWorksheet;
                        break;
                    case RibbonIdPressEnableInCellDropDownDataCellSelection:
                        strLabel = Properties.Resources.Ribbon_GetLabelEx_EnableDataCellDropDownEBRSelection;
                        break;
                    default:
                        strLabel = NorvoNor.Ribbon.GetLabelEx(control.Id);
                        break;
                }
                return strLabel;
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The eight in-cell dropdown ids are visible only when the EBR data cell dropdown option
        /// is on and IsEBRReport holds. Other ids use NorvoNor's visibility rule. An exception
        /// hides the control.
        /// </summary>
        public bool GetCommonVisible(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case RibbonIdPressInCellDropDownBox:
                    case RibbonIdPressInCellDropDownGroup:
                    case RibbonIdPressDisableInCellDropDownDataCellWorkbook:
                    case RibbonIdPressDisableInCellDropDownDataCellWorksheet:
                    case RibbonIdPressDisableInCellDropDownDataCellSelection:
                    case RibbonIdPressEnableInCellDropDownDataCellWorkbook:
                    case RibbonIdPressEnableInCellDropDownDataCellWorksheet:
                    case RibbonIdPressEnableInCellDropDownDataCellSelection:
                        return NorvoNor.NeonGlobals.EBRDataCellDropdownEnabled && IsEBRReport();
                }
                return NorvoNor.Ribbon.GetVisibleEx(control.Id);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// All four conditions must hold: a server connection as reported by IsConnected(false), a
        /// sheet content type of NoNeonContent for the null argument, the EBR task menu, and the
        /// EBR subtask sub-menu.
        /// </summary>
        private static bool IsEBRReport()
        {
            if (ServerConnectivity.IsConnected(false) &&
                GetNeonSheetContentType(null) == Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent &&
                NeonGlobals.currentMenuSelection == RibbonIdEBRTask
                && NeonGlobals.currentSubMenuSelection == RibbonIdEBRSubtask)
                return true;

            return false;
        }

        /// <summary>
        /// Forwards checkbox presses to NorvoNor and shows any error to the user.
        /// </summary>
        public void OnCheckboxAction(IRibbonControl control, bool isPressed)
        {
            try
            {
                NorvoNor.Ribbon.OnCheckBoxButtonActionEx(control.Id, isPressed);
            }
            catch (Exception uie)
            {
                UserNotification.ShowMessage(uie);
            }
        }

        /// <summary>
        /// Selection scope. The wait cursor is set at once, and the real work is queued on the
        /// current dispatcher, so it runs after this callback returns. If the selection is not a
        /// Range, the cast yields null and the resulting error is caught and logged inside
        /// UpdateDropDownRange. The finally block restores the default cursor even when the work
        /// fails.
        /// </summary>
        public static void UpdateCellDropDownActiveSelection(bool cellDropDownVisibility)
        {
            Cursor.Current = Cursors.WaitCursor;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                try
                {
                    Range cells = NeonGlobals.excelApplication.Selection as Range;
                    using (new LoggerMetric("Removing dropdowns for selected cells ", LogLevel.Trace))
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        UpdateDropDownRange(cells, cellDropDownVisibility);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), LogLevel.Error);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            });
        }

        /// <summary>
        /// Active sheet scope. If the active sheet is not a Worksheet, reading its Name throws, and
        /// the outer catch logs the error instead of showing it.
        /// </summary>
        public static void UpdateCellDropDownActiveWorksheet(bool cellDropDownVisibility)
        {
            Cursor.Current = Cursors.WaitCursor;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                try
                {
                    Worksheet currentWorksheet = NeonGlobals.excelApplication.ActiveSheet as Worksheet;
                    using (new LoggerMetric("Removing dropdowns for : " + currentWorksheet.Name, LogLevel.Trace))
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        UpdateCellDropDown(currentWorksheet, cellDropDownVisibility);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), LogLevel.Error);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            });
        }

        /// <summary>
        /// Workbook scope: visits each sheet in turn under one try block, so an exception that
        /// escapes for one sheet ends the loop for the remaining sheets. Failures inside
        /// UpdateDropDownRange are caught there and do not stop the loop.
        /// </summary>
        public static void UpdateCellDropDownActiveWorkbook(bool cellDropDownVisibility)
        {
            Cursor.Current = Cursors.WaitCursor;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                try
                {
                    foreach (Worksheet sheet in NeonGlobals.excelApplication.ActiveWorkbook.Sheets)
                    {
                        using (new LoggerMetric("Removing dropdowns for : " + sheet.Name, LogLevel.Trace))
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            UpdateCellDropDown(sheet, cellDropDownVisibility);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), LogLevel.Error);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            });
        }

        /// <summary>
        /// Only sheets without Neon content are processed, and only over their UsedRange. A null
        /// sheet or a sheet bound to Neon content is left untouched.
        /// </summary>
        public static void UpdateCellDropDown(Microsoft.Office.Interop.Excel.Worksheet worksheet, bool cellDropDownVisibility)
        {
            if (worksheet.IsNull() || GetNeonSheetContentType(worksheet) != Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent)
            {
                return;
            }
            UpdateDropDownRange(worksheet.UsedRange, cellDropDownVisibility);
        }

        /// <summary>
        /// Core update, run with Excel redraws and events paused until the using block ends. A
        /// multi-cell range is narrowed first to formula cells and then to cells with validation. A
        /// single cell is checked directly, without the SpecialCells filter. Any COMException,
        /// including one from SpecialCells, is shown in a message box; other exceptions are logged.
        /// </summary>
        private static void UpdateDropDownRange(Range range, bool cellDropDownVisibility)
        {
            using (PauseExcelWindowRedrawsAndEvents w = new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                try
                {
                    Range validationRange = null;
                    Range convert2RAN = range;
                    if (range.Count > 1)
                    {
                        convert2RAN = range.SpecialCells(XlCellType.xlCellTypeFormulas).SpecialCells(XlCellType.xlCellTypeAllValidation);
                    }
                    foreach (Range cell in convert2RAN)
                    {
                        // A cell qualifies only if its formula contains "SpotlightData", it has
                        // validation, and its in-cell dropdown state differs from the target.
                        // Cells already in the target state are skipped, so when none qualify
                        // nothing is changed.
                        if (cell.Formula.Contains("SpotlightData")
                            && cell.Validation.NotNull()
                            && cell.Validation.InCellDropdown != cellDropDownVisibility)
                        {
                            // The first qualifying cell seeds the range, and later ones are merged
                            // with Union. The change is then applied once to a single range that
                            // may have several areas.
                            if (validationRange.IsNull())
                            {
                                validationRange = cell;
                            }
                            else
                            {
                                validationRange = NeonGlobals.excelApplication.ActiveSheet.Application.Union(validationRange, cell);
                            }
                        }
                    }
                    if (!validationRange.IsNull() && !validationRange.Validation.IsNull())
                    {
                        // SetCellDropdown runs for both enabling and disabling, with the data
                        // formula id. Only when disabling is InCellDropdown then switched off, so
                        // for example a disable request first applies the dropdown and then hides
                        // it.
                        RangeProcessorExcel.SetCellDropdown(validationRange, DisplayMemberDialog.m_sNeonDataFormulaID);
                        if (!cellDropDownVisibility)
                        {
                            validationRange.Validation.InCellDropdown = cellDropDownVisibility;
                        }
                    }
                }
                catch (COMException cException)
                {
                    System.Windows.Forms.MessageBox.Show("Found mixed data cells validation. "
                        + cException.Message.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Maps the six in-cell dropdown ids to a scope and an on/off flag and sends other ids to
        /// NorvoNor.Ribbon.OnButtonActionEx. Only errors raised before the queued work starts reach
        /// this catch; errors inside the queued work are logged by the scope methods.
        /// </summary>
        public void OnCommonAction(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case RibbonIdPressEnableInCellDropDownDataCellWorkbook:
                        UpdateCellDropDownActiveWorkbook(true);
                        break;

                    case RibbonIdPressDisableInCellDropDownDataCellWorkbook:
                        UpdateCellDropDownActiveWorkbook(false);
                        break;

                    case RibbonIdPressEnableInCellDropDownDataCellWorksheet:
                        UpdateCellDropDownActiveWorksheet(true);
                        break;

                    case RibbonIdPressDisableInCellDropDownDataCellWorksheet:
                        UpdateCellDropDownActiveWorksheet(false);
                        break;

                    case RibbonIdPressEnableInCellDropDownDataCellSelection:
                        UpdateCellDropDownActiveSelection(true);
                        break;

                    case RibbonIdPressDisableInCellDropDownDataCellSelection:
                        UpdateCellDropDownActiveSelection(false);
                        break;

                    default:
                        NorvoNor.Ribbon.OnButtonActionEx(control.Id);
                        break;
                }
            }
            catch (Exception uie)
            {
                UserNotification.ShowMessage(uie);
            }
        }

        /// <summary>
        /// Enabled state comes entirely from NorvoNor. The switch holds only a default branch, and
        /// an exception disables the control.
        /// </summary>
        public bool GetCommonEnabled(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    default:
                        return NorvoNor.Ribbon.GetEnabledEx(control.Id);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Only the in-cell dropdown box uses this class's getImageEx; all other ids use NorvoNor's
        /// images. An exception is shown to the user and null returned, leaving the control without
        /// an image.
        /// </summary>
        public System.Drawing.Bitmap GetCommonImage(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case RibbonIdPressInCellDropDownBox:
                        return getImageEx(control.Id);
                    default:
                        return NorvoNor.Ribbon.getImageEx(control.Id);
                }
            }
            catch (Exception uie)
            {
                UserNotification.ShowMessage(uie);
            }
            return null;
        }

        /// <summary>
        /// Supertips come entirely from NorvoNor, and an exception yields an empty supertip.
        /// </summary>
        public string GetCommonSupertip(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    default:
                        return NorvoNor.Ribbon.GetSupertipEx(control.Id);
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Toggle state comes from NorvoNor, and an exception reports the button as not pressed.
        /// </summary>
        public bool IsCommonToggled(IRibbonControl control)
        {
            try
            {
                return NorvoNor.Ribbon.IsButtonToggledEx(control.Id);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Forwards the toggle with Excel redraws and events paused for its duration. Any exception
        /// is dropped without a message or a log entry.
        /// </summary>
        public void OnCommonToggleAction(IRibbonControl control, bool bPressed)
        {
            try
            {
                using (PauseExcelWindowRedrawsAndEvents w = new PauseExcelWindowRedrawsAndEvents(false, true))
                {
                    NorvoNor.Ribbon.OnCommonToggleAction(control.Id, bPressed);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion ZenroRa callbacks
    };
}
