// Stand-in for DevExpress WPF (DevExpress.Mvvm.UI), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Mvvm.UI
{
    // Stand-in for DevExpress DevExpress.Mvvm.UI.LayoutTreeHelper: walks the visual tree.
    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject parent)
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.NotificationService.
    public class NotificationService
    {
        public dynamic ApplicationId { get; set; }
        public INotification CreatePredefinedNotification(string text1, string text2, string text3, ImageSource image, object userData) => new PredefinedNotification();

        // The stand-in has no toast host: showing a notification is not supported.
        private sealed class PredefinedNotification : INotification
        {
            public Task<NotificationResult> ShowAsync() => throw new NotSupportedException("The DevExpress stand-in shows no toast notifications.");
        }
        public NotificationTemplate PredefinedNotificationTemplate { get; set; }
        public bool UseWin8NotificationsIfAvailable { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.NotificationTemplate.
    public enum NotificationTemplate { LongHeaderAndShortText }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.ToastNotificationActivator.
    public class ToastNotificationActivator
    {
        public virtual void OnActivate(string arguments, Dictionary<string, string> data) { }
    }
}
