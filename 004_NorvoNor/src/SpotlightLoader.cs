/*
 * Marks a load through a named Global mutex held for the span of a scope. LoadSpotlightAddin only
 * tests whether the mutex exists. OnScopeStart creates the mutex and tries to own it without
 * waiting, and OnScopeEnd releases it if it is owned and disposes the handle.
 */
namespace NorvoNor
{
	using System.Threading;

	public class SpotlightLoader : ScopedLifetimeBase
	{
		private static Mutex m_mutexSpotlightLoader;

		private static int m_iRefCount = 0;

		private static bool m_bMutexOwned = false;

		public static bool LoadSpotlightAddin()
		{
			Mutex mtx = null;
			// True whenever any process holds a handle to this mutex, whether or not that process
			// owns it.
			if (Mutex.TryOpenExisting(SpotlightLoaderMutexName, out mtx))
			{
				mtx.Dispose();
				mtx = null;
				return true;
			}

			return false;
		}
		
		private static string SpotlightLoaderMutexName
		{
			get
			{
				return "Global\\{6AA405A7-8BDE-4A52-8412-06CFAF8A4C18}";
			}
		}

		public SpotlightLoader()
		{
			Increment_CallFromDerivedCtor();
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			if (m_mutexSpotlightLoader.IsNull())
			{
				m_mutexSpotlightLoader = new Mutex(false, SpotlightLoaderMutexName);
			}

			try
			{
				// A zero timeout never blocks; if another holder owns the mutex, the handle still
				// keeps it in existence.
				m_bMutexOwned = m_mutexSpotlightLoader.WaitOne(0);
			}
			catch (AbandonedMutexException)
			{
				// An abandoned mutex passes to this thread, so it counts as owned.
				m_bMutexOwned = true;
			}
			catch
			{
				// No-op
			}
		}

		protected override void OnScopeEnd()
		{
			if (m_mutexSpotlightLoader.NotNull())
			{
				if (m_bMutexOwned)
				{
					// ReleaseMutex must run on the thread that acquired the mutex, and only when
					// WaitOne succeeded.
					m_mutexSpotlightLoader.ReleaseMutex();
					m_bMutexOwned = false;
				}
				m_mutexSpotlightLoader.Dispose();
				m_mutexSpotlightLoader = null;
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
