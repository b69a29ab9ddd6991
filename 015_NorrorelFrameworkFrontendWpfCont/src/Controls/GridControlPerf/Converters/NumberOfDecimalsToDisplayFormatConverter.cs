/*
 * Turns a decimal count into a .NET standard numeric format string such as "N2". It falls back to
 * a count fixed at construction, then to zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Converters;

public class NumberOfDecimalsToDisplayFormatConverter : IValueConverter
{
    private readonly int? _defaultNumberOfDecimals;

    public NumberOfDecimalsToDisplayFormatConverter(int? defaultNumberOfDecimals)
    {
        _defaultNumberOfDecimals = defaultNumberOfDecimals;
    }

    /// <summary>
    /// Example: 3 gives "N3"; null with a default of 2 gives "N2"; null with no default gives "N0".
    /// Because of the as cast, a value that is not an int counts as null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Treat null as "use default"
        return $"N{(value as int?) ?? _defaultNumberOfDecimals ?? 0}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
