/*
 * Does for a tree-list view what the grid manager does for a table view. Each dragging-row
 * calculation first replaces DraggingRowsData with snapshots of the selected rows, and
 * CreateDragElement supplies the NorrorelDragElement that reads them back. Unlike the grid
 * manager, it passes TreeListView to the snapshot helper without a null check and leaves mouse
 * arguments without a source unchanged.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Windows;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    public class NorrorelTreeListDragDropManager : TreeListDragDropManager, IDragRowVisibilitySupport
    {
        List<object>? draggingRowsData;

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

        protected override IDragElement CreateDragElement(Point offset, FrameworkElement owner)
        {
            return new NorrorelDragElement(this, offset, owner);
        }

        public void SetDraggingRowsData()
        {
            // TreeListView is passed straight to GetRowImages, which reads its DataControl, so it
            // must be set when a drag starts.
            DraggingRowsData = NorrorelRowImagesHelper.GetRowImages(TreeListView);
        }

        protected override IList CalcDraggingRows(IndependentMouseEventArgs e)
        {
            // The snapshots are taken before the base calculation and replace any earlier list.
            SetDraggingRowsData();
            return base.CalcDraggingRows(e);
        }

    }
}
