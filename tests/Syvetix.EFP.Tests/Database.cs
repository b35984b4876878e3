using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Syvetix.EFP.Stubs;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>
    /// The stand-in SQL Server, started once on a free port with src/Schema.sql. Each test stores its
    /// own rows under a snapshot of its own.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private static int _lastSnapshot;
        private readonly SqlServerStandIn _server;

        public Database()
        {
            _server = SqlServerStandIn.Start(0, Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
            ConnectionString = "Server=127.0.0.1," + _server.Port + ";User ID=x;Password=x;Encrypt=False";
        }

        public string ConnectionString { get; }

        public int NewSnapshot()
        {
            return Interlocked.Increment(ref _lastSnapshot);
        }

        /// <summary>Runs SQL with the values bound as @p0, @p1, ...; null stands for NULL.</summary>
        public void Run(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Inserts one row for each run of values as long as the column list.</summary>
        public void Insert(string table, string columns, params object[] values)
        {
            int count = columns.Split(',').Length;
            for (int row = 0; row < values.Length; row += count)
            {
                var names = Enumerable.Range(0, count).Select(i => "@p" + i);
                Run("INSERT INTO " + table + " (" + columns + ") VALUES (" + string.Join(", ", names) + ")", values.Skip(row).Take(count).ToArray());
            }
        }

        /// <summary>The sorted values of one column over the rows, null where a row lacks it.</summary>
        public static string[] Column(IEnumerable<Dictionary<string, object>> rows, string name)
        {
            return rows.Select(r => r.ContainsKey(name) ? r[name].ToString() : null).OrderBy(v => v, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
