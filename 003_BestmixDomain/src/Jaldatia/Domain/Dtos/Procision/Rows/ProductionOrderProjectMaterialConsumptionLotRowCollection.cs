using Norrorel.Framework.Core;

namespace Jaldatia.Domain.Dtos.Procision.Rows;

/// <summary>
/// Despite its name this collection holds ProductionOrderProjectProductionOrderLotRow items.
/// </summary>
public class ProductionOrderProjectMaterialConsumptionLotRowCollection : NorrorelObservableCollection<ProductionOrderProjectProductionOrderLotRow>
{
    public ProductionOrderProjectMaterialConsumptionLotRowCollection()
    {
    }
}
