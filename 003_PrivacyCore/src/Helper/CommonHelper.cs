using Microsoft.Win32;
using PrivacyCore.Models.Enum;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A2C8F0D6-4E19-4B7A-9C35-71D0E6B8F24A")]
    public class CommonHelper
    {
        #region PRIVATE MEMBERS
        private Generic Generic;
        private static readonly Random random = new Random();

        /// <summary>
        /// Host names used when HKLM ...\Config holds no "TimeServer" / "InternetProbeUri" value.
        /// </summary>
        private const string DefaultTimeServer = "time.windows.com";
        private const string DefaultInternetProbeUri = "http://www.msftconnecttest.com/connecttest.txt";
        #endregion

        public CommonHelper(Generic generic)
        {
            Generic = generic;
        }

        #region Process

        /// <summary>
        /// Starts filePath with arguments and waits for it to end. With a user name the process
        /// runs under those credentials on this machine, otherwise as the current user.
        /// </summary>
        public bool RunFile(string filePath, string userName, string password, string arguments)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(filePath, arguments ?? string.Empty);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.WorkingDirectory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    SecureString pwd = new SecureString();
                    foreach (char c in password ?? string.Empty)
                        pwd.AppendChar(c);
                    psi.UserName = userName;
                    psi.Password = pwd;
                    psi.Domain = Environment.MachineName;
                }

                using (Process process = Process.Start(psi))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        public bool IsUserAdministrator()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
                return false;
            }
        }

        /// <summary>
        /// True when a process with this image name ("name.exe" or "name") runs.
        /// </summary>
        public bool IsApplicationRunning(string exeName)
        {
            try
            {
                return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)).Any();
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Kills every process with this name; a blank name is ignored.
        /// </summary>
        public void KillProcess(string processName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(processName))
                    return;
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(2000);
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        #endregion

        #region Paths and machine

        /// <summary>
        /// The per-user local application data root, without the edition folder.
        /// </summary>
        public string GetLocalAppDataPath()
        {
            try
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOCALAPPDATA")))
                    return Environment.GetEnvironmentVariable("LOCALAPPDATA");
                return Directory.GetParent(Environment.GetEnvironmentVariable("TEMP")).FullName;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        public string GetDBConnectionString()
        {
            return "Data Source=" + Generic.GetDBPath() + ";Password=" + Generic.GetDBKey() + ";Persist Security Info=False;";
        }

        /// <summary>
        /// The OS product name, e.g. "Windows 10 Pro"; the OS version text when that is unknown.
        /// </summary>
        public string GetMachineConfiguration()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    string name = key?.GetValue("ProductName").String();
                    if (!string.IsNullOrWhiteSpace(name))
                        return name;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
            }
            return Environment.OSVersion.VersionString;
        }

        public string GetAntiTrackLanguageCodeBaseOnScienceStandard()
        {
            return Generic.GetTwoLetterLanguageCode((Language)Generic.GetLanguageCode());
        }

        #endregion

        #region Network

        /// <summary>
        /// Local time from the NTP server named in HKLM ...\Config "TimeServer" (default
        /// time.windows.com); the local clock when no server answers within 3 seconds.
        /// </summary>
        public DateTime GetNetworkTime()
        {
            try
            {
                string server = PrivacyCore.Instance?.RegistryHelper?.GetDebugKeyValue("TimeServer").String();
                if (string.IsNullOrWhiteSpace(server))
                    server = DefaultTimeServer;

                byte[] ntpData = new byte[48];
                ntpData[0] = 0x1B; // version 3, client mode
                using (UdpClient client = new UdpClient())
                {
                    client.Client.ReceiveTimeout = 3000;
                    client.Client.SendTimeout = 3000;
                    client.Connect(server, 123);
                    client.Send(ntpData, ntpData.Length);
                    IPEndPoint remote = null;
                    ntpData = client.Receive(ref remote);
                }

                ulong seconds = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
                ulong fraction = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];
                if (seconds == 0)
                    return DateTime.Now;
                double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
                return DateTime.Now;
            }
        }

        /// <summary>
        /// True when the probe page (HKLM ...\Config "InternetProbeUri") answers within 5 seconds.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                string uri = PrivacyCore.Instance?.RegistryHelper?.GetDebugKeyValue("InternetProbeUri").String();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.IsNullOrWhiteSpace(uri) ? DefaultInternetProbeUri : uri);
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode < 400;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Trace(ex);
                return false;
            }
        }

        #endregion

        #region Validation and random values

        public bool EmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) &&
                Regex.IsMatch(email.Trim(), @"^[A-Za-z0-9._%+'-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}$");
        }

        /// <summary>
        /// Format check only: empty when the key is 8 to 64 letters and digits in groups split by
        /// hyphens, otherwise the error code "activation_key_not_found".
        /// </summary>
        public string ActivationKeyValid(string key)
        {
            string trimmed = key?.Trim() ?? string.Empty;
            if (trimmed.Length >= 8 && trimmed.Length <= 64 && Regex.IsMatch(trimmed, @"^[A-Za-z0-9]+(-[A-Za-z0-9]+)*$"))
                return string.Empty;
            return "activation_key_not_found";
        }

        /// <summary>
        /// True for the legacy key format: five groups of five letters or digits.
        /// </summary>
        public bool ElecKeyPatternMatch(string key)
        {
            return !string.IsNullOrWhiteSpace(key) && Regex.IsMatch(key.Trim(), @"^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5}){4}$");
        }

        /// <summary>
        /// A new GUID as text, used as the installation id.
        /// </summary>
        public string GetRandomString()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Minutes until the next fingerprint refresh: 60 to 180.
        /// </summary>
        public int GetProtectionRandomMinutes()
        {
            lock (random)
            {
                return random.Next(60, 181);
            }
        }

        #endregion
    }
}
