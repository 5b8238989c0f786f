using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9A4C2E81-F03B-47D6-8B15-D7E6A0C3942F")]
    public class ProcessFileNameFinderClass
    {
        public ProcessFileNameFinderClass()
        {
        }

        /// <summary>
        /// For every running process its executable file name ("chrome.exe") and, where it can be
        /// read, its full path. Null on failure.
        /// </summary>
        public List<string> GetAllRunningProcessFilePaths()
        {
            try
            {
                List<string> files = new List<string>();
                foreach (Process process in Process.GetProcesses())
                {
                    string path = null;
                    try
                    {
                        path = process.MainModule?.FileName;
                    }
                    catch (Exception)
                    {
                        // Other users' and protected processes deny access to their modules.
                    }
                    try
                    {
                        files.Add(string.IsNullOrEmpty(path) ? process.ProcessName + ".exe" : Path.GetFileName(path));
                    }
                    catch (Exception)
                    {
                        // The process ended while the list was read.
                        continue;
                    }
                    if (!string.IsNullOrEmpty(path))
                        files.Add(path);
                }
                return files;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }
    }
}
