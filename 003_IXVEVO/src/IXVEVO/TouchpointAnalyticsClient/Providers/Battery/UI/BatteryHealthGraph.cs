/*
 * Builds an OxyPlot chart of battery capacity percentage against cycle count. A red series has one
 * point per entry, and a blue dashed reference curve is shaped by the last entry's
 * DefaultBatteryCycles. A vertical line and a red dot mark the last entry. Both axes are fixed to
 * set ranges and locked against zoom and pan, so the view cannot move.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI
{
    public class BatteryHealthGraph
    {
        public PlotModel PlotArea { get; private set; }

        public BatteryHealthGraph(List<BatteryCapacity> batteryEntries)
        {
            PlotArea = LineGraph(batteryEntries);
        }

        /// <summary>
        /// batteryEntries must hold at least one entry, because the last one is indexed directly;
        /// an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public static PlotModel LineGraph(List<BatteryCapacity> batteryEntries)
        {
            var plotModel = new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0),
                PlotMargins = new OxyThickness(35, 35, 50, 60)
            };

            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsAxisVisible = true,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                TickStyle = TickStyle.None,
                TicklineColor = OxyColors.LightGray,
                AxislineColor = OxyColors.Gray,
                MajorStep = 120,
                AxisTickToLabelDistance = 5,
                Font = "IXVEVO Simplified",
                FontSize = 10.5,
                TextColor = OxyColors.Gray
            };

            var yAxis = new LinearAxis
            {
                IsAxisVisible = true,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                TickStyle = TickStyle.None,
                MajorStep = 25,
                AxisTickToLabelDistance = 8,
                Font = "IXVEVO Simplified",
                FontSize = 10.5,
                TextColor = OxyColors.Gray,
                AxislineColor = OxyColors.Gray,
                TicklineColor = OxyColors.LightGray,
            };

            LineSeries totalBatteriesLineSeries = new LineSeries
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline,
                MarkerType = MarkerType.Circle,
                LineStyle = LineStyle.Automatic,
                Color = OxyColor.Parse("#FF0000")
            };
            foreach (BatteryCapacity entry in batteryEntries)
            {
                // Points follow list order, with x the cycle count and y the capacity percentage,
                // and the spline joins them in that order.
                totalBatteriesLineSeries.Points.Add(new DataPoint(entry.CycleCount, entry.Percentage));
            }

            LineSeries gppBatteryLineSeries = new LineSeries
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline,
                MarkerType = MarkerType.None,
                LineStyle = LineStyle.Dash,
                Color = OxyColor.Parse("#0000FF")
            };
            // The reference curve starts at 100 percent with zero cycles.
            gppBatteryLineSeries.Points.Add(new DataPoint(0, 100));

            BatteryCapacity lastBatteryCapacity = batteryEntries[batteryEntries.Count - 1];
            int relativeTimeX = lastBatteryCapacity.DefaultBatteryCycles;
            // A budget of 300 gives the bend (300, 80) and the end (480, 0). Any other budget,
            // such as 1000, gives (1000, 60) and (1450, 0), since the end point is chosen by
            // relativeTimeY being 80.
            int relativeTimeY = (lastBatteryCapacity.DefaultBatteryCycles == 300) ? 80 : 60;
            int lifetimeMonths = 480;
            int longDurationMonths = 1450;
            gppBatteryLineSeries.Points.Add(new DataPoint(relativeTimeX, relativeTimeY));
            gppBatteryLineSeries.Points.Add(new DataPoint((relativeTimeY == 80) ? lifetimeMonths : longDurationMonths, 0));

            // The vertical line and the red dot both sit at the last entry's cycle count, the dot
            // at its percentage.
            LineAnnotation lineAnnotation = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = lastBatteryCapacity.CycleCount,
                Color = OxyColors.Gray,
                LineStyle = LineStyle.Automatic,
                StrokeThickness = 2,
            };

            PointAnnotation circleAnnotation = new PointAnnotation
            {
                X = lastBatteryCapacity.CycleCount,
                Y = lastBatteryCapacity.Percentage,
                Shape = MarkerType.Circle,
                Fill = OxyColors.Red,
                Stroke = OxyColors.Red,
                StrokeThickness = 1
            };

            var scaleStartX = 1;
            // The view spans cycles 1 to 541 and percentages 5 to 115, so a reference point at
            // 1000 or 1450 cycles lies past the right edge.
            xAxis.Zoom(scaleStartX, scaleStartX + 540);

            var scaleStartY = 5;
            yAxis.Zoom(scaleStartY, scaleStartY + 110);

            // The reference series is added first, so the red measured series is drawn over it.
            plotModel.Series.Add(gppBatteryLineSeries);
            plotModel.Series.Add(totalBatteriesLineSeries);

            plotModel.Axes.Add(xAxis);
            plotModel.Axes.Add(yAxis);

            plotModel.Annotations.Add(lineAnnotation);
            plotModel.Annotations.Add(circleAnnotation);

            // With zoom and pan turned off, the user cannot leave the ranges set above.
            xAxis.IsZoomEnabled = false;
            xAxis.IsPanEnabled = false;

            yAxis.IsZoomEnabled = false;
            yAxis.IsPanEnabled = false;

            return plotModel;
        }


    }
}
