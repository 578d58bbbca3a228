using NorvoNor;

namespace ZenroRa
{
    /// <summary>
    ///   A 'scoped lifetime guard' that retains the columns width for as long as the guard is alive.
    /// </summary>
    public class RetainColumnsWidth : ScopedLifetimeBase
    {
        /// <summary>
        /// Static flag read by other code through IsRetainColumnsWidth; it is set only while the
        /// outermost scope is alive.
        /// </summary>
        private static bool m_bRetainColumnsWidth = false;

        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of RetainColumnsWidth for the current method.
        /// </summary>
        public RetainColumnsWidth() : base()
        {
            Increment_CallFromDerivedCtor();
        }

        public static bool IsRetainColumnsWidth()
        {
            return m_bRetainColumnsWidth;
        }

        protected override void OnScopeStart()
        {
            m_bRetainColumnsWidth = true;
        }

        protected override void OnScopeEnd()
        {
            // Cleared only when the last nested scope ends, so an inner scope ending leaves it
            // set.
            m_bRetainColumnsWidth = false;
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }
    }
}
