// Stand-in for DevExpress WPF (DevExpress.Xpf.Core), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Core
{
    // Stand-in for DevExpress DevExpress.Xpf.Core.ApplicationThemeHelper.
    public static class ApplicationThemeHelper
    {
        /// <summary>
        /// Setting ApplicationThemeName changes no theme here, unlike DevExpress, which applies the
        /// named theme to the application's windows.
        /// </summary>
        public static string ApplicationThemeName { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.BoolInverseConverter.
    public class BoolInverseConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is bool b ? !b : value;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is bool b ? !b : value;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.BoolToVisibilityInverseConverter.
    public class BoolToVisibilityInverseConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is true ? Visibility.Collapsed : Visibility.Visible;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is Visibility v && v != Visibility.Visible;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.ControlControllerBase.
    public class ControlControllerBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DXMessageBox.
    public static class DXMessageBox
    {
        /// <summary>Shown as the system message box; the floating mode has no counterpart there.</summary>
        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, FloatingMode floatingMode) =>
            owner != null && Window.GetWindow(owner) is { } window
                ? MessageBox.Show(window, messageBoxText, caption, button, icon, defaultResult, options)
                : MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DXMouseEventArgs.
    public class DXMouseEventArgs : EventArgs
    {
        public Point GetPosition(IInputElement relativeTo) => Mouse.GetPosition(relativeTo);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DXTabControl.
    public class DXTabControl : TabControl
    {
        protected virtual DXTabItem CreateContainer() => default;
        protected virtual void OnLoaded(object sender, RoutedEventArgs e) { }
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e) { }
        public DataTemplate BackgroundTemplate { get; set; }
        public DataTemplate ControlBoxLeftTemplate { get; set; }
        /// <summary>
        /// None of these tab events is raised in this stub, so their handlers never run, unlike
        /// DevExpress, which raises them as tabs are inserted, hidden, removed or dragged out into
        /// new windows.
        /// </summary>
        public event EventHandler<TabControlNewTabbedWindowEventArgs> NewTabbedWindow;
        public dynamic TabContentCacheMode { get; set; }
        public event EventHandler<TabControlTabHidingEventArgs> TabHiding;
        public event EventHandler<TabControlTabInsertedEventArgs> TabInserted;
        public event EventHandler TabRemoved;
        public event EventHandler TabRemoving;
        /// <summary>
        /// View is stored only: it changes neither how the tab headers are laid out nor how they
        /// are pinned, unlike DevExpress, where the view sets both.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(TabControlViewBase), typeof(DXTabControl), new PropertyMetadata(null));
        public TabControlViewBase View { get => (TabControlViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DXTabItem.
    public class DXTabItem : TabItem
    {
        /// <summary>
        /// These background templates are stored only, and the standard TabItem template draws none
        /// of them, unlike DevExpress, which draws the tab's background with the template for its
        /// state.
        /// </summary>
        public DataTemplate FocusedBackgroundTemplate { get; set; }
        public DataTemplate HoverBackgroundTemplate { get; set; }
        public DataTemplate NormalBackgroundTemplate { get; set; }
        public DataTemplate SelectedBackgroundTemplate { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DependencyPropertyHelper2.
    public static class DependencyPropertyHelper2
    {
        public static bool IsMetadataOverriden(DependencyProperty property, Type forType) => forType.BaseType != null && property.GetMetadata(forType) != property.GetMetadata(forType.BaseType);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.DropDownButton.
    public class DropDownButton : SimpleButton
    {
        public dynamic ArrowGlyph { get; set; }
        public dynamic ArrowPadding { get; set; }
        public bool PopupAutoWidth { get; set; }
        /// <summary>
        /// Nothing here opens PopupContent when the button is clicked, unlike DevExpress, whose
        /// DropDownButton shows it in a drop-down.
        /// </summary>
        public dynamic PopupContent { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.FloatingMode.
    public enum FloatingMode { Popup, Window }

    // Stand-in for DevExpress DevExpress.Xpf.Core.HeaderLocation.
    public enum HeaderLocation { Top }

    // Stand-in for DevExpress DevExpress.Xpf.Core.HideButtonShowMode.
    public enum HideButtonShowMode { InAllTabs, NoWhere }

    // Stand-in for DevExpress DevExpress.Xpf.Core.IDragElement.
    public interface IDragElement
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.IndependentMouseEventArgs.
    public class IndependentMouseEventArgs : EventArgs
    {
        public dynamic RoutedEvent { get; set; }
        public dynamic Source { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.PanelBase.
    public class PanelBase : Panel
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.PopupBorderControl.
    public class PopupBorderControl : ContentControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Side.
    public enum Side { Bottom, None, Right }

    // Stand-in for DevExpress DevExpress.Xpf.Core.SimpleButton.
    public class SimpleButton : Button
    {
        public dynamic AddFieldControl(params object[] args) => null;
        public dynamic CheckEdit_EditValueChanged { get; set; }
        /// <summary>
        /// This Click and the Command below hide Button's own members and are never raised or
        /// executed here, so handlers and commands set through them do not run, unlike DevExpress,
        /// where clicking the button does both.
        /// </summary>
        public event EventHandler Click;
        public ICommand Command { get; set; }
        public dynamic GlyphAlignment { get; set; }
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(ImageSource), typeof(SimpleButton), new PropertyMetadata(null));
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabBackgroundMode.
    public enum TabBackgroundMode { Normal }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabBorder.
    public static class TabBorder
    {
        public static readonly DependencyProperty BackgroundModeProperty = DependencyProperty.Register("BackgroundMode", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBackgroundProperty = DependencyProperty.Register("BorderBackground", typeof(Brush), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderCornerRadiusProperty = DependencyProperty.Register("BorderCornerRadius", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderMarginProperty = DependencyProperty.Register("BorderMargin", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderModeProperty = DependencyProperty.Register("BorderMode", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty HoldBorderMarginProperty = DependencyProperty.Register("HoldBorderMargin", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
        public static readonly DependencyProperty HoldBorderThicknessProperty = DependencyProperty.Register("HoldBorderThickness", typeof(object), typeof(TabBorder), new PropertyMetadata(null));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabBorderMode.
    public enum TabBorderMode { Around }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabContentCacheMode.
    public enum TabContentCacheMode { CacheAllTabs }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlDragDropMode.
    public enum TabControlDragDropMode { Full, None, ReorderOnly }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlNewTabbedWindowEventArgs.
    public class TabControlNewTabbedWindowEventArgs : EventArgs
    {
        public dynamic NewTabControl { get; set; }
        public dynamic NewWindow { get; set; }
        public dynamic SourceData { get; set; }
        public dynamic SourceWindow { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlScrollView.
    public class TabControlScrollView : TabControlViewBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlStretchView.
    public class TabControlStretchView : TabControlViewBase
    {
        public dynamic TabNormalSize { get; set; }
        public dynamic SelectedTabMinSize { get; set; }
        public dynamic DragDropMode { get; set; }
        public static readonly DependencyProperty PinModeProperty = DependencyProperty.RegisterAttached("PinMode", typeof(TabPinMode), typeof(TabControlStretchView), new PropertyMetadata(TabPinMode.None));
        public static TabPinMode GetPinMode(DependencyObject d) => (TabPinMode)d.GetValue(PinModeProperty);
        public static void SetPinMode(DependencyObject d, TabPinMode value) => d.SetValue(PinModeProperty, value);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlTabHidingEventArgs.
    public class TabControlTabHidingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public dynamic Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlTabInsertedEventArgs.
    public class TabControlTabInsertedEventArgs : EventArgs
    {
        public dynamic Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabControlViewBase.
    public class TabControlViewBase : DependencyObject
    {
        public dynamic HeaderLocation { get; set; }
        public dynamic HideButtonShowMode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.TabPinMode.
    public enum TabPinMode { Left, None }

    // Stand-in for DevExpress DevExpress.Xpf.Core.ThemeManager.
    public static class ThemeManager
    {
        /// <summary>
        /// Registered with Register and with no Get/Set accessors, so XAML cannot set
        /// ThemeManager.ThemeName on an element and no theme is applied, unlike DevExpress, where
        /// it is an attached property that themes the element's tree.
        /// </summary>
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.Register("ThemeName", typeof(object), typeof(ThemeManager), new PropertyMetadata(null));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.ThemedWindow: a window that shows the items of its
    // DialogButtonsSource as a row of dialog buttons below its content. Each item is shown through the
    // data template for its type (the view that binds the source declares it); a button runs its own
    // command, and closing the window is left to that command, as the dialog wrappers' commands do.
    public class ThemedWindow : Window
    {
        public static readonly DependencyProperty DialogButtonsSourceProperty =
            DependencyProperty.Register(nameof(DialogButtonsSource), typeof(System.Collections.IEnumerable), typeof(ThemedWindow),
                new PropertyMetadata(null, OnDialogButtonsSourceChanged));

        public System.Collections.IEnumerable DialogButtonsSource
        {
            get => (System.Collections.IEnumerable)GetValue(DialogButtonsSourceProperty);
            set => SetValue(DialogButtonsSourceProperty, value);
        }

        public dynamic DialogButtonResult { get; set; }
        public dynamic GetChild(params object[] args) => null;
        public dynamic InitializeComponent(params object[] args) => null;
        /// <summary>
        /// TitleAlignment is stored only: the window keeps the system title bar, unlike DevExpress,
        /// whose ThemedWindow draws its own header and aligns the title in it.
        /// </summary>
        public dynamic TitleAlignment { get; set; }

        private static void OnDialogButtonsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The window's content is shown above the button row once it has buttons to show.
            if (e.NewValue != null && d is ThemedWindow window && window.Template != WithDialogButtonsTemplate)
                window.Template = WithDialogButtonsTemplate;
        }

        private static ControlTemplate _withDialogButtonsTemplate;

        private static ControlTemplate WithDialogButtonsTemplate => _withDialogButtonsTemplate ??= CreateWithDialogButtonsTemplate();

        private static ControlTemplate CreateWithDialogButtonsTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var adornerDecorator = new FrameworkElementFactory(typeof(System.Windows.Documents.AdornerDecorator));
            var dockPanel = new FrameworkElementFactory(typeof(DockPanel));

            var buttons = new FrameworkElementFactory(typeof(ThemedWindowDialogButtonsControl));
            buttons.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Bottom);
            buttons.SetValue(ItemsControl.ItemsSourceProperty, new TemplateBindingExtension(DialogButtonsSourceProperty));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));

            dockPanel.AppendChild(buttons);
            dockPanel.AppendChild(content);
            adornerDecorator.AppendChild(dockPanel);
            border.AppendChild(adornerDecorator);

            var template = new ControlTemplate(typeof(Window)) { VisualTree = border };
            template.Seal();
            return template;
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.ThemedWindowDialogButtonsControl: the right-aligned row
    // that shows a window's dialog buttons.
    public class ThemedWindowDialogButtonsControl : ItemsControl
    {
        private static readonly ItemsPanelTemplate HorizontalPanel =
            new ItemsPanelTemplate(CreateHorizontalStackPanel());

        public ThemedWindowDialogButtonsControl()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            Margin = new Thickness(8);
            Focusable = false;
            ItemsPanel = HorizontalPanel;
        }

        private static FrameworkElementFactory CreateHorizontalStackPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return panel;
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.WinUIDialogWindow: a plain window (its dialog result is
    // the window's own, so ShowDialog returns what the closing code set).
    public class WinUIDialogWindow : Window
    {
        public WinUIDialogWindow() { }
        public WinUIDialogWindow(string title) { Title = title; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.WindowTitleAlignment.
    public enum WindowTitleAlignment { Center }

}
