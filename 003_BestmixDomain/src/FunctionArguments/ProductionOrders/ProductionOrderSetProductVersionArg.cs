/*
 * Carries a product id together with that product's evaporation factor as a double.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetProductVersionArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetProductVersionArg"/> class.
    /// </summary>
    public ProductionOrderSetProductVersionArg(int productId, double productEvaporationFactor)
    {
        this.ProductId = productId;
        // The factor is stored without a range check, so zero or negative values pass through
        // unchanged.
        this.ProductEvaporationFactor = productEvaporationFactor;
    }

    #endregion Constructors
    #region Properties

    public int ProductId { get; }
    public double ProductEvaporationFactor { get; }

    #endregion Properties
}
