/*
 * Sets a static flag, read through IsDisableUIEvents, for the span of a scope. Optional callbacks
 * run just after the flag is set and just after it is cleared.
 */
namespace NorvoNor
{
	using System;

	public class DisableUIEvents : ScopedLifetimeBase
	{
		private static bool m_bDisableUIEvents = false;

		/// <summary>
		/// Each instance keeps its own callbacks, so they run only when that instance's own hooks
		/// are called.
		/// </summary>
		private Action m_oPostAction = null;
		private Action m_oPreAction = null;

		private static int m_iRefCount = 0;

		public DisableUIEvents(Action oPreAction = null, Action oPostAction = null) : base()
		{
			m_oPreAction = oPreAction;
			m_oPostAction = oPostAction;

			Increment_CallFromDerivedCtor();
		}

		public static bool IsDisableUIEvents()
		{
			return m_bDisableUIEvents;
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			// The flag is set before the pre-action runs, so any events it raises already see UI
			// events as disabled.
			m_bDisableUIEvents = true;
			if (m_oPreAction != null)
			{
				m_oPreAction();
			}
		}

		protected override void OnScopeEnd()
		{
			m_bDisableUIEvents = false;
			if (m_oPostAction != null)
			{
				m_oPostAction();
			}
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
