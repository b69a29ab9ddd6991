/*
 * Identifies a production order, the product to set on it, and whether product composition becomes
 * constraints, for an operation that also saves the order.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetProductVersionAndSaveProductionOrderArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetProductVersionAndSaveProductionOrderArg"/> class.
    /// </summary>
    public ProductionOrderSetProductVersionAndSaveProductionOrderArg(int productionOrderId, int productId, bool useProductCompositionAsConstraints)
    {
        // All three values are stored unchecked, and the ids are taken as passed with no range
        // test.
        this.ProductionOrderId = productionOrderId;
        this.ProductId = productId;
        this.UseProductCompositionAsConstraints = useProductCompositionAsConstraints;
    }

    #endregion Constructors

    #region Properties

    public int ProductionOrderId { get; }
    public int ProductId { get; }
    public bool UseProductCompositionAsConstraints { get; }

    #endregion Properties
}
