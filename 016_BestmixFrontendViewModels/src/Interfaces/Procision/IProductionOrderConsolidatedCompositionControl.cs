/*
 * Declares a consolidated production order composition control, a narrower form of the composition
 * contract. It has a single materials child control and no lot control, layout setting or view
 * switch. Initialization takes one order and a consolidated material row collection. Its selection
 * handler receives only the material typed id, without parent ids.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Interfaces.Procision
{
    public interface IProductionOrderConsolidatedCompositionControl
    {
        bool Initialized { get; }

        Norrorel.Framework.Frontend.Interfaces.Other.ITabManager TabManager { get; }

        Bestmix.Frontend.ViewModels.Interfaces.Procision.IProductionOrderShellViewModel Shell { get; }

        Norrorel.Framework.Core.NorrorelTypedId SelectedMaterialTypedId { get; }

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderConsolidatedCompositionMaterialsControlViewModel ConsolidatedCompositionMaterialsControl { get; }

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.IProductionOrderConsolidatedCompositionController ProductionOrderConsolidatedCompositionController { get; }

        System.Threading.Tasks.Task InitializeConsolidatedComposition(
            Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder,
            Bestmix.Domain.Dtos.Procision.Rows.ProductionOrderConsolidatedMaterialCompositionRowCollection compositionMaterialRows);

        System.Threading.Tasks.Task OnSelectedMaterialChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId);
    }
}
