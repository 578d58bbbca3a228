/*
 * Sets out the contract through which shared add-in logic drives whichever Office host it runs in:
 * the LogLevel and OfficeApp enums, the INorvoNor host interface, and the ICommentsCommon and
 * IDataHistoryCommon interfaces it hands out through its Comments and DataHistory properties.
 * Applications, documents, sheets, cells and ranges all travel as plain object, so each
 * implementation casts them to its own host types. Cell-level formula calls pair such a cell
 * object with UiDataPoint values. Named string values can be written, read and deleted per page or
 * per whole document.
 */
using static NorvoNor.NeonFormulaManager;
using System;
using System.Collections.Generic;
using System.Drawing;
using UiComment = NorvoNor.UiApi.UiComment;
using UiDataPoint = NorvoNor.UiApi.UiDataPoint;
using UiObject = NorvoNor.UiApi.UiObject;
using Word = Microsoft.Office.Interop.Word;

namespace NorvoNor
{
    /// <summary>
    /// Members take implicit values 0 through 5 in declared order, so inserting or moving one
    /// renumbers every member after it.
    /// </summary>
    public enum LogLevel
    {
        Application,
        Error,
        Warning,
        Info,
        Debug,
        Trace
    }

    /// <summary>
    /// Unknown is pinned at -1, so Excel, PPT and Word become 0, 1 and 2 by implicit increment; an
    /// uninitialized OfficeApp field therefore reads as Excel, not Unknown.
    /// </summary>
    public enum OfficeApp
    {
        Unknown = -1,
        Excel,
        PPT,
        Word
    }

    public interface INorvoNor 
    {
        object Application { get; }
        object ActiveDocument { get; }
        Int64 Hwnd { get; }
        bool ApplicationReady { get; }
        string ProductName { get; }

        void RibbonInvalidate();
        void OnLogin();
        void OnLogoff();
        OfficeApp OfficeAppType { get; }

        bool IsNeonExcelFormulasMode();

        bool IsExcelFormulaBasedSaveEnabled();

        void EnableMainWnd(bool bEnable, bool bSetFocus = false);
        void ActivateMainWnd();

        object Selection { get; }
        object CellParent(object oCell);
        /// <summary>
        /// Returns the formula entries found in the given selection for one data point type, and
        /// reports through the out flag whether normalization is required.
        /// </summary>
        List<NeonFormulaInfo> ListNeonFormulas(object oSelection, UiDataPoint.Type eDataPointType, out bool bNormalizationRequired);
        void UpdateDataBlock(UiDataPoint oNewDataPoint);
        /// <summary>
        /// Gives two results, the bool for the cell and the data point through the out parameter,
        /// which C# requires the implementation to assign on every return path.
        /// </summary>
        bool IsFormulaCell(object oCell, out UiDataPoint oDataPoint);
        Rectangle GetFormulaRect(object oCell, out bool bTableBased);
        string GetFormulaNumberFormat(object oCell);
        void SetFormulaNumberFormat(object oCell, string sNumberFormat);
        string GetFormulaValue(object oCell);
        void SetFormulaValue(object oCell, string sValue, UiDataPoint.Type eType);
        void SetFormulaValueColor(object oCell, Color clrValue);
        string GetFormulaUnformattedValue(object oCell);
        void SetFormulaUnformattedValue(object oCell, string sValue);
        void SetNeonFormula(object oRange, UiDataPoint oNeonFormula, string sSaveData);
       
        ICommentsCommon Comments { get; }
        IDataHistoryCommon DataHistory { get; }

        object CreateNewFormula(object oShape, bool bBold, UiDataPoint.Type eShapeType);

        /// <summary>
        /// Its body, url and method parameters match those of the IApiRelayHelper Execute
        /// overloads.
        /// </summary>
        void BeforeExecute(object body, string url, string method);

        bool MetadataManager_IsUpdateDisabled();
        bool MetadataManager_IsFormattedReportRun();
        /// <summary>
        /// Both arguments are passed by ref, so the implementation can replace the caller's list
        /// and display option as well as return the bool.
        /// </summary>
        bool IsSubstVarsRun(ref List<UI.Substitution_Variables.Run.SubVarRun.SubVarRunInfo> oSubVars, ref string sDisplayOption);
        void SetSubstVarRun(List<UI.Substitution_Variables.Run.SubVarRun.SubVarRunInfo> oSubVars);

        void SelectRange(object oRange);
        Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes { get; }

        object GetDocumentWindow(object oDocument);
        int GetWindowHWND(object oWindow);


        object GetRange(List<MetadataLocation> arCells);

        void PasteFormulas(Helpers.CopyPaste.FormulasInfo oFormulasInfo);

        /// <summary>
        /// Takes the work as an Action delegate, so the implementation decides how and when the
        /// Office automation calls inside it run.
        /// </summary>
        void ExecuteOfficeAutomation(Action funcScope);

        void AfterRefresh(object oPage, UiApi.NeonFormulasData mapResponse);
        void InsertEmbeddedDoc(String fileName);
        bool IsEmbeddedDocument();
        String OfficeAppVersion { get; }

        void ReactivateCurrentContext();
        void ShowRibbonDropdown(string sDropdownID, Rectangle rcDropdown);

        #region Storing data

        /// <summary>
        /// Delete calls return a bool while write calls return nothing; each call names the stored
        /// value by a string within the given sheet or document object.
        /// </summary>
        bool PageValueDelete(object oSheet, string sName);
        bool DocumentValueDelete(object oDoc, string sName);

        string PageValueRead(object oSheet, string sName);
        string DocumentValueRead(object oDoc, string sName);

        void PageValueWrite(object oDoc, string sName, string sValue);
        void DocumentValueWrite(object oDoc, string sName, string sValue);
        #endregion

        #region Excel documents

        object OpenDocument(string sFileName);
        void CloseDocument(object oDoc, bool bSaveChanges);
        void SaveDocument(object oDoc);
        void ActivateDocument(object oDoc);
        string GetActiveDocumentName();
        void BlankOutData(object oDoc);
        string GetDocumentExtension(object oDoc);
        void SaveCopyAs(object oDoc, string sFileName);
        #endregion
        void ActivateSpotlightRibbonTab();
        void OnRepoItemRenamed(UiObject uiObject, string sRenamedItemArtifactId);

        /// <summary>
        /// Unlike the other state properties here, this flag has a setter, so callers can both read
        /// and reset it.
        /// </summary>
        bool isReportSheetChanged { get; set; }
        bool isDesignFormattedReportSelectedInExcel { get; }
        Dictionary<string, object> saveCascadeRangeValues { get; }  
    }


    public interface ICommentsCommon
    {
        bool Enabled { get; }
        bool Shown { get; set; }
        bool IsCommentableCell { get; }
        bool ServerEBREnabled { get; }

        List<CommentThreadInfo> GetAllComments();
        CommentThreadInfo GetSelectedComments();
        UiComment InsertComment(string sText);
        void ActivateCell(string sCommentId);
        void ShowComments(bool bShow);
        void DeleteComment();
        string GetSelectedArtifactId();
        string GetCommentOrigin();
        void ExtractComments();
        string GetSelectedArtifactLabel();
        void onCommentModified(string eventName);
        Int64 DynamicCommentaryCellCountSpotlight { get; }

    }

    public interface IDataHistoryCommon
    {
        bool IsDataCellTrackable { get; }
        bool Enabled { get; }

        object GetCellInfo { get; }
    }
}
