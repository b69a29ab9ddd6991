/*
 * Picks an ImageSource for an object that has a base image and an optional overlay image, using
 * the size and overlay position passed once to the constructor. Convert returns the plain base
 * image when the object says no overlay applies, and otherwise the base image with its overlay at
 * the set position. ProvideValue hands back the instance, so it serves as its own converter in
 * XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertNorrorelImageToImageSourceWithConditionalOverlay : MarkupExtension, IValueConverter
    {
        private readonly NorrorelImageSize _imageSize;
        private readonly NorrorelImageOverlayPosition _overlayPosition;

        public ConvertNorrorelImageToImageSourceWithConditionalOverlay(NorrorelImageSize imageSize, NorrorelImageOverlayPosition overlayPosition)
        {
            _imageSize = imageSize;
            _overlayPosition = overlayPosition;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is IHasBaseImageWithConditionalOverlay hasConditionalOverlay)
            {
                if(hasConditionalOverlay.ApplyImageOverlay == false)
                {
                    return hasConditionalOverlay.BaseImage.ToImageSource(_imageSize);
                }
                else
                {
                    var overlayImage = GetOverlayImage(hasConditionalOverlay);
                    return hasConditionalOverlay.BaseImage.ToImageSourceWithCustomOverlay(overlayImage, _imageSize, _overlayPosition);
                }
            }
            // Any value that does not implement IHasBaseImageWithConditionalOverlay, null
            // included, gives no image.
            return null;
        }

        public NorrorelImage GetOverlayImage(IHasBaseImageWithConditionalOverlay hasConditionalOverlay)
        {
            // A missing overlay becomes NorrorelImage.NotSet, so the overlay call always receives
            // an image value.
            return hasConditionalOverlay.OverlayImage ?? NorrorelImage.NotSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back through this converter fails here.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
