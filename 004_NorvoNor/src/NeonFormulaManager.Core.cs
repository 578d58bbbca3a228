using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorvoNor.UiApi;
using static NorvoNor.ModelApi;

namespace NorvoNor
{
	public partial class NeonFormulaManager : Form, IMessageFilter
	{
		#region public classes
		public partial class DistinctDimensionMembersMap : Dictionary<string, DimensionInfo>
		{
			public bool ModelHasAttributes()
			{
				return m_arDimensions.Any(oDim => oDim.attribute);
			}

			public bool AttributesUsed()
			{
				return Values.Any(oDimension => oDimension.m_bAttributeDim);
			}

			public bool AreAllDimensionsEquallyRepresentedAcrossAllDataCells()
			{
				// Any user-selected member with a non-data-point cell fails the check at once.
				if (Values.Any(oDimension =>
					oDimension.m_arMembers.Any(oMember =>
						oMember.IsSelectedByUser && oMember.m_arCells.Any(oCell => oCell.CellType != UiDataPoint.Type.DataPoint))))
				{
					return false;
				}
				// Starts at -1 to mark that no dimension has set the reference count yet.
				// Dimensions with no members are ignored, so for example counts of 3, 0-member, 3
				// pass while 3 and 2 fail.
				int iNumberOfDataCellMembersPerDimension = -1;
				foreach (DimensionInfo oDimension in Values)
				{
					if (oDimension.m_arMembers.Count != 0)
					{
						int iNumberOfDataCellMembers = 0;
						foreach (MemberData oMember in oDimension.m_arMembers)
						{
							iNumberOfDataCellMembers += oMember.m_arCells.Where(oDataCell => oDataCell.CellType == UiDataPoint.Type.DataPoint).Count();
						}
						if (iNumberOfDataCellMembersPerDimension < 0)
						{
							iNumberOfDataCellMembersPerDimension = iNumberOfDataCellMembers;
						}
						else if (iNumberOfDataCellMembersPerDimension != iNumberOfDataCellMembers)
						{
							return false;
						}
					}
				}
				return true;
			}

			public List<DimensionInfo> GetAttributes(string sBaseDimName)
			{
				return Values.Where(oDim => oDim.m_bAttributeDim && oDim.m_sAttributeBaseDim == sBaseDimName).ToList();
			}

			public DimensionInfo GetBaseDimensionInfo(string sAttributeDimName)
			{
				// Throws if either name is missing from the map.
				return this[this[sAttributeDimName].m_sAttributeBaseDim];
			}

			/// <summary>
			/// Adds an empty, skipped member for every model dimension not yet present, once per
			/// selected cell.
			/// </summary>
			public void FillMissingDimensionsWithSkip(string sModel, string sDisplayOption, UiDataPoint.Type eDataPointType, List<object> listSelectedCells)
			{
				InitDimensions(sModel);
				foreach (Dimension oDimension in m_arDimensions)
				{
					if (!ContainsKey(oDimension.dimension))
					{
						foreach (object oSelectedCell in listSelectedCells)
						{
							InsertDimensionMemberPair(sModel, oDimension.dimension, "", sDisplayOption, eDataPointType, oSelectedCell, true, null, false, true);
						}
					}
				}
				SortDimensions();
			}
		
			public void FillAllDimensionsWithDefaults(string sModel, string sDisplayOption, UiDataPoint.Type eDataPointType, object oSelectedCell, AttributesUsage eAttributesUsage, bool isBreakback = false)
			{
				//Build the dictionary of tasks for getting each member
				InitDimensions(sModel, true, isBreakback);
				// Every dimension's default member request starts before any is awaited, so they
				// run together.
				Dictionary<string, Task> membersToGetForSelection = new Dictionary<string, Task>();
				foreach (Dimension oDimension in m_arDimensions)
				{
					AsyncCache<MemberInfo> oMemberSelectorAsyncGetter = new AsyncCache<MemberInfo>(new MemberSelectorTreeDlg.AsyncMembersGetter(sModel, oDimension.dimension, sDisplayOption, "default", false));
					AsyncState<List<MemberInfo>> asynGetMemberState = oMemberSelectorAsyncGetter.GetChildren(new MemberSearchRequest(), default(CancellationToken), false);
					membersToGetForSelection.Add(oDimension.dimension, asynGetMemberState.Task);
				}

				//Wait for them all to complete
				Task.WaitAll(membersToGetForSelection.Values.ToArray());

				//Insert the member for each dimension:
				foreach (string dimension in membersToGetForSelection.Keys)
				{
					Task<List<MemberInfo>> oTask = (Task<List<MemberInfo>>)membersToGetForSelection[dimension];
					// A cancelled request stops the whole fill, leaving earlier dimensions
					// inserted but unsorted.
					if (oTask.IsCanceled)
					{
						return;
					}
					List<MemberInfo> listMembers = oTask.Result;
					if (listMembers != null && listMembers.Count > 0)
					{
						Dimension oDimensionInfo = GetDimensionInfo(dimension);
						// Attribute dimensions get a default only when attributes usage is not the
						// default value; under IncludeAttributesAndSkip they are inserted already
						// skipped.
						if (eAttributesUsage != default(AttributesUsage) || !oDimensionInfo.attribute)
						{
							// The first member returned is used as the default.
							InsertDimensionMemberPair(sModel, dimension, listMembers[0].code, sDisplayOption, eDataPointType, oSelectedCell, true, null, false, oDimensionInfo.attribute && eAttributesUsage == AttributesUsage.IncludeAttributesAndSkip);
						}
					}
				}
				SortDimensions();
			}

