// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Flyout), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Flyout
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Flyout.FlyoutControl.
    public class FlyoutControl : ContentControl
    {
        // The placement target is the flyout base's property, so a binding on either name sets the same value.
        public static readonly DependencyProperty PlacementTargetProperty = Native.FlyoutBase.PlacementTargetProperty.AddOwner(typeof(FlyoutControl));

        public FlyoutControl()
        {
            OpenCommand = DevExpress.Mvvm.Native.DelegateCommandFactory.Create(() => IsOpen = true, false);
        }

        public FlyoutSettings Settings { get; set; }
        public bool OpenOnHover { get; set; }
        public UIElement PlacementTarget { get => (UIElement)GetValue(PlacementTargetProperty); set => SetValue(PlacementTargetProperty, value); }
        public event EventHandler Closed;
        protected virtual void HideOnWindowDeactivated() { }
        public bool AllowOutOfScreen { get; set; }
        public dynamic AnimationDuration { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand OpenCommand { get; }
        public bool IsOpen { get; set; }
        public event EventHandler Opened;
        public dynamic StaysOpen { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Flyout.FlyoutPlacement.
    public enum FlyoutPlacement { Bottom, Right }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Flyout.FlyoutSettings.
    public class FlyoutSettings
    {
        public dynamic Placement { get; set; }
        public bool ShowIndicator { get; set; }
        public dynamic IndicatorHorizontalAlignment { get; set; }
        public dynamic IndicatorVerticalAlignment { get; set; }
    }
}
