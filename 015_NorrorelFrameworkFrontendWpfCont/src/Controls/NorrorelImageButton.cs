/*
 * DevExpress SimpleButton whose Glyph is produced from the Image and ImageSize properties and
 * whose tooltip comes from a translate token. ImageChanged is the only place the glyph is built,
 * and it reads ImageSize at that moment.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// ImageButton that inherits from DevExpress.Xpf.Core.SimpleButton
/// </summary>
public class NorrorelImageButton : SimpleButton
{
    /// <summary>
    /// Has no change callback, so changing ImageSize after Image leaves the existing Glyph at the
    /// old size; ImageSize must be set before Image.
    /// </summary>
    public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register(nameof(ImageSize), typeof(NorrorelImageSize), typeof(NorrorelImageButton), new PropertyMetadata(NorrorelImageSize.Size16));

    public NorrorelImageButton()
    {
        // Fixed 24 by 24 square; callers that set Width or Height afterwards override these local
        // values.
        Height = Width = 24;
        Background = null;
        BorderBrush = Brushes.LightGray;
    }

    /// <summary>
    /// The callback runs only when the value changes from NotSet, so a button that never sets Image
    /// gets no Glyph.
    /// </summary>
    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
    nameof(Image), typeof(NorrorelImage), typeof(NorrorelImageButton),
    new PropertyMetadata(NorrorelImage.NotSet, ImageChanged));

    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public NorrorelImageSize ImageSize
    {
        get => (NorrorelImageSize)GetValue(ImageSizeProperty);
        set => SetValue(ImageSizeProperty, value);
    }

    private static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelImageButton)d;
        if (e.NewValue is NorrorelImage newImage)
            button.Glyph = newImage.ToImageSource(button.ImageSize);
    }

    public static readonly DependencyProperty TranslateTokenProperty =
    DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelImageButton),
            new PropertyMetadata(NorrorelTranslateToken.MissingToken, TokenChangedCallback));

    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    /// <summary>
    /// Only the tooltip follows the token; the button's content is not touched here.
    /// </summary>
    private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelImageButton)d;
        if (e.NewValue is not NorrorelTranslateToken token)
            return;

        button.ToolTip = token.TokenTranslatedTooltip;
    }
}
