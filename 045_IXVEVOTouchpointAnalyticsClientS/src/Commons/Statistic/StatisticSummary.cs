using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using log4net;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic
{
    /// <summary>
    /// The properties of a monitor's data class that are aggregated together: the ones the samples
    /// are grouped by, the statistics of the others, and the one that carries the sample count.
    /// </summary>
    public class StatisticGroup
    {
        public List<string> GroupByKeys { get; } = new List<string>();

        public List<KeyValuePair<string, StatisticsAttribute>> Statistics { get; } = new List<KeyValuePair<string, StatisticsAttribute>>();

        /// <summary>
        /// Key that gets the number of samples aggregated, null when none does.
        /// </summary>
        public string SamplePointsKey { get; set; }
    }

    /// <summary>
    /// Aggregates a monitor's sample packets (each a JSON array of its data classes) into one
    /// record per statistic group and group-by value, kept in Result until the next Process.
    /// </summary>
    public class StatisticSummary
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(StatisticSummary));
        private readonly List<StatisticGroup> _groups;

        public StatisticSummary(List<StatisticGroup> groups)
        {
            _groups = groups ?? new List<StatisticGroup>();
        }

        /// <summary>
        /// The records of the last successful Process.
        /// </summary>
        public JArray Result { get; private set; } = new JArray();

        /// <summary>
        /// The aggregateTime of the last successful Process (the window's start, yyyyMMddTHHmmss).
        /// </summary>
        public string AggregateTime { get; private set; }

        /// <summary>
        /// Aggregates the newest maxAllowedSamples packets (all when 0 or less). False, keeping the
        /// last result, when fewer than minSamplePoints packets can be read. value (the window's
        /// StartTime and EndTime) and aggType go into every record.
        /// </summary>
        public bool Process(string[] packets, int minSamplePoints, string aggregateTime, object value, int maxAllowedSamples, int aggType)
        {
            var samples = new List<List<JObject>>();
            foreach (string packet in packets ?? new string[0])
            {
                try
                {
                    JToken token = JToken.Parse(packet);
                    samples.Add((token is JArray array ? array.Children().ToList() : new List<JToken> { token }).OfType<JObject>().ToList());
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Skipping an unreadable sample packet :: {ex.Message}");
                }
            }

            if (maxAllowedSamples > 0 && samples.Count > maxAllowedSamples)
                samples = samples.Skip(samples.Count - maxAllowedSamples).ToList();

            if (samples.Count == 0 || samples.Count < minSamplePoints)
            {
                LOG.Info($"[{samples.Count}] readable samples, [{minSamplePoints}] needed.");
                return false;
            }

            var records = samples.SelectMany(s => s).ToList();
            var result = new JArray();
            foreach (StatisticGroup group in _groups)
            {
                foreach (var byValue in records.GroupBy(r => string.Join("\u001f", group.GroupByKeys.Select(k => r[k]?.ToString(Newtonsoft.Json.Formatting.None)))))
                {
                    var record = new JObject();
                    JObject first = byValue.First();
                    foreach (string key in group.GroupByKeys)
                        record[key] = first[key]?.DeepClone();
                    foreach (var statistic in group.Statistics)
                    {
                        var values = byValue.Select(r => r[statistic.Key]).Where(v => v != null && v.Type != JTokenType.Null).ToList();
                        record[statistic.Key + statistic.Value.Name] = values.Count == 0 ? null : statistic.Value.Calculate(values);
                    }
                    if (group.SamplePointsKey != null)
                        record[group.SamplePointsKey] = samples.Count;
                    if (value is IDictionary<string, object> window)
                    {
                        foreach (var item in window)
                            record[item.Key] = item.Value == null ? null : JToken.FromObject(item.Value);
                    }
                    record["AggregationType"] = aggType;
                    result.Add(record);
                }
            }

            Result = result;
            AggregateTime = aggregateTime;
            return true;
        }
    }
}
