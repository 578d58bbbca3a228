/*
 * Shows a progress form on its own thread, owned by the Excel window, while work runs on the
 * calling thread. Static state holds the form, its thread, the cancel flag and the latest summary
 * and details. Start tears down any earlier form, resets that state and launches a thread that
 * waits the configured delay before running the form's message loop. Stop and DestroyProgressBar
 * close the form and end its thread. Details are stored even before the form exists, so a form
 * created after the delay starts from the newest ones.
 */
using NorvoNor.Hooks;
using System;
using System.Threading;
using System.Windows.Forms;

namespace NorvoNor
{
    public class Progress
    {
        private static Thread m_oProgressThread;
        private static ProgressBar m_formProgressBar;
        private static bool m_bCancel;
        private static string m_sLastSummary;
        private static WorksheetDetails m_listLatestDetails;

        static Progress()
        {
        }

        public static bool IsCancelled
        {
            get { return m_bCancel; }
        }

        private static int GetStartupDelayInSeconds()
        {
            return NeonGlobals.iProgressBarDelay;
        }

        public static void Start(bool bNotCancellable, string sAction, bool bShowDetails)
        {
            int iStartupDelayInSeconds = GetStartupDelayInSeconds();

            // A negative delay turns progress display off: no thread is created and the cancel
            // flag keeps its value.
            if (iStartupDelayInSeconds < 0)
            {
                return;
            }

            DestroyProgressBar();

            m_listLatestDetails = new WorksheetDetails();
            m_sLastSummary = "";
            m_bCancel = false;

            // The form calls this from its own thread. IsCancelled is how the working code sees
            // the request.
            Action OnCancel = () => { m_bCancel = true; };

            ManualResetEvent eInitialized = new ManualResetEvent(false);

            Action OnInitialized = () => { eInitialized.Set(); };

            IntPtr hwndExcel = new IntPtr((int)NorvoNorCF.Get.Hwnd);

            m_oProgressThread = new Thread(() =>
            {
                // Exceptions are swallowed here, including the abort raised by DestroyProgressBar,
                // so the thread ends quietly.
                try
                {
                    // With a delay of 2 the form appears only after 2000 ms, so an operation that
                    // stops sooner never shows it.
                    Thread.Sleep(iStartupDelayInSeconds * 1000);

                    m_formProgressBar = new ProgressBar(OnCancel, OnInitialized, bNotCancellable, bShowDetails, sAction, m_listLatestDetails, hwndExcel);

                    Application.Run(m_formProgressBar);
                }
                catch
                { }
            });

            Hide(false); // So LastActive picks prop thread as foreground (else prog thread will be last active)

            m_oProgressThread.Start();
        }

        public static void Stop()
        {
            m_bCancel = false;

            DestroyProgressBar();
        }

        private static void DestroyProgressBar()
        {
            if (m_formProgressBar.NotNull())
            {
                m_formProgressBar.CloseForm();
            }

            if (m_oProgressThread.NotNull())
            {
                // Abort ends the thread whether it is still sleeping or already running the
                // message loop, and Join waits until it has finished.
                m_oProgressThread.Abort();
                m_oProgressThread.Join();
            }

            m_formProgressBar = null;
            m_oProgressThread = null;
        }

        public static void UpdateSummary(string sSummary)
        {
            m_sLastSummary = sSummary;

            if (m_formProgressBar.NotNull())
            {
                m_formProgressBar.UpdateSummary(sSummary);
            }
        }

        public static string GetLastSummary()
        {
            return m_sLastSummary;
        }

        internal static void UpdateDetails(WorksheetDetails listDetails)
        {
            m_listLatestDetails = listDetails;

            if (m_formProgressBar.NotNull())
            {
                m_formProgressBar.UpdateDetails(listDetails);
            }
        }

        internal static void Hide(bool bHide)
        {
            ProgressBar.Hide(bHide, m_formProgressBar);
        }

        internal static void ResetCancelled()
        {
            m_bCancel = false;

            ProgressBar.ResetCancelled(m_formProgressBar);
        }

        internal static System.Drawing.Rectangle GetLastPosition()
        {
            System.Drawing.Rectangle oLastLocation = new System.Drawing.Rectangle();

            if (m_formProgressBar.NotNull() && m_formProgressBar.Visible)
            {
                oLastLocation = m_formProgressBar.GetPosition();
            }

            return oLastLocation;
        }

        internal static void Activate()
        {
            if (m_formProgressBar.NotNull())
            {
                NativeMethods.SetForegroundWindow(m_formProgressBar.Handle);
                m_formProgressBar.Activate();
            }
        }
    }
}
