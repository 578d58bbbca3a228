/*
 * Raises a static flag, read by IsRetainColumnsWidth, while a scope is active and lowers it when
 * the scope ends. The counter behind iRefCount is shared by all instances.
 */
namespace NorvoNor
{
	public class RetainColumnsWidth : ScopedLifetimeBase
	{
		private static bool m_bRetainColumnsWidth = false;
		private static int m_iRefCount = 0;

		public RetainColumnsWidth() : base()
		{
			Increment_CallFromDerivedCtor();
		}

		public static bool IsRetainColumnsWidth()
		{
			return m_bRetainColumnsWidth;
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			m_bRetainColumnsWidth = true;
		}

		protected override void OnScopeEnd()
		{
			m_bRetainColumnsWidth = false;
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
