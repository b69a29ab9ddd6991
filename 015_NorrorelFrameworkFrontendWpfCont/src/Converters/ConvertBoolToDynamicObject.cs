using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Values: a bool, the object for true, the object for false. Returns the chosen object.
    /// </summary>
    public class ConvertBoolToDynamicObject : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 3)
                return null;

            return values[0] is true ? values[1] : values[2];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
