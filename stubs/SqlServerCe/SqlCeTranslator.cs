// Stands in for the SQL Server Compact query engine: rewrites the T-SQL the code sends where
// SQLite differs (information_schema.columns, DELETE without FROM, TOP n, ALTER TABLE ... ALTER COLUMN).
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private const string Columns =
            "(SELECT m.name AS table_name, p.name AS column_name, " +
            "lower(trim(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END)) AS data_type " +
            "FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table')";

        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\binformation_schema\.columns\b", Columns, Options);
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", Options);
            var top = Regex.Match(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*(\(\s*[^)]+\)|\d+)\s+(.*?)\s*;?\s*$", Options);
            if (top.Success)
                sql = top.Groups[1].Value + top.Groups[3].Value + " LIMIT " + top.Groups[2].Value;
            return sql;
        }

        /// <summary>[table, column, new definition] of an ALTER COLUMN statement, else null.</summary>
        public static string[] AlterColumn(string sql)
        {
            var m = Regex.Match(sql ?? "", @"^\s*ALTER\s+TABLE\s+(\[(?:[^\]]|\]\])+\]|\S+)\s+ALTER\s+COLUMN\s+(\[(?:[^\]]|\]\])+\]|\S+)\s+(.+?)\s*;?\s*$", Options);
            return m.Success ? new[] { Unquote(m.Groups[1].Value), Unquote(m.Groups[2].Value), m.Groups[3].Value } : null;
        }

        /// <summary>
        /// SQLite cannot alter a column, so the table is rebuilt with the new definition and its
        /// rows copied over. Returns the number of rows copied.
        /// </summary>
        public static int RebuildWithColumn(SQLiteConnection conn, string[] alter)
        {
            string table = alter[0], temp = alter[0] + "__altered";
            using (var tx = conn.BeginTransaction())
            {
                var create = new SQLiteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t", conn, tx);
                create.Parameters.AddWithValue("@t", table);
                var autoIncrement = Convert.ToString(create.ExecuteScalar()).IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0;
                var defs = new List<string>();
                var info = new SQLiteCommand("SELECT name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@t) ORDER BY cid", conn, tx);
                info.Parameters.AddWithValue("@t", table);
                using (var r = info.ExecuteReader())
                    while (r.Read())
                    {
                        var name = Convert.ToString(r[0]);
                        var pk = Convert.ToInt32(r[4]) > 0 ? " PRIMARY KEY" + (autoIncrement ? " AUTOINCREMENT" : "") : "";
                        if (string.Equals(name, alter[1], StringComparison.OrdinalIgnoreCase))
                            defs.Add(Quote(name) + " " + alter[2] + pk);
                        else
                            defs.Add(Quote(name) + " " + r[1] + pk + (Convert.ToInt32(r[2]) != 0 ? " NOT NULL" : "") +
                                     (r[3] is DBNull ? "" : " DEFAULT " + r[3]));
                    }
                if (defs.Count == 0)
                    throw new SQLiteException("The table " + table + " does not exist.");
                new SQLiteCommand("CREATE TABLE " + Quote(temp) + " (" + string.Join(", ", defs) + ")", conn, tx).ExecuteNonQuery();
                var copied = new SQLiteCommand("INSERT INTO " + Quote(temp) + " SELECT * FROM " + Quote(table), conn, tx).ExecuteNonQuery();
                new SQLiteCommand("DROP TABLE " + Quote(table), conn, tx).ExecuteNonQuery();
                new SQLiteCommand("ALTER TABLE " + Quote(temp) + " RENAME TO " + Quote(table), conn, tx).ExecuteNonQuery();
                tx.Commit();
                return copied;
            }
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string Unquote(string name)
        {
            return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }
    }
}
