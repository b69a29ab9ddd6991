/*
 * Consolidated materials overview pane that exposes its grid context and rows. It has an async
 * hook after entity refresh, a synchronous sync-state switch and an explicit row refresh.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public interface IProductionOrderProjectConsolidatedMaterialsOvervievViewModel
{
    INorrorelGridContext ConsolidatedMaterialsContext { get; }
    ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection ConsolidatedMaterialRows { get; }

    Task OnAfterEntityRefresh();

    void SyncStateChanged(bool synced);

    Task RefreshRows();
}
