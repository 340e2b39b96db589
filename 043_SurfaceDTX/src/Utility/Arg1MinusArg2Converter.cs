/*
 * Multi-value binding converter that returns the first of two doubles minus the second, floored at
 * zero. It checks the input count, both input types and that the target is double, and throws
 * ArgumentException on any mismatch. Conversion back to the sources is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SurfaceDTX.Utility
{
    internal class Arg1MinusArg2Converter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'Length needs to be 2 not {0} ", values.Length), "values");
            }

            if (!(values[0] is double))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "double must be the type of first item not {0} ", values[0].GetType()), "values");
            }

            if (!(values[1] is double))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "double must be the type of second item not {0} ", values[1].GetType()), "values");
            }

            if (targetType != typeof(double))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Parameter must be double not {0} ", targetType), "targetType");
            }

            // Negative differences clamp to 0, so 10 minus 25 yields 0 and 25 minus 10 yields 15;
            // a NaN input passes through Math.Max as NaN.
            return Math.Max(0, (double)values[0] - (double)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
