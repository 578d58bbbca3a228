/*
 * Marks automation as in progress through a static flag that is set in OnScopeStart, cleared in
 * OnScopeEnd and read by IsSpotlightAutomationInProgress.
 */
namespace NorvoNor
{
	public class SpotlightAutomationInProgress : ScopedLifetimeBase
    {
		public SpotlightAutomationInProgress() : base()
		{
			Increment_CallFromDerivedCtor();
		}

		public static bool IsSpotlightAutomationInProgress()
		{
			return m_bAutomationInProgress;
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			m_bAutomationInProgress = true;
		}

		protected override void OnScopeEnd()
		{
			m_bAutomationInProgress = false;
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

		/// <summary>
		/// Both fields are static, so every instance shares one flag and one counter.
		/// </summary>
		private static bool m_bAutomationInProgress = false;
		private static int m_iRefCount = 0;
	}
}
