using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// NorrorelBackButton. Can be used to navigate back. Is a button with the MoveLeft NavigationImage on the left side.
/// </summary>
public class NorrorelBackButton : System.Windows.Controls.Button, IHasTranslateToken
{
    /// <summary>
    /// Converter that converts the value MouseOver property value true to the Left navigation Image
    /// </summary>
    private static readonly System.Windows.Data.IValueConverter _isMouseOverBackButton = new ConvertBoolToNorrorelImage(NorrorelImage.MoveLeft, NorrorelImage.MoveLeft_Blue);

    /// <summary>
    /// DependencyProperty to set the value and tooltip by entering a NorrorelTranslateToken
    /// </summary>
    public static readonly DependencyProperty TranslateTokenProperty =
        DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelBackButton),
            new PropertyMetadata(NorrorelTranslateToken.MissingToken, TokenChangedCallback));

    /// <summary>
    /// The NorrorelTranslateToken
    /// </summary>
    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    /// <summary>
    /// Change detection callback for value
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelBackButton)d;

        if (e.NewValue is not NorrorelTranslateToken token)
            return;

        button.SetCurrentValue(ContentProperty, token.TokenTranslatedValue);
        button.SetCurrentValue(ToolTipProperty, token.TokenTranslatedTooltip);
    }

    public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
        nameof(IsHighlighted), typeof(bool), typeof(NorrorelBackButton), new PropertyMetadata(false));

    public bool IsHighlighted
    {
        get => (bool)GetValue(IsHighlightedProperty);
        set => SetValue(IsHighlightedProperty, value);
    }

    public static readonly DependencyProperty LeftImageProperty = DependencyProperty.Register(
        nameof(LeftImage), typeof(NorrorelImage), typeof(NorrorelBackButton),
        new PropertyMetadata(NorrorelImage.None));

    public NorrorelImage LeftImage
    {
        get => (NorrorelImage)GetValue(LeftImageProperty);
        set => SetValue(LeftImageProperty, value);
    }

    /// <summary>
    /// Hidden so Content is driven only by the token, either by binding or by the change callback.
    /// </summary>
    new private object Content
    {
        get => base.Content;
        set => base.Content = value;
    }

    /// <summary>
    /// These bindings follow the token's translated text; the change callback sets only the
    /// current Content and ToolTip, so the bindings stay in place.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        // Value property bindings
        this.BindTo(ContentProperty, () => TranslateToken.TokenTranslatedValue);
        this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);

        // LeftImage follows the mouse: MoveLeft normally and MoveLeft_Blue while hovered. A value
        // set directly on LeftImage replaces this binding.
        this.SetBinding(LeftImageProperty,
            new System.Windows.Data.Binding(nameof(IsMouseOver))
            {
                Source = this,
                Converter = _isMouseOverBackButton
            });

        base.OnInitialized(e);
    }
}