			public void InsertDimensionMemberPair(string sModel, string sDimension, string sMember, string sDisplayOption, UiDataPoint.Type eCellType, object oCell, bool bSelectedByUser, Dictionary<string, string> mapMembers, bool bExcludeFromPOV, bool bSkipDimension)
			{
				InitDimensions(sModel);

				Dimension oDimensionInfo = GetDimensionInfo(sDimension);
				// Attribute dimensions are never recorded for formula reference cells.
				if (oDimensionInfo.attribute && eCellType == UiDataPoint.Type.FormulaReference)
				{
					return;
				}
				if (!ContainsKey(sDimension))
				{
					Add(sDimension, new DimensionInfo(sDimension, m_oParent));
				}
				DimensionInfo oDimension = this[sDimension];
				oDimension.m_bAttributeDim = oDimensionInfo.attribute;
				oDimension.m_sAttributeBaseDim = oDimensionInfo.attributeBaseDimensionName;
				List<MemberData> arMembers = oDimension.m_arMembers;
				// Cascade cells, and data points whose member is the cascade reference name, go
				// into the dimension's cascade list, not into a member's cell list.
				if ((eCellType == UiDataPoint.Type.DataPoint && sMember == MemberData.GetCascadeReferenceName()) || 
					eCellType == UiDataPoint.Type.CascadeSubtotal || eCellType == UiDataPoint.Type.CascadeSubtotalCaption || eCellType == UiDataPoint.Type.CascadeMember)
				{
					oDimension.AddCascadedCell(new MetadataLocation(eCellType, oCell, true, mapMembers));
				}
				else
				{
					MemberData oMember = null;
					if (IsFormattedReportRun())
					{
						//for dynamic grid the bExcludeFromPOV is not necessary
						oMember = arMembers.Find(oCandidate =>
							oCandidate.GetCurrentValue(
								UiApi.MemberFilter.MemberDisplayOptions.MemberOnly) == sMember &&
							oCandidate.GetDisplayOption() == sDisplayOption
							);
					}
					else // for spotlight-formulas and breakback
					{	
						// Outside a formatted report run, a member is reused only when the POV
						// exclusion flag matches and POV cells stay apart from other cell types,
						// so one member never mixes POV and non-POV cells.
						oMember = arMembers.Find(oCandidate =>
							oCandidate.GetCurrentValue(
								UiApi.MemberFilter.MemberDisplayOptions.MemberOnly) == sMember &&
							oCandidate.GetDisplayOption() == sDisplayOption &&
							oCandidate.GetExcludeFromPOV() == bExcludeFromPOV &&
							(oCandidate.HasPOVCells && eCellType == UiDataPoint.Type.POV || !oCandidate.HasPOVCells && eCellType != UiDataPoint.Type.POV));
					}
					if (oMember.IsNull() && oDimension.Cascaded)
					{
						// A cascaded dimension takes no new member here; a value with no match is
						// dropped rather than added.
						return;
					}
					if (oMember.IsNull())
					{
						oMember = new MemberData(sDimension, sMember, sDisplayOption, bExcludeFromPOV, m_oParent);
						arMembers.Add(oMember);
					}
					List<MetadataLocation> arCells = oMember.m_arCells;
					arCells.Add(new MetadataLocation(eCellType, oCell, bSelectedByUser, mapMembers));
					// The skip flag is overwritten on every insert, so the latest call decides
					// whether the member is skipped, and a skipped member's current value is
					// cleared.
					oMember.SkipDimension = bSkipDimension;
					if (bSkipDimension)
					{
						oMember.SetCurrentValue("", false);
					}
				}
			}

