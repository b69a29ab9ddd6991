// Stand-in for DevExpress WPF (DevExpress.Xpf.Ribbon), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Ribbon
{
    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.ApplicationMenu.
    public class ApplicationMenu : PopupMenu
    {
        public dynamic GlyphSize { get; set; }
        public dynamic RightPane { get; set; }
        public double RightPaneWidth { get; set; }
        public bool ShowRightPane { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.DXRibbonWindow.
    public class DXRibbonWindow : Window
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonControl.
    public class RibbonControl : Control
    {
        public dynamic ApplicationButtonLargeIcon { get; set; }
        public string ApplicationButtonText { get; set; }
        public dynamic ApplicationMenu { get; set; }
        public ObservableCollection<RibbonPageCategoryBase> Categories { get; } = new ObservableCollection<RibbonPageCategoryBase> { new RibbonDefaultPageCategory() };
        public dynamic CreateCategory(params object[] args) => null;
        public bool IsMerged { get; set; }
        public RibbonStyle RibbonStyle { get; set; }
        public static readonly DependencyProperty SelectedPageNameProperty = DependencyProperty.Register("SelectedPageName", typeof(object), typeof(RibbonControl), new PropertyMetadata(null));
        public dynamic SelectedPageName { get => GetValue(SelectedPageNameProperty); set => SetValue(SelectedPageNameProperty, value); }
        public dynamic ToolbarItemLinks { get; set; }
        /// <summary>
        /// Only the flag is cleared here. The DevExpress ribbon's UnMerge also takes the merged
        /// child ribbon's pages and items back out, so in this stub any merged content stays in
        /// place.
        /// </summary>
        public void UnMerge() { IsMerged = false; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonDefaultPageCategory.
    public class RibbonDefaultPageCategory : RibbonPageCategoryBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonPage.
    public class RibbonPage : FrameworkContentElement
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(RibbonPage), new PropertyMetadata(null));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public ObservableCollection<RibbonPageGroup> Groups { get; } = new ObservableCollection<RibbonPageGroup>();
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonPageCategory.
    public class RibbonPageCategory : RibbonPageCategoryBase
    {
        public dynamic Color { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonPageCategoryBase.
    public class RibbonPageCategoryBase : FrameworkContentElement
    {
        public ObservableCollection<RibbonPage> Pages { get; } = new ObservableCollection<RibbonPage>();
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(RibbonPageCategoryBase), new PropertyMetadata(null));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonPageGroup.
    public class RibbonPageGroup : FrameworkContentElement
    {
        public bool ShowCaptionButton { get; set; }
        public bool AllowCollapse { get; set; }
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(RibbonPageGroup), new PropertyMetadata(null));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    // Stand-in for DevExpress DevExpress.Xpf.Ribbon.RibbonStyle.
    public enum RibbonStyle { Office2010 }
}
