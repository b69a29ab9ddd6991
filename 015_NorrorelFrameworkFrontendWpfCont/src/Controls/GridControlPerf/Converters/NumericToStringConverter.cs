/*
 * Renders a bound value as its ToString text, passing null through as null so the target shows no
 * value rather than an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Converters;

public class NumericToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        // ToString here ignores the culture argument, so formatting follows the current thread
        // culture.
        return value.ToString();
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
