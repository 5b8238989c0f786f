using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;

namespace PrivacyCore.DBHelper
{
    /// <summary>
    /// The user-agent and plugin fingerprint in the UA_Intercept table, one row per browser, read
    /// by the browser-side filter.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C2D6E4F-1B37-4A90-B5D2-6E9F03A7C514")]
    public class InterceptHelper
    {
        #region Members

        private Generic Generic;

        private static string cString
        {
            get { return PrivacyCore.Instance.CommonHelper.GetDBConnectionString(); }
        }

        #endregion

        public InterceptHelper(Generic generic)
        {
            Generic = generic;
        }

        #region Public Methods

        /// <summary>
        /// Writes the browser's row (BrowserFor = the browser's name), adding it when missing.
        /// Empty strings with restoreDefault true clear the browser's fingerprint. False on error.
        /// </summary>
        public bool Save(string uaToken, string pluginIds, bool restoreDefault, bool flag2, bool flag3, Browsers browser)
        {
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "UPDATE [UA_Intercept] SET UAToken = @uaToken, PluginIds = @pluginIds, RestoreDefault = @restoreDefault, " +
                                        "Flag2 = @flag2, Flag3 = @flag3 WHERE BrowserFor = @browser";
                    dbcmd.Parameters.AddWithValue("@uaToken", uaToken);
                    dbcmd.Parameters.AddWithValue("@pluginIds", pluginIds);
                    dbcmd.Parameters.AddWithValue("@restoreDefault", restoreDefault);
                    dbcmd.Parameters.AddWithValue("@flag2", flag2);
                    dbcmd.Parameters.AddWithValue("@flag3", flag3);
                    dbcmd.Parameters.AddWithValue("@browser", browser.String());
                    if (dbcmd.ExecuteNonQuery() == 0)
                    {
                        dbcmd.CommandText = "INSERT INTO [UA_Intercept] (UAToken, PluginIds, RestoreDefault, Flag2, Flag3, BrowserFor) " +
                                            "VALUES (@uaToken, @pluginIds, @restoreDefault, @flag2, @flag3, @browser)";
                        dbcmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Empties the table when it holds no per-browser rows yet (a new database, or the old
        /// layout whose rows have no BrowserFor) and returns true, so the caller adds one row per
        /// browser. False when the rows are already per browser, or on error.
        /// </summary>
        public bool ResetUAInterceptForBrowsers()
        {
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "SELECT COUNT(*) FROM [UA_Intercept] WHERE BrowserFor IS NULL OR BrowserFor = @empty";
                    dbcmd.Parameters.AddWithValue("@empty", string.Empty);
                    int legacyRows = Convert.ToInt32(dbcmd.ExecuteScalar());
                    dbcmd.CommandText = "SELECT COUNT(*) FROM [UA_Intercept]";
                    int allRows = Convert.ToInt32(dbcmd.ExecuteScalar());
                    if (allRows > 0 && legacyRows == 0)
                        return false;
                    dbcmd.CommandText = "DELETE FROM [UA_Intercept]";
                    dbcmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        #endregion
    }
}
