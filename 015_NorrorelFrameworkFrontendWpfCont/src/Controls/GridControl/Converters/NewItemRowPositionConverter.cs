/*
 * Maps the framework's own new-item-row position enum one-to-one onto the DevExpress
 * NewItemRowPosition enum for grid bindings. Because it is also a MarkupExtension that returns
 * itself, XAML can use it inline without declaring a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Frontend.Classes.Grid;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl.Converters
{
    public class NewItemRowPositionConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any other type, so the bound source must
            // always be a NorrorelNewItemRowPosition.
            switch ((NorrorelNewItemRowPosition) value)
            {
                case NorrorelNewItemRowPosition.None:
                    return NewItemRowPosition.None;
                case NorrorelNewItemRowPosition.Top:
                    return NewItemRowPosition.Top;
                case NorrorelNewItemRowPosition.Bottom:
                    return NewItemRowPosition.Bottom;
                // A value outside the three named members, such as an integer cast to the enum,
                // throws here instead of falling back.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// The converter works one way only, so it suits OneWay bindings. A TwoWay binding that
        /// writes back reaches this throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
