/*
 * Caches child-member lists per root and member code on top of a getter. A hit returns an already
 * completed task holding the stored list. A miss starts the getter's request and stores its list
 * once that request finishes successfully.
 */
namespace NorvoNor.UiApi
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public class AsyncCache<TResult> where TResult : class
    {
        private BaseAsyncGetter<TResult> m_oGetter;

        private ConcurrentDictionary<string, List<TResult>> m_mapMembersCache = new ConcurrentDictionary<string, List<TResult>>();
        public AsyncCache(BaseAsyncGetter<TResult> oGetter)
        {
            m_oGetter = oGetter;
        }
        public AsyncState<List<TResult>> GetChildren(MemberSearchRequest memberRequest, CancellationToken ct = default(CancellationToken), bool bSyncAllChildren = false, bool bBypassCache = false, Action oProgress = null)
        {
            AsyncState<List<TResult>> oState = new AsyncState<List<TResult>>();
            string memberCacheKey = getKeyFromRoot(memberRequest);

            // Bypass removes the entry, so the lookup below misses and a fresh request is made.
            if (bBypassCache && m_mapMembersCache.ContainsKey(memberCacheKey))
            {
                m_mapMembersCache.TryRemove(memberCacheKey, out List<TResult> ignore);
            }

            if (m_mapMembersCache.ContainsKey(memberCacheKey))
            {
                var taskCompletionSource = new TaskCompletionSource<List<TResult>>();
                // Every hit hands out the same stored list instance.
                taskCompletionSource.SetResult(m_mapMembersCache[memberCacheKey]);
                oState.TCS = taskCompletionSource;
            }
            else
            {
                oState = m_oGetter.GetChildren(memberRequest.code, memberRequest.rootId, bSyncAllChildren, ct, oProgress);
                oState.Task.ContinueWith(task =>
                {
                    // Faulted or cancelled requests are not cached, so the next call asks again;
                    // if two requests finish together, GetOrAdd keeps whichever list was stored
                    // first.
                    if (!task.IsCanceled && task.Status == TaskStatus.RanToCompletion && !m_mapMembersCache.ContainsKey(memberCacheKey))
                    {
                        m_mapMembersCache.GetOrAdd(memberCacheKey, task.Result);
                    }
                    return task.Result;
                }, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            }
            return oState;
        }

        /// <summary>
        /// For rootId "12" and code "Q1" the key is "12_Q1".
        /// </summary>
        static string getKeyFromRoot(MemberSearchRequest memberRequest) { return memberRequest.rootId + "_" + memberRequest.code; }
    }
}
