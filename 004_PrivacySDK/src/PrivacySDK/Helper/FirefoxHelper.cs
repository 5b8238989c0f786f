/*
 * Finds the default Firefox profile path by reading Firefox's profiles.ini through the Win32 INI
 * API. ReadFirefoxProfile first points the shared ffProfile field at that file in the user's
 * roaming AppData folder. It then walks sections and keys with GetSectionNames, GetEntryNames and
 * GetEntryValue, which all read whichever file ffProfile names. Each reader doubles its buffer
 * until the Win32 call reports that the data fit, and logs any exception instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PrivacyCore;

namespace PrivacySDK.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4855F1B7-E5B4-45B6-A4ED-8A16FA750EAB")]
    public class FirefoxHelper
    {
        /// <summary>
        /// Overload for single values: the text is written into the StringBuilder, up to Size
        /// characters.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result,
            int Size, string FileName);

        /// <summary>
        /// Key is an int so that 0 can stand in for a key name, which makes the API return every
        /// key name in Section, each ending in '\0'.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result,
            int Size, string FileName);

        /// <summary>
        /// Passing 0 as Section returns every section name of the file in the same '\0'-separated
        /// form.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result,
            int Size, string FileName);

        /// <summary>
        /// Path of the INI file that all three readers use, so it must be set before they are
        /// called.
        /// </summary>
        public string ffProfile;

        /// <summary>
        /// Get Section Names
        /// </summary>
        /// <returns></returns>
        public string[] GetSectionNames()
        {
            try
            {
                int length = 500;
                string[] result;
                while (true)
                {
                    var BytesArray = new byte[length];
                    // When the list does not fit, the API returns length - 2, so any smaller count
                    // means the whole list was copied. For example, a 500-byte buffer that returns
                    // 498 is retried with 1000 bytes.
                    int Num = GetPrivateProfileString(0, "", "", BytesArray, length, ffProfile);
                    if (Num < length - 2)
                    {
                        // The count includes the NUL after the last name. For names A and B the
                        // buffer holds A, NUL, B, NUL with a count of 4, so reading 3 bytes and
                        // splitting gives [A, B] with no trailing empty element.
                        string strData = Encoding.ASCII.GetString(BytesArray, 0, Num - (Num > 0 ? 1 : 0));
                        result = strData.Split(new[] { '\0' });
                        break;
                    }
                    length *= 2;
                }
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                // A null result makes ReadFirefoxProfile return an empty string.
                return null;
            }
        }

        /// <summary>
        /// Get Entry Names
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public string[] GetEntryNames(string section)
        {
            try
            {
                int length = 500;
                string[] result;
                while (true)
                {
                    var bytesArray = new byte[length];
                    // Uses the same buffer rule as GetSectionNames, with 0 as the key asking for
                    // the key names of section.
                    int num = GetPrivateProfileString(section, 0, "", bytesArray, length, ffProfile);
                    if (num < length - 2)
                    {
                        string strData = Encoding.ASCII.GetString(bytesArray, 0, num - (num > 0 ? 1 : 0));
                        result = strData.Split(new[] { '\0' });
                        break;
                    }
                    length *= 2;
                }
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                // ReadFirefoxProfile treats null as a section with no keys and skips it.
                return null;
            }
        }

        /// <summary>
        /// Get a single entry value from the defined section
        /// </summary>
        /// <param name="section"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public object GetEntryValue(string section, string entry)
        {
            try
            {
                int length = 250;
                object result;
                while (true)
                {
                    var sb = new StringBuilder(length);
                    // A truncated single value returns length - 1, so a smaller count means it
                    // fit. The buffer starts at 250 characters and doubles.
                    if (GetPrivateProfileString(section, entry, "", sb, length, ffProfile) < length - 1)
                    {
                        result = sb.ToString();
                        break;
                    }
                    length *= 2;
                }
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                // Unlike the name readers, this one returns an empty string rather than null on
                // failure.
                return "";
            }
        }

        /// <summary>
        /// Returns the default profile's Path from profiles.ini, or an empty string when none is
        /// found or reading fails. With more than two sections, an Install section's Default value
        /// wins at once. Failing that, the Path of the last Profile section that has a Default key
        /// is used, and failing that, the first non-empty Path collected.
        /// </summary>
        public string ReadFirefoxProfile()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                ffProfile = Path.Combine(path, @"Mozilla\firefox\profiles.ini");

                string[] profiles = null;
                string defaultProfile = string.Empty;
                string[] entryNames = null;

                string[] sectionNames = GetSectionNames();
                if (sectionNames != null)
                {
                    if (sectionNames.Count() > 2)
                    {
                        // Indexed by k, which is the section's position, so the slots of sections
                        // that are not plain profiles stay null.
                        profiles = new string[sectionNames.Count()];
                        int k = 0;

                        foreach (string section in sectionNames)
                        {
                            // Install is tested before Profile, so a section name containing both
                            // is handled as Install.
                            if (section.Contains("Install"))
                            {
                                entryNames = GetEntryNames(section);

                                if (entryNames != null)
                                {
                                    // Only the presence of a Default key matters here, and its
                                    // value is returned immediately.
                                    if (entryNames.Contains("Default"))
                                    {
                                        foreach (string entry in entryNames)
                                        {
                                            if (entry == "Default")
                                            {
                                                defaultProfile = Convert.ToString(GetEntryValue(section, entry));
                                                return defaultProfile;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (section.Contains("Profile"))
                            {
                                //identification of the default profile
                                string[] entries = GetEntryNames(section);
                                // The Path of a Profile section with a Default key overwrites any
                                // earlier one, so the last such section wins.
                                if (entries != null && entries.Contains("Default"))
                                {
                                    foreach (string entry in entries)
                                    {
                                        if (entry == "Path")
                                        {
                                            defaultProfile = Convert.ToString(GetEntryValue(section, entry));
                                        }
                                    }
                                }
                                else if (entries != null)
                                {
                                    foreach (string entry in entries)
                                    {
                                        if (entry == "Path")
                                        {
                                            profiles[k] = Convert.ToString(GetEntryValue(section, entry));
                                        }
                                    }
                                }
                            }
                            // k advances for every section, including skipped ones, which keeps it
                            // equal to the section's index.
                            k++;
                        }
                        // With no Install default and no Profile marked default, the first
                        // profile path collected is used.
                        if (string.IsNullOrEmpty(defaultProfile))
                            defaultProfile = profiles.FirstOrDefault(p => !string.IsNullOrEmpty(p)) ?? string.Empty;
                    }
                    else
                    {
                        // With two or fewer sections no Default key is consulted, and the Path of
                        // the last Profile section read is kept.
                        foreach (string section in sectionNames)
                        {
                            if (section.Contains("Profile") && GetEntryNames(section) != null)
                            {
                                foreach (string entry in GetEntryNames(section))
                                {
                                    if (entry == "Path")
                                    {
                                        defaultProfile = Convert.ToString(GetEntryValue(section, entry));
                                    }
                                }
                            }
                        }
                    }
                }
                return defaultProfile;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return "";
            }
        }
    }
}
