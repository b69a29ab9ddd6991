using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Multiplies a double by the factor given at construction (e.g. 0.5 halves a height).
    /// </summary>
    public class ConvertDoubleToMultiple : IValueConverter
    {
        private readonly double _factor;

        /// <summary>
        /// With a factor of 0.5, 100 becomes 50 and converts back to 100.
        /// </summary>
        public ConvertDoubleToMultiple(double factor)
        {
            _factor = factor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a double, such as an int, pass through unscaled.
            return value is double number ? number * _factor : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A zero factor cannot be divided out, so the value is returned unchanged.
            return value is double number && _factor != 0 ? number / _factor : value;
        }
    }
}
