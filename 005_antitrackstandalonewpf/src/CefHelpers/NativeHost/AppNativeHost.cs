/*
 * Routes calls from the embedded browser page to one of eight section handlers, all built in the
 * constructor with the window and this router, so each handler can reach the others through the
 * router's public fields. asyncCall normalises the call name and picks a handler by exact match.
 * Status, connectivity, module list, page load, layout and store-window names all go to the common
 * handler. A blank or unknown name returns a new, empty JavascriptResponse, and no handler runs.
 */
using antitrack_standalone_wpf.CefHelpers.NativeHost;
using CefSharp;
using System;
using System.Threading.Tasks;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class AppNativeHost
    {
        private Index mainWindow = null;

        public CommonNativeHost commonNativeHost = null;
        public DashboardNativeHost dashboardNativeHost = null;
        public BrowsersNativeHost browsersNativeHost = null;
        public CookiesNativeHost cookiesNativeHost = null;
        public WhitelistNativeHost whitelistNativeHost = null;
        public ReportsNativeHost reportsNativeHost = null;
        public TrackingNativeHost trackingNativeHost = null;
        public SettingsNativeHost settingsNativeHost = null;

        /// <summary>
        /// Fields are assigned in the order below, so while one handler is being constructed, the
        /// fields for the handlers after it are still null on the router it receives.
        /// </summary>
        public AppNativeHost(Index _mainWindow)
        {
            mainWindow = _mainWindow;
            commonNativeHost = new CommonNativeHost(mainWindow, this);
            dashboardNativeHost = new DashboardNativeHost(mainWindow, this);
            browsersNativeHost = new BrowsersNativeHost(mainWindow, this);
            cookiesNativeHost = new CookiesNativeHost(mainWindow, this);
            whitelistNativeHost = new WhitelistNativeHost(mainWindow, this);
            reportsNativeHost = new ReportsNativeHost(mainWindow, this);
            trackingNativeHost = new TrackingNativeHost(mainWindow, this);
            settingsNativeHost = new SettingsNativeHost(mainWindow, this);
        }

        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            var response = new JavascriptResponse();
            // The cast fails with InvalidCastException before any handler runs if tCallback is not
            // an IJavascriptCallback; handlers still receive the original object.
            var callback = (IJavascriptCallback)tCallback;

            // For example, "  App.AntiTrack.Dashboard " becomes "app.antitrack.dashboard", while
            // null or whitespace becomes an empty string that matches no case.
            string _subUrl = string.IsNullOrWhiteSpace(inValue) ? String.Empty : inValue.Trim().ToLower();

            // Handlers receive the normalised name rather than inValue. There is no default case,
            // so an unmatched name keeps the empty response created above.
            switch (_subUrl)
            {
                case "app.anen.global.get_connectivity":
                case "app.utils.getmoduleslist":
                case "app.product.getstatus":
                case "av.service.getstatus":
                case "window.onload":
                case "app.antitrack.commonlayout":
                case "app.windowmanager.showstorewindow":
                    response = await commonNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.dashboard":
                    response = await dashboardNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.browsers":
                    response = await browsersNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.cookies":
                    response = await cookiesNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.whitelist":
                    response = await whitelistNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.reports":
                    response = await reportsNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.tracking":
                    response = await trackingNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
                case "app.antitrack.settings":
                    response = await settingsNativeHost.asyncCall(_subUrl, tCallback, tArgs);
                    break;
            }

            return response;
        }
    }
}
