/*
 * Supplies a width or height only when an image size is set to Custom. values[0] is the
 * NorrorelImageSize and values[1] the custom double. Any other size yields NaN, which WPF treats
 * as automatic sizing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertForCustomSize : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[1] is cast only when the size is Custom. It must then be a boxed double, or
            // the cast throws.
            return values[0] is NorrorelImageSize size && (size == NorrorelImageSize.Custom) ? (double)values[1]: double.NaN;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the bound sources unchanged.
            return new object[] { Binding.DoNothing };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
