/*
 * Holds ProductionOrderProjectProductionOrderMaterialRow items in a NorrorelObservableCollection
 * and adds nothing beyond an empty constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderProjectMaterialConsumptionMaterialRowCollection : NorrorelObservableCollection<ProductionOrderProjectProductionOrderMaterialRow>
{
    public ProductionOrderProjectMaterialConsumptionMaterialRowCollection()
    {
    }
}
