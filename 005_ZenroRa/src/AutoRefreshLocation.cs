/*
 * Holds an auto-refresh ID in static state while a guard's scope is active, and adds that ID to
 * parameter dictionaries. The constructor stores the ID per instance. OnScopeStart copies it into
 * the static field that IsAutoRefresh and SetAutoRefreshLocation read, and OnScopeEnd clears it.
 */
using NorvoNor;
using System.Collections.Generic;

namespace ZenroRa
{
    /// <summary>
    ///   A 'scoped lifetime guard' for setting AutoRefreshLocation.
    /// </summary>
    public class AutoRefreshLocation : ScopedLifetimeBase
    {
        string m_sAutoRefreshIDCtor = "";

        static private string m_sAutoRefreshID = "";
        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of AutoRefreshLocation for the current method.
        /// </summary>
        public AutoRefreshLocation(string sAutoRefreshID) : base()
        {
            m_sAutoRefreshIDCtor = sAutoRefreshID;

            Increment_CallFromDerivedCtor();
        }

        public static bool IsAutoRefresh()
        {
            return !string.IsNullOrWhiteSpace(m_sAutoRefreshID);
        }

        public static Dictionary<string, object> SetAutoRefreshLocation(Dictionary<string, object> @params)
        {
            if (string.IsNullOrWhiteSpace(m_sAutoRefreshID))
                return @params;

            if (@params==null)
                @params = new Dictionary<string, object>();
            // This line runs only when the ID is not blank. A null dictionary is replaced here, so
            // callers must use the returned reference. For example, passing null while the ID is
            // set returns a new dictionary with one entry.
            @params["autoRefresh"] = m_sAutoRefreshID;

            return @params;
        }

        protected override void OnScopeStart()
        {
            m_sAutoRefreshID = m_sAutoRefreshIDCtor;
        }

        protected override void OnScopeEnd()
        {
            m_sAutoRefreshID = "";
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }
    }
}
