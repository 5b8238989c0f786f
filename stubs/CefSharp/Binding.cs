// Stand-in for CefSharp's JavaScript binding types (BindingOptions, DefaultBinder, IMethodInterceptor,
// IJavascriptCallback, JavascriptResponse, the object repository): objects are registered and kept;
// with no engine no page calls them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp.ModelBinding;

namespace CefSharp
{
    /// <summary>How a bound object is exposed to JavaScript.</summary>
    public class BindingOptions
    {
        /// <summary>Options holding the default model binder.</summary>
        public static BindingOptions DefaultBinder
        {
            get { return new BindingOptions { Binder = new ModelBinding.DefaultBinder() }; }
        }

        public IBinder Binder { get; set; }
        public bool CamelCaseJavascriptNames { get; set; } = true;
        public IMethodInterceptor MethodInterceptor { get; set; }
    }

    /// <summary>Result of running a JavaScript callback.</summary>
    public class JavascriptResponse
    {
        public string Message { get; set; }
        public bool Success { get; set; }
        public object Result { get; set; }
    }

    /// <summary>A JavaScript function handed to a bound method.</summary>
    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
        bool CanExecute { get; }
    }

    /// <summary>The objects bound to a browser, by JavaScript name.</summary>
    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync, BindingOptions options);
    }

    internal class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            objects[name] = objectToBind ?? throw new ArgumentNullException(nameof(objectToBind));
        }
    }
}

namespace CefSharp.ModelBinding
{
    /// <summary>Turns JavaScript values into the .NET parameter types.</summary>
    public interface IBinder
    {
        object Bind(object obj, Type modelType);
    }

    /// <summary>Wraps every call into a bound method.</summary>
    public interface IMethodInterceptor
    {
        object Intercept(Func<object> method, string methodName);
    }

    /// <summary>Passes values that already fit and converts simple ones.</summary>
    public class DefaultBinder : IBinder
    {
        public object Bind(object obj, Type modelType)
        {
            if (obj == null || modelType.IsInstanceOfType(obj))
            {
                return obj;
            }
            return Convert.ChangeType(obj, modelType);
        }
    }
}
