/*
 * Installs or removes the filter driver package and the browser native-messaging registrations,
 * and does all of this work inside the constructor. Each name in Program._param is stored in
 * batchDriverName and dispatched; when the list is empty, the names netfilter and
 * extensionnativebat are used. The netfilter name runs an install or uninstall executable,
 * possibly after asking for administrator credentials. The extensionnativebat name writes or
 * deletes registry keys for Chrome, Opera and Firefox. Program.Operation equal to "installdriver"
 * means install on both paths, and any other value means removal. The called methods catch and log
 * their own exceptions, so most failures do not end the loop over names.
 */
using Microsoft.Win32;
using static PrivacyCore.Models.Constants;
using System;
using System.IO;
using System.Linq;

#region Common
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
#endregion

namespace PrivacyAppHelper.Helper
{
    public class DriverHelper
    {
        #region Private Members

        /// <summary>
        /// Holds the name being processed. The constructor sets it for each entry and RunBatchFiles
        /// reads it, so it must be set before that call.
        /// </summary>
        private string batchDriverName = string.Empty;
        /// <summary>
        /// These fields are set by RunBatchFiles. filePath is the program that is started and
        /// argument is its command line. requiredFilePath is the file whose existence gates the
        /// start; on install it is the executable itself, even though cmd.exe is what runs.
        /// </summary>
        private string filePath = string.Empty;
        private string argument = string.Empty;
        private string requiredFilePath = string.Empty;

        #endregion
        
