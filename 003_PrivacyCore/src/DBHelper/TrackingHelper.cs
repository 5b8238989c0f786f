using Newtonsoft.Json;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacyCore.Models.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using static PrivacyCore.Models.Constants;

namespace PrivacyCore.DBHelper
{
    /// <summary>
    /// The EllaLioEntries table: tracker entries, and fingerprint-change records (Category
    /// "fingerprintchange") with their avatar and the trackers blocked under them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E47A9B21-3C58-4F6D-8A1E-C9D02B5F7A63")]
    public class TrackingHelper
    {
        #region Members

        private Generic Generic;
        private static readonly Random random = new Random();
        private const string FingerprintCategory = "fingerprintchange";
        private const string TrackerRows = "(Category IS NULL OR Category <> @fingerprint)";
        private const string FingerprintRows = "Category = @fingerprint";
        private static readonly CultureInfo enUS = new CultureInfo("en-US");

        private static string cString
        {
            get { return PrivacyCore.Instance.CommonHelper.GetDBConnectionString(); }
        }

        #endregion

        public TrackingHelper(Generic generic)
        {
            Generic = generic;
        }

        #region Public Methods

        /// <summary>
        /// The newest n tracker entries.
        /// </summary>
        public IEnumerable<Trackings> GetNTrackers(int n)
        {
            return ReadTrackers("SELECT TOP (@n) * FROM [EllaLioEntries] WHERE " + TrackerRows + " ORDER BY EllaLioEntryDate DESC, ID DESC", ("@n", n));
        }

