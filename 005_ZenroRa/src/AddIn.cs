/*
 * Declares the COM-visible automation surface of the add-in, so that late-bound clients such as
 * VBA macros can drive it. ICommon is the entry point: it covers connecting, finding cells,
 * refreshing and the Neon formula calls, and it hands out the other two interfaces through
 * GetAdhocView and GetModelator. IAdhocView works on one worksheet grid, and IModelator runs test
 * cases and fills lookups.
 */
namespace ZenroRa
{
    using Microsoft.Office.Interop.Excel;
    using System.Windows.Forms;
    using System.IO.Compression;
    using System.Runtime.InteropServices;
    using System.Reflection.Emit;
    using Newtonsoft.Json;

    /// <summary>
    /// With InterfaceIsIDispatch, COM exposes this interface as a dispinterface, so clients reach
    /// its members only by late binding through IDispatch and never through a vtable.
    /// </summary>
    [Guid("76B12739-9907-4086-83AC-3C30594C418E")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommon
    {
        void Connect(string sAPIServerURL, string sUserName, string sPassword, string sApp);
        void Disconnect();
        Range FindCell(string sCellValue);
        bool ActivateCell(string sCellValue);
        ZenroRa.IAdhocView GetAdhocView();
        ZenroRa.IModelator GetModelator();
        void RefreshAllEBR();
        void RefreshAllOpenReports();
        void RefreshAllOpenViews();
        object NeonData(object oSetData, string sDefinition);
        object NeonMetadata(string sDefinition);
        object NeonComments(string Metadata);
        object NeonCalcFormula(string formula);
        void RefreshData(string sPOVs, string sSubVars, bool bUseMainUIThread);
        void OpenAdhocFromCells(string sListCells);
        string PasteChartData(string sFormulas);
        bool LoadNeonFormulasInEmbeddedMode();
        void OpenFormulaManager(string sPOVs, string sSubVars);
    }
        
    [Guid("9AF4F3ED-869D-4F30-BB85-4348F71B7B62")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAdhocView
    {
        Worksheet GetSheet();
        /// <summary>
        /// The SafeArray marshaling hands the string array to COM callers as a SAFEARRAY, which VBA
        /// can receive directly as an array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray)]
        string[] GetModels();
        [return: MarshalAs(UnmanagedType.SafeArray)]
        string[] GetViews(string sModel);
        void OpenView(string sModelName, string sViewName);
        void Refresh();
        void SubmitData();
        void ZoomIn(bool bZoom2Leaf);
        void ZoomOut();
        void KeepOnly();
        void RemoveOnly();
        void Pivot(int iSourceRow, int iSourceColumn, int iDestinationRow, int iDestinationColumn);
    }
    
    #region enums

    /// <summary>
    /// The underlying type is long, so these values are 64-bit integers.
    /// </summary>
    public enum PredictSignalsState : long
    {
        AllLines = 0,
        SelectedLines = 1,
        HideSignals = 2
    }

    #endregion

    [Guid("93F81A98-38B6-47AC-8A65-A0F6C5512A17")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IModelator
    {
        void RunTestCases(string successOutputPath, string failureOutputPath);
        void PopulateLookups();
    }
}
