using PrivacyCore;
using PrivacyCore.Models.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace PrivacyAppHelper.Helper
{
    ///<Summary>
    /// This class responsible for removing extensions through Windows Control Panel.
    ///</Summary>
    public class UninstallExtensions
    {
        /// <summary>
        /// Variable declaration.
        /// </summary>
        private string[] extID;

        private string resultExtensionRemoval;
        private string resultFolderCleanUp;
        private string ChromeExtensionID = string.Empty;
        private string OperaExtensionID = string.Empty;
        private string FirefoxExtensionID = string.Empty;

        /// <summary>
        /// Constructor to initialize variable.
        /// </summary>
        public UninstallExtensions()
        {
            try
            {
                // Product is read without a null check, so a missing core instance throws here and
                // is only logged by the catch at the end.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.Ucredit)
                {
                    // Without the UI flag no question is asked, resultFolderCleanUp stays null,
                    // and the else branch below keeps the data folder while clearing its
                    // subfolders.
                    if (Program.IsUIForUninstallExt == "true")
                    {
                        Generic.InitializeLocalizedString();

                        var buttons = new List<Button>
                        {
                            MyButton.Set(Generic.RemoveDataLocalized, 102, 30),
                            MyButton.Set(Generic.KeepDataLocalized, 102, 30)
                        };

                        var images = MyImage.Set(null, 60, 60);
                        resultFolderCleanUp = MyMessageBox.Show(Generic.FolderCleanupMessageLocalized, Generic.FolderCleanupTitle, buttons, images);
                    }

                    // The button text returned by the dialog is compared with the localized
                    // string, so both must come from the same InitializeLocalizedString call.
                    if (resultFolderCleanUp == Generic.RemoveDataLocalized)
                    {
                        string destinationFolderPath = PrivacyCore.PrivacyCore.Instance?.GetLocalAppProductFolderPath();
                        if (Directory.Exists(destinationFolderPath))
                        {
                            // Recursive delete removes the whole product folder; a locked file
                            // throws and stops the constructor, so Ipso steps never run in this
                            // branch anyway.
                            Directory.Delete(destinationFolderPath, true);
                        }
                    }
                    else
                    {
                        // Delete the required folders
                        string destinationFolderPath = PrivacyCore.PrivacyCore.Instance?.GetLocalAppProductFolderPath();
                        // Only Log, Support and the app-named Files folder are cleared; anything
                        // else in the product folder is kept.
                        if (Directory.Exists(destinationFolderPath))
                        {
                            if (Directory.Exists(destinationFolderPath + "\\Log"))
                            {
                                Directory.Delete(destinationFolderPath + "\\Log", true);
                            }

                            if (Directory.Exists(destinationFolderPath + "\\Support"))
                            {
                                Directory.Delete(destinationFolderPath + "\\Support", true);
                            }

                            if (Directory.Exists(destinationFolderPath + $"\\{Program.AppName.Value}Files"))
                            {
                                Directory.Delete(destinationFolderPath + $"\\{Program.AppName.Value}Files", true);
                            }
                        }
                    }
                }
                else if (PrivacyCore.PrivacyCore.Instance.Product == Products.Ipso)
                {
                    #region Extension Uninstallation

                    // Repeated browser arguments are joined with commas, e.g. "--chrome=a" and
                    // "--chrome=b" give "a,b"; the text after the last '=' is taken as the id.
                    foreach (string s in Program._param)
                    {
                        if (s.StartsWith("--chrome"))
                            ChromeExtensionID = string.IsNullOrEmpty(ChromeExtensionID) ? s.Split('=').LastOrDefault() : ChromeExtensionID + "," + s.Split('=').LastOrDefault();

                        if (s.StartsWith("--opera"))
                            OperaExtensionID = string.IsNullOrEmpty(OperaExtensionID) ? s.Split('=').LastOrDefault() : OperaExtensionID + "," + s.Split('=').LastOrDefault();

                        if (s.StartsWith("--firefox"))
                            FirefoxExtensionID = string.IsNullOrEmpty(FirefoxExtensionID) ? s.Split('=').LastOrDefault() : FirefoxExtensionID + "," + s.Split('=').LastOrDefault();
                    }

                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Info(Environment.NewLine + "ChromeExtensionID: " + ChromeExtensionID + ", OperaExtensionID:" + OperaExtensionID + ", FirefoxExtensionID:" + FirefoxExtensionID);

                    if (Program.IsUIForUninstallExt == "true")
                    {
                        var buttons = new List<Button>
                        {
                            MyButton.Set(Generic.YesExtensionsLocalized, 102, 30),
                            MyButton.Set(Generic.NoExtensionsLocalized, 102, 30)
                        };

                        var images = MyImage.Set(null, 60, 60);
                        resultExtensionRemoval = MyMessageBox.Show(Generic.RemoveExtensionMessageLocalized, Generic.RemoveExtensionTitle, buttons, images);
                    }

                    // With the UI flag "false" or empty, extensions are removed without asking;
                    // any other flag value without the prompt removes nothing.
                    if (resultExtensionRemoval == Generic.YesExtensionsLocalized || Program.IsUIForUninstallExt == "false" || Program.IsUIForUninstallExt == string.Empty)
                    {
                        if (!string.IsNullOrEmpty(ChromeExtensionID))
                        {
                            // The browser is shut down before its extensions are removed, one
                            // browser at a time.
                            PrivacyCore.PrivacyCore.Instance.BrowserHelper.ShutdownBrowserProcess("chrome.exe");
                            extID = ChromeExtensionID.Split(',');
                            foreach (string id in extID)
                            {
                                ExtensionHelper.ChromeRemoveExtension(id);
                            }
                        }
                        if (!string.IsNullOrEmpty(OperaExtensionID))
                        {
                            PrivacyCore.PrivacyCore.Instance.BrowserHelper.ShutdownBrowserProcess("opera.exe");
                            extID = OperaExtensionID.Split(',');
                            foreach (string id in extID)
                            {
                                ExtensionHelper.OperaRemoveExtension(id);
                            }
                        }
                        if (!string.IsNullOrEmpty(FirefoxExtensionID))
                        {
                            PrivacyCore.PrivacyCore.Instance.BrowserHelper.ShutdownBrowserProcess("firefox.exe");
                            extID = FirefoxExtensionID.Split(',');
                            foreach (string d in extID)
                            {
                                ExtensionHelper.FirefoxRemoveExtension(d);
                            }
                        }
                    }
                    #endregion Extension Uninstallation
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
