using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Renders a NorrorelImage at the given size. With an image mapper the bound value (e.g. a row
    /// value) is first mapped to its image.
    /// </summary>
    public class ConvertNorrorelImageToImageSource : IValueConverter
    {
        private readonly NorrorelImageSize _imageSize;
        private readonly Func<object, NorrorelImage>? _imageMapper;

        public ConvertNorrorelImageToImageSource() : this(NorrorelImageSize.Medium)
        {
        }

        public ConvertNorrorelImageToImageSource(NorrorelImageSize imageSize, Func<object, NorrorelImage>? imageMapper = null)
        {
            _imageSize = imageSize;
            _imageMapper = imageMapper;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = _imageMapper != null ? _imageMapper(value) : value as NorrorelImage;
            return image?.ToImageSource(_imageSize);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