        /// <summary>
        /// Creating the object runs the install or removal for every requested name, in list order.
        /// </summary>
        public DriverHelper()
        {
            try
            {
                // With no parameters, both jobs run, driver first and then the native-messaging
                // keys. The names are added to the shared Program._param list, so later readers of
                // that list also see the two defaults.
                if (Program._param.Count == 0)
                {
                    Program._param.Add("netfilter");
                    Program._param.Add("extensionnativebat");
                }

                foreach (var driver in Program._param)
                {
                    // An entry such as "--param=NetFilter" yields "netfilter" from the text after
                    // the last '='. Any other entry is trimmed and lowercased as a whole, so
                    // "ExtensionNativeBat" also matches.
                    if (driver.StartsWith("--param"))
                    {
                        batchDriverName = driver.Trim().Split('=').LastOrDefault().ToLower();
                    }
                    else
                    {
                        batchDriverName = driver.Trim().ToLower();
                    }
                    // Only the exact name netfilter runs an executable. Every other name goes to
                    // CheckNativeMessagingRegistries, which ignores all names except
                    // extensionnativebat.
                    if (batchDriverName == "netfilter")
                    {
                        // Without administrator rights the user is asked for credentials, and the
                        // executable runs only if ValidateUser returns true. A refused prompt
                        // skips the step with no message.
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.IsUserAdministrator())
                        {
                            WindowsSecurityDialog dialog = new WindowsSecurityDialog();
                            dialog.CaptionText = "Enter your credentials";
                            dialog.MessageText = "These credentials will be used to install batch files";
                            if (dialog.ValidateUser())
                            {
                                RunBatchFiles();
                            }
                        }
                        else
                        {
                            RunBatchFiles();
                        }
                    }
                    else
                    {
                        CheckNativeMessagingRegistries(batchDriverName);
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        #region Private Method

        /// <summary>
        /// Builds the command for batchDriverName and hands it to CommonHelper.RunFile along with
        /// Generic.UserName and Generic.Password.
        /// </summary>
        private void RunBatchFiles()
        {
            try
            {
                if (!string.IsNullOrEmpty(batchDriverName))
                {
                    // An install runs the executable through "cmd.exe /c" with the quoted path,
                    // while an uninstall starts the executable directly with no arguments. Either
                    // way requiredFilePath holds the file that must exist.
                    if (Program.Operation == "installdriver")
                    {
                        requiredFilePath = GetBatchFilePath_ToInstallDriver(batchDriverName);
                        argument = "/c \"" + requiredFilePath + "\"";
                        filePath = "cmd.exe";
                    }
                    else
                    {
                        filePath = this.GetBatchFilePath_ToUninstallDriver(batchDriverName);
                        requiredFilePath = filePath;
                        argument = string.Empty;
                    }
                }

                // If the name was empty, requiredFilePath keeps its value from the previous call, or
                // stays empty, so this existence check decides whether anything runs.
                if (!File.Exists(requiredFilePath))
                {
                    return;
                }

                // For names other than netfilter the path helpers return empty strings, which the
                // existence check above already stops.
                if (!string.IsNullOrEmpty(filePath))
                {
                    // Because of the null-conditional calls, nothing runs and no error is raised
                    // when the core instance or its CommonHelper is missing.
                    PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(filePath, Generic.UserName, Generic.Password, argument);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
        
        /// <summary>
        /// Returns the installer path for netfilter, and an empty string for any other type or when
        /// building the path throws. On a 64-bit OS the path is InstallLocation read from HKLM with
        /// its quote characters removed, followed by \NetFilter\BatchFiles\Install + GetAppName() +
        /// SupportDrivers_x64.exe. A 32-bit OS gets the _x86 file name instead.
        /// </summary>
        private string GetBatchFilePath_ToInstallDriver(string drivertype)
        {
            string fileName = string.Empty;
            try
            {
                if (drivertype == "netfilter")
                {
                    fileName = string.Format(
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Replace("\"", "") +
                    "\\NetFilter\\BatchFiles\\{0}",
                    Environment.Is64BitOperatingSystem ? "Install" + PrivacyCore.PrivacyCore.Instance.GetAppName() + "SupportDrivers_x64.exe" : "Install" + PrivacyCore.PrivacyCore.Instance.GetAppName() + "SupportDrivers_x86.exe");
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return fileName;
        }

        /// <summary>
        /// Uses the same folder as the install path, but the file name is Uninstall +
        /// Program.AppName.Value + DriversAndFiles_x64.exe, or _x86.exe on a 32-bit OS. An empty
        /// string again means there is no file to run.
        /// </summary>
        private string GetBatchFilePath_ToUninstallDriver(string drivertype)
        {
            string fileName = string.Empty;
            try
            {
                if (drivertype == "netfilter")
                {
                    fileName = string.Format(
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").ToString().Replace("\"", "") +
                    "\\NetFilter\\BatchFiles\\{0}",
                    Environment.Is64BitOperatingSystem ? "Uninstall" + Program.AppName.Value + "DriversAndFiles_x64.exe" : "Uninstall" + Program.AppName.Value + "DriversAndFiles_x86.exe");
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return fileName;
        }

        /// <summary>
        /// Registers or removes the native-messaging host keys for Chrome, Opera and Firefox. Each
        /// browser's key name comes from GetNativeMessagingKey appended to that browser's registry
        /// path, and any drivertype other than extensionnativebat does nothing.
        /// </summary>
        private void CheckNativeMessagingRegistries(string drivertype)
        {
            try
            {
                string nativeMessagingFilePath = string.Empty;
                bool isOSX64 = Environment.Is64BitOperatingSystem ? true : false;
                if (drivertype == "extensionnativebat")
                {
                    if (Program.Operation == "installdriver")
                    {
                        // Install first writes the three HKLM keys in the 64-bit view (false).
                        // Then, on a 64-bit OS only, it writes the Wow64 paths through the
                        // process's default view. Each key points to the manifest path resolved
                        // for its browser.
                        nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.ChromeNativeMessagingFilePath, true);
                        UpdateNativeMessagingRegistry(RegistryPath.ChromeNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.GoogleChrome), nativeMessagingFilePath, false);

                        nativeMessagingFilePath = string.Empty;
                        nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.OperaNativeMessagingFilePath, true);
                        UpdateNativeMessagingRegistry(RegistryPath.OperaNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.Opera), nativeMessagingFilePath, false);

                        nativeMessagingFilePath = string.Empty;
                        nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.FFNativeMessagingFilePath, true);
                        UpdateNativeMessagingRegistry(RegistryPath.FirefoxNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.MozillaFirefox), nativeMessagingFilePath, false);

                        if (isOSX64)
                        {
                            nativeMessagingFilePath = string.Empty;
                            nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.ChromeNativeMessagingFilePath, true);
                            UpdateNativeMessagingRegistry(RegistryPath.ChromeNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.GoogleChrome), nativeMessagingFilePath, true);

                            nativeMessagingFilePath = string.Empty;
                            nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.OperaNativeMessagingFilePath, true);
                            UpdateNativeMessagingRegistry(RegistryPath.OperaNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.Opera), nativeMessagingFilePath, true);

                            nativeMessagingFilePath = string.Empty;
                            nativeMessagingFilePath = GetNativeMessagingFilePath(BrowserNativeMessagingLocations.FFNativeMessagingFilePath, true);
                            UpdateNativeMessagingRegistry(RegistryPath.FirefoxNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.MozillaFirefox), nativeMessagingFilePath, true);
                        }
                    }
                    else
                    {
                        // Removal clears the 64-bit view of HKLM, then the Wow64 paths in the
                        // default view on a 64-bit OS, then the same paths under HKCU. Absent keys
                        // are passed over, but any other exception ends the method at that step.
                        DeleteNativeMessagingKeysInRegistry(RegistryPath.ChromeNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.GoogleChrome));
                        DeleteNativeMessagingKeysInRegistry(RegistryPath.OperaNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.Opera));
                        DeleteNativeMessagingKeysInRegistry(RegistryPath.FirefoxNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.MozillaFirefox));

