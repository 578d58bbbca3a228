/*
 * Holds the per-dimension row model behind the formula manager form. MemberData records a
 * dimension's current and new member as a single string, a list (multiselect) or a filter object,
 * together with the cells where that dimension appears and the exclude-from-POV choice. A value
 * can be a cell reference wrapped in the parameter cell reference markers: IsValueCellRef and
 * FormatValueAsCellRef unwrap and wrap it, and the alert and sync checks read the referenced cell
 * from Excel. GetValues4Display builds the two strings shown for a row and fills the sub var and
 * reference value fields that IsDimValueAndCatOutOfSync compares later. MemberData reads form
 * state through m_oParent (dimension map, mode, model, resolvers), so that field must be set
 * before those calls.
 */
using ExcelShared;
using ExcelShared.RangeProcessor;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvoNor.Properties;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
namespace NorvoNor
{
	public partial class NeonFormulaManager : Form, IMessageFilter
	{
		/// <summary>
		/// Reverts the new value of the member on the selected grid row and does nothing when no
		/// row is selected; the row's Tag must hold a MemberData or the cast throws.
		/// </summary>
		private void UndoSelectedMember()
		{
			if (NeonExtensions.IsNull(m_oSelectedRow))
			{
				return;
			}

			UndoMember((MemberData)m_oSelectedRow.Tag);
		}

		private class CascadeSubtotalInfo
		{
			public DimensionInfo m_oDimensionInfo;

			public CascadeSubtotalInfo(DimensionInfo oDimensionInfo)
			{
				m_oDimensionInfo = oDimensionInfo;
			}
		}

		/// <summary>
		/// One cell where a dimension appears: its cell type, whether the user picked it, and the
		/// dimension-to-member map of that cell. Only the map, the cell type and RangeRectangle are
		/// data members, so the range object and the selected flag are not restored from serialized
		/// data.
		/// </summary>
		[DataContract]
		public class MetadataLocation
		{
			[DataMember] private Dictionary<string, string> m_mapMembers = null;
			private object m_oShape;
			[DataMember] private UiDataPoint.Type m_eCellType;
			private bool m_bSelectedByUser = true;

			public MetadataLocation()
			{
			}

			public MetadataLocation(UiDataPoint.Type eCellType, object oCellRange, bool bSelectedByUser, Dictionary<string, string> mapMembers)
			{
				m_eCellType = eCellType;
				m_oShape = oCellRange;
				m_bSelectedByUser = bSelectedByUser;
				m_mapMembers = mapMembers;
			}

			/// <summary>
			/// True when each dimension in the given map is also stored here with the same member;
			/// extra stored dimensions are ignored, so an empty argument gives true, while a null
			/// stored map gives false. Example: stored {Account:Sales, Period:Jan} and given
			/// {Account:Sales} gives true; given {Account:Cost} gives false.
			/// </summary>
			public bool CompareDimMembers(Dictionary<string, string> mapMembers)
			{
				if (NeonExtensions.IsNull(m_mapMembers))
				{
					return false;
				}

				foreach (var sDim in mapMembers.Keys)
				{
					if (!m_mapMembers.ContainsKey(sDim) || m_mapMembers[sDim] != mapMembers[sDim])
					{
						return false;
					}
				}

				return true;
			}


			[DataMember]
			public Rectangle RangeRectangle
			{
				get
				{
					NeonGlobals.AssertExcel();
					dynamic oShape = m_oShape;
					return ExcelRangeHelper.Range2Rectangle(oShape);
				}

				// Setting the rectangle rebuilds the range on whichever sheet is active at that
				// moment, which is also what happens when this property is deserialized.
				set
				{
					NeonGlobals.AssertExcel();
					m_oShape = ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, value);
				}
			}

			public RangeRect GetRangeRect()
			{
				return new RangeRect(RangeRectangle);
			}

			public object GetRange()
			{
				return m_oShape;
			}

			public bool IsSelectedByUser
			{
				get { return m_bSelectedByUser; }
			}

			public UiDataPoint.Type CellType
			{
				get { return m_eCellType; }
			}

			public bool IsExcludableFromPOVControl()
			{
				return IsExcludableFromPOVControl(m_eCellType);
			}

			/// <summary>
			/// Only data point and member cells can be taken out of the POV; POV and invalid cells
			/// cannot.
			/// </summary>
			public static bool IsExcludableFromPOVControl(UiDataPoint.Type eCellType)
			{
				return (eCellType == UiDataPoint.Type.DataPoint || eCellType == UiDataPoint.Type.Member);
			}
		}

