using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Gathers the values of a multi-binding into one list, in binding order.
    /// </summary>
    public class ConvertMultiToObjectList : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.ToList();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
