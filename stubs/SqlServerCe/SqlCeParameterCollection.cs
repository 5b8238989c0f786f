// Stands in for System.Data.SqlServerCe.SqlCeParameterCollection and SqlCeParameter
// (SQL Server Compact): named values handed on to System.Data.SQLite.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public class SqlCeParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter { ParameterName = parameterName, Value = value ?? DBNull.Value };
            Add(parameter);
            return parameter;
        }
    }
}
