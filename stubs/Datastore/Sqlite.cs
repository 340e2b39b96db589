// Stand-in for the native "datastore" library: the SQLite plumbing shared by the two stores.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace datastore
{
    internal sealed class SqliteFile
    {
        private readonly string connectionString;
        private readonly object gate = new object();

        internal SqliteFile(string path, string schema)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            connectionString = "Data Source=" + path + ";Version=3;";
            Execute(schema);
        }

        internal int Execute(string sql, params object[] args)
        {
            lock (gate)
            {
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (var command = Command(connection, sql, args)) return command.ExecuteNonQuery();
                }
            }
        }

        internal List<T> Query<T>(Func<SqliteDataReader, T> read, string sql, params object[] args)
        {
            var rows = new List<T>();
            lock (gate)
            {
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (var command = Command(connection, sql, args))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read()) rows.Add(read(reader));
                }
            }
            return rows;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, args[i] is DateTime time ? (object)time.ToUniversalTime().Ticks : args[i]);
            return command;
        }

        internal static DateTime Time(SqliteDataReader reader, int column) =>
            new DateTime(reader.GetInt64(column), DateTimeKind.Utc);
    }

    /// <summary>Root folder of both stores, set once by the host before they are created.</summary>
    public static class DataStoreSettings
    {
        internal static string AppStatePath;
        internal static string EventPath;

        public static void setAppStateDataStorePath(string path) => AppStatePath = path;
        public static void setEventDataStorePath(string path) => EventPath = path;
    }

    /// <summary>A native vector of result logs.</summary>
    public class ResultVector<T> : List<T>, IDisposable
    {
        public ResultVector() { }
        internal ResultVector(IEnumerable<T> items) : base(items) { }
        public void Dispose() { }
    }

    public sealed class optionalTimePoint
    {
        private readonly DateTime? value;
        private optionalTimePoint(DateTime? value) { this.value = value; }
        public static optionalTimePoint makeOptional(DateTime v) => new optionalTimePoint(v);
        public static optionalTimePoint none() => new optionalTimePoint(null);
        public bool isPresent() => value.HasValue;
        public DateTime get() => value.Value;
    }
}
