// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): opens the same
// database file through System.Data.SQLite. Only "Data Source" of the connection string is kept.
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var source = Convert.ToString(given["Data Source"]).Replace('\\', Path.DirectorySeparatorChar);
            // Like SQL Server Compact, opening a database file that does not exist fails.
            var builder = new SQLiteConnectionStringBuilder { DataSource = source, FailIfMissing = true };
            Inner = new SQLiteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
