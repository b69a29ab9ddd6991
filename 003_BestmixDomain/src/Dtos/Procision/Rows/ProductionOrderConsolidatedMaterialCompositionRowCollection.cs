/*
 * Gives production order composition rows a sealed named collection type, created either empty or
 * from an existing sequence of rows passed to the base collection.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public sealed class ProductionOrderConsolidatedMaterialCompositionRowCollection : NorrorelObservableCollection<ProductionOrderConsolidatedMaterialCompositionRow>
    {
        public ProductionOrderConsolidatedMaterialCompositionRowCollection() { }

        public ProductionOrderConsolidatedMaterialCompositionRowCollection(IEnumerable<ProductionOrderConsolidatedMaterialCompositionRow> items) : base(items) { }
    }
}
