using CefSharp;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Linq;
using System.Web;
using System.Windows.Threading;

namespace antitrack_standalone_wpf.AppHelper
{
    /// <summary>
    /// In-product messages (IPM): the URL of an IPM element (234 = banner in the main page,
    /// 98 = protection offer), the windows that show IPM pages, and the timer that keeps the
    /// page's banner current.
    /// </summary>
    public class IPMHelper
    {
        #region Properties
        /* IPM content server */
        private const string IPMUrl = "https://ipm.service.example/element";
        /* IPM parameters the app keeps in HKCU: cookies cleared, cookies found, any cookie schedule, privacy score */
        private static readonly string[] AppParameters = { "p_atcd", "p_attcd", "p_atacc", "p_atps" };
        /* IPM parameters the licence code keeps in HKCU */
        private static readonly string[] LicenseParameters = { "p_atlst", "p_atlex", "p_atlt", "p_alp", "p_tos" };
        /* Size of the store window's page (the main window's smallest size less the 41 px header) */
        private const double StoreWidth = 1008, StoreHeight = 631;

        private readonly Index index;
        private DispatcherTimer ipmTimer;

        public string ProductTitle { get; set; }
        #endregion

        public IPMHelper(Index _index)
        {
            index = _index;
        }

        /// <summary>
        /// Gives the app's IPM parameters a starting value ("0") where none is stored yet.
        /// </summary>
        public void InitializeIPMRegistry()
        {
            try
            {
                foreach (var key in AppParameters)
                {
                    if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(key).String().NullOrWhitespace())
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(key, "0");
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(InitializeIPMRegistry));
            }
        }

        /// <summary>
        /// URL of an IPM element with the IPM parameters. Empty on error.
        /// </summary>
        public string GetCustomElemUrl(int elementId)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query["elem"] = elementId.String();
                foreach (var key in AppParameters.Concat(LicenseParameters))
                {
                    query[key] = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(key).String();
                }
                return IPMUrl + "?" + query;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(GetCustomElemUrl));
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens an IPM pop-up; it stays hidden until its page reports its size (window.onload).
        /// </summary>
        public void ShowIPMNotification(string url, int elementId)
        {
            try
            {
                index.CustDispatcher.Invoke(() => new IPMNotification(index, url, elementId).Show());
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(ShowIPMNotification));
            }
        }

        /// <summary>
        /// Starts the hourly timer that sends the page a fresh banner URL; after a resume the URL is
        /// sent at once.
        /// </summary>
        public void SyncIPMTimer(bool afterResume = false)
        {
            try
            {
                index.CustDispatcher.Invoke(() =>
                {
                    if (ipmTimer == null)
                    {
                        ipmTimer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
                        ipmTimer.Tick += (sender, e) => SendBannerUrl();
                        ipmTimer.Start();
                    }
                    if (afterResume)
                    {
                        SendBannerUrl();
                    }
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(SyncIPMTimer));
            }
        }

        private void SendBannerUrl()
        {
            index.RootBrowser?.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateIPM234Url', '" + GetCustomElemUrl(234) + "')");
        }

        /// <summary>
        /// Opens an IPM page (e.g. the store) in a modal window with a header.
        /// </summary>
        public void ShowModalWindow(string url)
        {
            try
            {
                index.CustDispatcher.BeginInvoke(new Action(() => new IPMNotificationHeader(index, url, StoreWidth, StoreHeight).ShowDialog()));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(ShowModalWindow));
            }
        }

        /// <summary>
        /// Opens an IPM page in a window with a header, in the middle of the screen.
        /// </summary>
        public void ShowModalLessWindow(string url, int width, int height)
        {
            try
            {
                index.CustDispatcher.BeginInvoke(new Action(() => new IPMNotificationHeader(index, url, width, height).Show()));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(ShowModalLessWindow));
            }
        }

        /// <summary>
        /// Brings the main window to the front (asked for by an IPM page).
        /// </summary>
        public void GetAppInForefront()
        {
            try
            {
                index.CustDispatcher.Invoke(index.ShowApplicationInFront);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(GetAppInForefront));
            }
        }
    }
}