			public void InsertPOVMultiselectPair(string sModel, string sDimension, List<MemberSelectorTreeDlg.SelectedMember> listMembers, string sDisplayOption, object oCell, bool bSelectedByUser, Dictionary<string, string> mapMembers, bool bExcludeFromPOV, bool bSkipDimension)
			{
				InitDimensions(sModel);

				Dimension oDimensionInfo = GetDimensionInfo(sDimension);
				if (!ContainsKey(sDimension))
				{
					Add(sDimension, new DimensionInfo(sDimension, m_oParent));
				}
				DimensionInfo oDimension = this[sDimension];
				oDimension.m_bAttributeDim = oDimensionInfo.attribute;
				oDimension.m_sAttributeBaseDim = oDimensionInfo.attributeBaseDimensionName;
				List<MemberData> arMembers = oDimension.m_arMembers;

				{
					// The lookup always starts from null, so each call adds a new multiselect
					// member rather than merging with an existing one.
					MemberData oMember = null;
					if (oMember.IsNull())
					{
						oMember = new MemberData(sDimension, listMembers, sDisplayOption, bExcludeFromPOV, m_oParent);
						arMembers.Add(oMember);
					}
					List<MetadataLocation> arCells = oMember.m_arCells;
					arCells.Add(new MetadataLocation(UiDataPoint.Type.POV, oCell, bSelectedByUser, mapMembers));
					oMember.SkipDimension = bSkipDimension;
					if (bSkipDimension)
					{
						oMember.SetCurrentValue("", false);
					}
				}
			}

			public bool CanDimensionBeSelectedOrUnSkipped(MemberData oMemberData)
			{
				// Un-skipping an attribute dimension is refused once the number of unskipped
				// attribute dimensions reaches the limit; for example, with a limit of 2 and two
				// already active, a third is rejected. Each counted dimension must hold at least
				// one member, as its first member is read.
				if (oMemberData.SkipDimension && oMemberData.GetDimension().m_bAttributeDim && this.Values.Count(oDim => oDim.m_bAttributeDim && !oDim.m_arMembers[0].SkipDimension) >= m_iMaxNumberOfEnabledAttributeDimensions)
				{
					UserNotification.ShowMessage(string.Format(Properties.Resources.NeonFormulaManager_Attribute_Dimension_Limit, m_iMaxNumberOfEnabledAttributeDimensions), m_oParent, false);
					return false;
				}
				return true;
			}

			/// <summary>
			/// Returns true only for a dimension that is not yet skipped. With bBeforeMenuOpen the
			/// attribute and base checks end early so no message is shown while a menu is being
			/// built.
			/// </summary>
			public bool CanDimensionBeSkipped(MemberData oMemberData, bool bBeforeMenuOpen)
			{
				if (!oMemberData.SkipDimension)
				{
					DimensionInfo oDimension = oMemberData.GetDimension();
					if (oDimension.m_bAttributeDim)
					{
						if (bBeforeMenuOpen)
						{
							return true;
						}
						DimensionInfo oBaseDimension = GetBaseDimensionInfo(oDimension.m_sName);
						if (!oBaseDimension.IsNull())
						{
							// An attribute dimension may be skipped freely while its base
							// dimension is used; otherwise at least one other attribute of that
							// base must stay unskipped.
							if (!oBaseDimension.m_arMembers[0].SkipDimension)
							{
								return true;
							}
							List<DimensionInfo> arAttributes = GetAttributes(oBaseDimension.m_sName);
							if (arAttributes.Count > 0)
							{
								if (arAttributes.Any(oAttributeDim => !oAttributeDim.m_arMembers[0].SkipDimension && oAttributeDim.m_sName != oDimension.m_sName))
								{
									return true;
								}
								UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_Attribute_Dimension_Cannot_Skip, m_oParent, false);
								return false;
							}
						}
					}
					else
					{
						List<DimensionInfo> arAttributes = GetAttributes(oDimension.m_sName);
						if (arAttributes.Count > 0)
						{
							if (bBeforeMenuOpen)
							{
								return true;
							}
							// A base dimension that has attributes may be skipped only while one
							// of its attributes is still used.
							if (arAttributes.Any(oAttributeDim => !oAttributeDim.m_arMembers[0].SkipDimension))
							{
								return true;
							}
							UserNotification.ShowMessage(Properties.Resources.NeonFormulaManager_Base_Dimension_Cannot_Skip, m_oParent, false);
							return false;
						}
					}
				}
				return false;
			}

			Dimension GetDimensionInfo(string sDimension)
			{
				try
				{
					return m_arDimensions.First(oDim => oDim.dimension == sDimension);
				}
				catch
				{
					UserNotification.ShowMessage(string.Format(Properties.Resources.NeonFormulaManager_Dimension_NotFound, sDimension));
					// The user is told the dimension is missing before the exception stops the
					// caller.
					throw new Exception("");
				}
			}
		}
		#endregion
	}

}
