/*
 * Adapts a delegate to IValueConverter for one-way bindings, and its result is always a string.
 * The shorter constructor wraps a value-only function, so target type, parameter and culture are
 * ignored; ConvertBack throws, so it cannot serve a binding that writes back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class DelegateConverter : IValueConverter
    {
        private Func<object, Type, object, CultureInfo, string> _conversion;

        public DelegateConverter(Func<object, string> conversion) : this((value, targetType, parameter, culture) => conversion(value))
        {
        }

        public DelegateConverter(Func<object, Type, object, CultureInfo, string> conversion)
        {
            _conversion = conversion;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _conversion(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
