/*
 * Checks how the agent loads its settings and schedules its auto-update task. Each call runs agent
 * code in a fresh application domain whose configuration file the test writes under a per-test
 * temp folder. WriteConfig writes the appSettings file, InDomain creates a domain over it with a
 * Probe inside, and the Probe either reads ApplicationConfiguration.AppSettings or resolves the
 * scheduler from a Unity container and runs it. Scheduling goes through a symlinked SCHTASKS.exe
 * on PATH, which writes its calls and task files under root/tasks. The tests check both the
 * recorded command lines and the task XML the scheduler leaves in the system temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Xunit;

namespace Torritix.Services.SupportAssist.ApplicationSettings.Tests
{
    /// <summary>
    /// Each test runs the agent's code in an application domain of its own, whose configuration file the
    /// test writes, so that the process-wide settings are read afresh. SCHTASKS runs the schtasks stand-in.
    /// </summary>
    public class AgentSettingsTests : IDisposable
    {
        /// <summary>
        /// XML namespace of the task definition the scheduler writes; every element lookup in the
        /// task checks is qualified with it.
        /// </summary>
        private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder for config
        /// files and task files; Dispose removes it recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "002-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The test's output folder. It becomes ApplicationBase of each new domain so the agent
        /// assemblies load from there, and it holds the shipped config and the schtasks.exe the
        /// symlink points at.
        /// </summary>
        private readonly string bin = AppDomain.CurrentDomain.BaseDirectory;

        public AgentSettingsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void SettingsComeFromTheConfigFileWithServerAddressesDecrypted()
        {
            // Key bytes 1 to 32. The same key goes base64-encoded into CodeAccessKey, so the agent
            // inside the domain can decrypt what EncryptString produces here.
            byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            string cipher = new EncryptionDecryption().EncryptString("http://127.0.0.1:1/clientservices", new CodeAccessProvider { Key = key });
            string config = WriteConfig(
                "CodeAccessKey", Convert.ToBase64String(key),
                "IsCommercial", "true",
                "KatanaPort", "9012",
                "WorkflowJobFrequency", "2.5",
                "EnvironmentType", "DEV",
                "DatabasePath", Path.Combine(root, "agent.db"),
                "DDVDataDirectory", Path.Combine(root, "ddv"),
                "PhoneHomeServerClientServicesRest", cipher,
                "MyAccountServer", cipher);

            string[] read = InDomain(config, probe => probe.ReadSettings());

            // The order follows Probe.ReadSettings. The bool prints as True, the frequency prints
            // as 2.5, and both server values come back decrypted. HeartBeatServer is absent from
            // this config and is expected to read as empty.
            Assert.Equal(new[] { "True", "9012", "2.5", "DEV", Path.Combine(root, "agent.db"), Path.Combine(root, "ddv"),
                "http://127.0.0.1:1/clientservices", "", "http://127.0.0.1:1/clientservices" }, read);
        }

        [Fact]
        public void ShippedSettingsFileLoads()
        {
            // Reads the config file shipped beside the agent in bin, unchanged, to pin its default
            // values.
            string[] read = InDomain(Path.Combine(bin, "SupportAssistAgent.exe.config"), probe => probe.ReadSettings());

            Assert.Equal(new[] { "False", "9012", "5", "PROD", "SupportAssistAgent.db", "DDV", "", "", "" }, read);
        }

        [Fact]
        public void CreatesWeeklyRandomisedAutoUpdateTaskThroughSchtasks()
        {
            string installDir = Path.Combine(root, "install");
            // Taken before scheduling so the randomised start date can be bounded against today's
            // date.
            DateTime before = DateTime.Now;

            string log = InDomain(WriteConfig("IsCommercial", "false"), probe => probe.Run(root, "create", installDir));

            string xmlFile = Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "AutoUpdateScheduler.xml");
            // The stub joins arguments with spaces and quotes any argument that contains one, so
            // only the task name shows quoted; exactly one call is expected.
            Assert.Equal("/Create /XML " + xmlFile + " /TN \"Torritix SupportAssistAgent AutoUpdate\"", log);
            // The stub stores each created task as <name>.task under SCHTASKS_STUB_DIR, which Run
            // points at root/tasks.
            Assert.True(File.Exists(Path.Combine(root, "tasks", "Torritix SupportAssistAgent AutoUpdate.task")));

            XElement task = XDocument.Load(xmlFile).Root;
            Assert.Equal(Task + "Task", task.Name);
            XElement trigger = task.Element(Task + "Triggers").Element(Task + "CalendarTrigger");
            DateTime start = (DateTime)trigger.Element(Task + "StartBoundary");
            // Whole days from today to the start date. For example, scheduling on a Monday with a
            // Thursday start gives 3, which is inside the required 1 to 6.
            int days = (start.Date - before.Date).Days;
            Assert.InRange(days, 1, 6);
            Assert.InRange(start.Hour, 9, 20);
            XElement week = trigger.Element(Task + "ScheduleByWeek");
            Assert.Equal("1", week.Element(Task + "WeeksInterval").Value);
            // The weekly trigger must name exactly one day: the weekday of its own start boundary.
            Assert.Equal(new[] { start.DayOfWeek.ToString() }, week.Element(Task + "DaysOfWeek").Elements().Select(e => e.Name.LocalName));
            XElement principal = task.Element(Task + "Principals").Element(Task + "Principal");
            Assert.Equal("Author", (string)principal.Attribute("id"));
            Assert.Equal("S-1-5-32-545", principal.Element(Task + "GroupId").Value);
            Assert.Equal("HighestAvailable", principal.Element(Task + "RunLevel").Value);
            // PT72H is the ISO 8601 duration of 72 hours.
            Assert.Equal("PT72H", task.Element(Task + "Settings").Element(Task + "ExecutionTimeLimit").Value);
            XElement actions = task.Element(Task + "Actions");
            Assert.Equal("Author", (string)actions.Attribute("Context"));
            XElement exec = actions.Element(Task + "Exec");
            Assert.Equal(Path.Combine(installDir, "SupportAssistInstaller.exe"), exec.Element(Task + "Command").Value);
            Assert.Equal("AutoUpdate", exec.Element(Task + "Arguments").Value);
            Assert.Equal(installDir, exec.Element(Task + "WorkingDirectory").Value);
        }

        [Fact]
        public void CommercialTaskHasItsOwnNameAndProjectArgument()
        {
            // installDir is root here; this test checks only the task name, arguments and
            // description, not the paths.
            string log = InDomain(WriteConfig("IsCommercial", "true"), probe => probe.Run(root, "create", root));

            Assert.EndsWith("/TN \"Torritix SupportAssist for Business Client AutoUpdate\"", log);
            XElement task = XDocument.Load(Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "AutoUpdateScheduler.xml")).Root;
            Assert.Equal("AutoUpdate SupportAssistPCTool", task.Descendants(Task + "Arguments").Single().Value);
            Assert.Equal("Torritix SupportAssist for Business Client Auto Update Task Scheduler", task.Descendants(Task + "Description").Single().Value);
        }

        [Fact]
        public void DeletesAutoUpdateAndPatchUpdateTasks()
        {
            // The stub's /delete fails with exit code 1 when the task file is missing. Both files
            // are therefore created first, named the way the stub names them.
            Directory.CreateDirectory(Path.Combine(root, "tasks"));
            File.WriteAllText(Path.Combine(root, "tasks", "Torritix SupportAssistAgent AutoUpdate.task"), "");
            File.WriteAllText(Path.Combine(root, "tasks", "Torritix SupportAssistAgent Patch Update.task"), "");

            string log = InDomain(WriteConfig("IsCommercial", "false"), probe => probe.Run(root, "delete", null));

            // Run joins the calls.log lines with \n. Both deletions are recorded, AutoUpdate
            // first, each with /f.
            Assert.Equal("/delete /tn \"Torritix SupportAssistAgent AutoUpdate\" /f\n/delete /tn \"Torritix SupportAssistAgent Patch Update\" /f", log);
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "tasks"), "*.task"));
        }

        private string WriteConfig(params string[] pairs)
        {
            // Every call writes the same root/agent.config, replacing any earlier one.
            string path = Path.Combine(root, "agent.config");
            var settings = new XElement("appSettings");
            // pairs alternates key and value; an odd count throws at pairs[i + 1].
            for (int i = 0; i < pairs.Length; i += 2)
            {
                settings.Add(new XElement("add", new XAttribute("key", pairs[i]), new XAttribute("value", pairs[i + 1])));
            }
            // Writes <configuration><appSettings><add key value/>…</appSettings></configuration>,
            // the layout System.Configuration reads appSettings from.
            new XDocument(new XElement("configuration", settings)).Save(path);
            return path;
        }

        private T InDomain<T>(string configFile, Func<Probe, T> call)
        {
            // Gives each domain a unique name and configFile as its configuration file, so
            // settings the agent caches per process start unread in it.
            AppDomain domain = AppDomain.CreateDomain("002-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
            // Not unloaded: Mono crashes building a Unity container in a domain made after an unload.
            return call((Probe)domain.CreateInstanceAndUnwrap(typeof(Probe).Assembly.FullName, typeof(Probe).FullName));
        }

        /// <summary>
        /// Runs inside the test's application domain.
        /// </summary>
        public sealed class Probe : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the new domain, so AppSettings comes from that domain's config file; every
            /// value is returned as a string.
            /// </summary>
            public string[] ReadSettings()
            {
                IAppSettings settings = ApplicationConfiguration.AppSettings;
                // The invariant culture keeps 2.5 from printing as 2,5 under a comma-decimal
                // culture.
                return new[]
                {
                    settings.IsCommercial.ToString(), settings.KatanaPort, settings.WorkflowJobFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    settings.EnvironmentType.ToString(), settings.DatabasePath, settings.DDVSettings.DDVDataDirectory,
                    settings.PhoneHomeServerClientServicesRest, settings.HeartBeatServer, settings.MyAccountSettings.Server
                };
            }

            /// <summary>
            /// Runs the scheduler as the agent's container builds it, with SCHTASKS.exe on PATH, and returns
            /// the calls the schtasks stand-in recorded.
            /// </summary>
            public string Run(string root, string job, string installDir)
            {
                // The schtasks stub keeps its task files and calls.log here, as directed by
                // SCHTASKS_STUB_DIR.
                string tasks = Path.Combine(root, "tasks");
                string path = Path.Combine(root, "path");
                Directory.CreateDirectory(path);
                // File names on Linux are case-sensitive, so a link with the upper-case name
                // SCHTASKS.exe is what a lookup of that name finds; it points at the lower-case
                // schtasks.exe in bin.
                string schtasks = Path.Combine(path, "SCHTASKS.exe");
                // Skipped only when a link already exists under this root, for example on a second
                // Run with the same root.
                if (!File.Exists(schtasks))
                {
                    using (Process ln = Process.Start(new ProcessStartInfo("ln", "-s \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schtasks.exe") + "\" \"" + schtasks + "\"") { UseShellExecute = false }))
                    {
                        // Fails the test if ln has not exited within 30 seconds.
                        Assert.True(ln.WaitForExit(30000));
                    }
                }
                // Environment variables belong to the process, not the domain, so both values
                // reach the schtasks process the scheduler starts; PATH gains one entry per Run.
                Environment.SetEnvironmentVariable("SCHTASKS_STUB_DIR", tasks);
                // Prepended so this folder is searched before any other SCHTASKS on PATH.
                Environment.SetEnvironmentVariable("PATH", path + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

                var container = new UnityContainer();
                container.RegisterType<IServiceWindowLauncher, ServiceWindowLauncher>();
                container.RegisterType<IScheduler, Scheduler>();
                // Unity supplies the registered ServiceWindowLauncher wherever Scheduler needs an
                // IServiceWindowLauncher.
                IScheduler scheduler = container.Resolve<IScheduler>();
                if (job == "create")
                {
                    scheduler.CreateRandomizeAutoUpdateTaskSchedule(installDir);
                }
                else
                {
                    // Both deletions run, so calls.log gets two lines in this order.
                    scheduler.DeleteAutoUpdateScheduledTask();
                    scheduler.DeletePatchUpdateScheduledTask();
                }
                // The stub appends one line per call. If no call was made, calls.log does not
                // exist and ReadAllLines throws.
                return string.Join("\n", File.ReadAllLines(Path.Combine(tasks, "calls.log")));
            }
        }
    }
}
