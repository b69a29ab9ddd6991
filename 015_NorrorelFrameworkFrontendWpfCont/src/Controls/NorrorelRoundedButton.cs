/*
 * Button whose Content and ToolTip come from a translate token, whose colours come from a styler
 * chosen by ColorStyle, and which can temporarily swap its template for a spinner. OnInitialized
 * binds Content and ToolTip to the token's translated texts. The token callback also pushes those
 * texts as current values and sets an automation id derived from the token. Setting IsSpinning to
 * true stores the current template and installs a spinner-only template; setting it to false puts
 * the stored one back.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.WpfControls.Controls.Buttons.RoundedButton;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// NorrorelRoundedButton.
/// Button with rounded corners, optional left and right navigation images and no fixed width.
/// </summary>
public class NorrorelRoundedButton : System.Windows.Controls.Button, IHasTranslateToken
{
    #region Spin mode

    /// <summary>
    /// Holds the template that was in use when spinning started, so it can be restored; it is
    /// overwritten on each false-to-true change of IsSpinning.
    /// </summary>
    private ControlTemplate? _previousTemplate;

    public static readonly DependencyProperty IsSpinningProperty =
        DependencyProperty.Register(nameof(IsSpinning), typeof(bool), typeof(NorrorelRoundedButton),
            new PropertyMetadata(false, OnSpinningChanged));
    public bool IsSpinning
    {
        get => (bool)GetValue(IsSpinningProperty);
        set => SetValue(IsSpinningProperty, value);
    }

    private static void OnSpinningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var btn = (NorrorelRoundedButton)d;

        // Dependency property callbacks fire only on an actual change, so a repeated true does not
        // overwrite the saved template with the spinner template.
        if ((bool)e.NewValue)
        {
            btn._previousTemplate = btn.Template;
            btn.Template = CreateSpinTemplate();
        }
        else
        {
            // If Template was replaced while spinning, that replacement is discarded in favour of
            // the template saved before spinning.
            btn.Template = btn._previousTemplate;
        }
    }

    /// <summary>
    /// The visual tree holds only a 16 by 16 spinner and no content presenter, so the button's text
    /// is hidden while spinning. A new sealed template is built on each call.
    /// </summary>
    private static ControlTemplate CreateSpinTemplate()
    {
        var template = new ControlTemplate(typeof(Button));

        var factory = new FrameworkElementFactory(typeof(StackPanel));
        factory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var spinner = new FrameworkElementFactory(typeof(NorrorelSpinnerControl));

        spinner.SetValue(NorrorelSpinnerControl.SpinProperty, true);
        spinner.SetValue(WidthProperty, 16.0);
        spinner.SetValue(HeightProperty, 16.0);

        factory.AppendChild(spinner);

        template.VisualTree = factory;
        template.Seal();

        return template;
    }

    #endregion

    #region some override properties

    /// <summary>
    /// Hidden as private so that Content is driven by TranslateToken rather than set through this
    /// type.
    /// </summary>
    private new object Content
    {
        get => base.Content;
        set => base.Content = value;
    }

    protected override void OnInitialized(EventArgs e)
    {
        // Value property bindings
        this.BindTo(ContentProperty, () => TranslateToken.TokenTranslatedValue);
        this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);

        base.OnInitialized(e);
    }

    public static readonly DependencyProperty TranslateTokenProperty =
        DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelRoundedButton),
            new PropertyMetadata(NorrorelTranslateToken.MissingToken, TokenChangedCallback));

    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelRoundedButton)d;
        if (e.NewValue is not NorrorelTranslateToken token)
            return;

        // SetCurrentValue keeps the bindings made in OnInitialized, whereas a plain assignment
        // would replace them with local values.
        button.SetCurrentValue(ContentProperty, token.TokenTranslatedValue);
        button.SetCurrentValue(ToolTipProperty, token.TokenTranslatedTooltip);

        string automationId = AutomationIdHelper.GetAutomationIdForRoundedButton(token);
        // The automation id is set as a local value and changes with every new token.
        button.SetValue(AutomationProperties.AutomationIdProperty, automationId);
    }

    /// <summary>
    /// Defaults to a radius of zero on all corners.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(CornerRadius), typeof(NorrorelRoundedButton), new PropertyMetadata(default));
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
        nameof(IsHighlighted), typeof(bool), typeof(NorrorelRoundedButton), new PropertyMetadata(defaultValue: false));

    public bool IsHighlighted
    {
        get => (bool)GetValue(IsHighlightedProperty);
        set => SetValue(IsHighlightedProperty, value);
    }

    public static readonly DependencyProperty LeftImageProperty = DependencyProperty.Register(
        nameof(LeftImage), typeof(NorrorelImage), typeof(NorrorelRoundedButton),
        new PropertyMetadata(NorrorelImage.None));

    public NorrorelImage LeftImage
    {
        get => (NorrorelImage)GetValue(LeftImageProperty);
        set => SetValue(LeftImageProperty, value);
    }

    public static readonly DependencyProperty RightImageProperty = DependencyProperty.Register(
        nameof(RightImage), typeof(NorrorelImage), typeof(NorrorelRoundedButton),
        new PropertyMetadata(NorrorelImage.None));

    public NorrorelImage RightImage
    {
        get => (NorrorelImage)GetValue(RightImageProperty);
        set => SetValue(RightImageProperty, value);
    }

    public static readonly DependencyProperty ColorStyleProperty =
        DependencyProperty.Register(nameof(ColorStyle), typeof(ButtonColorStyle), typeof(NorrorelRoundedButton),
            new PropertyMetadata(ButtonColorStyle.Secondary, ButtonStyleChanged));

    public ButtonColorStyle ColorStyle
    {
        get => (ButtonColorStyle)GetValue(ColorStyleProperty);
        set => SetValue(ColorStyleProperty, value);
    }

    /// <summary>
    /// Runs only on a real change, so a button left at the default Secondary never reaches the
    /// styler from here.
    /// </summary>
    private static void ButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        NorrorelRoundedButton roundedButton = (NorrorelRoundedButton)d;

        // Clear resources so that they can be applied
        if (roundedButton.Resources.Count > 0)
        {
            // Every entry in the button's own Resources is removed before the styler adds its own,
            // including entries added by the caller.
            roundedButton.Resources.Clear();
        }

        switch (roundedButton.ColorStyle)
        {
            case ButtonColorStyle.Primary: new RoundedButtonColorStyler().ApplyPrimaryNormalStyle(roundedButton); break;
            case ButtonColorStyle.Secondary: new RoundedButtonColorStyler().ApplySecondaryNormalStyle(roundedButton); break;
            case ButtonColorStyle.PrimaryRed: new RoundedButtonColorStyler().ApplyPrimaryRedStyle(roundedButton); break;
            case ButtonColorStyle.SecondaryRed: new RoundedButtonColorStyler().ApplySecondaryRedStyle(roundedButton); break;
            // An enum value without a case throws, so a new ButtonColorStyle member needs a
            // matching styler call here.
            default: throw new NotImplementedException($"Selected ButtonColorStyle.{roundedButton.ColorStyle} is not implemented yet.");
        }
    }

    #endregion
}
