/*
 * Collects error messages in a static list while a scope is active; outside a scope AddError drops
 * them. OnScopeStart starts a new list, and OnScopeEnd leaves the collected errors readable
 * through GetErrors until the next scope starts.
 */
namespace NorvoNor
{
	using System.Collections.Generic;

    public class ErrorSuppressor : ScopedLifetimeBase
    {
        public ErrorSuppressor()
        {
			Increment_CallFromDerivedCtor();
		}

        public static bool IsErrorsSuppressed()
		{
			return m_bMessagesSuppressed;
		}

        public static void AddError(string sError)
		{
			// Messages that arrive with no active scope are discarded, not queued.
			if(IsErrorsSuppressed() == false)
			{
				return;
			}

			m_listErrors.Add(sError);
		}

		public static List<string> GetErrors()
		{
			return m_listErrors;
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			m_bMessagesSuppressed = true;
			// A new list is made rather than the old one cleared, so a list returned earlier by
			// GetErrors keeps its contents.
			m_listErrors = new List<string>();
		}

		protected override void OnScopeEnd()
		{
			m_bMessagesSuppressed = false;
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

		private static bool m_bMessagesSuppressed = false;
		private static List<string> m_listErrors = new List<string>();
		private static int m_iRefCount = 0;
    }
}
