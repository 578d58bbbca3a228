/*
 * Keeps a static flag that is true while a substitution-variable run scope is open: OnScopeStart
 * and OnScopeEnd set and clear it, and iRefCount exposes a static count shared by all instances.
 */
namespace NorvoNor.UI.Substitution_Variables.Run
{
    public class SubVarRunFlag : ScopedLifetimeBase
    {
        private static bool m_bSubVarRunFlag = false;
        private static int m_iRefCount = 0;

        public SubVarRunFlag()
        {
            // Each new instance calls the base increment.
            Increment_CallFromDerivedCtor();
        }

        /// <summary>
        /// Any code can read the flag without holding an instance.
        /// </summary>
        public static bool IsSubVarRunFlag()
        {
            return m_bSubVarRunFlag;
        }

        protected override void OnScopeStart()
        {
            m_bSubVarRunFlag = true;
        }

        protected override void OnScopeEnd()
        {
            m_bSubVarRunFlag = false;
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
    }
}
