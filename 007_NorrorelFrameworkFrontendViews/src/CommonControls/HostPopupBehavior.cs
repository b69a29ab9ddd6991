using System;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

/// <summary>
/// Keeps the editor's popup with the window that hosts the editor: the popup stays where it was
/// opened on screen, so it is closed when that window moves or loses activation.
/// </summary>
public class HostPopupBehavior : Behavior<PopupBaseEdit>
{
    private Window _hostWindow;

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        UnhookHostWindow();
        base.OnDetaching();
    }

    /// <summary>
    /// The host window is looked up on every load, because the editor can be moved to another
    /// window (a popped out tab).
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        UnhookHostWindow();

        _hostWindow = Window.GetWindow(AssociatedObject);
        if (_hostWindow == null)
        {
            return;
        }

        _hostWindow.LocationChanged += OnHostWindowChanged;
        _hostWindow.Deactivated += OnHostWindowChanged;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnhookHostWindow();
    }

    private void UnhookHostWindow()
    {
        if (_hostWindow == null)
        {
            return;
        }

        _hostWindow.LocationChanged -= OnHostWindowChanged;
        _hostWindow.Deactivated -= OnHostWindowChanged;
        _hostWindow = null;
    }

    private void OnHostWindowChanged(object sender, EventArgs e)
    {
        AssociatedObject.ClosePopup();
    }
}
