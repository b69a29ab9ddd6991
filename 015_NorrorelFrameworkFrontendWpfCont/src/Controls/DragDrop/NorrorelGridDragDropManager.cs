/*
 * Each time the base class calculates the dragging rows, the manager first replaces
 * DraggingRowsData with fresh snapshots of the selected rows. CreateDragElement supplies a
 * NorrorelDragElement, which reads DraggingRowsData and OnlyAllowDropIntoNode back through
 * IDragRowVisibilitySupport. Both properties raise change notifications only when their value
 * differs.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Windows;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    /// <summary>
    /// Grid drag manager that captures snapshots of the selected rows when dragging starts and uses
    /// NorrorelDragElement for the preview.
    /// </summary>
    public class NorrorelGridDragDropManager : GridDragDropManager, IDragRowVisibilitySupport
    {
        private List<object>? draggingRowsData;

        public List<object>? DraggingRowsData
        {
            get => draggingRowsData;
            set
            {
                if (Equals(draggingRowsData, value)) return;
                draggingRowsData = value;
                this.RaisePropertyChanged("DraggingRowsData");
            }
        }

        bool onlyAllowDropIntoNode;

        public bool OnlyAllowDropIntoNode
        {
            get { return onlyAllowDropIntoNode; }
            set
            {
                if (onlyAllowDropIntoNode == value) return;
                onlyAllowDropIntoNode = value;
                this.RaisePropertyChanged("OnlyAllowDropIntoNode");
            }
        }

        /// <summary>
        /// This is null when the manager's view is not a TableView.
        /// </summary>
        public TableView TableView => View as TableView;

        protected override IDragElement CreateDragElement(Point offset, FrameworkElement owner)
        {
            return new NorrorelDragElement(this, offset, owner);
        }

        public void SetDraggingRowsData()
        {
            var tableView = TableView;
            // Without a TableView, the snapshot list becomes null and the preview shows no row
            // images.
            DraggingRowsData = tableView == null ? null : NorrorelRowImagesHelper.GetRowImages(tableView);
        }

        protected override IList CalcDraggingRows(IndependentMouseEventArgs e)
        {
            // This runs on every calculation, so each drag replaces the previous snapshot list.
            SetDraggingRowsData();
            // When the mouse arguments carry no source, they are marked as a MouseUp event from
            // this manager before the base calculation sees them.
            if (e.Source == null)
            {
                e.RoutedEvent = UIElement.MouseUpEvent;
                e.Source = this;
            }
            return base.CalcDraggingRows(e);
        }
    }
}
