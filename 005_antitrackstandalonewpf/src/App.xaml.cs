using CefSharp;
using CefSharp.SchemeHandler;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Constants = PrivacyCore.Models.Constants;
using WinForms = System.Windows.Forms;

namespace antitrack_standalone_wpf
{
    /// <summary>
    /// The start: PrivacyCore (with its NLog logger), one instance per session, the browser engine
    /// and the licence routing, then the main window <see cref="Index"/>.
    /// </summary>
    public partial class App : Application
    {
        #region Global Properties

        /* Command line of this start, e.g. -action=systray or -restart */
        public static string[] Args { get; private set; }
        /* Tray icon, created by Index */
        public static WinForms.NotifyIcon TrayIcon { get; set; }
        /* Start the main window minimised */
        public static bool ShouldBeMinimized { get; set; }

        /* Held while this instance runs */
        private static Mutex singleInstance;
        private const string SingleInstanceName = "MIDALIN-GLOBAL_AntiTrackInstance";
        /* Host the page is served from (files below <exe folder>\nitroresources) */
        private const string PageHost = "local.app.example";

        #endregion

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Args = e.Args;
                PrivacyCore.PrivacyCore.Instance.InitializeProduct(Products.MIDALINAntiTrack);
                PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger?.Info("Start " + string.Join(" ", Args));

                if (!IsFirstInstance())
                {
                    HandOverToFirstInstance();
                    Shutdown();
                    return;
                }

                // The main page binds "app" with RegisterAsyncJsObject, IPM pages with RegisterJsObject.
                CefSharpSettings.LegacyJavascriptBindingEnabled = true;
                var settings = new CefSettings();
                settings.RegisterScheme(new CefCustomScheme
                {
                    SchemeName = "https",
                    DomainName = PageHost,
                    SchemeHandlerFactory = new FolderSchemeHandlerFactory(AppDomain.CurrentDomain.BaseDirectory + "nitroresources", "https", PageHost, "MainWindow.html")
                });
                Cef.Initialize(settings);

                // One routing for the app's licence listener and PrivacySDK's Alpha requests.
                Index.eRouting = new lilNET.EventRouting();
                PrivacySDK.Lic.Alpha.AlphaHelper.Initialize(Index.eRouting);

                MainWindow = new Index();
                MainWindow.Show();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(Application_Startup));
                Shutdown();
            }
        }

        /// <summary>
        /// True when no other instance runs. A -restart start (see Index.CloseAntiTrack) waits for the
        /// closing instance to let go.
        /// </summary>
        private static bool IsFirstInstance()
        {
            singleInstance = new Mutex(true, SingleInstanceName, out bool createdNew);
            if (createdNew)
            {
                return true;
            }
            if (!Args.Any(a => a.LTString() == "-restart"))
            {
                return false;
            }
            try
            {
                return singleInstance.WaitOne(TimeSpan.FromSeconds(30));
            }
            catch (AbandonedMutexException)
            {
                // The closing instance was killed while holding it; it is ours now.
                return true;
            }
        }

        /// <summary>
        /// Passes this start's arguments to the running instance (config CommandArgs + its data
        /// event), or without arguments asks it to come to the front.
        /// </summary>
        private static void HandOverToFirstInstance()
        {
            var eventName = "AT-GLOBAL_SetForeground";
            if (Args.Length > 0)
            {
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.CommandArgs, string.Join(" ", Args));
                eventName = "ATP-GLOBAL_VelrarenAntiTrackDataListener";
            }
            using (var ev = new EventWaitHandle(false, EventResetMode.AutoReset, eventName))
            {
                ev.Set();
            }
        }
    }
}
