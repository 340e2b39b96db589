using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    /// <summary>
    /// A statistic of a monitor data-class property over the samples of an aggregation window.
    /// Statistics derive from this class directly; the aggregated record holds each one under the
    /// property's key followed by Name.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true)]
    public abstract class StatisticsAttribute : System.Attribute
    {
        public abstract string Name { get; }

        /// <summary>
        /// The statistic of the property's values in the window (missing and null values left out).
        /// </summary>
        public abstract JToken Calculate(IList<JToken> values);
    }

    /// <summary>
    /// The samples are aggregated separately for each value of this property, which the
    /// aggregated record keeps under the property's key.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class GroupBy : StatisticsAttribute
    {
        public override string Name => string.Empty;

        public override JToken Calculate(IList<JToken> values) => values.FirstOrDefault();
    }
}
