/*
 * Nested helpers for the form: grid cell types that paint extra content, and a dictionary of
 * dimensions keyed by name. CheckBoxColumnWithCaption hands out CheckBoxCellWithCaption cells,
 * which draw a text caption to the right of the checkbox and take it from the column when their
 * own is unset. DistinctDimensionMembersMap records cascaded dimensions from formula data points
 * and their Excel cells, detects orientation, re-adds its entries in display-name order, toggles
 * POV exclusion and fills default member values for a model. ButtonCellWithImage draws one of two
 * bitmaps centred over a button cell, depending on whether the mouse is over it.
 */
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using static NorvoNor.NeonFormulaManager.DistinctDimensionMembersMap;
using NorvoNor.UiApi;
using System.Collections.Concurrent;
using System.Xml.Linq;
using Newtonsoft.Json.Converters;
using NorvoNor.Properties;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using Microsoft.Office.Core;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        private class CheckBoxColumnWithCaption : DataGridViewCheckBoxColumn
        {
            private string label;
            public string Label
            {
                get => label;
                set => label = value;
            }

            /// <summary>
            /// Each read builds a fresh cell, so the template's Label is always null and new cells
            /// fall back to the column's Label when painted.
            /// </summary>
            public override DataGridViewCell CellTemplate { get => new CheckBoxCellWithCaption(); }
        }
        private class CheckBoxCellWithCaption : DataGridViewCheckBoxCell
        {
            private string label;
            public string Label
            {
                get => label;
                set => label = value;
            }

            /// <summary>
            /// The base paints the checkbox first, then the caption is drawn to its right, at the
            /// content's right edge plus the gap and 4 px below the cell top.
            /// </summary>
            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                
                Rectangle contentBounds = this.GetContentBounds(rowIndex);
                Point drawPoint = new Point();
                drawPoint.Y = cellBounds.Y + 2 + 2;
                drawPoint.X = cellBounds.X + contentBounds.Right + GetXGap();
                
                // The caption is copied from the owning column on first paint only, so later
                // changes to the column's Label are not picked up by cells that already painted;
                // the cast throws if the cell sits in another column type.
                if (Label == null)
                {
                    CheckBoxColumnWithCaption c = (CheckBoxColumnWithCaption) this.OwningColumn;
                    label = c.Label;
                }
                
                graphics.DrawString(Label, GetFont(), Brushes.Black, drawPoint);
            }

            private static int GetXGap()
            {
                return 2;
            }

            private static Font GetFont()
            {
                return Control.DefaultFont;
            }

            /// <summary>
            /// Width is the checkbox content's right edge, a gap, the measured caption and another
            /// gap; for example, right edge 17 and caption 40 give 17+2+40+2 = 61. The height is
            /// taken from the constraint unchanged.
            /// </summary>
            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                // Before the first paint Label is still null, so the size comes from the base
                // checkbox alone.
                if (Label == null)
                    return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);

                Rectangle contentBounds = this.GetContentBounds(rowIndex);

                int iTextWidth = (int)graphics.MeasureString(Label, GetFont()).Width;
                
                return new Size(contentBounds.Right  + GetXGap() + iTextWidth + GetXGap(),
                                constraintSize.Height);
            }


        }

        public partial class DistinctDimensionMembersMap : Dictionary<string, DimensionInfo>
        {
            public enum AttributesUsage
            {
                ExcludeAttributes,           

                IncludeAttributes,            

                IncludeAttributesAndSkip    
            };

            /// <summary>
            /// Only CascadeMember data points are accepted; others throw. The dimension entry is
            /// created on demand. Flags such as orientation, repeat, indent and inner-block removal
            /// are overwritten, so the last call for a dimension wins.
            /// </summary>
            public void InsertCascadedDimension(UiDataPoint oDataPoint, Excel.Range oCell)
            {
                if (oDataPoint.GetFormulaType() != UiDataPoint.Type.CascadeMember)
                    throw new Exception("InsertCascadedDimension() - wrong formula type");

                string sDimension = oDataPoint.dimension;

                if (this.ContainsKey(sDimension) == false)
                {
                    this.Add(sDimension, new DimensionInfo(sDimension, m_oParent));
                }

                DimensionInfo oDimension = this[sDimension]; 

                oDimension.CascadedOriginalVal = true;
                oDimension.m_eOrientation = (oDataPoint.orientationVertical ? DimensionOrientation.Vertical : DimensionOrientation.Horizontal);
                oDimension.m_oCascadedDimCell = oCell;

                List<MemberData> members = oDimension.m_arMembers;

                // Existing cascade references are dropped before the data point's filters are
                // appended, so repeated calls for one dimension do not pile up references.
                if (oDimension.HasCascadeReferences())
                {
                    members.RemoveAll(oMember => oMember.IsCascadeReference());
                }

                foreach (MemberFilter elem in oDataPoint.filters)
                {
                    // One member is appended per filter of the data point.
                    members.Add(new MemberData(sDimension, elem, null, oDataPoint.display, m_oParent));
                }

                // remove all members that are not enabled
                members.RemoveAll(m => m.IsFilterEnabled() == false);

                // The disabled-member sweep above also removes members that were in the list
                // before this call.
                oDimension.AddCascadedCell(new MetadataLocation(oDataPoint.GetFormulaType(), oCell, true, oDataPoint.members));
                oDimension.RepeatDimension = oDataPoint.GetRepeatingDimension();
                oDimension.IndentRowMembers = oDataPoint.GetIndentRow();
                oDimension.RemoveInnerBlockRows = oDataPoint.GetRemoveInnerBlockRows();
            }

            public void DetectDimensionOrientation()
            {
                // Outside Excel, and in formulas mode, orientation is left unchanged.
                if (NeonGlobals.IsExcel() == false)
                    return;

                NeonGlobals.AssertExcel();
                
                if(NorvoNorCF.Get.IsNeonExcelFormulasMode())
                {
                    return;
                }

                foreach (DimensionInfo oDimension in Values)
                {
                    oDimension.DetectOrientation();
                }
            }

            public void SortDimensions()
            {
                // [1) Sort dimemnsions alphabetically]
                List<DimensionInfo> sortedList = this.Values.ToList();
                // Ordering uses string CompareTo on display names, which is culture-sensitive.
                sortedList.Sort((DimensionInfo oFirstDim, DimensionInfo oSecondDim) =>
                            oFirstDim.GetDisplayName(true).CompareTo(oSecondDim.GetDisplayName(true)));

                // [2)  Create a new map with dimensions sorted]
                DistinctDimensionMembersMap oSortedOrderMap = new DistinctDimensionMembersMap(m_oParent);
                foreach (DimensionInfo oDim in sortedList)
                {
                    // The temporary map is keyed by m_sName, so two dimensions with the same name
                    // would leave only the later one.
                    oSortedOrderMap[oDim.m_sName] = oDim;
                }

                // [3) Update the map as sorted]
                this.Clear();
                // Clearing and re-adding keys in sorted order is what makes later enumeration
                // follow display-name order; the map itself holds no sort key.
                foreach (string sDimName in oSortedOrderMap.Keys)
                {
                    this.Add(sDimName, oSortedOrderMap[sDimName]);
                }
            }

            /// <summary>
            /// Toggles the POV exclusion of all the members that can be excluded from the POV control:
            /// if all of them are already excluded they are included again,
            /// otherwise all of them are excluded.
            /// </summary>
            internal void BulkExcludePOV()
            {
                // Members that cannot be excluded count as satisfied. For example, three
                // excludable members with two excluded give false, so all three are excluded; a
                // second call then finds all excluded and includes them again. An empty map gives
                // true, and nothing changes.
                bool bAllExcludable = this.Values.All(
                    (DimensionInfo oDimension) => oDimension.m_arMembers.All(oMember => (oMember.IsExcludableFromPOVControl() && oMember.GetExcludeFromPOV()) || !oMember.IsExcludableFromPOVControl()));
 
                foreach (DimensionInfo oDimension in this.Values)
                {
                    foreach (MemberData oMember in oDimension.m_arMembers)
                    {
                        if (oMember.IsExcludableFromPOVControl())
                        {
                            oMember.SetExcludeFromPOV(!bAllExcludable);
                        }
                    }
                }
            }

            /// <summary>
            /// The caller's dictionary is cleared and refilled from a throwaway map built with no
            /// parent. Each dimension contributes its first member's value as a string, so a
            /// dimension with no members would throw on the index.
            /// </summary>
            public static void FillDefaultMembers(string sModel, AttributesUsage eAttributeUsage,
                ref Dictionary<string, string> members, bool isBreakback = false)
            {
                members.Clear();
                var mgr = new DistinctDimensionMembersMap(null);
                mgr.FillAllDimensionsWithDefaults(sModel, "", UiDataPoint.Type.DataPoint, null, eAttributeUsage, isBreakback);
                foreach (var dimensionInfo in mgr.Values)
                {
                    var dimension = dimensionInfo.m_sName;
                    var value = dimensionInfo.m_arMembers[0].GetCurrentValue(MemberFilter.MemberDisplayOptions.AsString);
                    members.Add(dimension, value);
                }
            }
        }

        /// <summary>
        /// Represents a class to display a button with an image as a cell in a datagrid view column.
        /// </summary>
        public class ButtonCellWithImage : DataGridViewButtonCell
        {
            /// <summary>
            /// The second bitmap is shown while the mouse hovers over the cell; the flag is set on
            /// enter and cleared on leave.
            /// </summary>
            Bitmap  m_bmpImage;
            Bitmap  m_bmpImageSelected;
            bool    m_bCursorHoovering;

            public ButtonCellWithImage(Bitmap bmpImage, Bitmap bmpImageSelected)
            {
                m_bmpImage = bmpImage;
                m_bmpImageSelected = bmpImageSelected;
                m_bCursorHoovering = false;
                // Turning this off makes the button show the cell's own value rather than the
                // column text.
                this.UseColumnTextForButtonValue = false;
            }

            protected override void OnMouseEnter(int rowIndex)
            {
                m_bCursorHoovering = true;
                base.OnMouseEnter(rowIndex);
            }

            // Hot tracking event to switch image when the mouse is over the cell
            protected override void OnMouseLeave(int rowIndex)
            {
                // The cell is invalidated so it repaints with the normal image once the cursor has
                // left.
                m_bCursorHoovering = false;
                DataGridView.InvalidateCell(this);
                base.OnMouseLeave(rowIndex);
            }

            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                // The button is drawn first and the image is drawn over it, centred in the cell
                // bounds by GetCentered.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                Image bmp = m_bCursorHoovering ? m_bmpImageSelected : m_bmpImage;
                Rectangle cellBoundsImg = cellBounds;
                cellBoundsImg = GetCentered(cellBoundsImg, bmp.Size);
                ImageAttributes imgAttr = new ImageAttributes();
                // White pixels are keyed out as transparent so the button face shows around the
                // image.
                imgAttr.SetColorKey(Color.White, Color.White);
                graphics.DrawImage(bmp, cellBoundsImg, 0, 0, bmp.Size.Width, bmp.Size.Height, GraphicsUnit.Pixel, imgAttr);
            }
        }
    }
}
