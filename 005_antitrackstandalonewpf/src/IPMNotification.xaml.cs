using antitrack_standalone_wpf.CefHelpers;
using antitrack_standalone_wpf.CefHelpers.NativeHost;
using CefSharp;
using PrivacyCore;
using System;
using System.ComponentModel;
using System.Windows;

namespace antitrack_standalone_wpf
{
    /// <summary>
    /// IPM pop-up at the bottom right of the screen. Its page talks to <see cref="IPMNativeHost"/>
    /// and makes the window visible with its size (window.onload); a page that fails to load
    /// closes it.
    /// </summary>
    public partial class IPMNotification : Window, INotifyPropertyChanged
    {
        private readonly string ipmUrl;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private double nWidth = 1;
        public double NWidth
        {
            get { return nWidth; }
            set { nWidth = value; OnPropertyChanged("NWidth"); }
        }

        private double nHeight = 1;
        public double NHeight
        {
            get { return nHeight; }
            set { nHeight = value; OnPropertyChanged("NHeight"); }
        }

        public IPMNotification(Index index, string url, int elementId)
        {
            try
            {
                ipmUrl = url;
                DataContext = this;
                InitializeComponent();

                Browser.RegisterJsObject("app", new IPMNativeHost(elementId == 234, index, this, null), new BindingOptions { CamelCaseJavascriptNames = false });
                Browser.IsBrowserInitializedChanged += (sender, args) =>
                {
                    if (Browser.IsBrowserInitialized)
                    {
                        Browser.Load(url);
                    }
                };
                Browser.MenuHandler = new CefCustomMenuHandler();
                Browser.LifeSpanHandler = new CefLifeSpanHandler();
                Browser.LoadError += Browser_LoadError;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, nameof(IPMNotification));
            }
        }

        /// <summary>Places the window at the bottom right of the work area.</summary>
        public void DoBottonRight(double w, double h)
        {
            var workingRect = SystemParameters.WorkArea;
            Left = workingRect.Right - w;
            Top = workingRect.Bottom - h;
        }

        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            try
            {
                if (ipmUrl != e.FailedUrl && e.ErrorCode == CefErrorCode.Aborted)
                {
                    return;
                }
                Dispatcher.Invoke(Close);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex, "IPMNotification => Browser_LoadError");
            }
        }
    }
}
