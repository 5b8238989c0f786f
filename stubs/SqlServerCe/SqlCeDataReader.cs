// Stands in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact): reads the rows of
// a System.Data.SQLite reader.
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : IDisposable
    {
        private readonly SQLiteDataReader inner;

        internal SqlCeDataReader(SQLiteDataReader reader)
        {
            inner = reader;
        }

        public object this[string name] => inner[name];

        public bool Read()
        {
            return inner.Read();
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }
}
