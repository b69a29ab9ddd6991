/*
 * Takes the DragDropViewInfo that the base drag element placed in its content presenter and puts a
 * NorrorelDragDropViewInfo in its place. The new info gets the dragged-row snapshots and the
 * drop-into-node flag from the manager, copies the first dragged object and group info once, and
 * follows the old info's drop target type and row, so the preview styling reacts as the pointer
 * moves.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    /// <summary>
    /// Drag element that swaps the grid's default preview content for a NorrorelDragDropViewInfo
    /// carrying row snapshots and drop-state styling.
    /// </summary>
    public class NorrorelDragElement : DataControlDragElement
    {
        public NorrorelDragElement(DragDropManagerBase dragDropManager, Point offset, FrameworkElement owner) : base(dragDropManager, offset, owner)
        {
            // This relies on the base container holding a ContentPresenter whose content is a
            // DragDropViewInfo. The null-forgiving operators mean any other shape fails with a
            // NullReferenceException here.
            var contentPresenter = container.Content as ContentPresenter;

            var oldInfo = contentPresenter!.Content as DragDropViewInfo;
            // The manager must implement IDragRowVisibilitySupport, as both managers in this
            // namespace do; otherwise the casts throw.
            var viewInfo = new NorrorelDragDropViewInfo
            {
                OnlyAllowDropIntoNode = ((IDragRowVisibilitySupport)dragDropManager).OnlyAllowDropIntoNode,
                DraggingRows = ((IDragRowVisibilitySupport)dragDropManager).DraggingRowsData,
                FirstDraggingObject = oldInfo!.FirstDraggingObject,
                GroupInfo = oldInfo.GroupInfo
            };

            // These two values are tied to the old info through BindTo instead of being copied, so
            // that changes during the drag reach the new info and trigger its DropTargetType
            // styling.
            viewInfo.BindTo(NorrorelDragDropViewInfo.DropTargetTypeProperty, () => oldInfo!.DropTargetType);
            viewInfo.BindTo(NorrorelDragDropViewInfo.DropTargetRowProperty, () => oldInfo!.DropTargetRow);

            contentPresenter.Content = viewInfo;
        }
    }
}
