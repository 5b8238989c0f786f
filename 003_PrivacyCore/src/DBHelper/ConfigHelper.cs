using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrivacyCore.DBHelper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5B0F3C1E-7A52-4C1D-9E0B-2F6A8D41C3B7")]
    public class ConfigHelper
    {
        private Generic Generic;

        public ConfigHelper(Generic generic)
        {
            Generic = generic;
        }

        public string GetValue(string key) { throw new NotImplementedException(); }

        public Dictionary<string, string> GetValues(string[] keys) { throw new NotImplementedException(); }

        public void UpdateValueByKey(string key, string value) { throw new NotImplementedException(); }

        public void CreateFieldIfNotExists(string table, string column, string sqlType, bool isNullable, string defaultSql) { throw new NotImplementedException(); }

        public void UpdateEpochData() { throw new NotImplementedException(); }

        public void ResetTrackingAttempt() { throw new NotImplementedException(); }

        public void UpdateToExpiredSetting() { throw new NotImplementedException(); }
    }
}
