// Stand-in for CefSharp's IWebBrowser and WebBrowserExtensions: scripts, bindings and DevTools need
// the engine; these do nothing.
namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public static class WebBrowserExtensions
    {
        /// <summary>Runs a script in the main frame; without an engine it is dropped.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
        }

        public static void RegisterAsyncJsObject(this IWebBrowser browser, string name, object objectToBind, BindingOptions options = null)
        {
        }

        public static void RegisterJsObject(this IWebBrowser browser, string name, object objectToBind, BindingOptions options = null)
        {
        }

        /// <summary>Opens the developer tools; there are none without an engine.</summary>
        public static void ShowDevTools(this IWebBrowser browser, IWindowInfo windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0)
        {
        }
    }
}
