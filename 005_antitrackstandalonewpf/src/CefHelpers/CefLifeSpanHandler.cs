using CefSharp;
using PrivacyCore;
using System;

namespace antitrack_standalone_wpf.CefHelpers
{
    /// <summary>
    /// Opens links that a page would open in a new window (target=_blank, window.open) in the
    /// user's default browser instead of a popup of the app.
    /// </summary>
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        #region methods of interface ILifeSpanHandler
        bool ILifeSpanHandler.OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(targetUrl))
                {
                    PrivacyCore.PrivacyCore.Instance.BrowserHelper.LaunchBrowserForSearch(true, targetUrl);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            // true: no popup window is created.
            return true;
        }

        void ILifeSpanHandler.OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        bool ILifeSpanHandler.DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // false: the browser closes normally.
            return false;
        }

        void ILifeSpanHandler.OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
        #endregion
    }// end of class CefLifeSpanHandler
}
