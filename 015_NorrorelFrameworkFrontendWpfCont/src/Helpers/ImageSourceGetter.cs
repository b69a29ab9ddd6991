/*
 * Turns framework image enum values or SVG streams into WPF ImageSources drawn in a square of the
 * given pixel size, optionally with a half-size overlay in one corner. SVGs are loaded with
 * DevExpress SvgImageHelper, padded to a square and rendered by WpfSvgRenderer. The results are
 * kept in two static dictionaries keyed first by image or stream and then by size, so every
 * instance shares them. Overloads taking NorrorelImageSize cast the enum to its number and call
 * the double overloads.
 */
#region

using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Utils.Svg;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;

#endregion

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public partial class ImageSourceGetter
{
    /// <summary>
    /// Image, then size, to rendered source; no code here removes entries.
    /// </summary>
    private static readonly Dictionary<NorrorelImage, Dictionary<double, ImageSource>> _svgImages = new();
    /// <summary>
    /// Keyed by the Stream object itself, so a different stream with the same content is rendered
    /// and stored again.
    /// </summary>
    private static readonly Dictionary<Stream, Dictionary<double, ImageSource>> _svgImagesFromStream = new();

    public ImageSource ToImageSource(NorrorelImage image, NorrorelImageSize size)
    {
        if (image is null || image == NorrorelImage.None)
        {
            return null;
        }

        // A custom image at Large loads a raster resource that is not cached (only custom images have one).
        // Other images and sizes use the enum's numeric value as the pixel size of a cached SVG.
        return size != NorrorelImageSize.Large || !image.IsCustom ? ToImageSource(image, (int)size) : BitmapFrame.Create(new Uri(image.ToResourcePath(), UriKind.RelativeOrAbsolute));
    }

    public ImageSource ToImageSource(NorrorelImage image, double size)
    {
        if (image is null || image == NorrorelImage.None)
        {
            return null;
        }

        // Two-level lookup through GetOrAddValueForKey. The factory loads the SVG from the image's
        // resource path (ToResourcePath(false)) and renders it at size by size.
        return _svgImages
            .GetOrAddValueForKey(image, () => new Dictionary<double, ImageSource>())
            .GetOrAddValueForKey(size, () =>
            {
                var svgImage = SvgImageHelper.CreateImage(new Uri(image.ToResourcePath(false), UriKind.RelativeOrAbsolute));
                return GetResizedImageSource(svgImage, size);
            });
    }

    public ImageSource ToImageSourceWithPadlockOverlay(NorrorelImage image, NorrorelImageSize size)
    {
        return ToImageSourceWithPadlockOverlay(image, (int)size);
    }

    public ImageSource ToImageSourceWithCustomOverlay(NorrorelImage image, NorrorelImage overlayImage, NorrorelImageSize size, NorrorelImageOverlayPosition overlayPosition = NorrorelImageOverlayPosition.BottomLeft)
    {
        return ToImageSourceWithCustomOverlay(image, overlayImage, (int)size, overlayPosition);
    }

    public ImageSource ToImageSourceWithPadlockOverlay(NorrorelImage image, double size)
    {
        return ToImageSourceWithCustomOverlay(image, NorrorelImage.Padlock, size, NorrorelImageOverlayPosition.BottomLeft);
    }

    /// <summary>
    /// Draws the image at the given size with the overlay image at half that size in the chosen
    /// corner. Without an overlay the plain image is returned.
    /// </summary>
    public ImageSource ToImageSourceWithCustomOverlay(NorrorelImage image, NorrorelImage overlayImage, double size, NorrorelImageOverlayPosition overlayPosition = NorrorelImageOverlayPosition.BottomLeft)
    {
        var baseImage = ToImageSource(image, size);
        // The overlay is rendered at half size. If either image is missing the base image is
        // returned, which is null when the base image is missing.
        var overlay = ToImageSource(overlayImage, size / 2);
        if (baseImage is null || overlay is null)
        {
            return baseImage;
        }

        // For example, size 32 gives half 16, and BottomRight places the overlay in Rect(16, 16,
        // 16, 16). Any position not listed falls back to BottomLeft at (0, half).
        var half = size / 2;
        var overlayOrigin = overlayPosition switch
        {
            NorrorelImageOverlayPosition.TopLeft => new Point(0, 0),
            NorrorelImageOverlayPosition.TopRight => new Point(half, 0),
            NorrorelImageOverlayPosition.BottomRight => new Point(half, half),
            _ => new Point(0, half)
        };

        var drawing = new DrawingGroup();
        drawing.Children.Add(new ImageDrawing(baseImage, new Rect(0, 0, size, size)));
        drawing.Children.Add(new ImageDrawing(overlay, new Rect(overlayOrigin, new Size(half, half))));
        var result = new DrawingImage(drawing);
        // Freezing makes the DrawingImage read-only and usable across threads. Overlay results are
        // not cached, so each call builds a new drawing.
        result.Freeze();
        return result;
    }

    public ImageSource ToImageSource(Stream image, NorrorelImageSize size)
    {
        return ToImageSource(image, (int)size);
    }

    public ImageSource ToImageSource(Stream image, double size)
    {
        if (image is null)
        {
            return null;
        }

        return _svgImagesFromStream
            .GetOrAddValueForKey(image, () => new Dictionary<double, ImageSource>())
            .GetOrAddValueForKey(size, () =>
            {
                // The stream position is saved and restored, so a seekable stream is left where it
                // started after the SVG is read. A non-seekable stream is left consumed.
                var startPosition = image.CanSeek ? image.Position : 0;
                var svgImage = SvgImageHelper.CreateImage(image!);
                if (image.CanSeek)
                {
                    image.Position = startPosition;
                }
                return GetResizedImageSource(svgImage, size);
            });
    }

    /// <summary>
    /// Makes the SVG square by raising the shorter side to the longer and shifting the view box by
    /// minus half the difference, which centres the content. For example, width 24 and height 16
    /// give MinY = (24 - 16) / 2 * -1 = -4 and Height 24.
    /// </summary>
    private void AdjustImageSize(SvgImage image)
    {
        if (image.Width > image.Height)
        {
            image.Root.ViewBox.MinY = (image.Width - image.Height) / 2 * -1;
            image.SetPropertyValue(nameof(SvgImage.Height), image.Width);
        }
        else if (image.Height > image.Width)
        {
            image.Root.ViewBox.MinX = (image.Height - image.Width) / 2 * -1;
            image.SetPropertyValue(nameof(SvgImage.Width), image.Height);
        }
    }

    public ImageSourceGetter()
    {
    }

    private ImageSource GetResizedImageSource(SvgImage svgImage, NorrorelImageSize size)
    {
        return GetResizedImageSource(svgImage, (int)size);
    }

    /// <summary>
    /// Mutates svgImage in place before rendering it into a size by size area.
    /// </summary>
    private ImageSource GetResizedImageSource(SvgImage svgImage, double size)
    {
        AdjustImageSize(svgImage);
        var availableSpace = new Size(size, size);
        return WpfSvgRenderer.CreateImageSource(svgImage, availableSpace, null, null, null, true);
    }
}
