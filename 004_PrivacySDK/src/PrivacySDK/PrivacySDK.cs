using PrivacyCore.Models;
using PrivacySDK.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrivacySDK
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9C5E2F41-6B0D-4C7A-8E3B-1F2A7D64B5C9")]
    public class PrivacySDK
    {
        #region LAZY initialization
        private static readonly Lazy<PrivacySDK> lazy = new Lazy<PrivacySDK>(() => new PrivacySDK());
        public static PrivacySDK Instance { get { return lazy.Value; } }
        #endregion

        #region HELPERS
        private static List<BrowserDetails> browserDetails;

        /// <summary>
        /// Installed browsers; read from PrivacyCore's BrowserHelper until the app sets the list.
        /// </summary>
        public static List<BrowserDetails> BrowserDetails
        {
            get { return browserDetails ?? (browserDetails = PrivacyCore.PrivacyCore.Instance.BrowserHelper?.GetBrowsers(out _)) ?? new List<BrowserDetails>(); }
            set { browserDetails = value; }
        }

        private readonly Lazy<ProcessHelper> processHelper = new Lazy<ProcessHelper>(() => new ProcessHelper());

        public BrowserExtension BrowserExtensionHelper { get; } = new BrowserExtension();
        public BrowserCookieHelper BrowserCookieHelper { get; } = new BrowserCookieHelper();
        public ProcessHelper ProcessHelper { get { return processHelper.Value; } }
        #endregion

        public int? GetPrivacyScore(bool isElite)
        {
            return new Generic(PrivacyCore.PrivacyCore.Instance.Product).GetPrivacyScore(isElite);
        }
    }
}
