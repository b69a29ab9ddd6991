// Stand-in for DevExpress WPF (DevExpress.Xpf.Bars), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Bars
{
    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarButtonItem.
    public class BarButtonItem : BarItem
    {
        /// <summary>
        /// Command is a plain property that this stub never executes, and ItemClick below is never
        /// raised, unlike DevExpress, where clicking the item runs its command and raises
        /// ItemClick.
        /// </summary>
        public ICommand Command { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public DataTemplateSelector ContentTemplateSelector { get; set; }
        public dynamic GlyphAlignment { get; set; }
        public dynamic GlyphSize { get; set; }
        public event ItemClickEventHandler ItemClick;
        public dynamic KeyGesture { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarButtonItemLink.
    public class BarButtonItemLink : BarItemLink
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarCheckItem.
    public class BarCheckItem : BarButtonItem
    {
        protected virtual void OnIsCheckedChanged(bool? oldValue, bool? newValue) { }
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register("GroupIndex", typeof(int), typeof(BarCheckItem), new PropertyMetadata(0));
        public int GroupIndex { get => (int)GetValue(GroupIndexProperty); set => SetValue(GroupIndexProperty, value); }
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(BarCheckItem), new PropertyMetadata(false, (d, e) => ((BarCheckItem)d).OnIsCheckedChanged((bool?)e.OldValue, (bool?)e.NewValue)));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarContainerControl.
    public class BarContainerControl : ItemsControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarEditItem.
    public class BarEditItem : BarItem
    {
        public dynamic EditSettings { get; set; }
        /// <summary>
        /// EditValueChanged is never raised, as EditValueProperty has no change callback, unlike
        /// DevExpress, which raises it when the edit value changes.
        /// </summary>
        public event RoutedEventHandler EditValueChanged;
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(BarEditItem), new PropertyMetadata(null));
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public double EditWidth { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItem.
    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(BarItem), new PropertyMetadata(new Thickness(0)));
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(BarItem), new PropertyMetadata(null));
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public dynamic BarItemDisplayMode { get; set; }
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(BarItem), new PropertyMetadata(null));
        public dynamic CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(ImageSource), typeof(BarItem), new PropertyMetadata(null));
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(object), typeof(BarItem), new PropertyMetadata(null));
        public dynamic Hint { get => GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public static readonly DependencyProperty LargeGlyphProperty = DependencyProperty.Register("LargeGlyph", typeof(ImageSource), typeof(BarItem), new PropertyMetadata(null));
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BarItem), new PropertyMetadata(null));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BarItem), new PropertyMetadata(true));
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(BarItem), new PropertyMetadata(default(Thickness)));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItemDisplayMode.
    public enum BarItemDisplayMode { Content, ContentAndGlyph, Default }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItemLinkSeparator.
    public class BarItemLinkSeparator : BarItemLinkBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItemSeparator.
    public class BarItemSeparator : BarItem
    {
        public dynamic CommandParameter { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarManager.
    public static class BarManager
    {
        public static readonly DependencyProperty ShowGlyphsInPopupMenusProperty = DependencyProperty.RegisterAttached("ShowGlyphsInPopupMenus", typeof(bool), typeof(BarManager), new PropertyMetadata(true));
        public static bool GetShowGlyphsInPopupMenus(DependencyObject d) => (bool)d.GetValue(ShowGlyphsInPopupMenusProperty);
        public static void SetShowGlyphsInPopupMenus(DependencyObject d, bool value) => d.SetValue(ShowGlyphsInPopupMenusProperty, value);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarManagerActionCollection.
    public class BarManagerActionCollection : ObservableCollection<object>
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarNameScope.
    public static class BarNameScope
    {
        /// <summary>
        /// Registered with Register and with no Get/Set accessors, so XAML cannot set
        /// BarNameScope.IsScopeOwner on an element, unlike DevExpress, where it is an attached
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsScopeOwnerProperty = DependencyProperty.Register("IsScopeOwner", typeof(bool), typeof(BarNameScope), new PropertyMetadata(false));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarSplitButtonItem.
    public class BarSplitButtonItem : BarButtonItem
    {
        public dynamic ActAsDropDown { get; set; }
        public dynamic PopupControl { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarSplitButtonItemLink.
    public class BarSplitButtonItemLink : BarItemLink
    {
        public dynamic BarItemName { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarStaticItem.
    public class BarStaticItem : BarItem
    {
        public DataTemplate ContentTemplate { get; set; }
        public bool ShowBorder { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.GlyphSize.
    public enum GlyphSize { Custom, Default, Large, Small }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.IBarItem.
    public interface IBarItem
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.InsertAction.
    public class InsertAction
    {
        public dynamic Element { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.ItemClickEventArgs.
    public class ItemClickEventArgs : EventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.PopupMenu.
    public class PopupMenu : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// ItemLinks and Items are only stored: nothing here sets the popup's Child from them, so
        /// the menu opens empty, unlike DevExpress, which shows its items.
        /// </summary>
        public List<BarItemLink> ItemLinks { get; } = new List<BarItemLink>();
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.RemoveAction.
    public class RemoveAction
    {
        public string ElementName { get; set; }
        public string ContainerName { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.ToolBarControl.
    public class ToolBarControl : ItemsControl
    {
        public static readonly DependencyProperty AllowQuickCustomizationProperty = DependencyProperty.Register("AllowQuickCustomization", typeof(bool), typeof(ToolBarControl), new PropertyMetadata(false));
        public bool AllowQuickCustomization { get => (bool)GetValue(AllowQuickCustomizationProperty); set => SetValue(AllowQuickCustomizationProperty, value); }
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(object), typeof(ToolBarControl), new PropertyMetadata(null));
        public dynamic Orientation { get => GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public static readonly DependencyProperty RotateWhenVerticalProperty = DependencyProperty.Register("RotateWhenVertical", typeof(object), typeof(ToolBarControl), new PropertyMetadata(null));
        public dynamic RotateWhenVertical { get => GetValue(RotateWhenVerticalProperty); set => SetValue(RotateWhenVerticalProperty, value); }
        public bool AllowCustomizationMenu { get; set; }
        public dynamic Bar { get; set; }
        public dynamic BarItemDisplayMode { get; set; }
        public dynamic GlyphSize { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.ToolBarControlBase.
    public static class ToolBarControlBase
    {
        /// <summary>
        /// ToolBarControl does not derive from this class here, so AllowCustomizationMenuProperty
        /// backs no property of it, unlike DevExpress, where ToolBarControl derives from
        /// ToolBarControlBase.
        /// </summary>
        public static readonly DependencyProperty AllowCustomizationMenuProperty = DependencyProperty.Register("AllowCustomizationMenu", typeof(bool), typeof(ToolBarControlBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.ToolBarStyle.
    public enum ToolBarStyle { ButtonBar, Default, SideBar }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.UpdateAction.
    public class UpdateAction
    {
        public dynamic ElementName { get; set; }
        public dynamic PropertyName { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItemLink.
    public class BarItemLink : BarItemLinkBase
    {
        public string BarItemName { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Bars.BarItemLinkBase.
    public class BarItemLinkBase : FrameworkContentElement
    {
    }
}
