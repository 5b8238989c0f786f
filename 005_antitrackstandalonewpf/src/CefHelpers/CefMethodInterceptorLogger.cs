/*
 * Wraps each bound-object method called from script, logging its name at Trace level once it
 * returns; a thrown exception is logged as an error and null goes back to the script instead of
 * the exception.
 */
using CefSharp.ModelBinding;
using PrivacyCore;
using System;

namespace antitrack_standalone_wpf.CefHelpers
{
    public class CefMethodInterceptorLogger : IMethodInterceptor
    {
        #region implements IMethodInterceptor
        object IMethodInterceptor.Intercept(Func<object> method, string methodName)
        {
            try
            {
                var response = method();
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Trace("Called - " + methodName);
                return response;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }// end of method Intercept
        #endregion
    }// end of class CefMethodInterceptorLogger
}
