/*
 * Maps a boolean binding value to a DevExpress grid multi-select mode, where true gives row
 * selection and false gives none.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Converters;

public class IsMultiSelectToMultiSelectModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-bool value makes the cast throw instead of picking a mode.
        return (bool)value ? MultiSelectMode.Row : MultiSelectMode.None;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
