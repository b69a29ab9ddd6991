// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.Automation), not served: only the members the project calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.Automation
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.CardRowAutomationPeer.
    public class CardRowAutomationPeer : GridRowAutomationPeer
    {
        public CardRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(rowHandle, dataControl) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.GridCellAutomationPeer.
    public class GridCellAutomationPeer : FrameworkElementAutomationPeer
    {
        public GridCellAutomationPeer(int rowHandle, int columnIndex, DataControlBase dataControl) : base(dataControl)
        {
            RowHandle = rowHandle;
            ColumnIndex = columnIndex;
            DataControl = dataControl;
        }

        public int RowHandle { get; }
        public int ColumnIndex { get; }
        public DataControlBase DataControl { get; }
        public dynamic Column { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.GridControlAutomationPeer.
    public class GridControlAutomationPeer : FrameworkElementAutomationPeer
    {
        public GridControlAutomationPeer(GridControl dataControl) : base(dataControl)
        {
        }
        /// <summary>
        /// CreateRowPeer gives null in this stub, unlike DevExpress, whose grid peer builds an
        /// automation peer for the row with the given handle.
        /// </summary>
        protected virtual AutomationPeer CreateRowPeer(int rowHandle, DataControlBase a) => default;
        protected GridControl GridControl => (GridControl)Owner;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.GridGroupRowAutomationPeer.
    public class GridGroupRowAutomationPeer : GridRowAutomationPeer
    {
        public GridGroupRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(rowHandle, dataControl) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.GridRowAutomationPeer.
    public class GridRowAutomationPeer : FrameworkElementAutomationPeer
    {
        public GridRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(dataControl)
        {
            RowHandle = rowHandle;
            DataControl = dataControl;
        }

        public int RowHandle { get; }
        public DataControlBase DataControl { get; }
        protected virtual GridCellAutomationPeer GetCellPeer(int columnIndex, bool force = false) => new GridCellAutomationPeer(RowHandle, columnIndex, DataControl);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Automation.TreeListRowAutomationPeer.
    public class TreeListRowAutomationPeer : FrameworkElementAutomationPeer
    {
        public TreeListRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(dataControl)
        {
            RowHandle = rowHandle;
            DataControl = dataControl;
        }

        public int RowHandle { get; }
        public DataControlBase DataControl { get; }
        protected virtual GridCellAutomationPeer GetCellPeer(int columnIndex, bool force = false) => new GridCellAutomationPeer(RowHandle, columnIndex, DataControl);
    }
}
