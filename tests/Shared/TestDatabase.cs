// Test helper, linked into the test projects that read or write what a program stored in its SQLite file:
// parameterised SQL, the values taking the names @p0, @p1, ...
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

internal static class TestDatabase
{
    public static T Run<T>(string databasePath, string sql, object[] values, Func<SqliteCommand, T> run)
    {
        using (var connection = new SqliteConnection("Data Source=" + databasePath))
        using (SqliteCommand command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return run(command);
        }
    }

    public static void Execute(string databasePath, string sql, params object[] values)
    {
        Run(databasePath, sql, values, command => command.ExecuteNonQuery());
    }

    /// <summary>The first column of the first row, or null.</summary>
    public static object Scalar(string databasePath, string sql, params object[] values)
    {
        return Run(databasePath, sql, values, command => command.ExecuteScalar());
    }

    /// <summary>The rows of a query, columns joined by ':'.</summary>
    public static string[] Rows(string databasePath, string sql, params object[] values)
    {
        return Run(databasePath, sql, values, command =>
        {
            var rows = new List<string>();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(string.Join(":", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                }
            }
            return rows.ToArray();
        });
    }
}
