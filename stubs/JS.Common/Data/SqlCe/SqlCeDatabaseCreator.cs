// Stand-in for the maker's JS.Common.Data.SqlCe: makes a new SQL Server Compact file and runs a
// schema script (its GO-separated statements) on it.
using System;
using System.Data.SqlServerCe;
using System.Linq;

namespace JS.Common.Data.SqlCe
{
    public class SqlCeDatabaseCreator
    {
        public T CreateDatabase<T>(string file, string[] schema) where T : SqlCeDatabase
        {
            string connectionString = new SqlCeConnectionParameters().GetConnectionString(file);
            using (var engine = new SqlCeEngine(connectionString))
            {
                engine.CreateDatabase();
            }
            using (var connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
                using (SqlCeTransaction transaction = connection.BeginTransaction())
                {
                    foreach (string statement in schema.Where(s => !string.IsNullOrWhiteSpace(s)))
                    {
                        using (var command = new SqlCeCommand(statement, connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            return (T)Activator.CreateInstance(typeof(T), file);
        }
    }
}
