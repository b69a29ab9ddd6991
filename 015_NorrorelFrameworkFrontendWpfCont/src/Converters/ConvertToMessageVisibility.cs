using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Values: show user messages, warnings visible, warning count, error count. The message area
    /// shows when messages are shown and the list chosen by "warnings visible" has items.
    /// </summary>
    public class ConvertToMessageVisibility : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 4 || values[0] is not true)
                return Visibility.Collapsed;

            var count = values[1] is true ? values[2] : values[3];
            return count is int n && n > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
