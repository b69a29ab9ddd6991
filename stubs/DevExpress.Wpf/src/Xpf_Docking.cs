// Stand-in for DevExpress WPF (DevExpress.Xpf.Docking), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Docking
{
    // Stand-in for DevExpress DevExpress.Xpf.Docking.FloatingMode.
    public enum FloatingMode { Window, Desktop }

    // Stand-in for DevExpress DevExpress.Xpf.Docking.ClosedPanelsBarVisibility.
    public enum ClosedPanelsBarVisibility { Manual }

    // Stand-in for DevExpress DevExpress.Xpf.Docking.DockLayoutManager.
    public class DockLayoutManager : Control
    {
        public BarManagerActionCollection ContextMenuCustomizations { get; } = new BarManagerActionCollection();
        public BarManagerActionCollection ItemSelectorMenuCustomizations { get; } = new BarManagerActionCollection();
        /// <summary>Hides the group's view: the stand-in collapses the group.</summary>
        public void HideView(LayoutGroup group) { group.Visibility = Visibility.Collapsed; }
        /// <summary>Shows a hidden group's view again: the stand-in makes the group visible.</summary>
        public void ShowView(LayoutGroup group) { group.Visibility = Visibility.Visible; }
        public static readonly DependencyProperty FloatingModeProperty = DependencyProperty.Register("FloatingMode", typeof(DevExpress.Xpf.Docking.FloatingMode), typeof(DockLayoutManager), new PropertyMetadata(DevExpress.Xpf.Docking.FloatingMode.Window));
        public DevExpress.Xpf.Docking.FloatingMode FloatingMode { get => (DevExpress.Xpf.Docking.FloatingMode)GetValue(FloatingModeProperty); set => SetValue(FloatingModeProperty, value); }
        public dynamic ClosedPanelsBarVisibility { get; set; }
        /// <summary>
        /// Only availableSize is used here: palette, state, svgOptions and autoSize are ignored,
        /// whereas DevExpress uses the palette to recolour the rendered drawing. Freezing the empty
        /// image makes it read-only and usable from any thread.
        /// </summary>
        public event EventHandler DockOperationCompleted;
        protected virtual void OnLoaded() { }
        protected override void OnInitialized(EventArgs e) { base.OnInitialized(e); OnInitialized(); }
        protected virtual void OnInitialized() { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Docking.LayoutPanel.
    public class LayoutPanel : ContentControl
    {
        /// <summary>
        /// These options, and the Show... flags below, are plain CLR properties in this stub,
        /// whereas DevExpress declares them as dependency properties. A WPF binding needs a
        /// dependency property as its target, so they cannot be bound here.
        /// </summary>
        public bool AllowClose { get; set; }
        public bool AllowDock { get; set; }
        public bool AllowFloat { get; set; }
        public bool AllowHide { get; set; }
        public bool AllowMinimize { get; set; }
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(LayoutPanel), new PropertyMetadata(null));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        /// <summary>The outermost layout group that holds this panel; null when it is in none.</summary>
        public LayoutGroup GetRoot()
        {
            LayoutGroup root = null;
            for (var parent = LogicalTreeHelper.GetParent(this); parent != null; parent = LogicalTreeHelper.GetParent(parent))
                if (parent is LayoutGroup group)
                    root = group;
            return root;
        }
        public bool ShowCloseButton { get; set; }
        public bool ShowControlBox { get; set; }
        public bool ShowHideButton { get; set; }
        protected override void OnInitialized(EventArgs e) { base.OnInitialized(e); OnInitialized(); }
        protected virtual void OnInitialized() { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Docking.LayoutGroup.
    public class LayoutGroup : Panel
    {
        public DockLayoutManager GetDockLayoutManager()
        {
            for (var parent = LogicalTreeHelper.GetParent(this); parent != null; parent = LogicalTreeHelper.GetParent(parent))
                if (parent is DockLayoutManager manager)
                    return manager;
            return null;
        }
        protected virtual ElementSizers CreateItemSizers() => default;
        protected virtual void OnCollapsed() { }
        public bool AllowBringChildIntoView { get; set; }
        public dynamic GroupBox { get; set; }
        public Style GroupBoxStyle { get; set; }
        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(LayoutGroup), new PropertyMetadata(false));
        public bool IsCollapsed { get => (bool)GetValue(IsCollapsedProperty); set => SetValue(IsCollapsedProperty, value); }
        public bool IsCollapsible { get; set; }
        public bool IsLocked { get; set; }
        public dynamic Root { get; set; }
    }
}
