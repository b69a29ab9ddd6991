/*
 * Detail pane for a consolidated material: it keeps the selected overview row, reacts
 * asynchronously to selection changes, offers a hook after entity refresh, and has Clear.
 */
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public interface IProductionOrderProjectConsolidatedMaterialsDetailViewModel
{
    ProductionOrderProjectConsolidatedMaterialsOverviewRow SelectedConsolidatedMaterialOverviewRow { get; }

    void OnAfterEntityRefresh();

    Task SelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow);

    void Clear();
}
