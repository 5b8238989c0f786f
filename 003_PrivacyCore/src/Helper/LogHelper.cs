using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Runtime.InteropServices;
using static PrivacyCore.Models.Constants;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0D7E5B3A-92C4-4B1F-8E6D-A3F1C5072B94")]
    public class LogHelper
    {
        /// <summary>
        /// Writes to a daily file under Generic.GetErrorLogLocation(). Info and up,
        /// everything from Trace up when debugLogging is set in HKCU.
        /// </summary>
        public Logger Logger { get; private set; }

        public LogHelper(Generic generic)
        {
            try
            {
                var config = new LoggingConfiguration();
                var file = new FileTarget("file")
                {
                    FileName = generic.GetErrorLogLocation() + "\\" + "${shortdate}.log",
                    Layout = "${longdate} ${level:uppercase=true} ${callsite} ${message} ${exception:format=tostring}"
                };
                config.AddRule(AppSettingsConfig.debugLogging ? LogLevel.Trace : LogLevel.Info, LogLevel.Fatal, file);
                LogManager.Configuration = config;
                Logger = LogManager.GetLogger(generic.GetAppName());
            }
            catch (Exception)
            {
                Logger = LogManager.GetCurrentClassLogger();
            }
        }
    }
}
