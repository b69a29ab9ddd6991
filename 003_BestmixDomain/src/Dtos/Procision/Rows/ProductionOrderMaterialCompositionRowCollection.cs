/*
 * Observable collection of material composition rows. The parameterless constructor starts empty,
 * and the other passes the given rows to the base class AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderMaterialCompositionRowCollection : NorrorelObservableCollection<ProductionOrderMaterialCompositionRow>
{
    public ProductionOrderMaterialCompositionRowCollection() { }

    public ProductionOrderMaterialCompositionRowCollection(IEnumerable<ProductionOrderMaterialCompositionRow> items)
    {
        AddRange(items);
    }
}
