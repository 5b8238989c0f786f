using CefSharp;
using PrivacyCore;
using System;

namespace antitrack_standalone_wpf.CefHelpers
{
    /// <summary>
    /// Removes the browser's own right-click menu from the app's pages.
    /// </summary>
    public class CefCustomMenuHandler : IContextMenuHandler
    {
        #region methods of interface IContextMenuHandler
        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            try
            {
                model?.Clear();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
            }
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // The cleared (empty) menu is not shown.
            return false;
        }
        #endregion
    }// end of class CefCustomMenuHandler
}
