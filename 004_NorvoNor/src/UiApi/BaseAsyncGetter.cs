/*
 * Interface for fetching a parent's children under a root, returning an AsyncState over a list,
 * with optional cancellation and a progress callback.
 */
using System;
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public interface BaseAsyncGetter<TResult> where TResult : class
    {
        AsyncState<List<TResult>> GetChildren(string sParentID, string rootId, bool bSyncAllChildren, System.Threading.CancellationToken ct = default, System.Action oProgress = null);
    }


}
