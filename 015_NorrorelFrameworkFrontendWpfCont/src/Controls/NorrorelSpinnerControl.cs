using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// A busy indicator: a broken ring in the foreground colour that turns while <see cref="Spin"/>
/// is true and stands still otherwise. It fills the size it is given.
/// </summary>
public class NorrorelSpinnerControl : ContentControl
{
    public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
        nameof(Spin), typeof(bool), typeof(NorrorelSpinnerControl), new PropertyMetadata(false, OnSpinChanged));

    private readonly RotateTransform _rotation = new();

    public NorrorelSpinnerControl()
    {
        var ring = new Ellipse
        {
            StrokeThickness = 2,
            StrokeDashArray = new DoubleCollection { 4, 2 },
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = _rotation
        };
        ring.SetBinding(Shape.StrokeProperty, new Binding(nameof(Foreground)) { Source = this });
        Content = ring;
    }

    public bool Spin
    {
        get => (bool)GetValue(SpinProperty);
        set => SetValue(SpinProperty, value);
    }

    private static void OnSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var rotation = ((NorrorelSpinnerControl)d)._rotation;
        if (e.NewValue is true)
        {
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
        else
        {
            // Passing null removes the animation, so the ring stops where the base value is.
            rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
