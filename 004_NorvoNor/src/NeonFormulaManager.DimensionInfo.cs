/*
 * Holds the state of one dimension for the formula manager: its member selections, the layout
 * detected for them on the sheet, and its cascade settings. DetectOrientation first classifies the
 * dimension as POV, horizontal or vertical by asking each MemberData in turn. Once an orientation
 * is set, later calls instead rebuild the cascade rectangles from cells registered through
 * AddCascadedCell, and ConvertRectangles2Ranges turns those rectangles into Excel ranges. Toggling
 * Cascaded swaps between a backed-up member list and one converted to filters. While cascaded,
 * members can be added, deleted and moved, and IsUpdated reports those edits.
 * DistinctDimensionMembersMap keys DimensionInfo objects by string and caches the model's
 * dimension list fetched from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorvoNor.UiApi;
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using System.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization.Json;
using ExcelShared.RangeProcessor;
using RestSharp;
using System.Windows.Automation;
using System.Collections.Concurrent;
using Rectangle = System.Drawing.Rectangle;

namespace NorvoNor
{
    public partial class NeonFormulaManager : Form, IMessageFilter
    {
        public class DimensionInfo
        {
            /// <summary>
            /// Formula manager this dimension belongs to; it is assigned to every member in a
            /// restored or backed-up list, and AddMember reads its model and display option.
            /// </summary>
            private NeonFormulaManager m_oParent;
            public string m_sName;
            public List<MemberData> m_arMembers;
            /// <summary>
            /// Backup taken when cascading is switched on; it stays null until then, and switching
            /// off without a backup keeps a copy of the current list instead.
            /// </summary>
            public List<MemberData> m_arNonCascadedMembers;
            public DimensionOrientation m_eOrientation;
            /// <summary>
            /// Offset reported by the last member during orientation detection; it stays 0 for POV
            /// or when detection fails.
            /// </summary>
            public int m_iMemberOffset;
            private bool m_bCascadedOriginalVal;
            private bool m_bCascaded;
            public string m_sTopLeftMember;
            public Rectangle m_rcTopLeftCell;
            public Range m_oCascadedDimCell;
            private Rectangle m_rcCascadedMember;
            private Rectangle m_rcCascadedData;
            private Rectangle m_rcCascadedSubtotal;
            private Rectangle m_rcCascadedSubtotalCaption;
            private Range m_oCascadedMemberRange;
            private Range m_oCascadedDataRange;
            private Range m_oCascadedSubtotalRange;
            private Range m_oCascadedSubtotalCaptionRange;
            /// <summary>
            /// Filled only through AddCascadedCell and read by DetectCascadeRange; nothing here
            /// removes entries, so repeated adds accumulate.
            /// </summary>
            private List<MetadataLocation> m_arCascadedCells;
            private bool m_bCascadedSubtotal;
            private bool m_bRepeatDimension;
            private bool m_bIndentRowMembers;
            private bool m_bRemoveInnerBlockRows;

            public bool m_bAttributeDim;
            public string m_sAttributeBaseDim;

            public enum MoveMemberDirection
            {
                Top,
                Up,
                Down,
                Bottom
            }

            /// <summary>
            /// Set by DeleteMember, AddMember and MoveMember so that IsUpdated can report edits to
            /// the cascaded member list.
            /// </summary>
            private bool m_bCascadeMembersChanged = false;

            /// <summary>
            /// Orientation starts as Invalid, so the first DetectOrientation call performs full
            /// detection rather than only cascade range detection.
            /// </summary>
            public DimensionInfo(string sName, NeonFormulaManager oParent)
            {
                m_oParent = oParent;
                m_sName = sName;
                m_arMembers = new List<MemberData>();
                m_eOrientation = DimensionOrientation.Invalid;
                m_iMemberOffset = 0;
                m_bCascadedOriginalVal = false;
                m_bCascaded = false;
                m_arCascadedCells = new List<MetadataLocation>();
                m_bCascadedSubtotal = false;

                m_bAttributeDim = false;
                m_sAttributeBaseDim = string.Empty;
            }

            /// <summary>
            /// For an attribute dimension this gives the form "Base.[Name]" without indentation;
            /// otherwise it gives the plain name.
            /// </summary>
            public override string ToString()
            {
                return GetDisplayName(true, false);
            }

            public bool CascadedOriginalVal
            {
                get
                {
                    return m_bCascadedOriginalVal;
                }

                // Writes the backing field of Cascaded directly, so none of the backup or filter
                // conversion in the Cascaded setter runs, and the current value matches the loaded
                // one.
                set
                {
                    m_bCascadedOriginalVal = m_bCascaded = value;
                }
            }

            public bool Cascaded
            {
                get
                {
                    return m_bCascaded;
                }

                set
                {
                    // Only a real change of state triggers a backup or restore; setting the same
                    // value twice leaves the members alone.
                    if(m_bCascaded != value)
                    {
                        if(m_bCascaded)
                        {
                            // Backup cascaded settings and restore backed up (non-cascaded) settings
                            m_arMembers = (m_arNonCascadedMembers ?? m_arMembers).Clone();
                            // Each member of the restored list is given this dimension's parent
                            // formula manager.
                            m_arMembers.ForEach(oMember => oMember.m_oParent = m_oParent);
                        }
                        else
                        {
                            // Backup non-cascaded settings and convert all settings to filters (allowing cascaded editing)
                            m_arNonCascadedMembers = m_arMembers.Clone();
                            m_arNonCascadedMembers.ForEach(oMember => oMember.m_oParent = m_oParent);

                            // If there are multiple member selections, use a union otherwise use a member filter.
                            MemberFilter.Type eNewType = m_arMembers.Count == 1 ? MemberFilter.Type.Member
                                                                                : MemberFilter.Type.Union;

                            // Only the working list is converted; the backup keeps the members in
                            // their original form for when cascading is switched off.
                            m_arMembers.ForEach(oMember => oMember.Convert2Filter(eNewType));
                        }
                    }

                    m_bCascaded = value;
                }
            }

            // Verify that is ok to cascade
            public bool IsCascadable()
            {
                // Only a vertical layout qualifies; POV, horizontal and Invalid all return false.
                return m_eOrientation == DimensionOrientation.Vertical;
            }

            internal void DetectOrientation()
            {
                // Orientation is already known, so only the cascade rectangles are recomputed.
                if (m_eOrientation != DimensionOrientation.Invalid)
                {
                    DetectCascadeRange();
                    return;
                }

                DimensionOrientation temp_eOrientation = DimensionOrientation.Invalid;
                int temp_iMemberOffset = 0;

                // A single member with exactly one POV cell is treated as POV; the offset and
                // top-left fields are left unchanged.
                if (m_arMembers.Count() == 1 &&
                    m_arMembers.ElementAt(0).m_arCells.Count(oCell => oCell.CellType == UiDataPoint.Type.POV) == 1)
                {
                    m_eOrientation = DimensionOrientation.POV;
                    return;
                }

                // The top-left cell and member are reset, then threaded through each member's call
                // as in and out values so each member can update them.
                m_rcTopLeftCell = new Rectangle();
                m_sTopLeftMember = "";
                bool bFirst = true;
                foreach (MemberData oMemberData in m_arMembers)
                {
                    // The first member decides the orientation, trying horizontal first and then
                    // vertical; every later member must confirm it.
                    if (bFirst)
                    {
                        bFirst = false;

                        // Available layouts: <none>, horizontal offset, vertical offset
                        // look for horizontal offset
                        temp_eOrientation = DimensionOrientation.Horizontal;
                        if (oMemberData.DetectOrientation(temp_eOrientation, out temp_iMemberOffset, m_rcTopLeftCell, out m_rcTopLeftCell, m_sTopLeftMember, out m_sTopLeftMember))
                            continue;

                        // Look for vertical offset
                        temp_eOrientation = DimensionOrientation.Vertical;
                        if (oMemberData.DetectOrientation(temp_eOrientation, out temp_iMemberOffset, m_rcTopLeftCell, out m_rcTopLeftCell, m_sTopLeftMember, out m_sTopLeftMember))
                            continue;

                        // Neither layout fits, so m_eOrientation stays Invalid and a later call
                        // will try detection again.
                        return;
                    }

                    // Any member that disagrees aborts detection and leaves the orientation
                    // Invalid.
                    if (!oMemberData.DetectOrientation(temp_eOrientation, out temp_iMemberOffset, m_rcTopLeftCell, out m_rcTopLeftCell, m_sTopLeftMember, out m_sTopLeftMember))
                        return;
                }

                // Reached only when every member agreed. With an empty member list the loop does
                // not run and temp_eOrientation is still Invalid, so nothing changes.
                m_eOrientation = temp_eOrientation;
                m_iMemberOffset = temp_iMemberOffset;
            }

            public Rectangle CascadedMemberRect
            {
                get { return m_rcCascadedMember; }
            }

            public Range CascadedDimensionRange
            {
                get { return m_oCascadedMemberRange; }
            }

            public Range CascadedDataRange
            {
                get { return m_oCascadedDataRange; }
            }

            public Range CascadedSubtotalRange
            {
                get { return m_oCascadedSubtotalRange; }
            }

            /// <summary>
            /// Derived from the rectangles, so it is only meaningful after DetectCascadeRange has
            /// run.
            /// </summary>
            public bool CascadedSubtotalOriginalVal
            {
                get
                {
                    // If neither the subtotal or subtotal caption exists then no subtotal exists
                    return m_rcCascadedSubtotal.IsEmpty == false || m_rcCascadedSubtotalCaption.IsEmpty == false;
                }
            }

            public bool CascadedSubtotal
            {
                get
                {
                    return m_bCascadedSubtotal;
                }

                set
                {
                    m_bCascadedSubtotal = value;
                }
            }

            public void AddCascadedCell(MetadataLocation oCell)
            {
                m_arCascadedCells.Add(oCell);
            }

            private void DetectCascadeRange()
            {
                // The rectangles are rebuilt from scratch on each call. Cell types not listed in
                // the switch are ignored.
                m_rcCascadedData = Rectangle.Empty;
                m_rcCascadedMember = Rectangle.Empty;
                m_rcCascadedSubtotal = Rectangle.Empty;
                m_rcCascadedSubtotalCaption = Rectangle.Empty;
                foreach (MetadataLocation oCell in m_arCascadedCells)
                {
                    switch (oCell.CellType)
                    {
                        case UiDataPoint.Type.CascadeMember:
                            // This is an assignment, not a union, so with several CascadeMember
                            // cells the last one wins.
                            m_rcCascadedMember = oCell.RangeRectangle;
                            break;

                        case UiDataPoint.Type.DataPoint:
                            UnionRectangle(ref m_rcCascadedData, oCell.RangeRectangle);
                            break;

                        case UiDataPoint.Type.CascadeSubtotal:
                            UnionRectangle(ref m_rcCascadedSubtotal, oCell.RangeRectangle);
                            break;

                        case UiDataPoint.Type.CascadeSubtotalCaption:
                            UnionRectangle(ref m_rcCascadedSubtotalCaption, oCell.RangeRectangle);
                            break;
                    }
                }

                // Resets the editable subtotal flag to what was detected, discarding any earlier
                // value set through CascadedSubtotal.
                CascadedSubtotal = CascadedSubtotalOriginalVal;
            }

            /// <summary>
            /// An empty rectangle means "none yet". Rectangle.Union with the empty (0,0,0,0) would
            /// stretch the result to the origin, hence the checks. Example: (3,4,1,1) united with
            /// (5,6,2,1) gives (3,4,4,3).
            /// </summary>
            private void UnionRectangle(ref Rectangle rcOuter, Rectangle rcInner)
            {
                if(rcInner.IsEmpty) return;

                if (rcOuter.IsEmpty)
                {
                    rcOuter = rcInner;
                    return;
                }
                
                rcOuter = Rectangle.Union(rcOuter, rcInner);
            }

            public void DeleteMember(MemberData oMember2Delete)
            {
                // Members are only edited while cascaded. Every member sharing the ID is removed,
                // and the change flag is set even if nothing matched.
                if (!Cascaded) return;

                m_arMembers.RemoveAll(oMember => oMember.ID == oMember2Delete.ID);
                m_bCascadeMembersChanged = true;
            }

            public MemberData AddMember(MemberData oExistingMember, bool bAbove)
            {
                // Returns null when not cascaded, when the reference member is not found, or when
                // the server returns no top-level members.
                if (!Cascaded) return null;

                int index = m_arMembers.FindIndex(oMember => oMember.ID == oExistingMember.ID);
                if (index < 0) return null;

                // Get top member and set as new member
                AsyncCache<MemberInfo> oCache = new AsyncCache<MemberInfo>(new MemberSelectorTreeDlg.AsyncMembersGetter(m_oParent.m_sModel, this.m_sName, this.m_oParent.m_sDisplayOption, "", false));
                // Blocks until the children query for the dimension's top level completes; the
                // first top member becomes the new member's single-member filter.
                AsyncState<List<MemberInfo>> oState = oCache.GetChildren(new MemberSearchRequest(), default(CancellationToken), false, false, null);
                Task.WaitAll(oState.Task);
                List<MemberInfo> arTopMembers = oState.Task.Result;
                if (arTopMembers.Count < 1) return null;

                MemberFilter oFilter = new MemberFilter();
                oFilter.SetType(MemberFilter.Type.Member);
                oFilter.member = arTopMembers[0].code;

                MemberData oMemberData = new MemberData(m_sName, null, oFilter, m_oParent.m_sDisplayOption, m_oParent)
                {
                    DeleteIfNotSet = true
                };

                // Example: with the existing member at index 2, inserting above places the new one
                // at 2 and shifts the existing one to 3; inserting below places it at 3.
                m_arMembers.Insert(bAbove ? index : ++index, oMemberData);
                m_bCascadeMembersChanged = true;
                return oMemberData;
            }

            public void MoveMember(MemberData oExistingMember, MoveMemberDirection eDirection)
            {
                // CheckMoveMember already covers the Cascaded and index checks below, so an
                // invalid or edge move returns before anything changes.
                if (!CheckMoveMember(oExistingMember, eDirection)) return;

                if (!Cascaded) return;

                int index = m_arMembers.FindIndex(oMember => oMember.ID == oExistingMember.ID);
                if (index < 0) return;

                // Move removes the item and reinserts it at the target. Example: [A,B,C,D] with B
                // moved to Bottom goes from index 1 to 3, giving [A,C,D,B]. The result replaces
                // m_arMembers with a new list.
                ObservableCollection<MemberData> oCollection = new ObservableCollection<MemberData>(m_arMembers);
                switch(eDirection)
                {
                    case MoveMemberDirection.Top:
                        oCollection.Move(index, 0);
                        break;
                    case MoveMemberDirection.Up:
                        oCollection.Move(index, index - 1);
                        break;
                    case MoveMemberDirection.Down:
                        oCollection.Move(index, index + 1);
                        break;
                    case MoveMemberDirection.Bottom:
                        oCollection.Move(index, oCollection.Count - 1);
                        break;
                }

                m_arMembers = oCollection.ToList();
                m_bCascadeMembersChanged = true;
            }

            public bool CheckMoveMember(MemberData oExistingMember, MoveMemberDirection eDirection)
            {
                // Returns false when not cascaded, when the member is not found, or when it is
                // already at the edge in that direction. With a single member every direction
                // returns false.
                if (!Cascaded) return false;

                int index = m_arMembers.FindIndex(oMember => oMember.ID == oExistingMember.ID);
                if (index < 0) return false;

                switch (eDirection)
                {
                    case MoveMemberDirection.Top:
                    case MoveMemberDirection.Up:
                        if (index == 0) return false;
                        break;
                    case MoveMemberDirection.Down:
                    case MoveMemberDirection.Bottom:
                        if (index == m_arMembers.Count - 1) return false;
                        break;
                }

                return true;
            }

            public bool RepeatDimension
            {
                get { return m_bRepeatDimension; }
                set { m_bRepeatDimension = value; }
            }

            public bool IndentRowMembers
            {
                get { return m_bIndentRowMembers; }
                set { m_bIndentRowMembers = value; }
            }

            public bool RemoveInnerBlockRows
            {
                get { return m_bRemoveInnerBlockRows; }
                set { m_bRemoveInnerBlockRows = value; }
            }

            public string GetDisplayName(bool bPrependWithBaseDimension = false, bool bIndentAttribute = false)
            {
                // Example: base "Time" and name "Month" give "Time.[Month]" with the prefix, or
                // "[Month]" without it, plus four leading spaces when indented. Non-attribute
                // dimensions ignore both flags.
                if (m_bAttributeDim)
                {
                    string sName = string.Empty;

                    if (bPrependWithBaseDimension)
                    {
                        sName = string.Format("{0}.[{1}]", m_sAttributeBaseDim, m_sName);
                    }
                    else
                    {
                        sName = string.Format("[{0}]", m_sName);
                    }

                    if (bIndentAttribute)
                    {
                        sName = "    " + sName;
                    }
                    
                    return sName;
                }
                else
                {
                    return m_sName;
                }
            }

            internal bool HasCascadeReferences()
            {
                return m_arMembers.Any(oMember => oMember.IsCascadeReference());
            }

            public bool IsUpdated()
            {
                // Counts only switching cascading on from an originally off state, or member
                // edits. Switching it off when it was originally on returns false.
                if (Cascaded && CascadedOriginalVal == false) return true;
                if (m_bCascadeMembersChanged) return true;

                return false;
            }

            internal void ConvertRectangles2Ranges()
            {
                // Uses whatever sheet is active at call time. The rectangles come from
                // DetectCascadeRange, which must run first for them to be current.
                m_oCascadedDataRange = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, m_rcCascadedData);
                m_oCascadedMemberRange = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, m_rcCascadedMember);
                m_oCascadedSubtotalRange = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, m_rcCascadedSubtotal);
                m_oCascadedSubtotalCaptionRange = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, m_rcCascadedSubtotalCaption);
            }

            public bool HasPOVCells
            {
                get { return m_arMembers.Any(oMetadata => oMetadata.HasPOVCells); }
            }

            public bool HasNonUserSelectedCells
            {
                // True when at least one member was not selected by the user; false for an empty
                // list.
                get { return m_arMembers.Any(oMetadata => !oMetadata.IsSelectedByUser); }
            }
        }

        public partial class DistinctDimensionMembersMap : Dictionary<string, DimensionInfo>
        {
            private NeonFormulaManager m_oParent;
            /// <summary>
            /// Cached dimensions of the model, filled by InitDimensions.
            /// </summary>
            private List<NorvoNor.ModelApi.Dimension> m_arDimensions = new List<NorvoNor.ModelApi.Dimension>();
            private int m_iMaxNumberOfEnabledAttributeDimensions = 2;  //The maximum number of attribute dimensions allowed for a dimension when attributes are enabled (currently calendar and location attributes).

            public DistinctDimensionMembersMap(NeonFormulaManager oParent)
            {
                m_oParent = oParent;
            }
            
            /// <summary>
            /// Fetches from the server only when a clear is requested or the cache is empty;
            /// bClearMap also empties the map's own entries.
            /// </summary>
            private void InitDimensions(string sModel, bool bClearMap = false, bool isBreakback = false)
            {           
                if (bClearMap || m_arDimensions.Count == 0)
                {
                    m_arDimensions.Clear();
                    // A synchronous server call using the global URL and auth token; isBreakback
                    // is passed through to the request.
                    m_arDimensions.AddRange(NorvoNor.ModelApi.getDimensions(NeonGlobals.serverUrl, NeonGlobals.authToken, sModel,isBreakback));
                    // The limit is reset to 2 on each fetch, alongside the refreshed dimension
                    // list.
                    m_iMaxNumberOfEnabledAttributeDimensions = 2;   // set default for breakback 
                }

                if (bClearMap)
                {
                    Clear();
                }
            }
        }
    }
}
