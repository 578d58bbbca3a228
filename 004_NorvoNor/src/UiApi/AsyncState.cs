/*
 * Wraps one HTTP request with the completion source that reports its result, so a caller can wait
 * on the task or cancel the request. The list type groups such states under one shared
 * cancellation token.
 */
namespace NorvoNor.UiApi
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    public class AsyncState<T> where T : class
    {
        private HttpWebRequest m_oRequest;
        private TaskCompletionSource<T> m_oTCS;

        public void SetRequest(HttpWebRequest oRequest)
        {
            m_oRequest = oRequest;
        }

        public bool Cancelled
        {
            get { return Task.IsCanceled; }
            // Any assignment, whatever the value, aborts a request whose task is not yet complete
            // and marks the task cancelled. SetRequest and TCS must have been set first.
            set
            {
                if (!Task.IsCompleted)
                {
                    m_oRequest.Abort();
                    m_oRequest = null;
                    m_oTCS.TrySetCanceled();
                }
            }
        }

        public Task<T> Task
        {
            get { return m_oTCS.Task; }
        }

        public TaskCompletionSource<T> TCS
        {
            get { return m_oTCS; }
            set { m_oTCS = value; }
        }
    }

    public class ListAsyncState<T> : List<AsyncState<T>> where T : class
    {
        public IEnumerable<AsyncState<T>> CompletedTasks
        {
            // Picks the states whose task was not cancelled and copies them into a new list.
            get { return this.Where(completedTask => !completedTask.Cancelled).ToList(); }
        }

        public List<Task> GetTasks()
        {
            List<Task> listTasks = new List<Task>();
            ForEach(state => listTasks.Add(state.Task));
            return listTasks;
        }

        private CancellationTokenSource m_oCTS = new CancellationTokenSource();
        public void Abort()
        {
            m_oCTS.Cancel();
        }

        /// <summary>
        /// Abort cancels every request that was given this token.
        /// </summary>
        public CancellationToken CT
        {
            get { return m_oCTS.Token; }
        }
    }
}
