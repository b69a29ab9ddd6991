/*
 * Pairs one production order with the ids of its linked lots, and is the element type of
 * SynchronizeLotsArgCollection.SyncArgs; it is a plain class, not a CustomFunctionArgument.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSynchronizeLotsArgItem
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSynchronizeLotsArgItem"/> class.
    /// </summary>
    public ProductionOrderSynchronizeLotsArgItem(ProductionOrder productionOrder, List<int> linkedLotIds)
    {
        // Both arguments are required, and null fails with ArgumentNullException.
        this.ProductionOrder = productionOrder ?? throw new ArgumentNullException(nameof(productionOrder));
        this.LinkedLotIds = linkedLotIds ?? throw new ArgumentNullException(nameof(linkedLotIds));
    }

    #endregion Constructors

    #region Properties

    public ProductionOrder ProductionOrder { get; }
    public List<int> LinkedLotIds { get; }

    #endregion Properties
}
