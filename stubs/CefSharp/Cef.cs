// Stand-in for CefSharp's start-up types (Cef, CefSettings, CefSharpSettings, CefCustomScheme):
// they take the settings; no Chromium engine is started.

namespace CefSharp
{
    /// <summary>Global start and stop of the (absent) browser engine.</summary>
    public static class Cef
    {
        /// <summary>No engine starts, so it reports false.</summary>
        public static bool Initialize(CefSettings settings)
        {
            return false;
        }

        public static void Shutdown()
        {
        }
    }

    /// <summary>Settings handed to <see cref="Cef.Initialize"/>.</summary>
    public class CefSettings
    {
        public void RegisterScheme(CefCustomScheme cefCustomScheme)
        {
        }
    }

    /// <summary>A scheme/host served by a handler factory instead of the network.</summary>
    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public string DomainName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    /// <summary>Makes resources for a registered scheme (the engine calls it; none here).</summary>
    public interface ISchemeHandlerFactory
    {
    }

    /// <summary>Process-wide switches that must be set before browsers are created.</summary>
    public static class CefSharpSettings
    {
        /// <summary>Lets RegisterJsObject/RegisterAsyncJsObject bind objects before the page loads.</summary>
        public static bool LegacyJavascriptBindingEnabled { get; set; }

        /// <summary>Needed for synchronous (RegisterJsObject) bindings.</summary>
        public static bool WcfEnabled { get; set; }
    }
}

namespace CefSharp.SchemeHandler
{
    /// <summary>Serves files below a folder for a scheme/host.</summary>
    public class FolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public FolderSchemeHandlerFactory(string rootFolder, string schemeName = null, string hostName = null, string defaultPage = "index.html")
        {
        }
    }
}
