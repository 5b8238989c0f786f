using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static PrivacyCore.Models.Constants;

namespace PrivacyCore.DBHelper
{
    /// <summary>
    /// The key/value settings in the database's Config table.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5B0F3C1E-7A52-4C1D-9E0B-2F6A8D41C3B7")]
    public class ConfigHelper
    {
        #region Members

        private Generic Generic;

        private static string cString
        {
            get { return PrivacyCore.Instance.CommonHelper.GetDBConnectionString(); }
        }

        #endregion

        public ConfigHelper(Generic generic)
        {
            Generic = generic;
        }

        #region Public Methods

        /// <summary>
        /// The stored value of the key; "" when the key is missing or on error.
        /// </summary>
        public string GetValue(string key)
        {
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "SELECT [Value] FROM [Config] WHERE [Key] = @key";
                    dbcmd.Parameters.AddWithValue("@key", key);
                    return Convert.ToString(dbcmd.ExecuteScalar()) ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Key to value for the given keys in one query. Keys without a row are left out; null on
        /// error.
        /// </summary>
        public Dictionary<string, string> GetValues(string[] keys)
        {
            try
            {
                var values = new Dictionary<string, string>();
                if (keys == null || keys.Length == 0)
                    return values;
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "SELECT [Key], [Value] FROM [Config] WHERE [Key] IN (" +
                                        string.Join(", ", keys.Select((k, i) => "@key" + i)) + ")";
                    for (int i = 0; i < keys.Length; i++)
                        dbcmd.Parameters.AddWithValue("@key" + i, keys[i]);
                    using (SqlCeDataReader reader = dbcmd.ExecuteReader())
                    {
                        while (reader.Read())
                            values[Convert.ToString(reader["Key"])] = Convert.ToString(reader["Value"]);
                    }
                }
                return values;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Updates the key's value, or inserts the key when it has no row yet.
        /// </summary>
        public void UpdateValueByKey(string key, string value)
        {
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "UPDATE [Config] SET [Value] = @value WHERE [Key] = @key";
                    dbcmd.Parameters.AddWithValue("@key", key);
                    dbcmd.Parameters.AddWithValue("@value", value);
                    if (dbcmd.ExecuteNonQuery() == 0)
                    {
                        dbcmd.CommandText = "INSERT INTO [Config] ([Key], [Value]) VALUES (@key, @value)";
                        dbcmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Adds the column when the table does not have it. defaultSql is SQL text (e.g. "'generic'");
        /// a column that is not nullable gets "NOT NULL DEFAULT defaultSql". The type is put into
        /// the SQL, so it is limited to letters, digits, underscore, parentheses, comma and space.
        /// </summary>
        public void CreateFieldIfNotExists(string table, string column, string sqlType, bool isNullable, string defaultSql)
        {
            try
            {
                if (sqlType == null || !Regex.IsMatch(sqlType, @"^[A-Za-z0-9_(), ]+$"))
                    return;
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = "SELECT COUNT(*) FROM information_schema.columns WHERE table_name=@tableName and column_name=@columnName";
                    dbcmd.Parameters.AddWithValue("@tableName", table);
                    dbcmd.Parameters.AddWithValue("@columnName", column);
                    if (Convert.ToInt32(dbcmd.ExecuteScalar()) > 0)
                        return;
                    string nullSql = isNullable ? " NULL" : " NOT NULL";
                    if (!string.IsNullOrEmpty(defaultSql))
                        nullSql += " DEFAULT " + defaultSql;
                    dbcmd.CommandText = "ALTER TABLE " + CommonDbHelper.QuoteName(table) + " ADD " + CommonDbHelper.QuoteName(column) + " " + sqlType + nullSql;
                    dbcmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Keeps the install time in step between the current user's registry (epochAtInstall) and
        /// the Config table (InstallDate): an empty or "0" side is filled from the other. No new
        /// time is made up when both are empty.
        /// </summary>
        public void UpdateEpochData()
        {
            try
            {
                var registry = PrivacyCore.Instance.RegistryHelper;
                string epochAtInstall = registry.GetHKCUKeyValue("epochAtInstall").String().Trim();
                string installDate = GetValue(ConfigKey.InstallDate).Trim();
                bool hasRegistry = !epochAtInstall.NullOrWhitespace() && epochAtInstall != "0";
                bool hasConfig = !installDate.NullOrWhitespace() && installDate != "0";
                if (!hasRegistry && hasConfig)
                    registry.SaveHKCUKeyValue("epochAtInstall", installDate);
                else if (hasRegistry && !hasConfig)
                    UpdateValueByKey(ConfigKey.InstallDate, epochAtInstall);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Sets each blocked-tracker counter (today, week, month, year) back to 0 when the period
        /// that began at its TrackingAttemptsCleared_* time has passed, and records the new start.
        /// The ended day and month go into the report graphs; the ended day's count becomes
        /// yesterday's when that day was yesterday.
        /// </summary>
        public void ResetTrackingAttempt()
        {
            try
            {
                DateTime now = DateTime.Now;
                string nowEpoch = now.LocalToEpochNoNull().ToInt().String();
                var values = GetValues(new[] { ConfigKey.TrackingAttemptsCleared_Today, ConfigKey.TrackingAttemptsCleared_Week,
                    ConfigKey.TrackingAttemptsCleared_Month, ConfigKey.TrackingAttemptsCleared_Year, ConfigKey.TrackingAttemptsBlocked_Today,
                    ConfigKey.TrackingAttemptsBlocked_Month });
                DateTime Cleared(string key) => values.TryGetValue(key, out string v) ? v.EpochToLocalNoNull() : DateTime.MinValue;

                DateTime clearedDay = Cleared(ConfigKey.TrackingAttemptsCleared_Today);
                if (clearedDay.Date != now.Date)
                {
                    values.TryGetValue(ConfigKey.TrackingAttemptsBlocked_Today, out string today);
                    PrivacyCore.Instance.TrackingHelper.UpdateLastSixDaysData(today.ToInt(), true);
                    UpdateValueByKey(ConfigKey.TrackingAttemptsBlocked_Yesterday, clearedDay.Date == now.Date.AddDays(-1) ? today.ToInt().String() : "0");
                    ResetCounter(ConfigKey.TrackingAttemptsBlocked_Today, ConfigKey.TrackingAttemptsCleared_Today, nowEpoch);
                }
                if (StartOfWeek(Cleared(ConfigKey.TrackingAttemptsCleared_Week)) != StartOfWeek(now))
                    ResetCounter(ConfigKey.TrackingAttemptsBlocked_Week, ConfigKey.TrackingAttemptsCleared_Week, nowEpoch);
                DateTime clearedMonth = Cleared(ConfigKey.TrackingAttemptsCleared_Month);
                if (clearedMonth.Year != now.Year || clearedMonth.Month != now.Month)
                {
                    values.TryGetValue(ConfigKey.TrackingAttemptsBlocked_Month, out string month);
                    PrivacyCore.Instance.TrackingHelper.UpdateLastSixMonthsData(month.ToInt(), true);
                    ResetCounter(ConfigKey.TrackingAttemptsBlocked_Month, ConfigKey.TrackingAttemptsCleared_Month, nowEpoch);
                }
                if (Cleared(ConfigKey.TrackingAttemptsCleared_Year).Year != now.Year)
                    ResetCounter(ConfigKey.TrackingAttemptsBlocked_Year, ConfigKey.TrackingAttemptsCleared_Year, nowEpoch);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Switches the paid-only settings off when the licence has run out: fingerprint changes
        /// for every browser and the network filter, and scheduled cookie clearing.
        /// </summary>
        public void UpdateToExpiredSetting()
        {
            try
            {
                foreach (var key in new[] { ConfigKey.GlobalFGChangesCH, ConfigKey.GlobalFGChangesEDGE, ConfigKey.GlobalFGChangesFF,
                    ConfigKey.GlobalFGChangesIE, ConfigKey.GlobalFGChangesOPERA, ConfigKey.GlobalFGChangesNetFilter, ConfigKey.EnabledSchedCookieClearing })
                    UpdateValueByKey(key, "false");
                foreach (var key in new[] { ConfigKey.CookieClearIntervalCH, ConfigKey.CookieClearIntervalEdge, ConfigKey.CookieClearIntervalFF,
                    ConfigKey.CookieClearIntervalIE, ConfigKey.CookieClearIntervalOpera })
                    UpdateValueByKey(key, "0");
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        #endregion

        #region Private Methods

        private void ResetCounter(string countKey, string clearedKey, string nowEpoch)
        {
            UpdateValueByKey(countKey, "0");
            UpdateValueByKey(clearedKey, nowEpoch);
        }

        /// <summary>
        /// The first day of the week (by the current culture) that holds the date.
        /// </summary>
        internal static DateTime StartOfWeek(DateTime date)
        {
            int back = (7 + (date.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
            return date.Date == DateTime.MinValue ? DateTime.MinValue : date.Date.AddDays(-back);
        }

        #endregion
    }
}
