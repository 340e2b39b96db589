/*
 * Builds the battery UI plot models and checks the OxyPlot series and annotations they produce.
 * One test feeds two capacity records into the health graph and checks the reference curve, the
 * record line and the marker on the last record. The other checks that a capacity bar built from
 * zeros places its annotations at finite positions.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Battery.Tests
{
    public class BatteryViewDataTests
    {
        [Fact]
        public void TheHealthGraphPlotsEachRecordAgainstTheBatteryKindsReferenceCurve()
        {
            var entries = new List<BatteryCapacity>
            {
                new BatteryCapacity { CycleCount = 10, Percentage = 98, DefaultBatteryCycles = BatteryCapacity.ParseDefaultBatteryCycles("41234") },
                new BatteryCapacity { CycleCount = 150, Percentage = 88, DefaultBatteryCycles = BatteryCapacity.ParseDefaultBatteryCycles("41234") }
            };

            PlotModel graph = new BatteryHealthGraph(entries).PlotArea;

            var series = graph.Series.Cast<LineSeries>().ToList();
            // Series 0 is the reference curve parsed from the records' shared default-cycles
            // string, here (0,100), (300,80), (480,0). Series 1 is the records as (CycleCount,
            // Percentage) in list order.
            Assert.Equal(new[] { new DataPoint(0, 100), new DataPoint(300, 80), new DataPoint(480, 0) }, series[0].Points);
            Assert.Equal(new[] { new DataPoint(10, 98), new DataPoint(150, 88) }, series[1].Points);
            // Single requires exactly one point annotation, and it sits on the last record, (150,
            // 88).
            var last = graph.Annotations.OfType<PointAnnotation>().Single();
            Assert.Equal(150, last.X);
            Assert.Equal(88, last.Y);
        }

        [Fact]
        public void TheCapacityBarOfAZeroOriginalCapacityHasFinitePositions()
        {
            PlotModel bar = new BatteryCapacityBar(0, 0).PlotArea;

            // In double arithmetic 0/0 gives NaN and n/0 gives infinity. These checks reject both
            // for every point annotation X and every text position X.
            Assert.All(bar.Annotations.OfType<PointAnnotation>(), point => Assert.False(double.IsNaN(point.X) || double.IsInfinity(point.X)));
            Assert.All(bar.Annotations.OfType<TextAnnotation>(), text => Assert.False(double.IsNaN(text.TextPosition.X) || double.IsInfinity(text.TextPosition.X)));
        }
    }
}
