/*
 * Shows a dashboard tile's data as a GridView-style ListView with alternating rows, selection and
 * hover colors, click-to-sort column headers and a row double-click event. The constructor
 * installs an item container style built in code, whose triggers bind back to this control's brush
 * properties, and it hooks bubbling button clicks and double clicks at control level. A header
 * click goes to Sort, which replaces the single sort description on the default view of
 * ItemsSource, and to UpdateSortIndicators, which moves the arrow text between headers. Fields
 * holding the last header, its plain text and the last direction are shared by the click handler,
 * SortBy, ClearSort and OnItemsSourceChanged.
 */
using Norrorel.Framework.Frontend.Classes.Dashboard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using GridViewColumn = System.Windows.Controls.GridViewColumn;
using ListView = System.Windows.Controls.ListView;
using Style = System.Windows.Style;
using Trigger = System.Windows.Trigger;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

public class NorrorelDashboardTileGridControl : System.Windows.Controls.ListView
{
    /// <summary>
    /// Header that currently shows a sort indicator; its column gives the sort key reapplied in
    /// OnItemsSourceChanged. It is null until the first header click and again after ClearSort.
    /// </summary>
    private System.Windows.Controls.GridViewColumnHeader _lastHeaderClicked;
    /// <summary>
    /// Direction of the last sort. It starts as Ascending, the enum's default value, and flips when
    /// the same header is clicked again.
    /// </summary>
    private System.ComponentModel.ListSortDirection _lastDirection;
    /// <summary>
    /// Header text of _lastHeaderClicked without its indicator, written back when another header
    /// takes the indicator or ClearSort runs.
    /// </summary>
    private string _lastHeaderOriginalContent;

    #region Dependency Properties

    /// <summary>
    /// Raised from this control by OnMouseDoubleClick and bubbles to ancestors; handlers receive
    /// the row's data item and index.
    /// </summary>
    public static readonly RoutedEvent RowDoubleClickEvent = EventManager.RegisterRoutedEvent(
        "RowDoubleClick", RoutingStrategy.Bubble, typeof(EventHandler<RowDoubleClickEventArgs>), typeof(NorrorelDashboardTileGridControl));

    public event EventHandler<RowDoubleClickEventArgs> RowDoubleClick
    {
        add => AddHandler(RowDoubleClickEvent, value);
        remove => RemoveHandler(RowDoubleClickEvent, value);
    }