		[DataContract]
		public class MemberData
		{
			/// <summary>
			/// Not a data member, so it must be set again after deserialization; GetDimension
			/// dereferences it directly, while ValueIsChangeable and GetValues4Display check it for
			/// null.
			/// </summary>
			public NeonFormulaManager m_oParent;
			[DataMember] private string m_sDimension;
			[DataMember] private string m_sCurrentValue;
			[DataMember] private string m_sNewValue;
			[DataMember] private string m_sDisplayOption;
			[DataMember] private List<MemberSelectorTreeDlg.SelectedMember> m_listCurrentValues = null; //For multiselect members
			[DataMember] private List<MemberSelectorTreeDlg.SelectedMember> m_listNewValues = null;
			[DataMember] private bool m_bFilterEnabled;
			[DataMember] private UiApi.MemberFilter m_oCurrentFilter;
			[DataMember] private UiApi.MemberFilter m_oNewFilter;
			/// <summary>
			/// A new GUID is made in SetMemberFilter, so two filter rows for the same dimension
			/// stay distinct.
			/// </summary>
			[DataMember] private string m_sID; //Because filters can be performed twice with the same dimension
			[DataMember] private bool m_bDeleteIfNotSet;
			[DataMember] private bool m_bSkipDimension = false;
			[DataMember]
			public List<MetadataLocation> m_arCells = null;
			[DataMember] private bool m_bOldExcludeFromPOV = false;
			/// <summary>
			/// Null means the user has not changed the exclude-from-POV choice; GetExcludeFromPOV
			/// then falls back on m_bOldExcludeFromPOV.
			/// </summary>
			[DataMember] private bool? m_bNewExcludeFromPOV = null;
			/// <summary>
			/// Filled by GetValues4Display when it resolves sub vars and cell references; these
			/// four fields are not serialized.
			/// </summary>
			public string m_sCurrentSubVarValue;
			public string m_sNewSubVarValue;
			public string m_sCurrentRefValue;
			public string m_sNewRefValue;

			public MemberData()
			{
			}

			/// <summary>
			/// Row for a single current member; the filter is off and the new value stays empty
			/// until SetNewValue.
			/// </summary>
			public MemberData(string sDimension, string sCurrentValue, string sDisplayOption, bool bExcludeFromPOV, NeonFormulaManager oParent)
			{
				m_oParent = oParent;
				m_bFilterEnabled = false;
				m_sDimension = sDimension;
				m_sCurrentValue = sCurrentValue;
				m_sDisplayOption = sDisplayOption;
				m_bOldExcludeFromPOV = bExcludeFromPOV;
				m_arCells = new List<MetadataLocation>();
				m_oCurrentFilter = null;
				m_oNewFilter = null;
				m_bDeleteIfNotSet = false;
				m_bNewExcludeFromPOV = null;
				m_bSkipDimension = false;
			}

			public MemberData(string sDimension, List<MemberSelectorTreeDlg.SelectedMember> listCurrentValue, string sDisplayOption, bool bExcludeFromPOV, NeonFormulaManager oParent)
			{
				m_oParent = oParent;
				m_bFilterEnabled = false;
				m_sDimension = sDimension;
				m_listCurrentValues = listCurrentValue;
				m_sDisplayOption = sDisplayOption;
				m_bOldExcludeFromPOV = bExcludeFromPOV;
				m_arCells = new List<MetadataLocation>();
				m_oCurrentFilter = null;
				m_oNewFilter = null;
				m_bDeleteIfNotSet = false;
				m_bNewExcludeFromPOV = null;
				m_bSkipDimension = false;
			}

			/// <summary>
			/// Row driven by filters; SetMemberFilter sets the filter flag, a fresh ID and an empty
			/// cell list.
			/// </summary>
			public MemberData(string sDimension, UiApi.MemberFilter oCurrentFilter, UiApi.MemberFilter oNewFilter, string sDisplayOption, NeonFormulaManager oParent)
			{
				m_oParent = oParent;
				SetMemberFilter(sDimension, oCurrentFilter, oNewFilter);
				m_sDisplayOption = sDisplayOption;
				m_bOldExcludeFromPOV = false;
				m_bNewExcludeFromPOV = null;
			}

