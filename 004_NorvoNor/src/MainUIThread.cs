using System;
using System.Windows.Forms;

namespace NorvoNor
{
    /// <summary>
    /// Static holder of a hidden 1x1 form created on the add-in's startup thread; Invoke marshals
    /// actions to that thread through the form.
    /// </summary>
    public class MainUIThread
    {
        static bool bHiddenFormStarted = false;
        static Form m_oHiddenForm;

        #region Startup/Shutdown
        public static void OnStartup()
        {
            try
            {
                m_oHiddenForm = new Form();

                // this is because Winword.exe does not seem to pump Windows messages...
                // so we create a 1x1 sized hidden window - this works well, unless screensharing...
                m_oHiddenForm.FormBorderStyle = FormBorderStyle.None;
                m_oHiddenForm.ShowInTaskbar = false;
                m_oHiddenForm.ShowIcon = false;
                m_oHiddenForm.MinimumSize = new System.Drawing.Size(1, 1);
                m_oHiddenForm.MaximumSize = new System.Drawing.Size(1, 1);

                // w/ Winword we delay creating the hidden windows till about the time our side pane is first opening
                if (NorvoNorCF.Get.OfficeAppType != OfficeApp.Word)
                {
                    // if we don't create hidden window first, TaskPane window focus/minimized is broken...
                    m_oHiddenForm.Show();
                    // Shown then hidden at once, so the window handle exists without the form
                    // staying visible.
                    m_oHiddenForm.Hide();
                    NorvoNorCF.Get.ActivateMainWnd();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        public static void OnShutdown()
        {
            if (m_oHiddenForm.NotNull())
            {
                m_oHiddenForm.Close();
                m_oHiddenForm = null;
            }
        }
        #endregion  // Startup/Shutdown

        #region Public Methods
        public static void Invoke(System.Action oAction, bool bAsync = false)
        {
            // Before OnStartup or after OnShutdown there is no form, so the action is dropped with
            // a message instead of run.
            if (m_oHiddenForm.IsNull())
            {
                UserNotification.ShowMessage("MainUIThread.Invoke() - not available...");
                return;
            }

            // first time this happens in Winword startup, create it and show our taskpane
            if (!bHiddenFormStarted && NorvoNorCF.Get.OfficeAppType == OfficeApp.Word)
            {
                // if we don't create hidden window first, TaskPane window focus/minimized is broken...
                m_oHiddenForm.Show();
                m_oHiddenForm.Hide();
                NorvoNorCF.Get.ActivateMainWnd();
                // Set only on the Word path, so the show/hide and activation happen once, on the
                // first Invoke.
                bHiddenFormStarted = true;
            }

            // InvokeRequired is false on the form's own thread, so the action runs inline there
            // rather than being queued back to itself.
            if (m_oHiddenForm.InvokeRequired)
            {
                // BeginInvoke returns at once and the action runs later; Invoke blocks the caller
                // until the action has run on the form's thread.
                if (bAsync)
                    m_oHiddenForm.BeginInvoke(oAction);
                else
                    m_oHiddenForm.Invoke(oAction);
            }
            else
                oAction();
        }
        #endregion  // Public Methods
    }
}
