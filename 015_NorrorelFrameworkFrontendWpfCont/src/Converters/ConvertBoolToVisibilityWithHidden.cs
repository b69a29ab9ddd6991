using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True shows the element; false or null hides it but keeps its space.
    /// </summary>
    public class ConvertBoolToVisibilityWithHidden : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility.Visible;
        }
    }
}
