// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Flyout.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Flyout.Native
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Flyout.Native.FlyoutBase.
    public static class FlyoutBase
    {
        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(object), typeof(FlyoutBase), new PropertyMetadata(null));
    }
}
