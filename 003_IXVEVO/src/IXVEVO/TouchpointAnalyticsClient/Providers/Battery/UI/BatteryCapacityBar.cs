using log4net;
using OxyPlot;
using System;
using log4net.Config;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;


namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI
{
    //This class is the convert the plot bar to a PlotModel object.
    public class BatteryCapacityBar
    {
        public const int BAR_WIDTH = 520;
        public const int BAR_HEIGHT = 50;
        public const int OFFSET = 3;

        public PlotModel PlotArea { get; private set; }

        /// <summary>
        /// Get plot area by BarChart function
        /// </summary>
        /// <param name="originalCapacity"></param>
        /// <param name="currentCapacity"></param>
        public BatteryCapacityBar(int originalCapacity, int currentCapacity)
        {
            // PlotArea is fixed once here; the private setter keeps callers from replacing it.
            this.PlotArea = BarChart(originalCapacity, currentCapacity);
        }

        /// <summary>
        /// Get PlotModel with bar chart, borders, keys.
        /// </summary>
        /// <param name="originalCapacity">Battery Original Capacity</param>
        /// <param name="currentCapacity">Battery Current Capacity</param>
        /// <returns>
        /// Returns a PlotModel which contains a bar chart, axis, annotations and other property.
        /// Caller could use CapacityBar.PlotArea to get it out.
        /// </returns>
        public static PlotModel BarChart(int originalCapacity, int currentCapacity)
        {
            // The model is built in full on each call, with no shared state, so the constructor
            // can store it as is.
            PlotModel plotModel = new PlotModel 
            { 
                PlotAreaBorderColor = OxyColors.White,                
                IsLegendVisible = false,
               
            };

            //Changed to Double is because the LinearAxis.Zoom(double minimum, double maximum) functions only take double for it's parameters
            double X0 = 0.0;
            double Y0 = 0.0;

            //Create the X coordinate object and the Y coordinate object on the plotModel
            LinearAxis xcoord = new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom };
            plotModel.Axes.Add(xcoord);
            LinearAxis ycoord = new LinearAxis();
            plotModel.Axes.Add(ycoord);

            //Set up the plotArea's X0, Y0 start point
            xcoord.Zoom(X0 - BatteryCapacityBar.OFFSET - 32, BatteryCapacityBar.BAR_WIDTH + 25);
            // The Y range runs from -75 to 60. The space below 0 holds the triangles and the text
            // labels, and the space above 50 is a small margin over the bar.
            ycoord.Zoom(Y0 - BatteryCapacityBar.BAR_HEIGHT - 25, BatteryCapacityBar.BAR_HEIGHT + 10);

            //Calculate the percentage of the current capacity / the original capacity. 
            //Also returns the percentage of the lost capacity.
            float batteryChangeInPercentage = originalCapacity != 0 ? ((float)currentCapacity) / ((float)originalCapacity) : 0f;
            // This is the lost fraction, 0.25 in the 4500/6000 example. BAR_WIDTH - lost *
            // BAR_WIDTH works out to the same split X as ratio * BAR_WIDTH, about 390, so the
            // labels and the green part line up with the orange part.
            float batteryPreviousChangeInPercentage = 1 - batteryChangeInPercentage;

            #region Text Anontation

            //currentCapacity Point
            PointAnnotation currentCapacityPoint = new PointAnnotation
            {
                X = (batteryChangeInPercentage * BatteryCapacityBar.BAR_WIDTH),
                Y = (Y0 - 10),
                Shape = MarkerType.Triangle,
                Fill = OxyColors.Black,
                Stroke = OxyColors.Black,
                StrokeThickness = 1,
                Text = currentCapacity.ToString(),
                Font = "IXVEVO Simplified",
                TextMargin = 0,
                TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Right,
                FontSize=18,               
            };
            plotModel.Annotations.Add(currentCapacityPoint);

            //originalCapacity Point
            PointAnnotation originalCapacityPoint = new PointAnnotation
            {
                X= BatteryCapacityBar.BAR_WIDTH,
                Y = Y0 - 10,
                Shape = MarkerType.Triangle,
                Fill = OxyColors.Black,
                Stroke = OxyColors.Black,
                StrokeThickness = 1,
                Text = originalCapacity.ToString(),
                Font = "IXVEVO Simplified",
                TextColor = OxyColors.Black,
                TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Right,
                TextVerticalAlignment = OxyPlot.VerticalAlignment.Top,
                TextMargin = 0,
                FontSize=18,
            };
            plotModel.Annotations.Add(originalCapacityPoint);

            //"mAh" text of the original capacity
            TextAnnotation originalCapacityUnitText = new TextAnnotation()
            {
                Text = "mAh",
                TextPosition = new DataPoint(BatteryCapacityBar.BAR_WIDTH + 11, -42),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent                
            };
            plotModel.Annotations.Add(originalCapacityUnitText);
            //"mAh" text of the current capacity
            TextAnnotation currentCapacityUnitText = new TextAnnotation()
            {
                Text = "mAh",
                TextPosition = new DataPoint(BatteryCapacityBar.BAR_WIDTH - batteryPreviousChangeInPercentage * BatteryCapacityBar.BAR_WIDTH + 11, -40),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            plotModel.Annotations.Add(currentCapacityUnitText);

            
            //"Original" text
            TextAnnotation originalCapacityText = new TextAnnotation()
            {
                Text = "Original",
                TextPosition = new DataPoint(BatteryCapacityBar.BAR_WIDTH - 5, -65),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            plotModel.Annotations.Add(originalCapacityText);
            //"Current" text
            TextAnnotation currentCapacityText = new TextAnnotation()
            {
                Text = "Current",
                TextPosition = new DataPoint(BatteryCapacityBar.BAR_WIDTH - batteryPreviousChangeInPercentage * BatteryCapacityBar.BAR_WIDTH - 5, -65),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            plotModel.Annotations.Add(currentCapacityText);
            #endregion

            //AreaSreies 1, orange area part.
            AreaSeries areaSeries = new AreaSeries();
            // The points trace a closed rectangle from X0 to the split and back to the start.
            areaSeries.Points.Add(new DataPoint(X0, Y0));
            areaSeries.Points.Add(new DataPoint(X0, BatteryCapacityBar.BAR_HEIGHT));
            areaSeries.Points.Add(new DataPoint(batteryChangeInPercentage * BatteryCapacityBar.BAR_WIDTH, BatteryCapacityBar.BAR_HEIGHT));
            areaSeries.Points.Add(new DataPoint(batteryChangeInPercentage * BatteryCapacityBar.BAR_WIDTH, Y0));
            areaSeries.Points.Add(new DataPoint(X0, Y0));

            //AreaSreies 2, green area part.
            AreaSeries noFillareaSeries = new AreaSeries();
            // The green part starts OFFSET units right of the split, leaving a 3-unit gap between
            // it and the orange part. If current is greater than original, this start lands past
            // BAR_WIDTH and the shape folds back on itself.
            noFillareaSeries.Points.Add(new DataPoint((float)(BatteryCapacityBar.BAR_WIDTH - batteryPreviousChangeInPercentage * BatteryCapacityBar.BAR_WIDTH + BatteryCapacityBar.OFFSET), Y0));
            noFillareaSeries.Points.Add(new DataPoint((float)(BatteryCapacityBar.BAR_WIDTH - batteryPreviousChangeInPercentage * BatteryCapacityBar.BAR_WIDTH + BatteryCapacityBar.OFFSET), BatteryCapacityBar.BAR_HEIGHT));
            noFillareaSeries.Points.Add(new DataPoint(BatteryCapacityBar.BAR_WIDTH, BatteryCapacityBar.BAR_HEIGHT));
            noFillareaSeries.Points.Add(new DataPoint(BatteryCapacityBar.BAR_WIDTH, Y0));
            noFillareaSeries.Points.Add(new DataPoint((float)(BatteryCapacityBar.BAR_WIDTH - batteryPreviousChangeInPercentage * BatteryCapacityBar.BAR_WIDTH + BatteryCapacityBar.OFFSET), Y0));

            //Plot Original Area with Orange fill, and fill the left part with Green.
            areaSeries.Fill = OxyColors.Orange;
            noFillareaSeries.Fill = OxyColors.Green;


            // Green is added first so that the orange series is drawn on top of it.
            plotModel.Series.Add(noFillareaSeries);           
            plotModel.Series.Add(areaSeries);

            //Hide all the axis lines.
            bool hideAxisLines = false;

            xcoord.IsAxisVisible = hideAxisLines;
            xcoord.IsZoomEnabled = hideAxisLines;
            xcoord.IsPanEnabled = hideAxisLines;

            ycoord.IsAxisVisible = hideAxisLines;
            ycoord.IsZoomEnabled = hideAxisLines;
            ycoord.IsPanEnabled = hideAxisLines;

            return plotModel;
        }
       
    }
}
