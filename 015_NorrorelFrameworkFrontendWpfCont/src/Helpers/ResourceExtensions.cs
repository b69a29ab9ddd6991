/*
 * Extension methods that turn Norrorel images and colors into WPF image controls, image sources
 * and brushes. The image methods hand the work to a new ImageSourceGetter per call or, for non-SVG
 * streams, to ImageHelper. The brush methods build on ToSolidColorBrush, and the gradient brushes
 * derive a lighter second color with Lighten.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using DevExpress.Xpf.Core.Native;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public static class ResourceExtensions
{
    /// <summary>
    /// A view-model tooltip is shown inside a NorrorelContentControl. Any other tooltip is shown as
    /// its ToString text, and null gives no tooltip. Tooltips stay open for 30000 ms (30 s).
    /// </summary>
    public static NorrorelImageControl ToImageControl(
        this NorrorelImage image,
        NorrorelImageSize size,
        object tooltip = null)
    {
        // UniformToFill keeps the aspect ratio and fills the whole control, cropping what
        // overflows.
        var imageControl = new NorrorelImageControl
        {
            ImageSize = size,
            Image = image,
            Stretch = Stretch.UniformToFill
        };

        if (tooltip is INorrorelViewModel viewModel)
        {
            imageControl.ToolTip = new NorrorelContentControl { ViewModel = viewModel };
        }
        else
        {
            imageControl.ToolTip = tooltip?.ToString();
        }

        ToolTipService.SetShowDuration(imageControl, 30000);

        return imageControl;
    }

    /// <summary>
    /// Same as the NorrorelImageSize overload, but takes the size as a number.
    /// </summary>
    public static NorrorelImageControl ToImageControl(this NorrorelImage image,
        double size,
        object tooltip = null)
    {
        var imageControl = new NorrorelImageControl
        {
            ImageSizeAsDouble = size,
            Image = image,
            Stretch = Stretch.UniformToFill
        };

        if (tooltip is INorrorelViewModel viewModel)
        {
            imageControl.ToolTip = new NorrorelContentControl { ViewModel = viewModel };
        }
        else
        {
            imageControl.ToolTip = tooltip?.ToString();
        }

        ToolTipService.SetShowDuration(imageControl, 30000);

        return imageControl;
    }

    public static ImageSource ToImageSource(this NorrorelImage image, NorrorelImageSize size = NorrorelImageSize.Medium)
    {
        return new ImageSourceGetter().ToImageSource(image, size);
    }

    public static ImageSource ToImageSource(this NorrorelImage image, double size)
    {
        return new ImageSourceGetter().ToImageSource(image, size);
    }

    public static ImageSource ToImageSourceWithPadlockOverlay(this NorrorelImage image, NorrorelImageSize size)
    {
        return new ImageSourceGetter().ToImageSourceWithPadlockOverlay(image, size);
    }

    public static ImageSource ToImageSourceWithCustomOverlay(
        this NorrorelImage image,
        NorrorelImage overlayImage,
        NorrorelImageSize size,
        NorrorelImageOverlayPosition overlayPosition = NorrorelImageOverlayPosition.BottomRight)
    {
        return new ImageSourceGetter().ToImageSourceWithCustomOverlay(image, overlayImage, size, overlayPosition);
    }

    public static ImageSource ToImageSource(this Stream image, NorrorelImageSize size, bool isSVG)
    {
        // SVG streams are rendered at the requested size; other streams go to
        // ImageHelper.CreateImageFromStream, which is not given the size.
        return isSVG ? new ImageSourceGetter().ToImageSource(image, size) : ImageHelper.CreateImageFromStream(image);
    }

    public static SolidColorBrush ToSolidColorBrush(this NorrorelColor color, double? opacityOverride = null)
    {
        // None and null both give no brush, so callers must accept a null result.
        if (color == NorrorelColor.None || color == null)
        {
            return null;
        }

        var brush = new SolidColorBrush(Color.FromArgb(
            color.ArgbColor.Alpha,
            color.ArgbColor.Red,
            color.ArgbColor.Green,
            color.ArgbColor.Blue));

        // The override sets the brush Opacity, which multiplies with the color's own alpha: alpha
        // 128 with override 0.5 renders at about 25%.
        if (opacityOverride != null)
        {
            brush.Opacity = (double)opacityOverride;
        }

        return brush;
    }

    /// <summary>
    /// Moves each channel the given fraction of the way toward 255 and keeps alpha; with factor 0.4
    /// a channel of 100 becomes 100 + 155 × 0.4 = 162, and 255 stays 255. The byte cast drops
    /// fractions.
    /// </summary>
    private static Color Lighten(Color color, double factor = 0.3)
    {
        byte L(byte c) => (byte)(c + (255 - c) * factor);
        return Color.FromArgb(color.A, L(color.R), L(color.G), L(color.B));
    }

    /// <summary>
    /// Runs from the base color at the top-left corner to a 40% lighter color at the bottom-right,
    /// in coordinates relative to the brush area. A None or null color is not accepted here, since
    /// the solid brush it reads would be null.
    /// </summary>
    public static LinearGradientBrush ToLinearGradientColorBrush(this NorrorelColor color, double? opacityOverride = null)
    {
        var solidBrush = color.ToSolidColorBrush(opacityOverride);
        var startColor = solidBrush.Color;
        var endColor = Lighten(startColor, 0.4);

        var gradientStops = new GradientStopCollection();
        gradientStops.Add(new GradientStop(startColor, 0.0));
        gradientStops.Add(new GradientStop(endColor, 1.0));

        // The opacity override reaches the gradient through solidBrush.Opacity; the stop colors
        // keep their original alpha.
        return new LinearGradientBrush(gradientStops, new Point(0, 0), new Point(1, 1)) { Opacity = solidBrush.Opacity };
    }

    /// <summary>
    /// Puts the lighter color at the center, fading to the base color at the edge, with the circle
    /// filling the brush area; the same color rules as the linear version apply.
    /// </summary>
    public static RadialGradientBrush ToRadialGradientColorBrush(this NorrorelColor color, double? opacityOverride = null)
    {
        var solidBrush = color.ToSolidColorBrush(opacityOverride);
        var startColor = solidBrush.Color;
        var endColor = Lighten(startColor, 0.4);

        return new RadialGradientBrush
        {
            Opacity = solidBrush.Opacity,
            Center = new Point(0.5, 0.5),
            GradientOrigin = new Point(0.5, 0.5),
            RadiusX = 0.5,
            RadiusY = 0.5,
            GradientStops = new GradientStopCollection
            {
                new GradientStop(endColor, 0.0),
                new GradientStop(startColor, 1.0)
            }
        };
    }
}
