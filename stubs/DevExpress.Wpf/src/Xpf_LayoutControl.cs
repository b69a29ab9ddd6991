// Stand-in for DevExpress WPF (DevExpress.Xpf.LayoutControl), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.LayoutControl
{
    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.ElementSizer.
    public class ElementSizer : Control, IElementSizer
    {
        protected virtual ControlControllerBase CreateController() => default;
        public dynamic Side { get; set; }
        public double SizingAreaWidth { get; set; }
        public bool ShowResizingHandle { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.ElementSizerController.
    public class ElementSizerController : ControlControllerBase
    {
        protected virtual void OnMouseMove(DXMouseEventArgs e) { }
        public dynamic Control { get; set; }
        public ElementSizerController(IElementSizer elementSizer) { ElementSizer = elementSizer; }
        public IElementSizer ElementSizer { get; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.ElementSizers.
    public class ElementSizers
    {
        protected virtual ElementSizer CreateItem() => default;
        public Style ItemStyle { get; set; }
        public double SizingAreaWidth { get; set; }
        public ElementSizers(PanelBase owner) { Owner = owner; }
        public PanelBase Owner { get; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.FlowLayoutControl.
    public class FlowLayoutControl : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FlowLayoutControl), new PropertyMetadata(Orientation.Horizontal));
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public dynamic BreakFlowToFit { get; set; }
        public dynamic LayerSpace { get; set; }
        public bool ShowLayerSeparators { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.GroupBox.
    public static class GroupBox
    {
        /// <summary>
        /// Declared as a static class, so no GroupBox can be created, unlike DevExpress, where
        /// GroupBox is a control that draws a titled box around its content.
        /// </summary>
        public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register("TitleBackground", typeof(Brush), typeof(GroupBox), new PropertyMetadata(null));
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.IElementSizer.
    public interface IElementSizer
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.LayoutControl.
    public class LayoutControl : LayoutGroup
    {
        /// <summary>
        /// Gives null in this stub, so no sizers exist, whereas DevExpress creates the
        /// ElementSizers that show the resize handles between items.
        /// </summary>
        protected virtual ElementSizers CreateItemSizers() => default;
        protected virtual Type GetGroupType() => default;
        protected virtual void OnLoaded() { }
        protected virtual void OnUnloaded() { }
        /// <summary>
        /// A plain property of the control, with no static Get or Set accessors, whereas DevExpress
        /// declares AllowHorizontalSizing and AllowVerticalSizing as attached properties set on
        /// child items so the user can resize them.
        /// </summary>
        public static readonly DependencyProperty AllowHorizontalSizingProperty = DependencyProperty.Register("AllowHorizontalSizing", typeof(bool), typeof(LayoutControl), new PropertyMetadata(false));
        public bool AllowHorizontalSizing { get => (bool)GetValue(AllowHorizontalSizingProperty); set => SetValue(AllowHorizontalSizingProperty, value); }
        public static readonly DependencyProperty AllowVerticalSizingProperty = DependencyProperty.Register("AllowVerticalSizing", typeof(bool), typeof(LayoutControl), new PropertyMetadata(false));
        public bool AllowVerticalSizing { get => (bool)GetValue(AllowVerticalSizingProperty); set => SetValue(AllowVerticalSizingProperty, value); }
        public dynamic AbsoluteBounds { get; set; }
        public dynamic DragScrolling { get; set; }
        public static readonly DependencyProperty ForegroundProperty = System.Windows.Documents.TextElement.ForegroundProperty.AddOwner(typeof(LayoutControl));
        public void FindElements(Predicate<DependencyObject> condition, IList<DependencyObject> elements)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
                Collect(VisualTreeHelper.GetChild(this, i));

            void Collect(DependencyObject element)
            {
                if (condition(element))
                    elements.Add(element);
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                    Collect(VisualTreeHelper.GetChild(element, i));
            }
        }
        public Style ItemSizerStyle { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.LayoutGroupView.
    public enum LayoutGroupView { Group, GroupBox }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.LayoutItem.
    public class LayoutItem : ContentControl
    {
        public dynamic LabelHorizontalAlignment { get; set; }
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(LayoutItem), new PropertyMetadata(null));
        public dynamic Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public dynamic LabelVerticalAlignment { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.LayoutItemPanel.
    public class LayoutItemPanel : Panel
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.LayoutControl.LayoutGroup.
    public class LayoutGroup : PanelBase
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(LayoutGroup), new PropertyMetadata(null));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutGroup), new PropertyMetadata(Orientation.Horizontal));
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(LayoutGroupView), typeof(LayoutGroup), new PropertyMetadata(LayoutGroupView.Group));
        public LayoutGroupView View { get => (LayoutGroupView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        protected virtual ElementSizers CreateItemSizers() => default;
        /// <summary>
        /// Never called in this stub, even when IsCollapsed changes, whereas a DevExpress
        /// collapsible group runs this as it collapses.
        /// </summary>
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
