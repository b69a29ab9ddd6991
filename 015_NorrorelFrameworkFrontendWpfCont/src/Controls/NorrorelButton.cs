/*
 * A DevExpress SimpleButton whose text and tooltip follow a translation token, whose glyph follows
 * an image, and which can swap its look for a spinner while busy. After initialization, bindings
 * keep Content, ToolTip and Glyph in step with these properties. The token callback also writes
 * the text directly. Setting IsSpinning to true stores the current template and puts in a freshly
 * built spinner template. Setting it back to false restores the stored template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelButton : SimpleButton, IHasTranslateToken
{
    public static readonly DependencyProperty IsSpinningProperty = DependencyProperty.Register(
        nameof(IsSpinning),
        typeof(bool),
        typeof(NorrorelButton),
        new PropertyMetadata(false, OnSpinningChanged));

    /// <summary>
    /// Defaults to MissingToken; TokenChangedCallback runs on each change.
    /// </summary>
    public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(
        nameof(TranslateToken),
        typeof(NorrorelTranslateToken),
        typeof(NorrorelButton),
        new PropertyMetadata(NorrorelTranslateToken.MissingToken, TokenChangedCallback));

    /// <summary>
    /// There is no change callback; Glyph follows this value only through the binding made in
    /// OnInitialized.
    /// </summary>
    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(NorrorelImage), typeof(NorrorelButton),
        new PropertyMetadata(NorrorelImage.None));

    /// <summary>
    /// Holds the template in use when spinning began and is restored when spinning stops; it stays
    /// null until IsSpinning first becomes true.
    /// </summary>
    private ControlTemplate _previousTemplate;

    /// <summary>
    /// The private member hides the inherited public Content for code that uses the NorrorelButton
    /// type itself; inside the class it still reads and writes base.Content.
    /// </summary>
    private new object Content
    {
        get => base.Content;
        set => base.Content = value;
    }

    protected override void OnInitialized(EventArgs e)
    {
        // Content follows the token's translated value, ToolTip its translated tooltip, and Glyph
        // the Image passed through the image-to-ImageSource converter.
        this.BindTo(ContentProperty, () => TranslateToken.TokenTranslatedValue);
        this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);
        this.BindTo(GlyphProperty, () => Image, converter: new ConvertNorrorelImageToImageSource());
        base.OnInitialized(e);
    }

    /// <summary>
    /// A new template is built on each switch to spinning. It shows only one 16×16 spinning
    /// NorrorelSpinnerControl in a vertically centred StackPanel, so the button's own content is
    /// hidden.
    /// </summary>
    private static ControlTemplate CreateSpinTemplate()
    {
        var template = new ControlTemplate
        {
            TargetType = typeof(SimpleButton)
        };

        var stack = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
        stack.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var spinner = new FrameworkElementFactory(typeof(NorrorelSpinnerControl));
        spinner.SetValue(NorrorelSpinnerControl.SpinProperty, true);
        spinner.SetValue(WidthProperty, 16.0);
        spinner.SetValue(HeightProperty, 16.0);

        stack.AppendChild(spinner);

        template.VisualTree = stack;
        // Sealing freezes the template so it can no longer be modified.
        template.Seal();

        return template;
    }

    public bool IsSpinning
    {
        get => (bool)GetValue(IsSpinningProperty);
        set => SetValue(IsSpinningProperty, value);
    }

    private static void OnSpinningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelButton = (NorrorelButton)d;

        if (e.NewValue is bool spin)
        {
            if (spin)
            {
                // The template is saved before it is replaced, so turning spinning off brings back
                // exactly the earlier template, whether styled or null.
                norrorelButton._previousTemplate = norrorelButton.Template;
                norrorelButton.Template = CreateSpinTemplate();
            }
            else
            {
                norrorelButton.Template = norrorelButton._previousTemplate;
            }
        }
    }

    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelButton = (NorrorelButton)d;

        // Values that are not tokens, such as null, are ignored, and the previous Content and
        // ToolTip stay.
        if (e.NewValue is not NorrorelTranslateToken translateToken)
        {
            return;
        }

        // Direct assignment shows the new token at once, even when the token is set before
        // OnInitialized has created the bindings.
        norrorelButton.Content = translateToken.TokenTranslatedValue;
        norrorelButton.ToolTip = translateToken.TokenTranslatedTooltip;
    }

    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }
}
