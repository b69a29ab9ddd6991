using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Negates a bool in both directions.
    /// </summary>
    public class ConvertBoolToInverse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly true, including null or a non-bool, becomes true.
            return !(value is true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same rule applies back: null becomes true.
            return !(value is true);
        }
    }
}
