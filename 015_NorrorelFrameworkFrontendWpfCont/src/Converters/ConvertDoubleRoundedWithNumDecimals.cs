/*
 * Rounds a bound double for display and parses edited text back to a double. The decimal count
 * comes from the NumberOfDecimals property when that is set, otherwise from the converter
 * parameter. Other values pass through untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertDoubleRoundedWithNumDecimals : MarkupExtension, IValueConverter
    {
        public int? NumberOfDecimals { get; set; }

        public ConvertDoubleRoundedWithNumDecimals()
        {
        }

        public ConvertDoubleRoundedWithNumDecimals(int? numberOfDecimals)
        {
            NumberOfDecimals = numberOfDecimals;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The property wins over the parameter. For example, with NumberOfDecimals 2 and
            // parameter 4, Round is called with 2.
            if (NumberOfDecimals != null && value is double numValue)
            {
                return numValue.Round(NumberOfDecimals.Value);
            }

            // The parameter must be a boxed int. A XAML string such as "2" does not match, so the
            // value is returned unrounded.
            if (parameter is int pNumberOfDecimals && value is double pNumValue)
            {
                return pNumValue.Round(pNumberOfDecimals);
            }
            // A value that is not a double, or a double with no decimal count given, is returned
            // as it came.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
                return value;

            // Null, empty and whitespace input become null, so a cleared text box yields no number
            // rather than a parse attempt.
            if (value == null)
                return null;

            if (value is string str && string.IsNullOrWhiteSpace(str))
                return null;

            if (value is string)
                return value.ToDouble();
            else
                return value.ToString().ToDouble();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
