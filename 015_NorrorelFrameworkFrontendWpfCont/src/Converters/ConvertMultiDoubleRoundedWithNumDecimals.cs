/*
 * Rounds the first bound value of a multi-binding, with an optional second binding supplying the
 * decimal count. The back direction parses text into a double for the first source only.
 * ProvideValue returns the instance, so it can be used inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertMultiDoubleRoundedWithNumDecimals : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With exactly one value the count defaults to 0, so [2.567] is rounded with 0
            // decimals. With two values a non-int second value gives null, so [2.567, "x"] returns
            // 2.567 unchanged. Any other count keeps 0.
            int? noDecimals = 0;
            if (values.Length == 2)
                noDecimals = values[1] as int?;

            if (noDecimals != null && values[0] is double numValue)
            {
                return numValue.Round(noDecimals.Value);
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Each result has two entries. Binding.DoNothing in the second slot keeps the
            // decimal-count source from being written.
            if (value is double)
                return new object[]{ value, System.Windows.Data.Binding.DoNothing };

            if (value == null)
                return new object[]{ null, System.Windows.Data.Binding.DoNothing }; 

            // Blank text clears the number to null instead of attempting a parse.
            if (value is string str && string.IsNullOrWhiteSpace(str))
                return new object[]{ null, System.Windows.Data.Binding.DoNothing };            
    
            if (value is string)
                return new object[]{ value.ToDouble(), System.Windows.Data.Binding.DoNothing };
            else
                return new object[]{ value.ToString().ToDouble(), System.Windows.Data.Binding.DoNothing };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
