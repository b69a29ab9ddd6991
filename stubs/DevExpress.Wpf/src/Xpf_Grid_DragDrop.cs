// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.DragDrop), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.DragDropManagerBase.
    public class DragDropManagerBase : DevExpress.Mvvm.UI.Interactivity.Behavior<DataControlBase>
    {
        public DataViewBase View { get; set; }
        public bool AllowDrop { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.DragDropViewInfo.
    public class DragDropViewInfo : DependencyObject
    {
        public dynamic FirstDraggingObject { get; set; }
        public dynamic GroupInfo { get; set; }
        public static readonly DependencyProperty DropTargetRowProperty = DependencyProperty.Register("DropTargetRow", typeof(object), typeof(DragDropViewInfo), new PropertyMetadata(null));
        public dynamic DropTargetRow { get => GetValue(DropTargetRowProperty); set => SetValue(DropTargetRowProperty, value); }
        public static readonly DependencyProperty DropTargetTypeProperty = DependencyProperty.Register("DropTargetType", typeof(object), typeof(DragDropViewInfo), new PropertyMetadata(null));
        public dynamic DropTargetType { get => GetValue(DropTargetTypeProperty); set => SetValue(DropTargetTypeProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.GridDragDropManager.
    public class GridDragDropManager : DragDropManagerBase
    {
        /// <summary>
        /// This stub gives null, while the DevExpress manager works out the dragged rows from the
        /// mouse event.
        /// </summary>
        protected virtual IList CalcDraggingRows(IndependentMouseEventArgs e) => default;
        /// <summary>
        /// This stub gives null, while DevExpress creates the element shown under the pointer
        /// during a drag.
        /// </summary>
        protected virtual IDragElement CreateDragElement(Point offset, FrameworkElement owner) => default;
        public bool AllowDrag { get; set; }
        public DataTemplate DragElementTemplate { get; set; }
        /// <summary>
        /// This stub never raises these events, while the DevExpress manager raises them as a drag
        /// starts, moves over the grid and drops.
        /// </summary>
        public event GridDroppedEventHandler Dropped;
        public event EventHandler<GridStartDragEventArgs> StartDrag;
        public event EventHandler<GridDragOverEventArgs> DragOver;
        public event EventHandler<GridDropEventArgs> Drop;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.TreeListDragDropManager.
    public class TreeListDragDropManager : DragDropManagerBase
    {
        /// <summary>
        /// As in the grid manager, this stub gives null here and from CreateDragElement, where
        /// DevExpress computes dragged nodes and builds the drag element.
        /// </summary>
        protected virtual IList CalcDraggingRows(IndependentMouseEventArgs e) => default;
        protected virtual IDragElement CreateDragElement(Point offset, FrameworkElement owner) => default;
        public bool AllowDrag { get; set; }
        public DataTemplate DragElementTemplate { get; set; }
        public dynamic TreeListView { get; set; }
        /// <summary>
        /// This stub never raises these events, while DevExpress raises them during a drag over the
        /// tree list.
        /// </summary>
        public event TreeListDroppedEventHandler Dropped;
        public event EventHandler<TreeListDragOverEventArgs> DragOver;
        public event EventHandler<TreeListDropEventArgs> Drop;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.DataControlDragElement.
    public class DataControlDragElement : IDragElement
    {
        public dynamic container { get; set; }
        public DataControlDragElement(DragDropManagerBase dragDropManager, Point offset, FrameworkElement owner) { DragDropManager = dragDropManager; Offset = offset; Owner = owner; }
        public DragDropManagerBase DragDropManager { get; }
        public Point Offset { get; }
        public FrameworkElement Owner { get; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.GridDragOverEventArgs.
    public class GridDragOverEventArgs : RoutedEventArgs
    {
        public bool AllowDrop { get; set; }
        public dynamic DraggedRows { get; set; }
        public dynamic DropTargetType { get; set; }
        public dynamic SourceControl { get; set; }
        public dynamic TargetRow { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.GridDropEventArgs.
    public class GridDropEventArgs : RoutedEventArgs
    {
        public dynamic DraggedRows { get; set; }
        public dynamic DropTargetType { get; set; }
        public dynamic SourceControl { get; set; }
        public dynamic TargetRow { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.GridDroppedEventArgs.
    public class GridDroppedEventArgs : EventArgs
    {
        public dynamic DraggedRows { get; set; }
        public dynamic DropTargetType { get; set; }
        public dynamic SourceControl { get; set; }
        public dynamic TargetRow { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.TreeListDragOverEventArgs.
    public class TreeListDragOverEventArgs : RoutedEventArgs
    {
        public bool AllowDrop { get; set; }
        public dynamic DataControl { get; set; }
        public dynamic DraggedRows { get; set; }
        public dynamic DropTargetType { get; set; }
        public bool ShowDropMarker { get; set; }
        public dynamic SourceControl { get; set; }
        public dynamic TargetNode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.TreeListDropEventArgs.
    public class TreeListDropEventArgs : RoutedEventArgs
    {
        public dynamic DraggedRows { get; set; }
        public dynamic DropTargetType { get; set; }
        public dynamic SourceControl { get; set; }
        public dynamic TargetNode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DragDrop.TreeListDroppedEventArgs.
    public class TreeListDroppedEventArgs : EventArgs
    {
    }
}
