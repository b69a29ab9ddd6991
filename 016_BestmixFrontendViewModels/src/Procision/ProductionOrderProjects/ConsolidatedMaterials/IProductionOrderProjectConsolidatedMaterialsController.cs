/*
 * Controller contract for consolidated materials in a production order project. It builds overview
 * rows and builds detail rows for one consolidated material given by typed id. It also handles
 * constraint edits at both levels, each receiving the edited row and grid field name. Overview
 * selection and each level's edit have a matching event.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public interface IProductionOrderProjectConsolidatedMaterialsController
{
    /// <summary>
    /// The synced flag comes from the caller's current sync state.
    /// </summary>
    Task<ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection> BuildConsolidatedMaterialOverviewRows(bool synced);
    Task OnGlobalMaterialConstraintValueEdited(ProductionOrderProjectConsolidatedMaterialsOverviewRow row, string gridFieldName);
    void OnSelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow);

    Task<ProductionOrderProjectConsolidatedMaterialsDetailRowCollection> BuildConsolidatedMaterialDetailRows(NorrorelTypedId consolidatedMaterialTypedId);
    Task OnConsolidatedMaterialConstraintValueEdited(ProductionOrderProjectConsolidatedMaterialsDetailRow row, string gridFieldName);

    event EventHandler<SelectedConsolidatedMaterialChangedEventArgs> SelectedConsolidatedMaterialChanged;
    event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalConsolidatedMaterialConstraintValueEdited;
    event EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> ConsolidatedMaterialConstraintValueEdited;
}
