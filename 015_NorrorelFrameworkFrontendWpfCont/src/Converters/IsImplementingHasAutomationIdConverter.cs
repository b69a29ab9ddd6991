using System;
using System.Globalization;
using System.Windows.Data;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// True when the bound object implements IHasAutomationId, so its AutomationId can be bound.
    /// </summary>
    public class IsImplementingHasAutomationIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IHasAutomationId;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
