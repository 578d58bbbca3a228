/*
 * Wraps a long operation in a shared progress display whose state is static, so every
 * ProgressScope instance shares one ref count, one per-sheet detail list, one cancellation flag
 * and one cancellation target. Creating a scope increments the inherited ref count, and
 * OnScopeStart and OnScopeEnd set up and tear down the display and detail list. While a scope is
 * active, workers register sheets with AddDetailsItem, set their status, and call UpdateDetails or
 * UpdateSummary, both of which poll for cancellation. At scope end a summary dialog appears only
 * when details were requested and the run was cancelled or hit an error.
 */
namespace NorvoNor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using NorvoNor.UiApi;

    public class ProgressScope : ScopedLifetimeBase
    {
        private bool m_bNotCancellable;
        private bool m_bShowDetails;
        private string m_sAction;
        /// <summary>
        /// Static so one confirmation covers all scopes; OnScopeStart resets it so each new
        /// operation asks again.
        /// </summary>
        private static bool m_bCancellationConfirmed;
        /// <summary>
        /// Backing store for the base class's iRefCount; being static, every ProgressScope instance
        /// shares one count.
        /// </summary>
        private static int m_iRefCount;

        public ProgressScope(bool bNotCancellable, string sAction, bool bShowDetails = false)
        {
            // Returning before the increment means the inherited scope count never includes this
            // instance.
            if (DisableProgressBarTemporarily.IsProgressBarDisabled)
            {
                // This will prevent the progressbar from displaying
                return;
            }

            m_bNotCancellable = bNotCancellable;
            m_sAction = sAction;
            m_bShowDetails = bShowDetails;
            this.Increment_CallFromDerivedCtor();
        }

        static ProgressScope()
        {
        }

        /// <summary>
        /// Created in OnScopeStart and set to null in OnScopeEnd, so the static detail methods only
        /// work while a scope is running.
        /// </summary>
        private static WorksheetDetails m_listRefreshAllDetails;

        protected override int iRefCount
        {
            get { return m_iRefCount; }
            set { m_iRefCount = value; }
        }

        public bool HasErrors()
        {
            // True when any entry is Error, e.g. statuses Completed and Error give true.
            return (m_listRefreshAllDetails.Any(
                oStatus => oStatus.Status == WorksheetStatus.StatusEnum.Error));
       }

        protected override void OnScopeEnd()
        {
            // Both are captured before Progress.Stop so the summary dialog gets the cancel state
            // and position of the display that was running.
            bool bCancelled = Progress.IsCancelled;
            Rectangle rectPos = Progress.GetLastPosition();

            Progress.Stop();

            if (bCancelled || this.HasErrors())
            {
                if (m_bShowDetails)
                {
                    // Show how much was already handled up to now
                    ProgressSummary dlg = new ProgressSummary(m_listRefreshAllDetails, m_sAction, rectPos);
                    dlg.ShowDialog();

                }
            }

            m_listRefreshAllDetails = null;
            m_CT = null;
        }

        protected override void OnScopeStart()
        {
            m_bCancellationConfirmed = false;
            m_listRefreshAllDetails = new WorksheetDetails();

            Progress.Start(m_bNotCancellable, m_sAction, m_bShowDetails);
        }

        public static bool IsCancelled
        {
            get { return (Progress.IsCancelled); }
        }

        /// <summary>
        /// Stored as object because ListAsyncState's type argument varies; CheckCancelled reaches
        /// Abort through dynamic.
        /// </summary>
        private static object m_CT;

        public static void SetCT<T>(ListAsyncState<T> oCT) where T : class
        {
            m_CT = oCT;
        }


        public static void Hide(bool bHide)
        {
            Progress.Hide(bHide);
        }

        public static void Activate()
        {
            Progress.Activate();
        }

        public static void UpdateSummary(string sSummary)
        {
            Progress.UpdateSummary(sSummary);
            CheckCancelled();
        }

        public static void CheckCancelled()
        {
            if (IsCancelled)
            {
                // With a target set, cancellation is handed to its Abort and neither the prompt
                // nor an exception follows.
                if (m_CT != null)
                {
                    ((dynamic)m_CT).Abort();
                    return;
                }


                // A second check after confirmation throws straight away, so nested loops unwind
                // without repeated prompts.
                if (m_bCancellationConfirmed)
                {
                    // The user already confirmed he wants to cancel, so we don't
                    // need to ask again
                    throw (new Exception(""));
                }

                // Yes sets the flag and throws so callers unwind; No resets the display's cancel
                // state so later checks pass.
                if (UserNotification.Confirm(Properties.Resources.Progress_Cancel_Operation_Confirmation, null, true, ""))
                {
                    m_bCancellationConfirmed = true;

                    // The user says he wanted us to cancel whatever we were doing. We do this
                    // using exceptions
                    throw (new Exception(""));
                }
                else
                {
                    // The user changed his mind, let's start over
                    Progress.ResetCancelled();
                }
            }
        }

        public static void UpdateDetails()
        {
            // Pushes the whole shared list to the display, then polls cancellation, so this call
            // may throw.
            Progress.UpdateDetails(m_listRefreshAllDetails);
            CheckCancelled();
        }

        public static void AddDetailsItem(object oSheet)
        {
            // Entries start as NotCompeleted until SetDetailStatus or SetDetailErrorStatus changes
            // them.
            m_listRefreshAllDetails.Add(new WorksheetStatus(oSheet));
        }

        public static void SetDetailStatus(object oSheet, WorksheetStatus.StatusEnum eStatus)
        {
            m_listRefreshAllDetails.SetStatus(oSheet, eStatus);
        }

        public static void SetDetailErrorStatus(object oSheet, List<string> listErrors)
        {
            m_listRefreshAllDetails.SetErrorsStatus(oSheet, listErrors);
        }
    }
}
