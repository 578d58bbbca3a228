/*
 * Polls the server every 30 seconds for pending notifications and shows the first one as a
 * non-modal message. Start cancels any running poller, stores the URL and token in static fields
 * that the background loop reads on each check, and creates a new CancellationTokenSource whose
 * token drives Repeat.Interval. Stop cancels that source and clears the field. Each loop pass
 * waits before it checks, so the first check comes one interval after Start.
 */
using NorvoNor;
using System;
using System.Threading;
using System.Linq;

namespace ZenroRa.UiApi
{
    class AsyncNotificationMonitor
    {
        private static string m_sAppURL;
        private static string m_sAuthToken;
        private static CancellationTokenSource m_oTask;

        public static void Start(string sAppURL, string sAuthToken)
        {
            // Cancelling first stops an earlier loop from polling on with its own token after a
            // second Start.
            Stop();
            m_sAppURL = sAppURL;
            m_sAuthToken = sAuthToken;
            m_oTask = new CancellationTokenSource();
            Repeat.Interval(
                TimeSpan.FromSeconds(30),
                () => CheckNotifications(), m_oTask.Token);
        }

        public static void Stop()
        {
            if (m_oTask != null)
            {
                m_oTask.Cancel();
                m_oTask = null;
            }
        }

        private static void CheckNotifications()
        {
            // Exceptions are logged here so that one failed request does not end the Repeat loop.
            try
            {
                var listNotifications = ModelManager.RequestPendingNotifications(m_sAppURL, m_sAuthToken);
                if (listNotifications != null && listNotifications.Count() > 0)
                {
                    UserNotification.ShowNonModalMessage(listNotifications[0].message);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
    }

    static class Repeat
    {
        public static System.Threading.Tasks.Task Interval(
            TimeSpan pollInterval,
            Action action,
            CancellationToken token)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // WaitOne returns true once the token is cancelled and false when the interval
                    // elapses, so cancellation ends the loop without running the action again.
                    if (token.WaitCancellationRequested(pollInterval))
                        break;

                    action();
                }
            }, token, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
        }
    }

    static class CancellationTokenExtensions
    {
        public static bool WaitCancellationRequested(
            this CancellationToken token,
            TimeSpan timeout)
        {
            return token.WaitHandle.WaitOne(timeout);
        }
    }
}
