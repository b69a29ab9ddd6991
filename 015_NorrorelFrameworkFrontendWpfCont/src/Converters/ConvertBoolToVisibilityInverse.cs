using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True collapses the element; false or null shows it.
    /// </summary>
    public class ConvertBoolToVisibilityInverse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and values that are not bools keep the element visible.
            return value is true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden counts as true, the same as Collapsed.
            return value is not Visibility.Visible;
        }
    }
}
