/*
 * Converts a bound NorrorelImage into an image source drawn at one size, with one overlay at one
 * position. The constructor fixes all three for each converter instance, and every Convert call
 * passes them to ToImageSourceWithCustomOverlay. A value that is not a NorrorelImage, null
 * included, converts to null, and ConvertBack always throws NotSupportedException.
 */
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
    /// Renders a NorrorelImage at the given size with the overlay image drawn at the given position.
    /// </summary>
    public class ConvertNorrorelImageToImageSourceWithOverlay : IValueConverter
    {
        private readonly NorrorelImageSize _imageSize;
        /// <summary>
        /// May be null; it is handed to the rendering call unchanged.
        /// </summary>
        private readonly NorrorelImage? _overlayImage;
        private readonly NorrorelImageOverlayPosition _overlayPosition;

        public ConvertNorrorelImageToImageSourceWithOverlay(NorrorelImageSize imageSize, NorrorelImage? overlayImage, NorrorelImageOverlayPosition overlayPosition)
        {
            _imageSize = imageSize;
            _overlayImage = overlayImage;
            _overlayPosition = overlayPosition;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is NorrorelImage image
                ? image.ToImageSourceWithCustomOverlay(_overlayImage, _imageSize, _overlayPosition)
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
