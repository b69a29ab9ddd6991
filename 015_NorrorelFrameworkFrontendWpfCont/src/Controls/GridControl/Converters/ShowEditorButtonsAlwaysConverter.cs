/*
 * Turns a bool into a DevExpress editor button mode. Only a boxed true gives ShowAlways, while
 * false, null or any other type gives ShowForFocusedRow. The conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl.Converters
{
    public class ShowEditorButtonsAlwaysConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool) value)
            {
                return EditorButtonShowMode.ShowAlways;
            }
            else
            {
                return EditorButtonShowMode.ShowForFocusedRow;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
