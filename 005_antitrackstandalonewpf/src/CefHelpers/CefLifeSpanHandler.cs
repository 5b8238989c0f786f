using CefSharp;

namespace antitrack_standalone_wpf.CefHelpers
{
    /// <summary>
    /// Cancels the popups a page would open (target=_blank, window.open).
    /// </summary>
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        #region methods of interface ILifeSpanHandler
        bool ILifeSpanHandler.OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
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
