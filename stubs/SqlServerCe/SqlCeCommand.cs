// Stands in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact): each execution runs
// the T-SQL, translated by SqlCeTranslator, as a fresh System.Data.SQLite command, so a reader
// may stay open while the same command runs another statement.
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public int ExecuteNonQuery()
        {
            var alter = SqlCeTranslator.AlterColumn(CommandText);
            if (alter != null)
                return SqlCeTranslator.RebuildWithColumn(Connection.Inner, alter);
            using (var cmd = Build())
                return cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (var cmd = Build())
                return cmd.ExecuteScalar();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(Build().ExecuteReader());
        }

        public void Dispose()
        {
        }

        private SQLiteCommand Build()
        {
            var sql = SqlCeTranslator.Translate(CommandText);
            var cmd = new SQLiteCommand(sql, Connection.Inner);
            // Only the parameters the statement names are bound; SQL CE ignores the others.
            foreach (var p in Parameters)
                if (Regex.IsMatch(sql, Regex.Escape(p.ParameterName) + @"(?!\w)"))
                    cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
            return cmd;
        }
    }
}
