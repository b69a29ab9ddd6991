/*
 * Maps a bound bool to a solid brush made from one of two NorrorelColor values chosen at
 * construction, using the ToSolidColorBrush helper. The binding is one-way, because ConvertBack
 * throws.
 */
using System;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Turns a bool into a solid brush of one of two NorrorelColor values.
    /// </summary>
    public class ConvertBoolToBrush : IValueConverter
    {
        private readonly NorrorelColor _trueColor;
        private readonly NorrorelColor _falseColor;

        public ConvertBoolToBrush(NorrorelColor trueColor, NorrorelColor falseColor)
        {
            _trueColor = trueColor;
            _falseColor = falseColor;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value makes the cast throw. A new brush is built on every call.
            return ((bool)value ? _trueColor : _falseColor).ToSolidColorBrush();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