                        if (isOSX64)
                        {
                            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(RegistryPath.ChromeNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.GoogleChrome), false);
                            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(RegistryPath.OperaNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.Opera), false);
                            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(RegistryPath.FirefoxNativePathWow64 + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.MozillaFirefox), false);
                        }

                        // With throwOnMissing set to false an absent key is skipped, so the
                        // remaining HKCU deletions still run.
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(RegistryPath.ChromeNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.GoogleChrome), false);
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(RegistryPath.OperaNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.Opera), false);
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(RegistryPath.FirefoxNativePath + PrivacyCore.PrivacyCore.Instance.GetNativeMessagingKey(Browsers.MozillaFirefox), false);
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Picks the install folder when isInstallDir is true and the per-user app data folder
        /// otherwise, then joins it with the relative nativeFilePath. If that file is missing, it
        /// tries the Chrome manifest under app data, whichever browser was asked for. If that is
        /// missing too, the first joined path is returned anyway, so the registry still receives a
        /// path.
        /// </summary>
        private string GetNativeMessagingFilePath(string nativeFilePath, bool isInstallDir)
        {
            string installLocation = !isInstallDir ?
                PrivacyCore.PrivacyCore.Instance?.GetLocalAppDataPathWithAppName() :
                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim('"');

            string fullNativeFilePath = installLocation;
            try
            {
                // If joining throws, for example on a null location, the exception is logged and
                // the bare location is returned.
                fullNativeFilePath = Path.Combine(fullNativeFilePath, nativeFilePath);
                if (File.Exists(fullNativeFilePath))
                {
                    return fullNativeFilePath;
                }
                else
                {
                    string updatedNativeFilePath = Path.Combine(
                        PrivacyCore.PrivacyCore.Instance?.GetLocalAppDataPathWithAppName(),
                        BrowserNativeMessagingLocations.ChromeNativeMessagingFilePath);
                    if (File.Exists(updatedNativeFilePath))
                    {
                        return updatedNativeFilePath;
                    }
                    else
                    {
                        return fullNativeFilePath;
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return fullNativeFilePath;
        }

        /// <summary>
        /// True uses the process's default registry view, and false forces the 64-bit view.
        /// </summary>
        private void UpdateNativeMessagingRegistry(string registryPath, string value, bool useDefaultView = true)
        {
            // Only the key's default (unnamed) value is written, and only when it has none, so an
            // existing registration is kept. For example, a Chrome key that already points
            // elsewhere keeps its value.
            try
            {
                if (useDefaultView)
                {
                    // The key is opened writable first and created only when that returns null, so
                    // an existing key is reused.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath, true);
                    if (key == null)
                    {
                        key = Registry.LocalMachine.CreateSubKey(registryPath);
                    }
                    using (key)
                    {
                        if (key?.GetValue("") == null)
                        {
                            key?.SetValue("", value);
                        }
                        key.Close();
                    }
                }
                else
                {
                    // In the 64-bit view, CreateSubKey opens the key if it already exists, so this
                    // one call covers both the existing and the new case.
                    using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        using (var key = regKey.CreateSubKey(registryPath))
                        {
                            if (key?.GetValue("") == null)
                            {
                                key?.SetValue("", value);
                            }
                            key.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the key and all its subkeys from the 64-bit view of HKLM. A missing key is
        /// ignored.
        /// </summary>
        private void DeleteNativeMessagingKeysInRegistry(string registryPath)
        {
            try
            {
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    regKey.DeleteSubKeyTree(registryPath, false);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        #endregion
    }
}
