/*
 * Main window of the WPF app. It hosts a CefSharp browser page, exposes an AppNativeHost to that
 * page's script as "app", and pushes state changes back by running app.avEvents.emitEvent calls in
 * the page. The constructor reads install, version and activation data from the registry and
 * config, starts background tasks that block on named system events (close, bring to front,
 * command data, key activation), and runs a licence refresh chain before it builds the UI and the
 * browser. Licence state lives in static fields shared across threads: UpdateLicenseDetails
 * rewrites them, and other methods read License to decide whether protection, cookie scheduling or
 * upsell IPM content applies. The data, cookie, tracking-attempt and common timers are set up by
 * Initialize methods that the constructor doesn't call. The tray icon and its menu, routing of
 * command lines to screens, update-service callbacks, language dictionaries and an ordered
 * shutdown in CloseAntiTrack complete the window's work.
 */
using antitrack_standalone_wpf.AppHelper;
using antitrack_standalone_wpf.CefHelpers;
using antitrack_standalone_wpf.CefHelpers.NativeHost;
using antitrack_standalone_wpf.Models;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacyCore.Models.Helpers;
using PrivacySDK;
using PrivacySDK.Lic;
using PrivacySDK.Lic.Alpha;
using PrivacySDK.Models;
using PrivacySDK.Models.Helper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Constants = PrivacyCore.Models.Constants;
using WinForms = System.Windows.Forms;

namespace antitrack_standalone_wpf
{
    /// <summary>
    /// Interaction logic for Index.xaml
    /// </summary>
    public partial class Index : Window
    {
        #region Global Properties

        /* Dispatcher */
        public Dispatcher CustDispatcher = null;
        /* App Language Code */
        public static int AppLanguage = 1033;
        /* License */
        public static License License = License.Premium;
        /* License String */
        public static string LicenseString = License.String();
        /* RegistryValid */
        public static bool RegistryValid = true;
        /* LocalAppDataValid */
        public static bool LocalAppDataValid = true;
        /* LicenseServerInitialized */
        public static bool LicenseServerInitialized = true;
        /* OpenKeySrvInitialized Initialized */
        public static bool OpenKeySrvInitialized = true;
        /* LicenseDisabled */
        public static bool LicenseDisabled = false;
        /* App Version */
        public static string AppVersion = string.Empty;
        /* App GUID */
        public static string GUID = string.Empty;
        /* App Build Version */
        public static string BuildVersion = string.Empty;
        /* App Environment Type */
        public static string IsProduction = "1";

        /// <summary>
        /// Copied from LicenseHelper on each UpdateLicenseDetails run. The setter is private, so
        /// only this class changes it.
        /// </summary>
        public static bool HasSeenHowTo { get; private set; }

        /// <summary>
        /// Refreshed from LicenseHelper.ActivationKey by every UpdateLicenseDetails run. The
        /// constructor's registry and config lookup of the key writes to the registry, not to this
        /// property.
        /// </summary>
        public static string ActivationKey { get; set; }

        /* dataTimerUpdate */
        private DispatcherTimer dataTimerUpdate = new DispatcherTimer();
        /* lastTabReload */
        private static DateTime lastTabReload = DateTime.Now;
        /* ContextMenu */
        private WinForms.ContextMenuStrip appTrayMenu;
        /* ContextMenu Show Timer */
        private System.Timers.Timer showContextMenuTimer;
        /* Latest Version */
        public static string latestVersion = "";
        /* Latest Version Date */
        public static string latestVersionAt = "";
        /* dtProtection Timer */
        public DispatcherTimer dtProtectionTimer = new DispatcherTimer();
        /* DtProtectionTimer param */
        public static bool updateProtectionTimer = false;
        /* dtCookieSchedule Timer */
        public System.Timers.Timer dtClearCookieSchedulerIE;
        /// <summary>
        /// These cookie-clearing timers, together with the IE one just above, stay null until
        /// InitializeCookieScheduleTimer builds them. That is why UpdateFreeLimitedSettings stops
        /// them with null-conditional calls. They are System.Timers.Timer instances, so their
        /// Elapsed handlers run on thread-pool threads rather than on the UI thread.
        /// </summary>
        public System.Timers.Timer dtClearCookieSchedulerEdge;
        public System.Timers.Timer dtClearCookieSchedulerCH;
        public System.Timers.Timer dtClearCookieSchedulerFF;
        public System.Timers.Timer dtClearCookieSchedulerOpera;
        /* dtTrackingAttempt Timer */
        public DispatcherTimer dtTrackingAttempt;
        /* dtCommon Timer */
        public DispatcherTimer dtCommonTimer = new DispatcherTimer();
        /* App Native Host */
        private AppNativeHost appNativeHost;
        /* App double click event */
        private bool hasDoubleClicked = false;
        /* Destination Screen */
        public static string DestinationScreen = string.Empty;
        /* Check App Minimized */
        private static bool checkAppMinimizedSetting = true;
        /* Product Title */
        public static string ProductTitle;

        /// <summary>
        /// Set from LicenseHelper.TrialAvailable during UpdateLicenseDetails.
        /// </summary>
        public static bool FreeAvailable { get; private set; }

        /* Language Dictionary */
        public static ResourceDictionary languageDictionary;
        /* IPM Object */
        public AppHelper.IPMHelper ipmHelper;
        /* Days left before license expire*/
        public static int DaysLeft;
        public static string PrivacyScoreValue;
        /* Application launched state */
        private bool applicationLaunched;
        /* Drag region of the browser content */
        private Region region;
        /// <summary>
        /// Setting this to true clears DestinationScreen, so a destination that ViewMore stored
        /// before launch is dropped once launch is flagged. ViewMore and
        /// ShowWindowToForegroundEventWait read it to decide whether they may act on the page and
        /// the window straight away.
        /// </summary>
        public bool ApplicationLaunched
        {
            get
            {
                return applicationLaunched;
            }
            set
            {
                if (value)
                {
                    DestinationScreen = "";
                }

                applicationLaunched = value;
            }
        }
        /// <summary>
        /// Lowercase screen key. ScreenDataReload switches on it and ViewMore sends it in the
        /// redirectTo event. It starts on the dashboard.
        /// </summary>
        public string ScreenSelected = "dashboardscreen";
        /// <summary>
        /// Set in the constructor from IsProhibitedCountry. When it is true, the constructor skips
        /// the language dictionary, the event listeners, the registry reads and the licence task,
        /// but it still builds the window and the browser.
        /// </summary>
        public static bool IsToBlockApplication;
        public static bool AntiTrackDoNotAllowHTTPS;
        public static bool AntiTrackHTTPSDefaultOFF;

        /// <summary>
        /// Read from the MinimizedAtStart config value in AntiTrack_Loaded. A missing or
        /// unparseable value leaves it false.
        /// </summary>
        public static bool isMinimizedAtStart;

        /// <summary>
        /// Set by AppCheckForUpdates so that UpdateResultProc sends its no-update response in mode
        /// 1 only after the page has asked for a check.
        /// </summary>
        private bool CheckForUpdatesClicked = false;

        /// <summary>
        /// Event routing object. ListenLicenseChanged registers its handler on it, and it is passed
        /// to AlphaHelper.Initialize. ListenLicenseChanged does nothing while it is null.
        /// </summary>
        internal static lilNET.IEventRouting eRouting;
        /// <summary>
        /// Holds the continuation of the startup licence chain. It completes only after
        /// ListenLicenseChanged has run and, for a non-Premium licence, after the registry
        /// activation task has been started (not finished).
        /// </summary>
        internal static Task tskUpdateLicenseDetails;
        #endregion

        #region Initialization Functions

        /// <summary>
        /// Startup order matters here. Registry and config reads, the GUID, the prohibited-country
        /// check and the language dictionary come before InitializeComponent. The browser is
        /// created last, so appNativeHost exists before the page loads. The whole body sits in one
        /// try: an exception at any step is logged and every later step is skipped, which leaves
        /// the window partly built.
        /// </summary>
        public Index()
        {
            try
            {
                try
                {
                    // Subscribed in its own try, so a failure to hook power events is only a
                    // warning and startup carries on. Resume events drive SystemModeChanged.
                    Microsoft.Win32.SystemEvents.PowerModeChanged += SystemModeChanged;
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(warn);
                }
                // Binding to the window itself lets XAML bind to members of this class.
                // CustDispatcher keeps the UI dispatcher for background threads that call Invoke.
                DataContext = this;
                CustDispatcher = Dispatcher;
                AppHelper.AppHelper.UpdateShieldUrlCheck();
                // InstallerLanguage is an LCID read from HKLM. If it is missing or not numeric,
                // AppLanguage keeps its default of 1033. SetLanguageDictionary maps 1033 to the
                // English resource file through its default case.
                if (int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallerLanguage").String(), out var installerLanguage))
                {
                    AppLanguage = installerLanguage;
                }
                // Runs before GUID is read below, so a GUID generated on first run is the one
                // copied into the static field.
                SetATPFirstTimeStamp();
                IsToBlockApplication = IsProhibitedCountry();

                if (!IsToBlockApplication)
                {
                    // Loaded before InitializeComponent, so the merged string resources already
                    // exist when the XAML is parsed.
                    SetLanguageDictionary(AppLanguage);

                    // Create a waiting task for the close application event
                    Task.Factory.StartNew(CloseEventWait);

                    // Create a waiting task to show application in front from the show window to foreground event
                    Task.Factory.StartNew(ShowWindowToForegroundEventWait);

                    // Create a waiting task for command data sent to the application
                    Task.Factory.StartNew(MIDALINDataListener);

                    // Initialized context menu for the system tray.
                    InitializeContextMenuTimer();

                    AppVersion = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.AppVersion).String();
                    var productionvalue = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("IsProduction").String();
                    // An empty value or "1" means production. Any other stored value, such as "0"
                    // or "test", yields "0".
                    IsProduction = string.IsNullOrWhiteSpace(productionvalue) || productionvalue == "1" ? "1" : "0";
                    BuildVersion = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("DisplayVersion").String();
                    GUID = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.GUID).String();
                    // The activation key is looked up in HKCU first. If that is empty, the config
                    // value is used and copied into HKCU, unless it is blank or the literal text
                    // "null". Later reads then find it in the registry.
                    var activationkeyFromRegistry = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String();
                    if (string.IsNullOrWhiteSpace(activationkeyFromRegistry))
                    {
                        activationkeyFromRegistry = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.ActivationKey).String();
                        if (!string.IsNullOrWhiteSpace(activationkeyFromRegistry) && activationkeyFromRegistry != "null")
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, activationkeyFromRegistry);
                        }
                    }
                    // Old database records are purged on a background task, so startup doesn't
                    // wait for the purge.
                    Task.Factory.StartNew(PrivacyCore.PrivacyCore.Instance.CommonDbHelper.ClearOldRecords);

