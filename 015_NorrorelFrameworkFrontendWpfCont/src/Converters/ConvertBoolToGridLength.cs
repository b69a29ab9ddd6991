using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True (collapsed) gives a zero-width column; false sizes the column to its content.
    /// </summary>
    public class ConvertBoolToGridLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GridLength { IsAbsolute: true, Value: 0 };
        }
    }
}
