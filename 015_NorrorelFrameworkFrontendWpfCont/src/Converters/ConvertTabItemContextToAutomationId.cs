/*
 * Derives an automation id for a tab from its bound NorrorelTabItem, with the tab level passed as
 * the converter parameter. Content implementing IHasTabAutomationId supplies its own id. Otherwise
 * the id is built from the tab's token default value.
 */
using System;
using System.Windows.Data;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Helpers;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertTabItemContextToAutomationId : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values[0] is read. The parameter must be an AutomationIdTabLevel value, not a
            // string, or the empty string is returned.
            if (values[0] is NorrorelTabItem tabItem && parameter is AutomationIdTabLevel level)
            {
                var hasAutomationId = tabItem.Content as IHasTabAutomationId;

                // The content's own id takes precedence over the level. With no token, the helper
                // receives null.
                if (hasAutomationId != null)
                    return hasAutomationId.TabAutomationId;
                else if ( level == AutomationIdTabLevel.Tab)
                    return AutomationIdHelper.GetAutomationIdForTabItem(tabItem.TranslateToken?.TokenDefaultValue);
                else if (level == AutomationIdTabLevel.SubTab)
                    return AutomationIdHelper.GetAutomationIdForSubTabItem(tabItem.TranslateToken?.TokenDefaultValue);                   
            }
            // This is reached when the first value is not a tab item, the parameter is wrong, or
            // the level is neither Tab nor SubTab.
            return String.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
