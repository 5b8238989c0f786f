using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using PrivacyCore.Models.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrivacyCore.DBHelper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E47A9B21-3C58-4F6D-8A1E-C9D02B5F7A63")]
    public class TrackingHelper
    {
        private Generic Generic;

        public TrackingHelper(Generic generic)
        {
            Generic = generic;
        }

        public IEnumerable<Trackings> GetNTrackers(int n) { throw new NotImplementedException(); }

        public int GetLatestTrackingActivityCount(int lastShownId, out Trackings latest, out bool isReportTrackingNotify) { throw new NotImplementedException(); }

        public IEnumerable<Trackings> GetTrackingFilterData(TrackingRange range, TrackingType type) { throw new NotImplementedException(); }

        public IEnumerable<Trackings> GetTrackersMinutesBefore(int minutes) { throw new NotImplementedException(); }

        public IEnumerable<Obfuscations> GetLastNObfuscationHistory(int n) { throw new NotImplementedException(); }

        public void DeleteHistoryRecords(int maxRows, string tabName, out int rowsAffected) { throw new NotImplementedException(); }

        public void InsertObfuscationRecord(DateTime date, string a, string b, string browserName) { throw new NotImplementedException(); }

        public void InsertObfuscationRecord(out int avatarId, out string avatarName, string browserName) { throw new NotImplementedException(); }

        public void UpdateLastTrackerCount(int trackersLost) { throw new NotImplementedException(); }

        public void UpdateLastSixMonthsData(int monthlyTotal, bool flag) { throw new NotImplementedException(); }

        public void UpdateLastSixDaysData(int todayTotal, bool flag) { throw new NotImplementedException(); }
    }
}
