using System;
using Norrorel.Framework.NorrorelEnums;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Chooses one of two NorrorelImage values from a bool. Both images are fixed when the
    /// converter is built.
    /// </summary>
    public class ConvertBoolToNorrorelImage : System.Windows.Data.IValueConverter
    {
        private readonly NorrorelImage _trueImage;
        private readonly NorrorelImage _falseImage;

        public ConvertBoolToNorrorelImage(NorrorelImage trueImage, NorrorelImage falseImage)
        {
            _trueImage = trueImage;
            _falseImage = falseImage;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool. A null or nullable-null value makes the unboxing throw.
            return ((bool)value) ? _trueImage : _falseImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only. An image cannot be mapped back to a flag.
            throw new NotSupportedException();
        }
    }
}
