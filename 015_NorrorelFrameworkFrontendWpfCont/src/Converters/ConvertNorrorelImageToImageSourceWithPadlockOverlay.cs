using System;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Supplies the image for a NorrorelImage value with a padlock drawn over it, at the size fixed
    /// when the converter is built. Being its own markup extension, it can be used inline in XAML.
    /// </summary>
    public class ConvertNorrorelImageToImageSourceWithPadlockOverlay : MarkupExtension, System.Windows.Data.IValueConverter
    {
        private readonly NorrorelImageSize _imageSize;

        public ConvertNorrorelImageToImageSourceWithPadlockOverlay(NorrorelImageSize imageSize)
        {
            _imageSize = imageSize;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a NorrorelImage. A null or any other type makes the cast throw.
            return ((NorrorelImage)value).ToImageSourceWithPadlockOverlay(_imageSize);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns this same instance, so every use in markup shares the size given to the
            // constructor.
            return this;
        }
    }
}
