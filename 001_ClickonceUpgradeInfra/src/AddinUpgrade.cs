/*
 * Runs a one-shot update check behind a minimized form. On load, a background task waits three
 * seconds and then reads the shared release config from NeonGlobals. If the config is missing, it
 * logs a warning and closes the form. Otherwise it posts work to the UI thread: a network-deployed
 * (ClickOnce) install runs the URL switch with the OnCleanup callback, and any other install may
 * show an MSI update message. Either way, the form closes afterwards.
 */
using NorvoNor;
using NorvoNor.Models;
using System;
using System.CodeDom;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ClickonceUpgradeInfra
{
    public partial class AddinUpgrade: Form
    {
        SynchronizationContext synContext;
        private AddinReleaseConfig addinReleaseConfig = null;
        /// <summary>
        /// Forwarded only to the ClickOnce URL switch; it is never invoked here, and it is null
        /// unless assembly code sets it before Load.
        /// </summary>
        public Action OnCleanup { get; internal set; }

        public AddinUpgrade()
        {
            InitializeComponent();
            // Captured on the constructing thread so that later Posts run Close and any message
            // boxes back on that thread.
            synContext = SynchronizationContext.Current;
        }

        private void XLAddinUpgrade_Load(object sender, EventArgs e)
        {
            Task t = new Task(() =>
            {
                Thread.Sleep(3000);
                addinReleaseConfig = NeonGlobals.addinReleaseConfig;
                if (addinReleaseConfig == null)
                {
                    Logger.Log("WARNING!!! Couldn't find any installers information");
                    if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    {
                        Logger.Log("ERROR!!! No installers information received from Server", LogLevel.Error);
                    }
                    if (synContext != null)
                    {
                        // Close is marshalled to the UI thread when a context exists, because this
                        // lambda runs on a worker thread.
                        synContext.Post(x => this.Close(), null);
                    }
                    else
                    {
                        this.Close();
                    }
                    return;
                }
                synContext.Post(x =>
                {
                    try
                    {
                        if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                        {
                            HandleClickonceURLSwitch(addinReleaseConfig, OnCleanup);
                        }
                        else
                        {
                            HandleMsiNotification(addinReleaseConfig);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex.ToString(), LogLevel.Error);
                    }
                    finally
                    {
                        // Runs whether or not the handler threw, so the form always closes after a
                        // check that found a config.
                        this.Close();
                    }
                }, null);
            });
            t.Start();
        }

        private static void HandleClickonceURLSwitch(AddinReleaseConfig releaseConfig, Action OnCleanup)
        {
            Logger.Log("ThisAddin:: Checking for environment switch for clickonce");
            try
            {
                ClickonceUrlSwitch.HandleURLSwitch(releaseConfig, OnCleanup);
            }
            catch (Exception ex)
            {
                Logger.Log("HandleUpdates: " + ex.ToString());
            }
        }

        private static void HandleMsiNotification(AddinReleaseConfig releaseConfig)
        {
            Logger.Log("ThisAddin:: Checking for environment switch for MSI");
            try
            {
                if (releaseConfig == null) return;
                // This is a substring test. For example, a display string "2.1.0 Prod" containing
                // CurrentReleaseVersion "2.1.0" suppresses the message.
                if (NeonGlobals.GetVersion4Display().Contains(releaseConfig.CurrentReleaseVersion)) return;
                MessageBox.Show("There is a new Spotlight Addin version " + releaseConfig.CurrentReleaseVersion + " available to download");
            }
            catch (Exception ex)
            {
                Logger.Log("HandleUpdates: " + ex.ToString());
            }
        }

        private void XLAddinUpgrade_Activated(object sender, EventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
