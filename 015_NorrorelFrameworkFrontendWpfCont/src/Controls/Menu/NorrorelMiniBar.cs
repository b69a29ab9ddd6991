/*
 * Builds a horizontal row of toolbar buttons from the NorrorelMenuItemCollection assigned to
 * Buttons. Whenever Buttons changes, OnButtonsChanged removes every child and creates one control
 * per item, choosing a factory method by the item's runtime type. The factories read ButtonSize,
 * ButtonMargin and ImageSize at build time, so changing those later leaves existing buttons as
 * they are until Buttons is assigned again. AutomationId is copied onto the panel's own automation
 * id, and each button gets the automation id of its item.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu;

public class NorrorelMiniBar : StackPanel, IHasAutomationId
{
    public static readonly DependencyProperty ButtonMarginProperty = DependencyProperty.Register(nameof(ButtonMargin),
        typeof(Thickness), typeof(NorrorelMiniBar), new PropertyMetadata(new Thickness(0, 5, 5, 5)));

    /// <summary>
    /// Used as both width and height of every button and, together with ImageSize, to derive the
    /// padding around each image.
    /// </summary>
    public static readonly DependencyProperty ButtonSizeProperty = DependencyProperty.Register(nameof(ButtonSize),
        typeof(double), typeof(NorrorelMiniBar),
        new PropertyMetadata(Constants.DEFAULTBUTTONSIZE_ENTITYDETAILMINIBAR));

    public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register(nameof(ImageSize),
        typeof(NorrorelImageSize), typeof(NorrorelMiniBar), new PropertyMetadata(NorrorelImageSize.Medium));

    public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(nameof(AutomationId),
        typeof(string), typeof(NorrorelMiniBar),
        new PropertyMetadata(null, OnAutomationIdChanged));

    /// <summary>
    /// OnButtonsChanged runs only when the property value is replaced; nothing in this class
    /// listens for items added to or removed from the same collection.
    /// </summary>
    public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(nameof(Buttons),
        typeof(NorrorelMenuItemCollection), typeof(NorrorelMiniBar), new PropertyMetadata(null, OnButtonsChanged));

    public NorrorelMiniBar()
    {
        // Horizontal orientation lays the generated buttons out left to right in collection order.
        Orientation = Orientation.Horizontal;
    }

    public Thickness ButtonMargin
    {
        get => (Thickness)GetValue(ButtonMarginProperty);
        set => SetValue(ButtonMarginProperty, value);
    }

    public double ButtonSize
    {
        get => (double)GetValue(ButtonSizeProperty);
        set => SetValue(ButtonSizeProperty, value);
    }

    public NorrorelImageSize ImageSize
    {
        get => (NorrorelImageSize)GetValue(ImageSizeProperty);
        set => SetValue(ImageSizeProperty, value);
    }

    public string AutomationId
    {
        get => (string)GetValue(AutomationIdProperty);
        set => SetValue(AutomationIdProperty, value);
    }

    private static void OnAutomationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelMiniBar = (NorrorelMiniBar)d;
        var newValue = (string)e.NewValue;

        norrorelMiniBar.SetValue(AutomationProperties.AutomationIdProperty, newValue);
    }

    public NorrorelMenuItemCollection Buttons
    {
        get => (NorrorelMenuItemCollection)GetValue(ButtonsProperty);
        set => SetValue(ButtonsProperty, value);
    }

    private static void OnButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelMiniBar = (NorrorelMiniBar)d;
        // Clearing first means that assigning null leaves an empty bar.
        norrorelMiniBar.Children.Clear();

        if (e.NewValue is NorrorelMenuItemCollection collection)
        {
            foreach (NorrorelMenuItem item in collection)
            {
                switch (item)
                {
                    // Order matters: the specific subclasses must be tested before the
                    // NorrorelMenuButton cases, or they would be caught as plain or drop-down
                    // buttons.
                    case NorrorelMenuFlyoutButton flyoutButton:
                        norrorelMiniBar.Children.Add(norrorelMiniBar.CreateFlyoutButton(flyoutButton));
                        break;
                    case NorrorelMenuFilterButton filterButton:
                        norrorelMiniBar.Children.Add(norrorelMiniBar.CreateFilterButton(filterButton));
                        break;
                    case NorrorelMenuCustomButton customButton:
                        norrorelMiniBar.Children.Add(norrorelMiniBar.CreateCustomButton(customButton));
                        break;
                    // A plain menu button without sub-items becomes an image button; one with
                    // sub-items falls through to the drop-down case below.
                    case NorrorelMenuButton simpleButton when simpleButton.Items.IsNullOrEmpty():
                        norrorelMiniBar.Children.Add(norrorelMiniBar.CreateImageButton(simpleButton));
                        break;
                    case NorrorelMenuButton dropDownButton:
                        norrorelMiniBar.Children.Add(norrorelMiniBar.CreateDropDownButton(dropDownButton));
                        break;
                    default:
                        // Throwing here stops the loop, so buttons created for earlier items stay
                        // in Children.
                        throw new NorrorelException(NorrorelExceptionCode.WpfFramework,
                            $"No support yet for {item.GetType()} in NorrorelMiniBar");
                }
            }
        }
    }

    private UIElement CreateImageButton(NorrorelMenuButton item)
    {
        NorrorelImageButton norrorelImageButton = new()
        {
            ImageSize = ImageSize,
            Image = item.Image
        };

        // The padding centres the image inside the square button. For example, a ButtonSize of 32
        // and an image size whose numeric value is 16 give 8 on each side; Math.Abs keeps the
        // padding positive even when the image is larger than the button.
        norrorelImageButton.Padding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 2.0));
        // The command must be set before ApplyCommonProperties, because that method reads
        // button.Command to add a keyboard shortcut.
        norrorelImageButton.Command = item.Command;

        if (item.HideBorder)
        {
            norrorelImageButton.BorderBrush = Brushes.Transparent;
        }

        ApplyCommonProperties(norrorelImageButton, item);
        norrorelImageButton.SetValue(AutomationProperties.AutomationIdProperty, item.AutomationId);

        return norrorelImageButton;
    }

    private UIElement CreateDropDownButton(NorrorelMenuButton item)
    {
        var norrorelDropDownButton = new NorrorelDropDownButton
        {
            ImageSize = ImageSize,
            Padding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 2.0)),
            ArrowPadding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 4.0) * -1),
            Image = item.Image ?? NorrorelImage.Dots,
            TranslateToken = item.Token
        };

        // The drop-down list is bound to the item's Items.
        norrorelDropDownButton.BindTo(NorrorelDropDownButton.DropDownItemsProperty, () => item.Items);
        ApplyCommonProperties(norrorelDropDownButton, item);
        norrorelDropDownButton.SetValue(AutomationProperties.AutomationIdProperty, item.AutomationId);
        return norrorelDropDownButton;
    }

    private UIElement CreateCustomButton(NorrorelMenuCustomButton item)
    {
        // Built the same way as a filter button, but without the hover image handlers. It also
        // does not go through ApplyCommonProperties, so it gets no tooltip and no key binding.
        NorrorelFilterButton customButton = new()
        {
            ImageSize = ImageSize,
            FilterContext = item.Filtercontext,
            Padding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 2.0)),
            Width = ButtonSize,
            Height = ButtonSize,
            Margin = ButtonMargin,
            IsEnabled = item.IsEnabled,
            Tag = item
        };

        // One-way binding of the item's HasAccess lets the security overlay follow access changes
        // on the item.
        customButton.BindTo(NorrorelGlyphImageSecurityAccessOverlay.HasAccessProperty, item.HasAccess,
            mode: BindingMode.OneWay);
        customButton.SetValue(AutomationProperties.AutomationIdProperty, item.AutomationId);
        return customButton;
    }

    private UIElement CreateFilterButton(NorrorelMenuFilterButton item)
    {
        NorrorelFilterButton filterButton = new()
        {
            ImageSize = ImageSize,
            FilterContext = item.Filtercontext,
            Padding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 2.0)),
            Width = ButtonSize,
            Height = ButtonSize,
            Margin = ButtonMargin,
            IsEnabled = item.IsEnabled,
            Tag = item
        };
        filterButton.BindTo(NorrorelGlyphImageSecurityAccessOverlay.HasAccessProperty, item.HasAccess,
            mode: BindingMode.OneWay);
        // The hover handlers swap the funnel image to reflect whether the filter is active.
        filterButton.MouseEnter += FilterButton_MouseEnter;
        filterButton.MouseLeave += FilterButton_MouseLeave;

        filterButton.SetValue(AutomationProperties.AutomationIdProperty, item.AutomationId);
        return filterButton;
    }

    private static void FilterButton_MouseEnter(object sender, MouseEventArgs e)
    {
        NorrorelFilterButton norrorelFilterButton = (NorrorelFilterButton)sender;

        // While the filter is off, entering leaves the current image unchanged.
        if (norrorelFilterButton.FilterContext.IsFilterEnabled)
        {
            norrorelFilterButton.Image = NorrorelImage.FunnelInvertedWithBackgroundHover;
        }
    }

    private static void FilterButton_MouseLeave(object sender, MouseEventArgs e)
    {
        NorrorelFilterButton norrorelFilterButton = (NorrorelFilterButton)sender;

        // Leaving restores the image that matches the current filter state, so a filter switched
        // off while hovered ends with the plain funnel.
        if (norrorelFilterButton.FilterContext.IsFilterEnabled)
        {
            norrorelFilterButton.Image = NorrorelImage.FunnelInvertedWithBackground;
        }
        else
            norrorelFilterButton.Image = NorrorelImage.Funnel;
    }

    private UIElement CreateFlyoutButton(NorrorelMenuFlyoutButton item)
    {
        // The key gesture and extra command go to the wrapper's constructor, and the wrapper
        // itself takes the square size and margin.
        var norrorelButtonWithFlyout = new NorrorelButtonWithFlyout(item.KeyGesture, item.ExtraCommand)
        {
            Width = ButtonSize,
            Height = ButtonSize,
            Margin = ButtonMargin,
        };

        norrorelButtonWithFlyout.BindTo(NorrorelButtonWithFlyout.FlyoutViewModelProperty, () => item.FlyoutViewModel);

        // The inner image button is styled separately from the wrapper; with no image given it
        // shows Plus.
        NorrorelImageButton button = norrorelButtonWithFlyout.Button;
        button.ImageSize = ImageSize;
        button.Image = item.Image ?? NorrorelImage.Plus;
        button.Width = button.Height = ButtonSize;
        button.Padding = new Thickness(Math.Abs((ButtonSize - (int)ImageSize) / 2.0));
        // The tooltip is null when the item has no token. This path also skips
        // ApplyCommonProperties, so it gets no HasAccess binding, no Tag and no shortcut.
        button.ToolTip = item.Token?.TokenTranslatedValue;

        norrorelButtonWithFlyout.SetValue(AutomationProperties.AutomationIdProperty, item.AutomationId);
        return norrorelButtonWithFlyout;
    }

    /// <summary>
    /// Shared by the image and drop-down factories to apply size, margin, tooltip, Tag, the access
    /// overlay and an optional keyboard shortcut.
    /// </summary>
    private void ApplyCommonProperties(Button button, NorrorelMenuItem item)
    {
        button.Width = button.Height = ButtonSize;
        button.Margin = ButtonMargin;
        button.ToolTip = item.Token?.TokenTranslatedValue;
        button.Tag = item;

        button.BindTo(NorrorelGlyphImageSecurityAccessOverlay.HasAccessProperty, item.HasAccess,
            mode: BindingMode.OneWay);

        // Only a RelayCommand with a key other than Key.None adds a shortcut; any other command
        // keeps the plain tooltip.
        if (button.Command is RelayCommand relayCommand && relayCommand.Key != Key.None)
        {
            var keyGesture = new KeyGesture(relayCommand.Key, relayCommand.Modifiers);
            // This replaces the tooltip set above. For example, a translated "Save" with Ctrl+S
            // reads "Save (Ctrl+S)"; without a token it reads " (Ctrl+S)".
            button.ToolTip = item.Token?.TokenTranslatedValue + " (" + keyGesture?.GetDisplayStringForCulture(CultureInfo.CurrentUICulture) + ")";

            // Because the KeyBinding sits in the button's own InputBindings, the shortcut fires
            // only while keyboard focus is on or inside the button.
            button.InputBindings.Add(new KeyBinding(button.Command, keyGesture));
        }
    }
}
