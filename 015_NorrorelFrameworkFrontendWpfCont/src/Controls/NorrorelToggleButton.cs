/*
 * RadioButton that takes the application's ToggleButton look, shows an image built from Image and
 * ImageSize, and can refuse user toggling while read-only. The constructor derives a style from
 * the ToggleButton style. Changes to Image or ImageSize rebuild the content through ApplyImage,
 * and IsReadonly both blocks OnToggle and tints the background.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// ToggleButton that inherits from System.Windows.Controls.RadioButton and uses the ToggleButton style
/// </summary>
public class NorrorelToggleButton : System.Windows.Controls.RadioButton
{
    public NorrorelToggleButton()
    {
        ApplyToggleVisualStyle();
    }

    protected override void OnToggle()
    {
        // Skipping the base call stops a click from checking the button; IsChecked can still be
        // set from code or bindings.
        if (!this.IsReadonly)
            base.OnToggle();
    }

    protected void ApplyToggleVisualStyle()
    {
        // FindResource runs in the constructor, before the button is in a visual tree, and throws
        // if no style is registered under the ToggleButton type key.
        var baseStyle = (Style)FindResource(typeof(ToggleButton));

        var style = new Style(typeof(NorrorelToggleButton), baseStyle);
        style.Setters.Add(new Setter(BackgroundProperty, null));
        style.Setters.Add(new Setter(BorderBrushProperty, Brushes.LightGray));

        Style = style;

        Padding = new Thickness(1); // Must be after Style to override the Style inherited Padding
    }

    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
        nameof(Image), typeof(NorrorelImage), typeof(NorrorelToggleButton),
        new PropertyMetadata(NorrorelImage.NotSet, ImageChangedCallback));

    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    protected void ApplyImage()
    {
        // Content is cleared first, so setting Image back to NotSet leaves the button empty.
        Content = null;

        if (Image == NorrorelImage.NotSet)
            return;

        var image = new NorrorelImageControl();
        image.SetValue(NorrorelImageControl.ImageSizeProperty, ImageSize);
        image.SetValue(NorrorelImageControl.ImageProperty, Image);
        // Size16 keeps the image control's own size; any other size uses the enum's numeric value
        // as both width and height.
        if (ImageSize != NorrorelImageSize.Size16)
            image.Width = image.Height = (int)ImageSize;
        Content = image;
    }

    private static void ImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelToggleButton)d;
        button.ApplyImage();
    }

    public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(
        nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelToggleButton),
        new PropertyMetadata(NorrorelTranslateToken.NullToken, TokenChangedCallback));

    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelToggleButton)d;
        // The tooltip uses TokenTranslatedValue, not TokenTranslatedTooltip, and Content is left
        // to ApplyImage.
        if (e.NewValue is NorrorelTranslateToken token)
            button.ToolTip = token.TokenTranslatedValue;
    }

    public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register(
        nameof(ImageSize), typeof(NorrorelImageSize), typeof(NorrorelToggleButton),
        new PropertyMetadata(NorrorelImageSize.Size16, ImageSizeChangedCallback));

    public NorrorelImageSize ImageSize
    {
        get => (NorrorelImageSize)GetValue(ImageSizeProperty);
        set => SetValue(ImageSizeProperty, value);
    }

    private static void ImageSizeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelToggleButton)d;
        button.ApplyImage();
    }

    public static readonly DependencyProperty IsReadonlyProperty = DependencyProperty.Register(
        nameof(IsReadonly), typeof(bool), typeof(NorrorelToggleButton),
        new PropertyMetadata(default(bool), ReadonlyChangedCallback));

    private static void ReadonlyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is bool newset)
        {
            var button = (NorrorelToggleButton)d;

            // A local Background overrides the style's null setter. When read-only is turned off,
            // the local value is set to null rather than cleared, so it still shadows the style.
            button.Background = newset
                ? NorrorelColor.Textbox_Readonly_Background.ToSolidColorBrush(0.8)
                : null;
        }
    }

    public bool IsReadonly
    {
        get => (bool)GetValue(IsReadonlyProperty);
        set => SetValue(IsReadonlyProperty, value);
    }
}
