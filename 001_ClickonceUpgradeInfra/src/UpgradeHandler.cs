/*
 * Hands the environment-switch check to InvokeQueued on the current thread's dispatcher at Send
 * priority. When ServerConnectivity.IsConnected(false) and the application reports ready, it
 * creates an AddinUpgrade carrying the caller's cleanup callback and calls Show. Any exception is
 * logged rather than thrown.
 */
using NorvoNor;
using System;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Threading;

namespace ClickonceUpgradeInfra
{
    public class UpgradeHandler
    {
        public static void HandleApplicationEnvironmentSwitch(Action OnClickonceCleanup = null)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {

                try
                {
                    if (ServerConnectivity.IsConnected(false) && 
                        NeonGlobals.IsApplicationReady())
                    {
                        AddinUpgrade AU = new AddinUpgrade
                        {
                            OnCleanup = OnClickonceCleanup
                        };

                        AU.Show();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), LogLevel.Error);
                }
            }, System.Windows.Threading.DispatcherPriority.Send);
        }
    }
}
