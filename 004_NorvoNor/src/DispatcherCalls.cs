using System;
using System.Windows.Threading;

namespace NorvoNor
{
    /// <summary>
    /// Dispatcher.InvokeAsync (and Invoke) in the form Mono serves: the call is queued with
    /// BeginInvoke at the priority .NET gives it. An exception from the queued call is logged and
    /// stays out of the dispatcher's loop, as InvokeAsync keeps it in the operation it returns.
    /// </summary>
    public static class DispatcherCalls
    {
        public static DispatcherOperation InvokeQueued(this Dispatcher oDispatcher, Action oAction, DispatcherPriority ePriority = DispatcherPriority.Normal)
        {
            return oDispatcher.BeginInvoke(ePriority, new Action(() =>
            {
                try
                {
                    oAction();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, LogLevel.Error);
                }
            }));
        }
    }
}