			/// <summary>
			/// Replaces m_arCells with an empty list, so a row turned into a filter by
			/// Convert2Filter loses the cells recorded before.
			/// </summary>
			private void SetMemberFilter(string sDimension, UiApi.MemberFilter oCurrentFilter, UiApi.MemberFilter oNewFilter)
			{
				m_bFilterEnabled = true;
				m_sDimension = sDimension;
				m_oCurrentFilter = oCurrentFilter;
				m_oNewFilter = oNewFilter;
				m_sID = Guid.NewGuid().ToString();
				m_bDeleteIfNotSet = false;
				m_arCells = new List<MetadataLocation>();
			}

			public string GetDisplayOption()
			{
				return m_sDisplayOption;
			}

			public DimensionInfo GetDimension()
			{
				// Dictionary indexer: throws KeyNotFoundException when the parent map has no entry
				// for this dimension.
				return m_oParent.m_mapDistinctDimensionMembers[m_sDimension];
			}

			/// <summary>
			/// A filter row gives its current filter's value, or "" when it has none; a multiselect
			/// row joins the current list and ignores eDisplayOption; any other row passes the
			/// stored string through GetValue so cell references come out without markers.
			/// </summary>
			public string GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions eDisplayOption = UiApi.MemberFilter.MemberDisplayOptions.AsString)
			{
				if (m_bFilterEnabled)
				{
					if (!NeonExtensions.IsNull(m_oCurrentFilter))
					{
						return m_oCurrentFilter.GetValue(eDisplayOption);
					}
				}
				else
				{
					if (IsMultiselect)
					{
						return MemberSelectorTreeDlg.SelectedMember.ToString(m_listCurrentValues, true, 100);
					}
					else
					{
						return GetValue(m_sCurrentValue, eDisplayOption);
					}
				}								

				return "";
			}

			/// <summary>
			/// For a marked cell reference, AsString and AsString4Display give the reference
			/// without markers and MemberOnly keeps the marked string; other options and
			/// non-reference values fall through to the raw value. Example: with markers B and E, B
			/// + "$A$1" + E gives "$A$1" as AsString.
			/// </summary>
			private string GetValue(string sValue, UiApi.MemberFilter.MemberDisplayOptions eDisplayOption)
			{
				string sCellRef;
				bool bAbsoluteRef;
				if (IsValueCellRef(sValue, out sCellRef, out bAbsoluteRef))
				{
					switch (eDisplayOption)
					{
						case UiApi.MemberFilter.MemberDisplayOptions.AsString4Display:
						{
							return $"{sCellRef}";
						}

						case UiApi.MemberFilter.MemberDisplayOptions.AsString:
						{
							return sCellRef;
						}

						case UiApi.MemberFilter.MemberDisplayOptions.MemberOnly:
						{
							return sValue;
						}
					}
				}

				return sValue;
			}

			private void SetValue(ref string sOldValue, string sNewValue, bool bCellRef)
			{
				// Wrapping in the markers is what lets IsValueCellRef and GetValue recognise the
				// value as a reference later.
				if (bCellRef)
				{
					sOldValue = FormatValueAsCellRef(sNewValue);
				}
				else
				{
					sOldValue = sNewValue;
				}
			}

			public bool IsCurrentValueCellRef(out bool bAbsoluteRef)
			{
				string sCellRef;
				return IsValueCellRef(m_sCurrentValue, out sCellRef, out bAbsoluteRef);
			}

			/// <summary>
			/// Falls back on the current value when no new value is set, in line with the fallback
			/// in GetNewValue.
			/// </summary>
			public bool IsNewValueCellRef(out bool bAbsoluteRef)
			{
				if (!string.IsNullOrEmpty(m_sNewValue))
				{
					string sCellRef;
					return IsValueCellRef(m_sNewValue, out sCellRef, out bAbsoluteRef);
				}
				else
				{
					return IsCurrentValueCellRef(out bAbsoluteRef);
				}
			}

			/// <summary>
			/// Replace removes every occurrence of the markers, not only the ones at the ends; any
			/// "$" makes the reference absolute, so "A$1" counts as absolute. Example: B +
			/// "Sheet1!$B$2" + E gives "Sheet1!$B$2" and true; B + "C3" + E gives "C3" and false;
			/// null gives "" and false.
			/// </summary>
			public static bool IsValueCellRef(string sValue, out string sCellRef, out bool bAbsoluteRef)
			{
				bAbsoluteRef = false;
				if (!NeonExtensions.IsNull(sValue) &&
				    sValue.StartsWith(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker) &&
				    sValue.EndsWith(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker))
				{
					sCellRef = sValue
					           .Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker, "")
					           .Replace(RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker, "");
					bAbsoluteRef = sCellRef.Contains("$");
					return true;
				}

