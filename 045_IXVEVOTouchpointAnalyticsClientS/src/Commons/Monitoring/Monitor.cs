using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring
{
    /// <summary>
    /// A record a V1 monitor takes at each sample; its statistics attributes say how the samples
    /// of a window are aggregated.
    /// </summary>
    public abstract class MonitorDataClass : DataClass
    {
    }

    /// <summary>
    /// A loaded V1 monitor: the provider plug-in, its service module (MonitorGpType) that takes the
    /// samples, its data class and the statistics its samples are aggregated with.
    /// </summary>
    public class Monitor
    {
        public Monitor(Provider provider, IServiceMonitorModule<IEnumerable<MonitorDataClass>> module, Type dataClassType, string dataClassKey)
        {
            Provider = provider;
            MonitorGpType = module;
            DataClassType = dataClassType;
            DataClassKey = dataClassKey;
        }

        public Provider Provider { get; }

        public IServiceMonitorModule<IEnumerable<MonitorDataClass>> MonitorGpType { get; }

        public Type DataClassType { get; }

        public string DataClassKey { get; }

        public StatisticSummary Summary { get; set; }

        /// <summary>
        /// Description of the monitor group the monitor runs in.
        /// </summary>
        public string MonitorGroup { get; set; }
    }
}
