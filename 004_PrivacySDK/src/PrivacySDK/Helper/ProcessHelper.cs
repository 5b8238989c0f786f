/*
 * Controls a separate filter process and the app's start-at-boot setting. StartFilter launches the
 * filter executable whose path is stored in HKLM and keeps its id in static state shared by all
 * instances, so later calls can tell whether it still runs. StopFilter asks the filter to exit by
 * signalling a named event instead of ending the process. The boot setting writes a Run registry
 * value on Windows XP or Vista, and otherwise creates or deletes a scheduled task through
 * schtasks.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrivacySDK.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4818E701-30BD-4199-9931-10E5EF98C28D")]
    public class ProcessHelper
    {
        /// <summary>
        /// Read once, when the class is first used, so that StartFilter can also recognise a filter
        /// process it did not start.
        /// </summary>
        private static string FilterProcessName = PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName();

        /// <summary>
        /// Get / Set Filter Process id
        /// </summary>
        private static int FilterProcessID { get; set; }

        /// <summary>
        /// Start filter process
        /// </summary>
        /// <returns></returns>
        public bool StartFilter()
        {
            try
            {
                // Get path
                string processPath = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue(PrivacyCore.PrivacyCore.Instance.GetAppName() + "Filter").String();
                // Zero means this process has not launched a filter yet, so the path is validated
                // first. Once an id is stored, later calls take the else branch.
                if (FilterProcessID == 0)
                {
                    // The registry value may be quoted, so the quotes are trimmed before the
                    // rooted-path and file-exists checks.
                    processPath = string.IsNullOrEmpty(processPath) ? string.Empty : processPath.Trim('"');
                    if (string.IsNullOrEmpty(processPath) || !System.IO.Path.IsPathRooted(processPath) || !System.IO.File.Exists(processPath))
                    {
                        return false;
                    }
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = "--pn=" + PrivacyCore.PrivacyCore.Instance.Product.String() + " --test=false",
                        FileName = processPath
                    };
                    // Disposing releases only this Process object. The filter keeps running and
                    // its id is kept.
                    using (Process filter = Process.Start(startInfo))
                        FilterProcessID = filter.Id;
                    // Gives the new process half a second to start before the method returns true.
                    Thread.Sleep(500);
                }
                else
                {
                    // If enumerating processes throws, the filter is treated as not running and is
                    // started again.
                    bool isProcessAlive = false;
                    try
                    {
                        Process[] Procs = Process.GetProcesses();
                        // A filter counts as alive if either the stored id or the filter's process
                        // name is found, so one started elsewhere also prevents a second launch.
                        if (Procs.Any(pr => pr.Id == FilterProcessID) || Procs.Any(pr => pr.ProcessName == FilterProcessName))
                        {
                            isProcessAlive = true;
                        }
                    }
                    catch (Exception) { }

                    if (!isProcessAlive)
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Arguments = "--pn=" + PrivacyCore.PrivacyCore.Instance.Product.String() + " --test=false",
                            FileName = processPath
                        };
                        // Relaunches with the path read at the top. A failure to start falls into
                        // the catch and yields false.
                        using (Process filter = Process.Start(startInfo))
                            FilterProcessID = filter.Id;
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
            // Also true when the filter was already running.
            return true;
        }

        /// <summary>
        /// Stop filter process
        /// </summary>
        public bool StopFilter()
        {
            try
            {
                // Get path
                string processPath = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue(PrivacyCore.PrivacyCore.Instance.GetAppName() + "Filter").String();
                processPath = string.IsNullOrEmpty(processPath) ? string.Empty : processPath.Trim('"');
                // Returns false without signalling when the filter executable is not present at
                // the registry path.
                if (string.IsNullOrEmpty(processPath) || !System.IO.Path.IsPathRooted(processPath) || !System.IO.File.Exists(processPath))
                {
                    return false;
                }

                // Opens or creates the named event the filter waits on; setting it asks the filter
                // to close itself. With manual reset the event stays signalled while a handle to it
                // is open; this one is closed once set.
                using (var yourEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PrivacyCore.PrivacyCore.Instance.GetEventWaitForNFClose()))
                    yourEvent.Set();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
            return true;
        }

        #region Run app start at windows boot
        /// <summary>
        /// Turns start at boot on when isTrue is true and off when it is false. Errors are only
        /// logged, and the caller gets no result.
        /// </summary>
        public void ExecuteAppStartAtSystemBootSettingFunctionality(bool isTrue)
        {
            try
            {
                string machineConfiguration = string.Empty;
                // The machine configuration is looked up only for VelrarenAntiTrack. For other
                // products it stays empty, so the scheduled-task branch is taken.
                if (PrivacyCore.PrivacyCore.Instance.Product == PrivacyCore.Models.Enum.Products.VelrarenAntiTrack)
                {
                    machineConfiguration = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetMachineConfiguration();
                }

                if (machineConfiguration.IndexOf("Windows XP", StringComparison.InvariantCultureIgnoreCase) > -1 || machineConfiguration.IndexOf("Vista", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // The Wow6432Node Run key is tried first, with the native Run key used when it
                    // does not exist.
                    RegistryKey rkApp = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (rkApp == null)
                    {
                        rkApp = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    }

                    // Create path
                    if (PrivacyCore.PrivacyCore.Instance.Product == PrivacyCore.Models.Enum.Products.MIDALINAntiTrack)
                    {
                        // Turning the setting off writes a single space rather than deleting the
                        // value.
                        rkApp.SetValue("MIDALINAntiTrack", isTrue ? "\"" + PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation").String().Trim('"') + "\\MIDALINAntiTrackStart.lnk\"" : " ");
                    }
                    else if (PrivacyCore.PrivacyCore.Instance.Product == PrivacyCore.Models.Enum.Products.VelrarenAntiTrack)
                    {
                        rkApp.SetValue("VelrarenAntiTrackPremium", isTrue ? "\"" + PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation").String().Trim('"') + "\\VelrarenAntiTrackPremiumStart.lnk\"" : " ");
                    }
                    rkApp.Close();
                }
                else
                {
                    string appInstallLocation = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation").String();

                    // The task definition comes from an XML file in the install folder, and /f
                    // overwrites an existing task of the same name. /K keeps cmd open after
                    // schtasks runs, which is why the create path below ends the process itself.
                    string appStartingPath = $"/K schtasks /create /xml \"{appInstallLocation.Replace("\"", "")}\\{PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart()}.xml\" /TN \\Microsoft\\Windows\\{PrivacyCore.PrivacyCore.Instance?.GetAppFolderName()}\\{PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart()} /f";

                    // Command to delete the scheduled task
                    if (isTrue == false)
                    {
                        // /C closes cmd once schtasks finishes, so the delete path can wait for it
                        // to exit.
                        appStartingPath = $"/C schtasks /delete /TN \\Microsoft\\Windows\\{PrivacyCore.PrivacyCore.Instance?.GetAppFolderName()}\\{PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart()} /f";
                    }

                    Process process = new Process();
                    // The runas verb requests elevated rights for cmd.exe.
                    process.StartInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = "cmd.exe",
                        Verb = "runas",
                        Arguments = appStartingPath,
                    };
                    process.Start();

                    if (isTrue == false)
                    {
                        // Blocks until the delete command has finished.
                        process.WaitForExit();
                        process.Close();
                    }
                    else
                    {
                        // Waits half a second for schtasks to run, then kills the cmd process that
                        // /K left open.
                        Thread.Sleep(500);
                        process.Kill();
                        process.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
        #endregion
    }
}
