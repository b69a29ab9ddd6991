/*
 * Binding converter that builds a context menu from a bound sequence of NorrorelMenuItem, using a
 * new builder for each conversion. Null and any other value give null, and ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Builds a context menu from menu items; no items give no menu.
    /// </summary>
    public class ConvertNorrorelMenuItemsToContextMenu : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToList copies the items into a list before the builder gets them, so a lazy sequence
            // is enumerated only once here.
            return value is IEnumerable<NorrorelMenuItem> items ? new NorrorelMenuControlBuilder().CreateContextMenu(items.ToList()) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
