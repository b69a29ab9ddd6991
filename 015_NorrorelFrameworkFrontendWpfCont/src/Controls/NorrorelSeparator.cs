/*
 * A Border that draws a separator as a one-pixel bottom edge coloured by its brush type. The
 * constructor and every change of either property run ApplyAppearance, which rebuilds brush and
 * thickness from current values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// The brushes a separator line or a list border is drawn with.
/// </summary>
public enum NorrorelBorderBrushType
{
    MainSeparator,
    Transparent
}

/// <summary>
/// Which side of the separator's area the line is drawn on.
/// </summary>
public enum NorrorelSeparatorLineType
{
    BottomLine
}

/// <summary>
/// A one-pixel line that separates two parts of a view.
/// </summary>
public class NorrorelSeparator : Border
{
    public static readonly DependencyProperty SeparatorBrushTypeProperty =
        DependencyProperty.Register(nameof(SeparatorBrushType), typeof(NorrorelBorderBrushType), typeof(NorrorelSeparator), new PropertyMetadata(NorrorelBorderBrushType.MainSeparator, OnAppearanceChanged));

    public static readonly DependencyProperty LineTypeProperty =
        DependencyProperty.Register(nameof(LineType), typeof(NorrorelSeparatorLineType), typeof(NorrorelSeparator), new PropertyMetadata(NorrorelSeparatorLineType.BottomLine, OnAppearanceChanged));

    public NorrorelSeparator()
    {
        // Default values raise no change callback, so without this call a separator that sets no
        // property would have no brush.
        ApplyAppearance();
    }

    public NorrorelBorderBrushType SeparatorBrushType
    {
        get => (NorrorelBorderBrushType)GetValue(SeparatorBrushTypeProperty);
        set => SetValue(SeparatorBrushTypeProperty, value);
    }

    public NorrorelSeparatorLineType LineType
    {
        get => (NorrorelSeparatorLineType)GetValue(LineTypeProperty);
        set => SetValue(LineTypeProperty, value);
    }

    /// <summary>
    /// Public so list borders can map the same enum; any value but Transparent gives a light-gray
    /// solid brush.
    /// </summary>
    public static Brush ToBrush(NorrorelBorderBrushType brushType) =>
        brushType == NorrorelBorderBrushType.Transparent ? Brushes.Transparent : NorrorelColor.LightGray.ToSolidColorBrush();

    private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((NorrorelSeparator)d).ApplyAppearance();

    private void ApplyAppearance()
    {
        BorderBrush = ToBrush(SeparatorBrushType);
        // Left, top and right stay zero, so only a one-pixel line at the bottom is drawn.
        BorderThickness = new Thickness(0, 0, 0, 1);
    }
}
