/*
 * Moves an installed add-in to the deployment URL named in a release configuration.
 * HandleURLSwitch compares the installed manifest location with the configured one, and when they
 * match it falls back to the ordinary update check. Otherwise, after the user confirms, it reads
 * the add-in's uninstall command from the per-user registry, runs a silent uninstall, clears the
 * ClickOnce online cache and installs from the new URL. Each command runs from a temporary batch
 * file through HandleCommandLine, and the install step uses HitInstallButton to confirm the
 * installer window by simulated keystrokes.
 */
using Microsoft.Win32;
using NorvoNor;
using NorvoNor.Models;
using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ClickonceUpgradeInfra
{
    public class ClickonceUrlSwitch
    {
        const int SpotlightClickonceExeSize = 920000;

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns true only when the reinstall ran and an uninstall entry exists afterwards. A
        /// null config, a non-network deployment, an unknown app name, a matching URL, a user
        /// cancel, a missing uninstall command or any exception gives false.
        /// </summary>
        public static bool HandleURLSwitch(AddinReleaseConfig releaseConfig, Action OnCleanup)
        {
            if (releaseConfig == null)
            {
                return false;
            }

            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    ApplicationDeployment AD = ApplicationDeployment.CurrentDeployment;
                    ApplicationIdentity appId = new ApplicationIdentity(AD.UpdatedApplicationFullName);
                    string installedAppManifest = appId.CodeBase;
                    installedAppManifest = installedAppManifest.Trim();
                    // Example: a codebase ending in App.vsto gives App.vsto here and App below;
                    // App then selects both the configured URL and the registry entry.
                    var installedAppName = Path.GetFileName(installedAppManifest);
                    var appNameWithoutExtension = Path.GetFileNameWithoutExtension(installedAppName);

                    Logger.Log("HandleSwitchURL::Installed Manifest: " + installedAppManifest);
                    if (string.IsNullOrEmpty(installedAppManifest))
                    {
                        return false;
                    }

                    string publishedManifest = string.Empty;
                    publishedManifest = getClickonceUrl(appNameWithoutExtension, releaseConfig);

                    if (string.IsNullOrEmpty(publishedManifest))
                    {
                        return false;
                    }

                    // Keeps only the folder of the configured URL and appends the installed file
                    // name, so a config pointing at newfolder/setup.exe becomes newfolder/App.vsto
                    // and compares like for like with the installed manifest. A URL with no slash
                    // or a malformed result throws, ends in the catch and gives false.
                    publishedManifest = string.Format(@"{0}/{1}", publishedManifest.Substring(0, publishedManifest.LastIndexOf('/')), installedAppName);
                    Uri MyDownloadUri = new Uri(publishedManifest);
                    Logger.Log("HandleSwitchURL::Published Manifest: " + publishedManifest);
                    publishedManifest = publishedManifest.Trim();
                    // Ordinal, case-sensitive comparison; an equal location means no switch is
                    // needed, so a normal update check runs at once without the time gate.
                    if (installedAppManifest.Equals(publishedManifest))
                    {
                        ClickonceUpgrade.CheckForClickonceUpdates(true);
                        return false;
                    }
                    DialogResult userResp = MessageBox.Show("The current version of this application \r\nwill now be uninstalled for you,\r\nand then the new version will be installed.", "SpotlightXL Update", MessageBoxButtons.OKCancel);
                    if (userResp == DialogResult.OK)
                    {
                        string uninstallCmd = FindUninstallCommand(appNameWithoutExtension);
                        // The command must contain " /Uninstall" with its leading space; a missing
                        // registry entry gives null and, like a command without that marker,
                        // yields -1.
                        int uninstallArgsStartIndex = uninstallCmd?.IndexOf(" /Uninstall") ?? -1;
                        if (uninstallArgsStartIndex < 0)
                        {
                            MessageBox.Show("There is some problem in updating. Please manually install/update the addin.");
                            return false;
                        }

                        // Runs the caller's cleanup before the first command; it is never reached
                        // when no usable uninstall command was found.
                        OnCleanup?.Invoke();

                        // Splits the command into executable and arguments and quotes the
                        // executable. Example: X /Uninstall Y becomes "X" /Uninstall Y /silent.
                        string vstoInstallerPath = uninstallCmd.Substring(0, uninstallArgsStartIndex).Trim().Quotify();
                        Logger.Log("VstoInstallerPath: " + vstoInstallerPath);
                        string args = uninstallCmd.Substring(uninstallArgsStartIndex);
                        string newUninstallCmd = vstoInstallerPath + args + " /silent";
                        string tempSpotlightxlUninstallCmdFilepath = Path.GetTempPath() + "sxlUninstall.bat";
                        // HandleCommandLine logs and swallows its own errors, so each later step
                        // runs even if this one failed; the registry check at the end is the only
                        // verdict.
                        HandleCommandLine(newUninstallCmd, tempSpotlightxlUninstallCmdFilepath);

                        // Clears the ClickOnce online application cache between uninstall and
                        // install through the CleanOnlineAppCache entry point of dfshim.dll.
                        string cleanupCmd = @"rundll32 %windir%\system32\dfshim.dll CleanOnlineAppCache";
                        string tempCleanupCmdFilepath = Path.GetTempPath() + "sxlCleanup.bat";
                        HandleCommandLine(cleanupCmd, tempCleanupCmdFilepath);

                        // Only the install step passes true, so the installer's confirmation is
                        // pressed automatically while the batch runs.
                        string installCmd = vstoInstallerPath + " /Install " + MyDownloadUri.ToString().Quotify();
                        string tempSpotlightxlInstallCmdFilepath = Path.GetTempPath() + "sxlInstall.bat";
                        HandleCommandLine(installCmd, tempSpotlightxlInstallCmdFilepath, true);

                        // Reads the registry again: an entry containing the new manifest confirms
                        // the switch, an entry that lacks it still returns true without a message,
                        // and no entry reports failure.
                        string newUninstallCmd1 = FindUninstallCommand(appNameWithoutExtension);
                        if (!string.IsNullOrEmpty(newUninstallCmd1) && newUninstallCmd1.Contains(publishedManifest))
                        {
                            Logger.Log($"AppUpdate:{appNameWithoutExtension} addin has been updated");
                            MessageBox.Show($"{appNameWithoutExtension} addin has been updated, please restart the application.");
                        }
                        else if (string.IsNullOrEmpty(newUninstallCmd1))
                        {
                            MessageBox.Show("There is some problem in updating. Please manually install/update the addin.");
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Maps the installed application name to its configured URL by exact, case-sensitive match
        /// on three names; any other name gives an empty string, which stops the switch.
        /// </summary>
        private static string getClickonceUrl(string appNameWithoutExtension, AddinReleaseConfig releaseConfig)
        {
            switch (appNameWithoutExtension)
            {
                case "SpotlightXL":
                    return releaseConfig.XlClickonceUrl;
                case "SpotlightPPT":
                    return releaseConfig.PptClickonceUrl;
                case "SpotlightWord":
                    return releaseConfig.WordClickonceUrl;
            }
            return string.Empty;
        }

        /// <summary>
        /// Starts the file directly rather than through a batch file, presses the installer's
        /// confirm button, then waits for exit. Start errors are shown to the user and skip the
        /// success log.
        /// </summary>
        private static void LaunchInstaller(string filePath)
        {
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = filePath;
                Logger.Log($"AppUpdate: Launching {startInfo.FileName}");
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                try
                {
                    Process process = System.Diagnostics.Process.Start(startInfo);
                    // Confirm the installer dialog so that waiting lasts until the add-in is installed.
                    HitInstallButton();
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return;
                }
                Logger.Log($"AppUpdate: Spotlight addin has been updated");
            }
            catch (DeploymentDownloadException dde)
            {
                MessageBox.Show("Cannot install the latest version of the application. \n\nPlease check your network connection, or try again later. Error: " + dde);
                return;
            }
        }

        /// <summary>
        /// Polls for a top-level window with the installer's title every 1.5 seconds, up to 60
        /// times, about 90 seconds in all. If none appears it returns without input; otherwise it
        /// brings the window forward, waits a second and sends Shift+Tab then Enter to whatever has
        /// focus.
        /// </summary>
        static void HitInstallButton()
        {
            IntPtr h = IntPtr.Zero;
            for (int n = 0; n < 60 && h == IntPtr.Zero; n++)
            {
                Thread.Sleep(1500);

                h = FindWindow(null, "Microsoft Office Customization Installer");
            }

            if (h != IntPtr.Zero)
            {
                SetForegroundWindow(h);
                Thread.Sleep(1000);
                // shift-tab takes focus to install button
                SendKeys.SendWait("+{TAB}");
                // Press it 
                SendKeys.SendWait("{ENTER}");
                // Important: to avoid race condition
                SendKeys.Flush();
            }
        }

        /// <summary>
        /// Scans per-user uninstall entries for one whose DisplayName equals appName exactly and
        /// returns its UninstallString, or null. The outer loop doesn't stop, so with several
        /// matches the last one enumerated wins. A SecurityException on one subkey is logged and
        /// that subkey skipped.
        /// </summary>
        private static string FindUninstallCommand(string appName)
        {
            string uninstallcmd = null;
            const string DisplayName = "DisplayName";
            const string UninstallCommand = "UninstallString";
            const string regKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

            using (RegistryKey mainKey = Registry.CurrentUser.OpenSubKey(regKeyPath))
            {
                foreach (string subKey in mainKey.GetSubKeyNames())
                {
                    try
                    {
                        using (RegistryKey subkeyValue = Registry.CurrentUser.OpenSubKey(regKeyPath + "\\" + subKey))
                        {
                            foreach (var key in subkeyValue.GetValueNames())
                            {
                                if (subkeyValue.GetValue(DisplayName)?.ToString() == appName)
                                {
                                    uninstallcmd = subkeyValue.GetValue(UninstallCommand)?.ToString();
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Security.SecurityException se)
                    {
                        Logger.Log("security exception: " + se.ToString(), LogLevel.Error);
                    }
                }
            }
            return uninstallcmd;
        }

        /// <summary>
        /// Writes commandString as the whole content of tempPathfile, replacing any earlier text,
        /// runs that file hidden, waits for it to exit, then deletes it. With bHitInstall the
        /// installer dialog is confirmed while the process runs, before WaitForExit. Errors are
        /// logged, not thrown, and the file may then be left behind.
        /// </summary>
        private static void HandleCommandLine(string commandString, string tempPathfile, bool bHitInstall = false)
        {
            Logger.Log("Command: " + commandString + "; FilePath: " + tempPathfile);
            try
            {
                if (!File.Exists(tempPathfile))
                {
                    using (FileStream fs = File.Create(tempPathfile))
                    {
                        fs.Close();
                    }
                }

                using (StreamWriter sw1 = new StreamWriter(tempPathfile))
                {
                    sw1.WriteLine(commandString);
                }

                Process OProcess = new Process();
                ProcessStartInfo StartInfo = new ProcessStartInfo();
                StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                StartInfo.FileName = tempPathfile;
                OProcess.StartInfo = StartInfo;
                OProcess.Start();
                if (bHitInstall)
                {
                    HitInstallButton();
                }
                OProcess.WaitForExit();

                File.Delete(tempPathfile);
            }
            catch (Exception ex)
            {
                Logger.Log("HandleCommandLine: " + ex.ToString(), LogLevel.Error);
            }
        }
    }
}
