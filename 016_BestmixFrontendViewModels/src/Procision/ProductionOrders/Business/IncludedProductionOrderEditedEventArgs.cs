/*
 * Event data handing a collection of material composition rows to handlers; the constructor stores
 * the collection reference directly, without copying it.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    using System;

    using Bestmix.Domain.Dtos.Procision.Rows;

    public sealed class IncludedProductionOrderEditedEventArgs(ProductionOrderMaterialCompositionRowCollection includeMaterialCompositionRows)
        : EventArgs
    {
        public ProductionOrderMaterialCompositionRowCollection IncludeMaterialCompositionRows { get; } = includeMaterialCompositionRows;
    }
}
