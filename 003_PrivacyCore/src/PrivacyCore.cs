/*
 * Holds one process-wide PrivacyCore, created lazily on first access to Instance, which owns a
 * shared instance of each helper and answers product configuration queries. InitializeProduct must
 * run first: it builds a Generic for the chosen product and passes it to each helper. Until then
 * every helper property is null and the Get methods throw on the null Generic. Other classes such
 * as APIHelper reach helpers through PrivacyCore.Instance and so depend on this setup.
 */
using Microsoft.Win32;
using NLog;
using PrivacyCore.DBHelper;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacyCore.Models.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrivacyCore
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3D0A48BF-354E-4287-96D3-548D45624536")]
    public class PrivacyCore
    {
        #region LAZY initialization
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once even under concurrent first
        /// access; the empty constructor means helpers exist only after InitializeProduct.
        /// </summary>
        private static readonly Lazy<PrivacyCore> lazy = new Lazy<PrivacyCore>(() => new PrivacyCore());
        public static PrivacyCore Instance { get { return lazy.Value; } }
        #endregion

        #region STATIC HELPERS
        public RegistryHelper RegistryHelper { get; private set; }
        public CommonHelper CommonHelper { get; private set; }
        public CommonDbHelper CommonDbHelper { get; private set; }
        public BrowserHelper BrowserHelper { get; private set; }
        public DomainCategory DomainCategory { get; private set; }
        public FilterHelper FilterHelper { get; private set; }
        public ProcessFileNameFinderClass ProcessFileNameFinder { get; private set; }

        public LogHelper LogHelper { get; private set; }

        public WhitelistHelper WhitelistHelper { get; private set; }
        public ConfigHelper ConfigHelper { get; private set; }
        public InterceptHelper InterceptHelper { get; private set; }
        public TrackingHelper TrackingHelper { get; private set; }
        public APIHelper APIHelper { get; private set; }

        public GoogleAnalyticsHelper GAHelper { get; private set; }
        public DigitalCertificateHelper DigitalCertificateHelper { get; private set; }

        public Products Product { get; private set; }

        #endregion

        /// <summary>
        /// Makes InitializeProduct run once; it is reset to false on failure so a later call
        /// retries and rebuilds every helper.
        /// </summary>
        private bool IsProductInitialized = false;
        private Generic Generic { get; set; }

        /// <summary>
        /// The public parameterless constructor also lets COM clients create the class, but such an
        /// object is separate from Instance and has no helpers.
        /// </summary>
        public PrivacyCore()
        {

        }

        /// <summary>
        /// COM clients cannot call static members, so this instance method gives them the shared
        /// singleton whichever object it is called on.
        /// </summary>
        public PrivacyCore GetInstance() => Instance;


        public void InitializeProduct(Products p)
        {
            try
            {
                if (!IsProductInitialized)
                {
                    // Set before any helper is built, so a repeated call while setup is running or
                    // after it succeeds does nothing.
                    IsProductInitialized = true;
                    this.Product = p;

                    // Built first because every helper below takes it, and the Get methods forward
                    // to it.
                    Generic = new Generic(p);

                    #region Initialize Helper Classes
                    // Helpers are created in sequence; if one constructor throws, those before it
                    // stay assigned and those after it remain null until a retry.
                    RegistryHelper = new RegistryHelper(Generic);
                    LogHelper = new LogHelper(Generic);
                    CommonHelper = new CommonHelper(Generic);
                    CommonDbHelper = new CommonDbHelper(Generic);
                    BrowserHelper = new BrowserHelper(Generic);
                    DomainCategory = new DomainCategory();
                    FilterHelper = new FilterHelper();
                    ProcessFileNameFinder = new ProcessFileNameFinderClass();
                    WhitelistHelper = new WhitelistHelper(Generic);
                    ConfigHelper = new ConfigHelper(Generic);
                    InterceptHelper = new InterceptHelper(Generic);
                    TrackingHelper = new TrackingHelper(Generic);
                    APIHelper = new APIHelper(Generic);
                    GAHelper = new GoogleAnalyticsHelper(Generic);
                    #endregion

                    #region._Actions_._
                    // Runs once WhitelistHelper exists; DigitalCertificateHelper is built after
                    // it, so a failure here leaves that helper null.
                    WhitelistHelper.CreateNewWhitelistFile();
                    DigitalCertificateHelper = new DigitalCertificateHelper(Generic);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // LogHelper may not exist yet if the failure came before it was built, in which
                // case the error goes unlogged.
                Instance?.LogHelper?.Logger?.Error(ex);
                IsProductInitialized = false;
            }
        }

        #region Get Data

        /// <summary>
        /// Each method below forwards straight to Generic with no checks or caching; several call a
        /// differently named Generic method, such as GetLocalAppProductFolderPath calling
        /// GetLocalAppFolderName and GetHKCURegistryKeyPath calling GetHKCUPath.
        /// </summary>
        public string GetMainApplicationName()
        {
            return Generic.GetMainAppName();
        }

        public string[] GetAllowedLicense()
        {
            return Generic.GetAllowedLicense();
        }

        public Dictionary<string, int> GetCategoryThreasholds()
        {
            return Generic.GetCategoryThreshold();
        }

        public bool LocalAppDataValid()
        {
            return Generic.LocalAppDataValid();
        }

        public string GetAppFolderName()
        {
            return Generic.GetAppFolderName();
        }

        public string[] GetHttpAllowedBrowsers()
        {
            return Generic.GetHttpAllowedBrowsers();
        }

        public string[] GetHttpsAllowedBrowsers()
        {
            return Generic.GetHttpsAllowedBrowsers();
        }
        public string GetEventWaitHandleName()
        {
            return Generic.GetEventwaithandleName();
        }
        public string GetEventWaitForNFClose()
        {
            return Generic.GetEventWaitForNFClose();
        }

        public int GetLanguageCode()
        {
            return Generic.GetLanguageCode();
        }
        public string GetLocalAppProductFolderPath()
        {
            return Generic.GetLocalAppFolderName();
        }
        public string GetDefaultCookieWhitelistPath()
        {
            return Generic.GetDefaultCookieWhitelistPath();
        }
        public string GetAppName()
        {
            return Generic.GetAppName();
        }

        public int GetFolderTotalSize(string folderpath, bool isFile)
        {
            return Generic.GetFolderTotalSize(folderpath, isFile);
        }
        public string GetProductName()
        {
            return Generic.GetProductName();
        }

        public RegistryKey GetHKLMAppRegistryKey()
        {
            return Generic.GetHKLMAppRegistryKey();
        }

        public RegistryKey GetHKCUAppRegistryKey()
        {
            return Generic.GetHKCUAppRegistryKey();
        }
        public string GetShortcutAppName()
        {
            return Generic.GetShortcutAppName();
        }
        public string GetAlphaProductCode()
        {
            return Generic.GetAlphaProductCode();
        }
        public string GetAlphaLicenseRelativePath()
        {
            return Generic.GetAlphaLicenseRelativePath();
        }
        public string GetAlphaRegistryPath()
        {
            return Generic.GetAlphaRegistryPath();
        }
        public string GetHKCURegistryKeyPath()
        {
            return Generic.GetHKCUPath();
        }
        public int CheckMachineLanguage()
        {
            return Generic.CheckMachineLanguage();
        }
        public string GetDBPath()
        {
            return Generic.GetDBPath();
        }
        public string GetErrorLogLocation()
        {
            return Generic.GetErrorLogLocation();
        }
        public int GetMonthCountToDeleteOldData()
        {
            return Generic.GetMonthCountToDeleteOldData();
        }

        public List<Models.Enum.Language> GetLanguages()
        {
            return Generic.GetLanguages();
        }

        public string GetFileNameForSystemStart()
        {
            return Generic.GetFileNameForSystemStart();
        }
        public string GetNetFilterAppName()
        {
            return Generic.GetNetFilterAppName();
        }
        public string GetFilterPath()
        {
            return Generic.GetFilterPath();
        }
        public int GetCookieSchedulerScore(string scheduler)
        {
            return Generic.GetCookieSchedulerScore(scheduler);
        }

        public bool IsToInstallVCPlus()
        {
            return Generic.IsToInstallVCPlus();
        }

        public bool IsExtensionRequiredForObfuscation(Browsers browser)
        {
            return Generic.IsExtensionRequiredForObfuscation(browser);
        }

        public string GetLocalAppDataPathWithAppName()
        {
            return Generic.GetLocalAppDataPath();
        }

        public string GetNativeMessagingKey(Browsers browsers)
        {
            return Generic.GetNativeMessagingKey(browsers);
        }
        #endregion


    }
}
