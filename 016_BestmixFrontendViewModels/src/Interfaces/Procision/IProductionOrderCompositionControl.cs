/*
 * Declares the contract for a production order composition control that holds two child control
 * view models, one for materials and one for lots. Callers switch between values of
 * BestmixProductionOrderCompositionView through SwitchCompositionView. The control exposes the tab
 * manager, the owning shell, a layout user setting and the selected material typed id.
 * Initialization takes the main order and separate material and lot row collections. Selection
 * changes arrive as an async call with the material id and the parent order, node and product
 * master ids.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Interfaces.Procision
{
    public interface IProductionOrderCompositionControl
    {
        bool Initialized { get; }

        Norrorel.Framework.Frontend.Interfaces.Other.ITabManager TabManager { get; }

        Bestmix.Frontend.ViewModels.Interfaces.Procision.IProductionOrderShellViewModel Shell { get; }

        Norrorel.Framework.Core.NorrorelTypedId SelectedMaterialTypedId { get; }

        Norrorel.Framework.UserSettings.Controls.IControlUserSetting CompositionLayoutControlUserSetting { get; }

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderCompositionMaterialsControlViewModel CompositionMaterialsControl { get; }

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderCompositionLotsControlViewModel CompositionLotsControl { get; }

        Bestmix.Domain.NorrorelEnums.BestmixProductionOrderCompositionView CompositionView { get; }

        /// <summary>
        /// Returns void, unlike the initialization and selection methods, so a view switch gives
        /// callers no task to await.
        /// </summary>
        void SwitchCompositionView(Bestmix.Domain.NorrorelEnums.BestmixProductionOrderCompositionView compositionView);

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.IProductionOrderCompositionController ProductionOrderCompositionController { get; }

        /// <summary>
        /// Material rows and lot rows arrive as separate collections, one for each of the two child
        /// controls.
        /// </summary>
        System.Threading.Tasks.Task InitializeComposition(
            Bestmix.Domain.DomainObjects.Procision.ProductionOrder mainProductionOrder,
            Bestmix.Domain.Dtos.Procision.Rows.ProductionOrderMaterialCompositionRowCollection compositionMaterialRows,
            Bestmix.Domain.Dtos.Procision.Rows.ProductionOrderLotCompositionRowCollection compositionLotRows);

        System.Threading.Tasks.Task OnSelectedMaterialChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId);
    }
}
