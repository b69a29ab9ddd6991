/*
 * Supplies UI Automation peers that give grid rows, cells and tree-list check boxes automation ids
 * taken from the data. A row peer returns the AutomationId of its row object when that object
 * implements IHasAutomationId. A cell peer prefers the AutomationId of its column's
 * NorrorelGridField. A tree-list row also adds a peer for the check box bound to its row handle,
 * whose id is built from the row's id through AutomationIdHelper. Group rows and card views keep
 * the stock DevExpress peers.
 */
using DevExpress.Xpf.Grid.Automation;
using DevExpress.Xpf.Grid;
using System.Windows.Automation.Peers;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Helpers;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Automation;
using DevExpress.Xpf.Grid.TreeList;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelGridControlAutomationPeer : GridControlAutomationPeer
{
    public NorrorelGridControlAutomationPeer(NorrorelGridControlBase gridControl) : base(gridControl)
    {
    }
    
    /// <summary>
    /// Checks run in order: group rows first, then tree-list views, then table views; any other
    /// view gets a card row peer.
    /// </summary>
    protected override AutomationPeer CreateRowPeer(int rowHandle, DataControlBase a)
    {
        if (GridControl.IsGroupRowHandle(rowHandle))
            return new GridGroupRowAutomationPeer(rowHandle, GridControl);
        if (GridControl.View is TreeListView)
            return new NorrorelTreeListRowAutomationPeer(rowHandle, GridControl);
        return GridControl.View is TableView ? new NorrorelGridRowAutomationPeer(rowHandle, GridControl) : new CardRowAutomationPeer(rowHandle, GridControl);
    }
    
    /// <summary>
    /// Returns null when the row object does not implement IHasAutomationId, and the null id is
    /// reported as is.
    /// </summary>
    private static string GetAutomationIdForRow(int rowHandle, DataControlBase dataControlBase)
    {
        return (dataControlBase.GetRow(rowHandle) as IHasAutomationId)?.AutomationId;
    }
    
    private class NorrorelGridRowAutomationPeer : GridRowAutomationPeer
    {
        public NorrorelGridRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(rowHandle, dataControl)
        {
        }
        protected override string GetAutomationIdCore()
        {
            return GetAutomationIdForRow(RowHandle, DataControl);
        }
        
        /// <summary>
        /// Every cell of these rows gets the custom cell peer whatever the force argument says.
        /// </summary>
        protected override DevExpress.Xpf.Grid.Automation.GridCellAutomationPeer GetCellPeer(
                int columnIndex, bool force = false)
            {
                return new NorrorelGridCellAutomationPeer(RowHandle, columnIndex, DataControl);
            }
    }

    private class NorrorelTreeListRowAutomationPeer : TreeListRowAutomationPeer
    {
        public NorrorelTreeListRowAutomationPeer(int rowHandle, DataControlBase dataControl) : base(rowHandle, dataControl)
        {
        }

        protected override string GetAutomationIdCore()
        {
            return GetAutomationIdForRow(RowHandle, DataControl);
        }

        /// <summary>
        /// Searches the grid's visual children for the first CheckEdit whose TreeListRowData has
        /// this row's handle; if none is found the base children are returned unchanged.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = base.GetChildrenCore();
            CheckEdit checkEdit = DataControl.GetVisualChildren().OfType<CheckEdit>().FirstOrDefault(x =>
                x.DataContext is TreeListRowData treeListRowData && treeListRowData.RowHandle.Value == RowHandle);

            if (checkEdit is not null)
            {
                // The row's own id is handed over and may be null, in which case the check box
                // peer keeps its default id.
                NorrorelTreeListCheckEditAutomationPeer checkEditAutomationPeer = new(checkEdit, GetAutomationIdCore());
                children.Add(checkEditAutomationPeer);
            }

            return children;
        }

        protected override DevExpress.Xpf.Grid.Automation.GridCellAutomationPeer GetCellPeer(
                int columnIndex, bool force = false)
            {
                return new NorrorelGridCellAutomationPeer(RowHandle, columnIndex, DataControl);
            }
    }

    private class NorrorelGridCellAutomationPeer : DevExpress.Xpf.Grid.Automation.GridCellAutomationPeer
    {
        public NorrorelGridCellAutomationPeer(int rowHandle, int columnIndex, DataControlBase dataControl) : base(rowHandle, columnIndex, dataControl)
        {
        }

        protected override string GetAutomationIdCore()
        {
            // Falls back to the base id when the column is not a NorrorelGridColumn, its field is
            // null, or the field's id is empty.
            if (Column is NorrorelGridColumn norrorelGridColumn)
            {
                if (!string.IsNullOrEmpty(norrorelGridColumn.NorrorelGridField?.AutomationId))
                {
                    return norrorelGridColumn.NorrorelGridField.AutomationId;
                }
            }
            return base.GetAutomationIdCore();
        }
    }

    private class NorrorelTreeListCheckEditAutomationPeer : CheckEditAutomationPeer
    {
        /// <summary>
        /// Null when the single-argument constructor was used or the row has no id; either way
        /// GetAutomationIdCore then uses the base id.
        /// </summary>
        private readonly string _rowAutomationId;

        public NorrorelTreeListCheckEditAutomationPeer(CheckEdit element) : base(element)
        {
        }
        
        public NorrorelTreeListCheckEditAutomationPeer(CheckEdit element, string rowAutomationId) : base(element)
        {
            _rowAutomationId = rowAutomationId;
        }
        
        protected override string GetAutomationIdCore()
        {
            if (_rowAutomationId == null)
                return base.GetAutomationIdCore();

            return AutomationIdHelper.GetAutomationIdForTreeListCheckBox(_rowAutomationId);
        }
    }
}
