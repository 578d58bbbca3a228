using NorvoNor;

namespace ZenroRa
{
    /// <summary>
    ///   A 'scoped lifetime guard' that temporarily hides the progress bar.
    /// </summary>
    public class HideProgressBarTemporarily : ScopedLifetimeBase
    {
        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of HideProgressBarTemporarily for the current method.
        /// </summary>
        public HideProgressBarTemporarily() : base()
        {
            Increment_CallFromDerivedCtor();
        }

        protected override void OnScopeStart()
        {
            // Hidden once for the outermost scope; nested instances do not call Hide again.
            ProgressScope.Hide(true);
        }

        protected override void OnScopeEnd()
        {
            // Shown again only when the last nested scope ends.
            ProgressScope.Hide(false);
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }
    }

    /// <summary>
    ///   A 'scoped lifetime guard' that disables Ribbon Updates for as long as the guard is alive.
    /// </summary>
    public class DisableRibbonUpdates : ScopedLifetimeBase
    {
        /// <summary>
        /// Static flag read through IsDisableRibbonUpdates; true from the first scope start until
        /// the last scope end.
        /// </summary>
        private static bool m_bDisableRibbonUpdates = false;

        /// <summary>
        /// Each guard class keeps its own static count, so nesting of this guard is tracked apart
        /// from the others.
        /// </summary>
        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of DisableRibbonUpdates for the current method.
        /// </summary>
        public DisableRibbonUpdates() : base()
        {
            Increment_CallFromDerivedCtor();
        }

        public static bool IsDisableRibbonUpdates()
        {
            return m_bDisableRibbonUpdates;
        }

        protected override void OnScopeStart()
        {
            m_bDisableRibbonUpdates = true;
        }

        protected override void OnScopeEnd()
        {
            m_bDisableRibbonUpdates = false;
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }
    }
}
