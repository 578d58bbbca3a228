/*
 * Holds a point-of-view list and a substitution-variable list in static fields for the span of a
 * ChartDataPOV scope. The constructor keeps both lists on the instance. OnScopeStart moves them
 * into the static fields that GetChartDataPOV, GetChartDataSubVars and InsertPOV read, and
 * OnScopeEnd puts fresh empty lists in their place. The static counter behind iRefCount is shared
 * by every instance of this class.
 */
namespace NorvoNor
{
	using NorvoNor.UiApi;
	using static NorvoNor.UI.Substitution_Variables.Run.SubVarRun;
	using System.Collections.Generic;

    public class ChartDataPOV : ScopedLifetimeBase
	{
		public static List<UiDataPoint> GetChartDataPOV()
		{
			return m_listPOVs;
		}

		public static void InsertPOV(UiObject oUIObject)
		{
			List<UiDataPoint> listPOVs = GetChartDataPOV();
			// After OnScopeEnd the list is empty, so no "overridePOV" parameter is added then.
			if (listPOVs.NotNull() && listPOVs.Count > 0)
			{
				oUIObject.AddParam("overridePOV", listPOVs);
			}
		}

		public static List<SubVarRunInfo> GetChartDataSubVars()
		{
			return m_listSubVars;
		}

		public ChartDataPOV(List<UiDataPoint> listPOVs, List<SubVarRunInfo> listSubVars) : base()
		{
			m_listPOVsCtor = listPOVs;
			m_listSubVarsCtor = listSubVars;

			Increment_CallFromDerivedCtor();
		}

		private static List<UiDataPoint> m_listPOVs = new List<UiDataPoint>();
		private static List<SubVarRunInfo> m_listSubVars = new List<SubVarRunInfo>();
		private static int m_iRefCount = 0;

		private List<UiDataPoint> m_listPOVsCtor = null;
		private List<SubVarRunInfo> m_listSubVarsCtor = null;

		#region Overrides
		protected override void OnScopeStart()
		{
			// The caller's lists are shared, not copied, so later changes to them show through the
			// static getters.
			m_listPOVs = m_listPOVsCtor;
			m_listSubVars = m_listSubVarsCtor;
		}

		protected override void OnScopeEnd()
		{
			m_listPOVs = new List<UiDataPoint>();
			m_listSubVars = new List<SubVarRunInfo>();
		}

		protected override int iRefCount
		{
			get
			{
				return m_iRefCount;
			}
			set
			{
				m_iRefCount = value;
			}
		}
		#endregion
	}
}
