using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;

namespace ZenroRa
{
    /// <summary>
    /// An instance of the class stores flags that indicate if workbook data or metadata changed.
    /// </summary>
    public class SheetChangedState
    {
        // Worksheet for which the state is tracked, typically
        // this is null, and active sheet is used
        private Excel.Worksheet m_oSheet;

        /// <summary>
        /// Creates instance of change tracking class.
        /// </summary>
        /// <param name="oSheet">Worksheet, for which the state must be tracked.
        /// If null is passed, active sheet will be used.</param>
        public SheetChangedState(Excel.Worksheet oSheet = null)
        {
            // Null is kept, not resolved here, so every access re-reads the active sheet; one
            // instance follows whichever sheet is active at the time of each call.
            m_oSheet = oSheet;
        }
        /// <summary>
        /// Flag that indicates that active sheet has data changes not pushed to the back-end yet.
        /// </summary>
        public bool DataChanged
        {
            get
            {
                // The getter never binds state, so reading a sheet with no bound state returns
                // false without attaching anything.
                return GetSheetState(m_oSheet).m_bDataChanged;
            }
            set
            {
                // The state object is fetched, changed and bound again, so the first write to a
                // sheet attaches the fresh object created in GetSheetState.
                SheetChangedStateEx oSheetState = GetSheetState(m_oSheet);
                oSheetState.m_bDataChanged = value;
                SetSheetState(oSheetState, m_oSheet);
            }
        }
        /// <summary>
        /// Sets the collection of workheet cells that got change as a result of
        /// pulling or pushing data.
        /// </summary>
        /// <param name="arChangedDataCells">List of changed cells,
        /// pass null to reset the chanfed cells list without changing other
        /// state parameters.
        /// </param>
        /// <param name="bAppend">True to append the given list of cells to the existing ones,
        /// for then again the existing list will be reset to the newly supplied one</param>
        public void SetChangedDataCells(
            System.Collections.Generic.List<GridCell> arChangedDataCells,
            bool bAppend = true)
        {
            SheetChangedStateEx oSheetState = GetSheetState(m_oSheet);
            // Appending needs an existing list; when the stored list is null the supplied list
            // replaces it even with bAppend true.
            if(bAppend && NeonExtensions.NotNull(oSheetState.m_arChangedDataCells))
            {
                // Appending null leaves the existing list unchanged.
                if(NeonExtensions.NotNull(arChangedDataCells))
                {
                    oSheetState.m_arChangedDataCells.AddRange(arChangedDataCells);
                }
            }
            else
            {
                // The supplied list itself is stored, not a copy, so later edits the caller makes
                // to it show up in the sheet state.
                oSheetState.m_arChangedDataCells = arChangedDataCells;
            }
            SetSheetState(oSheetState, m_oSheet);
        }
        /// <summary>
        /// Retrieves a list of workheet cells that got change as a result of
        /// pulling or pushing data.
        /// </summary>
        public System.Collections.Generic.List<GridCell> GetChangedDataCells()
        {
            SheetChangedStateEx oSheetState = GetSheetState(m_oSheet);
            // The stored list itself is returned, so callers that change it change the sheet state
            // directly.
            return oSheetState.m_arChangedDataCells;
        }

