using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True shows the element; false or null collapses it.
    /// </summary>
    public class ConvertBoolToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and values that are not bools collapse the element rather than hiding it.
            return value is true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false.
            return value is Visibility.Visible;
        }
    }
}
