/*
 * Logs a binding value's runtime type, value, target type and parameter to the UI debug track,
 * then hands the value back unchanged in both directions. Because ProvideValue returns the
 * converter itself, XAML can use it inline as a markup extension to inspect a binding without a
 * declared resource.
 */
namespace Bestmix.Frontend.Views.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Tracking.Debug;

public class ConvertDebug : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The null-conditional call means a null value logs an empty type name instead of
        // throwing.
        NorrorelTracker.Debug.Log(NorrorelTrackCategory.UI, $"Type:'{value?.GetType().NameWithGeneric()}', Value:'{value}', TargetType:'{targetType.NameWithGeneric()}', Parameter: '{parameter}'");
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
