/*
 * Passes a bound value through unchanged in both directions and logs each forward conversion under
 * the XamlBinding category. ProvideValue returns the instance itself, so it can be written inline
 * in a XAML binding.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertDebugOutput : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // Null values are allowed here, because `value?.` logs an empty type name.
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.XamlBinding, $"Type:'{value?.GetType().NameWithGeneric()}', Value:'{value}', TargetType:'{targetType.NameWithGeneric()}', Parameter: '{parameter}'");
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The back direction is not logged.
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
