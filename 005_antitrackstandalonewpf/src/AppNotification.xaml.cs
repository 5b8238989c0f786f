using antitrack_standalone_wpf.CefHelpers;
using antitrack_standalone_wpf.CefHelpers.NativeHost;
using CefSharp;
using PrivacyCore;
using PrivacyCore.Models.Enum;
using System;
using System.Windows;
using System.Windows.Threading;

namespace antitrack_standalone_wpf
{
    /// <summary>
    /// Toaster at the bottom right of the screen. Its page (module Toaster, view = the type) talks
    /// to <see cref="NotificationNativeHost"/>, shows itself when loaded and closes after a while.
    /// </summary>
    public partial class AppNotification : Window
    {
        /* Toaster page; the view is the notification type */
        private const string ToasterUrl = "https://local.app.example/MainWindow.html?module=Toaster&view=";

        public Dispatcher CustDispatcher = null;
        /* JSON given by Index, read by the page (getinitdata) */
        public string toasterData;

        private readonly Index index;
        private readonly DispatcherTimer closer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };

        public double AppOpacity { get { return Opacity; } set { Opacity = value; } }
        public double AppWidth { get { return Width; } set { Width = value; } }
        public double AppHeight { get { return Height; } set { Height = value; } }

        public AppNotification(Index _index, NotificationType type, string jsonData)
        {
            try
            {
                index = _index;
                toasterData = jsonData;
                CustDispatcher = Dispatcher;
                InitializeComponent();

                closer.Tick += (sender, e) => CloseSelf();
                closer.Start();

                Browser.RegisterAsyncJsObject("app", new NotificationNativeHost(this), new BindingOptions
                {
                    Binder = BindingOptions.DefaultBinder.Binder,
                    CamelCaseJavascriptNames = false,
                    MethodInterceptor = new CefMethodInterceptorLogger()
                });
                Browser.IsBrowserInitializedChanged += (sender, args) =>
                {
                    if (Browser.IsBrowserInitialized)
                    {
                        Browser.Load(ToasterUrl + type.ToString().ToLower());
                    }
                };
                Browser.MenuHandler = new CefCustomMenuHandler();
                Browser.LifeSpanHandler = new CefLifeSpanHandler();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(AppNotification));
            }
        }

        /// <summary>Starts the automatic close again (the toaster has just been shown).</summary>
        public void RestartCloser()
        {
            CustDispatcher.Invoke(() =>
            {
                closer.Stop();
                closer.Start();
            });
        }

        public void CloseSelf()
        {
            try
            {
                CustDispatcher.Invoke(() =>
                {
                    closer.Stop();
                    Close();
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(CloseSelf));
            }
        }

        /// <summary>Opens a screen of the main window (see Index.ViewMore).</summary>
        public void RedirectTo(string screen)
        {
            index?.ViewMore(screen);
        }

        /// <summary>Sizes the page to the toaster.</summary>
        public void UpdateNotificationXaml(double w, double h)
        {
            Browser.Width = w;
            Browser.Height = h;
        }
    }
}