				sCellRef = "";
				return false;
			}

			public static string FormatValueAsCellRef(string sValue)
			{
				return
					$"{RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceBeginnigMarker}{sValue}{RangeCommentProcessorExcel.m_sNeonExcelParameterCellReferenceEndingMarker}";
			}

			public void SetCurrentValue(string sCurrentValue, bool bCellRef)
			{
				SetValue(ref m_sCurrentValue, sCurrentValue, bCellRef);
			}

			public void SetCurrentValues(List<MemberSelectorTreeDlg.SelectedMember> listCurrentValues)
			{
				m_listCurrentValues = listCurrentValues;
			}

			/// <summary>
			/// A filter row returns its new filter only when it differs from the current one; other
			/// rows return the non-empty new string, else a non-empty new list when multiselect.
			/// Otherwise the current value is returned if bFallbackOnCurrentIfNewOneIsEmpty is set,
			/// else "", so an unchanged filter with no fallback gives "".
			/// </summary>
			public string GetNewValue(bool bFallbackOnCurrentIfNewOneIsEmpty, UiApi.MemberFilter.MemberDisplayOptions eDisplayOption = UiApi.MemberFilter.MemberDisplayOptions.AsString)
			{
				if (m_bFilterEnabled)
				{
					if (!NeonExtensions.IsNull(m_oNewFilter) && !m_oNewFilter.IsEqual(m_oCurrentFilter))
					{
						return m_oNewFilter.GetValue(eDisplayOption);
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(m_sNewValue))
					{
						return GetValue(m_sNewValue, eDisplayOption);
					}
					else if (IsMultiselect && NeonExtensions.NotNull(m_listNewValues) && m_listNewValues.Count > 0)
					{
						return MemberSelectorTreeDlg.SelectedMember.ToString(m_listNewValues, true, 100);
					}
				}

				if (bFallbackOnCurrentIfNewOneIsEmpty)
				{
					return GetCurrentValue(eDisplayOption);
				}

				return "";
			}

			/// <summary>
			/// Returns the stored list itself, so a caller that edits it edits this row; the
			/// fallback may return a null current list, and the no-fallback case gives a fresh
			/// empty list.
			/// </summary>
			public List<MemberSelectorTreeDlg.SelectedMember> GetNewValues(bool bFallbackOnCurrentIfNewOneIsEmpty)
			{
				if (NeonExtensions.NotNull(m_listNewValues) && m_listNewValues.Count > 0)
				{
					return m_listNewValues;
				}
				else if (bFallbackOnCurrentIfNewOneIsEmpty)
				{
					return m_listCurrentValues;
				}

				return new List<MemberSelectorTreeDlg.SelectedMember>();
			}

			public void SetNewValue(string sNewValue, bool bCellRef)
			{
				SetValue(ref m_sNewValue, sNewValue, bCellRef);
			}

			public void SetNewValues(List<MemberSelectorTreeDlg.SelectedMember> listNewValues)
			{
				m_listNewValues = listNewValues;
			}

			public string ID
			{
				get { return m_sID; }
			}

			/// <summary>
			/// When set, GetValues4Display shows an empty current value and a prompt for the new
			/// one.
			/// </summary>
			public bool DeleteIfNotSet
			{
				get
				{
					return m_bDeleteIfNotSet;
				}
				set
				{
					m_bDeleteIfNotSet = value;
				}
			}

			public bool SkipDimension
			{
				get
				{
					return m_bSkipDimension;
				}
				set
				{
					m_bSkipDimension = value;
				}
			}

			/// <summary>
			/// Clones the current filter the first time a new filter is asked for, so callers edit
			/// a copy; IsUpdated stays false until that copy stops being IsEqual to the current
			/// filter.
			/// </summary>
			public UiApi.MemberFilter GetNewFilter()
			{
				if (NeonExtensions.IsNull(m_oNewFilter) && !NeonExtensions.IsNull(m_oCurrentFilter))
				{
					m_oNewFilter = NeonExtensions.Clone(m_oCurrentFilter);
				}

				return m_oNewFilter;
			}

			public bool IsFilterEnabled()
			{
				return m_bFilterEnabled;
			}

			/// <summary>
			/// The checks run in order: a filter row is decided only by its filters; otherwise a
			/// non-blank differing new string, a changed multiselect list, skipping a dimension
			/// that had a current value, or a changed exclude-from-POV choice each count. Example:
			/// current "Jan", new "", SkipDimension true gives true through the skip branch.
			/// </summary>
			public bool IsUpdated()
			{
				if (m_bFilterEnabled)
				{
					return (!NeonExtensions.IsNull(m_oNewFilter) && !m_oNewFilter.IsEqual(m_oCurrentFilter));
				}
				else if (!string.IsNullOrWhiteSpace(m_sNewValue) && m_sCurrentValue != m_sNewValue)
				{
					return true;
				}
				else if (NeonExtensions.NotNull(m_listCurrentValues) && !MemberSelectorTreeDlg.SelectedMember.Compare(m_listCurrentValues, m_listNewValues))
				{
					return true;
				}
				else if (!string.IsNullOrWhiteSpace(m_sCurrentValue) && m_bSkipDimension)
				{
					return true;
				}
				else if (!NeonExtensions.IsNull(m_bNewExcludeFromPOV) && m_bOldExcludeFromPOV != m_bNewExcludeFromPOV.GetValueOrDefault(false))
				{
					return true;
				}

				return false;
			}

			public static string GetCascadeReferenceName()
			{
				return "@Cascade";
			}

			public bool IsCascadeReference()
			{
				// A row whose current value is exactly "@Cascade"; GetValues4Display blanks both
				// values for it.
				return m_sCurrentValue == GetCascadeReferenceName();
			}

			/// <summary>
			/// For one row or column line, the cross positions of its member cells and of its data
			/// point cells.
			/// </summary>
			private class RowColInfo
			{
				public List<int> m_iMemberCount = new List<int>();
				public List<int> m_iDataCount = new List<int>();
			}

			/// <summary>
			/// Groups the cells into lines (keyed by Y with X recorded when Vertical, else the
			/// reverse) and succeeds only if no cell is Invalid or POV, every line has exactly one
			/// member cell, and that member sits at the same cross position in each line;
			/// iMemberOffset then gets that position. Example, Vertical: members at (X 2, Y 5) and
			/// (2, 6) with data at (3, 5) and (3, 6) give true and offset 2; a member at (3, 6)
			/// gives false. An empty cell list gives true, offset 0 and the previous top-left
			/// values unchanged.
			/// </summary>
			internal bool DetectOrientation(DimensionOrientation eOrientation, out int iMemberOffset, Rectangle rcPrevTopLeftCell, out Rectangle rcTopLeftCell, string sPrevTopLeftMember, out string sTopLeftMember)
			{
				iMemberOffset = 0;
				rcTopLeftCell = rcPrevTopLeftCell;
				sTopLeftMember = sPrevTopLeftMember;
				Dictionary<int, RowColInfo> mapRowCol = new Dictionary<int, RowColInfo>();
				foreach (MetadataLocation oMetadata in m_arCells)
				{
					// The as cast gives null when the stored object is not an Excel Range.
					Rectangle rect = ExcelRangeHelper.Range2Rectangle(oMetadata.GetRange() as Excel.Range);
					int iANDI = 0;
					int iQuery = 0;
					if (eOrientation == NeonFormulaManager.DimensionOrientation.Vertical)
					{
						iANDI = rect.Y;
						iQuery = rect.X;
					}
					else
					{
						iANDI = rect.X;
						iQuery = rect.Y;
					}

					if (!mapRowCol.ContainsKey(iANDI))
					{
						mapRowCol.Add(iANDI, new RowColInfo());
					}

					RowColInfo info = mapRowCol[iANDI];
					switch (oMetadata.CellType)
					{
						case UiDataPoint.Type.DataPoint:
							info.m_iDataCount.Add(iQuery);
							break;
						case UiDataPoint.Type.Member:
							info.m_iMemberCount.Add(iQuery);
							break;
						case UiDataPoint.Type.Invalid:
						case UiDataPoint.Type.POV:
							return false;
					}

					if (oMetadata.CellType == UiDataPoint.Type.Member)
					{
						// The rectangle and member passed in from a previous row are replaced when
						// this member cell is at or above and at or left of them, so chaining
						// calls over several rows keeps the top-left member; the member name taken
						// is this row's current value.
						if (rcTopLeftCell.IsEmpty || (rcTopLeftCell.Left >= rect.Left && rcTopLeftCell.Top >= rect.Top))
						{
							rcTopLeftCell = rect;
							sTopLeftMember = m_sCurrentValue;
						}
					}
				}

				bool bFirst = true;
				int iSavedMemberCount = 0;
				foreach (RowColInfo oRowColInfo in mapRowCol.Values)
				{
					//It has to be perfectly square
					if (oRowColInfo.m_iMemberCount.Count != 1)
					{
						return false;
					}

					if (bFirst)
					{
						bFirst = false;
						iSavedMemberCount = oRowColInfo.m_iMemberCount[0];
					}
					else
					{
						//We compare for all cells the offset of the Member row/col against the very first detected to ensure it's sqaure
						if (iSavedMemberCount != oRowColInfo.m_iMemberCount[0])
						{
							return false;
						}
					}
				}

				//Since this is a grid of // all squares relay to top left rect
				//We only keep the first rect and the member offset because the others are found using the members position
				//And we don't need to offset the lines
				//We verify later on we have the same amount of corresponding members in all members lines
				//In effect we do not support unbalanced dimensions
				iMemberOffset = iSavedMemberCount;
				return true;
			}

			/// <summary>
			/// Turns a plain row into a filter row whose member is the new value, else the current
			/// one; the new filter stays null so the row is not counted as updated, and the cells
			/// are reset by SetMemberFilter. Rows already using a filter are left alone.
			/// </summary>
			internal void Convert2Filter(UiApi.MemberFilter.Type eNewType = UiApi.MemberFilter.Type.Member)
			{
				if (m_bFilterEnabled)
				{
					return;
				}

				var oNewFilter = new UiApi.MemberFilter();
				oNewFilter.SetType(eNewType);
				oNewFilter.member = GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.AsString);
				SetMemberFilter(m_sDimension, oNewFilter, null);
			}

			public bool GetExcludeFromPOV()
			{
				if (!NeonExtensions.IsNull(m_bNewExcludeFromPOV))
				{
					return m_bNewExcludeFromPOV.Value;
				}

				return m_bOldExcludeFromPOV;
			}

			public void SetExcludeFromPOV(bool bValue)
			{
				// Ignored when the row cannot be excluded, so the new choice then stays null.
				if (IsExcludableFromPOVControl())
				{
					m_bNewExcludeFromPOV = bValue;
				}
			}

			/// <summary>
			/// Needs the dimension in the parent map to have POV cells and this row to have at
			/// least one data point or member cell.
			/// </summary>
			public bool IsExcludableFromPOVControl()
			{
				if (GetDimension().HasPOVCells)
				{
					return (from oCell in m_arCells where oCell.IsExcludableFromPOVControl() select oCell).Count() > 0;
				}

				return false;
			}

			public bool IsSelectedByUser
			{
				get
				{
					// False when any data point, member or POV cell was not picked by the user; an
					// empty cell list gives true.
					return !(from oCell in m_arCells where (oCell.CellType == UiDataPoint.Type.DataPoint || oCell.CellType == UiDataPoint.Type.Member || oCell.CellType == UiDataPoint.Type.POV) && !oCell.IsSelectedByUser select oCell).Any();
				}
			}

			public bool HasPOVCells
			{
				get { return (from oCell in m_arCells where oCell.CellType == UiDataPoint.Type.POV select oCell).Any(); }
			}

			public bool ValueIsChangeable
			{
				// In the two modify modes and the two create modes the value can change only when
				// every cell was picked by the user and, if the row can be excluded from the POV,
				// it is excluded; in other modes or without a parent it is always changeable.
				get
				{
					if (NeonExtensions.NotNull(m_oParent))
					{
						if (m_oParent.m_eMode == Mode.ModifyMultipleFormulas ||
						    m_oParent.m_eMode == Mode.ModifySingleFormula ||
						    m_oParent.m_eMode == Mode.CreateNewDataPoint ||
						    m_oParent.m_eMode == Mode.CreateNewMember)
						{
							return (IsSelectedByUser && (!IsExcludableFromPOVControl() || GetExcludeFromPOV()));
						}
					}				
					return true;
				}
			}

			/// <summary>
			/// In brief: when "Specific Members" is selected AND it's NOT a data point, we can have a multiselect.
			/// It is to say: a context per a selected item; so that we can reference one cell per selected member.
			/// So: UiApi.MemberFilter.Type.SpecificMembers | Any then IsMultiselect
			/// </summary>
			public bool IsMultiselect
			{
				get
				{
					// HasPOVCells together with exactly one cell means that single cell is a POV
					// cell.
					return (NeonExtensions.NotNull(m_listCurrentValues) && m_listCurrentValues.Count > 0 && HasPOVCells && NeonExtensions.NotNull(m_arCells) && m_arCells.Count == 1);
				}
			}

			/// <summary>
			/// Get values to display to user instead of memberId returned by UI controls        
			/// </summary>
			/// <param name="bResolveSubVars">
			/// When enabled, then we expect that potential sub var's will be replace with their real values.
			/// See <see cref="m_sCurrentSubVarValue"/> and <see cref="m_sNewSubVarValue"/>
			/// You can check if value is a sub var by using <see cref="SubVarExpressionDropdown.IsSubVar(string)"/>
			/// </param>
			/// <param name="sCurrentValue">The current member. What is REALLY applied onto Excel</param>
			/// <param name="sNewValue">The new member to have. What will be applied onto Excel</param>
			public void GetValues4Display(out string sCurrentValue, out string sNewValue, bool bResolveSubVars)
			{
				// Each override below runs after the previous one: DeleteIfNotSet first, then the
				// skip caption on a blank current value (tested on the raw value, so it also
				// replaces the empty value DeleteIfNotSet set) or on the new value when skipping,
				// and the cascade blanking last so it wins.
				string sCurrentValueTmp = GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString4Display); 
				string sNewValueTmp     = GetNewValue(false, UiApi.MemberFilter.MemberDisplayOptions.AsString4Display); //Fallback on current should NOT be enabled; otherwise the "Skip dimension still work" case won't work
				sCurrentValue = sCurrentValueTmp;
				sNewValue     = sNewValueTmp;
				if (DeleteIfNotSet)
				{
					sCurrentValue = "";
					sNewValue = "Select a new value...";
				}

				if (string.IsNullOrWhiteSpace(sCurrentValueTmp))
				{
					sCurrentValue = Resources.Formula_Reference_Skip_Dimension_Caption;
				}
				else if (SkipDimension)
				{
					sNewValue = Resources.Formula_Reference_Skip_Dimension_Caption;
				}

				if (IsCascadeReference())
				{
					sCurrentValue = "";
					sNewValue = "";
				}

				if (bResolveSubVars)
				{
					if (NeonExtensions.NotNull(m_oParent))
					{
						//Multiselect doesn't support SubVar
						m_sCurrentSubVarValue = "";
						// Resolution runs for plain rows and for multiselect lists holding exactly
						// one member.
						if (!IsMultiselect || !NeonExtensions.NotNull(m_listCurrentValues) || m_listCurrentValues.Count == 1)
						{
							m_oParent.m_oSubVarResolution.FetchSubVarValue(m_oParent.m_sModel, m_sDimension, m_sDisplayOption, ref sCurrentValue, ref m_sCurrentSubVarValue);
						}

						//Multiselect doesn't support SubVar
						m_sNewSubVarValue = "";
						if (!IsMultiselect || !NeonExtensions.NotNull(m_listNewValues) || m_listNewValues.Count == 1)
						{
							m_oParent.m_oSubVarResolution.FetchSubVarValue(m_oParent.m_sModel, m_sDimension, m_sDisplayOption, ref sNewValue, ref m_sNewSubVarValue);
						}
					}

					// Resolution of a cell reference appends the referenced value to the displayed
					// text and keeps that value for IsDimValueAndCatOutOfSync.
					FetchRefValue(ref sCurrentValue, ref m_sCurrentRefValue, true);
					FetchRefValue(ref sNewValue, ref m_sNewRefValue, false);
				}
			}

			/// <summary>
			/// Whether to resolve is decided from the stored current or new value, not from sRef,
			/// which is display text by now. Example: new value B + "A1" + E and a cache value
			/// "Jan" give sRef "A1 Jan" and m_sNewRefValue "Jan". sValue is cleared first, so a
			/// non-reference row leaves the reference value empty.
			/// </summary>
			private void FetchRefValue(ref string sRef, ref string sValue, bool bCurrentValue)
			{
				sValue = "";
				bool bAbsoluteRef;
				//When comparing dimensions between POV  or Row for example for Attr dims, we will have
				//sync issues, so this call check if it's the reference which needs resolution
				if (!string.IsNullOrWhiteSpace(sRef))	
				{
					if ((bCurrentValue && IsCurrentValueCellRef(out bAbsoluteRef)) || (!bCurrentValue && IsNewValueCellRef(out bAbsoluteRef)))
					{
						if (NeonExtensions.NotNull(m_oParent))
						{
							m_oParent.m_oExcelRefResolution.Get(sRef, out sValue);
							sRef = $"{sRef} {sValue}";
						}
					}
				}
			}

			/// <summary>
			/// What is wrong with the cell the value refers to: WrongType when Excel does not take
			/// the reference as a range, ValueNotFound when the cell is empty.
			/// </summary>
			public class Alert
			{
				public enum Type
				{
					None,
					WrongType,
					ValueNotFound
				}

				public Type m_eType;

				public Alert(Type eType)
				{
					m_eType = eType;
				}
			}

			/// <summary>
			/// Only a cell reference (the new value, else the current one) is checked; any other
			/// value gives Alert.Type.None.
			/// </summary>
			public Alert GetAlert()
			{
				string sCellRef;
				string sValue;
				bool bAbsoluteRef;
				// MemberOnly keeps the markers, which IsValueCellRef needs to recognise the
				// reference.
				if (IsValueCellRef(GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.MemberOnly), out sCellRef, out bAbsoluteRef))
				{
					if (!ReadRefCell(sCellRef, out sValue))
					{
						return new Alert(Alert.Type.WrongType);
					}
					if (string.IsNullOrWhiteSpace(sValue))
					{
						return new Alert(Alert.Type.ValueNotFound);
					}
				}

				return new Alert(Alert.Type.None);
			}

			/// <summary>
			/// True when the value shown beside the cell reference (m_sNewRefValue, read through the
			/// form's cache when the row was drawn) is no longer what the referenced cell holds.
			/// </summary>
			public bool IsDimValueAndCatOutOfSync()
			{
				string sCellRef;
				string sValue;
				bool bAbsoluteRef;
				// False when no reference value was kept, when the value is not a reference, or
				// when the cell cannot be read. Example: kept "Jan" and the cell now holding "Feb"
				// gives true.
				if (!string.IsNullOrEmpty(m_sNewRefValue) &&
				    IsValueCellRef(GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.MemberOnly), out sCellRef, out bAbsoluteRef) &&
				    ReadRefCell(sCellRef, out sValue))
				{
					return sValue != m_sNewRefValue;
				}

				return false;
			}

			/// <summary>
			/// Reads the referenced cell from Excel itself, not from the form's cache. False when
			/// the reference is not a range; an empty cell gives "".
			/// </summary>
			private static bool ReadRefCell(string sCellRef, out string sValue)
			{
				sValue = "";
				try
				{
					// Any exception, such as a reference Excel does not accept, ends up in the
					// catch and gives false; a cell holding 5 gives "5".
					dynamic oValue = NeonGlobals.excelApplication.Range[sCellRef].Value2;
					sValue = NeonExtensions.IsNull(oValue) ? "" : oValue.ToString();
					return true;
				}
				catch
				{
					return false;
				}
			}

			public object GetRange()
			{
				return (NorvoNorCF.Get.GetRange(m_arCells));
			}

			/// <summary>
			/// Clears only the new string and the exclude-from-POV choice; the new list and the new
			/// filter stay as they are.
			/// </summary>
			internal void Undo()
			{
				m_sNewValue = "";
				m_bNewExcludeFromPOV = null;
			}

			internal SubVarExpressionDropdown.SubVarType IsSubVar()
			{
				// Tests the value that would be applied: the new value, else the current one.
				return (SubVarExpressionDropdown.IsSubVar(GetNewValue(true, UiApi.MemberFilter.MemberDisplayOptions.AsString)));
			}

			internal SubVarExpressionDropdown.SubVarType IsSubVarCurrent()
			{
				return (SubVarExpressionDropdown.IsSubVar(GetCurrentValue(UiApi.MemberFilter.MemberDisplayOptions.AsString)));
			}

			public void resetNewValue()
			{
				// Leaves the exclude-from-POV choice, the new list and the new filter untouched,
				// unlike Undo which also clears the POV choice.
				m_sNewValue = "";
			}

			public void resetListCurrentValue()
			{
				if (NeonExtensions.NotNull(m_listCurrentValues))
				{
					// Clears the list in place, so any holder of the same list sees it emptied;
					// IsMultiselect turns false afterwards.
					m_listCurrentValues.Clear();
				}
			}
		}
	}
}
