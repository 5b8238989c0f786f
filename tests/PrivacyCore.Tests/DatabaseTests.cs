using System;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacyCore.Tests
{
    [Collection("PrivacyCore")]
    public class DatabaseTests
    {
        private static PrivacyCore Core => PrivacyCore.Instance;

        /// <summary>Runs SQL on the test database; the tracker rows come from outside PrivacyCore.</summary>
        private static object Sql(string sql, params object[] values)
        {
            using (var conn = new SqlCeConnection(Core.CommonHelper.GetDBConnectionString()))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        private static long Epoch(DateTime local) => (long)local.LocalToEpochNoNull();

        private static int AddTracker(DateTime date, bool blocked, string source = "https://t.example.com/x.js")
        {
            Sql("INSERT INTO EllaLioEntries (EllaLioEntryDate, Source, IsBlocked) VALUES (@p0, @p1, @p2)", Epoch(date), source, blocked);
            return Convert.ToInt32(Sql("SELECT MAX(ID) FROM EllaLioEntries"));
        }

        [Fact]
        public void ConfigStoreGetsUpdatesAndInserts()
        {
            var config = Core.ConfigHelper;
            Assert.Equal("", config.GetValue("NoSuchKey"));
            config.UpdateValueByKey("TestKey", "one");
            config.UpdateValueByKey("TestKey", "two");
            Assert.Equal("two", config.GetValue("TestKey"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Config WHERE [Key] = 'TestKey'")));
            var values = config.GetValues(new[] { "TestKey", "NoSuchKey" });
            Assert.Equal("two", Assert.Single(values).Value);
        }

        [Fact]
        public void TrackingEntriesFilterCountAndDelete()
        {
            Sql("DELETE FROM EllaLioEntries");
            int first = AddTracker(DateTime.Now.AddSeconds(-5), true);
            AddTracker(DateTime.Now.AddSeconds(-3), false);
            AddTracker(DateTime.Now.AddDays(-40), true);
            Core.TrackingHelper.InsertObfuscationRecord(out _, out _, "GoogleChrome");
            var tracking = Core.TrackingHelper;

            Assert.Equal(3, tracking.GetTrackingFilterData(TrackingRange.All, TrackingType.All).Count());
            var blockedThisMonth = Assert.Single(tracking.GetTrackingFilterData(TrackingRange.ThisMonth, TrackingType.Blocked));
            Assert.Equal(first, blockedThisMonth.Id);
            Assert.Equal("generic", blockedThisMonth.Category);
            Assert.False(Assert.Single(tracking.GetTrackingFilterData(TrackingRange.Today, TrackingType.Detected)).Blocked);
            Assert.Equal(2, tracking.GetTrackersMinutesBefore(60).Count());

            Assert.Equal(2, tracking.GetLatestTrackingActivityCount(first, out var latest, out _));
            Assert.Equal(first + 2, latest.Id);

            tracking.DeleteHistoryRecords(100000, "potentialtracking", out int deleted);
            Assert.Equal(3, deleted);
            Assert.Empty(tracking.GetNTrackers(10));
            Assert.Single(tracking.GetLastNObfuscationHistory(10));
        }

        [Fact]
        public void ObfuscationRecordCarriesItsAvatar()
        {
            var tracking = Core.TrackingHelper;
            tracking.InsertObfuscationRecord(out int avatarId, out string avatarName, "MozillaFirefox");
            tracking.UpdateLastTrackerCount(7);

            Assert.InRange(avatarId, Constants.AvatarConst.MinAvatarId, Constants.AvatarConst.MaxAvatarId);
            var words = avatarName.Split(' ');
            Assert.Contains(words[0], Constants.AvatarConst.AvatarAdjective);
            Assert.Contains(words[1], Constants.AvatarConst.AvatarNoun);
            var record = tracking.GetLastNObfuscationHistory(1).Single();
            Assert.Equal((avatarId, avatarName, "MozillaFirefox", 7), (record.AvatarId, record.AvatarName, record.BrowserFor, record.TrackersLost));
        }

        [Fact]
        public void UAInterceptSaveAndRestore()
        {
            var intercept = Core.InterceptHelper;
            Sql("DELETE FROM UA_Intercept");
            Assert.True(intercept.ResetUAInterceptForBrowsers());
            Assert.True(intercept.Save("aB3dE9xQ-7", "4,4,9", false, false, false, Browsers.GoogleChrome));
            Assert.False(intercept.ResetUAInterceptForBrowsers());
            Assert.Equal("4,4,9", Sql("SELECT PluginIds FROM UA_Intercept WHERE BrowserFor = 'GoogleChrome'"));

            Assert.True(intercept.Save("", "", true, false, false, Browsers.GoogleChrome));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM UA_Intercept")));
            Assert.Equal("", Sql("SELECT UAToken || PluginIds FROM UA_Intercept WHERE RestoreDefault = 1"));
        }

        [Fact]
        public void AlterTableColumnReportsTheChangedColumn()
        {
            Sql("DELETE FROM UA_Intercept");
            Assert.True(Core.CommonDbHelper.AlterTableColumn("UA_Intercept", "UAToken", "nvarchar", "NVARCHAR(128)"));
            Assert.Equal("NVARCHAR(128)", Sql("SELECT type FROM pragma_table_info('UA_Intercept') WHERE name = 'UAToken'"));
        }

        [Fact]
        public void ClearOldRecordsKeepsTheAllowedMonths()
        {
            Sql("DELETE FROM EllaLioEntries");
            // MIDALIN keeps 12 months: this month and the 11 before it, from their first day.
            var cutoff = DateTime.Now.AddMonths(-11);
            cutoff = new DateTime(cutoff.Year, cutoff.Month, 1, 12, 0, 0);
            int kept = AddTracker(cutoff, true);
            AddTracker(cutoff.AddDays(-1), true);
            Core.CommonDbHelper.ClearOldRecords();

            for (int i = 0; i < 150 && Convert.ToInt32(Sql("SELECT COUNT(*) FROM EllaLioEntries")) > 1; i++)
                Thread.Sleep(100);
            Assert.Equal(kept.ToString(), Sql("SELECT GROUP_CONCAT(ID) FROM EllaLioEntries"));
        }

        [Fact]
        public void ResetTrackingAttemptRollsOverOnlyEndedPeriods()
        {
            var config = Core.ConfigHelper;
            DateTime now = DateTime.Now;
            string nowEpoch = Epoch(now).ToString();
            config.UpdateValueByKey("TrackingAttemptsCleared_Today", Epoch(now.AddDays(-1)).ToString());
            config.UpdateValueByKey("TrackingAttemptsCleared_Week", nowEpoch);
            config.UpdateValueByKey("TrackingAttemptsCleared_Month", Epoch(now.AddMonths(-2)).ToString());
            config.UpdateValueByKey("TrackingAttemptsCleared_Year", nowEpoch);
            foreach (var counter in new[] { "Today", "Week", "Month", "Year" })
                config.UpdateValueByKey("TrackingAttemptsBlocked_" + counter, "5");
            config.UpdateValueByKey("LastSixDaysData", "null");
            config.UpdateValueByKey("LastSixMonthsData", "");

            config.ResetTrackingAttempt();

            Assert.Equal(new[] { "0", "5", "0", "5", "5" }, new[] { "Today", "Week", "Month", "Year", "Yesterday" }
                .Select(c => config.GetValue("TrackingAttemptsBlocked_" + c)));
            Assert.True(config.GetValue("TrackingAttemptsCleared_Today").EpochToLocalNoNull() > now.AddMinutes(-1));
            var days = JsonConvert.DeserializeObject<GraphData>(config.GetValue("LastSixDaysData"));
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 5, 0 }, days.ScoreDetails.Select(s => s.Score));
            Assert.Equal("today", days.Label[6]);
            var months = JsonConvert.DeserializeObject<GraphData>(config.GetValue("LastSixMonthsData"));
            Assert.Equal(new[] { 0, 0, 0, 0, 5, 0, 0 }, months.ScoreDetails.Select(s => s.Score));
        }
    }
}
