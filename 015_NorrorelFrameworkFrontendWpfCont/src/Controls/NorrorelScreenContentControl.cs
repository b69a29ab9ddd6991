/*
 * Hosts a Caliburn.Micro screen: when ViewModel is set to an IScreen, it is passed to
 * View.SetModel on this control, so Caliburn's view resolution supplies the content.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelScreenContentControl : ContentControl
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(
            nameof(ViewModel),
            typeof(object),
            typeof(NorrorelScreenContentControl),
            new PropertyMetadata(default(object),
                OnViewModelChanged));

    public object ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    internal static void OnViewModelChanged
        (DependencyObject d,
            DependencyPropertyChangedEventArgs e)
    {
        // Values that are not an IScreen, null included, are ignored, so the control keeps the
        // model it already had.
        if (d is ContentControl contentControl
            && e.NewValue is IScreen screen)
            View.SetModel(contentControl, screen);
    }
}
