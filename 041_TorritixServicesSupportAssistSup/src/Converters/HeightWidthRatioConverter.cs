using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Converters
{
    /// <summary>
    /// Class represents Converter for Height - calculation(based on width and it's ratio)
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class HeightWidthRatioConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Field, holds the shared HeightWidthRatioConverter instance
        /// </summary>
        private static HeightWidthRatioConverter instance;

        /// <summary>
        /// Retrives the instance of HeightWidthRatioConverter Class.
        /// </summary>
        public static HeightWidthRatioConverter Instance
        {
            // Created on first use. ProvideValue returns this same instance, so every XAML use
            // shares one converter, which keeps no per-call state.
            get { return instance ?? (instance = new HeightWidthRatioConverter()); }
        }

        /// <summary>
        /// Converts control width calcuated on the basis of control Height and it's ratio
        /// </summary>
        /// <param name="value">height of the control</param>
        /// <param name="targetType">It's of type Double</param>
        /// <param name="parameter">ratio, that is to be calculate.</param>
        /// <param name="culture">current UI culture.</param>
        /// <returns>double type i.e width of the control.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter reads "ratio|x|min|max". The second segment is never read. A null
            // parameter throws here.
            var param = parameter.ToString().Split('|');
            // Invariant culture keeps "0.5" parsing the same whatever the UI culture; the culture
            // argument is not used. Example: value 200 with ratio "0.5" gives 100.
            double width = System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) * System.Convert.ToDouble(param[0], System.Globalization.CultureInfo.InvariantCulture);
            // Clamping applies only when all four segments are present. With two or three segments
            // the product is returned unclamped.
            if (param.Length >= 4)
            {
                return GetcaluculatedValue(System.Convert.ToDouble(param[2], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToDouble(param[3], System.Globalization.CultureInfo.InvariantCulture), width);
            }

            return width;
        }

        /// <summary>
        /// Method for ConvertBack of value
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">Type of target property to convert</param>
        /// <param name="parameter">parameters to use during conversion</param>
        /// <param name="culture">Culture information</param>
        /// <returns>returns the converted back value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Overriden method that returns the converter instance
        /// </summary>
        /// <param name="serviceProvider">markup extension provider</param>
        /// <returns>converter instance</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }

        /// <summary>
        /// Method to caluculate the value based on min and max value allowed.
        /// </summary>
        /// <param name="min">min value allowed</param>
        /// <param name="max">max value allowed</param>
        /// <param name="input">value need to be checked and converted.</param>
        /// <returns>converted double type validated value.</returns>
        private double GetcaluculatedValue(double min, double max, double input)
        {
            // Min is applied last, so it wins when min exceeds max. Example: input 100, min 120,
            // max 300 gives 120; input 400 gives 300.
            return Math.Max(Math.Min(input, max), min);
        }
    }
}
