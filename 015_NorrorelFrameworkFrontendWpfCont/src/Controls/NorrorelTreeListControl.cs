/*
 * Wraps a DevExpress TreeListControl that shows one full-width column, with an optional image and
 * a display text per node. The items must be HierarchicalSelectionValue<IDisplayHierarchical>
 * entries. OnInitialized reads the configuration properties, which are already set from markup at
 * that point, to build the NorrorelTreeListView, the optional drag-drop behavior and the column.
 * Selection changes are reported through the CurrentNodeHandler callback. Of the checkbox
 * settings, only ShowCheckBoxes and NodeCheckHandler are forwarded to an existing view when they
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Views;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm.UI.Interactivity;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelTreeListControl : TreeListControl
{
    /// <summary>
    /// Read only by InitColumns during initialization. The property has no change callback, so a
    /// later change does not rebuild the cell template.
    /// </summary>
    public static readonly DependencyProperty ShowImagesProperty =
        DependencyProperty.Register(
            nameof(ShowImages),
            typeof(bool),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata(true));

    /// <summary>
    /// Read only by InitDragDrop during initialization. Setting it to true afterwards adds no
    /// drag-drop behavior.
    /// </summary>
    public static readonly DependencyProperty AllowDragDropProperty =
        DependencyProperty.Register(
            nameof(AllowDragDrop),
            typeof(bool),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata(false));

    /// <summary>
    /// Called with the selected item on every selection change. It may be null, and the invocation
    /// is then skipped.
    /// </summary>
    public static readonly DependencyProperty CurrentNodeHandlerProperty =
        DependencyProperty.Register(
            nameof(CurrentNodeHandler),
            typeof(Action<HierarchicalSelectionValue<IDisplayHierarchical>>),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata());
    
    /// <summary>
    /// The declared type is object, but the CLR property and the change callback cast the value to
    /// Func&lt;object, Task&gt;.
    /// </summary>
    public static readonly DependencyProperty NodeCheckHandlerProperty =
        DependencyProperty.Register(
            nameof(NodeCheckHandler),
            typeof(object),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata(null, NodeCheckHandlerChanged));

    /// <summary>
    /// Copied into the view by InitTreeView, and pushed to an existing view by
    /// ShowCheckBoxesPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty ShowCheckBoxesProperty =
        DependencyProperty.Register(
            nameof(ShowCheckBoxes),
            typeof(bool),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata(false, ShowCheckBoxesPropertyChanged));

    /// <summary>
    /// Copied into the view only when InitTreeView runs, with no change callback.
    /// </summary>
    public static readonly DependencyProperty RecurseCheckboxesProperty =
        DependencyProperty.Register(
            nameof(RecurseCheckboxes),
            typeof(bool),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata(false)
        );

    /// <summary>
    /// Defaults to "Selected" and is copied into the view only when InitTreeView runs.
    /// </summary>
    public static readonly DependencyProperty CheckBoxFieldNameProperty =
        DependencyProperty.Register(
            nameof(CheckBoxFieldName),
            typeof(string),
            typeof(NorrorelTreeListControl),
            new PropertyMetadata("Selected")
        );

    public NorrorelTreeListControl()
    {
        SelectionMode = MultiSelectMode.Row;
        Unloaded += OnUnloaded;
        // Removing before adding keeps exactly one subscription, whether Loaded follows
        // OnInitialized or follows an OnUnloaded.
        Loaded += (_, _) =>
        {
            SelectionChanged -= OnSelectionChanged;
            SelectionChanged += OnSelectionChanged;
        };
    }

    /// <summary>
    /// Properties assigned in markup are already set when this runs, so the view, the drag-drop
    /// behavior and the column are built from those values.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        InitTreeView();
        InitDragDrop();
        InitColumns();
        // Subscribed in OnInitialized, removed in OnUnloaded and subscribed again on Loaded.
        SelectionChanged += OnSelectionChanged;
    }

    private void OnSelectionChanged(object sender, TreeListSelectionChangedEventArgs e)
    {
        var control = (NorrorelTreeListControl)sender;

        // SelectedItem is cast to the hierarchical selection type. A selected item of any other
        // type makes the cast throw InvalidCastException.
        CurrentNodeHandler?.Invoke((HierarchicalSelectionValue<IDisplayHierarchical>)control.SelectedItem);
    }

    private void InitTreeView()
    {
        // Fixed view settings: no column headers, no grid lines, no alternate row colour and no
        // horizontal scroll bar. The three checkbox values are copied from the control's current
        // properties.
        var tree = new NorrorelTreeListView
                   {
                       AllowBestFit = false,
                       HorizontalScrollbarVisibility = ScrollBarVisibility.Hidden,
                       TreeLineStyle = TreeListLineStyle.Solid,
                       AlternateRowBackground = null,
                       ShowHorizontalLines = false,
                       ShowVerticalLines = false,
                       ShowColumnHeaders = false,
                       ShowCheckboxes = ShowCheckBoxes,
                       AllowRecursiveNodeChecking = RecurseCheckboxes,
                       CheckBoxFieldName = CheckBoxFieldName
                   };
        NorrorelTreeListView.SetHierarchicalFieldNames(tree);
        View = tree;
    }

    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        SelectionChanged -= OnSelectionChanged;
    }
    
    /// <summary>
    /// Builds the single read-only column that shows every node.
    /// </summary>
    private void InitColumns()
    {
        var column = new TreeListColumn
                     {
                         CellTemplate = CreateCellTemplateTreeNode(ShowImages)
                     };

        // The width follows the control's ActualWidth one-way, so the one column spans the whole
        // control as it resizes.
        column.BindTo(
            BaseColumn.WidthProperty,
            () => ActualWidth,
            BindingMode.OneWay);
        
        column.ReadOnly = true;

        Columns.Add(column);
    }

    /// <summary>
    /// Builds a horizontal StackPanel named PART_Editor. The binding paths start at the cell's data
    /// context and reach the row item through RowData.Row. Sealing makes the template read-only
    /// before it is shared by all cells.
    /// </summary>
    internal DataTemplate CreateCellTemplateTreeNode(bool showImage)
    {
        var dataTemplateTreeNode = new DataTemplate { DataType = typeof(StackPanel) };

        var stackPanelTreeFactory = new FrameworkElementFactory(typeof(StackPanel));
        stackPanelTreeFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        stackPanelTreeFactory.Name = "PART_Editor";

        // The image binds to the row's Image property at standard size with a 6-pixel left margin.
        // Without images, the panel holds only the text.
        if (showImage)
        {
            var imageTreeFactory = new FrameworkElementFactory(typeof(NorrorelImageControl));
            var imageTreeBinding = new Binding("RowData.Row.Image") { Mode = BindingMode.OneWay };
            imageTreeFactory.SetBinding(NorrorelImageControl.ImageProperty, imageTreeBinding);
            imageTreeFactory.SetValue(MarginProperty, new Thickness(6, 0, 0, 0));
            imageTreeFactory.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Standard);
            stackPanelTreeFactory.AppendChild(imageTreeFactory);
        }

        var displayTextTreeFactory = new FrameworkElementFactory(typeof(TextBlock));
        // The text comes from the row's DisplayToken.TokenTranslatedValue, with a 6-pixel left
        // margin and 2 pixels on the other sides.
        var displayTextTreeBinding = new Binding("RowData.Row.DisplayToken.TokenTranslatedValue")
                                     {
                                         Mode = BindingMode.OneWay
                                     };
        displayTextTreeFactory.SetBinding(TextBlock.TextProperty, displayTextTreeBinding);
        displayTextTreeFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        displayTextTreeFactory.SetValue(MarginProperty, new Thickness(6, 2, 2, 2));
        stackPanelTreeFactory.AppendChild(displayTextTreeFactory);

        dataTemplateTreeNode.VisualTree = stackPanelTreeFactory;
        dataTemplateTreeNode.Seal();

        return dataTemplateTreeNode;
    }

    protected override void OnItemsSourceChanged(object oldValue, object newValue)
    {
        // Null passes, and so does any source implementing
        // IEnumerable<HierarchicalSelectionValue<IDisplayHierarchical>>. Anything else, such as a
        // List<string>, throws a NorrorelException before the base handler sees the new source.
        if (ItemsSource != null &&
            ItemsSource is not IEnumerable<HierarchicalSelectionValue<IDisplayHierarchical>>)
        {
            throw new NorrorelException(NorrorelExceptionCode.NoCode,
                                     $"The ItemSource for the {nameof(NorrorelTreeListControl)} " +
                                     $"must be IEnumerable<{nameof(HierarchicalSelectionValue<IDisplayHierarchical>)}<{nameof(IDisplayHierarchical)}>>");
        }

        base.OnItemsSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// XAML and bindings write the dependency property directly, so the equality check and
    /// RaisePropertyChanged in this setter run only when code assigns the CLR property. The same
    /// holds for the other properties below.
    /// </summary>
    public bool ShowImages
    {
        get => (bool)GetValue(ShowImagesProperty);
        set
        {
            if (ShowImages == value)
            {
                return;
            }

            SetValue(ShowImagesProperty, value);
            this.RaisePropertyChanged(nameof(ShowImages));
        }
    }

    public bool AllowDragDrop
    {
        get => (bool)GetValue(AllowDragDropProperty);
        set
        {
            if (AllowDragDrop == value)
            {
                return;
            }

            SetValue(AllowDragDropProperty, value);
            this.RaisePropertyChanged(nameof(AllowDragDrop));
        }
    }

    /// <summary>
    /// Runs once, during OnInitialized. With AllowDragDrop true, a TreeListDragDropManager that
    /// allows both drag and drop is attached as an interaction behavior.
    /// </summary>
    private void InitDragDrop()
    {
        if (AllowDragDrop == false)
        {
            return;
        }

        var dragDropManager = new TreeListDragDropManager
                              {
                                  AllowDrag = true,
                                  AllowDrop = true
                              };
        global::DevExpress.Mvvm.UI.Interactivity.Interaction.GetBehaviors(this).Add(dragDropManager);
    }

    public Action<HierarchicalSelectionValue<IDisplayHierarchical>> CurrentNodeHandler
    {
        get => (Action<HierarchicalSelectionValue<IDisplayHierarchical>>)GetValue(CurrentNodeHandlerProperty);
        set
        {
            if (Equals(CurrentNodeHandler, value))
            {
                return;
            }

            SetValue(CurrentNodeHandlerProperty, value);
            this.RaisePropertyChanged(nameof(CurrentNodeHandler));
        }
    }

    public Func<object, Task> NodeCheckHandler
    {
        get => (Func<object, Task>)GetValue(NodeCheckHandlerProperty);
        set
        {
            if (Equals(NodeCheckHandler, value))
            {
                return;
            }

            SetValue(NodeCheckHandlerProperty, value);
            this.RaisePropertyChanged(nameof(NodeCheckHandler));
        }
    }

    /// <summary>
    /// The new handler is forwarded only when View is already a NorrorelTreeListView. Otherwise it
    /// stays stored on this control.
    /// </summary>
    private static void NodeCheckHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NorrorelTreeListControl)d;
        var newValue = (Func<object, Task>)e.NewValue;
        if (control.View is NorrorelTreeListView view)
        {
            view.NodeCheckHandler = newValue;
        }
    }

    public bool ShowCheckBoxes
    {
        get => (bool)GetValue(ShowCheckBoxesProperty);
        set
        {
            if (ShowCheckBoxes == value)
            {
                return;
            }

            SetValue(ShowCheckBoxesProperty, value);
            this.RaisePropertyChanged(nameof(ShowCheckBoxes));
        }
    }

    /// <summary>
    /// The null check makes this safe to run while markup assigns ShowCheckBoxes before
    /// InitTreeView has created a view.
    /// </summary>
    private static void ShowCheckBoxesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NorrorelTreeListControl)d;
        var newValue = (bool)e.NewValue;
        // While View is still null, InitTreeView copies ShowCheckBoxes into the new view.
        if (control.View != null)
        {
            control.View.ShowCheckboxes = newValue;
        }
    }

    /// <summary>
    /// Changing this after initialization only stores the value, because the view received its copy
    /// in InitTreeView.
    /// </summary>
    public bool RecurseCheckboxes
    {
        get => (bool)GetValue(RecurseCheckboxesProperty);
        set
        {
            if (RecurseCheckboxes == value)
            {
                return;
            }

            SetValue(RecurseCheckboxesProperty, value);
            this.RaisePropertyChanged(nameof(RecurseCheckboxes));
        }
    }

    /// <summary>
    /// Compared ordinally, so "selected" and "Selected" count as different values. The view
    /// receives this value only in InitTreeView.
    /// </summary>
    public string CheckBoxFieldName
    {
        get => (string)GetValue(CheckBoxFieldNameProperty);
        set
        {
            if (string.Equals(CheckBoxFieldName, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(CheckBoxFieldNameProperty, value);
            this.RaisePropertyChanged(nameof(CheckBoxFieldName));
        }
    }
}
