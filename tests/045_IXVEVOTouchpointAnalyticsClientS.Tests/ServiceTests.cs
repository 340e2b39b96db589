/*
 * Checks the running service end to end by polling the files that it and the test plug-ins write,
 * then asserting on their content. All tests share the one ServiceMachine, so the service has been
 * running since the collection started, and the traces and schedule files carry over between
 * tests. Waits are bounded by Minute (100 s) or Seconds (20 s) through ServiceMachine.WaitFor,
 * which returns the last probe even on timeout so the asserts report what was found.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Tests
{
    /// <summary>
    /// The service's jobs as the running service does them: its orchestrators on the hub, started
    /// once for the collection (ServiceMachine).
    /// </summary>
    [Collection("Service")]
    public class ServiceTests
    {
        /// <summary>
        /// Despite its name, Minute is 100 seconds. It is used for the waits that depend on
        /// whole-minute timing.
        /// </summary>
        private static readonly TimeSpan Minute = TimeSpan.FromSeconds(100);
        private static readonly TimeSpan Seconds = TimeSpan.FromSeconds(20);
        private readonly ServiceMachine _machine;

        public ServiceTests(ServiceMachine machine)
        {
            _machine = machine;
        }

        [Fact]
        public void MonitorGroupV1WritesSamplePackets()
        {
            // Packets are searched at any depth below the monitor's folder.
            string folder = Path.Combine(TouchpointAnalyticsClientConstants.SAMPLE_PACKET_FOLDER, "LoadMonitor");
            string[] packets = ServiceMachine.WaitFor(
                () => Directory.Exists(folder) ? Directory.GetFiles(folder, "Packet_*", SearchOption.AllDirectories) : new string[0],
                found => found.Length > 0, Minute);

            Assert.NotEmpty(packets);
            Assert.Equal(".json", Path.GetExtension(packets[0]));
            // Exactly one sample is expected. "2" is the JSON name of LoadSample.Load, which
            // LoadMonitor always sets to 0.5.
            JObject sample = (JObject)JArray.Parse(File.ReadAllText(packets[0])).Single();
            Assert.Equal(0.5, (double)sample["2"]);
            // Only "setup": the monitor has not been closed while the service keeps collecting.
            Assert.Equal(new[] { "setup" }, ServiceMachine.Trace("LoadMonitor"));
        }

        [Fact]
        public void MonitorGroupV2KeepsEventRecordsInTheHistory()
        {
            string history = Path.Combine(TouchpointAnalyticsClientConstants.HistoryFolder, "MonitorsV2", "TickMonitor.json");
            JArray records = ServiceMachine.WaitFor(
                () => { try { return File.Exists(history) ? JArray.Parse(File.ReadAllText(history)) : new JArray(); } catch (Exception) { return new JArray(); } },
                found => found.Count >= 2, Seconds);

            Assert.True(records.Count >= 2);
            Assert.Equal("Ticks", (string)records[0]["groupName"]);
            Assert.Equal("2", (string)records[0]["groupVersion"]);
            // The ticks come from TickMonitor's counter, so the first two records hold 1 and 2.
            Assert.Equal(1, (int)records[0]["2"]);
            Assert.Equal(2, (int)records[1]["2"]);
        }

        [Fact]
        public void ServiceProviderRunsAtItsFrequency()
        {
            string[] trace = ServiceMachine.WaitFor(() => ServiceMachine.Trace("Heartbeat"), t => t.Count(l => l == "beat") >= 2, Seconds);

            // The service module is set up with its provider, so its first line names it.
            Assert.Equal("setup Heartbeat", trace.First());
            Assert.True(trace.Count(l => l == "beat") >= 2);
        }

        [Fact]
        public void MonitorDisallowedAndAllowedAgainWhileWaitingForAlignmentRunsOneCollectionLoop()
        {
            // The three changes land within a second, while the first loop still sleeps until the minute.
            if (DateTime.Now.Second >= 55)
            {
                // Near the end of a minute, the test sleeps into the next one. At second 57 it
                // sleeps 61 − 57 = 4 s and lands at second 1.
                Thread.Sleep(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
            }
            // The start of the next minute: 10:42:20 gives 10:43:00.
            DateTime now = DateTime.Now, minute = now.Date.AddHours(now.Hour).AddMinutes(now.Minute + 1);
            JObject configuration = ServiceMachine.Configuration;
            // Gate's group (index 1) is allowed, disallowed and allowed again in quick succession.
            foreach (bool available in new[] { true, false, true })
            {
                configuration["monitorGroups"][1]["available"] = available;
                ServiceMachine.ApplyConfiguration(configuration);
            }

            // Five seconds past that minute, the aligned run has had time to happen.
            Thread.Sleep(minute.AddSeconds(5) - DateTime.Now);

            // The close and second setup show the toggle was seen, and a single "run" shows only
            // one collection loop ran.
            Assert.Equal(new[] { "setup", "close", "setup", "run" }, ServiceMachine.Trace("GateMonitor"));
        }

        [Fact]
        public void PnPDeviceEventReachesTheSubscriber()
        {
            string[] events = ServiceMachine.WaitFor(() => ServiceMachine.Trace("DeviceLog"), t => t.Length > 0, Seconds);

            // The line follows DeviceLogSubscriber's format: event type, data source, DeviceID,
            // then the parent id.
            Assert.Equal(new[] { "detected|PnPDeviceChangedPublisher|" + ServiceMachine.CameraId + "|" + ServiceMachine.CameraParent }, events);
        }

        [Fact]
        public void DriverCrashDumpsAreCopied()
        {
            string copy = Path.Combine(TouchpointAnalyticsClientConstants.DriverCrashDataFolder, "010124-1234-01.dmp");
            ServiceMachine.WaitFor(() => File.Exists(copy), found => found, Minute);

            Assert.Equal("MDMP crash", File.ReadAllText(copy));
        }

        [Fact]
        public void ClientRunsOnceADayAndAtTheExecuteNowCommand()
        {
            // The service writes its schedule after its first client run. A new scheduler reading
            // that file reports that the client is not due again today.
            ServiceMachine.WaitFor(() => File.Exists(_machine.SchedulerFile), found => found, Seconds);
            var scheduler = new ClientScheduler(_machine.SchedulerFile);
            Assert.False(scheduler.CollectionDue);
            Assert.Equal(DateTime.Now.Date, scheduler.PreviousExecution?.Date);
            // At least the daily run has already started the client script.
            int runs = ServiceMachine.WaitFor(() => File.Exists(_machine.ClientRuns) ? File.ReadAllLines(_machine.ClientRuns).Length : 0, n => n >= 1, Seconds);

            _machine.Service.OnCustomCommand((int)TaServiceCommand.ExecuteNow);

            // The ExecuteNow command starts the client exactly once more.
            Assert.Equal(runs + 1, ServiceMachine.WaitFor(() => File.ReadAllLines(_machine.ClientRuns).Length, n => n > runs, Seconds));
        }

        [Fact]
        public void UpgradeForcesNoSecondRunOnTheSameDayAndATamperedScheduleIsDue()
        {
            // A separate file under Root, so the service's own schedule is left alone. A new file
            // is due, and Execute records the installed version under "v".
            string file = Path.Combine(_machine.Root, "Upgrade", "NextSchedule.json");
            var scheduler = new ClientScheduler(file);
            Assert.True(scheduler.CollectionDue);
            Assert.True(scheduler.Execute());
            Assert.Equal("1.0.0.0", (string)JObject.Parse(File.ReadAllText(file))["v"]);

            ServiceMachine.SetInstalledVersion("2.0.0.0");
            try
            {
                // Even with a new installed version, the client is not due again on the same day.
                Assert.False(scheduler.CollectionDue);

                JObject saved = JObject.Parse(File.ReadAllText(file));
                // Moving the saved date a day ahead makes the scheduler treat the edited schedule
                // as due.
                saved["d"] = DateTime.Now.AddDays(1).ToString("yyyyMMdd HHmmss");
                File.WriteAllText(file, saved.ToString());
                Assert.True(scheduler.CollectionDue);
            }
            finally
            {
                ServiceMachine.SetInstalledVersion("1.0.0.0");
            }
        }
    }
}
