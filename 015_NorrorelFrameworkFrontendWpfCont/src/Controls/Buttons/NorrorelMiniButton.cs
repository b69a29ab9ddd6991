/*
 * Small clickable image button built in code. Each change to Image, ClickAction or IsSmallButton
 * rebuilds the whole content through CreateLayout. CreateLayout does nothing until both Image and
 * ClickAction are set. It then wraps a NorrorelImageControl in a rounded Border whose background
 * is bound to the border's own IsMouseOver through a private converter. A left mouse press on the
 * border runs whatever ClickAction holds at that moment.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Buttons;

public class NorrorelMiniButton : NorrorelUserControl
{
    #region Image

    /// <summary>
    /// The image property.
    /// </summary>
    public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register("Image", typeof(NorrorelImage), typeof(NorrorelMiniButton),
            new PropertyMetadata(null, OnImageChanged));

    /// <summary>
    /// Gets or sets the image shown on the button.
    /// </summary>
    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelMiniButton)d;
        // Each rebuild replaces Content with a new Border, and the old Border and its handler are
        // dropped from the control.
        button.CreateLayout();
    }
    #endregion

    #region ClickAction

    /// <summary>
    /// The click action property.
    /// </summary>
    public static readonly DependencyProperty ClickActionProperty =
        DependencyProperty.Register("ClickAction", typeof(Action), typeof(NorrorelMiniButton),
            new PropertyMetadata(null, OnClickActionChanged));

    /// <summary>
    /// Gets or sets the action invoked when the button is clicked.
    /// </summary>
    public Action ClickAction
    {
        get => (Action)GetValue(ClickActionProperty);
        set => SetValue(ClickActionProperty, value);
    }

    private static void OnClickActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelMiniButton)d;
        button.CreateLayout();
    }
    #endregion

    #region IsSmallButton

    /// <summary>
    /// The is small button property.
    /// </summary>
    public static readonly DependencyProperty IsSmallButtonProperty =
        DependencyProperty.Register("IsSmallButton", typeof(bool), typeof(NorrorelMiniButton),
            new PropertyMetadata(false, IsSmallButtonChanged));

    /// <summary>
    /// Gets or sets whether the button uses a smaller padding.
    /// </summary>
    public bool IsSmallButton
    {
        get => (bool)GetValue(IsSmallButtonProperty);
        set => SetValue(IsSmallButtonProperty, value);
    }

    private static void IsSmallButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (NorrorelMiniButton)d;
        button.CreateLayout();
    }
    #endregion

    /// <summary>
    /// Builds nothing; content appears only once both Image and ClickAction have been set, for
    /// example from XAML.
    /// </summary>
    public NorrorelMiniButton()
    {
    }

    public NorrorelMiniButton(NorrorelImage image, Action clickAction)
    {
        // Assigning Image fires OnImageChanged, which returns early while ClickAction is still
        // null. Assigning ClickAction then builds the layout, and the explicit call below builds
        // it again.
        Image = image;
        ClickAction = clickAction;
        CreateLayout();
    }

    private void CreateLayout()
    {
        // Clearing either property later keeps the previous Border as Content; its handler then
        // finds ClickAction null and does nothing.
        if (Image == null || ClickAction == null)
        {
            return;
        }

        var button = new Border()
        {
            Padding = new Thickness(IsSmallButton ? 1 : 3),
            Child = new NorrorelImageControl()
            {
                Image = Image,
                ImageSize = Framework.Enums.NorrorelImageSize.Smaller
            },
            CornerRadius = new CornerRadius(5)
        };

        // Fires on the press, not the release. It reads ClickAction when clicked, so a later
        // change to the action takes effect even before a rebuild.
        button.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs args)
        {
            ClickAction?.Invoke();
        };

        // The source is the border itself, so the highlight follows the pointer over the border
        // only.
        button.SetBinding(Border.BackgroundProperty, new Binding()
        {
            Source = button,
            Path = new PropertyPath("IsMouseOver"),
            Converter = new HighlightButtonConverter(),
            Mode = BindingMode.OneWay
        });

        Content = button;
    }

    private class HighlightButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not hovered gives a transparent background.
            if (!(bool)value)
                return Brushes.Transparent;

            // Black at 10% opacity slightly darkens whatever lies behind the button; a new brush
            // is created on each hover.
            var newBrush = new SolidColorBrush(Colors.Black);
            newBrush.Opacity = 0.1;
            return newBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is OneWay, so WPF has no reason to call this.
            throw new NotSupportedException();
        }
    }
}
