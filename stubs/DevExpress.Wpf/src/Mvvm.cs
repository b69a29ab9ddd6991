// Stand-in for DevExpress WPF (DevExpress.Mvvm), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Mvvm
{
    // Stand-in for DevExpress DevExpress.Mvvm.INotification.
    public interface INotification
    {
        Task<NotificationResult> ShowAsync();
    }

    // Stand-in for DevExpress DevExpress.Mvvm.NotificationResult.
    public enum NotificationResult { Activated }
}
