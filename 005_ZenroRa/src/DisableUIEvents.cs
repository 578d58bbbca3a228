using NorvoNor;
using System;

namespace ZenroRa
{
    /// <summary>
    ///   A 'scoped lifetime guard' that disables UI events for as long as the guard is alive.
    /// </summary>
    public class DisableUIEvents : ScopedLifetimeBase
    {
        private static bool m_bDisableUIEvents = false;
        /// <summary>
        /// Either action may be null, in which case it is skipped.
        /// </summary>
        Action m_oPostAction;
        Action m_oPreAction;

        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of DisableUIEvents for the current method.
        /// </summary>
        public DisableUIEvents(Action oPreAction=null, Action oPostAction=null) : base()
        {
            m_oPreAction = oPreAction;
            m_oPostAction = oPostAction;

            // Only the outermost instance's actions run; actions passed to nested instances are
            // never called.
            Increment_CallFromDerivedCtor();
        }

        public static bool IsDisableUIEvents()
        {
            return m_bDisableUIEvents;
        }

        protected override void OnScopeStart()
        {
            // Set before the pre-action, so code run by the action already sees UI events as
            // disabled.
            m_bDisableUIEvents = true;
            if (m_oPreAction != null)
            {
                m_oPreAction();
            }
        }

        protected override void OnScopeEnd()
        {
            // Cleared before the post-action, so the action runs with UI events enabled again.
            m_bDisableUIEvents = false;
            if (m_oPostAction!=null)
            {
                m_oPostAction();
            }
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }

    }
}
