/*
 * Draws tree-list connector lines into a Path named PART_TreeLinePathEx inside a DevExpress row
 * margin control. GenerateLine picks a shape for the row's own node from whether it is the first
 * or last visible sibling, adds vertical pass-through lines for ancestors that still have later
 * visible siblings, and replaces the Path's geometry. Redraws run directly on Loaded and on Row or
 * IsNodeExpanded changes. They are deferred through the Dispatcher when sorting is reported, when
 * the NorrorelTreeListView becomes visible, or after a drag-drop manager on its grid reports a
 * drop.
 */
using DevExpress.Mvvm.UI.Interactivity;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Grid.TreeList;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public class TreeLineBehavior : Behavior<RowMarginControl>
{
    /// <summary>
    /// Width of one indentation column in device-independent units; GenerateLine replaces it with
    /// the view's RowIndent before drawing.
    /// </summary>
    private double _nodeLevelOffset = 20.0;

    /// <summary>
    /// Indicates whether a parent node will be expanded in the tree list view.
    /// </summary>
    public bool IsNodeExpanded
    {
        get => (bool)GetValue(IsNodeExpandedProperty);
        set
        {
            // Skipping equal values avoids a redundant SetValue and notification. The redraw
            // itself comes from OnPropertyChanged, which also fires for bindings that bypass this
            // setter.
            if (IsNodeExpanded == value)
                return;
            SetValue(IsNodeExpandedProperty, value);
            RaisePropertyChanged("IsNodeExpanded");
        }
    }

    /// <summary>
    /// Used to update the line. Ordinarily, this property is bound to the AssociatedRowMarginControl's DataContext property.
    /// </summary>
    public object Row
    {
        get => GetValue(RowProperty);
        set
        {
            if (object.Equals(Row, value))
                return;
            SetValue(RowProperty, value);
            RaisePropertyChanged("Row");
        }
    }


    /// <summary>
    /// Indicates whether any sorting is applied to the tree list view.
    /// </summary>
    public bool ViewSortUpdated
    {
        get => (bool)GetValue(ViewSortUpdatedProperty);
        set
        {
            if (ViewSortUpdated == value)
                return;
            SetValue(ViewSortUpdatedProperty, value);
            RaisePropertyChanged("ViewSortUpdated");
        }
    }

    /// <summary>
    /// Gets the row margin control associated with the behavior.
    /// </summary>
    public RowMarginControl AssociatedRowMarginControl => base.AssociatedObject;

    /// <summary>
    /// Gets the data context.
    /// </summary>
    public TreeListRowData DataContext =>
        AssociatedRowMarginControl?.DataContext as TreeListRowData;

    /// <summary>
    /// Performs the necessary actions after a behavior is attached to the AssociatedObject.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        // Loaded is hooked unconditionally, so every row draws once it has been laid out and has
        // an ActualHeight.
        AssociatedRowMarginControl.Loaded += OnAssociatedRowMarginControlLoaded;

        // Handlers are only hooked when the row already has a data context with a
        // NorrorelTreeListView at attach time; rows attached before that only redraw on Loaded and
        // property changes.
        if (DataContext?.View is not Controls.GridControlPerf.Views.NorrorelTreeListView view)
            return;

        view.IsVisibleChanged += TreeListView_IsVisibleChanged;

        if (view.GridControl == null)
            return;

        // SingleOrDefault throws if more than one such manager is attached to the grid.
        var dragDropMgr = Interaction
            .GetBehaviors(view.GridControl)
            .OfType<Controls.DragDrop.NorrorelTreeListDragDropManager>()
            .SingleOrDefault();

        if (dragDropMgr != null)
        {
            dragDropMgr.Dropped += DragDropMgr_Dropped;
        }
    }

    private void TreeListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only the change to visible triggers a redraw; hiding the view leaves the lines as they
        // are.
        if (e.NewValue is true)
        {
            // для отображения линии в UI необходимо обновление логических линий
            // однако обновление должно вступить в силу после большинства текущих асинхронных обновлений UI
            Dispatcher.BeginInvoke(GenerateLine);
        }
    }

    private void DragDropMgr_Dropped(object sender, TreeListDroppedEventArgs e)
    {
        // для отображения линии в UI необходимо обновление логических линий
        // однако обновление должно вступить в силу после большинства текущих асинхронных обновлений UI
        this.Dispatcher.BeginInvoke(GenerateLine);
    }

    private void OnAssociatedRowMarginControlLoaded(object sender, RoutedEventArgs e) =>
        GenerateLine();

    /// <summary>
    /// Called in response to a dependency property change.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Row and IsNodeExpanded redraw at once, ViewSortUpdated is deferred below, and every
        // other property is ignored.
        if (e.Property == RowProperty || e.Property == IsNodeExpandedProperty)
        {
            GenerateLine();
            return;
        }

        if (e.Property == ViewSortUpdatedProperty)
        {
            // для отображения линии в UI необходимо обновление логических линий
            // однако обновление должно вступить в силу после большинства текущих асинхронных обновлений UI, чтобы получить актуальную информацию о сортировке
            Dispatcher.BeginInvoke(GenerateLine);
        }
    }

    /// <summary>
    /// Recreates the line in the row margin.
    /// </summary>
    public void GenerateLine()
    {
        // Returns without touching the Path when detached, when the DataContext is not
        // TreeListRowData, or when the node is missing or hidden, so lines drawn earlier stay in
        // place in those cases.
        if (AssociatedRowMarginControl == null)
            return;

        var geometry = new GeometryGroup();

        if (AssociatedRowMarginControl.DataContext is not TreeListRowData rowData)
            return;

        // The cast throws InvalidCastException if the row's view is not a TreeListView.
        var view = (TreeListView)rowData.View;
        this._nodeLevelOffset = view.RowIndent;

        var path = (Path)
            LayoutHelper.FindElementByName(
                AssociatedRowMarginControl,
                "PART_TreeLinePathEx"
            );
        var node = rowData.Node;
        if (node == null || !node.IsVisible)
            return;

        // Level-0 nodes with children get only a horizontal stub. Level-0 leaves match no branch,
        // so the Path receives an empty geometry and any old lines are cleared.
        if (node.Level == 0 && node.HasChildren)
        {
            DrawTreeLine(
                node.Level,
                TreeListIndentType.Root,
                _nodeLevelOffset,
                AssociatedRowMarginControl.ActualHeight,
                geometry
            );
        }
        else if (node.Level > 0 && IsFirst(node, view) && IsLast(node, view))
        {
            DrawTreeLine(
                node.Level,
                TreeListIndentType.Last,
                _nodeLevelOffset,
                AssociatedRowMarginControl.ActualHeight,
                geometry
            );
            DrawUpstreamTreeLines(node, view, geometry);
        }
        else if (node.Level > 0 && IsFirst(node, view))
        {
            DrawTreeLine(
                node.Level,
                TreeListIndentType.Middle,
                _nodeLevelOffset,
                AssociatedRowMarginControl.ActualHeight,
                geometry
            );
            DrawUpstreamTreeLines(node, view, geometry);
        }
        else if (node.Level > 0 && IsLast(node, view))
        {
            DrawTreeLine(
                node.Level,
                TreeListIndentType.Last,
                _nodeLevelOffset,
                AssociatedRowMarginControl.ActualHeight,
                geometry
            );
            DrawUpstreamTreeLines(node, view, geometry);
        }
        else if (node.Level > 0 && !IsFirst(node, view) && !IsLast(node, view))
        {
            DrawTreeLine(
                node.Level,
                TreeListIndentType.Middle,
                _nodeLevelOffset,
                AssociatedRowMarginControl.ActualHeight,
                geometry
            );
            DrawUpstreamTreeLines(node, view, geometry);
        }

        // Assigning a new GeometryGroup replaces every line drawn for this row before.
        path.Data = geometry;
    }

    /// <summary>
    /// Walks from the parent up to the level-1 ancestor, adding a full-height vertical line in
    /// column i for each visible ancestor that still has later visible siblings. Example: a level-3
    /// node whose parent is not last and whose grandparent is last gets a line in column 2 only.
    /// Column 0 never gets a pass-through line.
    /// </summary>
    private void DrawUpstreamTreeLines(
        TreeListNode node,
        TreeListView view,
        GeometryGroup geometry
    )
    {
        var i = node.Level - 1;
        var pNode = node.ParentNode;
        if (pNode == null)
            return;
        // A level-1 node has i = 0, so no ancestor columns are drawn.
        if (i != 0)
        {
            do
            {
                if (pNode.IsVisible && !IsLast(pNode, view))
                {
                    DrawTreeLine(
                        i,
                        TreeListIndentType.Line,
                        _nodeLevelOffset,
                        AssociatedRowMarginControl.ActualHeight,
                        geometry
                    );
                }

                pNode = pNode.ParentNode;
                i--;
            } while (i != 0);
        }
    }

    /// <summary>
    /// Draws one column's connector inside the row. x and x2 bound the column, num is the column's
    /// horizontal centre and num2 the row's vertical centre, both at a .5 position. Example: index
    /// 2, levelWidth 20 and height 25 give x = 40, x2 = 60, num = 9.5 and num2 = 12.5. Middle then
    /// draws from (49.5, 12.5) to (60, 12.5) and from (49.5, 0) to (49.5, 25).
    /// </summary>
    protected virtual void DrawTreeLine(
        int index,
        TreeListIndentType indent,
        double levelWidth,
        double height,
        GeometryGroup geometry
    )
    {
        var x = index * levelWidth;
        var x2 = x + levelWidth;
        var num = Math.Round(levelWidth / 2.0) - 0.5;
        var num2 = Math.Floor(height / 2.0) + 0.5;
        switch (indent)
        {
            case TreeListIndentType.Root:
                geometry.Children.Add(CreateLine(new Point(x + num, num2), new Point(x2, num2)));
                break;
            case TreeListIndentType.Line:
                geometry.Children.Add(CreateLine(new Point(x + num, 0.0), new Point(x + num, height)));
                break;
            case TreeListIndentType.Middle:
                geometry.Children.Add(CreateLine(new Point(x + num, num2), new Point(x2, num2)));
                geometry.Children.Add(CreateLine(new Point(x + num, 0.0), new Point(x + num, height)));
                break;
            // First adds a drop at the column's right edge down to the row bottom; GenerateLine
            // never requests this shape.
            case TreeListIndentType.First:
                geometry.Children.Add(CreateLine(new Point(x + num, 0.0), new Point(x + num, num2)));
                geometry.Children.Add(CreateLine(new Point(x + num, num2), new Point(x2, num2)));
                geometry.Children.Add(CreateLine(new Point(x2, num2), new Point(x2, height)));
                break;
            // Last: an elbow from the top down to the centre, then right to the next column.
            case TreeListIndentType.Last:
                geometry.Children.Add(CreateLine(new Point(x + num, 0.0), new Point(x + num, num2)));
                geometry.Children.Add(CreateLine(new Point(x + num, num2), new Point(x2, num2)));
                break;
        }
    }

    protected LineGeometry CreateLine(Point startPoint, Point endPoint)
    {
        return new LineGeometry { StartPoint = startPoint, EndPoint = endPoint };
    }

    /// <summary>
    /// Performs the necessary clean up operations.
    /// </summary>
    protected override void OnDetaching()
    {
        // The view is looked up again from the current DataContext. Handlers are therefore removed
        // from whichever view and manager the row points to now, which may differ from the ones
        // hooked in OnAttached.
        AssociatedRowMarginControl.Loaded -= OnAssociatedRowMarginControlLoaded;

        if (DataContext?.View is Controls.GridControlPerf.Views.NorrorelTreeListView view)
        {
            view.IsVisibleChanged -= TreeListView_IsVisibleChanged;

            if (view.GridControl != null)
            {
                var dragDropMgr = Interaction
                    .GetBehaviors(view.GridControl)
                    .OfType<Controls.DragDrop.NorrorelTreeListDragDropManager>()
                    .SingleOrDefault();

                if (dragDropMgr != null)
                {
                    dragDropMgr.Dropped -= DragDropMgr_Dropped;
                }
            }
        }

        base.OnDetaching();
    }

    /// <summary>
    /// None of the three properties registers a change callback; their changes reach GenerateLine
    /// through the OnPropertyChanged override.
    /// </summary>
    public static readonly DependencyProperty IsNodeExpandedProperty =
        DependencyProperty.Register(
            "IsNodeExpanded",
            typeof(bool),
            typeof(TreeLineBehavior),
            new PropertyMetadata(false)
        );

    public static readonly DependencyProperty RowProperty = DependencyProperty.Register(
        "Row",
        typeof(object),
        typeof(TreeLineBehavior),
        new PropertyMetadata(null)
    );

    public static readonly DependencyProperty ViewSortUpdatedProperty =
        DependencyProperty.Register(
            "ViewSortUpdated",
            typeof(bool),
            typeof(TreeLineBehavior),
            new PropertyMetadata(false)
        );

    /// <summary>
    /// Compares the node with the first visible sibling, using the view's top-level nodes when
    /// there is no parent. Callers pass only visible nodes, so the list is not expected to be
    /// empty; First would throw if it were.
    /// </summary>
    private bool IsFirst(TreeListNode node, TreeListView view)
    {
        var parentNode = node.ParentNode;
        return (
                parentNode == null
                    ? view.Nodes.Where(n => n.IsVisible).ToList()
                    : parentNode.Nodes.Where(n => n.IsVisible).ToList()
            )
                .First() == node;
    }

    /// <summary>
    /// Mirror of IsFirst using the last visible sibling; both rebuild the sibling list on every
    /// call.
    /// </summary>
    private bool IsLast(TreeListNode node, TreeListView view)
    {
        var parentNode = node.ParentNode;
        return (
                parentNode == null
                    ? view.Nodes.Where(n => n.IsVisible).ToList()
                    : parentNode.Nodes.Where(n => n.IsVisible).ToList()
            )
                .Last() == node;
    }
}
