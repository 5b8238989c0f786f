using PrivacyCore;
using System;

namespace PrivacyAppHelper.Helper
{
    public static class InstallApp
    {
        /// <summary>
        /// InstallApplication
        /// </summary>
        public static void InstallApplication()
        {
            try
            {
                // The installer path is built from the raw --source argument with the "--source="
                // prefix cut off; if no argument contains "--source", Find returns null and the
                // Replace call throws, which the catch below only logs.
                string installerPath = Program._param.Find(
                                                p => p.Trim().ToLower().Contains("--source")).Replace("--source=", "") + "\\AppInstaller_452.exe";

                string source = Program._param.Find(p => p.Trim().ToLower().Contains("--source"));
                string destination = Program._param.Find(p => p.Contains("--destination"));
                string language = Program._param.Find(p => p.Contains("--lang"));

                // Source and destination are passed whole, prefixes included, each in quotes; the
                // language argument is appended unquoted, so an absent one adds an empty trailing
                // value.
                string actionPath = "--pn=" + Program.Product + " " + "\"" + source + "\"" + " "
                                            + "\"" + destination + "\"" + " " + language;

                PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(installerPath, string.Empty, string.Empty, actionPath);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
