/*
 * Signals through a named Global mutex that the Excel window should be suppressed. A scope creates
 * the mutex and tries to own it. SuppressExcelWnd only tests whether the mutex exists, not who
 * owns it, and OnScopeEnd releases the mutex if it is owned and then disposes the handle.
 */
namespace NorvoNor
{
	using System.Threading;

    public class ExcelWindowSuppressor : ScopedLifetimeBase
	{
		private static Mutex m_mutexSuppressExcelWnd;

		private static bool m_bMutexOwned = false;

		private static int m_iRefCount = 0;

		public static bool SuppressExcelWnd()
		{
			Mutex mtx = null;
			// The probe handle is disposed at once, so this check does not itself keep the named
			// mutex alive.
			if (Mutex.TryOpenExisting(SuppressExcelWndMutexName, out mtx))
			{
				mtx.Dispose();
				mtx = null;
				return true;
			}

			return false;
		}

		public static void StopSuppression()
		{
			if(m_mutexSuppressExcelWnd.NotNull())
			{
				if (m_bMutexOwned)
				{
					// ReleaseMutex throws unless the calling thread owns the mutex, so the mutex
					// is released only when WaitOne acquired it.
					m_mutexSuppressExcelWnd.ReleaseMutex();
					m_bMutexOwned = false;
				}
				m_mutexSuppressExcelWnd.Dispose();
				m_mutexSuppressExcelWnd = null;
			}
		}

		public static void StartSuppression()
		{
			if(m_mutexSuppressExcelWnd.IsNull())
			{
				// initiallyOwned is false; ownership is taken by the WaitOne below instead.
				m_mutexSuppressExcelWnd = new Mutex(false, SuppressExcelWndMutexName);
			}

			try
			{
				// A zero timeout never blocks: if another holder owns the mutex, m_bMutexOwned
				// stays false, but this handle still keeps the mutex in existence.
				m_bMutexOwned = m_mutexSuppressExcelWnd.WaitOne(0);
			}
			catch (AbandonedMutexException)
			{
				// An abandoned mutex is acquired by this thread, so it counts as owned.
				m_bMutexOwned = true;
			}
			catch
			{
				// No-op
			}
		}

		private static string SuppressExcelWndMutexName
		{
			get
			{
				return "Global\\{40EBDC76-0AE1-4CEC-8B2D-A7122C4A6AB9}";
			}
		}

		public ExcelWindowSuppressor()
		{
			Increment_CallFromDerivedCtor();
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			StartSuppression();
		}

		protected override void OnScopeEnd()
		{
			StopSuppression();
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
