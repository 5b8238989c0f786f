/*
 * Shows a given URL in an embedded Chromium browser inside a borderless-looking WPF window that
 * stays invisible until the page has loaded and closes itself if loading fails. The constructor
 * builds the browser, exposes a native host object to page script, and starts the load once the
 * browser is initialized. The load-error and loading-state handlers share the
 * IsBrowserLoadingError flag. An error sets it and closes the window. A finished load without an
 * error reveals the header, background and border and brings the window to the front. LoadUrl can
 * later point the browser at another address, and the window can be dragged with the left mouse
 * button.
 */
using antitrack_standalone_wpf.CefHelpers;
using antitrack_standalone_wpf.CefHelpers.NativeHost;
using CefSharp;
using CefSharp.Wpf;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace antitrack_standalone_wpf
{
    public partial class IPMNotificationHeader : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor and placed in row 1 of mainGrid; it stays null if
        /// construction throws before then, which is why LoadUrl checks it.
        /// </summary>
        public ChromiumWebBrowser Browser;

        private Index index;
        /// <summary>
        /// Once a load error sets this, Browser_LoadingStateChanged never reveals the window;
        /// nothing resets it after construction.
        /// </summary>
        private bool IsBrowserLoadingError;

        public bool _showHeader;
        private Rectangle rect;
        /// <summary>
        /// Turns the hex colour strings used for the background and the border rectangle into
        /// brushes.
        /// </summary>
        private BrushConverter bc = new BrushConverter();
        private string ipmUrl;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first so an unsubscribe between the null check and the
        /// call cannot cause a null reference.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private double nWidth;
        /// <summary>
        /// Raising PropertyChanged on each set lets XAML bindings against this window, its own
        /// DataContext, pick up the new value.
        /// </summary>
        public double NWidth
        {
            get
            {
                return nWidth;
            }
            set
            {
                nWidth = value;
                OnPropertyChanged("NWidth");
            }
        }

        private double nHeight;
        public double NHeight
        {
            get
            {
                return nHeight;
            }
            set
            {
                nHeight = value;
                OnPropertyChanged("NHeight");
            }
        }

        /// <summary>
        /// The window is made 41 units taller than the browser, so a height of 300 gives a 341-unit
        /// window. Any exception during setup is logged and swallowed, leaving a partly built
        /// window.
        /// </summary>
        public IPMNotificationHeader(Index _index, string url, double width, double height)
        {
            try
            {
                ipmUrl = url;
                index = _index;

                // Set before InitializeComponent so bindings declared in the XAML resolve against
                // this instance.
                DataContext = this;

                InitializeComponent();

                // The window starts fully transparent and off the taskbar;
                // Browser_LoadingStateChanged shows it after a successful load.
                this.Opacity = 0;
                this.ShowInTaskbar = false;
                this.Height = height + 41;

                IsBrowserLoadingError = false;

                NWidth = width;
                myself.Visibility = Visibility.Hidden;

                Browser = new ChromiumWebBrowser();
                Browser.Height = height;

                var bindingOptions = new BindingOptions { CamelCaseJavascriptNames = false };
                // Page script reaches the native host under the global name "app", with member
                // names kept in their C# casing because camel-casing is off.
                Browser.RegisterJsObject("app", new IPMNativeHost(false, index, null, this), bindingOptions);

                // The load waits until the underlying browser exists. Dev tools open only when the
                // debug registry value "alphadev" is "true".
                Browser.IsBrowserInitializedChanged += (sender, args) =>
                {
                    if (Browser.IsBrowserInitialized)
                    {
                        Browser.Load(url);
                        if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("alphadev").LTString() == "true")
                        {
                            Browser.ShowDevTools();
                        }
                    }
                };

                Browser.MenuHandler = new CefCustomMenuHandler();
                Browser.LoadingStateChanged += Browser_LoadingStateChanged;
                Browser.LoadError += Browser_LoadError;
                Browser.LifeSpanHandler = new CefLifeSpanHandler();

                Grid.SetRow(Browser, 1);
                mainGrid.Children.Add(Browser);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e, "IPMNotificationHeader");
            }
        }

        internal void LoadUrl(string url)
        {
            try
            {
                if (Browser != null)
                {
                    Browser.Address = url;
                }
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e, "LoadUrl");
            }
        }

        /// <summary>
        /// An aborted load of some URL other than ipmUrl is ignored. Any other failure, including
        /// an abort of ipmUrl itself, records the error and closes the window.
        /// </summary>
        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            try
            {
                if (ipmUrl != e.FailedUrl && e.ErrorCode == CefErrorCode.Aborted)
                {
                    return;
                }

                IsBrowserLoadingError = true;

                // CefSharp raises this event off the UI thread, so Close is marshalled through the
                // Dispatcher.
                this.Dispatcher.Invoke(() => { ButtonClose_Click(null, null); });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IPMNotificationHeader => Browser_LoadError");
            }
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            try
            {
                // This acts only when a load has finished and no error was recorded earlier.
                if (!e.IsLoading && !IsBrowserLoadingError)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ShowInTaskbar = true;
                        headerGrid.Visibility = Visibility.Visible;
                        myself.Background = (Brush)bc.ConvertFrom("#FFFFFF");
                        mainGrid.Visibility = Visibility.Visible;
                        myself.Visibility = Visibility.Visible;
                        // The border rectangle is added once and reused on later loads unless it
                        // has been removed from root.
                        if (rect == null || !root.Children.Contains(rect))
                        {
                            rect = new Rectangle()
                            {
                                Name = "rectBorder",
                                Stroke = (Brush)bc.ConvertFrom("#232B2E"),
                                StrokeThickness = 1,
                            };
                            root.Children.Add(rect);
                        }
                        // Setting Topmost on and then off brings the window to the front without
                        // leaving it always on top.
                        this.Topmost = true;
                        this.WindowState = WindowState.Normal;
                        this.Opacity = 100;
                        this.Activate();
                        this.Focus();
                        this.Topmost = false;
                    });
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IPMNotificationHeader => Browser_LoadingStateChanged");
            }
        }

        /// <summary>
        /// Browser_LoadError also calls this, passing null for both arguments.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IPMNotificationHeader => ButtonClose_Click");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so that case is logged
                // rather than propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IPMNotificationHeader => Window_MouseLeftButtonDown");
            }
        }
    }
}
