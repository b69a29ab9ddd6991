using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Values: is required, is read-only. The asterisk shows only for a required field that can be
    /// edited.
    /// </summary>
    public class RequiredAsteriskVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && values[0] is true && values[1] is not true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
