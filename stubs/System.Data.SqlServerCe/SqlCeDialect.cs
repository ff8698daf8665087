// Stand-in for System.Data.SqlServerCe (SQL Server Compact): turns the SQL Server Compact statements
// that SQLite cannot run into SQLite ones, so callers keep their SQL as written.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Name = @"(\[[^\]]+\]|""[^""]+""|\w+)";

        private static readonly Regex AddKey = new Regex(
            @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+CONSTRAINT\s+" + Name +
            @"\s+(?:PRIMARY\s+KEY|UNIQUE)(?:\s+(?:NON)?CLUSTERED)?\s*\(([^)]*)\)\s*;?\s*$", Options);

        private static readonly Regex AddForeignKey = new Regex(
            @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+CONSTRAINT\s+" + Name +
            @"\s+FOREIGN\s+KEY\s*\(([^)]*)\)\s*REFERENCES\s+" + Name + @"\s*\(([^)]*)\)(.*?);?\s*$", Options);

        private static readonly Regex DropConstraint = new Regex(
            @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+DROP\s+CONSTRAINT\s+" + Name + @"\s*;?\s*$", Options);

        private static readonly Regex TableDefinition = new Regex(@"^\s*(CREATE\s+TABLE|ALTER\s+TABLE\s+\S+\s+ADD\s+(?!CONSTRAINT))", Options);

        // SQL Server Compact compares text without regard to case; SQLite needs NOCASE for that.
        private static readonly Regex TextType = new Regex(@"\b(n?(?:var)?char\s*\(\s*\d+\s*\)|n?text)(?!\s+COLLATE)", RegexOptions.IgnoreCase);

        private static readonly Regex SchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);

        public static string Translate(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                return sql;
            }

            sql = SchemaTables.Replace(sql, "(SELECT name COLLATE NOCASE AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table')");

            Match match = AddKey.Match(sql);
            if (match.Success)
            {
                // A primary key becomes a unique index, which SQLite lets hold NULLs, while a SQL
                // Server Compact primary key rejects NULL.
                return string.Format("CREATE UNIQUE INDEX {0} ON {1} ({2});",
                                     match.Groups[2].Value, match.Groups[1].Value, match.Groups[3].Value);
            }

            match = AddForeignKey.Match(sql);
            if (match.Success)
            {
                return ForeignKeyTriggers(match.Groups[1].Value, Bare(match.Groups[2].Value), match.Groups[3].Value,
                                          match.Groups[4].Value, match.Groups[5].Value, match.Groups[6].Value);
            }

            match = DropConstraint.Match(sql);
            if (match.Success)
            {
                string name = Bare(match.Groups[2].Value);
                return string.Format("DROP INDEX IF EXISTS [{0}]; DROP TRIGGER IF EXISTS [{0}_Delete]; DROP TRIGGER IF EXISTS [{0}_Update];", name);
            }

            if (TableDefinition.IsMatch(sql))
            {
                // SQLite's NOCASE folds only ASCII letters, so other letters still compare by
                // case, unlike SQL Server Compact's case-insensitive collation.
                return TextType.Replace(sql, "$1 COLLATE NOCASE");
            }

            return sql;
        }

        /// <summary>
        /// Triggers are made only on the parent table, so inserting or updating a child row whose
        /// key has no parent row is not rejected, unlike a SQL Server Compact foreign key.
        /// </summary>
        private static string ForeignKeyTriggers(string table, string name, string columns, string parent, string parentColumns, string actions)
        {
            string[] child = columns.Split(',');
            string[] key = parentColumns.Split(',');
            var where = new StringBuilder();
            var set = new StringBuilder();
            for (int i = 0; i < child.Length; i++)
            {
                where.AppendFormat("{0}{1} = OLD.{2}", i == 0 ? string.Empty : " AND ", child[i].Trim(), key[i].Trim());
                set.AppendFormat("{0}{1} = NEW.{2}", i == 0 ? string.Empty : ", ", child[i].Trim(), key[i].Trim());
            }

            bool deleteCascade = Regex.IsMatch(actions, @"ON\s+DELETE\s+CASCADE", RegexOptions.IgnoreCase);
            bool updateCascade = Regex.IsMatch(actions, @"ON\s+UPDATE\s+CASCADE", RegexOptions.IgnoreCase);
            string restrict = string.Format("SELECT RAISE(ABORT, 'The primary key value cannot be deleted because references to this key still exist. [ Foreign key constraint name = {0} ]') WHERE EXISTS (SELECT 1 FROM {1} WHERE {2});", name, table, where);

            var sql = new StringBuilder();
            sql.AppendFormat("CREATE TRIGGER [{0}_Delete] {1} DELETE ON {2} BEGIN {3} END;", name,
                             deleteCascade ? "AFTER" : "BEFORE", parent,
                             deleteCascade ? string.Format("DELETE FROM {0} WHERE {1};", table, where) : restrict);
            sql.AppendFormat(" CREATE TRIGGER [{0}_Update] {1} UPDATE OF {2} ON {3} BEGIN {4} END;", name,
                             updateCascade ? "AFTER" : "BEFORE", parentColumns, parent,
                             updateCascade ? string.Format("UPDATE {0} SET {1} WHERE {2};", table, set, where) : restrict);
            return sql.ToString();
        }

        private static string Bare(string name)
        {
            return name.Trim('[', ']', '"');
        }
    }
}
