/*
 * Converts between a string source and a GridLength target using WPF's GridLengthConverter.
 * Convert parses the text into a length. ConvertBack formats the length back into text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertGridLengthToString : MarkupExtension, IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var converter = new GridLengthConverter();
            // Turns a GridLength back into text. For example, a two-star length gives "2*".
            return converter.ConvertTo(value, typeof(string));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh converter is created on each call, so no state is kept between conversions.
            var converter = new GridLengthConverter();
            // The string is parsed as given, so "2*" stays a proportional length.
            // Null input throws.
            var val       = (string)value;
            return (GridLength)converter.ConvertFromString(val);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
