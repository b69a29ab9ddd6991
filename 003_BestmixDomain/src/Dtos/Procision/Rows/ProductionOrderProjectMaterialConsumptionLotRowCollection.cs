/*
 * Holds ProductionOrderProjectProductionOrderLotRow items in a NorrorelObservableCollection and
 * adds only a parameterless constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderProjectMaterialConsumptionLotRowCollection : NorrorelObservableCollection<ProductionOrderProjectProductionOrderLotRow>
{
    public ProductionOrderProjectMaterialConsumptionLotRowCollection()
    {
    }
}
