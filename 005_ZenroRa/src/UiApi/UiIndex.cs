/*
 * Wraps cell coordinates and data points so they can serve as dictionary keys and be compared by
 * value. CellLocation compares and hashes by row and column. AdhocCell passes both equality and
 * hashing to its wrapped shared data point. It can also edit that point's dimension-to-member map
 * in place, or compare two cells while ignoring one dimension.
 */
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using static NorvoNor.MemberSelectorTreeDlg;
using System;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
	public class CellLocation
	{
		/// <summary>
		/// Both coordinates start at -1 rather than 0, so an unset location never equals the cell
		/// at row 0, column 0.
		/// </summary>
		public CellLocation()
		{
			m_iRow = -1;
			m_iCol = -1;
		}

		public CellLocation(int iRow, int iCol)
		{
			m_iRow = iRow;
			m_iCol = iCol;
		}

		public override bool Equals(object obj)
		{
			if (false == obj.IsNull() &&
				obj is CellLocation)
			{
				CellLocation oOtherLocation = obj as CellLocation;

				return (this.Row == oOtherLocation.Row &&
						this.Col == oOtherLocation.Col);
			}

			// Anything that is not a CellLocation falls back to reference equality. GetHashCode is
			// overridden to match.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Row 2, column 3 gives (2 * 397) ^ 3 = 794 ^ 3 = 793; unchecked lets large rows
				// wrap instead of throwing.
				return (m_iRow * 397) ^ m_iCol;
			}
		}

		public int Row
		{
			get { return m_iRow; }
			set { m_iRow = value; }
		}
		
		public int Col
		{
			get { return m_iCol; }
			set { m_iCol = value; }
		}

		public string m_sFormatsXML;

		private int m_iRow;
		private int m_iCol;
	}

	public class AdhocCell
	{
		private NorvoNor.UiApi.UiDataPoint m_oNeonCell;

		#region contstructors
		public AdhocCell()
		{}

		public AdhocCell(NorvoNor.UiApi.UiDataPoint oNeonCell)
		{
			m_oNeonCell = oNeonCell;
		}
		#endregion
		public override bool Equals(object obj)
		{
			if (false == m_oNeonCell.IsNull() &&
				false == obj.IsNull() &&
				obj is AdhocCell)
			{
				var oOtherCell = obj as AdhocCell;

				return m_oNeonCell.Equals(oOtherCell.m_oNeonCell);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			if (false == m_oNeonCell.IsNull())
			{
				return m_oNeonCell.GetHashCode();
			}
			return base.GetHashCode();
		}

		#region Move
		/// <summary>
		/// Only changes a dimension the point already has; an absent dimension stays absent.
		/// </summary>
		internal void ReplaceMember(Tuple<string, string> tReplacementDimension)
		{
			if (m_oNeonCell.members.ContainsKey(tReplacementDimension.Item1))
			{
				m_oNeonCell.members[tReplacementDimension.Item1] = tReplacementDimension.Item2;
			}
		}

		/// <summary>
		/// Toggles a dimension: removes it when present, ignoring Item2, and otherwise adds it with
		/// Item2 as its member.
		/// </summary>
		internal void PivotMember(Tuple<string, string> tPivotDimension)
		{
			if (m_oNeonCell.members.ContainsKey(tPivotDimension.Item1))
			{
				m_oNeonCell.members.Remove(tPivotDimension.Item1);
			}
			else
			{
				m_oNeonCell.members.Add(tPivotDimension.Item1, tPivotDimension.Item2);
			}
		}
		#endregion

		/// <summary>
		/// A null or empty name means a full Equals; otherwise both cells must carry the dimension,
		/// or the result is false even if everything else matches.
		/// </summary>
		internal bool CompareExcludingDimension(AdhocCell oOtherCell, string sExcludeDimension)
		{
			if (string.IsNullOrEmpty(sExcludeDimension))
			{
				return Equals(oOtherCell);
			}
			else
			{
				if (m_oNeonCell.members.ContainsKey(sExcludeDimension) &&
					oOtherCell.m_oNeonCell.members.ContainsKey(sExcludeDimension))
				{
					var oMemberCopy = m_oNeonCell.members.Clone();
					var oOtherCopy = oOtherCell.m_oNeonCell.members.Clone();

					// Example: {Account: A, Period: Jan} and {Account: A, Period: Feb}, excluding
					// Period, both reduce to {Account: A} and match.
					oMemberCopy.Remove(sExcludeDimension);
					oOtherCopy.Remove(sExcludeDimension);

					if (UiDataPoint.CompareMembers (oMemberCopy, oOtherCopy))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
