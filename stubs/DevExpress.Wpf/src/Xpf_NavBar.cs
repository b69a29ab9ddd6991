// Stand-in for DevExpress WPF (DevExpress.Xpf.NavBar), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.NavBar
{
    // Stand-in for DevExpress DevExpress.Xpf.NavBar.DisplayMode.
    public enum DisplayMode { Default }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.DisplaySource.
    public enum DisplaySource { Content, Items }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.ExplorerBarView.
    public class ExplorerBarView
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.NavBarControl.
    public class NavBarControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(NavBarControl), new PropertyMetadata(null));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// Never called here, because setting SelectedGroup only stores the value, whereas
        /// DevExpress runs this when the selected group changes.
        /// </summary>
        protected virtual void OnSelectedGroupChanged(object oldValue) { }
        public dynamic Compact { get; set; }
        public ObservableCollection<NavBarGroup> Groups { get; } = new ObservableCollection<NavBarGroup>();
        public dynamic SelectedGroup { get; set; }
        public dynamic View { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.NavBarGroup.
    public class NavBarGroup : FrameworkContentElement, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(NavBarGroup), new PropertyMetadata(null));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public static readonly DependencyProperty SelectedItemIndexProperty = DependencyProperty.Register("SelectedItemIndex", typeof(int), typeof(NavBarGroup), new PropertyMetadata(0));
        public int SelectedItemIndex { get => (int)GetValue(SelectedItemIndexProperty); set => SetValue(SelectedItemIndexProperty, value); }
        public dynamic DisplaySource { get; set; }
        public dynamic GroupScrollMode { get; set; }
        public dynamic ImageSource { get; set; }
        public dynamic ImageSourceInNavPaneMenu { get; set; }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(NavBarGroup), new PropertyMetadata(null));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.NavBarItem.
    public class NavBarItem : FrameworkContentElement
    {
        /// <summary>
        /// Only stored, since nothing in this stub clicks the item, whereas a DevExpress nav bar
        /// item runs its Command when clicked.
        /// </summary>
        public ICommand Command { get; set; }
        public dynamic DisplayMode { get; set; }
        public dynamic ImageSource { get; set; }
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(NavBarItem), new PropertyMetadata(null));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(NavBarItem), new PropertyMetadata(true));
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.NavigationPaneView.
    public class NavigationPaneView
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.NavBar.ScrollMode.
    public enum ScrollMode { None, ScrollBar }
}