    /// <summary>
    /// The default is a light gray brush; rows whose AlternationIndex is 1 pick it up through a
    /// FindAncestor binding in the container style.
    /// </summary>
    public static readonly DependencyProperty AlternateRowBackgroundProperty = DependencyProperty.Register(
        nameof(AlternateRowBackground), typeof(Brush), typeof(NorrorelDashboardTileGridControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(245, 245, 245)), OnAlternateRowBackgroundChanged));

    public Brush AlternateRowBackground
    {
        get => (Brush)GetValue(AlternateRowBackgroundProperty);
        set => SetValue(AlternateRowBackgroundProperty, value);
    }

    /// <summary>
    /// Checked by header clicks and SortBy; ClearSort and the reapply in OnItemsSourceChanged run
    /// regardless of it.
    /// </summary>
    public static readonly DependencyProperty EnableSortingProperty = DependencyProperty.Register(
        nameof(EnableSorting), typeof(bool), typeof(NorrorelDashboardTileGridControl), new PropertyMetadata(true));

    public bool EnableSorting
    {
        get => (bool)GetValue(EnableSortingProperty);
        set => SetValue(EnableSortingProperty, value);
    }

    /// <summary>
    /// Appended to the clicked header's text and also searched for when old indicators are
    /// stripped. The default begins with a space to separate it from the header text.
    /// </summary>
    public static readonly DependencyProperty SortAscendingIndicatorProperty = DependencyProperty.Register(
        nameof(SortAscendingIndicator), typeof(string), typeof(NorrorelDashboardTileGridControl), new PropertyMetadata(" ▲"));

    public string SortAscendingIndicator
    {
        get => (string)GetValue(SortAscendingIndicatorProperty);
        set => SetValue(SortAscendingIndicatorProperty, value);
    }

    public static readonly DependencyProperty SortDescendingIndicatorProperty = DependencyProperty.Register(
        nameof(SortDescendingIndicator), typeof(string), typeof(NorrorelDashboardTileGridControl), new PropertyMetadata(" ▼"));

    public string SortDescendingIndicator
    {
        get => (string)GetValue(SortDescendingIndicatorProperty);
        set => SetValue(SortDescendingIndicatorProperty, value);
    }

    /// <summary>
    /// Used by the IsSelected trigger of the container style; the defaults follow the system
    /// highlight colors.
    /// </summary>
    public static readonly DependencyProperty SelectedItemBackgroundProperty = DependencyProperty.Register(
        nameof(SelectedItemBackground), typeof(Brush), typeof(NorrorelDashboardTileGridControl),
        new PropertyMetadata(SystemColors.HighlightBrush, OnSelectionColorChanged));

    public Brush SelectedItemBackground
    {
        get => (Brush)GetValue(SelectedItemBackgroundProperty);
        set => SetValue(SelectedItemBackgroundProperty, value);
    }

    public static readonly DependencyProperty SelectedItemForegroundProperty = DependencyProperty.Register(
        nameof(SelectedItemForeground), typeof(Brush), typeof(NorrorelDashboardTileGridControl),
        new PropertyMetadata(SystemColors.HighlightTextBrush, OnSelectionColorChanged));

    public Brush SelectedItemForeground
    {
        get => (Brush)GetValue(SelectedItemForegroundProperty);
        set => SetValue(SelectedItemForegroundProperty, value);
    }

    /// <summary>
    /// Points the default style key at this type, so a theme style keyed to
    /// NorrorelDashboardTileGridControl is looked up instead of the ListView one.
    /// </summary>
    static NorrorelDashboardTileGridControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NorrorelDashboardTileGridControl), new FrameworkPropertyMetadata(typeof(NorrorelDashboardTileGridControl)));
    }

    /// <summary>
    /// Header clicks arrive as ButtonBase.ClickEvent because GridViewColumnHeader is a button, so
    /// one handler on the control receives them from every column.
    /// </summary>
    public NorrorelDashboardTileGridControl()
    {
        // Set up default item container style before anything else
        SetupDefaultStyle();

        // Capture any clicks on Buttons (including GridViewColumnHeader)
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));

        // Subscribe to double-click on list items
        AddHandler(Control.MouseDoubleClickEvent, new System.Windows.Input.MouseButtonEventHandler(OnMouseDoubleClick));
    }

    #endregion

    /// <summary>
    /// Builds the row container style in code and assigns it to ItemContainerStyle. Assigning
    /// another ItemContainerStyle later replaces all of it, including the alternating, selection
    /// and hover triggers.
    /// </summary>
    private void SetupDefaultStyle()
    {
        // Create default alternating row style for ListViewItem containers
        var itemContainerStyle = new Style(typeof(ListViewItem));
        
        // Add default properties for better grid-like appearance
        itemContainerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        itemContainerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        itemContainerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(4, 2, 4, 2)));
        
        // Add trigger for alternating row colors using AlternationIndex
        var alternateBackgroundTrigger = new Trigger
        {
            Property = ItemsControl.AlternationIndexProperty,
            Value = 1
        };
        // The setter binds through FindAncestor level 1 to the nearest enclosing
        // NorrorelDashboardTileGridControl, so a change to AlternateRowBackground reaches existing
        // rows without rebuilding the style.
        alternateBackgroundTrigger.Setters.Add(new Setter(Control.BackgroundProperty, 
            new System.Windows.Data.Binding("AlternateRowBackground") 
            { 
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(NorrorelDashboardTileGridControl), 1)
            }));
        itemContainerStyle.Triggers.Add(alternateBackgroundTrigger);

        // Add selection colors
        var selectionTrigger = new Trigger
        {
            Property = ListViewItem.IsSelectedProperty,
            Value = true
        };
        selectionTrigger.Setters.Add(new Setter(Control.BackgroundProperty,
            new System.Windows.Data.Binding("SelectedItemBackground") 
            { 
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(NorrorelDashboardTileGridControl), 1)
            }));
        selectionTrigger.Setters.Add(new Setter(Control.ForegroundProperty,
            new System.Windows.Data.Binding("SelectedItemForeground") 
            { 
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(NorrorelDashboardTileGridControl), 1)
            }));
        itemContainerStyle.Triggers.Add(selectionTrigger);

        // Add hover effect
        var hoverTrigger = new System.Windows.MultiTrigger();
        hoverTrigger.Conditions.Add(new Condition(System.Windows.UIElement.IsMouseOverProperty, true));
        // The IsSelected=false condition keeps the fixed hover color from covering the selection
        // color when the mouse is over a selected row.
        hoverTrigger.Conditions.Add(new Condition(ListViewItem.IsSelectedProperty, false));
        hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(229, 243, 255))));
        itemContainerStyle.Triggers.Add(hoverTrigger);

        ItemContainerStyle = itemContainerStyle;
        
        // Set AlternationCount to 2 to enable alternating row colors
        AlternationCount = 2;
    }

    private void OnColumnHeaderClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnableSorting) return;

        if (e.OriginalSource is not System.Windows.Controls.GridViewColumnHeader header) return;
        // The Padding header is the filler to the right of the last column and has no column to
        // sort.
        if (header.Role == System.Windows.Controls.GridViewColumnHeaderRole.Padding) return;

        // A different header starts at Ascending, and the same header flips the last direction:
        // clicking A gives Ascending, A again Descending, then B Ascending, then A Ascending
        // again.
        var direction = header != _lastHeaderClicked
            ? System.ComponentModel.ListSortDirection.Ascending
            : (_lastDirection == System.ComponentModel.ListSortDirection.Ascending
                ? System.ComponentModel.ListSortDirection.Descending
                : System.ComponentModel.ListSortDirection.Ascending);

        // Determine the sort property from the column binding
        var columnBinding = (header.Column?.DisplayMemberBinding as System.Windows.Data.Binding)?.Path?.Path;
        // The sort key is the DisplayMemberBinding path, or else the header when it is a string. A
        // column with neither, such as a template column with an element header, is ignored and
        // leaves all sort state unchanged.
        var sortBy = columnBinding ?? (header.Column?.Header as string);

        if (string.IsNullOrEmpty(sortBy)) return;

        Sort(sortBy, direction);
        // UpdateSortIndicators must run before the fields below change, because it restores the
        // text of the previous header held in _lastHeaderClicked.
        UpdateSortIndicators(header, direction);

        _lastHeaderClicked = header;
        _lastDirection = direction;
    }

    private void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
    {
        // Sorting acts on the default view of ItemsSource, not on Items; with no ItemsSource there
        // is no view and nothing happens.
        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(ItemsSource);
        if (view == null) return;

        // Clearing first keeps at most one sort description, so a new sort replaces the previous
        // one rather than adding to it.
        view.SortDescriptions.Clear();
        view.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortBy, direction));
        view.Refresh();
    }

    /// <summary>
    /// Moves the indicator: restores the previous header's plain text, strips indicators from the
    /// current header and appends the one for the direction. Header content is turned into a
    /// string, so non-string content ends up as its ToString text.
    /// </summary>
    private void UpdateSortIndicators(System.Windows.Controls.GridViewColumnHeader currentHeader, System.ComponentModel.ListSortDirection direction)
    {
        // Remove indicators from previous header
        if (_lastHeaderClicked != null && _lastHeaderOriginalContent != null)
        {
            _lastHeaderClicked.Content = _lastHeaderOriginalContent;
        }

        // Add indicator to current header
        var originalContent = currentHeader.Content?.ToString() ?? string.Empty;
        
        // Remove existing indicators if present
        if (originalContent.EndsWith(SortAscendingIndicator) || originalContent.EndsWith(SortDescendingIndicator))
        {
            // Replace removes every occurrence, so with the defaults a header reading Name ▼
            // becomes Name before ▲ is appended.
            originalContent = originalContent
                .Replace(SortAscendingIndicator, string.Empty)
                .Replace(SortDescendingIndicator, string.Empty);
        }

        _lastHeaderOriginalContent = originalContent;

        var indicator = direction == System.ComponentModel.ListSortDirection.Ascending 
            ? SortAscendingIndicator 
            : SortDescendingIndicator;
        
        currentHeader.Content = originalContent + indicator;
    }

    /// <summary>
    /// Sorts by property name from code without touching header text or _lastHeaderClicked. When a
    /// GridView column matches the name by binding path or header, it records the direction in
    /// _lastDirection, and the next click on the last clicked header flips that direction.
    /// </summary>
    public void SortBy(string propertyName, System.ComponentModel.ListSortDirection direction = System.ComponentModel.ListSortDirection.Ascending)
    {
        if (!EnableSorting || string.IsNullOrEmpty(propertyName)) return;
        Sort(propertyName, direction);
        
        // Find the corresponding column and remember the direction
        if (View is System.Windows.Controls.GridView gridView)
        {
            foreach (var column in gridView.Columns)
            {
                var binding = (column.DisplayMemberBinding as System.Windows.Data.Binding)?.Path.Path;
                if (binding == propertyName || (column.Header as string) == propertyName)
                {
                    _lastDirection = direction;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removes the sort from the default view and the indicator from the last header.
    /// _lastDirection is kept, but with _lastHeaderClicked null the next header click starts at
    /// Ascending and a new ItemsSource is left unsorted.
    /// </summary>
    public void ClearSort()
    {
        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(ItemsSource);
        if (view != null)
        {
            view.SortDescriptions.Clear();
        }

        // Remove indicators from last header
        if (_lastHeaderClicked != null && _lastHeaderOriginalContent != null)
        {
            _lastHeaderClicked.Content = _lastHeaderOriginalContent;
            _lastHeaderClicked = null;
            _lastHeaderOriginalContent = null;
        }
    }

    /// <summary>
    /// A new source gets its own default view without the earlier sort description, so the last
    /// clicked header's sort is applied again with _lastDirection. A sort set only through SortBy
    /// is not reapplied.
    /// </summary>
    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);

        // Reapply last sort if any after the source changes
        var columnBinding = (_lastHeaderClicked?.Column?.DisplayMemberBinding as System.Windows.Data.Binding)?.Path.Path;
        var sortBy = columnBinding ?? (_lastHeaderClicked?.Column?.Header as string);

        if (string.IsNullOrEmpty(sortBy)) return;

        Sort(sortBy, _lastDirection);
    }

    /// <summary>
    /// Double clicks anywhere in the control arrive here; only those inside a row raise
    /// RowDoubleClick, so clicks on headers or empty space are ignored.
    /// </summary>
    private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject source)
        {
            return;
        }

        // Traverse up to find the ListViewItem that was double-clicked
        var listItem = FindAncestor<ListViewItem>(source);
        if (listItem == null)
        {
            return;
        }

        // Get the data item from the list item
        var item = listItem.Content;
        
        // Get the index of the item
        var index = this.ItemContainerGenerator.IndexFromContainer(listItem);
        
        // Create and raise the event
        var eventArgs = new RowDoubleClickEventArgs(RowDoubleClickEvent, this, item, index);
        this.RaiseEvent(eventArgs);
    }

    /// <summary>
    /// Walks up from the given element itself and returns the first element of type T, or null when
    /// the root is reached without a match.
    /// </summary>
    private static T FindAncestor<T>(DependencyObject? current) where T : DependencyObject
    {
        // VisualTreeHelper.GetParent only accepts Visual or Visual3D; other elements such as a Run
        // inside text are walked through the logical tree instead.
        while (current != null)
        {
            if (current is T t)
            {
                return t;
            }
            current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(current)
                : LogicalTreeHelper.GetParent(current);
        }
        return null!;
    }
    
    private static void OnAlternateRowBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelDashboardTileGridControl control)
        {
            // Refresh the container style when the alternate background changes
            control.Items.Refresh();
        }
    }

    /// <summary>
    /// Registered for both selection brush properties, so a change to either one refreshes Items
    /// the same way the alternate background callback does.
    /// </summary>
    private static void OnSelectionColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelDashboardTileGridControl control)
        {
            // Refresh the container style when selection colors change
            control.Items.Refresh();
        }
    }

    /// <summary>
    /// Helper method to easily create columns with proper configuration
    /// </summary>
    public static GridViewColumn CreateColumn(string header, string bindingPath, double? width = null)
    {
        // The binding path is the primary sort key for header clicks and SortBy, and the header
        // text is the fallback. Without a width the column keeps the GridViewColumn default, which
        // sizes to content.
        var column = new GridViewColumn
        {
            Header = header,
            DisplayMemberBinding = new Binding(bindingPath)
        };

        if (width.HasValue)
        {
            column.Width = width.Value;
        }

        return column;
    }

    /// <summary>
    /// Helper method to create a template column
    /// </summary>
    public static GridViewColumn CreateTemplateColumn(string header, DataTemplate cellTemplate, string sortMemberPath = null, double? width = null)
    {
        // Template columns have no DisplayMemberBinding, so header clicks sort them by the header
        // string.
        var column = new GridViewColumn
        {
            Header = header,
            CellTemplate = cellTemplate
        };

        if (!string.IsNullOrEmpty(sortMemberPath))
        {
            var headerTextBlock = new System.Windows.Controls.TextBlock();
            headerTextBlock.Text = header;
            headerTextBlock.Tag = sortMemberPath;
            
            column.Header = header;
        }

        if (width.HasValue)
        {
            column.Width = width.Value;
        }

        return column;
    }

    /// <summary>
    /// Configure the grid from an array of columns. Call to override the ListView GridView if dynamic grids are required.
    /// </summary>
    public void SetupGridView(params GridViewColumn[] columns)
    {
        // Replaces the whole View; the columns appear in array order.
        var gridView = new GridView();

        foreach (var column in columns)
        {
            gridView.Columns.Add(column);
        }

        View = gridView;
    }

    /// <summary>
    /// Configure the grid from a collection of NorrorelDashboardTileGridColumnSetting. Call to override the ListView GridView if dynamic grids are required.
    /// </summary>
    public void SetupGridView(IEnumerable<NorrorelDashboardTileGridColumnSetting> columns)
    {
        var gridView = new GridView();

        // Only enabled settings are used, ordered by Sequence, with ties keeping input order. Each
        // setting becomes a bound column, and Math.Max turns a negative ColumnWidth such as -20
        // into 0, so every column gets an explicit width.
        foreach (var col in columns.Where(x => x.IsEnabled).OrderBy(x => x.Sequence))
        {
            gridView.Columns.Add(CreateColumn(col.DisplayValue, col.BindingPath, Math.Max(0, col.ColumnWidth)));
        }

        View = gridView;
    }
}
