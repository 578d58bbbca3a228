/*
 * Opens an in-cell picker for the active Excel cell and writes the user's choice back into the
 * sheet. ShowDropDownFromRibbon reads the cell's data-validation list formula and matches it
 * against three fixed IDs or against the dropdowns held in the global range collections. It stores
 * the match and the cell in NeonGlobals.m_oLastDropdownEnum and m_oLastDropdownRange, then queues
 * ShowMemberSelectorDropdown, which picks a dialog from those globals and places it with
 * GetCellPosition. The dialogs call the selection handlers here, which read the same globals,
 * write the cell and member lists, and queue an auto refresh. OnMemberSelectorClose clears both
 * globals.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using static NorvoNor.MemberSelectorTreeDlg;
using NorvoNor;
using System.Windows.Forms;
using NorvoNor.Hooks;

namespace ZenroRa
{
    /// <summary>
    /// Apart from GetPoint, all members are static and keep their state in NeonGlobals, so a later
    /// dropdown request overwrites whichever one is still pending.
    /// </summary>
    public class DisplayMemberDialog
    {
        /// <summary>
        /// Cell validation IDs. When a cell's validation list formula equals one of these, the cell
        /// is handled as a POV, data or comment formula cell instead of a listed dropdown, and the
        /// ID is copied into the dropdown's Id so later steps can branch on it.
        /// </summary>
        public static string m_sNeonPOVFormulaID = "C62927B5-C25E-475A-98EB-2AC6107D48B4";
        public static string m_sNeonDataFormulaID = "6739674C-F41D-4F0B-8A6E-DBB970089451";
        public static string m_sNeonCommentFormulaID = "44216D6A-0D3E-4452-8BFD-BFBF035C9621";

        /// <summary>
        /// Entry point for opening a dropdown on the active cell. Nothing happens unless exactly
        /// one case matches, and the dialog is shown later on the dispatcher rather than inside
        /// this call.
        /// </summary>
        public static void ShowDropDownFromRibbon()
        {
            // Bail out before touching ActiveCell when there is no Excel application or it is not
            // ready.
            if (NeonExtensions.IsNull(NeonGlobals.excelApplication) || !NeonGlobals.IsApplicationReady())
                return;
            Microsoft.Office.Interop.Excel.Range range = NeonGlobals.excelApplication.ActiveCell;
            if (range != null && range.Cells.Count > 0)
            {
                // A cell without a Validation object cannot carry a dropdown ID.
                if (NeonExtensions.IsNull(range.Validation))
                    return;
                string sList = "";
                List<ZenroRa.RangeProcessor.ExcelRangeObject> matchedDropdownList;
                try
                {
                    // Formula1 carries the lookup key. If reading it throws, the error is logged
                    // and no dropdown opens.
                    sList = range.Validation.Formula1;
                } catch (Exception oEx)
                {
                    NorvoNor.Logger.Log("OnWindowCreated::oEx" + oEx.ToString(), LogLevel.Application);
                    return;
                }

                //
                //Hook for Analysis Drilldown
                //
                matchedDropdownList = new List<ZenroRa.RangeProcessor.ExcelRangeObject>();
                NorvoNor.Logger.Log("OnWindowCreated::sList" + sList, LogLevel.Application);
                // The three fixed IDs are checked first. Any other value is treated as the Id of a
                // registered dropdown.
                if (sList == m_sNeonPOVFormulaID)
                {
                    NorvoNor.UiApi.UiDataPoint oDataPoint = NorvoNor.UiApi.UiDataPoint.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeNeonFormulaDefinition(range));
                    // Only data points with exactly one member dimension get a picker, and that
                    // single key becomes the dimension to pick from.
                    if (oDataPoint != null && oDataPoint.members.Count == 1)
                    {
                        ZenroRa.RangeProcessor.ExcelRangeObject oDropdown = new ZenroRa.RangeProcessor.ExcelRangeObject();
                        oDropdown.Id = m_sNeonPOVFormulaID;
                        oDropdown.StartRow = range.Row;
                        oDropdown.StartColumn = range.Column;
                        oDropdown.RowCount = 1;
                        oDropdown.ColumnCount = 1;
                        // These keys drive ShowMemberSelectorDropdown: type "member" plus model
                        // and dimension select the tree dialog, and display is passed through to
                        // it.
                        oDropdown.m_mapSupplementalInfo = new Dictionary<string, object>();
                        oDropdown.m_mapSupplementalInfo["type"] = "member";
                        oDropdown.m_mapSupplementalInfo["model"] = oDataPoint.model;
                        oDropdown.m_mapSupplementalInfo["dimension"] = oDataPoint.members.Keys.First();
                        oDropdown.m_mapSupplementalInfo["display"] = oDataPoint.GetTargetDisplay();
                        // Multiselect is always allowed for POV cells, and the current selection
                        // is stored as a JSON array.
                        oDropdown.m_mapSupplementalInfo["allowMultiselect"] = true;
                        oDropdown.m_mapSupplementalInfo["selection"] = JArray.FromObject(oDataPoint.selection);
                        // autoRefresh is set only when the workbook's POV auto refresh setting is
                        // not Off.
                        if (NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.GetPOVAutorefresh(range.Parent.Parent) != NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Off)
                            oDropdown.m_mapSupplementalInfo["autoRefresh"] = oDataPoint.GetSelection();
                        matchedDropdownList.Add(oDropdown);
                    }
                }
                //
                //Hook for Neon Data drilldown
                //
                else if (sList == m_sNeonDataFormulaID)
                {
                    // Data formula cells only need a formula that parses. No supplemental info is
                    // set, because ShowMemberSelectorDropdown routes them by Id alone.
                    if (ZenroRa.UiApi.UiDataPoint.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeNeonFormulaDefinition(range)) != null)
                    {
                        ZenroRa.RangeProcessor.ExcelRangeObject oDropdown = new ZenroRa.RangeProcessor.ExcelRangeObject();
                        oDropdown.Id = m_sNeonDataFormulaID;
                        oDropdown.StartRow = range.Row;
                        oDropdown.StartColumn = range.Column;
                        oDropdown.RowCount = 1;
                        oDropdown.ColumnCount = 1;
                        matchedDropdownList.Add(oDropdown);
                    }
                }
                //
                // Hook for Admin symbol/rule comment extraction
                //
                else if (sList == m_sNeonCommentFormulaID)
                {
                    // The comment formula is parsed together with the cell's A1 address. A null
                    // result means the cell is not a valid comment formula, and nothing opens.
                    if (ZenroRa.UI.Comments.CommentExtractionFormula.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeCommentFormulaDefinition(range), range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing)) != null)
                    {
                        ZenroRa.RangeProcessor.ExcelRangeObject oDropdown = new ZenroRa.RangeProcessor.ExcelRangeObject();
                        oDropdown.Id = m_sNeonCommentFormulaID;
                        oDropdown.StartRow = range.Row;
                        oDropdown.StartColumn = range.Column;
                        oDropdown.RowCount = 1;
                        oDropdown.ColumnCount = 1;
                        matchedDropdownList.Add(oDropdown);
                    }
                }
                //
                //List through all the dropdown lists
                //
                else
                {
                    // Matches dropdowns whose Id equals the validation formula text exactly.
                    Func<ZenroRa.RangeProcessor.ExcelRangeObject, bool> fnFind = (ZenroRa.RangeProcessor.ExcelRangeObject oDropdown) =>
                    {
                        return oDropdown.Id == sList;
                    };
                    // Collections are searched in this order. The first non-null collection with
                    // any match ends the search, so an Id present in several collections resolves
                    // to the earliest one.
                    List<ZenroRa.RangeProcessor.ExcelRanges> listExcelRanges = new List<ZenroRa.RangeProcessor.ExcelRanges>();
                    listExcelRanges.Add(NeonGlobals.analysisExcelRanges);
                    listExcelRanges.Add(NeonGlobals.designViewPropertiesExcelRanges);
                    listExcelRanges.Add(NeonGlobals.reportExcelRanges);
                    listExcelRanges.Add(NeonGlobals.modelExcelRanges);
                    listExcelRanges.Add(NeonGlobals.designExcelRanges);
                    listExcelRanges.Add(NeonGlobals.designPropertiesExcelRanges);
                    listExcelRanges.Add(NeonGlobals.adminExcelRanges);
                    listExcelRanges.Add(NeonGlobals.drillThroughExcelRanges);
                    foreach (ZenroRa.RangeProcessor.ExcelRanges oExcelRange in listExcelRanges)
                    {
                        if (!NeonExtensions.IsNull(oExcelRange))
                        {
                            // Each pass replaces the list, so if nothing matches anywhere the list
                            // ends empty and nothing is shown.
                            matchedDropdownList = oExcelRange.DropDowns.Where<ZenroRa.RangeProcessor.ExcelRangeObject>(fnFind).ToList();
                            if (matchedDropdownList.Count > 0)
                            {
                                break;
                            }
                        }
                    }
                }
                //
                // Finally show the dropdown box!
                //
                if (matchedDropdownList != null && matchedDropdownList.Count == 1)
                {
                    // Store the match and the cell before queueing, because the queued dialog code
                    // and every selection handler read them from these globals.
                    NeonGlobals.m_oLastDropdownEnum = matchedDropdownList[0];
                    NeonGlobals.m_oLastDropdownRange = range;
                    // The queued call goes through ShowInSheetDropdownOrBeginDragDrop, which
                    // reports exceptions to the user, since this method has already returned by
                    // the time it runs.
                    NorvoNor.Logger.Log("POSTING UI THREAD", LogLevel.Application);
                    //Posting on the current dispatcher queue that it has to be execute after the current one has completed
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { ShowInSheetDropdownOrBeginDragDrop(); }));
                }
            }
        }


        /// <summary>
        /// Returns the cell's screen rectangle in physical pixels, used to place each dialog.
        /// Points convert to pixels as points * zoom/100 * dpi / pointsPerInch. For example, at
        /// 100% zoom, 96 dpi and 72 points per inch, a cell at Left = 144 pt lands 192 px right of
        /// the origin.
        /// </summary>
        public static System.Drawing.Rectangle GetCellPosition(Microsoft.Office.Interop.Excel.Range range)
        {
            // Windows[1] is the first window of the sheet's workbook, and every position below is
            // measured in that window.
            Microsoft.Office.Interop.Excel.Window window = range.Worksheet.Parent.Windows[1];

            //
            // Workaround for WPF measure units not being pixels
            // See https://stackoverflow.com/questions/3286175/how-do-i-convert-a-wpf-size-to-physical-pixels
            //
            IntPtr hDc = NativeMethods.GetDC((IntPtr)0);
            // Screen DPI comes from the desktop device context, which is released right after both
            // values are read.
            int nDpiX = NativeMethods.GetDeviceCaps(hDc, (int)NativeMethods.DeviceCap.LOGPIXELSX);
            int nDpiY = NativeMethods.GetDeviceCaps(hDc, (int)NativeMethods.DeviceCap.LOGPIXELSY);
            NativeMethods.ReleaseDC((IntPtr)0, hDc);

            // dZoomFactor becomes zoom/100 divided by points per inch, so multiplying it by dpi
            // and a point value yields pixels.
            double dPointsPerInch = window.Application.InchesToPoints(1.0);
            double dZoomFactor = (double)(window.Zoom) / 100;
            dZoomFactor /= dPointsPerInch;

            // This is the screen pixel position of the window's top-left point. It is the origin
            // when there are no split or frozen panes.
            int x = window.PointsToScreenPixelsX(0);
            int y = window.PointsToScreenPixelsY(0);

            // With split or frozen panes, the origin must come from the pane showing the cell. The
            // active pane is the fallback when no pane's visible range fully contains the cell's
            // rectangle.
            if (window.FreezePanes || window.Split)
            {
                Microsoft.Office.Interop.Excel.Pane pane = window.ActivePane;
                System.Drawing.Rectangle rc1 = ExcelShared.RangeProcessor.ExcelRangeHelper.Range2Rectangle(range);
                for (int i = 1; i <= window.Panes.Count; i++)
                {
                    Pane pane2 = window.Panes[i];
                    if (ExcelShared.RangeProcessor.ExcelRangeHelper.Range2Rectangle(pane2.VisibleRange).Contains(rc1))
                    {
                        pane = pane2;
                        break;
                    }
                }
                // Only an axis that is actually split takes the pane's origin; the other axis
                // keeps the window origin.
                if (window.SplitColumn > 0)
                {
                    x = pane.PointsToScreenPixelsX(0);
                }
                if (window.SplitRow > 0)
                {
                    y = pane.PointsToScreenPixelsY(0);
                }
            }

            // Offsets and sizes are truncated to whole pixels by the int casts.
            x = (int)(x + dZoomFactor * nDpiX * range.Left);
            y = (int)(y + dZoomFactor * nDpiY * range.Top);
            int w = (int)(range.Width * dZoomFactor * nDpiX);
            int h = (int)(range.Height * dZoomFactor * nDpiY);

            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(x, y, w, h);
            return rc;
        }

        /// <summary>
        /// Unpacks a packed coordinate value: the low 16 bits are x and the high 16 bits are y,
        /// each read as signed.
        /// </summary>
        private System.Drawing.Point GetPoint(IntPtr _xy)
        {
            // On 64-bit the value is cast through uint so only its low 32 bits are kept. On
            // 32-bit, ToInt32 reads it directly.
            int coordinate = IntPtr.Size == 8 ? unchecked((int)(uint)_xy.ToInt64()) : _xy.ToInt32();
            // Casting to short keeps the sign: a low word of 0xFFFF gives x = -1, and 0x00140028
            // gives x = 40, y = 20.
            int x = unchecked((short)coordinate);
            int y = unchecked((short)(coordinate >> 16));
            return new System.Drawing.Point(x, y);
        }

        /// <summary>
        /// Chooses and shows the dialog for the pending dropdown stored in NeonGlobals. Branches
        /// are tried in order and the first match wins, so a later branch only sees cases the
        /// earlier ones rejected. Returns without showing anything if the application is not ready
        /// or the server is not connected.
        /// </summary>
        private static void ShowMemberSelectorDropdown()
        {
            NorvoNor.Logger.Log("ShowMemberSelectorDropdown::1", LogLevel.Application);
            if (NeonGlobals.IsApplicationReady() == false)
            {
                return;
            }
            if (NorvoNor.ServerConnectivity.IsConnected() == false)
            {
                return;
            }
            NorvoNor.Logger.Log("ShowMemberSelectorDropdown::2", LogLevel.Application);

            //
            // Special case : analysis drilldown
            //
            if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownEnum) && (NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonDataFormulaID) && NeonGlobals.m_oLastDropdownRange != null)
            {
                // Data formula cells open the formula manager at the cell's position.
                NorvoNor.NeonFormulaManager.ShowFormulaManagerDropdown(GetCellPosition(NeonGlobals.m_oLastDropdownRange));
            }
            //
            // Special case : admin comments drilldown
            //
            else if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownEnum) && (NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonCommentFormulaID) && NeonGlobals.m_oLastDropdownRange != null)
            {
                // Comment formula cells open the comment extraction form at the cell's position.
                ZenroRa.UI.Comments.CommentExtractionForm.ShowDropdown(GetCellPosition(NeonGlobals.m_oLastDropdownRange));
            }
            //
            // Special case : analysis drilldown
            //
            else if (NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum) && NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownRange) &&  NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo) && (NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "type", "") == "member") && NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo.ContainsKey("model") && NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo.ContainsKey("dimension"))
            {
                // Reached for "member" dropdowns that have both a model and a dimension key, which
                // includes the POV entries built in ShowDropDownFromRibbon.
                NorvoNor.Logger.Log("ShowMemberSelectorDropdown::3", LogLevel.Application);
                SubVarDisplay eSubVarDisplay = SubVarDisplay.Members;
                // Show-all is offered only for POV cells.
                bool bAllowShowAll = (NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonPOVFormulaID);
                // Sub-variables are listed alongside members only on the DesignModelScope and
                // DesignVariables pages of DesignModel.
                if (NeonGlobals.currentMenuSelection == "DesignModel")
                {
                    if ((NeonGlobals.currentSubMenuSelection == "DesignModelScope") || (NeonGlobals.currentSubMenuSelection == "DesignVariables"))
                    {
                        eSubVarDisplay = SubVarDisplay.MembersAndSubVars;
                    }
                }
                // The tree dialog gets the cell's current text as its initial value. It calls back
                // into OnMembersSelected, OnMemberSelectedAlt, GetMemberSelectionList and
                // OnMemberSelectorClose. Missing filter or display keys default to empty strings.
                MemberSelectorTreeDlg.DisplayDropdown(
                    NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "model", ""),
                    NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "dimension", ""),
                    Convert.ToString(NeonGlobals.m_oLastDropdownRange.Value),
                    NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "display", ""),
                    GetCellPosition(NeonGlobals.m_oLastDropdownRange),
                    eSubVarDisplay,
                    null,
                    new MemberSelectorTreeDlg.OnClosed(OnMemberSelectorClose),
                    NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "filter", ""),
                    true,
                    NeonGlobals.m_oLastDropdownEnum.IsMultiselectDropdown(),
                    NeonGlobals.m_oLastDropdownEnum.GetMultiselectMembers(),
                    new MemberSelectorTreeDlg.OnMembersSelected(OnMembersSelected),
                    new MemberSelectorTreeDlg.OnMemberSelectedAlt(OnMemberSelectedAlt),
                    new MemberSelectorTreeDlg.OnInitialMemberSelected(GetMemberSelectionList),
                    bAllowShowAll);
            }
            //
            // Special case : Variable drilldown
            //
            else if (NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum) && NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownRange) && NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo) && (NeonExtensions.GetOption<string>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "type", "") == "member") && !NeonExtensions.GetOption<bool>(NeonGlobals.m_oLastDropdownEnum.m_mapSupplementalInfo, "isFlatList", true) && NeonGlobals.currentSubMenuSelection == "DesignVariables")
            {
                // The previous branch took every member dropdown with a model and a dimension, so
                // this one only sees member dropdowns lacking one of them. It also needs
                // isFlatList explicitly false (a missing key counts as true) and the
                // DesignVariables page active.
                NorvoNor.Logger.Log("ShowMemberSelectorDropdown::4", LogLevel.Application);
                // Single and multi selections come back through OnDropDownMemberSelected,
                // OnDropDownMembersSelected and GetDropDownMemberSelectionList.
                DropDownListDlg.DisplayDropdown(
                    Convert.ToString(NeonGlobals.m_oLastDropdownRange.Value),
                    NeonGlobals.m_oLastDropdownEnum.Values,
                    false,
                    GetCellPosition(NeonGlobals.m_oLastDropdownRange),
                    new DropDownListDlg.OnMemberSelected(OnDropDownMemberSelected),
                    new DropDownListDlg.OnClosed(OnMemberSelectorClose),
                    true,
                    NeonGlobals.m_oLastDropdownEnum.IsMultiselectDropdown(),
                    NeonGlobals.m_oLastDropdownEnum.GetDropDownMultiselectMembers(),
                    new DropDownListDlg.OnMembersSelected(OnDropDownMembersSelected),
                    new DropDownListDlg.OnInitialMemberSelected(GetDropDownMemberSelectionList));
            }
            //
            // Normal : for all the dropdowns, conventional dropdown list
            //
            else if (NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum) && NeonExtensions.NotNull(NeonGlobals.m_oLastDropdownEnum.Values))
            {
                // Any other dropdown with a Values list uses the plain list dialog, which is given
                // no cell position or callbacks here.
                NorvoNor.Logger.Log("ShowMemberSelectorDropdown::6", LogLevel.Application);
                MemberSelectorDlg.DisplayDropdown(true);
            }
            NorvoNor.Logger.Log("ShowMemberSelectorDropdown::7", LogLevel.Application);
        }

        /// <summary>
        /// Handles a single pick from the flat list dialog. It writes the member into the cell,
        /// records it at the cell's slot in the dropdown's single-select list, stores the list,
        /// forwards the change to the sheet handler and queues a PressRefresh.
        /// </summary>
        private static void OnDropDownMemberSelected(DropDownMemberInfo oSelectedMember)
        {
            // Going by its argument names, redraws continue while UI events are paused for the
            // whole handler.
            using (PauseExcelWindowRedrawsAndEvents oPause = new PauseExcelWindowRedrawsAndEvents(/*bPauseRedraw = */ false, /*bPauseUIEvents = */ true))
            {
                if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownRange))
                {
                    // The leading apostrophe makes Excel store the value as text.
                    NeonGlobals.m_oLastDropdownRange.Value = "'" + oSelectedMember.member;
                    Microsoft.Office.Interop.Excel.Range oRange = NeonGlobals.m_oLastDropdownRange;
                    int nCurrentRow = oRange.Cells.Row;
                    int nCurrentCol = oRange.Cells.Column;
                    List<DropDownMemberInfo> listMembers = NeonGlobals.m_oLastDropdownEnum.GetDropDownSingleSelectMembers();
                    try
                    {
                        //
                        // 2 Dynamic Cases
                        //
                        // CASE 1 : If we select from a Single Row
                        if (NeonGlobals.m_oLastDropdownEnum.RowCount == 1
                            && NeonGlobals.m_oLastDropdownEnum.ColumnCount >= 1
                            && NeonGlobals.m_oLastDropdownEnum.StartRow == nCurrentRow &&
                            listMembers != null && listMembers.Count() > 0)
                        {
                            // Case 1 needs a one-row dropdown on the cell's row and a non-empty
                            // stored list. A null or empty list falls through to the error log.
                            NorvoNor.Logger.Log("Dynamic column", LogLevel.Debug);
                            // The slot index is the column offset from the dropdown's start:
                            // StartColumn 3 and a pick in column 5 give index 2. An index within
                            // the list replaces that entry, and any index at or past the end
                            // appends, so gaps are not padded.
                            int index = nCurrentCol - NeonGlobals.m_oLastDropdownEnum.StartColumn;
                            if (index < listMembers.Count())
                                listMembers[index] = oSelectedMember;
                            else
                                listMembers.Add(oSelectedMember);
                        }
                        // CASE 2 : IF we select form a Single Column
                        else if (NeonGlobals.m_oLastDropdownEnum.ColumnCount == 1
                            && NeonGlobals.m_oLastDropdownEnum.RowCount >= 1
                            && NeonGlobals.m_oLastDropdownEnum.StartColumn == nCurrentCol &&
                            listMembers != null && listMembers.Count() > 0)
                        {
                            NorvoNor.Logger.Log("Dynamic row", LogLevel.Debug);
                            // Same mapping by row offset: StartRow 10 and a pick in row 12 give
                            // index 2.
                            int index = nCurrentRow - NeonGlobals.m_oLastDropdownEnum.StartRow;
                            if (index < listMembers.Count())
                                listMembers[index] = oSelectedMember;
                            else
                                listMembers.Add(oSelectedMember);
                        }
                        else
                        {
                            // No slot is updated here, but the unchanged list is still stored and
                            // the change still forwarded below.
                            NorvoNor.Logger.Log("ERROR while matching the DropDown for selected member", LogLevel.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A cell before the start gives a negative index, and the list access
                        // throws. The exception is logged here and the list is stored as it
                        // stands.
                        NorvoNor.Logger.Log(ex.ToString(), LogLevel.Error);
                    }

                    /////////////////////////////////
                    // Send this down to worksheet
                    /////////////////////////////////
                    NeonGlobals.m_oLastDropdownEnum.SetDropDownSingleSelectMembers(listMembers);

                    // Forwards the edit to the add-in's sheet-change handling for this cell and
                    // its sheet.
                    ThisAddIn.OnSheetChangeGrid(NeonGlobals.m_oLastDropdownRange, NeonGlobals.m_oLastDropdownRange.Parent);

                    if (NeonGlobals.m_oLastDropdownEnum != null)
                    {
                        string sRefreshOp = "PressRefresh";
                        // Copy the global into a local so the queued refresh keeps this dropdown
                        // even if OnMemberSelectorClose clears the global before it runs.
                        ZenroRa.RangeProcessor.ExcelRangeObject oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { DropDownListDlg.AutoRefresh(oLastDropdownEnum, sRefreshOp); }));
                    }
                }
            }
        }

        /// <summary>
        /// Handles a multi pick from the flat list dialog. It writes the joined members as text,
        /// stores them on the dropdown, forwards the change, rebinds the sheet's view content to
        /// the analysis ranges and object, and queues a refresh.
        /// </summary>
        private static void OnDropDownMembersSelected(System.Collections.Generic.List<DropDownMemberInfo> listSelectedMembers)
        {
            using (PauseExcelWindowRedrawsAndEvents oPause = new PauseExcelWindowRedrawsAndEvents(/*bPauseRedraw = */ false, /*bPauseUIEvents =*/  true))
            {
                if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownRange))
                {
                    //
                    // Multiselect
                    //
                    NeonGlobals.m_oLastDropdownRange.Value = "'" + DropDownMemberInfo.ToString(listSelectedMembers);
                    NeonGlobals.m_oLastDropdownEnum.SetMultiselectMembers(listSelectedMembers);
                    ThisAddIn.OnSheetChangeGrid(NeonGlobals.m_oLastDropdownRange, NeonGlobals.m_oLastDropdownRange.Parent);
                    // The worksheet content is saved again with SetBinding. Nothing is rebound
                    // when the sheet has no content or no view.
                    ZenroRa.RangeProcessor.Worksheet2ContentBinding.WorksheetContent oContent = Ribbon.GetNeonSheetContent();
                    if (NeonExtensions.NotNull(oContent))
                    {
                        ZenroRa.RangeProcessor.Worksheet2ContentBinding.ViewContent oView = oContent.GetViewContent(); 
                        if (NeonExtensions.NotNull(oView))
                        {
                            oView.m_oExcelRanges = NeonGlobals.analysisExcelRanges;
                            oView.m_oUIRanges = NeonGlobals.analysisObject;
                            ZenroRa.RangeProcessor.Worksheet2ContentBinding.SetBinding(oContent);
                        }
                    }
                }

                //refresh if AutoRefresh is set
                if (!(NeonGlobals.m_oLastDropdownEnum == null))
                {
                    //Workaround to make sure the matrix is refreshed (might not be the best solution)
                    if (NeonGlobals.currentSubMenuSelection == "DesignVariables")
                    {
                        // Only cells B2 and B3 on the DesignVariables page trigger the write of 1
                        // into B4 of the active sheet.
                        if (NeonGlobals.m_oLastDropdownRange.Column == 2)
                        {
                            if (NeonGlobals.m_oLastDropdownRange.Row == 2 || NeonGlobals.m_oLastDropdownRange.Row == 3)
                            {
                                Worksheet oWorksheet = NeonGlobals.excelApplication.ActiveSheet;
                                oWorksheet.Cells[4, 2].Value2 = 1;
                            }
                        }
                    }

                    // Unlike the tree dialog handlers, the flat list handlers always queue
                    // PressRefresh, whatever the workbook's auto refresh setting.
                    string sRefreshOp = "PressRefresh";
                    ZenroRa.RangeProcessor.ExcelRangeObject oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { DropDownListDlg.AutoRefresh(oLastDropdownEnum, sRefreshOp); }));
                }
            }
        }

        /// <summary>
        /// Applies a single member chosen by name. POV cells get their formula rebuilt with the new
        /// selection, while other cells get the text written and forwarded. The refresh operation
        /// then follows the workbook's POV auto refresh setting.
        /// </summary>
        private static void OnMemberSelected(string sSelectedMember)
        {
            using (PauseExcelWindowRedrawsAndEvents oPause = new PauseExcelWindowRedrawsAndEvents(/*bPauseRedraw = */ false, /*bPauseUIEvents =*/  true))
            {
                if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownRange))
                {
                    //Case of POV datapoint (no tree nor memberselector)
                    if (NeonGlobals.m_oLastDropdownEnum != null && NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonPOVFormulaID)
                    {
                        // The data point is re-parsed from the cell's current formula.
                        // SetSelection changes it, and SetRangeNeonFormula writes it back with an
                        // empty third argument.
                        ZenroRa.UiApi.UiDataPoint oDataPoint = ZenroRa.UiApi.UiDataPoint.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeNeonFormulaDefinition(NeonGlobals.m_oLastDropdownRange));
                        if (oDataPoint != null)
                        {
                            oDataPoint.SetSelection(sSelectedMember);
                        }
                        ZenroRa.RangeProcessor.RangeProcessorExcel.SetRangeNeonFormula(NeonGlobals.m_oLastDropdownRange, oDataPoint, "");
                    }
                    else
                    {
                        NeonGlobals.m_oLastDropdownRange.Value = "'" + sSelectedMember;
                        //
                        // Send this down to worksheet
                        //
                        ThisAddIn.OnSheetChangeGrid(NeonGlobals.m_oLastDropdownRange, NeonGlobals.m_oLastDropdownRange.Parent);
                    }
                    //refresh if AutoRefresh is set
                    if (NeonGlobals.m_oLastDropdownEnum != null)
                    {
                        string sRefreshOp = "PressRefreshDropdown";
                        NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh eAutorefresh = NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.GetPOVAutorefresh((Microsoft.Office.Interop.Excel.Workbook)NeonGlobals.m_oLastDropdownRange.Parent.Parent);
                        // Refresh scope follows the workbook's POV auto refresh setting: Document
                        // refreshes everything, otherwise the dropdown's sheet.
                        if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Document)
                            sRefreshOp = "PressRefreshAll";
                        else if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Sheet)
                            sRefreshOp = "PressRefreshDropdown";
                        // Any setting other than Document or Sheet, such as Off, keeps the default
                        // PressRefreshDropdown. The local copy lets the queued call see the
                        // dropdown even after the global is cleared.
                        ZenroRa.RangeProcessor.ExcelRangeObject oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { MemberSelectorDlg.AutoRefresh(oLastDropdownEnum, sRefreshOp); }));
                    }
                }
            }
        }

        /// <summary>
        /// Tree dialog callback for a single member. POV cells are handled as in OnMemberSelected.
        /// Other cells also store the member at the cell's slot in the dropdown's single-select
        /// list, using the same row and column offset rules as OnDropDownMemberSelected.
        /// </summary>
        private static void OnMemberSelectedAlt(SelectedMember oSelectedMember)
        {
            using (PauseExcelWindowRedrawsAndEvents oPause = new PauseExcelWindowRedrawsAndEvents(/*bPauseRedraw = */ false, /*bPauseUIEvents = */ true))
            {
                if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownRange))
                {
                    //Case of POV datapoint (no tree nor memberselector)
                    if (NeonGlobals.m_oLastDropdownEnum != null && NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonPOVFormulaID)
                    {
                        ZenroRa.UiApi.UiDataPoint oDataPoint = ZenroRa.UiApi.UiDataPoint.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeNeonFormulaDefinition(NeonGlobals.m_oLastDropdownRange));
                        if (oDataPoint != null)
                        {
                            oDataPoint.SetSelection(oSelectedMember.Member);
                        }
                        ZenroRa.RangeProcessor.RangeProcessorExcel.SetRangeNeonFormula(NeonGlobals.m_oLastDropdownRange, oDataPoint, "");
                    }
                    else
                    {
                        NeonGlobals.m_oLastDropdownRange.Value = "'" + oSelectedMember.Member;

                        Microsoft.Office.Interop.Excel.Range oRange = NeonGlobals.m_oLastDropdownRange;
                        int nCurrentRow = oRange.Cells.Row;
                        int nCurrentCol = oRange.Cells.Column;
                        // The slot lookup mirrors GetMemberSelectionList, so a member stored here
                        // is what that method returns the next time this cell opens the tree
                        // dialog.
                        List<SelectedMember> listMembers = NeonGlobals.m_oLastDropdownEnum.GetSingleSelectMembers();
                        try
                        {
                            //
                            // 2 Dynamic Cases
                            //
                            // CASE 1 : If we select from a Single Row
                            if (NeonGlobals.m_oLastDropdownEnum.RowCount == 1
                                && NeonGlobals.m_oLastDropdownEnum.ColumnCount >= 1
                                && NeonGlobals.m_oLastDropdownEnum.StartRow == nCurrentRow &&
                                listMembers != null && listMembers.Count() > 0)
                            {
                                NorvoNor.Logger.Log("Dynamic column", LogLevel.Debug);
                                // Example: StartColumn 2 and a pick in column 4 give index 2, so a
                                // two-entry list gets the member appended as its third entry.
                                int index = nCurrentCol - NeonGlobals.m_oLastDropdownEnum.StartColumn;
                                if (index < listMembers.Count())
                                    listMembers[index] = oSelectedMember;
                                else
                                    listMembers.Add(oSelectedMember);
                            }
                            // CASE 2 : IF we select form a Single Column
                            else if (NeonGlobals.m_oLastDropdownEnum.ColumnCount == 1
                                && NeonGlobals.m_oLastDropdownEnum.RowCount >= 1
                                && NeonGlobals.m_oLastDropdownEnum.StartColumn == nCurrentCol &&
                                listMembers != null && listMembers.Count() > 0)
                            {
                                NorvoNor.Logger.Log("Dynamic row", LogLevel.Debug);
                                // Row offset from StartRow, with the same replace-or-append rule.
                                int index = nCurrentRow - NeonGlobals.m_oLastDropdownEnum.StartRow;
                                if (index < listMembers.Count())
                                    listMembers[index] = oSelectedMember;
                                else
                                    listMembers.Add(oSelectedMember);
                            }
                            else
                            {
                                // An unmatched cell leaves the list unchanged, and it is still
                                // stored below.
                                NorvoNor.Logger.Log("ERROR while matching the DropDown for selected member", LogLevel.Error);
                            }
                        } catch (Exception ex)
                        {
                            NorvoNor.Logger.Log(ex.ToString(), LogLevel.Error);
                        }
                        // Stored after every outcome of the try, whether the list changed or not.
                        NeonGlobals.m_oLastDropdownEnum.SetSingleSelectMembers(listMembers);


                        //
                        // Send this down to worksheet
                        //
                        ThisAddIn.OnSheetChangeGrid(NeonGlobals.m_oLastDropdownRange, NeonGlobals.m_oLastDropdownRange.Parent);
                    }
                    //refresh if AutoRefresh is set
                    if (NeonGlobals.m_oLastDropdownEnum != null)
                    {
                        // Same refresh choice as OnMemberSelected: Document gives PressRefreshAll,
                        // and everything else gives PressRefreshDropdown.
                        string sRefreshOp = "PressRefreshDropdown";
                        NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh eAutorefresh = NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.GetPOVAutorefresh((Microsoft.Office.Interop.Excel.Workbook)NeonGlobals.m_oLastDropdownRange.Parent.Parent);
                        if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Document)
                            sRefreshOp = "PressRefreshAll";
                        else if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Sheet)
                            sRefreshOp = "PressRefreshDropdown";
                        ZenroRa.RangeProcessor.ExcelRangeObject oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { MemberSelectorDlg.AutoRefresh(oLastDropdownEnum, sRefreshOp); }));
                    }
                }
            }
        }

        /// <summary>
        /// Tree dialog callback that returns the member previously stored for the pending cell's
        /// slot. It returns null when the name is empty, when the cell lies past the stored list,
        /// or when the cell is outside the dropdown's row or column. sSelectedName is only checked
        /// for emptiness; the lookup itself goes by cell position.
        /// </summary>
        public static SelectedMember GetMemberSelectionList(String sSelectedName)
        {
            if (String.IsNullOrEmpty(sSelectedName))
            {
                return null;
            }
            // The range is read outside the try, so a null pending range raises to the caller
            // instead of returning null.
            Microsoft.Office.Interop.Excel.Range oRange = NeonGlobals.m_oLastDropdownRange;
            int nCurrentRow = oRange.Cells.Row;
            int nCurrentCol = oRange.Cells.Column;
            try
            {
                List<SelectedMember> listMembers = NeonGlobals.m_oLastDropdownEnum.GetSingleSelectMembers();
                // CASE 1 : If we select from a Single Row
                if (NeonGlobals.m_oLastDropdownEnum.RowCount == 1
                    && NeonGlobals.m_oLastDropdownEnum.ColumnCount >= 1
                    && NeonGlobals.m_oLastDropdownEnum.StartRow == nCurrentRow &&
                    listMembers != null && listMembers.Count() > 0)
                {
                    NorvoNor.Logger.Log("Dynamic column", LogLevel.Info);
                    // Example: StartColumn 3, a cell in column 4 and a three-entry list return
                    // entry 1; column 7 gives index 4 and returns null.
                    int index = nCurrentCol - NeonGlobals.m_oLastDropdownEnum.StartColumn;
                    if (index < listMembers.Count())
                        return listMembers[index];
                    else
                        return null;
                }
                // CASE 2 : IF we select form a Single Column
                else if (NeonGlobals.m_oLastDropdownEnum.ColumnCount == 1
                    && NeonGlobals.m_oLastDropdownEnum.RowCount >= 1
                    && NeonGlobals.m_oLastDropdownEnum.StartColumn == nCurrentCol &&
                    listMembers != null && listMembers.Count() > 0)
                {
                    NorvoNor.Logger.Log("Dynamic Row", LogLevel.Info);
                    // Row variant: the index is the row offset from StartRow, with the same bound
                    // check.
                    int index = nCurrentRow - NeonGlobals.m_oLastDropdownEnum.StartRow;
                    if (index < listMembers.Count())
                        return listMembers[index];
                    else
                        return null;
                }
                else
                {
                    // Logged at Error level despite the warning text; the method then returns
                    // null.
                    NorvoNor.Logger.Log("WARNING! No cell matching the DropDown for selected member", LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a negative index hitting the list, are logged and turn into
                // a null result.
                NorvoNor.Logger.Log(ex.ToString(), LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Counterpart of GetMemberSelectionList for the flat list dialog. It reads the
        /// DropDownMemberInfo list that OnDropDownMemberSelected writes and returns null in the
        /// same cases.
        /// </summary>
        public static DropDownMemberInfo GetDropDownMemberSelectionList(String sSelectedName)
        {
            if (String.IsNullOrEmpty(sSelectedName))
            {
                return null;
            }
            // As above, these range reads sit outside the try, so a null pending range raises to
            // the caller.
            Microsoft.Office.Interop.Excel.Range oRange = NeonGlobals.m_oLastDropdownRange;
            int nCurrentRow = oRange.Cells.Row;
            int nCurrentCol = oRange.Cells.Column;
            try
            {
                List<DropDownMemberInfo> listMembers = NeonGlobals.m_oLastDropdownEnum.GetDropDownSingleSelectMembers();
                // CASE 1 : If we select from a Single Row
                if (NeonGlobals.m_oLastDropdownEnum.RowCount == 1
                    && NeonGlobals.m_oLastDropdownEnum.ColumnCount >= 1
                    && NeonGlobals.m_oLastDropdownEnum.StartRow == nCurrentRow &&
                    listMembers != null && listMembers.Count() > 0)
                {
                    NorvoNor.Logger.Log("Dynamic column", LogLevel.Info);
                    // Column offset from StartColumn; an index at or past the list end returns
                    // null.
                    int index = nCurrentCol - NeonGlobals.m_oLastDropdownEnum.StartColumn;
                    if (index < listMembers.Count())
                        return listMembers[index];
                    else
                        return null;
                }
                // CASE 2 : IF we select form a Single Column
                else if (NeonGlobals.m_oLastDropdownEnum.ColumnCount == 1
                    && NeonGlobals.m_oLastDropdownEnum.RowCount >= 1
                    && NeonGlobals.m_oLastDropdownEnum.StartColumn == nCurrentCol &&
                    listMembers != null && listMembers.Count() > 0)
                {
                    NorvoNor.Logger.Log("Dynamic Row", LogLevel.Info);
                    // Row offset from StartRow, with the same bound check.
                    int index = nCurrentRow - NeonGlobals.m_oLastDropdownEnum.StartRow;
                    if (index < listMembers.Count())
                        return listMembers[index];
                    else
                        return null;
                }
                else
                {
                    NorvoNor.Logger.Log("WARNING! No cell matching the DropDown for selected member", LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method falls through to null.
                NorvoNor.Logger.Log(ex.ToString(), LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Tree dialog callback for several members. POV cells keep the dimension key but blank its
        /// member and take the whole list as their selection. Other cells get the joined list as
        /// text, the list stored as the multiselect members, the change forwarded and the view
        /// binding saved again.
        /// </summary>
        private static void OnMembersSelected(System.Collections.Generic.List<NorvoNor.MemberSelectorTreeDlg.SelectedMember> listSelectedMembers)
        {
            using (PauseExcelWindowRedrawsAndEvents oPause = new PauseExcelWindowRedrawsAndEvents(/*bPauseRedraw = */ false, /*bPauseUIEvents =*/  true))
            {
                if (!NeonExtensions.IsNull(NeonGlobals.m_oLastDropdownRange))
                {
                    //Case of POV datapoint (no tree nor memberselector)
                    if (NeonGlobals.m_oLastDropdownEnum != null && NeonGlobals.m_oLastDropdownEnum.Id == m_sNeonPOVFormulaID)
                    {
                        ZenroRa.UiApi.UiDataPoint oDataPoint = ZenroRa.UiApi.UiDataPoint.FromNeonFormula(ZenroRa.RangeProcessor.RangeProcessorExcel.GetRangeNeonFormulaDefinition(NeonGlobals.m_oLastDropdownRange));
                        if (oDataPoint != null)
                        {
                            // The first key is the single dimension the POV picker was opened for.
                            // Its member is emptied and selection is replaced with the picked list
                            // before the formula is written back.
                            oDataPoint.members[oDataPoint.members.Keys.First()] = "";
                            oDataPoint.selection = listSelectedMembers;
                        }
                        ZenroRa.RangeProcessor.RangeProcessorExcel.SetRangeNeonFormula(NeonGlobals.m_oLastDropdownRange, oDataPoint, "");
                    }
                    else
                    {
                        //
                        // Multiselect
                        //
                        NeonGlobals.m_oLastDropdownRange.Value = "'" + NorvoNor.MemberSelectorTreeDlg.SelectedMember.ToString(listSelectedMembers, true, 100);
                        NeonGlobals.m_oLastDropdownEnum.SetMultiselectMembers(listSelectedMembers);
                        ThisAddIn.OnSheetChangeGrid(NeonGlobals.m_oLastDropdownRange, NeonGlobals.m_oLastDropdownRange.Parent);
                        // As in OnDropDownMembersSelected, the view content is pointed at the
                        // analysis ranges and object and saved with SetBinding; a missing content
                        // or view skips this.
                        ZenroRa.RangeProcessor.Worksheet2ContentBinding.WorksheetContent oContent = Ribbon.GetNeonSheetContent();
                        if (NeonExtensions.NotNull(oContent))
                        {
                            ZenroRa.RangeProcessor.Worksheet2ContentBinding.ViewContent oView = oContent.GetViewContent();
                            if (NeonExtensions.NotNull(oView))
                            {
                                oView.m_oExcelRanges = NeonGlobals.analysisExcelRanges;
                                oView.m_oUIRanges = NeonGlobals.analysisObject;
                                ZenroRa.RangeProcessor.Worksheet2ContentBinding.SetBinding(oContent);
                            }
                        }
                    }
                    //refresh if AutoRefresh is set
                    if (NeonGlobals.m_oLastDropdownEnum != null)
                    {
                        // The refresh choice follows the workbook's POV setting: Document gives
                        // PressRefreshAll, and anything else gives PressRefreshDropdown.
                        string sRefreshOp = "PressRefreshDropdown";
                        NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh eAutorefresh = NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.GetPOVAutorefresh((Microsoft.Office.Interop.Excel.Workbook)NeonGlobals.m_oLastDropdownRange.Parent.Parent);
                        if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Document)
                            sRefreshOp = "PressRefreshAll";
                        else if (eAutorefresh == NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.POVAutoRefresh.Sheet)
                            sRefreshOp = "PressRefreshDropdown";
                        ZenroRa.RangeProcessor.ExcelRangeObject oLastDropdownEnum = NeonGlobals.m_oLastDropdownEnum;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued((Action)(() => { MemberSelectorDlg.AutoRefresh(oLastDropdownEnum, sRefreshOp); }));
                    }
                }
            }
    }

        /// <summary>
        /// Runs when a dialog closes, whether or not a member was picked. After this, later
        /// callbacks find no pending range, while refreshes already queued hold their own local
        /// copy of the dropdown.
        /// </summary>
        private static void OnMemberSelectorClose(Boolean bMemberSelected)
        {
            NeonGlobals.m_oLastDropdownRange = null;
            NeonGlobals.m_oLastDropdownEnum = null;
        }

        /// <summary>
        /// Dispatcher target queued by ShowDropDownFromRibbon. Any exception from choosing or
        /// opening a dialog is caught and shown to the user rather than escaping the queued call.
        /// </summary>
        private static void ShowInSheetDropdownOrBeginDragDrop()
        {
            try
            {
                ShowMemberSelectorDropdown();
            }
            catch (Exception ex)
            {
                NorvoNor.UserNotification.ShowMessage(ex);
            }
        }
    }
}
