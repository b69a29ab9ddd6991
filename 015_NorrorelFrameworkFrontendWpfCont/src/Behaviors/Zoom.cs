/*
 * Attached ZoomFactor property that scales an element through a ScaleTransform in its
 * LayoutTransform, where 100 means actual size. Once the value first changes on an element, Ctrl
 * plus mouse wheel over it feeds one shared timer. Each tick moves the factor of the element
 * wheeled last by one 10-point step, clamped to 50–150.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public class Zoom
{
    private const double MaximalZoom = 150.00;
    private const double MinimalZoom = 50.00;
    private const double Step = 10.00;
    private const double ScaleFactor = 100.00;

    /// <summary>
    /// Elements whose value never changes from the default never get the wheel handler, because
    /// hooking happens only in the change callback.
    /// </summary>
    public static readonly DependencyProperty ZoomFactorProperty =
        DependencyProperty.RegisterAttached(
            "ZoomFactor",
            typeof(double),
            typeof(Zoom),
            new FrameworkPropertyMetadata(
                100.01,
                FrameworkPropertyMetadataOptions.AffectsMeasure
                    | FrameworkPropertyMetadataOptions.AffectsArrange
                    | FrameworkPropertyMetadataOptions.AffectsParentMeasure
                    | FrameworkPropertyMetadataOptions.AffectsParentArrange
                    | FrameworkPropertyMetadataOptions.AffectsRender
                    | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnZoomFactorChanged
            )
        );

    /// <summary>
    /// Shared by all zoomed elements. Only the element wheeled most recently is zoomed when the
    /// timer fires, and deltas from several elements are summed together.
    /// </summary>
    private static DispatcherTimer _wheelscrollTimer;
    private static double _wheelScrollValue = 0;
    private static FrameworkElement _wheelScrollElement;

    static Zoom()
    {
        _wheelscrollTimer = new DispatcherTimer();
        _wheelscrollTimer.Tick += WheelScrollTimerTick;
        _wheelscrollTimer.Interval = TimeSpan.FromMilliseconds(100);
    }

    public static double GetZoomFactor(DependencyObject d)
    {
        return (double)d.GetValue(ZoomFactorProperty);
    }

    public static void SetZoomFactor(DependencyObject d, double value)
    {
        d.SetValue(ZoomFactorProperty, value);
    }

    /// <summary>
    /// Only the sign of the summed delta matters, giving one step per tick. Examples: with a
    /// positive sum, 100 becomes 110, 145 becomes 150 and 150 stays 150. With a zero or negative
    /// sum, 55 becomes 50, and at 50 nothing changes.
    /// </summary>
    private static void WheelScrollTimerTick(object sender, EventArgs e)
    {
        (sender as DispatcherTimer).Stop();
        if (_wheelScrollElement == null)
            return;
        var zoomFactor = GetZoomFactor(_wheelScrollElement);
        if (_wheelScrollValue > 0 && zoomFactor <= MaximalZoom)
        {
            SetZoomFactor(_wheelScrollElement, Math.Min(MaximalZoom, zoomFactor + Step));
        }
        else if (zoomFactor > MinimalZoom)
        {
            SetZoomFactor(_wheelScrollElement, Math.Max(MinimalZoom, zoomFactor - Step));
        }

        _wheelScrollValue = 0;
    }

    private static void OnZoomFactorChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e
    )
    {
        var fe = d as FrameworkElement;
        if (fe == null)
            return;
        if (!_associations.Contains(fe))
            fe.PreviewMouseWheel += Fe_PreviewMouseWheel;

        var zoomfactor = (double)e.NewValue;
        ApplyZoomFactor(fe, zoomfactor);
    }

    private static readonly List<FrameworkElement> _associations = new();

    private static void Fe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Without Ctrl the event is left alone. With Ctrl it is not marked handled either, so
        // other wheel handlers still see it.
        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            return;
        _wheelScrollElement = (FrameworkElement)sender;
        _wheelScrollValue += e.Delta;
        _wheelscrollTimer.Start();
    }

    /// <summary>
    /// Divides by 100, so a factor of 120 gives ScaleX and ScaleY of 1.2. An existing
    /// ScaleTransform is reused, one with animated properties is left unchanged, and any other kind
    /// of LayoutTransform is replaced.
    /// </summary>
    private static void ApplyZoomFactor(FrameworkElement fe, double zoomfactor)
    {
        var transform = fe.LayoutTransform as ScaleTransform;
        if (transform == null)
        {
            fe.LayoutTransform = new ScaleTransform(
                zoomfactor / ScaleFactor,
                zoomfactor / ScaleFactor
            );
        }
        else if (!transform.HasAnimatedProperties)
        {
            transform.ScaleX = transform.ScaleY = zoomfactor / ScaleFactor;
        }
    }
}