        /// <summary>
        /// The number of tracker entries after lastShownId. latest is the newest tracker entry (a
        /// blank one with lastShownId when there is none); isReportTrackingNotify is the
        /// IsTrackingNotify setting.
        /// </summary>
        public int GetLatestTrackingActivityCount(int lastShownId, out Trackings latest, out bool isReportTrackingNotify)
        {
            latest = new Trackings { Id = lastShownId };
            isReportTrackingNotify = false;
            try
            {
                bool.TryParse(PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.IsTrackingNotify), out isReportTrackingNotify);
                latest = ReadTrackers("SELECT TOP (1) * FROM [EllaLioEntries] WHERE " + TrackerRows + " ORDER BY ID DESC").FirstOrDefault() ?? latest;
                return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [EllaLioEntries] WHERE " + TrackerRows + " AND ID > @id", ("@id", lastShownId)));
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Tracker entries, newest first, from today, this week or this month (any other range:
        /// all), that were blocked or only detected (any other type: both).
        /// </summary>
        public IEnumerable<Trackings> GetTrackingFilterData(TrackingRange range, TrackingType type)
        {
            DateTime today = DateTime.Today;
            DateTime from;
            switch (range)
            {
                case TrackingRange.Today: from = today; break;
                case TrackingRange.ThisWeek: from = ConfigHelper.StartOfWeek(today); break;
                case TrackingRange.ThisMonth: from = new DateTime(today.Year, today.Month, 1); break;
                default: from = DateTime.MinValue; break;
            }
            string sql = "SELECT * FROM [EllaLioEntries] WHERE " + TrackerRows;
            if (from != DateTime.MinValue)
                sql += " AND EllaLioEntryDate >= @from";
            if (type == TrackingType.Blocked || type == TrackingType.Detected)
                sql += " AND IsBlocked = @blocked";
            return ReadTrackers(sql + " ORDER BY EllaLioEntryDate DESC, ID DESC",
                ("@from", (long)from.LocalToEpochNoNull()), ("@blocked", type == TrackingType.Blocked));
        }

        /// <summary>
        /// Tracker entries of the last given minutes, newest first.
        /// </summary>
        public IEnumerable<Trackings> GetTrackersMinutesBefore(int minutes)
        {
            return ReadTrackers("SELECT * FROM [EllaLioEntries] WHERE " + TrackerRows + " AND EllaLioEntryDate >= @from ORDER BY EllaLioEntryDate DESC, ID DESC",
                ("@from", (long)DateTime.Now.AddMinutes(-minutes).LocalToEpochNoNull()));
        }

        /// <summary>
        /// The newest n fingerprint-change records.
        /// </summary>
        public IEnumerable<Obfuscations> GetLastNObfuscationHistory(int n)
        {
            var records = new List<Obfuscations>();
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = Command(conn, "SELECT TOP (@n) * FROM [EllaLioEntries] WHERE " + FingerprintRows + " ORDER BY EllaLioEntryDate DESC, ID DESC", ("@n", n));
                    using (SqlCeDataReader reader = dbcmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            records.Add(new Obfuscations
                            {
                                Id = Convert.ToInt32(reader["ID"]),
                                DateTime = reader["EllaLioEntryDate"].EpochToLocalNoNull(),
                                AvatarId = Convert.ToInt32(reader["AvatarId"]),
                                AvatarName = reader["AvatarName"].String(),
                                BrowserFor = reader["BrowserFor"].String(),
                                TrackersLost = Convert.ToInt32(reader["TrackersLost"])
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return records;
        }

        /// <summary>
        /// Deletes up to maxRows of the oldest tracker entries ("potentialtracking") or
        /// fingerprint-change records ("fingerprintchange"); any other tab deletes nothing.
        /// </summary>
        public void DeleteHistoryRecords(int maxRows, string tabName, out int rowsAffected)
        {
            rowsAffected = 0;
            try
            {
                string rows = tabName == "potentialtracking" ? TrackerRows : tabName == "fingerprintchange" ? FingerprintRows : null;
                if (rows == null)
                    return;
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    SqlCeCommand dbcmd = Command(conn, "SELECT TOP (@n) ID FROM [EllaLioEntries] WHERE " + rows + " ORDER BY ID", ("@n", maxRows));
                    int lastId = 0;
                    using (SqlCeDataReader reader = dbcmd.ExecuteReader())
                    {
                        while (reader.Read())
                            lastId = Convert.ToInt32(reader["ID"]);
                    }
                    dbcmd.CommandText = "DELETE FROM [EllaLioEntries] WHERE " + rows + " AND ID <= @lastId";
                    dbcmd.Parameters.AddWithValue("@lastId", lastId);
                    rowsAffected = dbcmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Adds a fingerprint-change record without an avatar; source and script go into the
        /// Source and Script columns.
        /// </summary>
        public void InsertObfuscationRecord(DateTime date, string source, string script, string browserName)
        {
            Insert(date, source, script, browserName, null, null);
        }

        /// <summary>
        /// Adds a fingerprint-change record with a random avatar (AvatarConst): an id from
        /// MinAvatarId to MaxAvatarId and an adjective-noun name, picked again up to MaxRetry
        /// times while it repeats one of the last LastNCheck avatars.
        /// </summary>
        public void InsertObfuscationRecord(out int avatarId, out string avatarName, string browserName)
        {
            avatarId = -1;
            avatarName = string.Empty;
            try
            {
                var recent = GetLastNObfuscationHistory(AvatarConst.LastNCheck).ToList();
                for (int attempt = 0; attempt < AvatarConst.MaxRetry; attempt++)
                {
                    lock (random)
                    {
                        avatarId = random.Next(AvatarConst.MinAvatarId, AvatarConst.MaxAvatarId + 1);
                        avatarName = AvatarConst.AvatarAdjective[random.Next(AvatarConst.AvatarAdjective.Length)] + " " +
                                     AvatarConst.AvatarNoun[random.Next(AvatarConst.AvatarNoun.Length)];
                    }
                    int id = avatarId;
                    string name = avatarName;
                    if (!recent.Any(r => r.AvatarId == id || r.AvatarName == name))
                        break;
                }
                Insert(DateTime.Now, null, null, browserName, avatarId, avatarName);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Stores the number of trackers blocked under the latest fingerprint in that
        /// fingerprint-change record.
        /// </summary>
        public void UpdateLastTrackerCount(int trackersLost)
        {
            try
            {
                Scalar("UPDATE [EllaLioEntries] SET TrackersLost = @count WHERE ID = (SELECT MAX(ID) FROM [EllaLioEntries] WHERE " + FingerprintRows + ")",
                    ("@count", trackersLost));
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Writes LastSixMonthsData: the blocked counts of this month and the six before it,
        /// labelled "jan", "feb", ... The total is this month's, or with periodEnded that of the
        /// month that began at TrackingAttemptsCleared_Month.
        /// </summary>
        public void UpdateLastSixMonthsData(int monthlyTotal, bool periodEnded)
        {
            UpdateGraph(ConfigKey.LastSixMonthsData, ConfigKey.TrackingAttemptsCleared_Month, monthlyTotal, periodEnded,
                d => new DateTime(d.Year, d.Month, 1), (d, back) => d.AddMonths(-back), d => d.ToString("MMM", enUS).ToLower());
        }

        /// <summary>
        /// Writes LastSixDaysData: the blocked counts of today and the six days before it,
        /// labelled "mon", "tue", ... and "today" last. The total is today's, or with periodEnded
        /// that of the day of TrackingAttemptsCleared_Today.
        /// </summary>
        public void UpdateLastSixDaysData(int todayTotal, bool periodEnded)
        {
            UpdateGraph(ConfigKey.LastSixDaysData, ConfigKey.TrackingAttemptsCleared_Today, todayTotal, periodEnded,
                d => d.Date, (d, back) => d.AddDays(-back), d => d == DateTime.Today ? "today" : d.ToString("ddd", enUS).ToLower());
        }

        #endregion

        #region Private Methods

        private void UpdateGraph(string graphKey, string clearedKey, int total, bool periodEnded,
            Func<DateTime, DateTime> slotOf, Func<DateTime, int, DateTime> back, Func<DateTime, string> label)
        {
            try
            {
                var config = PrivacyCore.Instance.ConfigHelper;
                var scores = new Dictionary<DateTime, int>();
                string json = config.GetValue(graphKey);
                var stored = json.NullOrWhitespace() ? null : JsonConvert.DeserializeObject<GraphData>(json);
                foreach (var score in stored?.ScoreDetails ?? new List<ScoreData>())
                    scores[slotOf(score.LastUpdatedOn)] = score.Score;
                scores[slotOf(periodEnded ? config.GetValue(clearedKey).EpochToLocalNoNull() : DateTime.Now)] = total;

                var graph = new GraphData { ScoreDetails = new List<ScoreData>(), Label = new List<string>() };
                DateTime current = slotOf(DateTime.Now);
                for (int i = 6; i >= 0; i--)
                {
                    DateTime slot = back(current, i);
                    graph.ScoreDetails.Add(new ScoreData { Score = scores.TryGetValue(slot, out int s) ? s : 0, LastUpdatedOn = slot });
                    graph.Label.Add(label(slot));
                }
                config.UpdateValueByKey(graphKey, JsonConvert.SerializeObject(graph));
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        private void Insert(DateTime date, string source, string script, string browserName, int? avatarId, string avatarName)
        {
            try
            {
                string columns = "EllaLioEntryDate, Source, Script, BrowserFor, Category", values = "@date, @source, @script, @browser, @fingerprint";
                if (avatarId.HasValue)
                {
                    columns += ", AvatarId, AvatarName";
                    values += ", @avatarId, @avatarName";
                }
                Scalar("INSERT INTO [EllaLioEntries] (" + columns + ") VALUES (" + values + ")",
                    ("@date", (long)date.LocalToEpochNoNull()), ("@source", source), ("@script", script), ("@browser", browserName),
                    ("@avatarId", avatarId), ("@avatarName", avatarName));
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        private List<Trackings> ReadTrackers(string sql, params (string, object)[] parameters)
        {
            var trackers = new List<Trackings>();
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(cString))
                {
                    conn.Open();
                    using (SqlCeDataReader reader = Command(conn, sql, parameters).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            trackers.Add(new Trackings
                            {
                                Id = Convert.ToInt32(reader["ID"]),
                                DateTime = reader["EllaLioEntryDate"].EpochToLocalNoNull(),
                                Source = reader["Source"].String(),
                                Script = reader["Script"].String(),
                                Blocked = Convert.ToBoolean(reader["IsBlocked"]),
                                Score = reader["TrackingScore"].ToInt(),
                                Category = reader["Category"].String()
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return trackers;
        }

        /// <summary>
        /// Runs the statement (its first value, or null); "@fingerprint" is always bound.
        /// </summary>
        private static object Scalar(string sql, params (string, object)[] parameters)
        {
            using (SqlCeConnection conn = new SqlCeConnection(cString))
            {
                conn.Open();
                return Command(conn, sql, parameters).ExecuteScalar();
            }
        }

        private static SqlCeCommand Command(SqlCeConnection conn, string sql, params (string, object)[] parameters)
        {
            SqlCeCommand dbcmd = conn.CreateCommand();
            dbcmd.CommandText = sql;
            dbcmd.Parameters.AddWithValue("@fingerprint", FingerprintCategory);
            foreach (var (name, value) in parameters)
                dbcmd.Parameters.AddWithValue(name, value);
            return dbcmd;
        }

        #endregion
    }
}
