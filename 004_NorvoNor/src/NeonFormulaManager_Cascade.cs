/*
 * Rewrites the Neon formulas stored in cell comments on the active Excel sheet once one or more
 * dimensions are marked as cascaded. HandleCascadingDimensions first refreshes the filter lists of
 * dimensions that were already cascaded. For each newly cascaded dimension it writes a
 * CascadeMember formula into its top-left cell and turns matching data point cells into cascade
 * references. It gathers the remaining member and data cells into one range and clears that range.
 * It then calls HandleCascadingSubtotals, which inserts or deletes subtotal rows, working from the
 * rightmost cascaded dimension to the leftmost. Both methods share the dimension map, model and
 * display option held by the form.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NeonFormulaData = NorvoNor.UiApi.NeonFormulaData;
using UiDataPoint = NorvoNor.UiApi.UiDataPoint;
using ExcelShared;
using ExcelShared.RangeProcessor;
using static NorvoNor.UiApi.UiDataPoint;
using static NorvoNor.UiApi.MemberFilter;
using NorvoNor.Properties;
using NorvoNor.UiApi;


namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        #region " Cascading Dimensions Implementation "

        /// <summary>
        /// Returns false and changes nothing outside Excel, in Neon Excel formula mode, or when no
        /// dimension is cascaded; otherwise rewrites the sheet and returns true.
        /// </summary>
        private bool HandleCascadingDimensions()
        {
            if (!NeonGlobals.IsExcel())
                return false;

            if (IsNeonExcelFormulaMode())
                return false;

            // An empty dimension map also counts as having no cascaded dimension, so the method
            // returns false.
            if (m_mapDistinctDimensionMembers.Values.All((oDim) => !oDim.Cascaded))
                return false;

            // update the formula text in the cascaded dimension cell (if it's an original dimension)
            foreach (DimensionInfo oDim in m_mapDistinctDimensionMembers.Values.Where((oDim) => oDim.CascadedOriginalVal))
            {
                Range oCascadedDimCell = oDim.m_oCascadedDimCell;
                if (!oCascadedDimCell.IsNull())
                {
                    // The dimension cell's formula is parsed from its comment; when parsing gives
                    // null, the cell is left untouched.
                    UiDataPoint oCascadedDimensionFormula = UiDataPoint.FromNeonFormula(RangeCommentProcessorExcel.GetRangeComment(oCascadedDimCell));
                    if (!oCascadedDimensionFormula.IsNull())
                    {
                        // Clearing first makes the rebuilt filter list match the current members
                        // exactly, instead of adding to the old filters.
                        oCascadedDimensionFormula.filters.Clear();
                        oCascadedDimensionFormula.SetRepeatingDimension(oDim.RepeatDimension);
                        oCascadedDimensionFormula.SetIndentRow(oDim.IndentRowMembers);
                        oCascadedDimensionFormula.SetRemoveInnerBlockRows(oDim.RemoveInnerBlockRows);
                        oDim.m_arMembers.ForEach((oMember) =>
                        {
                            oCascadedDimensionFormula.filters.Add(oMember.GetNewFilter());
                        });

                        RangeCommentProcessorExcel.SetRangeComment(oCascadedDimCell, oCascadedDimensionFormula.ToNeonFormula(true), true);
                    }
                }
            }

            // Collects the rectangles of every cell to be emptied, so they can be cleared in a
            // single pass at the end.
            ExcelRangeHelper oRange = new ExcelRangeHelper();

            // iterating through non-original dimensions
            Dictionary<string, string> mapDimMembers = new Dictionary<string, string>();
            // Picks the dimensions that are cascaded now but were not cascaded originally.
            Func<DimensionInfo, bool> oUnOriginalFilter = (oDim) => oDim.Cascaded && !oDim.CascadedOriginalVal;
            foreach (DimensionInfo oDim in m_mapDistinctDimensionMembers.Values.Where(oUnOriginalFilter))
            {
                // Maps each newly cascaded dimension to its top-left member; CompareDimMembers
                // uses this map to find the data point cell that matches that combination of
                // members.
                mapDimMembers.Add(oDim.m_sName, oDim.m_sTopLeftMember);
            }

            // Stays at int.MaxValue when no data point cell is cleared, and then no member label
            // is cleared below.
            int iTopmostRow = int.MaxValue;

            foreach (DimensionInfo oDim in m_mapDistinctDimensionMembers.Values.Where(oUnOriginalFilter))
            {
                // updating data point formulas
                UiDataPoint oNewCascadedDimFormula = new UiDataPoint();
                oNewCascadedDimFormula.model = m_sModel;
                oNewCascadedDimFormula.SetType(UiDataPoint.Type.CascadeMember);
                oNewCascadedDimFormula.dimension = oDim.m_sName;
                oNewCascadedDimFormula.display = m_sDisplayOption;
                oNewCascadedDimFormula.orientationVertical = oDim.m_eOrientation == DimensionOrientation.Vertical;
                oNewCascadedDimFormula.SetRepeatingDimension(oDim.RepeatDimension);
                oNewCascadedDimFormula.SetIndentRow(oDim.IndentRowMembers);
                oNewCascadedDimFormula.SetRemoveInnerBlockRows(oDim.RemoveInnerBlockRows);
                oDim.m_arMembers.ForEach((oMember) => oNewCascadedDimFormula.filters.Add(oMember.GetNewFilter()));

                foreach (MemberData oMember in oDim.m_arNonCascadedMembers)
                {
                    // Only the member whose string value equals the dimension's top-left member
                    // counts as selected.
                    bool fMemberSelected = oMember.GetCurrentValue(MemberDisplayOptions.AsString) == oDim.m_sTopLeftMember;

                    foreach (MetadataLocation oLocation in oMember.m_arCells)
                    {
                        // A data point cell of the selected member that matches every top-left
                        // member keeps its place and becomes a cascade reference. Any other cell,
                        // except the top-left cell itself, is queued for clearing.
                        if (fMemberSelected && oLocation.CellType == UiDataPoint.Type.DataPoint && oLocation.CompareDimMembers(mapDimMembers))
                        {
                            // this is a data point cell to be replaced with a cascading member formula
                            Range r = oLocation.GetRange() as Range;
                            UiDataPoint oCascadedMemberFormula = UiDataPoint.FromNeonFormula(RangeCommentProcessorExcel.GetRangeComment(r));
                            if (!oCascadedMemberFormula.IsNull())
                            {
                                // Only this dimension's member is swapped for the cascade
                                // reference name; the other members of the formula stay as they
                                // were.
                                oCascadedMemberFormula.members[oDim.m_sName] = MemberData.GetCascadeReferenceName();
                                RangeCommentProcessorExcel.SetRangeComment(r, oCascadedMemberFormula.ToNeonFormula(true), true);
                            }
                        }
                        else if (oLocation.RangeRectangle != oDim.m_rcTopLeftCell)
                        {
                            // this is not the data point to leave alone for this dimension
                            if (oLocation.CellType == UiDataPoint.Type.DataPoint && oLocation.RangeRectangle.Top < iTopmostRow)
                                iTopmostRow = oLocation.RangeRectangle.Top;

                            oRange.AddRange(oLocation.GetRangeRect());
                        }
                    }
                }

                // inserting updated data point formula in the top-left location
                Range oTopLeftCell = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, oDim.m_rcTopLeftCell);
                // The formula goes into the comment, while the visible value is replaced with a
                // label that names the dimension.
                RangeCommentProcessorExcel.SetRangeComment(oTopLeftCell, oNewCascadedDimFormula.ToNeonFormula(true), true);
                // add the dimension label (try to keep its original format - I can imagine a case when the dimension name and the location of the cell is important)
                oTopLeftCell.Value = string.Format(Resources.NeonFormulaManager_Cascaded_Dimension_Cell_Label, oDim.m_sName);
            }

            // remove dimension member text without changing cells format
            foreach (DimensionInfo oDim in m_mapDistinctDimensionMembers.Values.Where((oDim) => !oDim.Cascaded))
            {
                // Member labels of non-cascaded dimensions are cleared only at or below
                // iTopmostRow. With iTopmostRow at 5, a label at row 3 stays and one at row 6 is
                // cleared.
                foreach (MemberData oMember in oDim.m_arMembers)
                {
                    foreach (MetadataLocation oLocation in oMember.m_arCells.Where((oLocation) => oLocation.CellType == UiDataPoint.Type.Member))
                    {
                        if (oLocation.RangeRectangle.Top >= iTopmostRow)
                            oRange.AddRange(oLocation.GetRangeRect());
                    }
                }
            }

            // When the helper returns null, nothing is cleared.
            Range oReformattingRange = oRange.GetEntireRange(NeonGlobals.excelApplication.ActiveSheet);
            if (!oReformattingRange.IsNull())
            {
                // Comments and contents are removed, but cell formatting is kept.
                oReformattingRange.ClearComments();
                oReformattingRange.ClearContents();
            }

            // Subtotal rows are handled after the cell rewrite, because inserting and deleting
            // rows moves cells.
            HandleCascadingSubtotals();

            return true;
        }

        private void HandleCascadingSubtotals()
        {
            // Does nothing unless the new cascading option is enabled.
            if (!NeonGlobals.IsNewCascadingEnabled())
                return;

            List<DimensionInfo> arDimensions = m_mapDistinctDimensionMembers.Values.Where((oDim) => oDim.CascadedOriginalVal).ToList();
            // Sorts by descending left edge, so the rightmost (innermost) dimension is handled
            // first.
            arDimensions.Sort((oFirstDim, oSecondDim) =>
            {
                if (oFirstDim.CascadedMemberRect.Left >= oSecondDim.CascadedMemberRect.Left) return -1;
                else return 1;
            });

            foreach (DimensionInfo oDim in arDimensions)
            {
                // All rectangles become ranges before any row is inserted or deleted, so each
                // range is taken from the layout as it was before this loop changes it.
                oDim.ConvertRectangles2Ranges();
            }

            // Holds the latest subtotal row across dimensions, so the next dimension's subtotal is
            // placed beneath it.
            Range oFocusCell = null;
            foreach (DimensionInfo oDim in arDimensions)
            {
                // An existing subtotal row becomes the anchor for the dimensions that follow.
                if (oDim.CascadedSubtotal && oDim.CascadedSubtotalRange.NotNull())
                    oFocusCell = oDim.CascadedSubtotalRange;

                // Rows are inserted or deleted only when the subtotal setting differs from its
                // original value.
                if (oDim.CascadedSubtotalOriginalVal != oDim.CascadedSubtotal)
                {
                    if (oDim.CascadedSubtotal)
                    {
                        Range oDimCell = oDim.m_oCascadedDimCell;
                        if (!oDimCell.IsNull())
                        {
                            // need to insert a new line
                            Range oSubtotalRange = oFocusCell;
                            // The anchor falls back from the previous subtotal row to the data
                            // range, then to the dimension range.
                            if (oSubtotalRange.IsNull())
                                oSubtotalRange = oDim.CascadedDataRange;
                            if (oSubtotalRange.IsNull())
                                oSubtotalRange = oDim.CascadedDimensionRange;

                            // This gives the row just below the anchor. A range starting at row 10
                            // with 3 rows gives row 13.
                            int iTopSubtotalRow = oSubtotalRange.Row + oSubtotalRange.Rows.Count;
                            // The inserted row copies its format from the row above, and the next
                            // steps clear it before the subtotal formulas are written.
                            oSubtotalRange.Parent.Rows[iTopSubtotalRow].Insert(XlInsertShiftDirection.xlShiftDown, XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
                            Range oInsertedRows = oSubtotalRange.Parent.Rows[iTopSubtotalRow].EntireRow;

                            // delete everything in the inserted range
                            oInsertedRows.Clear();

                            // add subtotal caption cell
                            InsertCascadeSubtotalFormula(UiDataPoint.Type.CascadeSubtotalCaption, oDim.m_sName, oInsertedRows.Cells[1, oDimCell.Column], string.Format(Resources.NeonFormulaManager_Subtotal_Caption_Cell_Label, oDim.m_sName), null);

                            // add one subtotal cell per data column in each cascaded main data block
                            if (oDim.CascadedDataRange.NotNull())
                            {
                                // Adds one SUM subtotal per data column. A data range starting at
                                // column 4 with 3 columns covers columns 4, 5 and 6.
                                for (int iColumn = oDim.CascadedDataRange.Column; iColumn < oDim.CascadedDataRange.Column + oDim.CascadedDataRange.Columns.Count; iColumn++)
                                {
                                    InsertCascadeSubtotalFormula(UiDataPoint.Type.CascadeSubtotal, oDim.m_sName, oInsertedRows.Cells[1, iColumn], null, new Dictionary<string, object> { { "op", "SUM" } });
                                }
                            }

                            // The new row becomes the anchor, so the next dimension to the left
                            // places its subtotal below this one.
                            oFocusCell = oInsertedRows;
                        }
                    }
                    else
                    {
                        // need to remove subtotal line
                        if (oDim.CascadedSubtotalRange.NotNull())
                            oDim.CascadedSubtotalRange.EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                    }
                }
            }
        }
        #endregion
    }
}
