/*
 * Exposes a COM-visible automation surface for the Excel add-in: connecting to and disconnecting
 * from the server, handing out a shared adhoc view and modelator, refreshing open content,
 * locating cells, and worksheet functions that return data, metadata, calculated values or
 * comments. The adhoc view and modelator are held in static fields, so every instance of this
 * class shares them. Most entry points catch exceptions themselves: automation calls show a
 * message, while the cell functions return error text so Excel displays it in the cell. The cell
 * functions first check for cancellation and return the not-in-cache resource text when that check
 * throws. Several methods run their work on the main UI thread.
 */
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using NorvoNor;
using NorvoNor.Helpers;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;

namespace ZenroRa
{
    // ------------------------- NEON INTEROP COMMON -------------------------- //
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1B3C65F8-B50D-4E93-8C95-07A06D2F63C4")]
    public class Common : ICommon
    {       
        #region desktop automation
        /// <summary>
        /// Created on first use by GetAdhocView and then reused by every later call and every
        /// instance.
        /// </summary>
        private static AdhocView m_oAdhocView = null;
        /// <summary>
        /// Created lazily by GetModelator with the first requesting instance passed in.
        /// </summary>
        static IModelator m_modelator = null;

        public void Connect(string sAPIUrl, string sUserName, string sPassword, string sApp)
        {
            try
            {
                // When a session is already open for the same server URL, user name and tenant,
                // the call returns early. Any other open session is closed before logging in
                // again.
                if (ServerConnectivity.IsConnected(false))
                {
                    if (NeonGlobals.serverUrl == sAPIUrl && NeonGlobals.userName == sUserName && NeonGlobals.selectedTenant == sApp)
                        return;

                    ServerConnectivity.Disconnect();
                }

                var uiLogin = new ZenroRa.UiApi.UiLogin();
                uiLogin.username = sUserName;
                uiLogin.password = sPassword;
                uiLogin.tenantCode = sApp;

                // The login endpoint returns the token as a JSON string literal, so its double
                // quotes are stripped before the token is passed on.
                String sAuthToken = ApiHelper.Execute<string>(sAPIUrl + "/api/login", "POST", string.Empty, string.Empty, uiLogin).Replace("\"", string.Empty);
                SSOLoginDlg.Connect(sAuthToken, sAPIUrl, false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                if (ServerConnectivity.IsConnected(false))
                {
                    ServerConnectivity.Disconnect();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public static void CheckConnection()
        {
            try
            {
                // The thrown exception is caught by the handler below and only shown to the user,
                // so nothing propagates to the caller.
                if (!ServerConnectivity.IsConnected(false))
                    throw new Exception("Connection to server is required before the SpotlightXL automation is allowed");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public IAdhocView GetAdhocView()
        {
            try
            {
                CheckConnection();
                // The view is created only once and then shared. A failure is shown to the user,
                // and whatever the field holds is still returned.
                if (m_oAdhocView.IsNull())
                    m_oAdhocView = new AdhocView();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return m_oAdhocView;
        }

        public void RefreshAllEBR()
        {
            // Each of these three methods refreshes the open worksheets bound to one content type.
            Ribbon.RefreshContentType(Worksheet2ContentBinding.WorksheetContentTypes.NoNeonContent);
        }

        public void RefreshAllOpenReports()
        {
            Ribbon.RefreshContentType(Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport);
        }

        public void RefreshAllOpenViews()
        {
            Ribbon.RefreshContentType(Worksheet2ContentBinding.WorksheetContentTypes.Adhoc);
        }

        public Range FindCell(string sCellValue)
        {
            Range fndRng = null;

            try
            {
                // Searches the application's cells for a whole-cell, case-insensitive match, row
                // by row. Excel's Find yields null when nothing matches, and an exception also
                // leaves null.
                fndRng = NeonGlobals.excelApplication.Cells.Find(sCellValue,
                    LookAt: Microsoft.Office.Interop.Excel.XlLookAt.xlWhole, SearchOrder: Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows, SearchDirection: Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext, MatchCase: false, SearchFormat: false);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return fndRng;
        }

        public bool ActivateCell(string sCellValue)
        {
            bool b_found = false;

            try
            {
                Range fndRng = FindCell(sCellValue);
                // Reports true only when FindCell returned a range, and that cell is then
                // selected.
                if (!fndRng.IsNull())
                {
                    b_found = true;
                    fndRng.Select();
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return b_found;
        }
        #endregion
        #region Ebr UDF interface
        public object NeonData(object oSetData, string sDefinition)
        {
            try
            {
                try
                {
                    // Any exception from the cancellation check turns into the not-in-cache text,
                    // so the cell shows a placeholder instead of an error.
                    ProgressScope.CheckCancelled();
                }
                catch
                {
                    return Properties.Resources.NEON_Formula_Value_NotInCache;
                }

                // The definition is passed by ref, so the delimiter-free text is what gets parsed.
                RangeProcessorExcel.RemoveExcelDefinitionDelimiter(ref sDefinition);

                ZenroRa.UiApi.UiDataPoint oDataPoint = ZenroRa.UiApi.UiDataPoint.FromNeonFormula(sDefinition);
                // A null parse result means the text is not a valid formula, which produces the
                // fixed syntax message. The set-data argument goes to GetData unchanged.
                if (oDataPoint != null)
                    return oDataPoint.GetData(oSetData);

                return "SpotlightXL - incorrect formula syntax";
            }
            catch (Exception ex)
            {
                return HandleEBRException(ex);
            }
        }

        /// <summary>
        /// Builds the text returned into a cell on failure. For example, an exception with message
        /// "Timeout" gives "&lt;error resource&gt; - Timeout", and a null exception gives the
        /// resource text alone.
        /// </summary>
        string HandleEBRException(Exception oEx)
        {
            if (oEx == null)
                return Properties.Resources.NEON_Formula_Value_Error;

            return string.Format("{0} - {1}", Properties.Resources.NEON_Formula_Value_Error, oEx.Message);
        }

        public object NeonMetadata(string sDefinition)
        {
            try
            {
                try
                {
                    ProgressScope.CheckCancelled();
                }
                catch
                {
                    return Properties.Resources.NEON_Formula_Value_NotInCache;
                }

                RangeProcessorExcel.RemoveExcelDefinitionDelimiter(ref sDefinition);

                ZenroRa.UiApi.UiDataPoint oDataPoint = ZenroRa.UiApi.UiDataPoint.FromNeonFormula(sDefinition);
                if (oDataPoint != null)
                {
                    // Same path as NeonData, except GetData receives null instead of
                    // caller-supplied set data.
                    return oDataPoint.GetData(null);
                }

                return "SpotlightXL - incorrect formula syntax";
            }
            catch (Exception ex)
            {
                return HandleEBRException(ex);
            }
        }

        public IModelator GetModelator()
        {
            try
            {
                // Lazy creation in a static field: the Common instance passed in on the first call
                // is the one the shared modelator keeps.
                if (m_modelator.IsNull())
                    m_modelator = new Modelator(this);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return m_modelator;
        }

        public void RefreshData(string sPOVs, string sSubVars, bool bUseMainUIThread)
        {
            Action oAction = () =>
            {
                try
                {
                    // A false result from ForceReconnect ends the refresh silently, with no
                    // message.
                    if (ServerConnectivity.ForceReconnect() == false)
                        return;

                    // Both arguments are JSON arrays. The point-of-view list and
                    // substitution-variable runs are applied through ChartDataPOV for the duration
                    // of the refresh.
                    List<NorvoNor.UiApi.UiDataPoint> lstUiDataPoints = JsonConvert.DeserializeObject<List<NorvoNor.UiApi.UiDataPoint>>(sPOVs);
                    List<SubVarRun.SubVarRunInfo> lstSubVarRunInfos = JsonConvert.DeserializeObject<List<SubVarRun.SubVarRunInfo>>(sSubVars);
                    // The scopes are disposed in reverse order after the refresh: first
                    // ChartDataPOV, then the progress bar, then redraws and events are restored.
                    using (new PauseExcelWindowRedrawsAndEvents())
                    using (new DisableProgressBarTemporarily())
                    using (new ChartDataPOV(lstUiDataPoints, lstSubVarRunInfos))
                    {
                        ThisAddIn.EnableNeonUDFAddinInEmbeddedMode();
                        NeonFormulaDataStorage.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    UserNotification.ShowMessage(ex);
                }
            };

            // The caller chooses between marshalling to the main UI thread and running
            // synchronously on the current thread.
            if (bUseMainUIThread)
                MainUIThread.Invoke(oAction);
            else
                oAction?.Invoke();
        }
        #endregion

        #region Neon UDF from SpotlightAdmin
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an ICommon reference,
        /// such as a COM client.
        /// </summary>
        void ICommon.OpenAdhocFromCells(string sListCells)
        {
            MainUIThread.Invoke(() =>
            {
                try
                {
                    if (ServerConnectivity.ForceReconnect() == false)
                        return;

                    using (new PauseExcelWindowRedrawsAndEvents())
                    using (new ProgressScope(false, Properties.Resources.Progress_Title_Adhoc_Refresh))
                    {
                        List<NorvoNor.UiApi.UiDataPoint> lstUiDataPoints = JsonConvert.DeserializeObject<List<NorvoNor.UiApi.UiDataPoint>>(sListCells);
                        // An empty or null list leaves early, but still from inside the using
                        // blocks, so the redraw pause and progress scope are disposed normally.
                        if (lstUiDataPoints.IsNull() || lstUiDataPoints.Count == 0)
                            return;

                        Worksheet sheetAdhoc = Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdAdhoc, true);
                        sheetAdhoc.Activate();

                        // Switches the menu to the adhoc view runner only when it is not already
                        // active, so an open view is not toggled again.
                        if (NeonGlobals.currentSubMenuSelection != "RunAdhocView")
                        {
                            NeonGlobals.currentMenuSelection = "AdhocAnalysis";
                            Ribbon.OnSubMenuToggleActionEx("RunAdhocView");
                        }

                        // Only the first data point is used: its model becomes the current view's
                        // model, and the same point opens the adhoc analysis.
                        string sModelName = lstUiDataPoints[0].model;
                        NeonGlobals.ChangeCurrentView("", "", sModelName, false, false);

                        NorvoNor.UiApi.UiDataPoint oDataPoint = lstUiDataPoints[0];
                        NeonGlobals.analysisObject = UiApi.AdhocAnalysisApi.OpenInExcel(NeonGlobals.serverUrl, NeonGlobals.authToken, oDataPoint);
                        RangeProcessorExcel.populateGridRangeAndSetViewBinding(RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.analysisObject), true, true);
                        ThisAddIn.OnNeonSheetActivate();

                        Range range = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(sheetAdhoc, true);
                        // A single index into Cells counts row by row, so the index equal to the
                        // cell count is the bottom-right cell of the used range. For a 3x4 range,
                        // index 12 is the last cell.
                        range.Cells[range.Cells.CountLarge].Select();
                    }
                }
                catch (Exception ex)
                {
                    UserNotification.ShowMessage(ex);
                }
            }, true);
        }

        /// <summary>
        /// Instance field reset on each PasteChartData call. It holds the result so that the early
        /// return and the error path both yield the same value.
        /// </summary>
        string sDataRange = "";
        public string PasteChartData(string sFormulas)
        {
            sDataRange = "";

            try
            {
                if (ServerConnectivity.ForceReconnect() == false)
                    return sDataRange;

                using (new PauseExcelWindowRedrawsAndEvents())
                using (new DisableProgressBarTemporarily())
                {
                    ThisAddIn.EnableNeonUDFAddinInEmbeddedMode();
                    Worksheet oSheetNeonData = NeonGlobals.excelApplication.ActiveSheet;

                    // The active sheet is cleared and A1 selected before the formulas from the
                    // JSON payload are pasted.
                    RangeProcessorExcel.ClearSheet(oSheetNeonData, true);

                    oSheetNeonData.Range["A1"].Select();
                    CopyPaste.FormulasInfo oFormulasInfo = JsonConvert.DeserializeObject<CopyPaste.FormulasInfo>(sFormulas);
                    CopyPaste.PasteFormulas(oFormulasInfo);

                    NeonFormulaDataStorage.NeonFormulasData.SetContext(null);

                    Range oRangeUsed = ExcelShared.RangeProcessor.ExcelRangeHelper.GetTrueUsedRange(oSheetNeonData, false);
                    // Quotes the sheet name and uses A1 style with absolute references. For
                    // example, a sheet named Data with used cells A1 to C5 gives 'Data'!$A$1:$C$5.
                    // An empty string is returned when reconnecting fails or an exception occurs.
                    sDataRange = string.Format("'{0}'!{1}", oSheetNeonData.Name, oRangeUsed.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]);
                }
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return sDataRange;
        }

        public bool LoadNeonFormulasInEmbeddedMode()
        {
            // Exceptions inside the action are discarded, and the method reports true whatever the
            // outcome.
            MainUIThread.Invoke(new Action(() =>
            {
                try
                {
                    ThisAddIn.EnableNeonUDFAddinInEmbeddedMode(false);
                }
                catch
                {
                }
            }));

            return true;
        }

        public void OpenFormulaManager(string sPOVs, string sSubVars)
        {
            MainUIThread.Invoke(new Action(() =>
            {
                try
                {
                    dynamic oSheetActive = NeonGlobals.excelApplication.ActiveSheet;
                    // Selects every cell of the active sheet before the formula manager opens.
                    oSheetActive.Cells.Select();//selecting cells first

                    List<NorvoNor.UiApi.UiDataPoint> lstUiDataPoints = JsonConvert.DeserializeObject<List<NorvoNor.UiApi.UiDataPoint>>(sPOVs);
                    List<SubVarRun.SubVarRunInfo> lstSubVarRunInfos = JsonConvert.DeserializeObject<List<SubVarRun.SubVarRunInfo>>(sSubVars);
                    // The point-of-view scope stays active while the manager form is open. The
                    // DoEvents loop keeps the UI thread pumping messages until the form is no
                    // longer created, and only then disposes ChartDataPOV.
                    using (new ChartDataPOV(lstUiDataPoints, lstSubVarRunInfos))
                    {
                        NeonFormulaManager frm = Ribbon.ShowNeonFormulaManager();
                        while (frm != null && frm.Created) System.Windows.Forms.Application.DoEvents();
                    }
                }
                catch
                {
                }
            }));
        }

        public object NeonCalcFormula(string formula)
        {
            try
            {
                try
                {
                    ProgressScope.CheckCancelled();
                }
                catch
                {
                    return Properties.Resources.NEON_Formula_Value_NotInCache;
                }

                // The calling cell's address, for example "$B$3", is the key into
                // formulaAttachmentCells. Any exception from the lookup is returned as error text
                // through HandleEBRException.
                string sCellAddress = NeonGlobals.excelApplication.Caller.Address;
                return NeonGlobals.formulaAttachmentCells[sCellAddress].value;
            }
            catch (Exception ex)
            {
                return HandleEBRException(ex);
            }
        }

        public object NeonComments(string sDefinition)
        {
            try
            {
                try
                {
                    ProgressScope.CheckCancelled();
                }
                catch
                {
                    return Properties.Resources.NEON_Formula_Value_NotInCache;
                }

                // Uses a different delimiter removal than NeonData. The parsed formula also
                // receives the calling cell's address, and a null parse result gives the syntax
                // message.
                RangeProcessorExcel.RemoveExcelCEDefinitionDelimiter(ref sDefinition);

                string sCellAddress = NeonGlobals.excelApplication.Caller.Address;
                UI.Comments.CommentExtractionFormula oCommentsFormula = UI.Comments.CommentExtractionFormula.FromNeonFormula(sDefinition, sCellAddress);
                if (oCommentsFormula != null)
                    return oCommentsFormula.GetComments();

                return "SpotlightXL - incorrect formula syntax";
            }
            catch (Exception ex)
            {
                return HandleEBRException(ex);
            }
        }
        #endregion
    }
}
