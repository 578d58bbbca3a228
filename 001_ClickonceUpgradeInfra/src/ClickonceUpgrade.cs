/*
 * Decides when to look for a newer ClickOnce deployment of the running add-in. When the update
 * matches the configured published version, it downloads a setup executable from the deployment's
 * folder and runs it. CheckForClickonceUpdates is the entry point: it either checks at once or
 * goes through CheckTimeAndApplyUpdates, which gates the check by an interval kept in persisted
 * options. UpdateClickonce grants the updated application identity full trust, asks the deployment
 * for update details and filters them through UpdateByVersion. TriggerDownloadAndUpdateClickonce
 * then fetches and launches the installer, and static members carry the chosen version and the
 * last published version string between these calls.
 */
using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Windows.Forms;
using NorvoNor;

namespace ClickonceUpgradeInfra
{
    public class ClickonceUpgrade
    {
        // 1 DAY
        private const long UpdateTimeDiffMinutes = 24 * 60;

        /// <summary>
        /// Set just before the installer is launched so LaunchClickonceInstaller can log the
        /// version it installed; it stays null until an acceptable update is found.
        /// </summary>
        public static Version newAvailableVersion;

        /// <summary>
        /// With byPassTimeIntervalCheck true the interval gate is skipped and the stored last-check
        /// time is not touched; otherwise the timing logic decides. Any exception, including an
        /// unparsable stored option, is logged and swallowed, so callers never see a failure.
        /// </summary>
        public static void CheckForClickonceUpdates(bool byPassTimeIntervalCheck = false)
        {
            try
            {
                var clickoncePublshedVersion = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.PublishedClickonceVersion);
                if (byPassTimeIntervalCheck)
                {
                    // call the update
                    UpdateClickonce(clickoncePublshedVersion);
                }
                else
                {
                    CheckTimeAndApplyUpdates();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Gates the update check by elapsed time. The last-check time is stored as a FILETIME
        /// string and the interval as minutes; a missing or empty value reads as 0, while
        /// non-numeric text makes long.Parse throw to the caller, which logs it.
        /// </summary>
        static void CheckTimeAndApplyUpdates()
        {
            bool callUpdate = false;
            var clickoncePublshedVersion = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.PublishedClickonceVersion);
            var lastUpdateTimeStr = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime);
            var updateTimediffMinutesStr = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.UpdateTimeDifferenceMinutes);
            long lastUpdateTime = string.IsNullOrEmpty(lastUpdateTimeStr) ? 0 : long.Parse(lastUpdateTimeStr);
            long timeDiffMinutes = string.IsNullOrEmpty(updateTimediffMinutesStr) ? 0 : long.Parse(updateTimediffMinutesStr);
            // With no stored time this gives the FILETIME epoch, so on a first run the span far
            // exceeds any ordinary interval and a check happens.
            DateTime lastUpdateDt = DateTime.FromFileTime(lastUpdateTime);
            var now = DateTime.Now;

            TimeSpan ts = now - lastUpdateDt;
            long updateDiff = 0L;
            // A stored interval of 0 or none falls back to the default constant. Example: nothing
            // stored gives 24 × 60 = 1440 minutes; a stored "60" allows a check once 60 minutes
            // have passed.
            if (timeDiffMinutes != 0)
            {
                updateDiff = timeDiffMinutes;
            }
            else
            {
                updateDiff = UpdateTimeDiffMinutes;
            }

