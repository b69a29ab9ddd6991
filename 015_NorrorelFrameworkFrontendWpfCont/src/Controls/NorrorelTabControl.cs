/*
 * Hosts tabs that each show a view model, styling every tab container from TabStyle and choosing a
 * stretch or scroll layout from it. Closing a tab goes through the DataContext's tab manager
 * instead of removing it directly. Dragging a tab out creates a window with another instance of
 * this control bound to the popped-out view model. That instance remembers the originating tab
 * manager and listens to its tab closures while loaded. It closes its window once it is empty or
 * once its view model allows closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Caliburn.Micro;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Tab host that applies NorrorelTabStyle to its items, sends tab closes to the DataContext's tab
/// manager, and handles tabs torn out into their own windows.
/// </summary>
public class NorrorelTabControl : DXTabControl
{
    public RelayCommand CloseTabCommand { get; set; }
    public Window PoppedOutTabControlContainerWindow { get; set; }
    public IHasTabManager PoppedOutOriginatorViewModel { get; set; }

    /// <summary>
    /// Each instance takes the next value of the shared counter: the first control gets 1, the
    /// second 2, and so on.
    /// </summary>
    public int Id { get; } = gc_id++;

    public static int gc_id = 1;

    public static readonly DependencyProperty TabStyleProperty =
        DependencyProperty.Register("TabStyle", typeof(NorrorelTabStyle), typeof(NorrorelTabControl), new PropertyMetadata(null, (s, e) =>
        {
            ((NorrorelTabControl) s).TabStyleChanged();
        }));

    public static readonly DependencyProperty ContextMenuItemsProperty =
        DependencyProperty.Register("ContextMenuItems", typeof(IList), typeof(NorrorelTabControl), new PropertyMetadata());

    public static readonly DependencyProperty RemoveBlankSpaceProperty = DependencyProperty.Register(nameof(RemoveBlankSpace), typeof(bool), typeof(NorrorelTabControl), new PropertyMetadata(false, SetBorders));

    public NorrorelTabControl()
    {
        this.Padding = new Thickness(0);
        this.BorderThickness = new Thickness(0);

        // Tabs close only when the DataContext is an IHasTabManager and the item is an
        // INorrorelViewModel; anything else is ignored.
        CloseTabCommand = new RelayCommand(async o =>
        {
            var dataContextAsTabManager = this.DataContext as IHasTabManager;
            if (dataContextAsTabManager is null)
            {
                return;
            }

            if (o is INorrorelViewModel view)
            {
                await dataContextAsTabManager.TabManager.CloseTab(view);
            }
        })
        {
            Name = nameof(CloseTabCommand)
        };
        this.NewTabbedWindow += OnNewTabbedWindow;

        this.TabHiding += OnTabHiding;
        this.TabRemoving += (sender, args) => { };
        this.TabRemoved += (sender, args) => { };
        this.TabInserted += OnTabInserted;

        // Every tab's content is kept after it is first shown, so switching tabs does not rebuild
        // views.
        TabContentCacheMode = TabContentCacheMode.CacheAllTabs;
    }

    public NorrorelTabStyle TabStyle
    {
        get { return (NorrorelTabStyle)GetValue(TabStyleProperty); }
        set
        {
            SetValue(TabStyleProperty, value);
        }
    }

    public IList ContextMenuItems
    {
        get { return (IList)GetValue(ContextMenuItemsProperty); }
        set
        {
            SetValue(ContextMenuItemsProperty, value);
        }
    }

    public bool RemoveBlankSpace
    {
        get { return (bool)GetValue(RemoveBlankSpaceProperty); }
        set
        {
            SetValue(RemoveBlankSpaceProperty, value);
        }
    }

    private void TabStyleChanged()
    {
        // With no style nothing changes, and existing tabs and the current view stay as they were.
        if (TabStyle is null)
            return;

        Items.OfType<NorrorelTabItem>().ForEach(x => x.SetStyle(this.TabStyle));

        ControlBoxLeftTemplate = FirstTabIndentSpacer();

        TabControlViewBase view = null;

        // Fixed-width or draggable tabs get a stretch view sized from the style. Only
        // variable-width tabs that cannot be dragged get a scroll view.
        if (TabStyle.IsTabVariableWidth == false || TabStyle.IsTabDraggable)
        {
            view = new TabControlStretchView()
            {
                TabNormalSize = TabStyle.TabItemWidth,
                SelectedTabMinSize = TabStyle.SelectedTabMinWidth
            };

            // Draggable tabs allow full drag and drop, which includes tearing a tab out into a new
            // window. Otherwise AllowMove chooses between reordering only and no dragging.
            if (TabStyle.IsTabDraggable)
                ((TabControlStretchView) view).DragDropMode = TabControlDragDropMode.Full;
            else
                ((TabControlStretchView) view).DragDropMode = TabStyle.AllowMove ? TabControlDragDropMode.ReorderOnly : TabControlDragDropMode.None;
        }
        else
        {
            view = new TabControlScrollView();
        }

        view.HeaderLocation = HeaderLocation.Top;
        view.HideButtonShowMode = TabStyle.AllowClose ? HideButtonShowMode.InAllTabs : HideButtonShowMode.NoWhere;
        View = view;

        if (!TabStyle.AllowBoundingBox)
        {
            // The template has no content, so no bounding box is drawn behind the tabs.
            BackgroundTemplate = new DataTemplate(GetType());
        }
    }

    private void OnNewTabbedWindow(object sender, TabControlNewTabbedWindowEventArgs e)
    {
        // A tab torn from an already popped-out control keeps pointing at the first tab manager,
        // not at the popped-out container.
        var originatorViewModel = PoppedOutOriginatorViewModel ?? DataContext as IHasTabManager;

        // The dragged item must be an INorrorelViewModel that also implements ICanPopOut;
        // otherwise the cast throws.
        var poppedOutWindowViewModel = ((ICanPopOut)((INorrorelViewModel)e.SourceData)).PopOut();

        e.NewWindow.DataContext = poppedOutWindowViewModel;
        var newTabControl = (NorrorelTabControl)e.NewTabControl;

        newTabControl.DataContext = poppedOutWindowViewModel;
        newTabControl.SetBinding(ItemsSourceProperty, new Binding("Items"));
        newTabControl.SetBinding(SelectedItemProperty, new Binding("ActiveItem"));

        // Copying TabStyle runs TabStyleChanged on the new control, so it gets the same view, drag
        // mode and tab styling.
        newTabControl.TabStyle = this.TabStyle;
        newTabControl.PoppedOutOriginatorViewModel = originatorViewModel;

        newTabControl.PoppedOutTabControlContainerWindow = e.NewWindow;
        newTabControl.PoppedOutTabControlContainerWindow.Title = e.SourceWindow.Title;
        newTabControl.PoppedOutTabControlContainerWindow.Icon = e.SourceWindow.Icon;
        // The handler belongs to the new control, so closing the new window asks that control's
        // own DataContext whether it may close.
        newTabControl.PoppedOutTabControlContainerWindow.Closing += newTabControl.OnPoppedOutTabControlContainerWindowClosing;


        poppedOutWindowViewModel.ActivateAsync();

        if (e.NewWindow.Content is FrameworkElement fe)
        {
            // The window content's zoom follows the popped-out view model's Zoomer.ZoomFactor.
            fe.SetBinding(Zoom.ZoomFactorProperty, new Binding("Zoomer.ZoomFactor"));
        }
    }

    private void OnTabManagerTabClosed(object sender, TabClosedEventArgs e)
    {
        // This is raised by the originator's tab manager while this control is loaded, so a
        // popped-out window can close once its last tab is gone.
        ClosePoppedOutContainerIfNecessary();
    }

    private void OnTabInserted(object sender, TabControlTabInsertedEventArgs e)
    {
        // Pop state is synced only when tabs can be dragged between controls.
        if (TabStyle?.IsTabDraggable != true)
            return;

        // Items are assumed to be INorrorelViewModel. The pop-in or pop-out state follows
        // whichever control the tab ended up in.
        var view = (INorrorelViewModel)e.Item;
        var isPoppedOutTabControl = PoppedOutTabControlContainerWindow is not null;

        if (isPoppedOutTabControl == false && view.IsPoppedOut)
        {
            view.PopIn();
        }
        else if (isPoppedOutTabControl && view.IsPoppedOut == false)
        {
            view.PopOut();
        }
    }

    private void OnTabHiding(object sender, TabControlTabHidingEventArgs e)
    {
        // The control's own hiding is cancelled so the tab manager decides whether and how the tab
        // goes away.
        e.Cancel = true;
        CloseTabCommand?.Execute(e.Item);
        ClosePoppedOutContainerIfNecessary();
    }

    private void ClosePoppedOutContainerIfNecessary()
    {
        if (PoppedOutTabControlContainerWindow is null)
            return;

        // The window closes only when the DataContext is a one-active Caliburn conductor and no
        // tabs remain.
        if (DataContext is Conductor<IScreen>.Collection.OneActive && Items.Count == 0)
        {
            // Unhooking first stops the closing handler from cancelling this close and asking the
            // view model again.
            PoppedOutTabControlContainerWindow.Closing -= OnPoppedOutTabControlContainerWindowClosing;
            PoppedOutTabControlContainerWindow.Close();
        }
    }


    private void OnPoppedOutTabControlContainerWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The first close is always cancelled. The view model's async Close then decides, and only
        // a true result closes the window.
        e.Cancel = true;
        // This throws if the DataContext does not implement IPoppedOutContainerViewModel.
        var viewModel = (IPoppedOutContainerViewModel)DataContext;

        Execute.OnUIThreadAsync(async () =>
        {
            var allow = await viewModel.Close();
            if (allow)
            {
                // Without removing the handler first, this Close would raise Closing again and be
                // cancelled once more.
                PoppedOutTabControlContainerWindow.Closing -= OnPoppedOutTabControlContainerWindowClosing;
                PoppedOutTabControlContainerWindow.Close();
            }
        });
    }

    /// <summary>
    /// Each tab container binds to its own view model, which WPF sets as the container's
    /// DataContext. It picks up validation state, pin state, caption token, image and visibility.
    /// </summary>
    protected override DXTabItem CreateContainer()
    {
        var item = new NorrorelTabItem();

        item.SetBinding(NorrorelTabItem.HasValidationErrorProperty, new Binding("HasTabValidationErrors"));
        item.SetBinding(NorrorelTabItem.IsPinnedProperty, new Binding(nameof(INorrorelViewModel.IsPinned)));
        item.SetBinding(NorrorelTabItem.TranslateTokenProperty, new Binding(nameof(IHasDisplayToken.DisplayToken)));
        item.SetBinding(NorrorelTabItem.ImageProperty, new Binding(nameof(INorrorelViewModel.Image)) { Mode = BindingMode.OneWay });
        item.SetBinding(VisibilityProperty, new Binding(nameof(INorrorelViewModel.IsVisible)) { Converter = new BooleanToVisibilityConverter() });

        item.SetStyle(TabStyle);

        return item;
    }

    /// <summary>
    /// Builds an empty TextBlock as wide as FirstTabIndentWidth for the left control box, which
    /// pushes the first tab right by that amount. Sealing makes the template unchangeable.
    /// </summary>
    private DataTemplate FirstTabIndentSpacer()
    {
        var template = new DataTemplate();
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetValue(WidthProperty, TabStyle.FirstTabIndentWidth);
        template.VisualTree = text;
        template.Seal();
        return template;
    }

    private static void SetBorders(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        NorrorelTabControl control = (NorrorelTabControl) d;

        // A padding of -1 on each side pulls the content one unit outward.
        if (control.RemoveBlankSpace)
        {
            control.Padding = new Thickness(-1);
        }
    }

    #region ~OnLoaded / OnUnloaded~

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        // Only popped-out controls have an originator, and this subscription is removed again in
        // OnUnloaded.
        if (PoppedOutOriginatorViewModel != null)
            PoppedOutOriginatorViewModel.TabManager.TabClosed += OnTabManagerTabClosed;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Tabs already present at initialization are styled again if TabStyle is already set.
        if (TabStyle != null)
        {
            Items.OfType<NorrorelTabItem>().ForEach(x => x.SetStyle(TabStyle));
        }
    }

    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        base.OnUnloaded(sender, e);
        if (PoppedOutOriginatorViewModel != null)
            PoppedOutOriginatorViewModel.TabManager.TabClosed -= OnTabManagerTabClosed;
    }

    #endregion
}
