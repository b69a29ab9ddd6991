/*
 * Attached property that runs a command each time the element it is set on becomes visible.
 * Setting Command subscribes the element's IsVisibleChanged event. The handler reads the current
 * Command back when the event fires and executes it with a null parameter if CanExecute allows.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Microsoft.Xaml.Behaviors;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public static class ActivateCommandBehavior
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached(
            "Command",
            typeof(ICommand),
            typeof(ActivateCommandBehavior),
            new PropertyMetadata(null, OnCommandChanged));

    public static void SetCommand(DependencyObject element, ICommand value)
    {
        element.SetValue(CommandProperty, value);
    }

    public static ICommand GetCommand(DependencyObject element)
    {
        return (ICommand)element.GetValue(CommandProperty);
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement fe)
        {
            // Removing the handler before adding it keeps repeated Command changes from stacking
            // subscriptions, so each time the element becomes visible the command runs once.
            fe.IsVisibleChanged -= OnIsVisibleChanged;
            fe.IsVisibleChanged += OnIsVisibleChanged;
        }
    }

    private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is FrameworkElement fe && fe.IsVisible)
        {
            var command = GetCommand(fe);
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
