/*
 * Runs UnitOfWork end to end against a real SQLite file. Each test picks a database path under its
 * own temp folder. InDomain writes a configuration naming that path and starts a fresh application
 * domain. A Probe created there drives BeginTransaction, Complete and Rollback, then returns only
 * strings or string arrays for the test to compare. Probe is a MarshalByRefObject, so only those
 * return values cross back. The test class's constructor and Dispose own the temp folder, and
 * everything the probes write lives inside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.Persistence.Tests
{
    /// <summary>
    /// UnitOfWork reads the database path once per process (ApplicationConfiguration, then its static
    /// constructor), so each test runs it in an application domain of its own whose configuration file
    /// names a database in the test's temp folder.
    /// </summary>
    public class UnitOfWorkTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each test gets its own folder; the Guid in
        /// "N" form is 32 hex digits with no hyphens.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "031-" + Guid.NewGuid().ToString("N"));

        public UnitOfWorkTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // The recursive delete removes the database, the configuration file and anything else
            // a probe left behind.
            Directory.Delete(root, true);
        }

        [Fact]
        public void CreatesTheDatabaseAndKeepsRowsWrittenThroughTheRepositories()
        {
            // Every test uses the same file name; tests never clash because root differs per
            // instance.
            string db = Path.Combine(root, "agent.db");

            // No database exists beforehand, so the File.Exists check below shows that using the
            // unit of work created it.
            string[] read = InDomain(db, probe => probe.WriteAndRead(db));

            Assert.True(File.Exists(db));
            // The expected lines are, in order: the setting changed from old to new in place, the
            // alert reached through its batch, the re-added SR-1 with every field, SR-2 with a
            // null TrapId appended as nothing, the queued notification read through its entity,
            // and the raw column text, which shows the status enum is stored by name.
            Assert.Equal(new[]
            {
                "IsWin10S=new", "B-1:HIT:PartsandLabor", "SR-1:trap:event:Open:InWarranty",
                "SR-2", "Welcome:DidNotShow", "stored DidNotShow",
            }, read);
        }

        [Fact]
        public void KeepsTheModifiedTimeOfAScanSchedule()
        {
            string db = Path.Combine(root, "agent.db");

            string read = InDomain(db, probe => probe.ScheduleScanModifiedTime());

            // Formatting to whole seconds means only the date and time down to seconds must
            // survive the round trip.
            Assert.Equal("DriverMode 2024-05-06 07:08:09", read);
        }

        [Fact]
        public void AFailedCommitIsRolledBackAndReportedToTheCaller()
        {
            string db = Path.Combine(root, "agent.db");

            string[] read = InDomain(db, probe => probe.FailCommit());

            // A second row under the same key breaks the primary key only when the commit writes it.
            Assert.Equal(new[] { "GenericADOException", "Key=first" }, read);
        }

        [Fact]
        public void RollbackDiscardsWritesAndTheUnitStaysUsable()
        {
            string db = Path.Combine(root, "agent.db");

            string[] read = InDomain(db, probe => probe.RollBack());

            // The rolled back row is gone; a Rollback after Complete (the callers' catch blocks) keeps the
            // committed row and lets the next transaction in.
            Assert.Equal(new[] { "", "Kept", "Kept,Next" }, read);
        }

        [Fact]
        public void UpgradesAnOlderDatabaseInPlaceAndRebuildsADeletedOne()
        {
            string db = Path.Combine(root, "agent.db");
            // Builds an older schema first: CaseDetails with only Id and SRNo, plus one row. The
            // using closes the connection before the other domain opens the file.
            using (var connection = new SqliteConnection("Data Source=" + db))
            {
                connection.Open();
                Execute(connection, "CREATE TABLE CaseDetails (Id integer primary key autoincrement, SRNo TEXT)");
                Execute(connection, "INSERT INTO CaseDetails (SRNo) VALUES ('SR-OLD')");
            }

            string[] read = InDomain(db, probe => probe.UpgradeAndRebuild(db));

            // The expected lines are: the old row read with an empty TrapId after the upgrade,
            // then TrapId written into the upgraded table, then no cases after the rebuild, then a
            // new row that can be written there.
            Assert.Equal(new[] { "SR-OLD:", "SR-OLD:trap", "rebuilt:", "rebuilt:Key" }, read);
        }

        [Fact]
        public void WithoutADatabaseTransactionsFailQuietlyAndDoNotBlock()
        {
            // The "missing" folder is never created, so the database's directory does not exist.
            string db = Path.Combine(root, "missing", "agent.db");

            string read = InDomain(db, probe => probe.FailWithoutDatabase());

            // Each call ends as the callers' catch blocks expect: the write throws, Rollback and the next
            // BeginTransaction return.
            Assert.Equal("NullReferenceException,NullReferenceException", read);
            // A database is never made in a directory that does not exist.
            Assert.False(File.Exists(db));
        }

        /// <summary>
        /// Runs one statement that returns no rows and disposes the command afterwards.
        /// </summary>
        private static void Execute(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each call overwrites the same agent.config and then builds a new domain, because the
        /// settings are read only once per domain. T must be able to cross the boundary; the
        /// callers here return string and string[].
        /// </summary>
        private T InDomain<T>(string db, Func<Probe, T> call)
        {
            string config = Path.Combine(root, "agent.config");
            // This is the standard appSettings layout that ConfigurationManager reads:
            // configuration, then appSettings, then add elements with key and value.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "DatabasePath"), new XAttribute("value", db))))).Save(config);
            // Sharing the ApplicationBase lets the new domain load the test assemblies.
            // ConfigurationFile points that domain's configuration at the file just written.
            AppDomain domain = AppDomain.CreateDomain("031-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            return call((Probe)domain.CreateInstanceAndUnwrap(typeof(Probe).Assembly.FullName, typeof(Probe).FullName));
        }

        /// <summary>
        /// Runs inside the test's application domain.
        /// </summary>
        public sealed class Probe : MarshalByRefObject
        {
            public string[] WriteAndRead(string db)
            {
                // One UnitOfWork serves several transactions in turn, and each BeginTransaction is
                // closed by Complete before the next one opens.
                var uow = new UnitOfWork();
                uow.BeginTransaction();
                // The alert refers to this batch object itself, before either is committed, so the
                // relation is set up by reference.
                var batch = new BatchDetails { BatchID = "B-1", ModifiedTime = DateTime.Now };
                uow.BatchDetails.Add(batch);
                uow.AlertDetails.Add(new AlertDetails { BatchDetails = batch, AlertStatus = "HIT", ServiceType = EServiceType.PartsandLabor, AlertTimeStamp = DateTime.Now, ModifiedTime = DateTime.Now });
                uow.CaseDetails.AddRange(new[]
                {
                    new CaseDetails { SRNo = "SR-1", TrapId = "trap", EventId = "event", CaseStatus = "Open", WarrantyStatus = "InWarranty", CaseCreatedDate = DateTime.Now, ModifiedTime = DateTime.Now },
                    new CaseDetails { SRNo = "SR-2", CaseCreatedDate = DateTime.Now, ModifiedTime = DateTime.Now },
                });
                // The key is the enum member's name, matching the lookups below.
                uow.AppSettings.Add(new AppSettings { Key = EAppSetting.IsWin10S.ToString(), Value = "old", ModifiedTime = DateTime.Now });
                var notification = new Notification { Name = "Welcome" };
                uow.Notifications.Add(notification);
                uow.NotificationQueue.Add(new NotificationQueue { NotificationType = notification, Status = ENotificationStatus.DidNotShow, CreatedDate = DateTime.Now, ModifiedTime = DateTime.Now });
                uow.Complete();

                // An update is a change to a loaded row, written by the commit; a removal is by entity.
                uow.BeginTransaction();
                // No update call is made: the loaded entity is changed, and Complete writes the
                // change.
                uow.AppSettings.GetAll().Single(x => x.Key == EAppSetting.IsWin10S.ToString()).Value = "new";
                // Remove takes an entity, so the row is loaded first through Find.
                uow.CaseDetails.Remove(uow.CaseDetails.Find(x => x.SRNo == "SR-1").Single());
                uow.Complete();
                uow.BeginTransaction();
                uow.CaseDetails.Add(new CaseDetails { SRNo = "SR-1", TrapId = "trap", EventId = "event", CaseStatus = "Open", WarrantyStatus = "InWarranty", CaseCreatedDate = DateTime.Now, ModifiedTime = DateTime.Now });
                uow.Complete();

                uow.BeginTransaction();
                // Single requires exactly one AppSettings row, which proves the change to "new"
                // did not insert a second row.
                AppSettings setting = uow.AppSettings.GetAll().Single();
                AlertDetails alert = uow.AlertDetails.Find(x => x.BatchDetails.BatchID == "B-1").Single();
                // Ordering by SRNo fixes cases[0] as SR-1 and cases[1] as SR-2, whatever order the
                // rows come back in.
                CaseDetails[] cases = uow.CaseDetails.GetAll().OrderBy(x => x.SRNo).ToArray();
                NotificationQueue queued = uow.NotificationQueue.GetAll().Single();
                uow.Complete();

                string stored;
                // A plain SQLite connection reads the column as stored, bypassing the entity
                // mapping.
                using (var connection = new SqliteConnection("Data Source=" + db))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "SELECT Status FROM NotificationQueue";
                    // ExecuteScalar returns the first column of the first row; concatenating it
                    // with a string calls its ToString.
                    stored = "stored " + command.ExecuteScalar();
                }

                return new[]
                {
                    setting.Key + "=" + setting.Value,
                    $"{alert.BatchDetails.BatchID}:{alert.AlertStatus}:{alert.ServiceType}",
                    $"{cases[0].SRNo}:{cases[0].TrapId}:{cases[0].EventId}:{cases[0].CaseStatus}:{cases[0].WarrantyStatus}",
                    cases[1].SRNo + (cases[1].TrapId ?? ""),
                    queued.NotificationType.Name + ":" + queued.Status,
                    stored,
                };
            }

            public string ScheduleScanModifiedTime()
            {
                var uow = new UnitOfWork();
                uow.BeginTransaction();
                // The timestamp has no fractional seconds, so an exact comparison after reloading
                // is meaningful.
                uow.ScheduleScanDetails.Add(new ScheduleScanDetails { ScanName = "DriverMode", FrequencyType = "Monthly", ModifiedTime = new DateTime(2024, 5, 6, 7, 8, 9) });
                uow.Complete();
                uow.BeginTransaction();
                ScheduleScanDetails loaded = uow.ScheduleScanDetails.GetAll().Single();
                uow.Complete();
                return loaded.ScanName + " " + loaded.ModifiedTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            /// <summary>
            /// The first transaction commits Key=first; the second adds the same key, its failure
            /// is caught, and a final read shows what survived.
            /// </summary>
            public string[] FailCommit()
            {
                var uow = new UnitOfWork();
                uow.BeginTransaction();
                uow.AppSettings.Add(new AppSettings { Key = "Key", Value = "first", ModifiedTime = DateTime.Now });
                uow.Complete();
                string outcome;
                try
                {
                    uow.BeginTransaction();
                    uow.AppSettings.Add(new AppSettings { Key = "Key", Value = "second", ModifiedTime = DateTime.Now });
                    uow.Complete();
                    outcome = "saved";
                }
                catch (Exception ex)
                {
                    // This is Rollback before the next BeginTransaction, as the callers' catch
                    // blocks do.
                    uow.Rollback();
                    // Only the type name is kept; the test expects NHibernate's
                    // GenericADOException wrapping the database error.
                    outcome = ex.GetType().Name;
                }

                uow.BeginTransaction();
                string stored = string.Join(",", uow.AppSettings.GetAll().Select(x => x.Key + "=" + x.Value));
                uow.Complete();
                return new[] { outcome, stored };
            }

            /// <summary>
            /// Three phases: a rolled back add, a Rollback issued after Complete, and a final read
            /// of all keys.
            /// </summary>
            public string[] RollBack()
            {
                var uow = new UnitOfWork();
                uow.BeginTransaction();
                uow.AppSettings.Add(new AppSettings { Key = "Dropped", Value = "x", ModifiedTime = DateTime.Now });
                uow.Rollback();
                uow.BeginTransaction();
                // An empty join means no keys: the Dropped row was never written.
                string afterRollback = string.Join(",", uow.AppSettings.GetAll().Select(x => x.Key));
                uow.Complete();

                uow.BeginTransaction();
                uow.AppSettings.Add(new AppSettings { Key = "Kept", Value = "x", ModifiedTime = DateTime.Now });
                uow.Complete();
                // Here Rollback follows a committed transaction, with none open.
                uow.Rollback();
                uow.BeginTransaction();
                // This read happens before Next is added, so only Kept is expected.
                string afterComplete = string.Join(",", uow.AppSettings.GetAll().Select(x => x.Key));
                uow.AppSettings.Add(new AppSettings { Key = "Next", Value = "x", ModifiedTime = DateTime.Now });
                uow.Complete();

                uow.BeginTransaction();
                // Ordering makes the result "Kept,Next" regardless of row order.
                string last = string.Join(",", uow.AppSettings.GetAll().Select(x => x.Key).OrderBy(x => x));
                uow.Complete();
                return new[] { afterRollback, afterComplete, last };
            }

            /// <summary>
            /// Makes two attempts without a database, each on a pool task with a 30-second wait. If
            /// either does not finish in time, "blocked" is returned and the test's comparison
            /// fails.
            /// </summary>
            public string FailWithoutDatabase()
            {
                var uow = new UnitOfWork();
                // A plain List is enough here, because each task is waited on before the next one
                // starts.
                var failures = new System.Collections.Generic.List<string>();
                for (int i = 0; i < 2; i++)
                {
                    var attempt = System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            uow.BeginTransaction();
                            uow.AppSettings.Add(new AppSettings { Key = "Key" });
                            uow.Complete();
                        }
                        catch (Exception ex)
                        {
                            // The type name is recorded before Rollback, following the callers'
                            // catch order.
                            failures.Add(ex.GetType().Name);
                            uow.Rollback();
                        }
                    });
                    if (!attempt.Wait(30000))
                    {
                        return "blocked";
                    }
                }
                return string.Join(",", failures);
            }

            public string[] UpgradeAndRebuild(string db)
            {
                var uow = new UnitOfWork();
                uow.BeginTransaction();
                // Single expects just the one row inserted through the old schema.
                CaseDetails old = uow.CaseDetails.GetAll().Single();
                string before = old.SRNo + ":" + old.TrapId;
                // The change to the loaded entity lands in the upgraded table's TrapId column when
                // Complete runs.
                old.TrapId = "trap";
                uow.Complete();
                uow.BeginTransaction();
                CaseDetails updated = uow.CaseDetails.GetAll().Single();
                string after = updated.SRNo + ":" + updated.TrapId;
                uow.Complete();

                // A reset moves the file away, then asks for a new database.
                File.Delete(db);
                // After the file is deleted, the same uow instance is asked for a new database at
                // the same path and is then used again.
                uow.CreateNewDBUnitOfWork();
                uow.BeginTransaction();
                // No SRNo is expected, because the old rows went with the deleted file.
                string rebuilt = "rebuilt:" + string.Join(",", uow.CaseDetails.GetAll().Select(x => x.SRNo));
                uow.AppSettings.Add(new AppSettings { Key = "Key", Value = "x", ModifiedTime = DateTime.Now });
                uow.Complete();
                uow.BeginTransaction();
                string written = "rebuilt:" + string.Join(",", uow.AppSettings.GetAll().Select(x => x.Key));
                uow.Complete();
                return new[] { before, after, rebuilt, written };
            }
        }
    }
}
