/*
 * Extends the WPF ListView so that a single left click on an item, or Enter, hands SelectedItem to
 * GridContext.SelectedItemChanged. After that the list is deselected, scrolled to its first item,
 * and keyboard focus moves to the first child of the parent NorrorelGrid. While that call is
 * awaited, the mouseOrEnterClicked flag stops OnItemsChanged and the search-box callback from
 * reselecting or clearing items. The constructor installs a style that replaces the whole template
 * with a NorrorelListViewEmptyStatesControl while the list has no items and ShowEmptyState is
 * true. Rows are generated from FieldInfos, with one formatted NorrorelListViewItem per shown
 * field inside a WrapPanel.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.ListView.EmptyStates;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.ListView;

/// <summary>
/// Represents a custom ListView that uses ListViewEmptyState and ListViewItem to provide custom rendering for empty items and list view items.
/// </summary>
public class NorrorelListView : System.Windows.Controls.ListView
{
    /// <summary>
    /// True only while OnMouseUp or OnKeyDown awaits GridContext.SelectedItemChanged; item and
    /// search-box changes raised in that window are treated as part of the hand-off.
    /// </summary>
    private bool mouseOrEnterClicked;

    /// <summary>
    /// The change callback converts the enum to a brush and writes BorderBrush; WPF does not call
    /// it for the default MainSeparator, so the border only follows this property once a value is
    /// set.
    /// </summary>
    public static readonly DependencyProperty BorderBrushTypeProperty =
        DependencyProperty.Register(nameof(BorderBrushType), typeof(NorrorelBorderBrushType), typeof(NorrorelListView),
            new PropertyMetadata(NorrorelBorderBrushType.MainSeparator, (d, e) => ((NorrorelListView)d).BorderBrush = NorrorelSeparator.ToBrush((NorrorelBorderBrushType)e.NewValue)));

    /// <summary>
    /// The brush of the list's border, as one of the separator brushes.
    /// </summary>
    public NorrorelBorderBrushType BorderBrushType
    {
        get => (NorrorelBorderBrushType)GetValue(BorderBrushTypeProperty);
        set => SetValue(BorderBrushTypeProperty, value);
    }

    /// <summary>
    /// DependencyProperty for controlling the visibility of the empty state content.
    /// </summary>
    public static readonly DependencyProperty ShowEmptyStateProperty =
        DependencyProperty.Register(
            "ShowEmptyState",
            typeof(bool),
            typeof(NorrorelListView),
            new PropertyMetadata(true));

    /// <summary>
    /// Gets or sets a value indicating whether the empty state content is displayed when the list is empty.
    /// </summary>
    public bool ShowEmptyState
    {
        get => (bool)GetValue(ShowEmptyStateProperty);
        set => SetValue(ShowEmptyStateProperty, value);
    }

    /// <summary>
    /// The list itself never reads this; the empty-state template binds to it with this list as
    /// source, so the manager set here reaches the NorrorelListViewEmptyStatesControl shown for an
    /// empty list.
    /// </summary>
    public static readonly DependencyProperty EmptyStatesManagerProperty =
        DependencyProperty.Register(
            "EmptyStatesManager",
            typeof(IManageListViewEmptyStates),
            typeof(NorrorelListView),
            new PropertyMetadata(null)
        );

    public IManageListViewEmptyStates EmptyStatesManager
    {
        get => (IManageListViewEmptyStates)GetValue(EmptyStatesManagerProperty);
        set => SetValue(EmptyStatesManagerProperty, value);
    }

    public static readonly DependencyProperty GridContextProperty =
       DependencyProperty.Register(
           "GridContext",
           typeof(INorrorelGridContext),
           typeof(NorrorelListView),
           new PropertyMetadata(null, null));

    /// <summary>
    /// DependencyProperty for GridContext.
    /// Used to hold context for Control in grid
    /// </summary>
    public INorrorelGridContext GridContext
    {
        get => (INorrorelGridContext)GetValue(GridContextProperty);
        set => SetValue(GridContextProperty, value);
    }

    /// <summary>
    /// DependencyProperty for FieldInfos.
    /// </summary>
    public static readonly DependencyProperty FieldInfosProperty =
              DependencyProperty.Register(
                  "FieldInfos",
                  typeof(MetaModelBindingPathFieldInfos),
                  typeof(NorrorelListView),
                  new PropertyMetadata(null, OnFieldInfosChanged));

    /// <summary>
    /// Field Informations needed for use template
    ///  When set, the item template is created.
    /// </summary>
    public MetaModelBindingPathFieldInfos FieldInfos
    {
        get => (MetaModelBindingPathFieldInfos)GetValue(FieldInfosProperty);
        set => SetValue(FieldInfosProperty, value);
    }

    /// <summary>
    /// Rebuilds and replaces ItemTemplate on every FieldInfos change, reading WithCustomImage at
    /// that moment; WithCustomImage has no callback, so it must be set before FieldInfos to take
    /// effect.
    /// </summary>
    private static void OnFieldInfosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var listview = (NorrorelListView)d;

        listview.ItemTemplate = listview.CreateNorrorelListviewTemplate(listview.FieldInfos);
    }

    /// <summary>
    /// DependencyProperty for SelectedItemFromSearchBox.
    /// </summary>
    public static readonly DependencyProperty SelectedItemFromSearchBoxProperty =
    DependencyProperty.Register(
        "SelectedItemFromSearchBox",
        typeof(object),
        typeof(NorrorelListView),
        new PropertyMetadata(
            null, OnSelectedItemFromSearchBoxChanged));

    /// <summary>
    /// Gets or sets the selected item from the search box.
    /// </summary>
    public object SelectedItemFromSearchBox
    {
        get => GetValue(SelectedItemFromSearchBoxProperty);
        set => SetValue(SelectedItemFromSearchBoxProperty, value);
    }

    /// <summary>
    /// A null from the search box clears the list selection unless a hand-off is running; in every
    /// case the list then scrolls to whatever SelectedItem is at that point.
    /// </summary>
    private static void OnSelectedItemFromSearchBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is null && !((NorrorelListView)d).mouseOrEnterClicked)
        {
            ((NorrorelListView)d).SelectedItem = null;
        }
        ((NorrorelListView)d).ScrollIntoView(((NorrorelListView)d).SelectedItem);
    }

    public static readonly DependencyProperty WithCustomImageProperty =
    DependencyProperty.Register(
        "WithCustomImage",
        typeof(bool),
        typeof(NorrorelListView),
        new PropertyMetadata(false, null));

    /// <summary>
    /// Dependency Property WithCustomImage
    ///  When set, the ImageControl is added to the Grid Template.
    /// </summary>
    public bool WithCustomImage
    {
        get => (bool)GetValue(WithCustomImageProperty);
        set => SetValue(WithCustomImageProperty, value);
    }

    /// <summary>
    /// Holds RemovedItems from the last selection change that removed items without adding any;
    /// OnSelectionChanged reads it back when nothing is selected.
    /// </summary>
    public IList? _lastSelection;

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelListView"/> class.
    /// </summary>
    public NorrorelListView()
    {
        SelectionChanged += OnSelectionChanged;

        // The style is built in code so its trigger can bind to this instance; assigning another
        // Style later replaces it and drops the empty-state switch.
        Style style = new Style(typeof(NorrorelListView));

        ControlTemplate controlTemplateNoData = new ControlTemplate(typeof(NorrorelListView));

        // The empty-state control is the template's only element, so an empty list shows no items
        // host or scroll viewer, just this control bound to the list's EmptyStatesManager.
        FrameworkElementFactory dataTemplateNoDataResultsControl = new FrameworkElementFactory(typeof(NorrorelListViewEmptyStatesControl));
        dataTemplateNoDataResultsControl.SetBinding(NorrorelListViewEmptyStatesControl.EmptyStatesManagerProperty, new Binding("EmptyStatesManager")
        {
            Source = this,
        });
        controlTemplateNoData.VisualTree = dataTemplateNoDataResultsControl;

        // Both conditions must hold: with Items.Count 0 and ShowEmptyState true the template
        // switches; adding one item or setting ShowEmptyState false restores the default ListView
        // template.
        var mdt = new MultiDataTrigger();
        mdt.Conditions.Add(new Condition() { Binding = new Binding("Items.Count") { Source = this }, Value = 0 });
        mdt.Conditions.Add(new Condition() { Binding = new Binding("ShowEmptyState") { Source = this }, Value = true });
        mdt.Setters.Add(new Setter(Control.TemplateProperty, controlTemplateNoData));
        style.Triggers.Add(mdt);
        Style = style;

        // Set as a local value, so the horizontal scrollbar stays visible even when the content
        // fits.
        SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
    }

    /// <summary>
    /// A change that only removes items, such as a deselect, stores e.RemovedItems; if SelectedItem
    /// is null afterwards, the stored list is assigned to SelectedItem.
    /// </summary>
    protected void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.RemovedItems is not null)
        {
            if (e.AddedItems is null || e.AddedItems.Count == 0)
                _lastSelection = e.RemovedItems;
        }

        if (this.SelectedItem is null)
            this.SelectedItem = _lastSelection;
    }

    /// <summary>
    /// The base implementation is called first.
    /// </summary>
    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        // Runs after the base update so Items.Count and Items[0] reflect the new contents.
        base.OnItemsChanged(e);
        // Outside a hand-off, a refresh with items selects the first item only when the search box
        // has a selection. For example, three results with SelectedItemFromSearchBox set selects
        // Items[0], while with it null the selection is cleared; the list then scrolls to
        // SelectedItem.
        if (Items.Count > 0 && !mouseOrEnterClicked)
        {
            SelectedItem = SelectedItemFromSearchBox is null ? null : Items[0];
            ScrollIntoView(SelectedItem);
        }
        // During a hand-off the list is deselected and scrolled to the top, if any item is left.
        if (mouseOrEnterClicked)
        {
            UnselectAll();
            if (Items.Count > 0)
                ScrollIntoView(Items[0]);
        }
    }

    /// <summary>
    /// Focuses the container of item 0 only if it has already been generated; otherwise, such as
    /// before layout, nothing happens.
    /// </summary>
    public void FocusFirstItem()
    {
        if (ItemContainerGenerator.ContainerFromIndex(0) is ListViewItem)
        {
            (ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem).Focus();
        }
    }

    /// <summary>
    /// Requires a Parent that is a NorrorelGrid with at least one child. Scrolls only when items exist.
    /// Keyboard focus goes to that grid's first child.
    /// </summary>
    public void EntityAddedByMouseOrKeyboard()
    {
        UnselectAll();
        if (Items.Count > 0)
            ScrollIntoView(Items[0]);
        Keyboard.Focus(((NorrorelGrid)Parent).Children[0]);
    }

    /// <summary>
    /// A double click only clears an existing selection; the base handler is not called.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
        if (SelectedItem is not null)
        {
            UnselectAll();
        }
    }

    protected override async void OnMouseUp(MouseButtonEventArgs e)
    {
        // Reacts only to the release of a single left click; double clicks, other buttons and
        // presses go straight to the base handler.
        if (e is not null &&
            e.ChangedButton == MouseButton.Left &&
            e.ClickCount == 1 &&
            e.LeftButton == MouseButtonState.Released)
        {
            var position = e.GetPosition(this);

            // Hit-testing finds the ListViewItem under the pointer, so a click on empty space or
            // the scrollbar triggers no hand-off.
            var item = GetItemAt(this, position);
            if (item is not null)
            {
                // The flag brackets the awaited call so list refreshes caused by the grid context
                // keep their items unselected; it is reset before EntityAddedByMouseOrKeyboard
                // runs.
                mouseOrEnterClicked = true;
                await GridContext.SelectedItemChanged(SelectedItem);
                mouseOrEnterClicked = false;
                EntityAddedByMouseOrKeyboard();
            }
        }

        // Because the method is async void, when an item was hit this base call runs only after
        // the awaited call completes.
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Enter hands over SelectedItem as a click does, without checking that an item is selected;
    /// other keys go straight to the base handler.
    /// </summary>
    protected override async void OnKeyDown(KeyEventArgs e)
    {
        if (e is not null && e.Key == Key.Enter)
        {
            mouseOrEnterClicked = true;
            await GridContext.SelectedItemChanged(SelectedItem);
            mouseOrEnterClicked = false;
            EntityAddedByMouseOrKeyboard();
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Walks up the visual tree from the element hit at the given point, in list coordinates, to
    /// the nearest ListViewItem; returns null when nothing is hit or no ancestor is an item
    /// container.
    /// </summary>
    public static ListViewItem GetItemAt(NorrorelListView listView, Point clientRelativePosition)
    {
        var hit = VisualTreeHelper.HitTest(listView, clientRelativePosition);
        DependencyObject obj = hit?.VisualHit;
        while (obj is not null)
        {
            if (obj is ListViewItem)
            {
                break;
            }
            obj = VisualTreeHelper.GetParent(obj);
        }
        return obj as ListViewItem;
    }

    /// <summary>
    /// Builds one row template: a WrapPanel named PART_Editor with a tooltip bound to
    /// ListViewDisplayValue, an optional 16-pixel image bound to Image, then one
    /// NorrorelListViewItem per shown field in the enumeration order of fieldInfos. A null
    /// fieldInfos yields a panel holding at most the image.
    /// </summary>
    public DataTemplate CreateNorrorelListviewTemplate(MetaModelBindingPathFieldInfos fieldInfos)
    {
        var dataTemplate = new DataTemplate { DataType = typeof(WrapPanel) };

        var panelFactory = new FrameworkElementFactory(typeof(WrapPanel))
        {
            Name = "PART_Editor"
        };

        panelFactory.SetBinding(ToolTipProperty,
            new NorrorelBinding("ListViewDisplayValue") { Mode = BindingMode.OneWay });

        if (WithCustomImage)
        {
            var imageControlFactory = new FrameworkElementFactory(typeof(NorrorelImageControl));
            var binding = new NorrorelBinding("Image") { Mode = BindingMode.OneWay };
            imageControlFactory.SetBinding(NorrorelImageControl.ImageProperty, binding);
            imageControlFactory.SetValue(MarginProperty, new Thickness(0, 0, 2, 0));
            imageControlFactory.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.w16px);
            imageControlFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            imageControlFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panelFactory.AppendChild(imageControlFactory);
        }

        if (fieldInfos is not null)
        foreach (var fieldInfo in fieldInfos)
        {
            // Fields marked ShowOnlyAsSubfield are skipped unless they are themselves subfields.
            if (!fieldInfo.Value.Item2.IsSubfield && fieldInfo.Value.Item2.ShowOnlyAsSubfield)
                continue;

            var norrorelListViewItemFactory = new FrameworkElementFactory(typeof(NorrorelListViewItem));
            // Each entry's Key is the binding path into the row's data item; Value.Item2 holds its
            // display settings.
            var bindingFactoryCustomForm = new NorrorelBinding(fieldInfo.Key) { Mode = BindingMode.OneWay };
            
            // WithDash and NormalWithDash set the same flag; any setting not matched below gets no
            // extra formatting.
            if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.WithDash)
            {
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.WithDashProperty, true);
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.NormalWithDash)
            {
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.WithDashProperty, true);
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.Header)
            {
                // Header and Footer wrap the value in tags through StringFormat, so a value Smith
                // becomes <b>Smith</b>; AllowCustomFormatting is set alongside, and Footer is also
                // drawn gray.
                bindingFactoryCustomForm.StringFormat = "<b>{0}</b>";
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.AllowCustomFormattingProperty, true);
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.Footer)
            {
                bindingFactoryCustomForm.StringFormat = "<i>{0}</i>";
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.AllowCustomFormattingProperty, true);
                norrorelListViewItemFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Gray));
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.NormalWithDashAndItalic)
            {
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.WithDashProperty, true);
                norrorelListViewItemFactory.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.BrackedFooter)
            {
                // BrackedFooter shows the value in gray parentheses, so 42 becomes (42).
                bindingFactoryCustomForm.StringFormat = "({0})";
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.AllowCustomFormattingProperty, true);
                norrorelListViewItemFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Gray));
            }
            else if (fieldInfo.Value.Item2.ListviewFormatSetting == ListViewFormatSetting.WithPipe)
                norrorelListViewItemFactory.SetValue(NorrorelListViewItem.WithPipeProperty, true);

            norrorelListViewItemFactory.SetBinding(NorrorelListViewItem.CustomFormattedTextProperty, bindingFactoryCustomForm);
            
            // Every field sits left aligned and vertically centered with a 2-pixel right gap, the
            // same spacing as the image.
            norrorelListViewItemFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            norrorelListViewItemFactory.SetValue(MarginProperty, new Thickness(0, 0, 2, 0));
            norrorelListViewItemFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panelFactory.AppendChild(norrorelListViewItemFactory);
        }

        dataTemplate.VisualTree = panelFactory;
        // Sealing makes the template read-only before it is assigned as ItemTemplate.
        dataTemplate.Seal();

        return dataTemplate;
    }

}
