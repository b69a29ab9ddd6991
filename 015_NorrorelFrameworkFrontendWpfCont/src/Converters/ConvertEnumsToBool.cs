using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True when the two bound enum values are equal, e.g. an item's enum and the selected enum.
    /// </summary>
    public class ConvertEnumsToBool : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && Equals(values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { Binding.DoNothing, Binding.DoNothing };
        }
    }
}
