/*
 * Holds one synchronized lot result: the generic save data, plus the lot composition values and
 * material constraints for a production order. It is the element type of
 * ProductionOrderSynchronizeLotsResultCollection.SyncedItems.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSynchronizeLotsResultItem : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSynchronizeLotsResultItem"/> class.
    /// </summary>
    public ProductionOrderSynchronizeLotsResultItem(GenericSaveData genericSaveData, CompositionValueCollection productionOrderLotComposition, MaterialConstraintCollection productionOrderLotConstraints)
    {
        // No argument is null-checked, so any of the three may be null, and readers should test
        // before use.
        this.GenericSaveData = genericSaveData;
        this.ProductionOrderLotComposition = productionOrderLotComposition;
        this.ProductionOrderLotConstraints = productionOrderLotConstraints;
    }

    #endregion Constructors

    #region Properties

    public GenericSaveData GenericSaveData { get; }
    public CompositionValueCollection ProductionOrderLotComposition { get; }
    public MaterialConstraintCollection ProductionOrderLotConstraints { get; }

    #endregion Properties
}
