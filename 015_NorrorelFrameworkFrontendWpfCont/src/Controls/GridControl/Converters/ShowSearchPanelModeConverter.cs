using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl.Converters
{
    public class ShowSearchPanelModeConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, including null, gives Default, the same as true. Only
            // an explicit false hides the search panel with Never.
            if (!(value is bool))
                return ShowSearchPanelMode.Default;
            var b = (bool) value;
            return b ? ShowSearchPanelMode.Default : ShowSearchPanelMode.Never;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
