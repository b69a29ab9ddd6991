/*
 * Attached boolean property that, when it becomes true on a Control, asks that control to move
 * keyboard focus to the next element in tab order each time the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public static class FocusBehaviors
{
    public static readonly DependencyProperty FocusFirstProperty = DependencyProperty.RegisterAttached(
        "FocusFirst",
        typeof(bool),
        typeof(FocusBehaviors),
        new PropertyMetadata(false, OnFocusFirstPropertyChanged)
    );

    public static bool GetFocusFirst(FrameworkElement control)
    {
        return (bool)control.GetValue(FocusFirstProperty);
    }

    public static void SetFocusFirst(FrameworkElement control, bool value)
    {
        control.SetValue(FocusFirstProperty, value);
    }

    private static void OnFocusFirstPropertyChanged(
        DependencyObject obj,
        DependencyPropertyChangedEventArgs args
    )
    {
        // Only Control instances react. Other FrameworkElements accept the value, but nothing
        // happens.
        if (obj is not Control control || args.NewValue is not bool)
            return;

        if ((bool)args.NewValue)
        {
            // A new lambda is added on each change to true, and none is removed here, so each one
            // runs again on every later Loaded event.
            control.Loaded += (
                (sender, e) => control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next))
            );
        }
    }
}
