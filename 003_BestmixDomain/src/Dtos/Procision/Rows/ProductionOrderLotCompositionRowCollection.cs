/*
 * Provides an observable collection of production order lot composition rows, which can be created
 * empty or filled from an existing sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderLotCompositionRowCollection : NorrorelObservableCollection<ProductionOrderLotCompositionRow>
    {
        public ProductionOrderLotCompositionRowCollection()
        {

        }

        /// <summary>
        /// Fills the new collection with the given rows through the base class's AddRange.
        /// </summary>
        public ProductionOrderLotCompositionRowCollection(IEnumerable<ProductionOrderLotCompositionRow> items)
        {
            AddRange(items);
        }
    }
}
