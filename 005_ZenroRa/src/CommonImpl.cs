/*
 * Adapts the shared INorvoNor contract to Excel. Each explicit interface member turns its loosely
 * typed dynamic or object arguments into Interop Range, Worksheet, Workbook or Window objects,
 * then forwards the work to Ribbon, NeonGlobals, CommonImplHelper, RangeProcessorExcel or
 * ExcelStorage. Much of the behaviour branches on two pieces of global state: whether the ribbon
 * is in Neon Excel formulas mode, and the content type of the active sheet (no Neon content,
 * formatted report run or design, adhoc, worksheet UI). Substitution-variable selections are
 * written to the same store that IsSubstVarsRun later reads, and then a refresh is queued. Page
 * and document values are named values on a sheet or workbook, and a null target falls back to the
 * active one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Newtonsoft.Json.Linq;
using ClickonceUpgradeInfra;
using ExcelShared.RangeProcessor;
using ZenroRa.RangeProcessor;
using NorvoNor;
using static NorvoNor.Helpers.CopyPaste;
using static NorvoNor.NeonFormulaManager;
using NorvoNor.UI.Substitution_Variables.Run;
// use alias to resolve ambiguous references
using UiApiUiObject = ZenroRa.UiApi.UiObject;
using UiApiNeonFormulasData = ZenroRa.UiApi.NeonFormulaDataStorage.NeonFormulasData;
using NorvoNor.UiApi;
using UiDataPoint = NorvoNor.UiApi.UiDataPoint;
using WorksheetContent = ZenroRa.RangeProcessor.Worksheet2ContentBinding.WorksheetContent;
using WorksheetContentTypes = ZenroRa.RangeProcessor.Worksheet2ContentBinding.WorksheetContentTypes;

namespace ZenroRa
{
    /// <summary>
    /// Excel implementation of INorvoNor, so the shared reporting logic can reach workbooks,
    /// sheets and cells through one interface.
    /// </summary>
    public class CommonImpl : INorvoNor
    {
        #region Member variables

        /// <summary>
        /// Created once with this object; the Comments property returns this same instance on every
        /// call.
        /// </summary>
        private CommentsImpl            m_oCommentsImpl = new CommentsImpl();
        /// <summary>
        /// Created once with this object; the DataHistory property returns this same instance on
        /// every call.
        /// </summary>
        private DataHistoryImpl         m_oDataHistoryIml = new DataHistoryImpl();

        #endregion

        //==============================================================================

        #region INorvoNor Members

        Int64 INorvoNor.Hwnd
        {
            get { return Globals.ThisAddIn.Application.Hwnd; }
        }

        bool INorvoNor.ApplicationReady
        {
            get { return NeonGlobals.excelApplication.Ready; }
        }

        string INorvoNor.ProductName
        {
            get { return Properties.Resources.Product_Name; }
        }

        dynamic INorvoNor.Application
        {
            get { return Globals.ThisAddIn.Application; }
        }

        OfficeApp INorvoNor.OfficeAppType
        {
            get { return OfficeApp.Excel; }
        }

        void INorvoNor.RibbonInvalidate()
        {
            Ribbon.invalidateControls();
        }

        /// <summary>
        /// The steps run in this order: re-enter the Neon sheet context, handle an environment
        /// switch (with a cleanup callback), show "what's new", and start the notification monitor
        /// last, using the server URL and auth token held at that moment.
        /// </summary>
        void INorvoNor.OnLogin()
        {
            ThisAddIn.OnNeonSheetActivate(true);
            UpgradeHandler.HandleApplicationEnvironmentSwitch(ThisAddIn.OnClickonceCleanup);

            // Is this the first time the user has logged on after installing / upgrading? Yes:  display "what's new"
            WhatsNew.Display();
            UiApi.AsyncNotificationMonitor.Start(NeonGlobals.serverUrl, NeonGlobals.authToken);
        }

        void INorvoNor.OnLogoff()
        {
            // Counterpart of the monitor start in OnLogin.
            UiApi.AsyncNotificationMonitor.Stop();
        }

        bool INorvoNor.IsNeonExcelFormulasMode()
        {
            return Ribbon.IsNeonExcelFormulasMode();
        }

        bool INorvoNor.IsExcelFormulaBasedSaveEnabled()
        {
            return NeonGlobals.IsExcelFormulaBasedSaveEnabled();
        }
        
        void INorvoNor.EnableMainWnd(bool bEnable, bool bSetFocus)
        {
            NeonFormulaAttributes.EnableExcel(bEnable, bSetFocus);
        }

        void INorvoNor.ActivateMainWnd()
        {
            NeonFormulaAttributes.ActivateExcelWnd();
        }
        
        dynamic INorvoNor.Selection
        {
            get { return Ribbon.GetSelectedRange(false); }
        }
        
        dynamic INorvoNor.ActiveDocument
        {
            get { return NeonGlobals.excelApplication.ActiveWorkbook; }
        }

        CustomTaskPaneCollection INorvoNor.CustomTaskPanes
        {
            get { return Globals.ThisAddIn.CustomTaskPanes; }
        }

        string INorvoNor.OfficeAppVersion
        {
            get { return NeonGlobals.excelApplication.Version; }
        }

        ICommentsCommon INorvoNor.Comments
        {
            get { return m_oCommentsImpl; }
        }
        
        IDataHistoryCommon INorvoNor.DataHistory
        {
            get { return m_oDataHistoryIml; }
        }

        /// <summary>
        /// Finds Neon formulas in a range with a strategy chosen by the active sheet's content
        /// type. Only the no-Neon-content path sets bNormalizationRequired to true. The formatted
        /// report run, design and no-content cases each use their own search; any other content
        /// type gives an empty list. A null result means no Range could be found at all.
        /// </summary>
        List<NeonFormulaInfo> INorvoNor.ListNeonFormulas(dynamic oSelection, UiDataPoint.Type eDataPointType, out bool bNormalizationRequired)
        {
            bNormalizationRequired = false;

            // A non-Range argument (for example a shape) makes the as-cast yield null, which sends
            // the method to the fallback below.
            Range oRange = oSelection as Range;
            if ( oRange.IsNull() )
            {
                // Fallback to Excel's own selection. If that is not a Range either, the method
                // returns null rather than an empty list. When the fallback succeeds, the search
                // covers the sheet's whole true used range, not just the selected cells, whereas
                // an explicit Range argument is searched as given.
                oRange = NeonGlobals.excelApplication.Selection as Range;
                if ( oRange.IsNull() )
                    return( null );

                // In a "table"?
                oRange = ExcelRangeHelper.GetTrueUsedRange(oRange.Parent);
            }

            List<NeonFormulaInfo> arNeonFormulas = new List<NeonFormulaInfo>();

            WorksheetContentTypes eContentType = Ribbon.GetNeonSheetContentType();
            // A sheet with no Neon content is searched as an EBR. Results from that path are the
            // only ones flagged for normalization.
            if (eContentType == WorksheetContentTypes.NoNeonContent)
            {
                // No neon content
                arNeonFormulas = CommonImplHelper.FindNeonFormulasInEBR(oRange, eDataPointType);

                bNormalizationRequired = true;
            }
            else if (eContentType == WorksheetContentTypes.FormattedReport)
            {
                // In a Formatted Report Run
                WorksheetContent oSheetContent = Ribbon.GetNeonSheetContent();
                // A report run also needs the sheet's stored reporting content to locate its
                // formulas.
                arNeonFormulas = CommonImplHelper.FindNeonFormulasInFormattedReportRun(oRange, oSheetContent.GetReportingContent(), eDataPointType);
            }
            else if (eContentType == WorksheetContentTypes.FormattedReportDesign)
            {
                // In a Formatted Report Design
                arNeonFormulas = CommonImplHelper.FindNeonFormulasInFormattedReportDesign(oRange, eDataPointType);
            }

            // In other cases, return an empty list.

            return arNeonFormulas;
        }

        /// <summary>
        /// Walks the comment-based formula cells of the active sheet's used range in reading order.
        /// Cascade-member cells of the same model get their cascade reference dimension replaced
        /// with the new data point's value for that dimension, and are then rewritten. Any
        /// exception is logged and swallowed, so a partial update can be left behind.
        /// </summary>
        void INorvoNor.UpdateDataBlock(UiDataPoint oNewDataPoint)
        {
            try
            {
                if ( oNewDataPoint.IsNull() )
                    return;

                Worksheet activeSheet = NeonGlobals.excelApplication.ActiveSheet;
                Range usedRange = activeSheet.UsedRange;
                if (usedRange.IsNull())
                {
                    return;
                }
                
                // The used range is recomputed from the sheet with GetTrueUsedRange. The
                // intersection below and the sort both work on this recomputed range.
                usedRange = ExcelRangeHelper.GetTrueUsedRange(usedRange.Parent);

                Range commentRanges = null;
                try
                {
                    // SpecialCells raises an exception when no cell has a comment. The catch below
                    // logs it and leaves commentRanges null, which later ends the method quietly.
                    using(new PauseExcelWindowRedrawsAndEvents(false, true))   
                        commentRanges = usedRange.SpecialCells(XlCellType.xlCellTypeComments);
                }
                catch (Exception e)
                {
                    //There are no comments
                    Logger.Log(e, LogLevel.Error);
                }

                if ( commentRanges.NotNull() )
                { 
                    //Get Comment ranges within Used Range only
                    commentRanges = NeonGlobals.excelApplication.Intersect(commentRanges, usedRange);
                }

                if(commentRanges.IsNull())
                    return;

                List<Range> arCells = new List<Range>();
                // The cells are copied into a list so they can be sorted. Enumerating a multi-area
                // range follows area order, not sheet order.
                foreach(Range oRange in commentRanges.Cells)
	            {
	                arCells.Add(oRange);
	            }

                // Sorting into row-major order matters because the flag set by a Member cell only
                // affects cells that come after it. For example, cells C1, B2 and A5 are handled
                // as C1, B2, A5 whatever their area order was.
                arCells = arCells.OrderBy(c => c.Row).ThenBy(c => c.Column).ToList();

                // Becomes true once a Member cell earlier in the order has the same dimension as
                // the new data point's first member key. From then on, no cascade cell is changed.
                bool bUpdateDimDone = false;
                foreach(Range oCell in arCells)
                {
                    UiDataPoint oNeonForm = null;
                    if (CommonImplHelper.IsCommentFormulaCell(oCell, out oNeonForm))
                    {
                        if (oNeonForm.GetFormulaType() == UiDataPoint.Type.Member && 
                            oNewDataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint && 
                            oNewDataPoint.model == oNeonForm.model 
                            && oNewDataPoint.members.NotNull())
                        {
                            // Update Data point row dim which was copied and pasted
                            string sOldRowDim = oNeonForm.dimension;
                            // An empty members dictionary makes First throw. The outer catch logs
                            // it, and that ends the whole update.
                            string sNewRowDim = oNewDataPoint.members.First().Key;
                            if (sOldRowDim == sNewRowDim)
                                bUpdateDimDone = true;
                        }
                        
                        if (oNeonForm.GetFormulaType() == UiDataPoint.Type.CascadeMember && 
                            oNewDataPoint.model == oNeonForm.model )
                        {
                            // Update Cascade reference dim which was copied and pasted
                            string sNewValue = string.Empty;
                            string sDimKey = string.Empty;
                            // When several dimensions hold the cascade reference name and exist in
                            // the new data point, the last one enumerated wins.
                            foreach (var dimKey in oNeonForm.members.Keys)
                            {
                                if (oNeonForm.members[dimKey] == MemberData.GetCascadeReferenceName() && !bUpdateDimDone&&oNewDataPoint.members.ContainsKey(dimKey))
                                {
                                    sDimKey = dimKey;
                                    sNewValue = oNewDataPoint.members[dimKey];  
                                }
                            }

                            // A new value that is empty or whitespace leaves the cell untouched.
                            if (!string.IsNullOrWhiteSpace(sNewValue))
                            {
                                oNeonForm.members[sDimKey] = sNewValue;
                                // The member map has been changed in place. The formula is written
                                // back through the NorvoNorCF.Get entry point with empty save
                                // data.
                                NorvoNorCF.Get.SetNeonFormula(oCell, oNeonForm, "");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
            }
        }

        /// <summary>
        /// Formula detection depends on the mode: Excel formulas in formulas mode, cell comments
        /// otherwise.
        /// </summary>
        bool INorvoNor.IsFormulaCell(dynamic oCell, out UiDataPoint oDataPoint)    
        {
            if (Ribbon.IsNeonExcelFormulasMode())
                return CommonImplHelper.IsExcelFormulaCell(oCell, out oDataPoint);
            else
                return CommonImplHelper.IsCommentFormulaCell(oCell, out oDataPoint);
        }

        void INorvoNor.SetFormulaValue(dynamic oCell, string sValue, UiDataPoint.Type eType)
        {
            if (Ribbon.IsNeonExcelFormulasMode())
                return; // We don't want to modify the formula range values in this mode.

            Range oRange = oCell as Range;
            string newValue = "";
            // Data points and members always show the supplied value. Any other type shows a fixed
            // "updated" resource text, and only when the cell has no Excel formula, so a user's
            // formula is kept.
            if (eType == UiDataPoint.Type.DataPoint  ||    // No other verification needed
                eType == UiDataPoint.Type.Member)
            {
                newValue = sValue;
            }
            else
            {
                // other types: value updated only if there is no Excel formula here
                if (!oRange.HasFormula)
                {                    
                    newValue = Properties.Resources.NeonFormulaManager_btnOK_Click_UPDATED;
                }
            }

            // An empty or whitespace value, whether passed in or left unset, never overwrites the
            // cell.
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                // The leading apostrophe makes Excel store the value as text. For example, "00123"
                // keeps its zeros instead of becoming the number 123.
                oRange.Value = "'" + newValue;
            }
        }

        /// <summary>
        /// In formulas mode the formula is round-tripped through ToNeonFormula(true) and
        /// UiApi.UiDataPoint.FromNeonFormula, then written along with sSaveData. In comment mode
        /// only the formula text is stored in the cell comment, with normalization requested.
        /// </summary>
        void INorvoNor.SetNeonFormula(dynamic oCell, UiDataPoint oNeonFormula, string sSaveData)
        {
            Range oRange = oCell as Range;
            if (Ribbon.IsNeonExcelFormulasMode())
            {
                RangeProcessorExcel.SetRangeNeonFormula(oRange, (UiDataPoint)UiApi.UiDataPoint.FromNeonFormula(oNeonFormula.ToNeonFormula(true)), sSaveData);
            }
            else
            {
                // In this case, let's NeonFormulaManager perform the formula normalization.
                RangeProcessorExcel.SetRangeComment(oRange, oNeonFormula.ToNeonFormula(true), true);
            }
        }

        /// <summary>
        /// Nothing is created here. The method returns the object it was given, or the current
        /// selection when that object is null.
        /// </summary>
        dynamic INorvoNor.CreateNewFormula(dynamic oShape, bool bBold, UiDataPoint.Type eShapeType)
        {
            if (oShape == null) //select first cell if target worksheet is empty
            {
                oShape = Ribbon.GetSelectedRange(false);
            }
            return oShape;
        }

        dynamic INorvoNor.CellParent(dynamic oCell)
        {
            if (oCell == null)
                return null;

            // A null cell gives null; otherwise the result is the worksheet that holds the range.
            return (oCell as Range).Parent;
        }

        string INorvoNor.GetFormulaNumberFormat(dynamic oCell)
        {
            Range oRange = oCell as Range;
            return oRange.NumberFormat;
        }
        
        void INorvoNor.SetFormulaNumberFormat(dynamic oCell, string sNumberFormat)
        {
            Range oRange = oCell as Range;
            oRange.NumberFormat = sNumberFormat;
        }

        string INorvoNor.GetFormulaValue(dynamic oCell)
        {
            Range oRange = oCell as Range;
            // Text is the value as displayed, so number formatting applies. For example, 0.5
            // formatted as a percentage gives "50%", and a column too narrow for its number gives
            // "####".
            return oRange.Text;
        }

        string INorvoNor.GetFormulaUnformattedValue(dynamic oCell)
        {
            Range oRange = oCell as Range;
            // Value2 is read without date or currency conversion. A number is returned as its
            // text.
            return ((object)oRange.Value2)?.ToString(); 
        }

        void INorvoNor.SetFormulaUnformattedValue(dynamic oCell, string sValue)
        {
            Range oRange = oCell as Range;
            // Unlike SetFormulaValue, no apostrophe prefix is added here.
            oRange.Value2 = sValue; 
        }

        bool INorvoNor.MetadataManager_IsUpdateDisabled()
        {
            // In Excel-formula mode, Update stays disabled unless the user has EBR design access
            if (Ribbon.IsNeonExcelFormulasMode() && NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() != NorvoNor.NeonGlobals.EBRAccess.Design)
                return true;

            // Disable Update for a formatted report
            var contentType = Ribbon.GetNeonSheetContentType();
            // Every other case outside the two checks above, such as a design or adhoc sheet,
            // leaves Update enabled.
            if (contentType == WorksheetContentTypes.FormattedReport)
                return true;
            else
                return false;
        }

        bool INorvoNor.MetadataManager_IsFormattedReportRun()
        {
            var contentType = Ribbon.GetNeonSheetContentType();
            return contentType == WorksheetContentTypes.FormattedReport;
        }

        /// <summary>
        /// Reports whether the active sheet holds saved substitution-variable selections, and
        /// returns them with a display option. Both outputs are reset first, so a false result
        /// always comes with null and "". It returns true only for a non-empty list.
        /// </summary>
        bool INorvoNor.IsSubstVarsRun(ref List<SubVarRun.SubVarRunInfo> oSubVars, ref string sDisplayOption)
        {
            oSubVars = null;
            sDisplayOption = "";

            // 1. EBR
            var contentType = Ribbon.GetNeonSheetContentType();
            // Snapshots are skipped, so a snapshot report always returns false. A run report needs
            // its global report options to contain the substitution-variable key.
            if (contentType == WorksheetContentTypes.FormattedReport)
            {
                var oSheetContent = Ribbon.GetNeonSheetContent();
                if (oSheetContent.IsNull())
                    return false;

                // Substitution variables for EBR and classic EBR
                // For snapshots, do not perform run but pick up the stored data
                if (!oSheetContent.GetReportingContent().IsSnapshot() && 
                    NeonGlobals.reportExcelRanges.NotNull() && NeonGlobals.reportExcelRanges.m_Options.NotNull() && NeonGlobals.reportExcelRanges.m_Options.ContainsKey(SubVarRun.GetOptionsKey()))
                {
                    // The option is held as a JSON token, such as the JArray written by
                    // SetSubstVarRun. The dynamic cast lets ToObject deserialize it into the typed
                    // list.
                    oSubVars = ((dynamic)NeonGlobals.reportExcelRanges.m_Options[SubVarRun.GetOptionsKey()]).ToObject<List<SubVarRun.SubVarRunInfo>>();
                    sDisplayOption = NeonGlobals.reportExcelRanges.m_Options.GetOption("display", "");
                }
            }
            // 2. Excel Formula Mode
            else if (contentType != WorksheetContentTypes.Adhoc && Ribbon.IsNeonExcelFormulasMode())
            {
                // Get data it from "hidden" storage cell range
                UiApiNeonFormulasData oNeonFormulasData = UiApiNeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet as Worksheet);
                if (oNeonFormulasData.NotNull() &&  oNeonFormulasData.m_mapOptions.NotNull() && oNeonFormulasData.m_mapOptions.ContainsKey(SubVarRun.GetOptionsKey()))
                {
                    oSubVars = ((dynamic)oNeonFormulasData.m_mapOptions[SubVarRun.GetOptionsKey()]).ToObject<List<SubVarRun.SubVarRunInfo>>();
                    sDisplayOption = UiDataPoint.GetDisplayString(false); // from Pin & Display dropdown
                }
            }

            if (oSubVars.IsNull() || oSubVars.Count == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Stores new substitution-variable selections where IsSubstVarsRun will look for them,
        /// then queues a refresh. For a report the selections go only into the in-memory report
        /// options. In formulas mode they also go to the hidden storage, and that storage is saved
        /// back to the sheet.
        /// </summary>
        void INorvoNor.SetSubstVarRun(List<SubVarRun.SubVarRunInfo> oSubVars)
        {
            var contentType = Ribbon.GetNeonSheetContentType();
            if (contentType == WorksheetContentTypes.FormattedReport)
            {
                var oSheetContent = Ribbon.GetNeonSheetContent();
                if (oSheetContent.IsNull())
                    return;
                
                // Save SubVars Info for this report
                var runOptions = NeonGlobals.reportExcelRanges.m_Options;
                // The list is serialized to a JArray, which IsSubstVarsRun later turns back into
                // SubVarRunInfo objects.
                runOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(oSubVars);
            }
            else if (contentType == WorksheetContentTypes.Adhoc)
            {
                var oSheetContent = Ribbon.GetNeonSheetContent();
                if (oSheetContent.IsNull())
                    return;

                var oUIRanges = oSheetContent.GetViewContent();
            }
            else if (Ribbon.IsNeonExcelFormulasMode())
            {
                //* We want to post this value back with the metadata the next time the value is refreshed.
                //* This new value alone was not normalized per metadata scheme
                //* Therefore, we would need to read the old value cached on this cell, normalize it, update it
                //* with the new selection value (created from the dialog box) and store it in the old cell to be 
                //* persisted again at the time of refresh so it is saved along with other metadata values.
                // Substitution variables for EBR and classic EBR
                UiApiNeonFormulasData oNeonFormulasData = UiApiNeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet as Worksheet);
                oNeonFormulasData.m_mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(oSubVars);
                // Saving to the sheet keeps the selections with the workbook.
                oNeonFormulasData.SaveToSheet(NeonGlobals.excelApplication.ActiveSheet as Worksheet);
            }

            // Execute a full run with the new subsitution variable selections.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() => 
            {
                using (new SubVarRunFlag())
                { 
                    Ribbon.OnButtonActionEx("PressRefreshDropdown");
                }
            }); 
        }

        dynamic INorvoNor.GetRange(List<MetadataLocation> arCells)
        {
            // Collects the rectangle of each metadata location and turns them into one range on
            // the active sheet.
            var rangeHelper = new ExcelRangeHelper();
            foreach (var cell in arCells)
            {
                rangeHelper.AddRange(cell.GetRangeRect());
            }

            return rangeHelper.GetEntireRange(NeonGlobals.excelApplication.ActiveSheet);
        }
        void INorvoNor.SelectRange(dynamic oRange)
        {
            var range = (Range)oRange;
            var parentSheet = range.Parent;
            // The first cell of the range's own sheet is selected before the target. The final
            // selection is always the target range.
            var firstCellInSheet = parentSheet.Cells[1,1];
            firstCellInSheet.Select();
            range.Select();
        }

        dynamic INorvoNor.GetDocumentWindow(dynamic oDocument)
        {
            if (oDocument == null)
                return null;

            Workbook oWorkbook = oDocument as Workbook;
            // A workbook with no windows gives null. The Windows collection is 1-based, so index 1
            // is its first window.
            if (oWorkbook.Windows.Count == 0)
                return null;

            return oWorkbook.Windows[1];
        }

        int INorvoNor.GetWindowHWND(dynamic oWindow)
        {
            return (int)(oWindow as Window).Hwnd;
        }

        void INorvoNor.PasteFormulas(FormulasInfo oFormulasInfo)
        {
            CommonImplHelper.PasteFormulas(oFormulasInfo);
        }

        System.Drawing.Rectangle INorvoNor.GetFormulaRect(dynamic oCell, out bool bTableBased)
        {
            Range oRange = oCell as Range;
            
            // All cells are "table based" in formulas below.
            bTableBased = true;

            return CommonImplHelper.GetFormulaRect(oRange);
        }

        void INorvoNor.ExecuteOfficeAutomation(System.Action funcScope)
        {
            // The pause scope is disposed even when the callback throws, because it is held by a
            // using block.
            using (new PauseExcelWindowRedrawsAndEvents(false, true))
            {
                funcScope();
            }
        }

        void INorvoNor.InsertEmbeddedDoc(string fileName)
        {
        }

        bool INorvoNor.IsEmbeddedDocument()
        {
            try
            {
                // A workbook counts as embedded only when Excel is not under user control (it was
                // started through automation) and the active workbook is in-place. A null
                // application or a null workbook gives false.
                if ((NeonGlobals.excelApplication.NotNull()) &&
                    (!NeonGlobals.excelApplication.UserControl))
                {
                    Workbook doc = NeonGlobals.excelApplication.ActiveWorkbook;
                    if ((doc.NotNull()) &&
                        (doc.IsInplace))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
            }

            //if something goes wrong we stay out of the way 
            //Terminating the Login sequence when the presentation of SS is over
            return true;
        }

        void INorvoNor.AfterRefresh(object oPage, NorvoNor.UiApi.NeonFormulasData mapResponse)
        {
        }

        /// <summary>
        /// Acts only when the active sheet is a model-calculation worksheet UI whose state
        /// "source._id" equals the renamed artifact's id. In that case it replaces the global model
        /// object, rebuilds the model's Excel ranges, and re-binds them to the grid. Any other
        /// sheet is left alone.
        /// </summary>
        void INorvoNor.OnRepoItemRenamed(NorvoNor.UiApi.UiObject uiObject, string sRenamedItemArtifactId)
        {
            var oSheetContent = Ribbon.GetNeonSheetContent();
            if (oSheetContent.NotNull())
            {
                var type = oSheetContent.m_eType;
                if (type == WorksheetContentTypes.WorksheetUI)
                {  
                    var oUISheetContent = oSheetContent.GetWorksheetUIContent();
                    if (oUISheetContent.NotNull() && 
                        oUISheetContent.m_eWorksheetUI == Ribbon.NeonSheetIDs.SheetIdModelCalculation &&
                        oUISheetContent.m_oUIRanges.NotNull() && 
                        oUISheetContent.m_oUIRanges.state.NotNull() &&
                        NeonExtensions.GetJsonValue<string>(oUISheetContent.m_oUIRanges.state, "source._id") == sRenamedItemArtifactId)
                    {
                        NeonGlobals.modelObject = (UiApiUiObject)uiObject;
                        
                        // Parse the UI ranges and store them in the global variables below.
                        NeonGlobals.modelExcelRanges = RangeProcessorUi.UiRangesToExcelRanges(NeonGlobals.modelObject);
                        RangeProcessorExcel.populateGridRangeAndSetWorksheetUIBinding(NeonGlobals.modelExcelRanges);
                    }
                }
            }
        }

        void INorvoNor.ReactivateCurrentContext()
        {
            ThisAddIn.OnNeonSheetActivate(true);
        }

        void INorvoNor.ShowRibbonDropdown(string sDropdownID, System.Drawing.Rectangle rcDropdown)
        {
            CommonImplHelper.ShowRibbonDropdown(sDropdownID, rcDropdown);
        }


        /// <summary>
        /// Page values are stored on a worksheet and document values on a workbook, both through
        /// ExcelStorage. In each of these six members a null target means the active sheet or
        /// active workbook.
        /// </summary>
        bool INorvoNor.PageValueDelete(dynamic oSheet, string sName)
        {
            Worksheet realSheet = oSheet == null ? NeonGlobals.excelApplication.ActiveSheet : oSheet;
            return ExcelStorage.DeleteName(realSheet, sName);
        }

        bool INorvoNor.DocumentValueDelete(dynamic oDoc, string sName)
        {
            Workbook realDoc = oDoc == null ? NeonGlobals.excelApplication.ActiveWorkbook : oDoc;
            return ExcelStorage.DeleteName(realDoc, sName);
        }

        string INorvoNor.PageValueRead(dynamic oSheet, string sName)
        {
            Worksheet realSheet = oSheet == null ? NeonGlobals.excelApplication.ActiveSheet : oSheet;
            return ExcelStorage.Read(realSheet, sName);
        }

        string INorvoNor.DocumentValueRead(dynamic oDoc, string sName)
        {
            Workbook realDoc = oDoc == null ? NeonGlobals.excelApplication.ActiveWorkbook : oDoc;
            return ExcelStorage.Read(realDoc, sName);
        }

        void INorvoNor.PageValueWrite(dynamic oSheet, string sName, string sValue)
        {
            Worksheet realSheet = oSheet == null ? NeonGlobals.excelApplication.ActiveSheet : oSheet;
            ExcelStorage.Write(realSheet, sName, sValue);
        }

        void INorvoNor.DocumentValueWrite(dynamic oDoc, string sName, string sValue)
        {
            Workbook realDoc = oDoc == null ? NeonGlobals.excelApplication.ActiveWorkbook : oDoc;
            ExcelStorage.Write(realDoc, sName, sValue);
        }

        dynamic INorvoNor.OpenDocument(string sFileName)
        {
            return NeonGlobals.excelApplication.Workbooks.Open(sFileName);
        }

        /// <summary>
        /// For a saved workbook, FullName is the full path and differs from Name, so the extension
        /// is dropped. For example, a file Q1.xlsx gives "Q1". An unsaved workbook has the same
        /// Name and FullName (for example "Book1"), which is returned unchanged. A failure is
        /// logged and gives "".
        /// </summary>
        string INorvoNor.GetActiveDocumentName()
        {
            try
            {
                Workbook oDoc = NeonGlobals.excelApplication.ActiveWorkbook;
                string productName = oDoc.Name;
                if (productName != oDoc.FullName)
                {
                    productName = System.IO.Path.GetFileNameWithoutExtension(oDoc.FullName);
                }
                return productName;
            }
            catch (Exception e)
            {
                Logger.Log(e, LogLevel.Error);
            }

            return "";            
        }

        void INorvoNor.BlankOutData(Object oDoc)
        {
            UiApi.NeonFormulaDataStorage.BlankOutData(oDoc as Workbook);
        }

        /// <summary>
        /// Maps the workbook's file format to an extension. xlExcel12 is the binary workbook
        /// format, hence "xlsb". Any format not listed here, such as CSV, falls back to "xlsx".
        /// </summary>
        string INorvoNor.GetDocumentExtension(object oDoc)
        {
            string sResult = "xlsx";
            switch ((oDoc as Workbook).FileFormat)
            {
                case XlFileFormat.xlOpenXMLWorkbook:
                    sResult = "xlsx";
                    break;
                case XlFileFormat.xlOpenXMLWorkbookMacroEnabled:
                    sResult = "xlsm";
                    break;
                case XlFileFormat.xlExcel8:
                    sResult = "xls";
                    break;
                case XlFileFormat.xlExcel12:
                    sResult = "xlsb";
                    break;
                default:
                    break;
            }
            return sResult;
        }

        /// <summary>
        /// Here and in the next three members, the argument is cast with as Workbook. A value that
        /// is not a workbook becomes null, and the call on it throws.
        /// </summary>
        void INorvoNor.CloseDocument(dynamic oDoc, bool bSaveChanges)
        {
            (oDoc as Workbook).Close(bSaveChanges);
        }

        void INorvoNor.ActivateDocument(object oDoc)
        {
            (oDoc as Workbook).Activate();
        }

        void INorvoNor.SaveDocument(object oDoc)
        {
            (oDoc as Workbook).Save();
        }

        void INorvoNor.SaveCopyAs(dynamic oDoc, string sFileName)
        {
            (oDoc as Workbook).SaveCopyAs(sFileName);
        }

        void INorvoNor.ActivateSpotlightRibbonTab()
        {
            Ribbon.ActivateSpotlightRibbonTab();
        }
        #endregion

        //==============================================================================
        #region Formulas formatting support

        void INorvoNor.SetFormulaValueColor(object oCell, Color clrValue)
        {
        }
        #endregion

        //==============================================================================
        #region Before Execute

        void INorvoNor.BeforeExecute(dynamic body, string url, string method)
        {
            // Looks for the first notification in the body's "notifications" option whose url is
            // contained in the request url and whose method matches, both compared
            // case-insensitively. For example, a notification url "formulas" matches a request to
            // ".../formulas/getCells".
            UiApiUiObject bodyObject = body as UiApiUiObject;
            if (bodyObject.NotNull() && bodyObject.@params.NotNull())
            {
                List<UiApi.UiNotification> arNotifications = bodyObject.@params.GetOption<JArray>("notifications", new JArray()).ToObject<List<UiApi.UiNotification>>();
                if (arNotifications.NotNull())
                {
                    foreach (UiApi.UiNotification oNotification in arNotifications)
                    {
                        if (url.ToLower().Contains(oNotification.url.ToLower()) && method.ToLower() == oNotification.method.ToLower())
                        {
                            switch (oNotification.type)
                            {
                                case "CONFIRMATION":
                                    // Declining the confirmation throws an exception with an empty
                                    // message. It propagates to the caller, so nothing after
                                    // BeforeExecute runs.
                                    if (!UserNotification.Confirm(oNotification.message, null, false, ""))
                                        throw new Exception("");
                                    break;
                                case "WARNING":
                                    UserNotification.ShowMessage(oNotification.message, null, false);
                                    break;
                            }
                            // The loop stops at the first match, even when its type is neither
                            // CONFIRMATION nor WARNING.
                            break;
                        }
                    }
                }
            }
            //Turn on Comments to be returned in the body of response to formulas/getCells or database/getDataWithFilter
            if (bodyObject.NotNull())
                bodyObject.AddOption("fetchComments", NorvoNorCF.Get.Comments.Shown);  
        }

        #endregion

        #region WorkBookDependent

        /// <summary>
        /// The flag is kept as a page value on the active sheet, as the text of a bool.
        /// </summary>
        bool INorvoNor.isReportSheetChanged
        {
            get
            {
                bool isChanged = false;
                // A missing or unparsable value makes TryParse leave isChanged false.
                bool.TryParse(NorvoNorCF.Get.PageValueRead(null, "isReportSheetChanged"), out isChanged);
                return isChanged;
            }
            set
            {
                NorvoNorCF.Get.PageValueWrite(null, "isReportSheetChanged", value.ToString());
            }
        }

        bool INorvoNor.isDesignFormattedReportSelectedInExcel
        {
            get
            {
                bool isDesignFormattedReportSelectedInExcel = false;
                // True only when the current submenu selection is exactly "DesignFormattedReport"
                // and the reported Office app type is Excel.
                if(NeonGlobals.currentSubMenuSelection == "DesignFormattedReport")
                {

                    if (NorvoNorCF.Get.OfficeAppType == OfficeApp.Excel)
                    {
                        isDesignFormattedReportSelectedInExcel = true;
                    }
                }
                return isDesignFormattedReportSelectedInExcel;
            }
        }

        Dictionary<string, object> INorvoNor.saveCascadeRangeValues
        {
            get
            {
                // Each read calls the report design processor again; nothing is cached here.
                return(ReportDesignApi.ReportDesignProcessor.getCascadeRangeValues());
            }
        }
        #endregion
    }
}
