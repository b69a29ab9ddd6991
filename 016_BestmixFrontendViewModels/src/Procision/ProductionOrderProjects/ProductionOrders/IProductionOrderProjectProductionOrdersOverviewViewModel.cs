/*
 * Production orders overview pane exposing a tab manager, grid context and rows. It offers a hook
 * after entity refresh, a synchronous sync-state switch, separate row refresh and row update
 * calls, and an async call to ignore combination constraints.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders;

public interface IProductionOrderProjectProductionOrdersOverviewViewModel
{
    ITabManager TabManager { get; }
    INorrorelGridContext ProductionOrdersContext { get; }
    ProductionOrderProjectProductionOrderRowCollection ProductionOrderRows { get; }

    Task OnAfterEntityRefresh();

    void SyncStateChanged(bool synced);

    Task RefreshRows();

    Task UpdateRows();

    Task IgnoreCombinationConstraints();
}