            // First run only: seeds the timestamp and persists the effective interval so later
            // runs read it back; the check below still fires in this same call because the span is
            // measured from the epoch.
            if (lastUpdateTime == 0)
            {
                OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime, now.ToFileTime().ToString());
                OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.UpdateTimeDifferenceMinutes, updateDiff.ToString());
            }

            // Strictly greater: with a 1440-minute interval, a call 1439 minutes after the last
            // check does nothing, while one at 1441 minutes rewrites the timestamp and updates.
            // The timestamp is written before the update runs, so a failed update still waits a
            // full interval.
            if (ts.TotalMinutes > updateDiff)
            {
                OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LastCheckedClickonceUpdateTime, now.ToFileTime().ToString());
                callUpdate = true;
            }

            Logger.Log($"AppUpdate: Time difference between last & current update: Last: {lastUpdateDt}, Now: {now}, Diff: { ts.TotalMinutes.ToString()}");

            if (callUpdate)
                UpdateClickonce(clickoncePublshedVersion);
        }

        public static string ClickoncePublishedVersion { get; set; }

        /// <summary>
        /// Works only for network-deployed apps; otherwise it just logs. Download,
        /// corrupt-deployment and non-ClickOnce errors from the check are shown to the user and end
        /// the method; anything else, including failures while downloading or running the
        /// installer, is logged.
        /// </summary>
        static void UpdateClickonce(string clickoncePublshedVersion)
        {
            try
            {
                Logger.Log("AppUpdate: Checking for application updates " + clickoncePublshedVersion);

                ClickoncePublishedVersion = clickoncePublshedVersion;

                UpdateCheckInfo updateInfo = null;
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    ApplicationDeployment applicationDeploymentInstance = ApplicationDeployment.CurrentDeployment;

                    ApplicationIdentity appId;
                    try
                    {
                        // Get new version information
                        appId = new ApplicationIdentity(applicationDeploymentInstance.UpdatedApplicationFullName);

                        // Records the updated application identity as trusted to run with
                        // unrestricted permissions, persisted, before the update check is made.
                        PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);
                        ApplicationTrust applicationTrust = new ApplicationTrust(appId)
                        {
                            DefaultGrantSet = new PolicyStatement(permissionSet),
                            IsApplicationTrustedToRun = true,
                            Persist = true,
                        };

                        ApplicationSecurityManager.UserApplicationTrusts.Add(applicationTrust);

                        // Passing false keeps ClickOnce from persisting the result of this check.
                        updateInfo = applicationDeploymentInstance.CheckForDetailedUpdate(false);
                    }
                    catch (DeploymentDownloadException ex)
                    {
                        MessageBox.Show("The new version of the application cannot be downloaded at this time. \n\nPlease check your network connection, or try again later. Error: " + ex.Message);
                        return;
                    }
                    catch (InvalidDeploymentException ex)
                    {
                        MessageBox.Show("Cannot check for a new version of the application. The ClickOnce deployment is corrupt. Please redeploy the application and try again. Error: " + ex.Message);
                        return;
                    }
                    catch (InvalidOperationException ex)
                    {
                        MessageBox.Show("This application cannot be updated. It is likely not a ClickOnce application. Error: " + ex.Message);
                        return;
                    }

                    // updateInfo is non-null here because each failing path above returns first.
                    if (updateInfo.UpdateAvailable)
                    {
                        Logger.Log($"AppUpdate: ServerPublishedVersion: {clickoncePublshedVersion}, S3 Available Version: {updateInfo.AvailableVersion.ToString()}");
                        var bUpdate = UpdateByVersion(clickoncePublshedVersion, updateInfo.AvailableVersion);
                        Logger.Log($"AppUpdate: UpdateByVersion returned {bUpdate}");
                        if (bUpdate)
                        {
                            newAvailableVersion = updateInfo.AvailableVersion;
                            // The manifest CodeBase is passed so the installer is fetched from the
                            // same folder as the deployment manifest.
                            TriggerDownloadAndUpdateClickonce(appId.CodeBase);
                        }
                        else
                        {
                            Logger.Log("AppUpdate: Not updating");
                        }
                    }
                    else
                    {
                        Logger.Log($"AppUpdate: There are no updates available");
                    }
                }
                else
                {
                    Logger.Log($"AppUpdate: Not a network deployed");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        private static bool UpdateByVersion(string clickoncePublshedVersion, Version version)
        {
            bool retval = false;
            try
            {
                // No published version configured, always update
                if (string.IsNullOrEmpty(clickoncePublshedVersion))
                {
                    return true;
                }
                int[] server_Pub_Version = clickoncePublshedVersion.Split('.').Select(x => int.Parse(x)).ToArray();
                if (version.Major == server_Pub_Version[0] && version.Minor == server_Pub_Version[1])
                    retval = true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            return retval;
        }

        /// <summary>
        /// Cuts the codebase at its last slash to get the download folder, fetches the installer
        /// into the temp folder under the same file name and runs it; download errors propagate to
        /// the caller. Example: a codebase of folder/App.application becomes folder/ plus the
        /// installer name.
        /// </summary>
        public static void TriggerDownloadAndUpdateClickonce(string path)
        {
            string download_url = path.Substring(0, path.LastIndexOf('/'));
            string file_name = "SpotlightXL_ClickOnce.exe";
            // A test host in the folder URL switches the file name to the generic setup
            // executable.
            if(download_url.Contains("testaddin-bucket.storage.example"))
            {
                //running in test mode
                file_name = "setup.exe";
            }
            Uri MyDownloadUri = new Uri(download_url + "/" + file_name);
            string download_Path = Path.Combine(Path.GetTempPath(), file_name);
            Logger.Log($"DownloadPath: {MyDownloadUri}, TempPath: {download_Path}");

            using (WebClient myWebClient = new WebClient())
            {
                myWebClient.DownloadFile(MyDownloadUri, download_Path);

                LaunchClickonceInstaller(download_Path);
            }
        }

        /// <summary>
        /// Runs the installer hidden and blocks until it exits, then asks the user to restart the
        /// host application. A start or wait failure is shown in a message box and the success log
        /// is skipped.
        /// </summary>
        private static void LaunchClickonceInstaller(string filePath)
        {
            try
            {
                Logger.Log($"AppUpdate: Launching {filePath}");

                try
                {
                    Process OProcess = new Process();
                    ProcessStartInfo StartInfo = new ProcessStartInfo();
                    StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    StartInfo.FileName = filePath;
                    OProcess.StartInfo = StartInfo;
                    OProcess.Start();
                    OProcess.WaitForExit();

                    MessageBox.Show("Please restart the excel application once the SpotlightXL update is completed.");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return;
                }

                Logger.Log($"AppUpdate: SpotlightXL addin has been updated to version: {newAvailableVersion}");
            }
            catch (DeploymentDownloadException dde)
            {
                MessageBox.Show("Cannot install the latest version of the application. \n\nPlease check your network connection, or try again later. Error: " + dde);
                return;
            }
        }
    }
}
