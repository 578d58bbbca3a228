/*
 * While a scope is active, a static flag makes IsProgressBarDisabled report true, and OnScopeEnd
 * clears the flag again.
 */
namespace NorvoNor
{
	public class DisableProgressBarTemporarily : ScopedLifetimeBase
	{
		private static bool m_bProgressBarDisabled = false;

		private static int m_iRefCount = 0;

		public static bool IsProgressBarDisabled
		{
			get
			{
				// An embedded document reports the bar as disabled even when no scope is active.
				return (m_bProgressBarDisabled || NorvoNorCF.Get.IsEmbeddedDocument());
			}
		}
		
		public DisableProgressBarTemporarily() : base()
		{
			Increment_CallFromDerivedCtor();
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			m_bProgressBarDisabled = true;
		}

		protected override void OnScopeEnd()
		{
			m_bProgressBarDisabled = false;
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
