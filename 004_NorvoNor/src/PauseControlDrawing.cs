/*
 * Suspends a WinForms control's drawing in OnScopeStart and resumes it in OnScopeEnd, keeping its
 * own reference count for the base class's scope hooks.
 */
namespace NorvoNor
{
	using System.Windows.Forms;
    public class PauseControlDrawing : ScopedLifetimeBase
    {
        public PauseControlDrawing(Control oCtrl)
		{
			m_oCtrl = oCtrl;

			// Runs after m_oCtrl is assigned, so OnScopeStart has the control if this increment
			// reaches it.
			Increment_CallFromDerivedCtor();
		}

        #region Overrides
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

        protected override void OnScopeEnd()
        {
            // A null control just skips the resume.
            if (m_oCtrl.NotNull())
            {
                m_oCtrl.ResumeDrawing();
            }
        }

        protected override void OnScopeStart()
        {
            if (m_oCtrl.NotNull())
            {
                m_oCtrl.SuspendDrawing();
            }
        }
		#endregion

		private Control m_oCtrl = null;
        private int m_iRefCount = 0;
    }
}
