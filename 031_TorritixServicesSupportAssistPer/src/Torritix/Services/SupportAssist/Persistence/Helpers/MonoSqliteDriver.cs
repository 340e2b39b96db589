using System.Data.Common;
using Mono.Data.Sqlite;
using NHibernate.Connection;
using NHibernate.Driver;
using NHibernate.Engine;

namespace Torritix.Services.SupportAssist.Persistence.Helpers
{
    /// <summary>
    /// NHibernate driver over Mono's SQLite provider (Mono.Data.Sqlite, on the system's libsqlite3), used in
    /// place of the System.Data.SQLite driver, whose native library is Windows-only.
    /// </summary>
    public class MonoSqliteDriver : DriverBase
    {
        public override DbConnection CreateConnection()
        {
            return new SqliteConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqliteCommand();
        }

        public override bool UseNamedPrefixInSql => true;

        public override bool UseNamedPrefixInParameter => true;

        public override string NamedPrefix => "@";

        public override bool SupportsMultipleOpenReaders => false;

        public override bool SupportsMultipleQueries => true;

        public override bool SupportsNullEnlistment => false;

        public override bool HasDelayedDistributedTransactionCompletion => true;

        public override IResultSetsCommand GetResultSetsCommand(ISessionImplementor session)
        {
            return new BasicResultSetsCommand(session);
        }
    }

    /// <summary>
    /// Opens the connections of <see cref="MonoSqliteDriver"/> and turns foreign keys on in each, as the
    /// System.Data.SQLite driver does (Mono.Data.Sqlite runs no command from its state-change event).
    /// </summary>
    public class MonoSqliteConnectionProvider : DriverConnectionProvider
    {
        public override DbConnection GetConnection(string connectionString)
        {
            DbConnection connection = base.GetConnection(connectionString);
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
