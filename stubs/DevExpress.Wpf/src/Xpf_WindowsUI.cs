// Stand-in for DevExpress WPF (DevExpress.Xpf.WindowsUI), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.WindowsUI
{
    // Stand-in for DevExpress DevExpress.Xpf.WindowsUI.AnimationType.
    public enum AnimationType { Fade }

    // Stand-in for DevExpress DevExpress.Xpf.WindowsUI.NavigationFrame.
    public class NavigationFrame : ContentControl
    {
        public dynamic AnimationType { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.WindowsUI.PageAdornerControl.
    public class PageAdornerControl : HeaderedContentControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.WindowsUI.WinUIMessageBox.
    public static class WinUIMessageBox
    {
        /// <summary>Shown as the system message box.</summary>
        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) =>
            owner != null && Window.GetWindow(owner) is { } window
                ? MessageBox.Show(window, messageBoxText, caption, button, icon, defaultResult)
                : MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
    }
}
