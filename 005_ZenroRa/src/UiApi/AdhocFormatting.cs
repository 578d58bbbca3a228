/*
 * Captures and restores per-cell Excel formatting for an ad hoc analysis grid, keeping it in
 * per-sheet AdhocFormattingStorage. Capture and Restore act only when the active sheet has storage
 * set to Dynamic retention. Both call ExtractFormulas to pair each data point with its sheet cell,
 * then read or write that cell's XML spreadsheet value through the storage's format map. Capture
 * records the operation and context cells in static fields that Restore later passes to the map
 * lookup, so Capture must run first for that context to apply. The remaining members read or
 * change the retention mode and the fill-on-zoom-in flag, and clear hidden formats.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using NorvoNor;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Linq;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;

namespace ZenroRa.UiApi
{
    internal class AdhocFormatting
    {
        /// <summary>
        /// Shared by Capture and Restore and set only in SetAdhocContext; until the first Capture
        /// it keeps the enum default, Refresh (0).
        /// </summary>
        private static AdhocOps m_eAdhocOp;
        /// <summary>
        /// Null until the first Capture, so a Restore before any Capture passes null to
        /// LocateCellFormats.
        /// </summary>
        private static List<Tuple<UiDataPoint, CellLocation>> m_listDimensionContext;

        public enum AdhocOps
        {
            Refresh = 0,
            ZoomIn = 1,
            ZoomOut = 2,
            KeepOnly = 3,
            RemoveOnly = 4,
            Pivot = 5,
            PivotToGrid = 6,
            PivotToPOV = 7
        }

        public enum RetentionModes
        {
            Disabled = 0,
            Static = 1,
            Dynamic = 2
        }


        /// <summary>
        /// Removes the active sheet's formatting storage; passing false to FromSheet means nothing
        /// is created, so a sheet without storage is left untouched.
        /// </summary>
        public static void Reset()
        {
            using (new PauseExcelWindowRedrawsAndEvents())
            {
                AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

                if (oAdhocFormattingStorage.IsNull())
                {
                    return;
                }

                oAdhocFormattingStorage.Remove();
            }
        }

        /// <summary>
        /// Reads the current formats of every formula cell in the grid into the format map and
        /// saves it, also recording eAdhocOp and the context cells for the next Restore.
        /// </summary>
        public static void Capture(UiObject oAdhocGrid, AdhocOps eAdhocOp, List<CellLocation> listCellContext = null)
        {
            using (new PauseExcelWindowRedrawsAndEvents())
            {
                AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

                if (oAdhocFormattingStorage.IsNull())
                {
                    return;
                }

                RetentionModes eRetentionModes = oAdhocFormattingStorage.RetentionMode();

                // Both Static and Disabled storage stop here; only Dynamic retention captures
                // per-cell formats.
                if (RetentionModes.Dynamic != eRetentionModes)
                {
                    return;
                }

                // capture mode is Dynamic so continue capture...

                List<Tuple<UiDataPoint, CellLocation>> listCellFormulas = ExtractFormulas(oAdhocGrid);

                // Must run before the loop and before Restore, which reads the static operation
                // and context set here.
                SetAdhocContext(eAdhocOp, listCellContext, listCellFormulas);

                AdhocFormattingMap oFormatMap = oAdhocFormattingStorage.GetMap();

                Worksheet oAdhocSheet = oAdhocFormattingStorage.GetAdhocSheet();

                int iCellCount = listCellFormulas.Count();
                int iCell = 0;

                listCellFormulas.ForEach(oCellFormula =>
                {
                    // Progress is reported every 100 cells; for 250 cells the summary updates at
                    // 100 and 200 only.
                    if (++iCell % 100 == 0)
                    {
                        ProgressScope.UpdateSummary(String.Format(Properties.Resources.Progress_Summary_AdhocFormatting_Capture_Counter, iCell, iCellCount));
                    }

                    // see if we already have a cache of cell formats for this formula with this context
                    CellLocation oCellPair = oFormatMap.AllocateCellFormats(oCellFormula);

                    // A null pair skips only this cell, because return inside the ForEach lambda
                    // ends just the current element.
                    if (oCellPair.IsNull())
                    {
                        return;
                    }

                    // include formats
                    Range oFormulaRange = oAdhocSheet.Range[RangeProcessorExcel.getCellLabel(oCellFormula.Item2.Row, oCellFormula.Item2.Col)];

                    // Reading the value as XML spreadsheet data yields the cell's content together
                    // with its formatting, kept on the allocated pair.
                    oCellPair.m_sFormatsXML = oFormulaRange.get_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet);
                });

                // The map is saved once after all cells, so a failure partway through leaves the
                // saved map unchanged.
                oFormatMap.Save();
            }
        }

        /// <summary>
        /// Keeps a context cell only when exactly one extracted formula sits at that location; zero
        /// or several matches drop it. A null context list leaves the stored context empty.
        /// </summary>
        private static void SetAdhocContext(AdhocOps eAdhocOp, List<CellLocation> listCellContext, List<Tuple<UiDataPoint, CellLocation>> listCellFormulas)
        {
            m_eAdhocOp = eAdhocOp;
            m_listDimensionContext = new List<Tuple<UiDataPoint, CellLocation>>();

            // Zoom-out did not pass along the cell context so figure it out from the cell formulas
            if (!listCellContext.IsNull())
            {
                listCellContext.ForEach(oCellContext =>
                {
                    List<Tuple<UiDataPoint, CellLocation>> listCellMatch = listCellFormulas.Where(oCellFormula => oCellFormula.Item2.Equals(oCellContext)).ToList();

                    if (listCellMatch.Count == 1)
                    {
                        m_listDimensionContext.Add(listCellMatch[0]);
                    }
                });
            }
        }

        /// <summary>
        /// Walks the grid's ranges by index, reading each range from NeonGlobals.analysisObject,
        /// and lays out each qualifying range's data points row by row from its start cell.
        /// </summary>
        public static List<Tuple<UiDataPoint, CellLocation>> ExtractFormulas(UiObject oAdhocGrid)
        {
            List<Tuple<UiDataPoint, CellLocation>> listCellFormulas = new List<Tuple<UiDataPoint, CellLocation>>();

            List<string> dimensionNames = ModelApi.getDimensionNames(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel);

            for (int iRange = 0; iRange < oAdhocGrid.ranges.Count; ++iRange)
            {
                UiRange oUiRange = NeonGlobals.analysisObject.ranges[iRange];

                // Only DYNAMIC_GRID, DYNAMIC_COLUMN and DYNAMIC_ROW ranges, and FIXED ranges with
                // a non-blank dimension, contribute cells; all other types are skipped.
                if (oUiRange.type != "DYNAMIC_GRID"
                    &&
                    !(oUiRange.type == "FIXED" && !string.IsNullOrWhiteSpace(oUiRange.dimension))
                    &&
                    oUiRange.type != "DYNAMIC_COLUMN"
                    &&
                    oUiRange.type != "DYNAMIC_ROW")
                {
                    continue;
                }

                NeonGlobals.NeonFormulaRange oFormulaRange = AdhocAnalysisApi.ExtractCellFormulas(oUiRange, oAdhocGrid, NeonGlobals.currentModel, dimensionNames);


                // Data points are placed in row-major order; with startRow 5, startColumn 2 and a
                // column count of 3, the fourth point (index 3) lands at row 6, column 2.
                int iRow = 0;
                int iCol = 0;
                foreach (UiDataPoint oDataPoint in oFormulaRange.m_arFormulas)
                {
                    CellLocation oCellLocation = new CellLocation();
                    oCellLocation.Row = oUiRange.startRow + iRow;
                    oCellLocation.Col = oUiRange.startColumn + iCol;

                    listCellFormulas.Add(new Tuple<UiDataPoint, CellLocation>(oDataPoint, oCellLocation));

                    ++iCol;

                    // Wraps to the next row once the column index reaches the range's column
                    // count.
                    if (iCol == oFormulaRange.m_iColumnCount)
                    {
                        iCol = 0;
                        ++iRow;
                    }
                }
            }

            return listCellFormulas;
        }

        /// <summary>
        /// Writes cached formats back onto the grid's formula cells, using the operation and
        /// context recorded by the last Capture to pick each cell's cache. It returns early on a
        /// null grid, missing storage or non-Dynamic mode, and does not save the map.
        /// </summary>
        public static void Restore(UiObject oAdhocGrid)
        {
            using (new PauseExcelWindowRedrawsAndEvents())
            {
                if(oAdhocGrid.IsNull())
                {
                    return;
                }

                AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

                if (oAdhocFormattingStorage.IsNull())
                {
                    return;
                }

                RetentionModes eRetentionModes = oAdhocFormattingStorage.RetentionMode();

                if (RetentionModes.Dynamic != eRetentionModes)
                {
                    return;
                }

                // restore mode is Dynamic so continue restoring...

                List<Tuple<UiDataPoint, CellLocation>> listCellFormulas = ExtractFormulas(oAdhocGrid);

                AdhocFormattingMap oFormatMap = oAdhocFormattingStorage.GetMap();

                Worksheet oAdhocSheet = oAdhocFormattingStorage.GetAdhocSheet();

                int iCellCount = listCellFormulas.Count();
                int iCell = 0;

                listCellFormulas.ForEach(oCellFormula =>
                {
                    if (++iCell % 100 == 0)
                    {
                        ProgressScope.UpdateSummary(String.Format(Properties.Resources.Progress_Summary_AdhocFormatting_Restore_Counter, iCell, iCellCount));
                    }

                    // see if we have a cache of cell formats for this formula & context
                    CellLocation oCellPair = oFormatMap.LocateCellFormats(oCellFormula, m_eAdhocOp, m_listDimensionContext);

                    // No cache for this formula and context leaves the cell as it is.
                    if (oCellPair.IsNull())
                    {
                        return;
                    }

                    // include formats
                    Range oFormulaRange = oAdhocSheet.Range[RangeProcessorExcel.getCellLabel(oCellFormula.Item2.Row, oCellFormula.Item2.Col)];

                    // Writing XML spreadsheet data sets the cell's content and formatting together
                    // from the cached string.
                    oFormulaRange.set_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet, oCellPair.m_sFormatsXML);
                });
            }
        }

        /// <summary>
        /// Goes through the clipboard, so the copy replaces its contents; only formats are pasted,
        /// leaving destination values in place.
        /// </summary>
        public static void Copy(Range oSourceRange, Range oDestRange)
        {
            // copy type agnostic formats
            oSourceRange.Copy(System.Type.Missing);

            oDestRange.PasteSpecial(XlPasteType.xlPasteFormats, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
        }

        private static void CopyBorder(Range oSourceRange, Range oDestRange, XlBordersIndex eBorderId)
        {
            // Reads a single border edge's properties from the source and applies them to the same
            // edge of the destination.
            RangeProcessorCommon.SetRangeBorderProps(oDestRange, eBorderId, RangeProcessorCommon.GetCellBorderProps(oSourceRange, eBorderId));
        }

        /// <summary>
        /// A sheet with no formatting storage reports Disabled.
        /// </summary>
        internal static RetentionModes GetRetentionMode()
        {
            AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

            if (!oAdhocFormattingStorage.IsNull())
            {
                RetentionModes eRetentionModes = oAdhocFormattingStorage.RetentionMode();

                return eRetentionModes;
            }

            return RetentionModes.Disabled;
        }

        /// <summary>
        /// Disabled removes the storage through Reset. Static and Dynamic create storage if needed,
        /// then store and persist the mode. Dynamic first asks the user to confirm, and declining
        /// leaves the sheet unchanged.
        /// </summary>
        internal static void SetRetentionMode(RetentionModes eMode)
        {
            switch(eMode)
            {
                case RetentionModes.Disabled:
                    AdhocFormatting.Reset();
                    break;

                case RetentionModes.Static:
                case RetentionModes.Dynamic:
                    if(eMode == RetentionModes.Dynamic)
                    {
                        if(!UserNotification.Confirm(Properties.Resources.AdhocFormattingAllFormatsWarning))
                        {
                            break;
                        }
                    }

                    // true implies create the storage space if it does not exist (as opposed to returning null)
                    AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, true);

                    // Only the mode is stored here; existing cached formats are left as they are.
                    if (oAdhocFormattingStorage != null)
                    {
                        oAdhocFormattingStorage.SetRetentionMode(eMode);

                        oAdhocFormattingStorage.SaveToSheet();
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike SetRetentionMode this passes false, so the flag is stored only on a sheet that
        /// already has storage.
        /// </summary>
        internal static void SetFillOnZoomIn(bool bSet)
        {
            AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

            if (oAdhocFormattingStorage != null)
            {
                oAdhocFormattingStorage.SetFillFormatsOnZoomIn(bSet);

                oAdhocFormattingStorage.SaveToSheet();
            }
        }

        /// <summary>
        /// Returns false when the sheet has no storage.
        /// </summary>
        internal static bool GetFillOnZoomIn()
        {
            AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

            return oAdhocFormattingStorage != null && oAdhocFormattingStorage.GetFillFormatsOnZoomIn();
        }

        /// <summary>
        /// Does nothing on a sheet without formatting storage.
        /// </summary>
        internal static void ClearHiddenFormats()
        {
            AdhocFormattingStorage oAdhocFormattingStorage = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);

            if(oAdhocFormattingStorage != null)
            {
                oAdhocFormattingStorage.ClearHiddenFormats();
            }
        }
    }
}
