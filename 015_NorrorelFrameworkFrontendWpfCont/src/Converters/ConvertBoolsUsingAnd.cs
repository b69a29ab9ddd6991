using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True only when every value of the multi-binding is true.
    /// </summary>
    public class ConvertBoolsUsingAnd : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(x => x is true);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