                    // Marked false at start. CloseAntiTrack sets it back to true, so the stored
                    // value is true only after a run has reached that shutdown method.
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.HasSuccessfulExit, "false");
                    // Fetch and update license details
                    tskUpdateLicenseDetails = Task.Factory.StartNew(() =>
                    {
                        PrivacySDK.Lic.LicenseHelper.RefreshAlphaIfActivatedBefore();
                        UpdateLicenseDetails(true, tryMigrate: true);
                        // Initialize Alpha Required
                        InitializeAlphaRequired();
                    }).ContinueWith(p =>
                    {
                        // Listen to license change event to update licensedetails
                        ListenLicenseChanged();
                        // Only a non-Premium licence looks for an activation key in the registry.
                        // A Premium start needs neither that step nor the activation listener.
                        if (License != License.Premium)
                        {
                            // Check for any available activation key in registry.
                            var processActivationKeyFromRegistry = Task.Factory.StartNew(() => AppHelper.AppHelper.ProcessActivationKeyFromRegistry()).ContinueWith(prev =>
                            {
                                // prev.Result is true when a registry key was processed. After the
                                // licence is re-read, the page is told only about a move to
                                // Premium from anything but Plus. In every other case, including
                                // when no key was processed, a listener waits for the next global
                                // activation signal.
                                if (prev.Result)
                                {
                                    var preLicense = License;
                                    UpdateLicenseDetails(false, tryMigrate: false);
                                    if (preLicense != License.Plus && License == License.Premium)
                                    {
                                        appNativeHost.commonNativeHost.UpdateGlobalFGChanges();
                                        CustDispatcher.Invoke(() =>
                                        {
                                            RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.licenseUpdated', '" + JsonConvert.SerializeObject(new { from = "licenseactivationfromregistry" }) + "')");
                                        });
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() => EventListnerForMIDALINActivation());
                                    }
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => EventListnerForMIDALINActivation());
                                }
                            });
                        }
                    });

                    // check product can be run (registry/localappdata permission)
                    RegistryValid = PrivacyCore.PrivacyCore.Instance.RegistryHelper.RegistryValid();
                    // RegistryValid, set just before, and LocalAppDataValid record whether the
                    // registry and local app data can be used. Both are written only here, after
                    // the licence chain has been started.
                    LocalAppDataValid = PrivacyCore.PrivacyCore.Instance.LocalAppDataValid();
                }

                // Launch arguments that ask for the taskbar, the tray or a destination start the
                // window hidden and fully transparent. They also turn off the minimize-at-start
                // handling in AntiTrack_Loaded. For example, "-action=systray" also removes the
                // taskbar button, while "-action=taskbar" keeps it.
                if (App.Args != null)
                {
                    if (App.Args.Any(a => a.LTString().Equals("-action=taskbar") || a.LTString().Equals("-action=systray") || a.LTString().Equals("-action=destination")))
                    {
                        // Minimizes the application when launch in taskbar or systray with hidden param
                        checkAppMinimizedSetting = false;
                        Visibility = Visibility.Hidden;
                        Opacity = 0;
                        if (App.Args.Any(a => a.LTString().Equals("-action=systray")))
                        {
                            ShowInTaskbar = false;
                        }
                    }
                }

                // InitializeComponent creates RootBrowser, so IPM setup and InitializeBrowser have
                // to follow it.
                InitializeComponent();
                // AntiTrack_Loaded and SystemModeChanged create another IPMHelper only if this
                // step never ran.
                ipmHelper = new AppHelper.IPMHelper(this);
                ipmHelper.InitializeIPMRegistry();
                ipmHelper.ProductTitle = PrivacySDK.Lic.LicenseHelper.ProductTitle;
                InitializeBrowser();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }



        /// <summary>
        /// Listening to a request with the given name.
        /// </summary>
        public void ListenLicenseChanged()
        {
            try
            {
                // The handler replies at once with empty result and error strings and refreshes
                // the licence on a separate task, so the sender isn't kept waiting for the
                // refresh. If building the reply throws, the exception message goes back in ret
                // and err is set to "exception".
                if (eRouting != null)
                {
                    lilNET.StringRequestHandler del =
                    delegate (string requestId, string par,
                                                out string ret, out string err, lilNET.IRoutingParameters routingParams)
                    {
                        try
                        {
                            Console.WriteLine("Received request " + requestId + " with parameters");
                            Console.WriteLine(par);
                            Task.Factory.StartNew(() =>
                            {
                                UpdateLicenseDetails();
                            });
                            ret = "";
                            err = "";
                        }
                        catch (Exception ex)
                        {
                            ret = ex.Message;
                            err = "exception";
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ListenLicenseChanged - StringRequestHandler");
                        }
                    };
                    eRouting.RegisterStringRequestHandler("app.antitrack.license_changed", del);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ListenLicenseChanged));
            }
        }

        /// <summary>
        /// Sets up the Alpha licence client on the app's event routing, so its requests
        /// (e.g. app.antitrack.license_changed) reach <see cref="ListenLicenseChanged"/>.
        /// </summary>
        public void InitializeAlphaRequired()
        {
            try
            {
                // A false return is only logged. Nothing retries, and the rest of the licence
                // chain goes on without the client.
                if (!AlphaHelper.Initialize(eRouting))
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn("Alpha licence client not initialized");
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(InitializeAlphaRequired));
            }
        }

        /// <summary>
        /// Refreshes the licence details after a page action.
        /// </summary>
        public void UpdateLicenseDetails(bool enableWait, bool isClosed)
        {
            // Both arguments are ignored, and the other overload runs with all its defaults. A
            // call with exactly two positional bools binds to this overload rather than to the one
            // with optional parameters, so UpdateLicenseDetails(true, true) sets neither
            // fromLaunch nor afterSleepResume.
            UpdateLicenseDetails();
        }

        /// <summary>
        /// Gets and saves the license details during initialization.
        /// </summary>
        public void UpdateLicenseDetails(bool fromLaunch = false, bool afterSleepResume = false, bool tryMigrate = false)
        {
            // Re-reads every licence-related static field from LicenseHelper and tells the page
            // only when something changed. Callers pass fromLaunch to silence page events before
            // the browser exists, afterSleepResume to force those events after a wake, and
            // tryMigrate to allow the key migration.
            try
            {
                // License changed param set by default to true for initial launch.
                bool licenseChanged = true;
                // The previous licence, days left and disabled flag are captured before anything
                // is re-read. Comparing them with the new values afterwards decides
                // licenseChanged.
                var previousLicense = License;
                var previousDaysLeft = DaysLeft;
                var previousLicenseDisabled = LicenseDisabled;

                /* License */
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.VelrarenAntiTrack)
                {
                    License = PrivacySDK.Lic.LicenseHelper.GetAntiTrackLicense();
                }
                else if (PrivacyCore.PrivacyCore.Instance.Product == Products.MIDALINAntiTrack)
                {
                    // For this product the migration below may follow the licence read.
                    License = PrivacySDK.Lic.LicenseHelper.GetAVGAntiTrackLicense();
                    // 25762 try migrate the key
                    if (tryMigrate && !AlphaHelper.AlphaMigrated)
                    {
                        // Migration runs only when it was asked for, hasn't been done yet, the
                        // licence is Premium or Free, and the stored key passes
                        // ElecKeyPatternMatch. If ActivateWalletKey succeeds with the stored
                        // correlation ID, the old key is kept as LegacyActivationKey in both the
                        // registry and the config, the migrated flag is set so this block is
                        // skipped from then on, and the licence is read again. A failed activation
                        // changes nothing, and the next call with tryMigrate tries again.
                        if (License == License.Premium || License == License.Free)
                        {
                            if (PrivacyCore.PrivacyCore.Instance.CommonHelper.ElecKeyPatternMatch(PrivacySDK.Lic.LicenseHelper.ActivationKey))
                            {
                                var actualKey = PrivacySDK.Lic.LicenseHelper.ActivationKey;
                                var corrId = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(AlphaConstants.at_corrId).String();
                                if (PrivacySDK.Lic.Alpha.AlphaHelper.ActivateWalletKey(PrivacySDK.Lic.LicenseHelper.ActivationKey, string.Empty, corrId, out _))
                                {
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LegacyActivationKey", actualKey);
                                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("LegacyActivationKey", actualKey);
                                    PrivacySDK.Lic.Alpha.AlphaHelper.UpdateAlphaMigratedFlag();
                                    License = PrivacySDK.Lic.LicenseHelper.GetAVGAntiTrackLicense();
                                }
                            }
                        }
                    }
                }

                // UpdateFreeLimitedSettings compares the stored LicenseType with the new licence,
                // so it must run before UpdateRegistryLicenseField rewrites that value.
                UpdateFreeLimitedSettings(License);
                UpdateRegistryLicenseField();

                LicenseDisabled = PrivacySDK.Lic.LicenseHelper.LicenseDisabled;
                ProductTitle = PrivacySDK.Lic.LicenseHelper.ProductTitle;

                LicenseString = License.String();

                /* DaysLeft */
                DaysLeft = PrivacySDK.Lic.LicenseHelper.DaysLeft;

                FreeAvailable = PrivacySDK.Lic.LicenseHelper.TrialAvailable;

                HasSeenHowTo = PrivacySDK.Lic.LicenseHelper.HasSeenHowTo;

                ActivationKey = PrivacySDK.Lic.LicenseHelper.ActivationKey;

                OpenKeySrvInitialized = PrivacySDK.Lic.LicenseHelper.OpenKeySrvInitialized;

                LicenseServerInitialized = PrivacySDK.Lic.LicenseHelper.LicenseInitialized;

                // Example: a move from Free with 0 days left to Premium with 365 days makes this
                // true. A refresh where the licence, days left and disabled flag are all unchanged
                // makes it false. The same result is copied into updateProtectionTimer.
                licenseChanged = previousLicense != License || previousDaysLeft != DaysLeft || previousLicenseDisabled != LicenseDisabled;
                updateProtectionTimer = licenseChanged;
                // Page events go out on a change or after a resume, but never from the launch
                // call. Invoke blocks this thread until the UI thread has queued the IPM element
                // 234 URL event and the licenseUpdated event on the browser.
                if (licenseChanged || afterSleepResume)
                {
                    if (!fromLaunch)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            var RootBrowser = this.RootBrowser; // Local variable so it doesn't get changed by multiple threads
                            RootBrowser?.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateIPM234Url', '" + ipmHelper.GetCustomElemUrl(234) + "')");
                            RootBrowser?.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.licenseUpdated', '" + JsonConvert.SerializeObject(new { from = "licensetimerupdate" }) + "')");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(UpdateLicenseDetails));
            }
        }

        /// <summary>
        /// Listens to the MIDALIN Activation key update event.
        /// </summary>
        private void EventListnerForMIDALINActivation()
        {
            try
            {
                // Opens the named auto-reset event and blocks this thread-pool thread, with no
                // timeout, until another process signals it.
                EventWaitHandle evGlobalActiveKeychanged = new EventWaitHandle(false, EventResetMode.AutoReset, "MIDALIN-GLOBAL_ActivationKeyUpdated");
                if (WaitHandle.WaitAny(new EventWaitHandle[] { evGlobalActiveKeychanged }) == 0)
                {
                    var oldLicense = License;
                    if (AppHelper.AppHelper.ProcessActivationKeyFromRegistry())
                    {
                        UpdateLicenseDetails(false, false, false);
                    }
                    // The protection refresh is flagged and the page is told only when the licence
                    // moves into Premium from one that was neither Plus nor Premium.
                    if (oldLicense != License.Plus && oldLicense != License.Premium && License == License.Premium)
                    {
                        // update protection timer param, for protection refresh sync
                        updateProtectionTimer = true;
                        appNativeHost.commonNativeHost.UpdateGlobalFGChanges();
                        CustDispatcher.Invoke(() =>
                        {
                            RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.licenseUpdated', '" + JsonConvert.SerializeObject(new { from = "licenseactivationfromregistry" }) + "')");
                        });
                    }
                    // The listener starts itself again on a new task only while the licence is
                    // still not Premium. Once the licence is Premium, this listener is not started
                    // again.
                    if (License != License.Premium)
                    {
                        Task.Factory.StartNew(new Action(EventListnerForMIDALINActivation));
                        evGlobalActiveKeychanged.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(EventListnerForMIDALINActivation));
            }
        }

        /// <summary>
        /// Show tracking attempt toaster
        /// </summary>
        /// <param name="_blocked"></param>
        /// <param name="_count"></param>
        internal void ShowTrackingAttemptToaster(bool _blocked, int _count)
        {
            try
            {
                // Invoke creates and shows the notification on the UI thread and blocks the caller
                // until that is done. The JSON payload carries the blocked flag, the count and the
                // current LCID.
                CustDispatcher.Invoke(() =>
                {
                    AppNotification TrackingAttemptNotification = new AppNotification(this, NotificationType.TrackingAttempt, JsonConvert.SerializeObject(new
                    {
                        blocked = _blocked,
                        count = _count,
                        lang = AppLanguage
                    }));
                    TrackingAttemptNotification.Show();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ShowTrackingAttemptToaster));
            }
        }

        /// <summary>
        /// Show fingerprint changed toaster
        /// </summary>
        internal void ShowFingerprintChangedToaster(bool _changed)
        {
            try
            {
                // Same pattern as the tracking-attempt toaster, with the Fingerprint notification
                // type and only the changed flag and the language in its payload.
                CustDispatcher.Invoke(() =>
                {
                    AppNotification TrackingAttemptNotification = new AppNotification(this, NotificationType.Fingerprint, JsonConvert.SerializeObject(new
                    {
                        changed = _changed,
                        lang = AppLanguage
                    }));
                    TrackingAttemptNotification.Show();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ShowFingerprintChangedToaster));
            }
        }

        /// <summary>
        /// Show cookie schedule updated toaster
        /// </summary>
        internal void ShowCookieScheduleToaster(string _browser)
        {
            try
            {
                // Called by the cookie timers when the target browser is running and its cookies
                // were therefore not cleared. The payload names the browser as the enum's ToString
                // text.
                CustDispatcher.Invoke(() =>
                {
                    AppNotification CookieCleaning = new AppNotification(this, NotificationType.CookieCleaning, JsonConvert.SerializeObject(new
                    {
                        browser = _browser,
                        lang = AppLanguage
                    }));
                    CookieCleaning.Show();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ShowCookieScheduleToaster));
            }
        }

        /// <summary>
        /// Show toaster for fingerprint and tracking attempt
        /// Type - F - Fingerprint or Tracking
        /// Type cannot be empty.
        /// </summary>
        internal void ShowToaster(bool _showClose, string _type, string _titleKey, string _subtitleKey, string _pCaptionKey, string _sCaptionKey, string _lCaptionKey, string _pOperation, string _sOperation, string _lOperation)
        {
            try
            {
                // All ten arguments pass unchanged into the JSON payload under short lowercase
                // keys, and the notification is shown synchronously on the UI thread.
                CustDispatcher.Invoke(() =>
                {
                    AppNotification ToasterNotifications = new AppNotification(this, NotificationType.Toaster, JsonConvert.SerializeObject(new
                    {
                        showclose = _showClose,
                        type = _type,
                        titlekey = _titleKey,
                        subtitlekey = _subtitleKey,
                        pcaptionkey = _pCaptionKey,
                        scaptionkey = _sCaptionKey,
                        lcaptionkey = _lCaptionKey,
                        pocaction = _pOperation,
                        socaction = _sOperation,
                        locaction = _lOperation
                    }));
                    ToasterNotifications.Show();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Initialize data timer
        /// </summary>
        public void InitializeDataTimer()
        {
            try
            {
                // Set the timer to 30 seconds and on tick, check for any new data available.
                dataTimerUpdate.Interval = TimeSpan.FromSeconds(30);
                // The Tick handler runs on the UI thread and calls ScreenDataReload(true). That
                // method skips the reload if the last one was less than five seconds ago.
                dataTimerUpdate.Tick += DataTimerUpdate_Tick;
                dataTimerUpdate.Start();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Initialize Browser and create an object for application native host
        /// </summary>
        private void InitializeBrowser()
        {
            try
            {
                // With CamelCaseJavascriptNames false, the page sees the .NET member names exactly
                // as written. Each call from script into AppNativeHost is routed through
                // CefMethodInterceptorLogger.
                BindingOptions bindingOptions = new BindingOptions
                {
                    Binder = BindingOptions.DefaultBinder.Binder,
                    CamelCaseJavascriptNames = false,
                    MethodInterceptor = new CefMethodInterceptorLogger()
                };
                appNativeHost = new AppNativeHost(this);
                // The object is registered as "app" before anything loads, so it is already bound
                // when the page starts running.
                RootBrowser.RegisterAsyncJsObject("app", appNativeHost, bindingOptions);
                // The page is loaded only once the browser reports that it is initialised.
                RootBrowser.IsBrowserInitializedChanged += (sender, args) =>
                {
                    if (RootBrowser.IsBrowserInitialized)
                    {
                        RootBrowser.Load("https://local.app.example/MainWindow.html?module=MainLayout&view=default");
                    }
                };
                CefSharpSettings.WcfEnabled = true;
                RootBrowser.MenuHandler = new CefCustomMenuHandler();
                RootBrowser.LifeSpanHandler = new CefLifeSpanHandler();
                // Drag regions reported by the page go to OnCefDragHandlerRegionsChanged, which
                // turns them into areas that drag the window.
                var dragHandler = new CefDragHandler();
                dragHandler.RegionsChanged += OnCefDragHandlerRegionsChanged;
                RootBrowser.DragHandler = dragHandler;
                RootBrowser.LoadingStateChanged += Browser_LoadingStateChanged;
                RootBrowser.LoadError += Browser_LoadError;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Gets existing timer configuration and asssigns event clear cookcherk
        /// </summary>
        public void InitializeCookieScheduleTimer()
        {
            try
            {
                // Each browser gets its own timer with its own Elapsed handler. The timers are
                // created stopped, and SetSchedulingTimer decides from the stored hour value
                // whether to start each one.
                dtClearCookieSchedulerCH = new System.Timers.Timer();
                dtClearCookieSchedulerCH.Elapsed += ClearCookiesCH;

                dtClearCookieSchedulerFF = new System.Timers.Timer();
                dtClearCookieSchedulerFF.Elapsed += ClearCookiesFF;

                dtClearCookieSchedulerIE = new System.Timers.Timer();
                dtClearCookieSchedulerIE.Elapsed += ClearCookiesIE;

                dtClearCookieSchedulerEdge = new System.Timers.Timer();
                dtClearCookieSchedulerEdge.Elapsed += ClearCookiesEdge;

                dtClearCookieSchedulerOpera = new System.Timers.Timer();
                dtClearCookieSchedulerOpera.Elapsed += ClearCookiesOpera;

                // Convert.ToInt32 turns a null config value into 0, which leaves that timer
                // stopped. A non-numeric value throws, and the catch below then leaves every
                // browser after it unscheduled.
                SetSchedulingTimer(Browsers.GoogleChrome, dtClearCookieSchedulerCH, Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalCH)));
                SetSchedulingTimer(Browsers.MozillaFirefox, dtClearCookieSchedulerFF, Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalFF)));
                SetSchedulingTimer(Browsers.MicrosoftEdge, dtClearCookieSchedulerEdge, Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalEdge)));
                SetSchedulingTimer(Browsers.InternetExplorer, dtClearCookieSchedulerIE, Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalIE)));
                SetSchedulingTimer(Browsers.Opera, dtClearCookieSchedulerOpera, Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalOpera)));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Initialize the tracking attempt timer with value selected by user 
        /// and assign click event.
        /// </summary>
        public void InitializeTrackingAttemptTimer()
        {
            try
            {
                dtTrackingAttempt = new DispatcherTimer();
                dtTrackingAttempt.Tick += dtTrackingAttempt_Tick;
                // If the stored value doesn't parse, freq holds the enum's default value.
                // TrackingAttemptFrequencyChanged stops the timer for anything other than the
                // three hour-based choices.
                Enum.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.TrackingAttemptInterval), out TrackingAttemptFrequency freq);
                TrackingAttemptFrequencyChanged(freq);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "StartTrackingAttemptTimer");
            }
        }

        /// <summary>
        /// Initialize the context menu timer and assigns an event in 500 milliseconds
        /// </summary>
        private void InitializeContextMenuTimer()
        {
            try
            {
                // A one-shot 500 ms delay after a left click. It gives a double-click time to set
                // hasDoubleClicked, so that ShowContextMenuTimer_Elapsed can skip the menu.
                showContextMenuTimer = new System.Timers.Timer(500)
                {
                    Enabled = false
                };
                showContextMenuTimer.Elapsed += ShowContextMenuTimer_Elapsed;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Starts the periodic licence check and resets the tracking-attempt count once at start.
        /// Each tick then repeats both.
        /// </summary>
        public void InitializeCommonTimer()
        {
            try
            {
                // A LicCheckTimer debug value between 300 and 3600 seconds, inclusive, replaces
                // the 12-hour interval. For example, "600" gives ten minutes, while "100" or "abc"
                // falls back to 12 hours.
                int debugValue;
                // Update License for every 12 hours
                if (int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("LicCheckTimer").LTString(), out debugValue) && (debugValue >= 300 && debugValue <= 3600))
                {
                    dtCommonTimer.Interval = TimeSpan.FromSeconds(debugValue);
                }
                else
                {
                    dtCommonTimer.Interval = TimeSpan.FromHours(12);
                }

                dtCommonTimer.Tick += DtCommonTimer_Tick;
                dtCommonTimer.Start();
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.ResetTrackingAttempt();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Get the current mouse position,
        /// Check if the position is within a region
        /// Cancel the even access if the position is not within a region
        /// </summary>
        /// <param name="region"></param>
        private void OnCefDragHandlerRegionsChanged(Region region)
        {
            try
            {
                // Only the first non-null region hooks the mouse handler, so the handler is never
                // attached twice. Later regions replace the stored one, and a null region leaves
                // the previous one in place.
                if (region != null)
                {
                    if (this.region == null)
                    {
                        RootBrowser.PreviewMouseLeftButtonDown += OnCefBrowserMouseLeftButtonDown;
                    }
                    this.region = region;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Check mouse positiion and move window to front.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCefBrowserMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The click position is taken relative to the browser control. A press inside the
                // stored region starts a window drag and marks the event handled, so the page
                // doesn't also receive the click.
                System.Windows.Point point = e.GetPosition(RootBrowser);
                if (region.IsVisible((float)point.X, (float)point.Y))
                {
                    Window.GetWindow(this).DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Show browser once load is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            try
            {
                // Runs each time a load finishes, reloads included. A background task waits one
                // second, and then the browser is made visible through the dispatcher, because
                // CefSharp raises this event off the UI thread.
                if (e.IsLoading == false)
                {
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1000);
                    }).ContinueWith(prev =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.RootBrowser.Visibility = Visibility.Visible;
                        }));
                    });
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
        }

        /// <summary>
        /// Listen to system power mode change and update license data as per the request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            try
            {
                // Only a resume is handled. After five seconds the licence is re-read with
                // afterSleepResume true, so the page receives its licence events even if nothing
                // changed. The IPM timer is then resynced, and the helper is created first if
                // startup never made it.
                if (e.Mode == Microsoft.Win32.PowerModes.Resume)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Delay 5 sec
                        Thread.Sleep(5000);
                        UpdateLicenseDetails(false, true, true);
                        if (ipmHelper == null)
                        {
                            ipmHelper = new AppHelper.IPMHelper(this);
                        }
                        ipmHelper.SyncIPMTimer(true);
                    });
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(SystemModeChanged));
            }
        }

        /// <summary>
        /// Initializer tray icon for Application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AntiTrack_Initialized(object sender, EventArgs e)
        {
            try
            {
                // Builds the tray icon and its menu. Other code relies on the menu's item order:
                // index 0 opens, 1 hides, 2 is the separator and 3 quits.
                // SetXAMLLocalizationsOnLanguageChange and TrayIcon_MouseUp address the items by
                // those indexes.
                App.TrayIcon = new WinForms.NotifyIcon();
                // Override the tool tip text with application namme
                // Current implementation in .net won't allow to set tooltip more than 64 characters - see: https://github.com/dotnet/winforms/blob/master/src/System.Windows.Forms/src/System/Windows/Forms/NotifyIcon.cs#L657

                try
                {
                    //Use reflection to set the "text" field directly,.net

                    Type t = typeof(WinForms.NotifyIcon);
                    // Writing NotifyIcon's private text field skips the length limit of the public
                    // Text setter. If the icon has already been added to the shell, the private
                    // UpdateIcon(true) is invoked so the new text appears. Any failure in this
                    // block, including the icon load, is only a warning.
                    BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
                    t.GetField("text", hidden).SetValue(App.TrayIcon, languageDictionary["DoubleClickToOpenEllaLioRightClickForMenu"].String());
                    if ((bool)t.GetField("added", hidden).GetValue(App.TrayIcon))
                    {
                        t.GetMethod("UpdateIcon", hidden).Invoke(App.TrayIcon, new object[] { true });
                    }

                    // The icon path is relative, so it resolves against the process's current
                    // directory.
                    App.TrayIcon.Icon = new System.Drawing.Icon("AppIco\\midalin.ico");
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Warn(warn);
                }

                App.TrayIcon.MouseUp += TrayIcon_MouseUp;
                App.TrayIcon.MouseDoubleClick += TrayIcon_MouseDoubleClick;

                /* Context Menu */
                appTrayMenu = new WinForms.ContextMenuStrip
                {
                    Renderer = new WinForms.CustomToolStripRenderer(new WinForms.CustomToolStripColorTable())
                    {
                        VerticalPadding = 6
                    }
                };

                // ItemClicked tells items apart by their Tag strings, so the Tag values set below
                // must match those tested in ContextMenuStrip_ItemClicked.
                appTrayMenu.ItemClicked += ContextMenuStrip_ItemClicked;

                appTrayMenu.Items.Add(new WinForms.ToolStripMenuItem(languageDictionary["OpenEllaLio"].String())
                {
                    Tag = "OpenAntiTrack",
                    ForeColor = System.Drawing.Color.White,
                    Padding = new WinForms.Padding(6),
                    ToolTipText = languageDictionary["OpenEllaLio"].String()
                });
                appTrayMenu.Items.Add(new WinForms.ToolStripMenuItem(languageDictionary["HideEllaLio"].String())
                {
                    Tag = "HideAntiTrack",
                    ForeColor = System.Drawing.Color.White,
                    Padding = new WinForms.Padding(6),
                    ToolTipText = languageDictionary["HideEllaLio"].String()
                });
                appTrayMenu.Items.Add(new WinForms.ToolStripSeparator());
                appTrayMenu.Items.Add(new WinForms.ToolStripMenuItem(languageDictionary["QuitEllaLio"].String())
                {
                    Tag = "QuitAntiTrack",
                    ForeColor = System.Drawing.Color.White,
                    Padding = new WinForms.Padding(6),
                    ToolTipText = languageDictionary["QuitEllaLio"].String()
                });

                App.TrayIcon.ContextMenuStrip = appTrayMenu;

                App.TrayIcon.Visible = true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(AntiTrack_Initialized));
            }
        }

        /// <summary>
        /// Initializer mhtml or html app content
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AntiTrack_Loaded(object sender, RoutedEventArgs e)
        {
            // If the constructor failed before creating the IPM helper, it is created here before
            // the IPM timer is synced.
            try
            {
                // Initialize IPM once application is loaded and timer is null.
                if (ipmHelper == null)
                {
                    ipmHelper = new AppHelper.IPMHelper(this);
                }
                ipmHelper.SyncIPMTimer();

                if (App.Args != null)
                {
                    // Launch arguments are applied first, on this thread. The command arguments
                    // then run on a background task, and the window changes they make go through
                    // the dispatcher.
                    ExecuteLaunchCommandArguments(App.Args.ToArray());
                    Task.Factory.StartNew(() =>
                    {
                        ExecuteCommandArguments(App.Args.ToArray());
                    });
                }

                bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.MinimizedAtStart), out isMinimizedAtStart);
                // The saved minimize-at-start setting, or App.ShouldBeMinimized, minimizes the
                // window without a taskbar button, unless a hidden-launch argument has already
                // cleared checkAppMinimizedSetting in the constructor. The early return keeps the
                // window from being made visible below.
                if (isMinimizedAtStart || App.ShouldBeMinimized)
                {
                    if (checkAppMinimizedSetting)
                    {
                        // Dot not change the sequence, Window state should be set before ShowInTaskBar.
                        // Otherwise TabName will be blanked out.
                        WindowState = WindowState.Minimized;
                        ShowInTaskbar = false;
                        return;
                    }
                }

                // Visibility property used for hide app at launch,
                // making opacity less for minimized launches creates issue in before state for browsers app.
                Visibility = Visibility.Visible;
                Opacity = 100;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(AntiTrack_Loaded));
            }
        }

        /// <summary>
        /// Close antirack.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AntiTrack_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Wait for a event to close the app from menu
        /// </summary>
        private void CloseEventWait()
        {
            try
            {
                // Waits without a timeout for the named close event, and a signal queues
                // CloseAntiTrack on the UI thread. The wait is not started again, because that
                // call ends the process.
                EventWaitHandle evGlobalClosePal = new EventWaitHandle(false, EventResetMode.AutoReset, "MIDALIN-GLOBAL_CloseApplication");
                if (WaitHandle.WaitAny(new EventWaitHandle[] { evGlobalClosePal }) == 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CloseAntiTrack();
                    }));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(CloseEventWait));
            }
        }

        /// <summary>
        /// Wait for a event to show window to the foreground.
        /// </summary>
        private void ShowWindowToForegroundEventWait()
        {
            try
            {
                // On each signal the window is raised only if ApplicationLaunched is true, so a
                // signal that arrives before launch is used up and ignored. A fresh task is then
                // started to wait again, and this handle is disposed.
                EventWaitHandle evGlobalSetForeground = new EventWaitHandle(false, EventResetMode.AutoReset, "AT-GLOBAL_SetForeground");
                if (WaitHandle.WaitAny(new EventWaitHandle[] { evGlobalSetForeground }) == 0)
                {
                    if (ApplicationLaunched)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowApplicationInFront();
                        }));
                    }
                    Task.Factory.StartNew(new Action(ShowWindowToForegroundEventWait));
                    evGlobalSetForeground.Dispose();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ShowWindowToForegroundEventWait));
            }
        }

        /// <summary>
        /// Wait for command data, which requires to open a specific page
        /// from desktop or taskbar
        /// </summary>
        private void MIDALINDataListener()
        {
            try
            {
                // The signal carries no data. The command line is read from the CommandArgs config
                // value and split on spaces, so "-action=destination -destination=settings"
                // becomes two tokens for ExecuteCommandArguments. Empty values are ignored, and
                // the listener restarts itself on a new task in either case.
                EventWaitHandle evGlobalATAVGData = new EventWaitHandle(false, EventResetMode.AutoReset, "ATP-GLOBAL_VelrarenAntiTrackDataListener");
                if (WaitHandle.WaitAny(new EventWaitHandle[] { evGlobalATAVGData }) == 0)
                {
                    var raw = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.CommandArgs);
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        var rawAction = raw.Split(' ');
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ExecuteCommandArguments(rawAction);
                        }));
                    }
                    Task.Factory.StartNew(new Action(MIDALINDataListener));
                    evGlobalATAVGData.Dispose();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "VelrarenDataListener");
            }
        }

        /// <summary>
        /// Check if application has to be updated
        /// </summary>
        public void InitializeCheckForUpdates()
        {
            try
            {
                // Opens the update service on the UI thread with UpdateResultProc as its callback.
                // If LicenseHelper.Uc is null, nothing happens.
                Dispatcher.Invoke(() =>
                {
                    // Open the update service
                    PrivacySDK.Lic.LicenseHelper.Uc?.OpenUpdateSrv(UpdateResultProc);
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(InitializeCheckForUpdates));
            }
        }

        /// <summary>
        /// Installs update when a available after download complete
        /// </summary>
        public void InstallUpdatesAvailable()
        {
            try
            {
                // Sends action 3 to the update client, then blocks the calling thread for half a
                // second before closing the app on the UI thread.
                PrivacySDK.Lic.LicenseHelper.Uc?.SetAction(3);
                /* Delay 0.5 sec, to complete install initiation. */
                Thread.Sleep(500);
                this.Dispatcher.Invoke(() =>
                {
                    CloseAntiTrack();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(InstallUpdatesAvailable));
            }
        }

        /// <summary>
        /// Check for application update
        /// </summary>
        public void AppCheckForUpdates()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    // Open the update service
                    PrivacySDK.Lic.LicenseHelper.Uc?.OpenUpdateSrv(UpdateResultProc);
                    // The flag is set after the service has been opened, and it affects only the
                    // mode 1 branch of UpdateResultProc.
                    CheckForUpdatesClicked = true;
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(AppCheckForUpdates));
            }
        }

        /// <summary>
        /// Update latest version details
        /// </summary>
        private void UpdateLatestVersionDetails()
        {
            try
            {
                // The release date is read only when a version string came back. Both version
                // strings go through System.Version, so a missing or malformed one throws. The
                // outer catch only logs, leaving both fields as they were read.
                latestVersion = PrivacySDK.Lic.LicenseHelper.Uc?.VersionStr;
                latestVersionAt = latestVersion.NullOrWhitespace() ? string.Empty : PrivacySDK.Lic.LicenseHelper.Uc?.ReleaseDateStr;
                var current = new Version(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion").String());
                var latest = new Version(latestVersion);
                // An installed version equal to or newer than the offered one clears
                // latestVersion. For example, 2.1.0 installed against 2.0.5 offered means there is
                // nothing newer.
                if (current.CompareTo(latest) >= 0)
                {
                    latestVersion = string.Empty;
                }

                // With a newer version and a date, the date is parsed as MM/dd/yyyy, retried as
                // MM/d/yyyy when that fails (a single-digit day), and stored as an epoch string.
                // If both formats fail, the inner catch clears latestVersion. A missing date
                // clears it as well.
                if (!string.IsNullOrWhiteSpace(latestVersion) && !latestVersionAt.NullOrWhitespace())
                {
                    try
                    {
                        DateTime parsedLatestVersionAt = DateTime.MinValue;
                        DateTime tmpParsed;
                        try
                        {
                            tmpParsed = DateTime.ParseExact(latestVersionAt, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex, "latestVersionAt - MM/dd/yyyy");// possible major international versions could be grabbed with this
                            tmpParsed = DateTime.ParseExact(latestVersionAt, "MM/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                        }

                        if (tmpParsed != DateTime.MinValue)
                        {
                            parsedLatestVersionAt = tmpParsed;
                        }

                        if (parsedLatestVersionAt != DateTime.MinValue)
                        {
                            latestVersionAt = parsedLatestVersionAt.LocalToEpochNoNull().String();
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                        latestVersion = string.Empty;
                    }
                }
                else
                {
                    latestVersion = string.Empty;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(UpdateLatestVersionDetails));
            }
        }

        /// <summary>
        /// Update result callback
        /// </summary>
        public void UpdateResultProc(int nType, int nMode, string strParameter)
        {
            try
            {
                // Branches on the mode value reported by the update service. Modes other than 1,
                // 2, 3 and 6 are ignored.
                switch (nMode)
                {
                    case 1:
                        {
                            // Mode 1 sends a no-update response only when the page asked for a
                            // check through AppCheckForUpdates.
                            if (CheckForUpdatesClicked)
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    this.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.checkForUpdatesResponse', " + JsonConvert.SerializeObject(new
                                    {
                                        isUpdateAvailable = false,
                                        checkForUpdateClicked = false
                                    }) + ");");
                                });
                            }
                            break;
                        }

                    case 2:
                        {
                            // Mode 2 answers the service with action 2, refreshes the version
                            // fields and sends the installed and offered versions to the page.
                            PrivacySDK.Lic.LicenseHelper.Uc?.SetAction(2);
                            UpdateLatestVersionDetails();

                            var version = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion").String();
                            var installedDate = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallDate").String();
                            this.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateLatestVersionAvailable', " + JsonConvert.SerializeObject(new
                            {
                                version = version,
                                installedDate = installedDate,
                                updateVersion = latestVersion,
                                updateDate = latestVersionAt,
                            }) + ");");
                            break;
                        }

                    case 3:
                        {
                            /* update available file located in App Local Appdata Updates folder */
                            /* delete the file is exists, when checksum has been initiated */
                            string xmlUrl = AppHelper.AppHelper.GetUpdateIndexUrl();
                            // Mode 3 checks the downloaded file. The download URL is split on '/',
                            // and every segment exactly 64 characters long is taken as an expected
                            // checksum. The file passes if any of them equals GetChecksum of
                            // UpdateFile, ignoring case, or if the URL contains
                            // AppHelper.MagicWord. For example, a URL holding a 64-character
                            // segment equal to the file's checksum passes without the magic word.
                            List<string> downloadHashLinks = new List<string>();
                            var downloadURL = AppHelper.AppHelper.GetUpdateDownloadUrl(xmlUrl);
                            downloadHashLinks = downloadURL?.Split('/')?.Where(h => h.Length == 64)?.ToList();
                            var checksumHash = AppHelper.AppHelper.GetChecksum(PrivacySDK.Lic.LicenseHelper.Uc?.UpdateFile);
                            bool isAviraDownload = downloadURL?.IndexOf(AppHelper.AppHelper.MagicWord) > -1;
                            bool isAutomaticVerfied = downloadHashLinks != null ? downloadHashLinks.Any(a => a?.Equals(checksumHash, StringComparison.OrdinalIgnoreCase) ?? false) : false;
                            // A file that passes sends both the version details and a
                            // checkForUpdatesResponse with isUpdateAvailable true.
                            if (isAviraDownload || isAutomaticVerfied)
                            {
                                UpdateLatestVersionDetails();
                                var version = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion").String();
                                var installedDate = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallDate").String();
                                this.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateLatestVersionAvailable', " + JsonConvert.SerializeObject(new
                                {
                                    version = version,
                                    installedDate = installedDate,
                                    updateVersion = latestVersion,
                                    updateDate = latestVersionAt,
                                }) + ");");

                                this.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.checkForUpdatesResponse', " + JsonConvert.SerializeObject(new
                                {
                                    version = version,
                                    installedDate = installedDate,
                                    updateVersion = latestVersion,
                                    updateDate = latestVersionAt,
                                    isUpdateAvailable = true,
                                    checkForUpdateClicked = true
                                }) + ");");
                            }
                            else
                            {
                                /* file verification failed */
                                if (File.Exists(PrivacySDK.Lic.LicenseHelper.Uc?.UpdateFile))
                                {
                                    // A failed check recursively deletes the whole folder that
                                    // holds UpdateFile. If the file itself is already gone, the
                                    // folder is still removed when it exists, and any error there
                                    // is swallowed. A new, unthrown exception is logged only to
                                    // record the failed comparison.
                                    Directory.Delete(Directory.GetParent(PrivacySDK.Lic.LicenseHelper.Uc?.UpdateFile).FullName, true);
                                }
                                else
                                {
                                    try
                                    {
                                        if (Directory.Exists(Directory.GetParent(PrivacySDK.Lic.LicenseHelper.Uc?.UpdateFile)?.FullName))
                                        {
                                            Directory.Delete(Directory.GetParent(PrivacySDK.Lic.LicenseHelper.Uc?.UpdateFile).FullName, true);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                Exception ex = new Exception();
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex, "MIDALINDashboard => UpdateResultProc => Hash comparison");
                            }
                            break;
                        }

                    case 6:
                        {
                            // Mode 6 closes the app on the UI thread.
                            Dispatcher.Invoke(() =>
                            {
                                CloseAntiTrack();
                            });
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// A random GUID is stored in HKCU only when none exists, so it stays the same across
        /// launches. UpdateEpochData runs on every launch.
        /// </summary>
        public void SetATPFirstTimeStamp()
        {
            try
            {
                // Request guid generation when none is stored yet
                if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.GUID).String().NullOrWhitespace())
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.GUID, PrivacyCore.PrivacyCore.Instance.CommonHelper.GetRandomString());
                }
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateEpochData();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(SetATPFirstTimeStamp));
            }
        }

        /// <summary>
        /// Returns true only when the ProhibitedCountry entry in config.def parses as a true bool.
        /// A missing registry key, file or entry yields false. On true, it writes p_atlst = "5"
        /// under the uninstall subkey if that subkey can be opened for writing.
        /// </summary>
        private bool IsProhibitedCountry()
        {
            bool result = false;

            try
            {
                bool.TryParse(GetValueFromAntiVirusSW("ProhibitedCountry"), out result);

                if (result)
                {
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constants.RegistryPath.UninstallVelrarenTimeVersionPath, true)?.SetValue("p_atlst", "5");
                }
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(IsProhibitedCountry));
                return result;
            }
        }

        /// <summary>
        /// Finds the setup folder in HKLM, trying MIDALINPath first and then MIDALINPathWow64. It
        /// returns an empty string when neither key exists, and also when any step throws.
        /// </summary>
        private string GetValueFromAntiVirusSW(string key)
        {
            var setupFolder = string.Empty;
            try
            {
                var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.RegistryPath.MIDALINPath, false);
                if (regKey == null)
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.RegistryPath.MIDALINPathWow64, false);
                    if (regKey == null)
                    {
                        return string.Empty;
                    }
                }

                if (regKey != null)
                {
                    Dictionary<string, string> keydata = new Dictionary<string, string>
                    {
                        { "SetupFolder", string.Empty },
                    };

                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.ReadRegistryKey(ref keydata, regKey);

                    var folder = keydata["SetupFolder"];

                    if (!string.IsNullOrWhiteSpace(folder))
                    {
                        // The value comes from config.def in that folder. The first line that
                        // contains the key anywhere is split on '=', and the last piece is
                        // returned. For example, "ProhibitedCountry=true" yields "true" and
                        // "k=a=b" yields "b". With no matching line, the null-conditional chain
                        // yields null.
                        setupFolder = File.ReadAllLines(string.Format("{0}\\config.def", folder))?.Where(x => x.Contains(key))?.FirstOrDefault()?.ToString()?.Split('=')?.Last();
                    }
                }

                return setupFolder;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetValueFromVelrarenSW");
                return setupFolder;
            }
        }

        /// <summary>
        /// LicenseType is written when nothing is stored yet or when the licence is not Free, so a
        /// move to Free never overwrites the stored value here. UpdateFreeLimitedSettings, which
        /// runs first, writes Free itself when it applies the expired settings.
        /// </summary>
        public void UpdateRegistryLicenseField()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("LicenseType").String()) || License != License.Free)
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", License.String());
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(UpdateRegistryLicenseField));
            }
        }

        /// <summary>
        /// Close the application, optinally based on language option changed
        /// </summary>
        /// <param name="languageUpdate"></param>
        public void CloseAntiTrack(bool languageUpdate = false)
        {
            // Shutdown order: record a successful exit, stop the data timer, close the key and
            // update services, restore browser fonts and extensions, stop the filter process,
            // remove the tray icon, optionally relaunch, shut CefSharp down, and finally close and
            // kill the process on the dispatcher. Each service close and the restore step has its
            // own try, so a failure there logs a warning and shutdown continues.
            try
            {
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.HasSuccessfulExit, "true");
                dataTimerUpdate?.Stop();
                try
                {
                    if (PrivacySDK.Lic.LicenseHelper.Kc != null)
                    {
                        PrivacySDK.Lic.LicenseHelper.Kc.CloseKeySrv(0);
                    }
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(warn, "CloseEllaLio - CloseKeySrv");
                }

                try
                {
                    if (PrivacySDK.Lic.LicenseHelper.Uc != null)
                    {
                        PrivacySDK.Lic.LicenseHelper.Uc.CloseUpdateSrv();
                    }
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(warn, "CloseEllaLio - CloseUpdateSrv");
                }

                try
                {
                    /* Restore Browser Fonts */
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.FontsRestoreToDefault();
                    /* Restore Browser Extensions */
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.ChromeRestoreToDefault();
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.EdgeRestoreToDefault();
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.FirefoxRestoreToDefault();
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.IERestoreToDefault();
                    PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.OperaRestoreToDefault();
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(warn, "CloseEllaLio - Restore");
                }

                PrivacySDK.PrivacySDK.Instance.ProcessHelper.StopFilter();

                if (App.TrayIcon != null)
                {
                    App.TrayIcon.Visible = false;
                    App.TrayIcon.Dispose();
                }

                // For a language change, a new instance starts with -restart after a five-second
                // wait, and another half second passes before this instance closes. Both waits
                // block the calling thread.
                if (languageUpdate)
                {
                    Thread.Sleep(5000);
                    Process.Start(new ProcessStartInfo(System.Windows.Application.ResourceAssembly.Location)
                    {
                        CreateNoWindow = true,
                        UseShellExecute = true,
                        Arguments = "-restart",
                    });
                    Thread.Sleep(500);
                }

                /* Close CefSharp service */
                try
                {
                    // Cef.Shutdown runs before the window closes. A failure here is only a
                    // warning.
                    Cef.Shutdown();
                }
                catch (Exception warn)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(warn, "CloseEllaLio - CefSharp Close");
                }

                /* Application Shutdown */
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued on the dispatcher, so it runs after the current call returns. Kill
                    // ends the process even if Shutdown leaves anything running.
                    Application.Current.MainWindow.Close();
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        ///
        /// Language Support Added from 1.0.5;
        /// No Formatting required hence formatting disabled
        /// Save the actual language selected during installation
        /// save the modified translated language on runtime
        /// set the language support for the application
        /// Localisation is done for the base app, new language items himust be added here.
        /// each language to be added in case statement
        /// Default  - English
        /// </summary>
        public void SetLanguageDictionary(int languagecode)
        {
            try
            {
                // Maps a Windows LCID to a string resource file and merges that file into the
                // window's resources. Any code not listed, 1033 included, falls to the English
                // default. For example, 1031 loads StringResource.de.xaml and 2052 loads
                // StringResource.zh.xaml. The dictionary is also kept in the static
                // languageDictionary, which the tray code reads by key. Each call adds another
                // merged dictionary, so ResetLanguageDictionary clears the merged set first.
                languageDictionary = new ResourceDictionary();
                switch (languagecode)
                {
                    case 1025:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.ar.xaml", UriKind.Relative);
                        break;

                    case 1028:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.zt.xaml", UriKind.Relative);
                        break;

                    case 1029:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.cs.xaml", UriKind.Relative);
                        break;

                    case 1030:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.da.xaml", UriKind.Relative);
                        break;

                    case 1031:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.de.xaml", UriKind.Relative);
                        break;

                    case 1035:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.fi.xaml", UriKind.Relative);
                        break;

                    case 1036:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.fr.xaml", UriKind.Relative);
                        break;

                    case 1038:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.hu.xaml", UriKind.Relative);
                        break;

                    case 1041:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.ja.xaml", UriKind.Relative);
                        break;

                    case 1042:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.ko.xaml", UriKind.Relative);
                        break;

                    case 1049:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.ru.xaml", UriKind.Relative);
                        break;

                    case 2052:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.zh.xaml", UriKind.Relative);
                        break;

                    case 1034:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.es.xaml", UriKind.Relative);
                        break;

                    case 1040:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.it.xaml", UriKind.Relative);
                        break;

                    case 1043:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.nl.xaml", UriKind.Relative);
                        break;

                    case 1044:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.nb.xaml", UriKind.Relative);
                        break;

                    case 1045:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.pl.xaml", UriKind.Relative);
                        break;

                    case 1046:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.pb.xaml", UriKind.Relative);
                        break;

                    case 1051:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.sk.xaml", UriKind.Relative);
                        break;

                    case 1053:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.sv.xaml", UriKind.Relative);
                        break;

                    case 1055:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.tr.xaml", UriKind.Relative);
                        break;

                    default:
                        languageDictionary.Source = new Uri("..\\Resources\\StringResource.en.xaml", UriKind.Relative);
                        break;
                }

                // Set the language support
                this.Resources.MergedDictionaries.Add(languageDictionary);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Set XAML localizations on language change
        /// </summary>
        public void SetXAMLLocalizationsOnLanguageChange()
        {
            // Needs App.TrayIcon and appTrayMenu, both built by AntiTrack_Initialized. The tray
            // tooltip is rewritten through the same private NotifyIcon members. Menu items 0, 1
            // and 3 then get new text and tooltips, and the separator at index 2 is skipped.
            try
            {
                /* NotifyIcon Text */
                Type t = typeof(WinForms.NotifyIcon);
                BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
                t.GetField("text", hidden).SetValue(App.TrayIcon, languageDictionary["DoubleClickToOpenEllaLioRightClickForMenu"].String());
                if ((bool)t.GetField("added", hidden).GetValue(App.TrayIcon))
                {
                    t.GetMethod("UpdateIcon", hidden).Invoke(App.TrayIcon, new object[] { true });
                }

                /* Context Menu */
                appTrayMenu.Items[0].Text = languageDictionary["OpenEllaLio"].String();
                appTrayMenu.Items[0].ToolTipText = appTrayMenu.Items[0].Text;
                appTrayMenu.Items[1].Text = languageDictionary["HideEllaLio"].String();
                appTrayMenu.Items[1].ToolTipText = appTrayMenu.Items[1].Text;
                appTrayMenu.Items[3].Text = languageDictionary["QuitEllaLio"].String();
                appTrayMenu.Items[3].ToolTipText = appTrayMenu.Items[3].Text;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets browser timer onchange of cookieclear duration.
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="intervalHour"></param>
        public void SetBrowsersSchedulingTimer(string browser, int intervalHour)
        {
            try
            {
                // The browser name is trimmed and lowercased before matching, so " GoogleChrome "
                // selects the Chrome timer. Unknown names and null do nothing. The timers must
                // already exist from InitializeCookieScheduleTimer.
                switch (browser?.Trim()?.ToLower())
                {
                    case "internetexplorer":
                        SetSchedulingTimer(Browsers.InternetExplorer, dtClearCookieSchedulerIE, intervalHour);
                        break;

                    case "googlechrome":
                        SetSchedulingTimer(Browsers.GoogleChrome, dtClearCookieSchedulerCH, intervalHour);
                        break;

                    case "opera":
                        SetSchedulingTimer(Browsers.Opera, dtClearCookieSchedulerOpera, intervalHour);
                        break;

                    case "microsoftedge":
                        SetSchedulingTimer(Browsers.MicrosoftEdge, dtClearCookieSchedulerEdge, intervalHour);
                        break;

                    case "mozillafirefox":
                        SetSchedulingTimer(Browsers.MozillaFirefox, dtClearCookieSchedulerFF, intervalHour);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// sets timer param for browsers cookie clearing schedule timer.
        /// </summary>
        /// <param name="timer"></param>
        /// <param name="intervalHour"></param>
        public void SetSchedulingTimer(Browsers browser, System.Timers.Timer timer, int intervalHour)
        {
            // Stops the timer and starts it again only for a non-Free licence and a non-zero
            // interval, so passing 0 turns scheduling off for that browser.
            try
            {
                bool isTestValue = false;
                int value = 0;
                // Each browser has its own debug registry value. The parse result is only logged,
                // and the parsed number alone decides the override below.
                switch (browser)
                {
                    case Browsers.GoogleChrome:
                        isTestValue = int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("ScheduleChromeTestTimer").LTString(), out value);
                        break;

                    case Browsers.MozillaFirefox:
                        isTestValue = int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("ScheduleFirefoxTestTimer").LTString(), out value);
                        break;

                    case Browsers.MicrosoftEdge:
                        isTestValue = int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("ScheduleEdgeTestTimer").LTString(), out value);
                        break;

                    case Browsers.InternetExplorer:
                        isTestValue = int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("ScheduleIETestTimer").LTString(), out value);
                        break;

                    case Browsers.Opera:
                        isTestValue = int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("ScheduleOperaTestTimer").LTString(), out value);
                        break;
                }

                if (timer?.Enabled == true)
                {
                    timer?.Stop();
                }
                if (License != License.Free && intervalHour != 0)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Timer set at - {intervalHour}");
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Test to update - {isTestValue} && Test value - {value}");
                    // A debug value from 120 to 1800 seconds overrides the hours. Otherwise the
                    // interval is hours times 3,600,000 ms: 24 hours gives 86,400,000 ms, and a
                    // debug "300" gives 300,000 ms. The multiplication is done in int, so any hour
                    // count above 596 overflows to a negative number. The Interval setter then
                    // throws, and the catch logs it, leaving the timer stopped.
                    if (value >= 120 && value <= 1800)
                    {
                        //convert sec to milliseconds
                        timer.Interval = value * 1000;
                    }
                    else
                    {
                        timer.Interval = intervalHour * 3600 * 1000;
                    }
                    timer?.Start();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Update protection settings for all browsers supported
        /// </summary>
        public void UpdateProtection()
        {
            try
            {
                bool protectionStatus = AppHelper.AppHelper.GetProtectionStatus();
                if ((License == License.Premium || License == License.Plus) && protectionStatus)
                {
                    Task.Factory.StartNew(PrivacySDK.PrivacySDK.Instance.BrowserExtensionHelper.ObfuscateRequestedBrowsers);
                    bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.IsFingerprintNotify), out bool isFNotify);
                    if (protectionStatus)
                    {
                        if (isFNotify)
                        {
                            ShowFingerprintChangedToaster(true);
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
        /// Show tracking attempt notification.
        /// </summary>
        public void ShowTrackingAttemptNotification(string isFrom)
        {
            // Never returns before any query is made. Frequencies with a numeric value of 1000 or
            // more are handled only on "refresh" calls and need a count of at least that value
            // divided by 1000. Values below 1000 are handled only on "timer" calls.
            try
            {
                int count = 0;
                bool isReportTrackingNotify = false;
                Trackings trackers = new Trackings();
                Enum.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.TrackingAttemptInterval), out TrackingAttemptFrequency freq);
                int.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.LastShownTrackingActivityID), out int lastShownTrackingActivity);

                if (freq == TrackingAttemptFrequency.Never)
                {
                    return;
                }

                count = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetLatestTrackingActivityCount(lastShownTrackingActivity, out trackers, out isReportTrackingNotify);

                if (isFrom == "timer" && (int)freq >= 1000)
                {
                    return;
                }
                // This reads as (a refresh with a value below 1000) or (count below value/1000).
                // For a value of 5000, a refresh with 3 new activities returns here, while one
                // with 7 goes on. For values below 1000 the division gives 0, so the count test
                // never stops a timer call.
                if (isFrom == "refresh" && (int)freq < 1000 || count < (int)freq / 1000)
                {
                    return;
                }

                // The newest activity ID is saved before the toaster, even when the count is 0.
                // The next call passes it to GetLatestTrackingActivityCount.
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.LastShownTrackingActivityID, trackers.Id.String());

                if (count > 0)
                {
                    ShowTrackingAttemptToaster(trackers.Blocked, count);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Enable / Disable based on the available status.
        /// </summary>
        public void TrackingAttemptFrequencyChanged(TrackingAttemptFrequency trackingAttemptInterval)
        {
            // Requires dtTrackingAttempt from InitializeTrackingAttemptTimer. If it is null, the
            // Interval assignment throws and the call is only logged. The timer is stopped first
            // and restarted only for the one-, four- and six-hour choices. Every other value,
            // including Never and the count-based ones, leaves it stopped.
            try
            {
                if (dtTrackingAttempt?.IsEnabled ?? false)
                {
                    dtTrackingAttempt?.Stop();
                }

                switch (trackingAttemptInterval)
                {
                    case TrackingAttemptFrequency.EveryHour:
                        dtTrackingAttempt.Interval = new TimeSpan(hours: 1, minutes: 0, seconds: 0);
                        dtTrackingAttempt?.Start();
                        break;

                    case TrackingAttemptFrequency.EveryFourHours:
                        dtTrackingAttempt.Interval = new TimeSpan(hours: 4, minutes: 0, seconds: 0);
                        dtTrackingAttempt?.Start();
                        break;

                    case TrackingAttemptFrequency.EverySixHours:
                        dtTrackingAttempt.Interval = new TimeSpan(hours: 6, minutes: 0, seconds: 0);
                        dtTrackingAttempt?.Start();
                        break;

                    default:
                        dtTrackingAttempt?.Stop();
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(TrackingAttemptFrequencyChanged));
            }
        }

        /// <summary>
        /// Update the wrong behaviour details in
        /// </summary>
        /// <param name="currentLicense"></param>
        public void UpdateFreeLimitedSettings(License currentLicense)
        {
            try
            {
                /* check if local license differs from current license, indicating license changed hence update di table. */
                var localLicense = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("LicenseType").String();
                // Applies a downgrade once. The check runs for Free, and for ABTest only when a
                // LicenseType is already stored. If the stored value differs from the current
                // licence, settings are reset to their expired form, every cookie timer and the
                // protection timer are stopped, the new licence type is stored, and the statics
                // are updated. Example: stored Premium with current Free triggers it; the next
                // call finds Free stored and does nothing.
                if (currentLicense == License.Free || currentLicense == License.ABTest)
                {
                    if (!string.IsNullOrWhiteSpace(localLicense) || currentLicense == License.Free)
                    {
                        if (localLicense != currentLicense.String())
                        {
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateToExpiredSetting();
                            dtClearCookieSchedulerEdge?.Stop();
                            dtClearCookieSchedulerCH?.Stop();
                            dtClearCookieSchedulerFF?.Stop();
                            dtClearCookieSchedulerIE?.Stop();
                            dtClearCookieSchedulerOpera?.Stop();
                            dtProtectionTimer.Stop();
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", currentLicense.String());
                            License = currentLicense;
                            LicenseString = currentLicense.String();
                            DaysLeft = PrivacySDK.Lic.LicenseHelper.DaysLeft;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(UpdateFreeLimitedSettings));
            }
        }

        /// <summary>
        /// Execute command arguments, which are required to redirect to a different screen.
        /// </summary>
        /// <param name="input"></param>
        public void ExecuteCommandArguments(string[] input)
        {
            try
            {
                if (input != null && input.Length > 0)
                {
                    // Each "-action=<name>" token picks an action. The name is the text after the
                    // first '=', lowercased and trimmed, and a missing name becomes
                    // "invalidaction", which only brings the app forward. The action's data is the
                    // first token that starts with "-" plus the name, so "-action=destination"
                    // pairs with "-destination=settings", and the last '='-separated part of that
                    // token goes to ViewMore. Actions run in token order.
                    foreach (var action in input.Where(a => a?.ToLower().StartsWith("-action") ?? false).ToArray())
                    {
                        var param = action.Split('=');
                        var actionString = string.Empty;
                        if (param.Length > 1)
                        {
                            actionString = param[1];
                        }
                        actionString = string.IsNullOrWhiteSpace(actionString) ? "invalidaction" : actionString.ToLower().Trim();
                        var actionData = input.FirstOrDefault(f => f.ToLower().StartsWith($"-{actionString}"));
                        var actionDataParams = actionData?.Split('=');

                        switch (actionString)
                        {
                            case "invalidaction":
                            case "getappinfront":
                                ExecuteGetAppInFrontAction();
                                break;

                            case "destination":
                                if (!string.IsNullOrWhiteSpace(actionData))
                                {
                                    actionDataParams = actionData.Split('=');
                                }

                                if (actionDataParams != null && actionDataParams.Length > 1)
                                {
                                    ViewMore(actionDataParams.LastOrDefault());
                                }
                                ExecuteGetAppInFrontAction();
                                break;

                            case "changechromefp":
                            case "switchchromeon":
                                ExecuteProtectionOnAction(Browsers.GoogleChrome);
                                break;

                            case "changefirefoxfp":
                            case "switchfirefoxon":
                                ExecuteProtectionOnAction(Browsers.MozillaFirefox);
                                break;

                            case "changeoperafp":
                            case "switchoperaon":
                                ExecuteProtectionOnAction(Browsers.Opera);
                                break;

                            case "clearchromedata":
                                // After the "-clearchromedata=" prefix is stripped, the rest is
                                // read as a query string. So "-clearchromedata=a=true&b=true" sets
                                // address bar history and cache, and leaves the other parsed flags
                                // false. With no data token, null reaches ParseQueryString, which
                                // throws, and the outer catch ends the whole loop.
                                if (!string.IsNullOrWhiteSpace(actionData))
                                {
                                    actionData = actionData.Replace("-clearchromedata=", "");
                                }
                                NameValueCollection queryString = HttpUtility.ParseQueryString(actionData);
                                if (queryString != null && queryString.Count > 0)
                                {
                                    CookieClearingSettings clearingSettings = new CookieClearingSettings();

                                    bool hist = false;
                                    bool.TryParse(queryString["a"], out hist);
                                    clearingSettings.IsAddressBarHistory = hist;

                                    hist = false;
                                    bool.TryParse(queryString["w"], out hist);
                                    clearingSettings.IsWebsiteHistory = hist;

                                    hist = false;
                                    bool.TryParse(queryString["b"], out hist);
                                    clearingSettings.IsBrowserCache = hist;

                                    hist = false;
                                    bool.TryParse(queryString["f"], out hist);
                                    clearingSettings.IsFlashCookies = hist;

                                    hist = false;
                                    bool.TryParse(queryString["t"], out hist);
                                    clearingSettings.IsTemporaryInternetFiles = hist;

                                    hist = false;
                                    bool.TryParse(queryString["m"], out hist);
                                    clearingSettings.IsMicrosoftSilverlight = hist;

                                    bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.IsSaveMySetting), out bool _isRememberSettings);
                                    // _selectAll also reads IsAutocomplete and IsHttpCookies,
                                    // which this method doesn't set, so they keep whatever values
                                    // CookieClearingSettings starts with.
                                    bool _selectAll = clearingSettings.IsAddressBarHistory && clearingSettings.IsAutocomplete && clearingSettings.IsBrowserCache && clearingSettings.IsFlashCookies && clearingSettings.IsHttpCookies && clearingSettings.IsMicrosoftSilverlight && clearingSettings.IsTemporaryInternetFiles && clearingSettings.IsWebsiteHistory;

                                    // The cookie screen is selected first. The popup event is then
                                    // sent with the browser, the remember-settings flag, the
                                    // parsed flags and _selectAll.
                                    ViewMore("mytracks");

                                    CustDispatcher.Invoke(() =>
                                    {
                                        RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('antitrack.loadCookieClearingPopup', '" + JsonConvert.SerializeObject(new { _browser = Browsers.GoogleChrome.String(), _isRememberSettings, _clearingSettings = clearingSettings, _selectAll }) + "')");
                                    });
                                    /*Show cookie clear page*/
                                    ExecuteGetAppInFrontAction();
                                }
                                break;

                            case "addcookiewhitelist":
                                if (!string.IsNullOrWhiteSpace(actionData))
                                {
                                    actionDataParams = actionData.Split('=');
                                }

                                if (actionDataParams != null && actionDataParams.Length > 1)
                                {
                                    ExecuteAddCookieWhitelistAction(actionDataParams.LastOrDefault());
                                }
                                break;

                            case "removecookiewhitelist":
                                if (!string.IsNullOrWhiteSpace(actionData))
                                {
                                    actionDataParams = actionData.Split('=');
                                }

                                if (actionDataParams != null && actionDataParams.Length > 1)
                                {
                                    ExecuteRemoveCookieWhitelistAction(actionDataParams.LastOrDefault());
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteCommandArguments));
            }
        }

        /// <summary>
        /// Executes command argumens at launch
        /// </summary>
        /// <param name="input"></param>
        public void ExecuteLaunchCommandArguments(string[] input)
        {
            try
            {
                if (input != null && input.Length > 0)
                {
                    // Parses tokens the same way as ExecuteCommandArguments but handles only
                    // "taskbar" and "systray". Both minimize the window on the dispatcher. Systray
                    // also hides the window and removes its taskbar button.
                    foreach (var action in input.Where(a => a?.ToLower().StartsWith("-action") ?? false).ToArray())
                    {
                        var param = action.Split('=');
                        var actionString = string.Empty;
                        if (param.Length > 1)
                        {
                            actionString = param[1];
                        }
                        actionString = string.IsNullOrWhiteSpace(actionString) ? "invalidaction" : actionString.ToLower().Trim();
                        var actionData = input.FirstOrDefault(f => f.ToLower().StartsWith($"-{actionString}"));
                        var actionDataParams = actionData?.Split('=');

                        switch (actionString)
                        {
                            case "taskbar":
                                this.Dispatcher?.BeginInvoke(new Action(() =>
                                {
                                    WindowState = WindowState.Minimized;
                                    ShowInTaskbar = true;
                                }));
                                break;

                            case "systray":
                                this.Dispatcher?.BeginInvoke(new Action(() =>
                                {
                                    WindowState = WindowState.Minimized;
                                    ShowInTaskbar = false;
                                    this.Hide();
                                }));
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteLaunchCommandArguments));
            }
        }

        /// <summary>
        /// Hides every other window of the application, then minimizes and restores the main window
        /// and switches Topmost on and off. This raises it above other windows without leaving it
        /// pinned on top.
        /// </summary>
        public void ExecuteGetAppInFrontAction()
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (Window win in Application.Current.Windows)
                    {
                        if (win != null && win != Application.Current.MainWindow)
                        {
                            win.Hide();
                        }
                    }

                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                    Application.Current.MainWindow.Topmost = false;
                    Application.Current.MainWindow.ShowInTaskbar = true;
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    Application.Current.MainWindow.Show();
                    Application.Current.MainWindow.Topmost = true;
                    Application.Current.MainWindow.Topmost = false;
                }));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteGetAppInFrontAction));
            }
        }

        public void ExecuteProtectionOnAction(Browsers? b)
        {
            try
            {
                if (License == License.Free || License == License.ABTest)
                {
                    /*  Display IPM on command action execution for {license free / abtest}*/
                    var protectionURL = ipmHelper.GetCustomElemUrl(98);
                    if (!string.IsNullOrWhiteSpace(protectionURL))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ipmHelper.ShowIPMNotification(protectionURL, 98);
                        }));
                    }
                }
                else
                {
                    /*  Enable protection on execution for license (premium / plus) */
                    appNativeHost?.browsersNativeHost?.ObfuscateTrackingID(b?.String(), true, false, true);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteProtectionOnAction));
            }
        }

        /// <summary>
        /// Add cookie whitelist asynchronously
        /// </summary>
        /// <param name="param"></param>
        public void ExecuteAddCookieWhitelistAction(string param)
        {
            try
            {
                // Adds the entry, ignores whether it matched an existing one, and opens the cookie
                // whitelist screen.
                PrivacyCore.PrivacyCore.Instance.WhitelistHelper.AddCookieWhitelistEntry(param, out bool isMatched);
                ViewMore("cookiewhitelist");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteAddCookieWhitelistAction));
            }
        }

        /// <summary>
        /// Remove cookie whitelist asynchronously
        /// </summary>
        /// <param name="param"></param>
        public void ExecuteRemoveCookieWhitelistAction(string param)
        {
            try
            {
                // Removes the entry, ignores whether it matched, and opens the cookie whitelist
                // screen.
                PrivacyCore.PrivacyCore.Instance.WhitelistHelper.DeleteCookieWhitelistEntry(param, out bool isMatched);
                ViewMore("cookiewhitelist");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ExecuteRemoveCookieWhitelistAction));
            }
        }

        /// <summary>
        /// Maps a destination name, in any case, to the page's screen key and the DestinationScreen
        /// name; for example, "Settings" gives settingsscreen and settings. "trackingdetection" and
        /// unknown names leave ScreenSelected as it was, and unknown names set DestinationScreen to
        /// dashboard. Before launch the destination is only stored. After launch it is cleared, and
        /// the page is redirected and raised on the UI thread.
        /// </summary>
        public void ViewMore(string destination)
        {
            try
            {
                if (destination.NullOrWhitespace())
                {
                    return;
                }

                destination = destination.ToLower();

                switch (destination)
                {
                    case "dashboard":
                        ScreenSelected = "dashboardscreen";
                        DestinationScreen = "dashboard";
                        break;

                    case "reportsfingerprintchanges":
                    case "trackingid":
                        ScreenSelected = "reportsscreen";
                        DestinationScreen = "reports";
                        break;

                    case "settings":
                        ScreenSelected = "settingsscreen";
                        DestinationScreen = "settings";
                        break;

                    case "mytracks":
                        ScreenSelected = "cookieclearscreen";
                        DestinationScreen = "cookieclear";
                        break;

                    case "cookiewhitelist":
                        ScreenSelected = "cookiewhitelistscreen";
                        DestinationScreen = "cookiewhitelist";
                        break;

                    case "browsers":
                        ScreenSelected = "browsersscreen";
                        DestinationScreen = "browsers";
                        break;

                    case "trackingactivity":
                    case "reportstrackingactivity":
                    case "reports":
                        ScreenSelected = "reportsscreen";
                        DestinationScreen = "reports";
                        break;

                    case "trackingdetection":
                        DestinationScreen = "tracking";
                        break;

                    default:
                        DestinationScreen = "dashboard";
                        break;
                }

                if (ApplicationLaunched)
                {
                    DestinationScreen = "";
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.redirectTo', '" + ScreenSelected + "')");

                        ExecuteGetAppInFrontAction();

                        /* show task bar icon when xaml page has been switched. */
                        ShowInTaskbar = true;
                    }));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread and waits for it. Clearing all merged dictionaries before loading
        /// the new one leaves a single string set in the window's resources.
        /// </summary>
        public void ResetLanguageDictionary(int langCode)
        {
            try
            {
                CustDispatcher.Invoke(new Action(() =>
                {
                    this.Resources.MergedDictionaries?.Clear();
                    SetLanguageDictionary(langCode);
                    SetXAMLLocalizationsOnLanguageChange();
                }));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ResetLanguageDictionary));
            }
        }

        #endregion Private Methods

        #region Timer Functions

        /// <summary>
        /// Timer event for updatation of data and screens in time interval.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DtProtectionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Non-Free, non-ABTest licences get a protection update on each tick. The timer is
                // then restarted with a fresh random minute count from GetProtectionRandomMinutes,
                // so ticks are unevenly spaced, and that count is sent to the page.
                if (License != License.Free && License != License.ABTest)
                {
                    UpdateProtection();
                }
                dtProtectionTimer.Stop();
                int interval = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetProtectionRandomMinutes();
                dtProtectionTimer.Interval = TimeSpan.FromMinutes(interval);
                dtProtectionTimer.Start();
                RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.updateProtectionTime', {interval})");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Cleaing cookies based on the settings configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCookiesCH(object sender, EventArgs e)
        {
            try
            {
                // Re-reads the saved interval on every tick, so a 0 saved after the timer started
                // stops it here. While Chrome is running nothing is cleared and a toaster is shown
                // instead. Otherwise clearing runs on a background task, and its count is added to
                // the p_atcd registry total: 120 stored plus 30 deleted saves 150. A missing or
                // non-numeric total is read as 0.
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalCH), out int interval);
                if (interval != 0)
                {
                    var isRunning = PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning(Browsers.GoogleChrome, out string processName);
                    var notificationBrowser = Browsers.GoogleChrome.ToString();
                    if (!isRunning)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int deletedCookies = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearCookiesOnScheduler("chrome.exe");
                                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int totalCount);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (totalCount + deletedCookies).String());
                                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(deletedCookies);
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                            }
                        });
                    }
                    else
                    {
                        ShowCookieScheduleToaster(notificationBrowser);
                    }
                }
                else if (dtClearCookieSchedulerCH?.Enabled ?? false)
                {
                    dtClearCookieSchedulerCH.Stop();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Cleaing cookies based on the settings configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCookiesFF(object sender, EventArgs e)
        {
            try
            {
                // Same flow as ClearCookiesCH, for Firefox, with its own interval key, its own
                // timer and "firefox.exe".
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalFF), out int interval);
                if (interval != 0)
                {
                    var isRunning = PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning(Browsers.MozillaFirefox, out string processName);
                    var notificationBrowser = Browsers.MozillaFirefox.ToString();
                    if (!isRunning)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int deletedCookies = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearCookiesOnScheduler("firefox.exe");
                                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int totalCount);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (totalCount + deletedCookies).String());
                                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(deletedCookies);
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                            }
                        });
                    }
                    else
                    {
                        ShowCookieScheduleToaster(notificationBrowser);
                    }
                }
                else if (dtClearCookieSchedulerFF?.Enabled ?? false)
                {
                    dtClearCookieSchedulerFF.Stop();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Cleaing cookies based on the settings configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCookiesIE(object sender, EventArgs e)
        {
            try
            {
                // Same flow as ClearCookiesCH, for Internet Explorer, with its own interval key,
                // its own timer and "iexplore.exe".
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalIE), out int interval);
                if (interval != 0)
                {
                    var isRunning = PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning(Browsers.InternetExplorer, out string processName);
                    var notificationBrowser = Browsers.InternetExplorer.ToString();
                    if (!isRunning)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int deletedCookies = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearCookiesOnScheduler("iexplore.exe");
                                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int totalCount);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (totalCount + deletedCookies).String());
                                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(deletedCookies);
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                            }
                        });
                    }
                    else
                    {
                        ShowCookieScheduleToaster(notificationBrowser);
                    }
                }
                else if (dtClearCookieSchedulerIE?.Enabled ?? false)
                {
                    dtClearCookieSchedulerIE.Stop();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Cleaing cookies based on the settings configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCookiesEdge(object sender, EventArgs e)
        {
            try
            {
                // Same flow as ClearCookiesCH, for Edge, with its own interval key, its own timer
                // and "microsoftedge.exe".
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalEdge), out int interval);
                if (interval != 0)
                {
                    var isRunning = PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning(Browsers.MicrosoftEdge, out string processName);
                    var notificationBrowser = Browsers.MicrosoftEdge.ToString();
                    if (!isRunning)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int deletedCookies = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearCookiesOnScheduler("microsoftedge.exe");
                                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int totalCount);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (totalCount + deletedCookies).String());
                                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(deletedCookies);
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                            }
                        });
                    }
                    else
                    {
                        ShowCookieScheduleToaster(notificationBrowser);
                    }
                }
                else if (dtClearCookieSchedulerEdge?.Enabled ?? false)
                {
                    dtClearCookieSchedulerEdge.Stop();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Cleaing cookies based on the settings configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCookiesOpera(object sender, EventArgs e)
        {
            try
            {
                // Same flow as ClearCookiesCH, for Opera and "opera.exe", plus info logs of the
                // interval, the running check, the cleared count and the stop.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Started ClearCookiesOpera");
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearIntervalOpera), out int interval);
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Scheduler - {interval}");
                if (interval != 0)
                {
                    var isRunning = PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning(Browsers.Opera, out string processName);
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"ClearCookiesOpera isRunning - {isRunning}");
                    var notificationBrowser = Browsers.Opera.ToString();
                    if (!isRunning)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                int deletedCookies = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearCookiesOnScheduler("opera.exe");
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"ClearCookiesOpera cookiecleared - {deletedCookies}");
                                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int totalCount);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (totalCount + deletedCookies).String());
                                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(deletedCookies);
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                            }
                        });
                    }
                    else
                    {
                        ShowCookieScheduleToaster(notificationBrowser);
                    }
                }
                else if (dtClearCookieSchedulerOpera?.Enabled ?? false)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Stopped dtClearCookiesSchedulerOpera");
                    dtClearCookieSchedulerOpera.Stop();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Show tracking attempt notification.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dtTrackingAttempt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Always passes the "timer" source, so ShowTrackingAttemptNotification skips
                // count-based frequencies here.
                ShowTrackingAttemptNotification("timer");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Reload data for active screen
        /// </summary>
        public void ScreenDataReload(bool timerRefresh)
        {
            // Makes sure the net filter process is running on timer refreshes and on the tracking
            // screen. It then reloads data for the selected screen and sends it to the page as a
            // datarefresh event.
            try
            {
                /* check anit track net fg process and initiate when closed */
                if (timerRefresh || ScreenSelected?.ToLower()?.Trim() == "trackingscreen")
                {
                    if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.IsApplicationRunning(PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName() + ".exe"))
                    {
                        PrivacySDK.PrivacySDK.Instance.ProcessHelper.StartFilter();
                    }
                }

                // Timer refreshes reload at most once every five seconds, while direct calls
                // reload every time. For example, a tick three seconds after a manual reload skips
                // the data but still runs the tracking-attempt check at the end.
                if ((DateTime.Now - lastTabReload).TotalSeconds > 5 || !timerRefresh)
                {
                    string screen = ScreenSelected?.ToLower()?.Trim();
                    object data = null;
                    switch (screen)
                    {
                        case "dashboardscreen":
                            data = appNativeHost.dashboardNativeHost.LoadDashboardTabData();
                            break;

                        case "browsersscreen":
                            data = JsonConvert.SerializeObject(appNativeHost.browsersNativeHost.LoadBrowsersTabData());
                            break;

                        case "cookieclearscreen":
                            // The cookie total is counted on a background task and saved to
                            // p_attcd on its own. The data sent to the page doesn't wait for it.
                            Task.Factory.StartNew<BrowserCookieCount>(() =>
                            {
                                return PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetCookieCount();
                            }).ContinueWith(prev =>
                            {
                                if (prev.Result != null)
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_attcd", string.Format("{0}", prev.Result.TotalCookies));
                            });

                            data = appNativeHost.cookiesNativeHost.LoadCookieClearTabData();
                            break;

                        case "trackingscreen":
                            bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.GlobalFGChangesNetFilter).String(), out bool globalChanges);
                            if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.IsApplicationRunning(PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName() + ".exe"))
                            {
                                PrivacySDK.PrivacySDK.Instance.ProcessHelper.StartFilter();
                            }
                            data = JsonConvert.SerializeObject(globalChanges);
                            break;

                        case "cookiewhitelistscreen":
                            data = JsonConvert.SerializeObject(appNativeHost.whitelistNativeHost.LoadCookieWhitelistTab());
                            break;

                        case "reportsscreen":
                            // Reloads from the start as many rows as the page has already paged
                            // in. With initialDataCount 20, nextDataCount 10 and trackingSkip 30,
                            // 40 tracking rows are loaded. The fingerprint list follows the same
                            // rule with fingerprintSkip.
                            int skipData = appNativeHost.reportsNativeHost.initialDataCount;
                            if (appNativeHost.reportsNativeHost.trackingSkip >= skipData)
                                skipData = appNativeHost.reportsNativeHost.trackingSkip + appNativeHost.reportsNativeHost.nextDataCount;
                            List<Trackings> ts = appNativeHost.reportsNativeHost.UpdateTrackingTabDetails(0, skipData, (int)appNativeHost?.reportsNativeHost?.selectedRange, (int)appNativeHost?.reportsNativeHost?.selectedType);
                            var topTracks = appNativeHost.reportsNativeHost.GetTopTrackingWebsites(7);

                            int skipDataFingerprint = appNativeHost.reportsNativeHost.initialDataCount;
                            if (appNativeHost.reportsNativeHost.fingerprintSkip >= skipDataFingerprint)
                                skipDataFingerprint = appNativeHost.reportsNativeHost.fingerprintSkip + appNativeHost.reportsNativeHost.nextDataCount;
                            List<Obfuscations> obs = appNativeHost.reportsNativeHost.UpdateObfuscationRecords(0, skipDataFingerprint);

                            var trackers = PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.GetNTrackers(1);
                            var hasBlockedAd = trackers?.Any() == true;

                            data = JsonConvert.SerializeObject(new
                            {
                                trackerDetails = appNativeHost.reportsNativeHost.GetBlockedDetails(),
                                trackingDetails = ts,
                                fingerprintDetails = obs,
                                topTrackingWebsites = topTracks,
                                trackingActivityAvailable = hasBlockedAd
                            });
                            break;

                        case "settingsscreen":
                            data = appNativeHost.settingsNativeHost.LoadSettingTab(false);
                            break;

                        // An unknown screen returns here, which skips both the page event and the
                        // tracking-attempt check.
                        default:
                            return;
                    }
                    // The data object is formatted straight into the script text, so the
                    // serialized branches arrive in the page as JSON literals.
                    CustDispatcher.Invoke(() =>
                    {
                        RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.datarefresh', '{screen}', {data})");
                    });
                    // lastTabReload is static, so the five-second window is shared by every Index
                    // instance.
                    lastTabReload = DateTime.Now;
                }
                /* Tracking attempt notification needs to be refresh, even when timer data reload delay */
                ShowTrackingAttemptNotification("refresh");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Data time update tick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataTimerUpdate_Tick(object sender, EventArgs e)
        {
            // Fires every 30 seconds once InitializeDataTimer has run, and always counts as a
            // timer refresh.
            ScreenDataReload(true);
        }

        /// <summary>
        /// Tick event for comon timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DtCommonTimer_Tick(object sender, EventArgs e)
        {
            // reset tracking attempts and refresh the license details
            try
            {
                // Each tick resets the tracking-attempt count and re-reads the licence with
                // tryMigrate, so the migration is tried again until it succeeds.
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.ResetTrackingAttempt();
                UpdateLicenseDetails(false, false, true);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
        #endregion

        #region Context Menu Events

        /// <summary>
        /// The context menu event which handle action based on user clicked item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuStrip_ItemClicked(object sender, WinForms.ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Items are told apart by Tag. The Hide branch minimizes before it removes the
                // taskbar button, the same order AntiTrack_Loaded keeps.
                if (e.ClickedItem.Tag == null)
                {
                    return;
                }

                if (e.ClickedItem.Tag.ToString() == "OpenAntiTrack")
                {
                    ShowApplicationInFront();
                    return;
                }

                if (e.ClickedItem.Tag.ToString() == "HideAntiTrack")
                {
                    WindowState = WindowState.Minimized;
                    ShowInTaskbar = false;
                    return;
                }

                if (e.ClickedItem.Tag.ToString() == "QuitAntiTrack")
                {
                    CloseAntiTrack();
                    return;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Tray icon click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayIcon_MouseUp(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                // ShowInTaskbar stands for whether the window is shown. Open is enabled only when
                // the window isn't in the taskbar and Hide only when it is, and a disabled item
                // gets no tooltip. A left click starts the 500 ms timer that shows the menu. A
                // right click is left to the NotifyIcon, which shows its ContextMenuStrip itself.
                var window = Window.GetWindow(this);
                appTrayMenu.Items[0].Enabled = window.ShowInTaskbar ? false : true;
                appTrayMenu.Items[0].ToolTipText = window.ShowInTaskbar ? string.Empty : appTrayMenu.Items[0].Text;
                appTrayMenu.Items[1].Enabled = window.ShowInTaskbar ? true : false;
                appTrayMenu.Items[1].ToolTipText = window.ShowInTaskbar ? appTrayMenu.Items[1].Text : string.Empty;

                if (e.Button == WinForms.MouseButtons.Left)
                {
                    showContextMenuTimer.Start();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Double click event for tray icon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayIcon_MouseDoubleClick(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                /* Context menu shows while double click event is triggering, hence this logic blocks from the context menu to be shown */
                hasDoubleClicked = true;
                ShowApplicationInFront();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Shows context menu when notify icon clicked.
        /// </summary>
        private void ShowContextMenu()
        {
            try
            {
                // NotifyIcon shows its menu on its own only for a right click, so the private
                // ShowContextMenu method is invoked by reflection for the left-click path.
                MethodInfo contextMenuMethodInfo = typeof(WinForms.NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
                contextMenuMethodInfo.Invoke(App.TrayIcon, null);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Initialize context menu once shell explorer is up.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowContextMenuTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs on a thread-pool thread, so the menu is shown through the application
                // dispatcher. Example: a double-click within the 500 ms sets hasDoubleClicked, the
                // menu is skipped, and the flag is reset for the next click.
                if (!hasDoubleClicked)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowContextMenu();
                    }));
                }
                showContextMenuTimer.Stop();
                hasDoubleClicked = false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Centers the window on the primary screen, using the larger of actual and declared size
        /// because ActualWidth is 0 before the first layout. For example, a 1000×700 window on a
        /// 1920×1080 screen gets Left 460 and Top 190. The window is then shown and restored, and
        /// Topmost is switched on and off to bring it forward without pinning it.
        /// </summary>
        public void ShowApplicationInFront()
        {
            try
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    /* show system tray item in launch */
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    double screenWidth = SystemParameters.PrimaryScreenWidth;
                    double screenHeight = SystemParameters.PrimaryScreenHeight;
                    var windowWidth = Math.Max(this.ActualWidth, this.Width);
                    var windowHeight = Math.Max(this.ActualHeight, this.Height);
                    this.Left = (screenWidth / 2) - (windowWidth / 2);
                    this.Top = (screenHeight / 2) - (windowHeight / 2);
                    if (!window.IsVisible)
                    {
                        window.Show();
                    }

                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }

                    window.Topmost = true;
                    window.ShowInTaskbar = true;
                    window.Activate();
                    window.Focus();

                    /* To focus window to the front, opacity is used to ensure that the applicaton has focus while launching in front */
                    window.Opacity = 100;
                    window.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