        /// <summary>
        /// Retrieves the sheet state object bound to the given sheet
        /// </summary>
        /// <param name="oSheet">sheet that has the state object bound. If null
        /// is passed, the current active sheet is used.
        /// </param>
        /// <returns>State object bound to the given sheet. If no state object
        /// have not been bound yet to the sheet then new sheet state object
        /// is created and returned to the caller. It will have reset flags</returns>
        private static SheetChangedStateEx GetSheetState(Excel.Worksheet oSheet)
        {
            // With no Excel application and no sheet, the lookup falls through to an unbound
            // default object.
            if (NeonExtensions.IsNull(oSheet) && NeonGlobals.excelApplication != null)
            {
                // A chart sheet is active when the cast gives null; no state is then bound and
                // defaults are returned.
                oSheet = NeonGlobals.excelApplication.ActiveSheet as Excel.Worksheet;
            }
            SheetChangedStateEx oSheetState = null;
            if(NeonExtensions.NotNull(oSheet))
            {
                oSheetState = RangeProcessor.Worksheet2ContentBinding.GetBinding<SheetChangedStateEx>(oSheet);
            }
            if(NeonExtensions.IsNull(oSheetState))
            {
                // A fresh object has both flags false and an empty, non-null list.
                oSheetState = new SheetChangedStateEx();
            }
            return oSheetState;
        }
        /// <summary>
        /// Sets the sheet state object to bind to the given sheet
        /// </summary>
        /// <param name="oSheetState">Sheet state object to set. Pass null to 
        /// detach old object bound</param>
        /// <param name="oSheet">sheet to which the state should be bound.
        /// If null is passed, the current active sheet is used
        /// </param>
        private static void SetSheetState(SheetChangedStateEx oSheetState, Excel.Worksheet oSheet)
        {
            if (NeonExtensions.IsNull(oSheet) && NeonGlobals.excelApplication != null)
            {
                oSheet = NeonGlobals.excelApplication.ActiveSheet as Excel.Worksheet;
            }
            // Without a worksheet the write is dropped, so setters have no lasting effect while a
            // chart sheet is active.
            if(NeonExtensions.NotNull(oSheet))
            {
                RangeProcessor.Worksheet2ContentBinding.SetBinding(oSheetState, oSheet);
            }
        }
        /// <summary>
        /// Flag that indicates that sheet metadata like e.g. formulas formatting
        /// have been changed by the user and shoud be retreived back to
        /// the back-end
        /// </summary>
        public bool MetadataChanged
        {
            get
            {
                return GetSheetState(m_oSheet).m_bMetadataChanged;
            }
            set
            {
                SheetChangedStateEx oSheetState = GetSheetState(m_oSheet);
                oSheetState.m_bMetadataChanged = value;
                SetSheetState(oSheetState, m_oSheet);
            }
        }

        public class SheetChangedStateEx
        {
            public bool m_bDataChanged;
            public bool m_bMetadataChanged;
            public List<GridCell> m_arChangedDataCells;
            public SheetChangedStateEx()
            {
                m_bDataChanged = false;
                m_bMetadataChanged = false;
                // The list starts empty rather than null, so appending to a new state works at
                // once.
                m_arChangedDataCells = new System.Collections.Generic.List<GridCell>();
            }
        }

        /// <summary>
        /// Resets both flags to unchanged
        /// </summary>
        /// <param name="bRestoreDirtyCellsFormat">Specify true to set formatting 
        /// of changed data cells as if they are not dirty.</param>
        public void Reset(bool bRestoreDirtyCellsFormat = false)
        {
            // The flags are cleared before the cell list is read; the list is still intact for the
            // formatting step below.
            this.DataChanged = false;
            this.MetadataChanged = false;
            if(bRestoreDirtyCellsFormat)
            {
                System.Collections.Generic.List<GridCell> arChangedCells = GetChangedDataCells();
                if(NeonExtensions.NotNull(arChangedCells))
                {
                    Excel.Worksheet oSheet = m_oSheet;
                    if (NeonExtensions.IsNull(oSheet) && NeonGlobals.excelApplication != null)
                    {
                        oSheet = NeonGlobals.excelApplication.ActiveSheet as Excel.Worksheet;
                    }
                    ExcelRangeHelper oRange = new ExcelRangeHelper();
                    oRange.AddRange(arChangedCells);
                    // Null when the list is empty or no range can be built, so formatting is then
                    // skipped.
                    Excel.Range oEntireRange = oRange.GetEntireRange(oSheet);
                    if(NeonExtensions.NotNull(oEntireRange))
                    {
                        ThisAddIn.ApplyDirtyCellFormat(oEntireRange);
                    }
                }
            }
            // Passing null with bAppend false stores null, so after a reset GetChangedDataCells
            // returns null, not an empty list, until cells are set again.
            SetChangedDataCells(null, false);
        }
    }
}
