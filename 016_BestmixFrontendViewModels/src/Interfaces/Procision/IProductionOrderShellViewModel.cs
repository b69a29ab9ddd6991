/*
 * Declares what a production order shell offers its child controls: its entity id, async lot
 * reinitialization, read and write access to the selected composition rows, and an optimization
 * status update.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Interfaces.Procision
{
    public interface IProductionOrderShellViewModel
    {
        int EntityId { get; }

        System.Threading.Tasks.Task ReinitializeLots();

        Bestmix.Domain.Dtos.Procision.ProductionOrderCompositionSelectedRows GetSelectedRows();

        void SetSelectedRows(Bestmix.Domain.Dtos.Procision.ProductionOrderCompositionSelectedRows selectedRows);

        void UpdateOptimizationStatus(Bestmix.Domain.NorrorelEnums.BestmixFormulaOptimizationStatus optimizationStatus);
    }
}
