using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Statistic
{
    /// <summary>
    /// Builds the statistic group of a monitor's data class, one property at a time.
    /// </summary>
    internal class StatisticCreator
    {
        public StatisticGroup StatisticGroup { get; } = new StatisticGroup();

        /// <summary>
        /// The property under its JSON key: grouped by when it carries GroupBy, else each statistic
        /// of attributes; renderSamplePoints makes it carry the sample count.
        /// </summary>
        public void AddProperty(string jsonKey, PropertyInfo property, StatisticsAttribute[] attributes, bool renderSamplePoints)
        {
            if (property.GetCustomAttributes(typeof(GroupBy), true).Any())
            {
                StatisticGroup.GroupByKeys.Add(jsonKey);
                return;
            }
            if (renderSamplePoints)
                StatisticGroup.SamplePointsKey = jsonKey;
            foreach (StatisticsAttribute attribute in attributes ?? new StatisticsAttribute[0])
                StatisticGroup.Statistics.Add(new System.Collections.Generic.KeyValuePair<string, StatisticsAttribute>(jsonKey, attribute));
        }

        public void AddProperty(PropertyInfo property, StatisticsAttribute[] attributes)
        {
            AddProperty(property.Name, property, attributes, false);
        }
    }
}
