using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Controls
{
    public class MarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must hold four comma-separated numbers, in left,top,right,bottom
            // order.
            string[] values2 = ((string)parameter).Split(new Char[] { ',' });

            // The first two values must be boxed doubles, or the unboxing cast throws.
            double zoom_x = (double)values[0];
            double zoom_y = (double)values[1];
            object mainWidth = values[2];

            // A NaN zoom counts as 100%, so the margin stays unscaled.
            if (Double.IsNaN(zoom_x)) zoom_x = 1;
            else zoom_x /= 100;//adjust from 200% to 200/100=2

            if (Double.IsNaN(zoom_y)) zoom_y = 1;
            else zoom_y /= 100;//adjust from 200% to 200/100=2

                // For example, parameter "10,20,10,20" with zoom_x 200 and zoom_y 100 gives
                // Thickness(10,40,10,40).
                return new Thickness(
               double.Parse(values2[0]) * zoom_y, //it is written in inverse because we are rotating 90 degrees
               double.Parse(values2[1]) * zoom_x,//it is written in inverse because we are rotating 90 degrees
               double.Parse(values2[2]) * zoom_y,//it is written in inverse because we are rotating 90 degrees
               double.Parse(values2[3]) * zoom_x);//it is written in inverse because we are rotating 90 degrees
     
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
