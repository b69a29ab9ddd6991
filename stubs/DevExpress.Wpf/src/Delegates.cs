// Stand-in for the DevExpress WPF event handler delegates (not served) that the project's handlers are written for.
namespace DevExpress.Xpf.Bars
{
    // Stand-in for DevExpress.Xpf.Bars.ItemClickEventHandler.
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
}

namespace DevExpress.Xpf.Grid
{
    // Stand-in for DevExpress.Xpf.Grid.CellValueChangedEventHandler.
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    // Stand-in for DevExpress.Xpf.Grid.GridMenuEventHandler.
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    // Stand-in for DevExpress.Xpf.Grid.GridControlBand.
    public class GridControlBand : BaseColumn
    {
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public int VisibleIndex { get; set; }
        public bool Visible { get; set; } = true;
        public FixedStyle Fixed { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    // Stand-in for DevExpress.Xpf.Grid.GridColumnCollection: the grid's columns, with batch updates.
    public class GridColumnCollection : System.Collections.ObjectModel.ObservableCollection<GridColumn>
    {
        private int _updateLevel;

        public bool IsUpdateLocked => _updateLevel > 0;

        public void BeginUpdate() => _updateLevel++;

        public void EndUpdate()
        {
            if (_updateLevel > 0)
                _updateLevel--;
        }
    }
}

namespace DevExpress.Xpf.Grid
{
    // Stand-in for DevExpress.Xpf.Grid.ScrollBarAnnotationAlignment.
    public enum ScrollBarAnnotationAlignment { Bottom, Top, Middle, Full }

    // Stand-in for DevExpress.Xpf.Grid.TreeListCellValueChangedEventHandler.
    public delegate void TreeListCellValueChangedEventHandler(object sender, TreeListCellValueChangedEventArgs e);
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    // Stand-in for DevExpress.Xpf.Grid.DragDrop.GridDroppedEventHandler.
    public delegate void GridDroppedEventHandler(object sender, GridDroppedEventArgs e);

    // Stand-in for DevExpress.Xpf.Grid.DragDrop.TreeListDroppedEventHandler.
    public delegate void TreeListDroppedEventHandler(object sender, TreeListDroppedEventArgs e);
}
