// Stand-in for CefSharp's IWebBrowser and WebBrowserExtensions: binding is recorded; scripts and
// DevTools need the engine and are not run.
namespace CefSharp
{
    public interface IWebBrowser : System.IDisposable
    {
        void Load(string url);
        bool IsBrowserInitialized { get; }
        bool CanExecuteJavascriptInMainFrame { get; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>Runs a script in the main frame; without an engine it is dropped.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
        }

        public static void RegisterAsyncJsObject(this IWebBrowser browser, string name, object objectToBind, BindingOptions options = null)
        {
            browser.JavascriptObjectRepository.Register(name, objectToBind, true, options);
        }

        public static void RegisterJsObject(this IWebBrowser browser, string name, object objectToBind, BindingOptions options = null)
        {
            browser.JavascriptObjectRepository.Register(name, objectToBind, false, options);
        }

        /// <summary>Opens the developer tools; there are none without an engine.</summary>
        public static void ShowDevTools(this IWebBrowser browser, IWindowInfo windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0)
        {
        }
    }
}
