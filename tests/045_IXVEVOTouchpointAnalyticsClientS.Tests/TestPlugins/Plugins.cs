/*
 * Test plug-ins loaded by the service from TestPlugins.dll in the Providers folder. LoadMonitor
 * and GateMonitor are V1 monitors, TickMonitor is a V2 event monitor, HeartbeatProvider has a
 * service module, and DeviceLogSubscriber receives PnP events. Each writes what it was called to
 * do through Trace into a text file named after it, which the tests read back with
 * ServiceMachine.Trace. The data classes carry DataClassKey ids. The V2 group in the test
 * configuration names its monitor by the id "9.102".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using V1 = IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring;

namespace TestPlugins
{
    /// <summary>Where the plug-ins leave what they did: ProviderData\&lt;name&gt;.txt, a line a call.</summary>
    public static class Trace
    {
        /// <summary>
        /// The file is ServiceMachine.Trace's file for the same name. The folder is created on
        /// first use.
        /// </summary>
        public static void Write(string name, string line)
        {
            string file = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, name + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Locking on the Trace type keeps appends from concurrent service threads in this
            // process one after another.
            lock (typeof(Trace))
                File.AppendAllText(file, line + Environment.NewLine);
        }
    }

    public sealed class AverageAttribute : StatisticsAttribute
    {
        public override string Name => "Avg";

        /// <summary>
        /// "Avg" is the mean of the values read as doubles: 0.5 and 0.5 give 0.5.
        /// </summary>
        public override JToken Calculate(IList<JToken> values) => values.Average(v => (double)v);
    }

    [DataClassKey("9.101")]
    public class LoadSample : V1.MonitorDataClass
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// "2" is the name the packet test reads. Average attaches the Avg statistic to this field.
        /// </summary>
        [JsonProperty("2"), Average]
        public double Load { get; set; }
    }

    /// <summary>A V1 monitor: each run takes one load sample.</summary>
    public class LoadMonitor : Provider, IServiceMonitorModule<IEnumerable<V1.MonitorDataClass>>
    {
        public override string Name => "LoadMonitor";

        public override Type DataClassType => typeof(LoadSample);

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
        }

        /// <summary>
        /// Writes "setup" and never "run", so the packet test expects a trace of just "setup".
        /// </summary>
        public void Setup(Provider provider = null) => Trace.Write(Name, "setup");

        /// <summary>
        /// Each run yields one sample with a Load of 0.5.
        /// </summary>
        public IEnumerable<V1.MonitorDataClass> Run() => new[] { new LoadSample { DateTime = DateTime.Now, Load = 0.5 } };

        public void Close() => Trace.Write(Name, "close");
    }

    [DataClassKey("9.105")]
    public class GateSample : V1.MonitorDataClass
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }

        [JsonProperty("2")]
        public int Open { get; set; }
    }

    /// <summary>A V1 monitor that the tests allow and disallow: writes each setup, run and close.</summary>
    public class GateMonitor : Provider, IServiceMonitorModule<IEnumerable<V1.MonitorDataClass>>
    {
        public override string Name => "GateMonitor";

        public override Type DataClassType => typeof(GateSample);

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
        }

        public void Setup(Provider provider = null) => Trace.Write(Name, "setup");

        public IEnumerable<V1.MonitorDataClass> Run()
        {
            // "run" is written before the sample is returned, so the trace orders runs among
            // setups and closes.
            Trace.Write(Name, "run");
            return new[] { new GateSample { DateTime = DateTime.Now, Open = 1 } };
        }

        public void Close() => Trace.Write(Name, "close");
    }

    /// <summary>
    /// The key matches the monitor listed in the monitorGroupV2 configuration.
    /// </summary>
    [DataClassKey("9.102")]
    public class TickEvent : IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.MonitorDataClass
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }

        [JsonProperty("2")]
        public int Tick { get; set; }
    }

    /// <summary>A V2 event monitor: one record for each trigger.</summary>
    public class TickMonitor : EventMonitor<TickEvent>
    {
        /// <summary>
        /// Counts the time-triggered records, so the first record holds 1 and the second 2.
        /// </summary>
        private int _ticks;

        public override string Name => "TickMonitor";

        public override string SampleFile { get; set; }

        public override bool Open() => true;

        public override void Close()
        {
        }

        public override void CleanSampleFolder()
        {
        }

        protected override TickEvent CollectEvent(TriggerEventData triggerEventData) =>
            triggerEventData.SourceTrigger is TimeTrigger ? new TickEvent { DateTime = DateTime.Now, Tick = ++_ticks } : null;
    }

    [DataClassKey("9.103")]
    public class BeatDataClass : DataClass
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }
    }

    /// <summary>A provider with a service part: each run writes a beat.</summary>
    public class HeartbeatProvider : Provider
    {
        private readonly HeartbeatModule _module = new HeartbeatModule();

        public override string Name => "Heartbeat";

        public override Type DataClassType => typeof(BeatDataClass);

        /// <summary>
        /// The service runs this module at the Heartbeat provider's configured frequency.
        /// </summary>
        public override IServiceMonitorModule<object> ServiceModule => _module;

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
        }

        private sealed class HeartbeatModule : IServiceMonitorModule<object>
        {
            /// <summary>
            /// With a provider, the line is "setup Heartbeat". With none, the null-conditional
            /// leaves just "setup ".
            /// </summary>
            public void Setup(Provider provider = null) => Trace.Write("Heartbeat", "setup " + provider?.Name);

            public object Run()
            {
                // Each run writes one "beat". The null result means no data is returned.
                Trace.Write("Heartbeat", "beat");
                return null;
            }

            public void Close() => Trace.Write("Heartbeat", "close");
        }
    }

    [DataClassKey("9.104")]
    public class DeviceLogDataClass : DataClass
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }
    }

    /// <summary>An event-monitor subscriber of PnP device events: writes each one it gets.</summary>
    public class DeviceLogSubscriber : Subscriber
    {
        public override string Name => "DeviceLog";

        public override Type DataClassType => typeof(DeviceLogDataClass);

        /// <summary>
        /// The messages this subscriber receives are PnPEntityModel instances, so the cast in
        /// ProcessMessage relies on this type.
        /// </summary>
        public override Type MonitorModel => typeof(PnPEntityModel);

        public override void AfterSubscribe()
        {
        }

        public override void DeleteSnapshotOnTaskCancel()
        {
        }

        public override void ProcessMessage(MonitorModel message)
        {
            var device = (PnPEntityModel)message;
            // One line per event: type, data source, DeviceID from the message (empty if there is
            // no message) and DeviceParentParent.
            Trace.Write(Name, $"{device.EventType}|{device.DataSource}|{device.Message?["DeviceID"]}|{device.DeviceParentParent}");
        }
    }
}
