using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2
{
    /// <summary>
    /// A monitor of a monitor group: takes samples at sample triggers and turns them, or an event,
    /// into a data class. Implement it through Monitor&lt;,,&gt;.
    /// </summary>
    public interface IMonitor
    {
        string Name { get; }

        /// <summary>
        /// An explicit data class key; null means the DataClassKey attribute of DataClassType.
        /// </summary>
        string DataClassKey { get; }

        Type DataClassType { get; }

        /// <summary>
        /// The history file the monitor's data classes are kept in.
        /// </summary>
        string SampleFile { get; set; }

        bool Open();

        void Close();

        void CleanSampleFolder();

        Sample CollectSample(TriggerEventData triggerEventData);

        MonitorDataClass GetDataClass(List<Sample> samples, TriggerEventData triggerEventData);
    }

    /// <summary>
    /// One reading a monitor takes at a sample trigger.
    /// </summary>
    public class Sample
    {
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Base of the monitors: samples of TSample, aggregated (or an event turned) into TDataClass.
    /// </summary>
    public abstract class Monitor<TSample, TDataClass, TEventData> : IMonitor
        where TSample : Sample
        where TDataClass : MonitorDataClass
        where TEventData : TriggerEventData
    {
        public abstract string Name { get; }

        public virtual string DataClassKey => null;

        public Type DataClassType => typeof(TDataClass);

        public abstract string SampleFile { get; set; }

        public abstract bool Open();

        public abstract void Close();

        public abstract void CleanSampleFolder();

        protected abstract TSample TakeSample(TEventData triggerEventData);

        protected abstract TDataClass Aggregate(List<TSample> samples, TEventData triggerEventData);

        public Sample CollectSample(TriggerEventData triggerEventData) => TakeSample((TEventData)triggerEventData);

        public MonitorDataClass GetDataClass(List<Sample> samples, TriggerEventData triggerEventData) =>
            Aggregate(samples?.OfType<TSample>().ToList() ?? new List<TSample>(), (TEventData)triggerEventData);
    }
}
