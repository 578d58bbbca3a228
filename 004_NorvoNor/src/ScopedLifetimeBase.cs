namespace NorvoNor
{
	using System;

	/// <summary>
	///   Base of the 'scoped lifetime guards' used in 'using' blocks. Each derived class keeps one static
	///   counter (through iRefCount) shared by its nested instances: the outermost instance starts the
	///   scope (count 0 to 1), and the scope ends when the last instance is disposed (count back to 0).
	/// </summary>
	public abstract class ScopedLifetimeBase : IDisposable
	{
		private bool m_bCounted = false;

		protected ScopedLifetimeBase()
		{
		}

		/// <summary>
		///   Called last in the derived constructor, once the fields that OnScopeStart reads are set.
		/// </summary>
		protected void Increment_CallFromDerivedCtor()
		{
			m_bCounted = true;
			iRefCount = iRefCount + 1;
			if (iRefCount == 1)
			{
				OnScopeStart();
			}
		}

		public void Dispose()
		{
			if (!m_bCounted)
			{
				return;
			}
			m_bCounted = false;
			iRefCount = iRefCount - 1;
			if (iRefCount == 0)
			{
				OnScopeEnd();
			}
		}

		protected abstract void OnScopeStart();

		protected abstract void OnScopeEnd();

		protected abstract int iRefCount { get; set; }
	}
}
