/*
 * Contract for the consolidated composition grid. Selecting a consolidated material or editing one
 * of its constraint values is handled here and published again through SelectedMaterialChanged and
 * MaterialConstraintValueEdited.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public interface IProductionOrderConsolidatedCompositionController
    {
        bool InProject { get; }
        event EventHandler<ProductionOrderSelectedConsolidatedMaterialChangedEventArgs> SelectedMaterialChanged;
        event EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;

        void OnMaterialSelected(ProductionOrderConsolidatedMaterialCompositionRow selectedMaterial);

        /// <summary>
        /// Only editing is async; selection is synchronous. gridFieldName identifies the edited
        /// column.
        /// </summary>
        Task OnMaterialConstraintValueEdited(
            ProductionOrder productionOrder,
            ProductionOrderConsolidatedMaterialCompositionRow row,
            string gridFieldName);
    }
}
